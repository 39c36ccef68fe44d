// Stand-in for the CIP library's Read Tag (Fragmented) request: service, path size, path, element count, [byte offset].
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ReadDataServiceRequest
    {
        public byte Service { get; set; }
        public byte PathSize { get; set; }
        public byte[] Path { get; set; }
        public ushort Elements { get; set; }
        public bool IsFragmented { get; set; }
        public uint DataOffset { get; set; }

        public int Size => Pack().Length;

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Service);
            writer.Write(PathSize);
            writer.Write(Path);
            writer.Write(Elements);
            if (IsFragmented) writer.Write(DataOffset);
            return stream.ToArray();
        }
    }
}
