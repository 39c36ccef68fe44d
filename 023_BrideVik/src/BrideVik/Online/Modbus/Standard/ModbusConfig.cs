/*
 * Holds the settings for one Modbus connection: slave id, addressing mode, byte order, register
 * offset and either a serial or a TCP transport. Each constructor stores only its own transport
 * object and leaves the other property null, so whichever one is set tells the transport in use.
 */
using System;
using System.IO.Ports;

namespace BrideVik.Online.Modbus.Standard
{
	public sealed class ModbusConfig
	{
		public int SlaveId { get; private set; }
		public VirtualRegisterSize VirtualRegisterSize { get; private set; }
		public int RegisterOffset { get; private set; }
		public ByteOrdering ByteOrdering { get; private set; }
		public TcpClientConfig TcpClientConfig { get; private set; }
		public SerialPortConfig SerialPortConfig { get; private set; }

		public ModbusConfig(int slaveId, VirtualRegisterSize virtualRegisterSize, ByteOrdering byteOrdering, int registerOffset, SerialPortConfig serialPort)
		{
			// Only the transport object is checked for null; the id, offset and enum values are
			// stored as given.
			if (serialPort == null)
			{
				throw new ArgumentNullException("serialPort");
			}
			this.SlaveId = slaveId;
			this.VirtualRegisterSize = virtualRegisterSize;
			this.ByteOrdering = byteOrdering;
			this.RegisterOffset = registerOffset;
			this.SerialPortConfig = serialPort;
		}

		public ModbusConfig(int slaveId, VirtualRegisterSize virtualRegisterSize, ByteOrdering byteOrdering, int registerOffset, TcpClientConfig tcpClientConfig)
		{
			if (tcpClientConfig == null)
			{
				throw new ArgumentNullException("tcpClientConfig");
			}
			this.SlaveId = slaveId;
			this.VirtualRegisterSize = virtualRegisterSize;
			this.ByteOrdering = byteOrdering;
			this.RegisterOffset = registerOffset;
			this.TcpClientConfig = tcpClientConfig;
		}
	}
}
