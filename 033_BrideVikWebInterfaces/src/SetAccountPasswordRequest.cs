/*
 * Request data with an admin user name, a domain name, a Password and a NewPassword.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetAccountPasswordRequest
    {
        public string AdminUserName { get; set; }

        public string DomainName { get; set; }

        public string Password { get; set; }

        public string NewPassword { get; set; }
    }
}
