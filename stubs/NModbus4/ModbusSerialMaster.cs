// Stands in for NModbus4's Modbus.Device.ModbusSerialMaster: a Modbus RTU master (address, PDU, CRC-16) over an IStreamResource.
using System;
using System.IO;
using Modbus.IO;

namespace Modbus.Device
{
    public class ModbusSerialMaster : ModbusMaster
    {
        private readonly IStreamResource m_StreamResource;

        private ModbusSerialMaster(IStreamResource streamResource)
        {
            m_StreamResource = streamResource;
        }

        public static ModbusSerialMaster CreateRtu(IStreamResource streamResource)
        {
            if (streamResource == null)
                throw new ArgumentNullException(nameof(streamResource));
            return new ModbusSerialMaster(streamResource);
        }

        protected override byte[] SendReceive(byte slaveAddress, byte[] pdu)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            AppendCrc(frame);
            m_StreamResource.DiscardInBuffer();
            m_StreamResource.Write(frame, 0, frame.Length);

            var start = new byte[3];
            ReadExactly(m_StreamResource.Read, start, 0, start.Length);
            var response = new byte[3 + GetRemainingPduLength(start[1], start[2]) + 2];
            Array.Copy(start, response, start.Length);
            ReadExactly(m_StreamResource.Read, response, start.Length, response.Length - start.Length);

            var crc = Crc(response, response.Length - 2);
            if (response[0] != slaveAddress || response[response.Length - 2] != (byte)crc || response[response.Length - 1] != (byte)(crc >> 8))
                throw new IOException("Modbus RTU response has a wrong address or checksum.");

            var result = new byte[response.Length - 3];
            Array.Copy(response, 1, result, 0, result.Length);
            return result;
        }

        private static void AppendCrc(byte[] frame)
        {
            var crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        private static ushort Crc(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
