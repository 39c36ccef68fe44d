/*
 * Plain record of a gateway owned by an account, with no logic. It holds local and public network
 * endpoints, a certificate thumbprint, relay connection settings, and login and operation mode
 * state.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class Gateway
    {
        public int Id { get; set; }

        public int AccountId { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? DeletedOn { get; set; }

        public string LocalIpAddress { get; set; }

        public string LocalComputerName { get; set; }

        /// <summary>
        /// The ports and several dates are nullable, so a gateway can be stored before its
        /// endpoints, relay or first login are known.
        /// </summary>
        public int? LocalPort { get; set; }

        public string PublicAddress { get; set; }

        public int? PublicPort { get; set; }

        public string CertificateThumbprint { get; set; }

        public string RelayRegion { get; set; }

        public DateTime? RelayActivatedOn { get; set; }

        public string RelayUri { get; set; }

        public string RelayNamespace { get; set; }

        public string RelaySharedAccessKey { get; set; }

        public string RelayStatus { get; set; }

        public DateTime? GatewayLoggedInOn { get; set; }

        public String ActiveGatewayGuid { get; set; }

        public GatewayOperationMode ActiveOperationMode { get; set; }

        public GatewayOperationMode ActiveSecondaryOperationMode { get; set; }
    }
}
