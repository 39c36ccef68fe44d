/*
 * Response data: a result type, license key content and its signature as strings, and a
 * HardwareLicenseInfo record.
 */
namespace BrideVik.Web.Interfaces
{
    public class BindHardwareLicenseResponse
    {
        public BindHardwareLicenseResultType ResultType { get; set; }

        public string LicensekeyContent { get; set; }

        public string LicensekeySignature { get; set; }

        public HardwareLicenseInfo HardwareLicenseInfo { get; set; }
    }
}
