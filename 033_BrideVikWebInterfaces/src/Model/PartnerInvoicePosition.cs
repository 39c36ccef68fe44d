namespace BrideVik.Web.Interfaces.Model
{
    /// <summary>
    /// One order line of a partner invoice, with prices frozen at ordering time.
    /// </summary>
    public class PartnerInvoicePosition
    {
        public int Id { get; set; }

        public int PartnerInvoiceId { get; set; }

        public int PartnerOrderPositionId { get; set; }
        public string ProductId { get; set; }
        public int LicenseTemplateId { get; set; }
        public string LicenseAgreementVersion { get; set; }

        // Discount as applied at the time of ordering
        public float AppliedDiscount { get; set; }
        /// <summary>
        /// Converts ListPriceNetInCHF into the invoice currency.
        /// </summary>
        public float CurrencyFactor { get; set; }
        public float ListPriceNetInCHF { get; set; }

        /// <summary>
        /// Number of bulk licenses
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// Unit price after discount and currency conversion; TotalPrice is Price times Quantity,
        /// e.g. 3 keys at 40 give 120.
        /// </summary>
        public float Price { get; set; }
        /// <summary>
        /// Total price of all keys in this position (without additional fee for 'generate key').
        /// </summary>
        public float TotalPrice { get; set; }
    }
}
