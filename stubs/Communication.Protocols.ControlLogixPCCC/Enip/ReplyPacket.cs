// Stand-in for the CIP library's parsed encapsulation reply (header fields plus data).
namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class ReplyPacket
    {
        public ushort Command { get; set; }
        public uint DataLength { get; set; }
        public uint SessionHandle { get; set; }
        public uint Status { get; set; }
        public byte[] SenderContext { get; set; }
        public uint OptionFlags { get; set; }
        public byte[] Data { get; set; }
    }
}
