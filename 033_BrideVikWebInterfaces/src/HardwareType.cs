namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of hardware the request to the License Gateway originates from. 
    /// Note that we currently have two different licensing schemes: floating licenses for the OperatorDevice
    /// and named user licences for the GatewayPc. Currently both hardware types must be distinguished, as
    /// POST requests are allowed from OperatorDevices, but the gateway only accepts request from the GatewayPc.
    /// </summary>
    public enum HardwareType
    {
        /// <summary>
        /// The request originates from an Operator UI device.
        /// </summary>
        OperatorDevice = 0,


        /// <summary>
        /// In case of historically hardware dependent licensing, the 
        /// request originates from HMI Gateway PC.
        /// </summary>
        GatewayPc = 1
    }
}
