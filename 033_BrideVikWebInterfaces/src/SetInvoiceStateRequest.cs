/*
 * Request data carrying admin credentials, an array of invoice ids, one new payment state and one
 * new accounting state.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetInvoiceStateRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int[] InvoiceIds { get; set; }

        public PaymentState NewInvoiceState { get; set; }

        public InvoiceAccountingState NewInvoiceAccountingState { get; set; }
    }
}
