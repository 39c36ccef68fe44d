// Stand-in for the CIP library's SendRRData/SendUnitData body: interface handle, timeout, common packet.
using System;
using System.IO;
using Communication.Protocols.ControlLogixPCCC.Cip.Cpf;

namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class EncapsRRData
    {
        public uint InterfaceHandle { get; set; }
        public ushort Timeout { get; set; }
        public CommonPacket CPF { get; set; }

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(InterfaceHandle);
            writer.Write(Timeout);
            writer.Write(CPF.Pack());
            return stream.ToArray();
        }

        public void Expand(byte[] data, int offset, out int newOffset)
        {
            InterfaceHandle = BitConverter.ToUInt32(data, offset);
            Timeout = BitConverter.ToUInt16(data, offset + 4);
            CPF = new CommonPacket();
            CPF.Expand(data, offset + 6, out newOffset);
        }
    }
}
