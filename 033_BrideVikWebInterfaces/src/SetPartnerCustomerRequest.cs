/*
 * Holds admin credentials and a partner customer's record: id, owning partner id, company and
 * contact names, form of address, email, a nullable expected quantity, a custom discount flag with
 * its percentage, and a comment.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetPartnerCustomerRequest
    {
        public int Id { get; set; }
        public int PartnerId { get; set; }
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }

        public string CompanyName { get; set; }
        public FormOfAddressType FormOfAddressType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        public int? ExpectedQuantity { get; set; }
        public bool HasCustomDiscount { get; set; }
        public float CustomDiscountPercentage { get; set; }
        public string Comment { get; set; }
    }
}
