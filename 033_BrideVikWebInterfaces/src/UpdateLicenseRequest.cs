/*
 * Request data carrying a license id, admin credentials, and new values for expiry dates, user and
 * application counts, hardware transfer limits and template, plus a one-off cost and a comment.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class UpdateLicenseRequest
    {
        public int LicenseId { get; set; }

        public string AdminUserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The service expiry is required while the support expiry is nullable; a
        /// NewServiceExpiresOn that is never assigned holds DateTime.MinValue.
        /// </summary>
        public DateTime NewServiceExpiresOn { get; set; }

        public DateTime? NewSoftwareUpdateSupportExpiresOn { get; set; }

        public int NewGrantedUsersCount { get; set; }

        public int? NewGrantedApplicationsCount { get; set; }

        public int? NewGrantedUsersCountPerApplication { get; set; }

        public int NewMaxAllowedNumberOfHardwareLicenseTransfers { get; set; }

        public int NewHardwareLicenseTransferPeriodInMonths { get; set; }

        public int NewLicenseTemplateId { get; set; }

        public float OneOffCost { get; set; }

        public string UpdateComment { get; set; }
    }
}
