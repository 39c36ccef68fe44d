using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Provides an interface to start and end an online access driver.
    /// </summary>
    public interface IOnlineAccessDriver : IOnlineAccess
    {
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Starts the online access.
        /// </summary>
        /// <returns></returns>
        OnlineOperationResult Connect();

        /// <summary>
        /// Stops the online access.
        /// </summary>
        /// <returns></returns>
        OnlineOperationResult Disconnect();

        /// <summary>
        /// Occurs when the value of the <see cref="IsConnected"/> property has changed.
        /// </summary>
        event EventHandler IsConnectedChanged;
    }
}
