/*
 * Holds admin credentials, the id of one partner, and a ShouldFinalDelete flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePartnerRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public bool ShouldFinalDelete { get; set; }
        public int DeletePartnerId { get; set; }
    }
}
