/*
 * Request contract whose only member is the gateway password string.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]   
    public class GetInstalledApplicationsRequest
    {
        [DataMember]
        public string GatewayPassword { get; set; }
    }
}
