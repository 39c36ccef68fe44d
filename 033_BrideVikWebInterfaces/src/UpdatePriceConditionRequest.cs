/*
 * Holds admin credentials, a price condition id, and its new software and service discount
 * percentages.
 */
namespace BrideVik.Web.Interfaces
{
    public class UpdatePriceConditionRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public int PriceConditionId { get; set; }
        public float SoftwareDiscountPercentage { get; set; }
        public float ServiceDiscountPercentage { get; set; }
    }
}
