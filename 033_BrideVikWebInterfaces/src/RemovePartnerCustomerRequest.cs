/*
 * Holds admin credentials, the id of one partner customer, and a ShouldFinalDelete flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePartnerCustomerRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public bool ShouldFinalDelete { get; set; }
        public int DeletePartnerCustomerId { get; set; }
    }
}
