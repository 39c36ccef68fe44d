/*
 * State of a hardware-bound license: current hardware id and activation time, license creation
 * time, full license name, template name, transfer period and limit, an optional operator device
 * count, and a user count mode.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class HardwareLicenseInfo
    {
        public string CurrentHardwareId { get; set; }

        public DateTime CurrentHardwareActivatedOn { get; set; }

        public DateTime LicenseCreatedOn { get; set; }

        public string FullyQualifiedLicenseName { get; set; }

        public string LicenseTemplateName { get; set; }

        public int LicenseTransferPeriodInMonths { get; set; }

        public int MaxAllowedNumberOfLicenseTransfers { get; set; }

        public int? NumberOfGrantedOperatorDevices { get; set; }

        public GatewayUserCountMode UserCountMode { get; set; }
    }
}
