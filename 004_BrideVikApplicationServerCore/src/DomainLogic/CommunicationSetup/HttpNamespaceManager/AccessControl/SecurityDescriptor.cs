using System.Security.AccessControl;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager.AccessControl
{
    /// <summary>
    /// The security descriptor of an http.sys URL reservation, read from its SDDL text.
    /// </summary>
    public class SecurityDescriptor
    {
        public SecurityDescriptor(string sddl)
        {
            Sddl = sddl;
            Descriptor = new RawSecurityDescriptor(sddl);
        }

        public string Sddl { get; }

        public RawSecurityDescriptor Descriptor { get; }

        public override string ToString()
        {
            return Sddl;
        }
    }
}
