/*
 * Per-account discounts for one license template, holding software and service percentages named
 * like those in LicenseFeeBase.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class PriceCondition 
    {
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public int AccountId { get; set; }
        public int LicenseTemplateId { get; set; }
        public float SoftwareDiscountPercentage { get; set; }
        public float ServiceDiscountPercentage { get; set; }
    }
}
