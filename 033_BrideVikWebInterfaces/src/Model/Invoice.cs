/*
 * An invoiced license fee for an account: it adds payment, accounting and charge details to the
 * pricing and addressee fields inherited from LicenseFeeBase.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class Invoice : LicenseFeeBase
    {
        public int LicenseId { get; set; }
        public int? GatewayId { get; set; }
        /// <summary>
        /// A new Invoice defaults to PaymentState.Open, InvoiceAccountingState.NotStarted and
        /// PaymentMethodType.None, since each is the 0 member.
        /// </summary>
        public PaymentState State { get; set; }
        public string OrderedBy { get; set; }
        public DateTime? InvoiceSentOn { get; set; }
        public InvoiceAccountingState AccountingState { get; set; }
        public string BookingReference { get; set; }

        public int? BasedOnQuotationId { get; set; }
        public string PaymentIntentId { get; set; }

        public Interfaces.PaymentMethodType PaymentMethodType { get; set; }

        /// <summary>
        /// The charged amount, currency and fee are stored apart from the inherited
        /// TotalBillingAmountNet and Currency.
        /// </summary>
        public float ChargedNetAmount { get; set; }
        public string ChargedCurrency { get; set; }
        public float ChargedPaymentFee { get; set; }
    }
}
