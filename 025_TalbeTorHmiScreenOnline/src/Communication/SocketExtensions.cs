/*
 * Adds a blocking connect with a time limit to Socket, and declares an empty WString class.
 */
using System;

using System.Net.Sockets;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public static class SocketExtensions
    {
        public static void Connect(this Socket socket, string host, int port, int timeoutMilliseconds)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");

            IAsyncResult result = socket.BeginConnect(host, port, null, null);

            // Blocks until the asynchronous connect finishes or the timeout runs out. A refused
            // connection still counts as finished, and EndConnect then throws its error.
            bool success = result.AsyncWaitHandle.WaitOne(new TimeSpan(0, 0, 0, 0, timeoutMilliseconds), true);
            if (success)
            {
                socket.EndConnect(result);
            }
            else
            {
                socket.Close();
                throw new SocketException(10060); // WSAETIMEDOUT: connection timed out
            }
        }
    }

    public sealed class WString
    {
        public WString()
        {
        }
    }
}
