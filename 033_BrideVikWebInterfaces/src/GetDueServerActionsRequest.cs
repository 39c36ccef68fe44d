/*
 * Request data with admin credentials and one LicenseServerActionType naming the kind of due
 * action.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetDueServerActionsRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public LicenseServerActionType ActionType { get; set; }
    }
}
