/*
 * One calculated order line for a partner: template id, partner id and optional customer id,
 * product and article ids, a display name, user count and quantity, a discount, a currency and
 * three float net prices.
 */
namespace BrideVik.Web.Interfaces
{
    public class PartnerOrderCalculationInfo
    {
        public int LicenseTemplateId { get; set; }

        public int PartnerId { get; set; }

        public int? PartnerCustomerId { get; set; }

        public string ProductId { get; set; }

        public string ArticleId { get; set; }

        public string DisplayName { get; set; }

        public int? GrantedUsersCount { get; set; }

        public int Quantity { get; set; }

        public float AppliedDiscountPercentage { get; set; }

        public string Currency { get; set; }

        public float UnitListPriceNet { get; set; }

        public float UnitPriceNet { get; set; }

        public float TotalPriceNet { get; set; }
    }
}
