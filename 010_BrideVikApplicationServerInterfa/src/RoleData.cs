/*
 * Role entry made of a name and a flag marking it as disabled at runtime, under the configuration
 * contract namespace.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class RoleData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsRuntimeDisabled { get; set; }
    }
}
