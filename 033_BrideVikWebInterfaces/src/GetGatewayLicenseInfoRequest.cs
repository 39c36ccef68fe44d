/*
 * Request data that names a gateway by domain and gateway name, together with admin credentials.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetGatewayLicenseInfoRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
