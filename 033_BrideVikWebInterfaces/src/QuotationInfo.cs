/*
 * Pairs a Quotation model with AccountInfo and LicenseTemplateInfo; the empty constructor leaves
 * all three null.
 */
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public class QuotationInfo
    {
        public QuotationInfo()
        {
        }

        public Quotation Quotation { get; set; }

        public AccountInfo AccountInfo { get; set; }

        public LicenseTemplateInfo LicenseTemplateInfo { get; set; }
    }
}
