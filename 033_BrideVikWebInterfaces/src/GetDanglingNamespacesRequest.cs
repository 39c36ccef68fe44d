/*
 * Holds only an admin user name and password, with no logic.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetDanglingNamespacesRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
    }
}
