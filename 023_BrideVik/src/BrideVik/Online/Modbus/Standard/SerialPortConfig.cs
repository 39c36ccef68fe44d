/*
 * Carries the serial port settings for a Modbus connection, stored as given without checks; Parity
 * and StopBits come from System.IO.Ports.
 */
using System.IO.Ports;

namespace BrideVik.Online.Modbus.Standard
{
	public sealed class SerialPortConfig
	{
		public string PortName { get; private set; }
		public BaudRate BaudRate { get; private set; }
		public int Databits { get; private set; }
		public Parity Parity { get; private set; }
		public StopBits StopBits { get; private set; }
		public int TimeoutInMilliseconds { get; private set; }

		/// <summary>
		/// The baud rate stays an enum; ModbusUtilities.GetBaudRate turns it into the numeric rate.
		/// </summary>
		public SerialPortConfig(string portName, BaudRate baudRate, int dataBits, Parity parity, StopBits stopBits, int timeoutInMilliseconds)
		{
			PortName = portName;
			BaudRate = baudRate;
			Databits = dataBits;
			Parity = parity;
			StopBits = stopBits;
			TimeoutInMilliseconds = timeoutInMilliseconds;
		}
	}
}
