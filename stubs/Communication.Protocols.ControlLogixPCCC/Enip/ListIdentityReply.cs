// Stand-in for the CIP library's ListIdentity reply, read from an encapsulation packet: item count, then items.
using System;

namespace Communication.Protocols.ControlLogixPCCC.Cip.Enip
{
    public abstract class ListIdentityReply
    {
        public static explicit operator ListIdentityReply(EncapsPacket packet)
        {
            try
            {
                byte[] data = packet.EncapsData;
                int count = BitConverter.ToUInt16(data, 0);
                var items = new IdentityItem[count];
                int offset = 2;
                for (int i = 0; i < count; i++)
                {
                    items[i] = new IdentityItem { ItemTypeCode = BitConverter.ToUInt16(data, offset), Data = new byte[BitConverter.ToUInt16(data, offset + 2)] };
                    Buffer.BlockCopy(data, offset + 4, items[i].Data, 0, items[i].Data.Length);
                    offset += 4 + items[i].Data.Length;
                }
                return new ListIdentityReply_Success { ItemCount = count, IdentityItems = items };
            }
            catch (Exception)
            {
                return new ListIdentityReply_Failure();
            }
        }
    }
}
