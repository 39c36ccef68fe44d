/*
 * Request data naming a license by domain and license name, with admin credentials and a
 * CurrentAppDesignerVersion string.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetPerpetualLicenseInfoRequest
    {
        public string DomainName { get; set; }

        public string LicenseName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string CurrentAppDesignerVersion { get; set; }
    }
}
