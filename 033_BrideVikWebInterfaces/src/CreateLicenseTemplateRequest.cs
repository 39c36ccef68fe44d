/*
 * Request data for creating a license template: admin credentials, an optional template to start
 * from, a name and four type settings, renewal and visibility options, CHF prices, user and
 * application counts, billing and support periods, and hardware transfer limits.
 */
namespace BrideVik.Web.Interfaces
{
    public class CreateLicenseTemplateRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public int? OriginalLicenseTemplateId { get; set; }

        public string Name { get; set; }

        public LicensedProductType LicensedProductType { get; set; }

        public LicenseFeatureType LicenseFeatureType { get; set; }

        public LicenseUsageType LicenseUsageType { get; set; }

        public LicensePeriodUsageType LicensePeriodUsageType { get; set; }

        public bool IsRenewalAllowed { get; set; }

        public int? MaxLicensesPerAccount { get; set; }

        public int? RenewalLicenseTemplateId { get; set; }

        public int? AccountId { get; set; }

        public bool IsInternal { get; set; }

        public string InternalComment { get; set; }

        /// <summary>
        /// Prices are float values in CHF, so amounts carry binary floating-point rounding; for
        /// example, 0.1 is not stored exactly.
        /// </summary>
        public float SoftwarePricePerUserInCHF { get; set; }

        public float ServiceFeePerUserPerMonthInCHF { get; set; }

        /// <summary>
        /// The minimum and default counts are plain ints while the maximum is nullable; this class
        /// does not check that min &lt;= default &lt;= max.
        /// </summary>
        public int MinGrantedUsersCount { get; set; }

        public int? MaxGrantedUsersCount { get; set; }

        public int DefaultGrantedUsersCount { get; set; }

        public int? GrantedApplicationsCount { get; set; }
        
        public GatewayUserCountMode UserCountMode { get; set; }

        public int? GrantedUsersCountPerApplication { get; set; }

        public int? SoftwareUpdateSupportPeriodInYears { get; set; }

        public int ServiceBillingPeriodInMonths { get; set; }

        public float SoftwarePriceExtraInCHF { get; set; }

        public int MaxAllowedNumberOfHardwareLicenseTransfers { get; set; }

        public bool IsBoundToSpecificHardware { get; set; }

        public int HardwareLicenseTransferPeriodInMonths { get; set; }
    }
}
