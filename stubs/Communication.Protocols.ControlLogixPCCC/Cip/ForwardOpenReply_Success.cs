// Stand-in for the CIP library's successful Forward Open reply: connection ids and actual packet intervals.
namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ForwardOpenReply_Success : ForwardOpenReply
    {
        public uint O2T_ConnectionId { get; set; }
        public uint T2O_ConnectionId { get; set; }
        public uint O2T_API { get; set; }
        public uint T2O_API { get; set; }
    }
}
