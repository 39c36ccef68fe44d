/*
 * Holds admin credentials, a partner, a nullable partner customer, a language code, a product
 * type, a nullable user count and a quantity, with no logic.
 */
namespace BrideVik.Web.Interfaces
{
    public class CalculatePartneOrderRequest
    {
        public string AdminUserName { get; set; }
        public string AdminUserPassword { get; set; }
        public int PartnerId { get; set; }
        public int? PartnerCustomerId { get; set; }
        public string LanguageCode { get; set; }
        public PartnerProductType ProductType { get; set; }
        public int? GrantedUsersCount { get; set; }
        public int Quantity { get; set; }
    }
}
