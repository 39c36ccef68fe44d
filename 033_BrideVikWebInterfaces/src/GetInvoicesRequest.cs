/*
 * Request data naming a gateway by domain and gateway name, together with an admin user name and
 * password.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetInvoicesRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
