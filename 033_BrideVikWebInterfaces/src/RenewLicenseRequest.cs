/*
 * Request data naming a gateway by domain and name, with admin credentials, an optional forced
 * template id, and an auto-renewal flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class RenewLicenseRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int? ForceLicenseTemplateId { get; set; }

        public bool IsAutoRenewal { get; set; }
    }
}
