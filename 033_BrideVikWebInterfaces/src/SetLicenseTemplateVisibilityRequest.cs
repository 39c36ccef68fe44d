/*
 * Request data with admin credentials, a license template id, and the new IsInternal value.
 */
namespace BrideVik.Web.Interfaces
{
    public class SetLicenseTemplateVisibilityRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int LicenseTemplateId { get; set; }

        public bool NewIsInternal { get; set; }
    }
}
