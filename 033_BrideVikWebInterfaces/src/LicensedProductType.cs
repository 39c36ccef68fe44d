/*
 * Product that a LicenseTemplate licenses; Gateway is 0 and is therefore the default.
 */
namespace BrideVik.Web.Interfaces
{
    public enum LicensedProductType
    {
        Gateway = 0,
        Direct = 1
    }
}
