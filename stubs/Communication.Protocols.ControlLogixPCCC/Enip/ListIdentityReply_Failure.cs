// Stand-in for the CIP library's failed (unreadable) ListIdentity reply.
namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class ListIdentityReply_Failure : ListIdentityReply
    {
    }
}
