/*
 * Groups an AccountInfo with its license template, license and gateway model objects.
 */
namespace BrideVik.Web.Interfaces
{
    public class LicenseInfo
    {
        public AccountInfo AccountInfo { get; set; }

        public Model.LicenseTemplate LicenseTemplate { get; set; }

        public Model.License License { get; set; }

        public Model.Gateway Gateway { get; set; }
    }
}
