// Stand-in for an S7 PLC on the network: a device is not rebuilt, so this keeps a PLC's memory areas
// (inputs, outputs, markers, data blocks) in this process under its IP address, rack and slot, filled by the run or test.
using System;
using System.Collections.Generic;

namespace S7.Net
{
    public sealed class PlcDevice
    {
        private static readonly Dictionary<string, PlcDevice> s_Devices = new Dictionary<string, PlcDevice>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> m_Areas = new Dictionary<string, byte[]>();

        private PlcDevice(short rack, short slot)
        {
            Rack = rack;
            Slot = slot;
        }

        public short Rack { get; private set; }

        public short Slot { get; private set; }

        /// <summary>Starts a PLC at the IP address, replacing one already there.</summary>
        public static PlcDevice Add(string ip, short rack, short slot)
        {
            lock (s_Devices)
                return s_Devices[ip] = new PlcDevice(rack, slot);
        }

        internal static PlcDevice Find(string ip)
        {
            lock (s_Devices)
            {
                PlcDevice device;
                s_Devices.TryGetValue(ip ?? "", out device);
                return device;
            }
        }

        /// <summary>Gives the PLC a memory area (db is used for data blocks only) and returns its bytes.</summary>
        public byte[] AddArea(DataType dataType, int db, int size)
        {
            lock (this)
                return m_Areas[Key(dataType, db)] = new byte[size];
        }

        internal byte[] Read(DataType dataType, int db, int startByteAdr, int count)
        {
            lock (this)
            {
                byte[] area = GetArea(dataType, db, startByteAdr, count, ErrorCode.ReadData);
                var data = new byte[count];
                Array.Copy(area, startByteAdr, data, 0, count);
                return data;
            }
        }

        internal void Write(DataType dataType, int db, int startByteAdr, byte[] value)
        {
            lock (this)
                Array.Copy(value, 0, GetArea(dataType, db, startByteAdr, value.Length, ErrorCode.WriteData), startByteAdr, value.Length);
        }

        private byte[] GetArea(DataType dataType, int db, int start, int count, ErrorCode errorCode)
        {
            byte[] area;
            if (!m_Areas.TryGetValue(Key(dataType, db), out area) || start < 0 || count < 0 || start + count > area.Length)
                throw new PlcException(errorCode, "Address out of range: " + dataType + " " + db + " " + start + " (" + count + " bytes)");
            return area;
        }

        private static string Key(DataType dataType, int db)
        {
            return dataType == DataType.DataBlock ? "DB" + db : dataType.ToString();
        }
    }
}
