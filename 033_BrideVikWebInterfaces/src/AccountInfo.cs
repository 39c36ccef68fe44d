/*
 * Plain data holder for one account: a numeric id plus domain name, company name, form of address,
 * person name and country code.
 */
namespace BrideVik.Web.Interfaces
{
    public class AccountInfo
    {
        public int AccountId { get; set; }

        public string DomainName { get; set; }

        public string CompanyName { get; set; }

        public FormOfAddressType FormOfAddressType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CountryCode { get; set; }
    }
}
