/*
 * Request data carrying an invoice id plus an admin user name and password.
 */
namespace BrideVik.Web.Interfaces
{
    public class CancelInvoiceRequest
    {
        public int InvoiceId { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }
    }
}
