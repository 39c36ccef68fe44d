// Stand-in helper of the CIP library: the message router reply carried in the data item of a SendRRData/SendUnitData body.
using System;
using Communication.Protocols.ControlLogixPCCC.Cip.Enip;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class MessageRouterReply
    {
        public byte Service { get; private set; }
        public byte GeneralStatus { get; private set; }
        public byte[] ResponseData { get; private set; }

        /// <summary>
        /// Layout: reply service, reserved, general status, extended status size in words,
        /// extended status, response data. A connected data item starts with its sequence number.
        /// </summary>
        public static MessageRouterReply Parse(byte[] encapsData)
        {
            var rrData = new EncapsRRData();
            int offset;
            rrData.Expand(encapsData, 0, out offset);
            byte[] data = rrData.CPF.DataItem.Data;
            int start = rrData.CPF.DataItem.TypeId == 0x00B1 ? 2 : 0;
            int dataStart = start + 4 + data[start + 3] * 2;
            var reply = new MessageRouterReply { Service = data[start], GeneralStatus = data[start + 2], ResponseData = new byte[Math.Max(0, data.Length - dataStart)] };
            Buffer.BlockCopy(data, dataStart, reply.ResponseData, 0, reply.ResponseData.Length);
            return reply;
        }
    }
}
