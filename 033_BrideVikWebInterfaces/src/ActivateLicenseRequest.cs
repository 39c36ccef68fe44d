/*
 * Request data carrying a license id plus an admin user name and password.
 */
namespace BrideVik.Web.Interfaces
{
    public class ActivateLicenseRequest
    {
        public int LicenseId { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
