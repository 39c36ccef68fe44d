/*
 * Request data with a domain name, admin credentials and the id of one invoice.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetInvoiceAsPdfRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int InvoiceId { get; set; }
    }
}
