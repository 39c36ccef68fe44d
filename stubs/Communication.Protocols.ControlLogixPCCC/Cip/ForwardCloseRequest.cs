// Stand-in for the CIP library's Forward Close request data (CIP Vol. 1, 3-5.5.3).
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ForwardCloseRequest
    {
        public ushort ConnectionSerialNumber { get; set; }
        public ushort VendorId { get; set; }
        public uint OriginatorSerialNumber { get; set; }
        public byte[] Path { get; set; }

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)0x0A); // priority/time tick
            writer.Write((byte)0x0E); // timeout ticks
            writer.Write(ConnectionSerialNumber);
            writer.Write(VendorId);
            writer.Write(OriginatorSerialNumber);
            writer.Write((byte)((Path.Length + 1) / 2));
            writer.Write((byte)0);
            writer.Write(Path);
            if (Path.Length % 2 == 1) writer.Write((byte)0);
            return stream.ToArray();
        }
    }
}
