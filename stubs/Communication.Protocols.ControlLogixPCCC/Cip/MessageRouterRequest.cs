// Stand-in for the CIP library's message router request: service, path size in words, path, request data.
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class MessageRouterRequest
    {
        public byte Service { get; set; }
        public byte Request_Path_Size { get; set; }
        public byte[] Request_Path { get; set; }
        public byte[] Request_Data { get; set; }

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Service);
            writer.Write(Request_Path_Size);
            writer.Write(Request_Path ?? new byte[0]);
            if ((Request_Path?.Length ?? 0) % 2 == 1) writer.Write((byte)0);
            writer.Write(Request_Data ?? new byte[0]);
            return stream.ToArray();
        }
    }
}
