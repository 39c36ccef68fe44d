/*
 * Network identity of a gateway: local IP, computer name and port, public address and port,
 * certificate thumbprint, relay URI, and two operation modes.
 */
namespace BrideVik.Web.Interfaces
{
    public class GatewayIdentityInfo
    {
        public string LocalIpAddress { get; set; }

        public string LocalComputerName { get; set; }

        /// <summary>
        /// Ports are nullable, so an unknown port is null rather than zero.
        /// </summary>
        public int? LocalPort { get; set; }

        public string PublicAddress { get; set; }

        public int? PublicPort { get; set; }

        public string CertificateThumbprint { get; set; }

        public string RelayUri { get; set; }
        
        public GatewayOperationMode ActiveOperationMode { get; set; }

        public GatewayOperationMode ActiveSecondaryOperationMode{ get; set; }
    }
}
