/*
 * Request data with a domain, admin credentials and a gateway name that identifies whose relay
 * information is requested.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetGatewayRelayInfoRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string GatewayName { get; set; }
    }
}
