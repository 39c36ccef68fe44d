// Stand-in for the CIP library's Write Tag reply, read from a SendUnitData reply body.
namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class WriteDataServiceReply
    {
        public WriteDataServiceReply(byte[] encapsData)
        {
            Status = MessageRouterReply.Parse(encapsData).GeneralStatus;
        }

        public byte Status { get; private set; }
    }
}
