/*
 * Adds a time-limited connect to Socket, built on the asynchronous BeginConnect/EndConnect pair.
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
                throw new ArgumentNullException(nameof(socket));

            IAsyncResult result = socket.BeginConnect(host, port, null, null);
            // Blocks until the connect attempt finishes or the timeout passes; EndConnect then
            // rethrows any connect failure.
            bool success = result.AsyncWaitHandle.WaitOne(new TimeSpan(0, 0, 0, 0, timeoutMilliseconds), true);

            if (success)
            {
                socket.EndConnect(result);
            }
            else
            {
                // On timeout the socket is closed before throwing, so callers cannot reuse it.
                socket.Close();
                throw new SocketException(10060); // Connection timed out
            }
        }
    }
}
