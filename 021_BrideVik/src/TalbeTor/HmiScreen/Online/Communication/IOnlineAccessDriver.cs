/*
 * Adds a connection lifecycle to online access, plus an event raised when the connected state
 * changes.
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
