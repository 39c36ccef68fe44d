/*
 * Bundles a license fee with its license, license template, gateway and account model objects, all
 * as settable references.
 */
namespace BrideVik.Web.Interfaces
{
    public class FullLicenseFeeInfo
    {
        public Model.LicenseFeeBase LicenseFee { get; set; }

        public Model.License License { get; set; }

        public Model.LicenseTemplate LicenseTemplate { get; set; }

        public Model.Gateway Gateway { get; set; }

        public Model.Account Account { get; set; }
    }
}
