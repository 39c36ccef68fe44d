/*
 * Request data with admin credentials and one LicenseServerActionType that selects the action
 * kind.
 */
namespace BrideVik.Web.Interfaces
{
    public class ExecuteSpecificDueServerActionsRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public LicenseServerActionType ActionType { get; set; }
    }
}
