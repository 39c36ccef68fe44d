/*
 * Result data: an optional software update support expiry date, plus licensee and application
 * names.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public class GetPerpetualLicenseInfoResult
    {
        public DateTime? SoftwareUpdateSupportExpiresOn { get; set; }

        public string LicenseeName { get; set; }

        public string ApplicationName { get; set; }
    }
}
