// Stand-in for the CIP library's failed Forward Open reply.
namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ForwardOpenReply_Fail : ForwardOpenReply
    {
        public byte GeneralStatus { get; set; }
    }
}
