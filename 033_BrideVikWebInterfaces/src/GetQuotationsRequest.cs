/*
 * Holds a domain name, admin credentials and a flag named AllowExpired.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetQuotationsRequest
    {
        public string DomainName { get; set; }
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public bool AllowExpired { get; set; }
    }
}
