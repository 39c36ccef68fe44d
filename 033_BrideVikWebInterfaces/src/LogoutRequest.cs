/*
 * Logout data: domain and gateway names, a password, and the gateway GUID string.
 */
namespace BrideVik.Web.Interfaces
{
    public class LogoutRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string Password { get; set; }

        public string GatewayGuid { get; set; }
    }
}
