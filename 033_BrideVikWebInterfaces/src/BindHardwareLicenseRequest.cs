/*
 * Request data for binding a license to hardware: domain, admin credentials, license name,
 * hardware id and type, and a software version string.
 */
namespace BrideVik.Web.Interfaces
{
    public class BindHardwareLicenseRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string LicenseName { get; set; }

        public string HardwareId { get; set; }

        public HardwareType HardwareType { get; set; }

        public string SoftwareVersion { get; set; }
    }
}
