/*
 * Holds admin credentials, a partner user id and the new password for that user.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetPartnerUserPasswordRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int PartnerUserId { get; set; }
        public string NewPartnerUserPassword { get; set; }
    }
}
