// Stand-in for the CIP library's Write Tag request: service, path size, path, data type [struct handle], element count, data.
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class WriteDataServiceRequest : TagServiceRequest
    {
        public ushort DataType { get; set; }
        public ushort StructHandle { get; set; }
        public ushort Elements { get; set; }
        public byte[] Data { get; set; }

        protected override void WriteServiceFields(BinaryWriter writer)
        {
            writer.Write(DataType);
            if (DataType == 0x02A0) writer.Write(StructHandle);
            writer.Write(Elements);
            writer.Write(Data ?? new byte[0]);
        }
    }
}
