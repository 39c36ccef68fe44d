/*
 * Holds a domain name, admin credentials, and the license template, granted user count and project
 * reference and name for a quotation, with no logic.
 */
namespace BrideVik.Web.Interfaces
{
    public class AddQuotationRequest
    {
        public string DomainName { get; set; }
        public string AdminUserName { get; set; }
        public string Password { get; set; }

        public int LicenseTemplateId { get; set; }
        public int GrantedUsersCount { get; set; }
        public string ProjectReference { get; set; }
        public string ProjectName { get; set; }
    }
}
