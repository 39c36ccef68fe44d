// Stand-in for the CIP library's Read Tag (Fragmented) request: service, path size, path, element count, [byte offset].
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ReadDataServiceRequest : TagServiceRequest
    {
        public ushort Elements { get; set; }
        public bool IsFragmented { get; set; }
        public uint DataOffset { get; set; }

        public int Size => Pack().Length;

        protected override void WriteServiceFields(BinaryWriter writer)
        {
            writer.Write(Elements);
            if (IsFragmented) writer.Write(DataOffset);
        }
    }
}
