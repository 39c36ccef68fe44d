/*
 * Request data with admin credentials, a domain name, and a nullable FinalDeleteAccountId.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemoveAccountRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string DomainName { get; set; }

        public int? FinalDeleteAccountId { get; set; }
    }
}
