/*
 * Holds admin credentials, the id of one partner order, and a ShouldFinalDelete flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePartnerOrderRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public bool ShouldFinalDelete { get; set; }
        public int DeletePartnerOrderId { get; set; }
    }
}
