/*
 * Request data naming a license template by id, with admin credentials and an IsFinalDelete flag.
 */
namespace BrideVik.Web.Interfaces
{
    public class DeactivateLicenseTemplateRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int LicenseTemplateId { get; set; }

        public bool IsFinalDelete { get; set; }
    }
}
