// Stands in for NModbus4's Modbus.Device.ModbusMaster: builds the Modbus request PDUs and reads the
// response PDUs; the transport (TCP or RTU) is left to the derived masters.
using System;
using System.Collections.Generic;
using System.IO;

namespace Modbus.Device
{
    public abstract class ModbusMaster
    {
        /// <summary>
        /// Neither register read checks numberOfPoints, so zero sends a request and returns an
        /// empty array. NModbus4 throws ArgumentException for counts outside 1 to 125 here, and
        /// outside 1 to 2000 for ReadCoils and ReadInputs.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadBits(1, slaveAddress, startAddress, numberOfPoints);

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
            ReadBits(2, slaveAddress, startAddress, numberOfPoints);

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value) =>
            Transact(slaveAddress, Request(5, coilAddress, value ? (ushort)0xFF00 : (ushort)0));

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            // A null array throws ArgumentException here, where NModbus4 throws
            // ArgumentNullException. More than 123 registers are sent as they are, while NModbus4
            // rejects that count with ArgumentException.
            if (data == null || data.Length == 0)
                throw new ArgumentException("No registers to write.", nameof(data));

            var pdu = new List<byte>(Request(16, startAddress, (ushort)data.Length)) { (byte)(data.Length * 2) };
            foreach (var register in data)
            {
                pdu.Add((byte)(register >> 8));
                pdu.Add((byte)register);
            }
            Transact(slaveAddress, pdu.ToArray());
        }

        /// <summary>
        /// Sends one request PDU (function code first) to the slave and returns its response PDU.
        /// </summary>
        protected abstract byte[] SendReceive(byte slaveAddress, byte[] pdu);

        /// <summary>
        /// Length of the rest of a response PDU after its first two bytes (function code and the
        /// byte after it), without any checksum.
        /// </summary>
        protected static int GetRemainingPduLength(byte functionCode, byte secondByte)
        {
            if ((functionCode & 0x80) != 0)
                return 0;
            return functionCode <= 4 ? secondByte : 3;
        }

        protected static void ReadExactly(Func<byte[], int, int, int> read, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = read(buffer, offset, count);
                if (n <= 0)
                    throw new IOException("The Modbus device closed the connection.");
                offset += n;
                count -= n;
            }
        }

        private ushort[] ReadRegisters(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var response = Transact(slaveAddress, Request(functionCode, startAddress, numberOfPoints));
            var registers = new ushort[numberOfPoints];
            if (response[1] < numberOfPoints * 2)
                throw new IOException("Modbus response is too short.");
            for (int i = 0; i < registers.Length; i++)
                registers[i] = (ushort)((response[2 + 2 * i] << 8) | response[3 + 2 * i]);
            return registers;
        }

        private bool[] ReadBits(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var response = Transact(slaveAddress, Request(functionCode, startAddress, numberOfPoints));
            var bits = new bool[numberOfPoints];
            if (response[1] < (numberOfPoints + 7) / 8)
                throw new IOException("Modbus response is too short.");
            for (int i = 0; i < bits.Length; i++)
                bits[i] = (response[2 + i / 8] & (1 << (i % 8))) != 0;
            return bits;
        }

        private static byte[] Request(byte functionCode, ushort address, ushort value) =>
            new[] { functionCode, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };

        private byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            // Each request is sent once and any failure goes straight to the caller; NModbus4
            // masters retry a failed transaction as often as Transport.Retries says, 3 by default.
            var response = SendReceive(slaveAddress, pdu);
            if (response[0] == (pdu[0] | 0x80))
                throw new SlaveException(pdu[0], response[1]);
            if (response[0] != pdu[0])
                throw new IOException("Modbus response has function code " + response[0] + " instead of " + pdu[0] + ".");
            return response;
        }
    }
}
