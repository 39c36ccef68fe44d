#region Using statements


#endregion

namespace BrideVik.Online.ControlLogix.Standard
{
    /// <summary>
    /// This class defines the connection parameters for an ENET connection to a Logix5000 controller
    /// </summary>
    public class ConnectionParameters
    {
        public byte PriorityAndTick;
        public byte ConnectionTimeoutTicks;

        public ushort ConnectionSerialNumber;

        public ushort VendorID;
        public uint OriginatorSerialNumber;

        public uint O2T_API;
        public uint T2O_API;

        /// <summary>
        /// SendUnitData writes O2T_CID into every connection-based address item, and
        /// SetSessionParameters resets it to 0.
        /// </summary>
        public uint O2T_CID { get; set; }
        public uint T2O_CID { get; set; }
    }
}
