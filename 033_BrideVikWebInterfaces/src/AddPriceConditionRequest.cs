/*
 * Holds admin credentials and one account's software and service discount percentages for a
 * license template, all as plain settable properties.
 */
namespace BrideVik.Web.Interfaces
{
    public class AddPriceConditionRequest
    {
        public string AdminUserName { get; set; }
        public string Password { get; set; }
        public int AccountId { get; set; }
        public int LicenseTemplateId { get; set; }
        public float SoftwareDiscountPercentage { get; set; }
        public float ServiceDiscountPercentage { get; set; }
    }
}
