// Stand-in for the CIP library's EtherNet/IP encapsulation packet: 24-byte header plus data, little-endian.
using System;
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class EncapsPacket
    {
        public ushort Command { get; set; }
        public ushort Length { get; set; }
        public uint SessionHandle { get; set; }
        public uint Status { get; set; }
        public byte[] SenderContext { get; set; } = new byte[8];
        public uint OptionsFlags { get; set; }
        public byte[] EncapsData { get; set; } = new byte[0];

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            byte[] data = EncapsData ?? new byte[0];
            writer.Write(Command);
            writer.Write((ushort)data.Length);
            writer.Write(SessionHandle);
            writer.Write(Status);
            byte[] context = new byte[8];
            if (SenderContext != null) Buffer.BlockCopy(SenderContext, 0, context, 0, Math.Min(8, SenderContext.Length));
            writer.Write(context);
            writer.Write(OptionsFlags);
            writer.Write(data);
            return stream.ToArray();
        }

        public void Expand(byte[] data, int offset, out int newOffset)
        {
            Command = BitConverter.ToUInt16(data, offset);
            Length = BitConverter.ToUInt16(data, offset + 2);
            SessionHandle = BitConverter.ToUInt32(data, offset + 4);
            Status = BitConverter.ToUInt32(data, offset + 8);
            SenderContext = new byte[8];
            Buffer.BlockCopy(data, offset + 12, SenderContext, 0, 8);
            OptionsFlags = BitConverter.ToUInt32(data, offset + 20);
            EncapsData = new byte[Length];
            Buffer.BlockCopy(data, offset + 24, EncapsData, 0, Length);
            newOffset = offset + 24 + Length;
        }
    }
}
