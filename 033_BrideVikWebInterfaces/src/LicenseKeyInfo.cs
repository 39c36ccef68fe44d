/*
 * Groups a license key with its partner, partner order, license and account model objects, plus an
 * int OriginalLicenseTemplateId.
 */
namespace BrideVik.Web.Interfaces
{
    public class LicenseKeyInfo
    {
        public Model.LicenseKey LicenseKey { get; set; }

        public Model.Partner Partner { get; set; }

        public Model.PartnerOrder PartnerOrder { get; set; }

        public Model.License License { get; set; }

        public Model.Account Account { get; set; }

        public int OriginalLicenseTemplateId { get; set; }
    }
}
