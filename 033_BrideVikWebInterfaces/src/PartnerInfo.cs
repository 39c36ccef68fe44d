/*
 * Partner summary: numeric id, company name, form of address, first and last name, and country
 * code.
 */
namespace BrideVik.Web.Interfaces
{
    public class PartnerInfo
    {
        public int PartnerId { get; set; }

        public string CompanyName { get; set; }

        public FormOfAddressType FormOfAddressType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CountryCode { get; set; }
    }
}
