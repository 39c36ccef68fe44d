namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Interface that contains everything a driver has to be able to do
    /// </summary>
    public interface IOnlineAccessDriver : IOnlineAccess
    {
        /// <summary>
        /// True connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Establish a connection
        /// </summary>
        /// <returns>Enumeration with information about success or failure</returns>
        OnlineOperationResult Connect();

        /// <summary>
        /// Terminate a connection
        /// </summary>
        /// <returns>Enumeration with information about success or failure</returns>
        OnlineOperationResult Disconnect();
        /// <summary>
        /// Occurs when connect and disconnect are fired.
        /// </summary>
        event System.EventHandler IsConnectedChanged;
    }
}
