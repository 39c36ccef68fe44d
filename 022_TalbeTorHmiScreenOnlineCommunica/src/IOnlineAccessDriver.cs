/*
 * Extends IOnlineAccess with connect and disconnect calls, plus a connection state whose changes
 * are raised through IsConnectedChanged.
 */
using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccessDriver : IOnlineAccess
    {
        bool IsConnected { get; }

        OnlineOperationResult Connect();

        OnlineOperationResult Disconnect();

        event EventHandler IsConnectedChanged;
    }
}
