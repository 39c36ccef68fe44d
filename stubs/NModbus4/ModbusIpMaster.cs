// Stands in for NModbus4's Modbus.Device.ModbusIpMaster: a Modbus TCP master (MBAP header over a TcpClient).
using System;
using System.IO;
using System.Net.Sockets;

namespace Modbus.Device
{
    public class ModbusIpMaster : ModbusMaster
    {
        private readonly TcpClient m_TcpClient;
        private ushort m_TransactionId;

        private ModbusIpMaster(TcpClient tcpClient)
        {
            m_TcpClient = tcpClient;
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient)
        {
            if (tcpClient == null)
                throw new ArgumentNullException(nameof(tcpClient));
            return new ModbusIpMaster(tcpClient);
        }

        protected override byte[] SendReceive(byte slaveAddress, byte[] pdu)
        {
            var stream = m_TcpClient.GetStream();
            stream.ReadTimeout = m_TcpClient.ReceiveTimeout;
            stream.WriteTimeout = m_TcpClient.SendTimeout;
            ushort transactionId = ++m_TransactionId;
            int length = pdu.Length + 1;

            var frame = new byte[6 + length];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = slaveAddress;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            stream.Write(frame, 0, frame.Length);

            var header = new byte[7];
            ReadExactly(stream.Read, header, 0, header.Length);
            int responseLength = (header[4] << 8) | header[5];
            if (((header[0] << 8) | header[1]) != transactionId || responseLength < 3)
                throw new IOException("Unexpected Modbus TCP response header.");

            var response = new byte[responseLength - 1];
            ReadExactly(stream.Read, response, 0, response.Length);
            return response;
        }
    }
}
