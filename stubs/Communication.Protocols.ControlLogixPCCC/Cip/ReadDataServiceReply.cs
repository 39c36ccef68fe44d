// Stand-in for the CIP library's Read Tag reply, read from a SendUnitData reply body: status, data type, data.
using System;

namespace Communication.Protocols.ControlLogixPCCC.Cip
{
    public class ReadDataServiceReply
    {
        public ReadDataServiceReply(byte[] encapsData)
        {
            MessageRouterReply reply = MessageRouterReply.Parse(encapsData);
            Status = reply.GeneralStatus;
            // Data is only present when the read succeeded (fully or partially).
            if ((Status == 0 || Status == 6) && reply.ResponseData.Length >= 2)
            {
                DataType = BitConverter.ToUInt16(reply.ResponseData, 0);
                Data = new byte[reply.ResponseData.Length - 2];
                Buffer.BlockCopy(reply.ResponseData, 2, Data, 0, Data.Length);
            }
        }

        public byte Status { get; private set; }
        public ushort DataType { get; private set; }
        public byte[] Data { get; private set; }
    }
}
