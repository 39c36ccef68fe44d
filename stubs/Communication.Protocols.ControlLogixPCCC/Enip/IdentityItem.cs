// Stand-in for one item of the CIP library's ListIdentity reply.
namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public class IdentityItem
    {
        public ushort ItemTypeCode { get; set; }
        public byte[] Data { get; set; }
    }
}
