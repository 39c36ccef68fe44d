/*
 * Request data naming a gateway by domain and gateway name, with admin credentials and a nullable
 * FinalDeleteGatewayId.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemoveGatewayRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string GatewayName { get; set; }

        public int? FinalDeleteGatewayId { get; set; }
    }
}
