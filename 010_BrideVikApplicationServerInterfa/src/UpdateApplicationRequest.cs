/*
 * Update request carrying the gateway password, an application GUID string and the package as a
 * byte array.
 */
namespace BrideVik.ApplicationServer.Interfaces
{   
    using System.Runtime.Serialization;

    [DataContract]
    public class UpdateApplicationRequest
    {
        [DataMember]
        public string GatewayPassword { get; set; }

        [DataMember]
        public string ApplicationGuid { get; set; }

        [DataMember]
        public byte[] ApplicationPackage { get; set; }
    }
}
