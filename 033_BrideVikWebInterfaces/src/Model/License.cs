/*
 * A license held by an account and tied to a LicenseTemplate by id. It carries the granted user
 * counts, service and update expiry dates, hardware binding state, and the names and password
 * stored with it. It has only plain properties and no behaviour.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class License
    {
        public int Id { get; set; }
        public int LicenseTemplateId { get; set; }
        public int AccountId { get; set; }
        
        /// <summary>
        /// Defines, whether the license is still active or a newly created license is
        /// present. This is used for handling version upgrades or renewal.
        /// </summary>
        public bool IsActive { get; set; }
        public string Comment { get; set; }
        public DateTime? SoftwareUpdateSupportExpiresOn { get; set; }
        public int? GatewayId { get; set; }
        public int AssociatedMachineIdChangedCount { get; set; }
        public string AssociatedMachineId { get; set; }
        public string MachineLicenseKey { get; set; }
        public bool IsAutoRenewalEnabled { get; set; }
        /// <summary>
        /// This is not nullable, unlike SoftwareUpdateSupportExpiresOn, so an unset value is
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ServiceExpiresOn { get; set; }
        public int GrantedUsersCount { get; set; }
        public int? GrantedApplicationsCount { get; set; }
        public int? GrantedUsersCountPerApplication { get; set; }
        public DateTime? RenewalReminderSentOn { get; set; }
        public DateTime CreatedOn { get; set; }

        public DateTime? DeletedOn { get; set; }

        public string Password { get; set; }
        public bool UseAccountPassword { get; set; }
        public string Name { get; set; }
        public string LicenseeName { get; set; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// The current hardware id and the time it was activated; the time is null when it was
        /// never set.
        /// </summary>
        public string CurrentHardwareId { get; set; }
        public DateTime? CurrentHardwareIdActivatedOn { get; set; }

        /// <summary>
        /// These share names with the LicenseTemplate limits, and BindHardwareLicenseResultType has
        /// results named for each limit, AllPossibleTransfersAlreadyUsed and
        /// LicenseTransferPeriodExpired.
        /// </summary>
        public int MaxAllowedNumberOfHardwareLicenseTransfers { get; set; } 
        public int HardwareLicenseTransferPeriodInMonths { get; set; } 
        public DateTime? LastAccessedOn { get; set; }

        public string ClientSoftwareVersion { get; set; }

        /// <summary>
        /// Nullable, like LicenseKey.LicenseId on the other side.
        /// </summary>
        public int? LicenseKeyId { get; set; }
    }
}
