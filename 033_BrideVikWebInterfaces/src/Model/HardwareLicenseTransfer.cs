/*
 * Records one move of a license from an old hardware id to a new one, with the time of the move.
 */
using System;

namespace BrideVik.Web.Interfaces.Model
{
    public class HardwareLicenseTransfer
    {
        public int Id { get; set; }

        public int LicenseId { get; set; }

        public DateTime TransferredOn { get; set; }

        public string OldHardwareId { get; set; }

        public string NewHardwareId { get; set; }
    }
}
