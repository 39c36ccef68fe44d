/*
 * Request data naming a gateway by domain and name, with admin credentials and the new bool value.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetIsAutoRenewalEnabledRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public bool NewValue { get; set; }
    }
}
