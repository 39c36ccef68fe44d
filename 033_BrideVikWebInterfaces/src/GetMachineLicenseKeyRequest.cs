/*
 * Request data identifying a gateway by domain and name, with admin credentials and a machine id
 * string.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetMachineLicenseKeyRequest
    {
        public string DomainName { get; set; }

        public string GatewayName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string MachineId { get; set; }
    }
}
