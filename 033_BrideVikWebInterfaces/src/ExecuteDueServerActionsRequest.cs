/*
 * Request data holding only an admin user name and password.
 */
namespace BrideVik.Web.Interfaces
{
    public class ExecuteDueServerActionsRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
