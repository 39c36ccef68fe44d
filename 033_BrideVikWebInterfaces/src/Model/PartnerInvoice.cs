namespace BrideVik.Web.Interfaces.Model
{
    using System;

    using BrideVik.Web.Interfaces;

    /// <summary>
    /// Invoice to a partner, made of PartnerInvoicePosition rows; a batch invoice covers orders
    /// between BatchInvoiceFrom and BatchInvoiceTo.
    /// </summary>
    public class PartnerInvoice
    {
        public int Id { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// True for invoices covering multiple orders in a certain time span. This is needed for aggregated invoices.
        /// </summary>
        public bool IsBatchInvoice { get; set; }
        /// <summary>
        /// Only set when IsBatchInvoice is true.
        /// </summary>
        public DateTime? BatchInvoiceFrom { get; set; }
        public DateTime? BatchInvoiceTo { get; set; }

        /// <summary>
        /// This would be our internal invoice ID seen by the partner and output to PDF. Might be null.
        /// </summary>
        public string PublicInvoiceId { get; set; }

        public int PartnerId { get; set; }

        public float TaxInPercentage { get; set; }
        public string AddresseeCountryCode { get; set; }
        public string AddresseeEmail { get; set; }
        public string Currency { get; set; }
        public string AddresseeLine1 { get; set; }
        public string AddresseeLine2 { get; set; }
        public string AddresseeLine3 { get; set; }
        public string AddresseeLine4 { get; set; }
        public string AddresseeLine5 { get; set; }


        /// <summary>
        /// Gross includes TaxInPercentage on top of the net amount.
        /// </summary>
        public float TotalBillingAmountGross { get; set; }
        public float TotalBillingAmountNet { get; set; }

        /// <summary>
        /// Is set by person which actually (manually) sends the invoice to accounting, might be null if not attempted yet.
        /// </summary>
        public DateTime? InvoiceSentOn { get; set; }

        /// <summary>
        /// Tracks the manual handover to accounting after InvoiceSentOn.
        /// </summary>
        public InvoiceAccountingState AccountingState { get; set; }
    }
}
