// Stand-in for the CIP library's successful ListIdentity reply.
namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class ListIdentityReply_Success : ListIdentityReply
    {
        public int ItemCount { get; set; }
        public IdentityItem[] IdentityItems { get; set; }
    }
}
