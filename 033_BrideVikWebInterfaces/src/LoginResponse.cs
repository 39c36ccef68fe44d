/*
 * Login result: a result type, the gateway's license info, and primary and secondary service URL
 * strings.
 */
namespace BrideVik.Web.Interfaces
{
    public class LoginResponse
    {
        public LoginResultType ResultType { get; set; }

        public GatewayLicenseInfo LicenseInfo { get; set; }

        public string PrimaryOnlineServiceUrl { get; set; }

        public string SecondaryOnlineServiceUrl { get; set; }
    }
}
