// Stand-in for S7.Net.Plc (S7netplus): an S7 connection, made here to the in-memory PlcDevice at the IP address;
// a PLC with another rack or slot refuses the connection, as a real one does.
using System.Threading;
using System.Threading.Tasks;

namespace S7.Net
{
    public class Plc
    {
        private readonly string m_Ip;
        private readonly short m_Rack;
        private readonly short m_Slot;
        private PlcDevice m_Device;

        /// <summary>
        /// The CPU type is ignored here, while S7netplus uses it to build the connection request.
        /// </summary>
        public Plc(CpuType cpu, string ip, short rack, short slot)
        {
            m_Ip = ip;
            m_Rack = rack;
            m_Slot = slot;
        }

        /// <summary>
        /// These timeouts are stored but never applied here; in S7netplus they bound socket reads
        /// and writes.
        /// </summary>
        public int ReadTimeout { get; set; }

        public int WriteTimeout { get; set; }

        public bool IsConnected
        {
            get { return m_Device != null; }
        }

        public Task OpenAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                PlcDevice device = PlcDevice.Find(m_Ip);
                if (device == null)
                    throw new PlcException(ErrorCode.ConnectionError, "No PLC at " + m_Ip);
                if (device.Rack != m_Rack || device.Slot != m_Slot)
                    throw new PlcException(ErrorCode.ConnectionError, "Connection refused: no CPU at rack " + m_Rack + ", slot " + m_Slot);
                m_Device = device;
            }, cancellationToken);
        }

        public void Close()
        {
            m_Device = null;
        }

        public byte[] ReadBytes(DataType dataType, int db, int startByteAdr, int count)
        {
            return GetDevice().Read(dataType, db, startByteAdr, count);
        }

        public void WriteBytes(DataType dataType, int db, int startByteAdr, byte[] value)
        {
            GetDevice().Write(dataType, db, startByteAdr, value);
        }

        private PlcDevice GetDevice()
        {
            PlcDevice device = m_Device;
            if (device == null)
                throw new PlcException(ErrorCode.ConnectionError, "Not connected");
            return device;
        }
    }
}
