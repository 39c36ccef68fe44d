/*
 * Request data naming a license by domain and license name, with admin credentials and a nullable
 * FinalDeletePerpetualLicenseId.
 */
namespace BrideVik.Web.Interfaces
{
    public class RemovePerpetualLicenseRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public string LicenseName { get; set; }

        public int? FinalDeletePerpetualLicenseId { get; set; }
    }
}
