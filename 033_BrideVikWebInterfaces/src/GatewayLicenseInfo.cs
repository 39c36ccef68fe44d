/*
 * License data for one gateway: id and name, optional expiry dates, feature, usage and period
 * types, three count limits, the fully qualified gateway name and a creation time.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class GatewayLicenseInfo
    {
        public int LicenseId { get; set; }

        public string LicenseName { get; set; }

        /// <summary>
        /// The two expiry dates are nullable, while CreatedOn is not and holds DateTime.MinValue
        /// when it is never assigned.
        /// </summary>
        public DateTime? ServiceExpiresOn { get; set; }

        public DateTime? SoftwareUpdateSupportExpiresOn { get; set; }

        public LicenseFeatureType LicenseFeatureType { get; set; }

        public LicenseUsageType LicenseUsageType { get; set; }

        public int MaxUsersCount { get; set; }

        public int MaxApplicationsCount { get; set; }

        public int MaxUsersCountPerApplication { get; set; }

        public LicensePeriodUsageType PeriodUsageType { get; set; }

        public string FullyQualifiedGatewayName { get; set; }

        public DateTime CreatedOn { get; set; }
    }
}
