/*
 * Admin credentials plus an optional LicenseUsageType that stays null when not set.
 */
namespace BrideVik.Web.Interfaces
{
    public class GetAllLicenseInfosRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public LicenseUsageType? LicenseUsageType { get; set; }
    }
}
