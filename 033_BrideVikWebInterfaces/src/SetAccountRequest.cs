/*
 * Full account record for a set request: an int id, admin credentials, domain name and password,
 * form of address, company and person names, postal address, currency and language codes, a
 * contact email and two billing emails, a phone number and a website.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetAccountRequest
    {
        /// <summary>
        /// A non-nullable int, so an id that was never set reads as zero.
        /// </summary>
        public int Id { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string DomainName { get; set; }

        public string DomainPassword { get; set; }

        public FormOfAddressType FormOfAddressType { get; set; }

        public string CompanyName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string AddressField1 { get; set; }

        public string AddressField2 { get; set; }

        public string CountryCode { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public string Currency { get; set; }

        public string LanguageCode { get; set; }

        public string Email { get; set; }

        public string BillingEmail1 { get; set; }

        public string BillingEmail2 { get; set; }

        public string PhoneNumber { get; set; }

        public string Website { get; set; }
    }
}
