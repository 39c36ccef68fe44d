// Stand-in for a Modbus TCP device (PLC): serves function codes 1-6, 15 and 16 on 127.0.0.1 from
// coils, discrete inputs, holding and input registers kept in memory.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    public sealed class ModbusTcpDevice : IDisposable
    {
        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;

        private readonly TcpListener m_Listener;

        public bool[] Coils { get; }
        public bool[] DiscreteInputs { get; }
        public ushort[] HoldingRegisters { get; }
        public ushort[] InputRegisters { get; }

        /// <summary>
        /// Port 0 picks a free port; see <see cref="Port"/>.
        /// </summary>
        public ModbusTcpDevice(int port = 0, int size = 1000)
        {
            Coils = new bool[size];
            DiscreteInputs = new bool[size];
            HoldingRegisters = new ushort[size];
            InputRegisters = new ushort[size];
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

        public void Dispose() => m_Listener.Stop();

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var header = new byte[7];
                        if (!ReadExactly(stream, header))
                            return;
                        // The protocol identifier and unit identifier in the header are not
                        // checked here, so any value is served and the unit identifier is echoed
                        // back.
                        var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                        if (!ReadExactly(stream, pdu))
                            return;
                        byte[] reply;
                        lock (this)
                            reply = Execute(pdu);
                        var frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception) { } // connection closed or broken request
            }
        }

        private byte[] Execute(byte[] pdu)
        {
            byte function = pdu[0];
            int address = (pdu[1] << 8) | pdu[2];
            int value = (pdu[3] << 8) | pdu[4];
            switch (function)
            {
                // Read quantities are limited only by the array size here; the Modbus
                // specification allows 1 to 2000 bits or 1 to 125 registers and answers other
                // quantities with exception code 3, where this stub gives code 2, 0 included.
                case 1: return InRange(Coils, address, value) ? ReadBits(function, Coils, address, value) : Error(function, IllegalDataAddress);
                case 2: return InRange(DiscreteInputs, address, value) ? ReadBits(function, DiscreteInputs, address, value) : Error(function, IllegalDataAddress);
                case 3: return InRange(HoldingRegisters, address, value) ? ReadRegisters(function, HoldingRegisters, address, value) : Error(function, IllegalDataAddress);
                case 4: return InRange(InputRegisters, address, value) ? ReadRegisters(function, InputRegisters, address, value) : Error(function, IllegalDataAddress);
                case 5:
                    if (!InRange(Coils, address, 1)) return Error(function, IllegalDataAddress);
                    // Any value other than 0xFF00 turns the coil off here, while the Modbus
                    // specification accepts only 0x0000 and 0xFF00 and answers other values with
                    // exception code 3.
                    Coils[address] = value == 0xFF00;
                    return pdu;
                case 6:
                    if (!InRange(HoldingRegisters, address, 1)) return Error(function, IllegalDataAddress);
                    HoldingRegisters[address] = (ushort)value;
                    return pdu;
                case 15:
                    // The byte count in pdu[5] is not compared with the quantity here, unlike the
                    // Modbus specification, which requires it to match.
                    if (!InRange(Coils, address, value)) return Error(function, IllegalDataAddress);
                    for (int i = 0; i < value; i++)
                        Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                    return Echo(pdu);
                case 16:
                    if (!InRange(HoldingRegisters, address, value)) return Error(function, IllegalDataAddress);
                    for (int i = 0; i < value; i++)
                        HoldingRegisters[address + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                    return Echo(pdu);
                default:
                    return Error(function, IllegalFunction);
            }
        }

        private static bool InRange(Array area, int address, int count) => count > 0 && address + count <= area.Length;

        private static byte[] Echo(byte[] pdu) => new[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };

        private static byte[] Error(byte function, byte code) => new[] { (byte)(function | 0x80), code };

        private static byte[] ReadBits(byte function, bool[] area, int address, int count)
        {
            var reply = new byte[2 + (count + 7) / 8];
            reply[0] = function;
            reply[1] = (byte)(reply.Length - 2);
            for (int i = 0; i < count; i++)
                if (area[address + i])
                    reply[2 + i / 8] |= (byte)(1 << (i % 8));
            return reply;
        }

        private static byte[] ReadRegisters(byte function, ushort[] area, int address, int count)
        {
            var reply = new byte[2 + 2 * count];
            reply[0] = function;
            reply[1] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                reply[2 + 2 * i] = (byte)(area[address + i] >> 8);
                reply[3 + 2 * i] = (byte)area[address + i];
            }
            return reply;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int offset = 0; offset < buffer.Length;)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0)
                    return false;
                offset += n;
            }
            return true;
        }
    }
}
