// Stand-in for the common part of the CIP library's tag service requests (Read/Write Tag): service, path size, path, then the service's own fields.
using System.IO;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public abstract class TagServiceRequest
    {
        public byte Service { get; set; }
        public byte PathSize { get; set; }
        public byte[] Path { get; set; }

        public byte[] Pack()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Service);
            writer.Write(PathSize);
            writer.Write(Path);
            WriteServiceFields(writer);
            return stream.ToArray();
        }

        protected abstract void WriteServiceFields(BinaryWriter writer);
    }
}
