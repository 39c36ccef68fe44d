/*
 * Request data for adding a perpetual license: domain and admin credentials, template id, license
 * password and flag, license, licensee and application names, transfer settings, user count and
 * two optional ids.
 */
namespace BrideVik.Web.Interfaces
{
    public class AddPerpetualLicenseRequest
    {
        public string DomainName { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int LicenseTemplateId { get; set; }

        public string LicensePassword { get; set; }

        public bool UseAccountPassword { get; set; }

        public string LicenseName { get; set; }

        public string LicenseeName { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>
        /// Both transfer settings are nullable here, so a request can leave them unset, unlike the
        /// non-nullable int versions in CreateLicenseTemplateRequest.
        /// </summary>
        public int? MaxAllowedNumberOfHardwareLicenseTransfers { get; set; }

        public int? HardwareLicenseTransferPeriodInMonths { get; set; }

        public int GrantedUsersCount { get; set; }

        public int? BasedOnQuotationId { get; set; }

        public int? LicenseKeyId { get; set; }
    }
}
