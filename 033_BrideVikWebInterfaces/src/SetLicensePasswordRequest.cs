/*
 * Request data with an admin user name, domain and license names, a password, a UseAccountPassword
 * flag, and the new password.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetLicensePasswordRequest
    {
        public string AdminUserName { get; set; }

        public string DomainName { get; set; }

        public string LicenseName { get; set; }

        public string Password { get; set; }

        public bool UseAccountPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
