/*
 * Summary of a license template: id, name, product, usage, feature and period types, an internal
 * flag, and an int version number.
 */
namespace BrideVik.Web.Interfaces
{
    public class LicenseTemplateInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public LicensedProductType LicensedProductType { get; set; }

        public LicenseUsageType LicenseUsageType { get; set; }

        public LicenseFeatureType LicenseFeatureType { get; set; }

        public LicensePeriodUsageType LicensePeriodUsageType { get; set; }

        public bool IsInternal { get; set; }

        public int Version { get; set; }
    }
}
