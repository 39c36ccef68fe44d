/*
 * Login data for a gateway: domain and gateway names, a password, a GUID string, the app manager
 * version, and an override flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class LoginRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string Password { get; set; }

        public string GatewayGuid { get; set; }

        public string CurrentAppManagerVersion { get; set; }

        public bool AllowOverrideCurrentGateway { get; set; }
    }
}
