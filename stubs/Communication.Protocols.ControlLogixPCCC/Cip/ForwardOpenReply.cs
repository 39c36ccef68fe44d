// Stand-in for the CIP library's Forward Open reply, read from the SendRRData reply packet.
using System;
using Communication.Protocols.ControlLogixPCCC.Cip.Enip;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public abstract class ForwardOpenReply
    {
        public static explicit operator ForwardOpenReply(EncapsPacket packet)
        {
            try
            {
                MessageRouterReply reply = MessageRouterReply.Parse(packet.EncapsData);
                if (reply.GeneralStatus != 0)
                {
                    return new ForwardOpenReply_Fail { GeneralStatus = reply.GeneralStatus };
                }
                byte[] data = reply.ResponseData;
                return new ForwardOpenReply_Success
                {
                    O2T_ConnectionId = BitConverter.ToUInt32(data, 0),
                    T2O_ConnectionId = BitConverter.ToUInt32(data, 4),
                    O2T_API = BitConverter.ToUInt32(data, 16),
                    T2O_API = BitConverter.ToUInt32(data, 20)
                };
            }
            catch (Exception)
            {
                return new ForwardOpenReply_Fail();
            }
        }
    }
}
