/*
 * Pairs an Invoice model with its license name, AccountInfo and LicenseTemplateInfo; the explicit
 * empty constructor leaves all of them null.
 */
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.Interfaces
{
    public class InvoiceInfo
    {
        public InvoiceInfo()
        {
        }

        public Invoice Invoice { get; set; }

        public string LicenseName { get; set; }

        public AccountInfo AccountInfo { get; set; }

        public LicenseTemplateInfo LicenseTemplateInfo { get; set; }
    }
}
