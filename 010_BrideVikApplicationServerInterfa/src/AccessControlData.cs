/*
 * Data contract that carries roles and access-protected objects together with an interface version
 * string, serialized under an explicit configuration contract namespace.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class AccessControlData
    {
        [DataMember]
		public string AppManagerInterfaceVersion { get; set; }

		[DataMember]
		public RoleData[] Roles { get; set; }

		[DataMember]
		public AccessProtectedObjectData[] AccessProtectedObjects { get; set; }
	}
}
