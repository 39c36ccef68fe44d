/*
 * Serializes the body of a Forward Open request: the session's ConnectionParameters supply the
 * leading fields, and the caller sets the properties below before calling Pack. The write order is
 * the wire order, and BinaryWriter writes multi-byte values little-endian, as CIP uses.
 */
using System;
using System.IO;

namespace BrideVik.Online.ControlLogix.Standard
{
    /// <summary>
    /// Forward Open request data (CIP Vol. 1, 3-5.5.2), taking tick values, connection ids, serial
    /// numbers and vendor from the session's connection parameters.
    /// </summary>
    public class ForwardOpenRequest
    {
        private readonly ConnectionParameters m_ConnectionParameters;

        public ForwardOpenRequest(ConnectionParameters connectionParameters)
        {
            m_ConnectionParameters = connectionParameters;
        }

        public int O2T_ConnectionParameters { get; set; }
        public int T2O_ConnectionParameters { get; set; }
        public byte ConnectionTimeoutMultiplier { get; set; }
        public uint O2T_RPI { get; set; }
        public uint T2O_RPI { get; set; }
        public byte TransportTrigger { get; set; }
        public byte[] Connection_Path { get; set; }

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(m_ConnectionParameters.PriorityAndTick);
            writer.Write(m_ConnectionParameters.ConnectionTimeoutTicks);
            writer.Write(m_ConnectionParameters.O2T_CID);
            writer.Write(m_ConnectionParameters.T2O_CID);
            writer.Write(m_ConnectionParameters.ConnectionSerialNumber);
            writer.Write(m_ConnectionParameters.VendorID);
            writer.Write(m_ConnectionParameters.OriginatorSerialNumber);
            writer.Write(ConnectionTimeoutMultiplier);
            // Three reserved zero bytes follow the timeout multiplier.
            writer.Write(new byte[3]);
            writer.Write(O2T_RPI);
            // Only the low 16 bits of each int parameter property are written.
            writer.Write((ushort)O2T_ConnectionParameters);
            writer.Write(T2O_RPI);
            writer.Write((ushort)T2O_ConnectionParameters);
            writer.Write(TransportTrigger);
            // Path size counts 16-bit words, rounded up: a 5-byte path gives (5 + 1) / 2 = 3, and
            // the pad byte below makes up the 6 bytes that size claims. Connection_Path must be
            // set before Pack; a null path throws here.
            writer.Write((byte)((Connection_Path.Length + 1) / 2));
            writer.Write(Connection_Path);
            if (Connection_Path.Length % 2 == 1)
            {
                writer.Write((byte)0);
            }
            return stream.ToArray();
        }
    }
}
