/*
 * Request data naming a gateway by domain and name, with its password and a GatewayIdentityInfo
 * record.
 */
namespace BrideVik.Web.Interfaces
{
    public class UpdateIdentityInfoRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string Password { get; set; }

        public GatewayIdentityInfo GatewayIdentityInfo { get; set; }
    }
}
