namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Defines how users are actually counted for license purposes and whether their is either
    /// a central project server with per site Operator in use (PerRegistration), or individual devices have their own Operator (e.g. iOS apps).
    /// </summary>
    public enum GatewayUserCountMode
    {
        /// <summary>
        /// Loads of devices often are co-located in an industrial environment and connect to a central server.
        /// We only need to count how many users work simultaneously together with that server.
        /// </summary>
        PerRegistration = 0,

        /// <summary>
        /// Our devices are counted individually, no matter to which project servers they will connect (e.g. android/iOS/Windows store).
        /// </summary>
        PerOperatorDevice = 1
    }
}
