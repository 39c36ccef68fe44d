/*
 * A partner's bulk order of license keys for one product and license template. It holds the
 * applied discount, currency factor, unit and total prices, the key recipient, and markers for
 * deletion, invoicing and key publication.
 */
namespace BrideVik.Web.Interfaces.Model
{
    using System;

    using BrideVik.Web.Interfaces;

    /// <summary>
    /// A partner's bulk order.
    /// </summary>
    public class PartnerOrder
    {
        public int Id { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Together with CreatedByUserId this names the creator, as in PartnerCustomer; UserIdType
        /// defaults to AdminUser.
        /// </summary>
        public UserIdType CreatedByUserIdType { get; set; }

        public int CreatedByUserId { get; set; }

        public DateTime? DeletedOn { get; set; }
        public bool IsDeleted { get; set; }

        public bool IsInvoiced { get; set; }

        public int PartnerId { get; set; }
        public string PublicOrderId { get; set; }

        public string ProductId { get; set; }
        public long ArticleNumber { get; set; }
        /// <summary>
        /// Defaults to DirectLicense when not set.
        /// </summary>
        public PartnerProductType PartnerProductType { get; set; }
        public string LicenseAgreementVersion { get; set; }
        public int LicenseTemplateId { get; set; }
        
        public int? GrantedUsersCount { get; set; }

        /// <summary>
        /// Null when the order has no PartnerCustomer id.
        /// </summary>
        public int? PartnerCustomerId { get; set; }

        public float AppliedDiscountPercentage { get; set; }
        public float CurrencyFactor { get; set; }
        public string Currency { get; set; }

        // This refers to prices of a LICENSE KEY for one user; for 10 users the price is 10 times higher.
        public float UnitListPriceNetInCHF { get; set; }
        public int Quantity { get; set; }
        public float UnitPriceNet { get; set; }

        // Total net price (all license keys)
        public float TotalPriceNet { get; set; }

        public string LicenseKeysRecipientEmail { get; set; }
        public string Reference { get; set; }
        public string Comment { get; set; }
        public string AllowedCountries { get; set; }
        /// <summary>
        /// Nullable time at which the order's keys were published.
        /// </summary>
        public DateTime? LicenseKeysPublishedOn { get; set; }
    }
}
