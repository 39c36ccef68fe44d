/*
 * Pairs a PriceCondition model with an AccountInfo and a LicenseTemplateInfo.
 */
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public class PriceConditionInfo
    {
        public PriceCondition PriceCondition { get; set; }

        public AccountInfo AccountInfo { get; set; }

        public LicenseTemplateInfo LicenseTemplateInfo { get; set; }
    }
}
