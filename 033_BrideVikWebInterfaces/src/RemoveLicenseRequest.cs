/*
 * Request data naming a gateway by domain and gateway name, plus an admin user name and password.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemoveLicenseRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
