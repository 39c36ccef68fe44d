/*
 * Install request carrying the gateway password, a display name and the whole application package
 * as a byte array.
 */
namespace BrideVik.ApplicationServer.Interfaces
{  
    using System.Runtime.Serialization;

    [DataContract]   
    public class InstallApplicationRequest
    {
        [DataMember]
        public string GatewayPassword { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
      
        [DataMember]
        public byte[] ApplicationPackage { get; set; }
    }
}
