/*
 * Holds admin credentials, the id of one partner user, and a ShouldFinalDelete flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePartnerUserRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public bool ShouldFinalDelete { get; set; }
        public int DeletePartnerUserId { get; set; }
    }
}
