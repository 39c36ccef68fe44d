/*
 * Response holding a single license key as a string.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetMachineLicenseKeyResponse
    {
        public string Licensekey { get; set; }
    }
}
