/*
 * Holds admin credentials and a full partner record: id, deleted flag, company and contact data,
 * two billing emails, address, country, language, currency and website. It also holds the discount
 * type, invoice frequency, representative settings and current discount percentage. These are
 * plain settable properties, and no validation happens here.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetPartnerRequest
    {
        public int Id { get; set; }
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public bool IsDeleted { get; set; }

        public string CompanyName { get; set; }
        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string BillingEmail1 { get; set; }
        public string BillingEmail2 { get; set; }
        public string PhoneNumber { get; set; }

        public string AddressField1 { get; set; }
        public string AddressField2 { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Currency { get; set; }
        public string Website { get; set; }

        public PartnerDiscountType DiscountType { get; set; }
        public PartnerInvoiceFrequencyType InvoiceFrequencyType { get; set; }
        public bool AreCustomerSpecificDiscountsSupported { get; set; }
        public bool IsCountryRepresentative { get; set; }
        /// <summary>
        /// The represented country codes travel as one string, not as a list.
        /// </summary>
        public string CountryRepresentativeForCountryCodes { get; set; }
        public float CurrentDiscountPercentage { get; set; }

        /// <summary>
        /// The discount, commission and customer special discount rules travel as raw JSON text,
        /// and nothing in this class parses them.
        /// </summary>
        public string DiscountRulesJson { get; set; }
        public string CommissionRulesJson { get; set; }
        public string CustomerSpecialDiscountsJson { get; set; }
    }
}
