/*
 * Carries the IP address, TCP port and timeout for a Modbus TCP connection; the constructor stores
 * them without validation.
 */
using System.IO.Ports;

namespace BrideVik.Online.Modbus.Standard
{
	public sealed class TcpClientConfig
	{
		public int TcpPort { get; private set; }
		public string IpAddress { get; private set; }
		public int TimeoutInMilliseconds { get; private set; }

		public TcpClientConfig(string ipAddress, int tcpPort, int timeoutInMilliseconds)
		{
			IpAddress = ipAddress;
			TcpPort = tcpPort;
			TimeoutInMilliseconds = timeoutInMilliseconds;
		}
	}
}
