/*
 * Data contract pairing an object id and its scope with a string array of granted roles; the
 * debugger shows each instance through its ToString result.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [DebuggerDisplay("{ToString()}")]
    public class AccessProtectedObjectData
    {
        [DataMember]
        public AccessProtectedObjectScope ObjectScope { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public string[] GrantedRoles { get; set; }
    }
}
