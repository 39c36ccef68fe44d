/*
 * Holds a domain name, admin credentials and a nullable account id filter.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetQuotationInfosRequest
    {
        public string DomainName { get; set; }
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public int? AccountIdFilter { get; set; }
    }
}
