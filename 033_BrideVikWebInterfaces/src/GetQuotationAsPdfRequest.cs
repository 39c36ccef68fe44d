/*
 * Holds a domain name, admin credentials and the id of one quotation.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetQuotationAsPdfRequest
    {
        public string DomainName { get; set; }
        public string AdminUserName { get; set; }
        public string Password { get; set; }

        public int QuotationId { get; set; }
    }
}
