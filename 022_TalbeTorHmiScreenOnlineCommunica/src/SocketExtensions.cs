using System;
using System.Net.Sockets;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public static class SocketExtensions
	{
		/// <summary>
		/// Overload for the standard Connect method, running asynchronous to allow a timeout.
		/// </summary>
		/// <param name="socket"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="timeoutMilliseconds"></param>
		public static void Connect ( this Socket socket, string host, int port, int timeoutMilliseconds )
		{
			if ( socket == null )
			{
				throw new ArgumentNullException ( nameof ( socket ) );
			}
			var result = socket.BeginConnect ( host, port, null, null );

			// Waits at most timeoutMilliseconds; TimeSpan normalizes large millisecond counts into
			// seconds and minutes.
			var success = result.AsyncWaitHandle.WaitOne ( new TimeSpan ( 0, 0, 0, 0, timeoutMilliseconds ), true );
			if ( success )
			{
				socket.EndConnect ( result );
			}
			else
			{
				socket.Close ();
				// 10060 is the Windows socket error code for a connection timeout. The socket is
				// closed first so the pending connect is abandoned.
				throw new SocketException ( 10060 );
			}
		}
	}
}
