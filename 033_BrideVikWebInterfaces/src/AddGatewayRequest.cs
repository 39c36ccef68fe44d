/*
 * Request data for adding a gateway: region and domain, admin credentials, gateway name and
 * password, a license template id, a granted user count, and two optional ids.
 */
namespace BrideVik.Web.Interfaces
{
    public class AddGatewayRequest
    {
        public string Region { get; set; }

        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public bool UseAccountPassword { get; set; }

        public string GatewayName { get; set; }

        public string GatewayPassword { get; set; }

        public int LicenseTemplateId { get; set; }

        public int GrantedUsersCount { get; set; }

        /// <summary>
        /// Nullable, so a request can leave the quotation id out; LicenseKeyId below works the same
        /// way.
        /// </summary>
        public int? BasedOnQuotationId { get; set; }

        public int? LicenseKeyId { get; set; }
    }
}
