namespace BrideVik.Web.Interfaces.Model
{
    using System;

    using BrideVik.Web.Interfaces;

    /// <summary>
    /// Represents a partner
    /// </summary>
    public class Partner
    {
        public int Id { get; set; }

        public DateTime CreatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool IsDeleted { get; set; }

        // User info
        public string CompanyName { get; set; }
        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// One of the two billing email addresses.
        /// </summary>
        public string BillingEmail1 { get; set; }
        /// <summary>
        /// Second billing email address.
        /// </summary>
        public string BillingEmail2 { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// Address (line 1 and line 2) used for billing.
        /// </summary>
        public string AddressField1 { get; set; }
        public string AddressField2 { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Currency { get; set; }
        public string Website { get; set; }

        /// <summary>
        /// Selects which discount rules in DiscountRulesJson apply to the partner's bulk orders.
        /// </summary>
        public PartnerDiscountType DiscountType { get; set; }
        public PartnerInvoiceFrequencyType InvoiceFrequencyType { get; set; }

        /// <summary>
        /// When false, PartnerCustomer.HasCustomDiscount should not be honoured for this partner's
        /// customers.
        /// </summary>
        public bool AreCustomerSpecificDiscountsSupported { get; set; }
        public bool IsCountryRepresentative { get; set; }
        /// <summary>
        /// Comma-separated country codes, only meaningful when IsCountryRepresentative is true.
        /// </summary>
        public string CountryRepresentativeForCountryCodes { get; set; }


        public PartnerLicenseKeysRecipientType PreferredLicenseKeysRecipientType { get; set; }

        /// <summary>
        /// 2-letter country codes separated by commas. Empty string if all countries are (still) allowed. 
        /// Might show outdated data if no single keys have been published yet after a country has been removed
        /// from the list.
        /// </summary>
        public string LicenseKeyAllowedCountries { get; set; }

        /// <summary>
        /// Rules are stored as JSON text, so their layout is defined by the code that reads them,
        /// not by this entity.
        /// </summary>
        public string DiscountRulesJson { get; set; }
        public string CustomerSpecialDiscountsJson { get; set; }
        /// <summary>
        /// Discount currently in effect, derived from the rules above; it is copied into each order
        /// as AppliedDiscountPercentage.
        /// </summary>
        public float CurrentDiscountPercentage { get; set; }
        public string CommissionRulesJson { get; set; }
    }
}
