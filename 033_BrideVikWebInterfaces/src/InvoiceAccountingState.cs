/*
 * Accounting progress of an invoice; NotStarted is 0, so Invoice and PartnerInvoice start there by
 * default.
 */
namespace BrideVik.Web.Interfaces
{
    public enum InvoiceAccountingState
    {
        NotStarted = 0,
        InWork = 1,
        Finished = 2
    }
}
