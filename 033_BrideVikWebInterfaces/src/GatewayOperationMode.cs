namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the operation mode of the HMIG.
    /// </summary>
    public enum GatewayOperationMode
    {
        /// <summary>
        /// The HMIG has not yet transmitted its operation mode.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// The direct connection mode using the UPnP protocol to configure the firewall.
        /// </summary>
        DirectUpnp = 1,

        /// <summary>
        /// The direct connection mode using manually configured router port forwarding for configuring the firewall.
        /// </summary>
        DirectManual = 2,

        /// <summary>
        /// The connection mode for LAN only operation of the Operator UI Devices.
        /// </summary>
        LanOnly = 3,

        /// <summary>
        /// The relay connection mode where HMIG fetches incoming connections by periodic outgoing connections.
        /// </summary>
        Relay = 4,

        /// <summary>
        /// The connection mode for offline server operation using an existing database.
        /// </summary>
        OfflineServer = 5
    }
}
