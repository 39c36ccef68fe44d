// Stand-in for the CIP library's common packet item: type id, length, data.
using System;

namespace Communication.Protocols.ControlLogixPCCC.Cip.Cpf
{
    public class CommonPacketItem
    {
        public ushort TypeId { get; set; }
        public byte[] Data { get; set; } = new byte[0];

        public byte[] Pack()
        {
            byte[] data = Data ?? new byte[0];
            var result = new byte[4 + data.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(TypeId), 0, result, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)data.Length), 0, result, 2, 2);
            Buffer.BlockCopy(data, 0, result, 4, data.Length);
            return result;
        }

        public static CommonPacketItem GetNullAddressItem()
        {
            return new CommonPacketItem { TypeId = 0x0000 };
        }

        public static CommonPacketItem GetUnconnectedDataItem(byte[] data)
        {
            return new CommonPacketItem { TypeId = 0x00B2, Data = data };
        }

        public static CommonPacketItem GetConnectedAddressItem(uint connectionId)
        {
            return new CommonPacketItem { TypeId = 0x00A1, Data = BitConverter.GetBytes(connectionId) };
        }

        /// <summary>
        /// The data of a connected item starts with the 16-bit sequence number.
        /// </summary>
        public static CommonPacketItem GetConnectedDataItem(byte[] data, ushort sequenceNumber)
        {
            var itemData = new byte[data.Length + 2];
            Buffer.BlockCopy(BitConverter.GetBytes(sequenceNumber), 0, itemData, 0, 2);
            Buffer.BlockCopy(data, 0, itemData, 2, data.Length);
            return new CommonPacketItem { TypeId = 0x00B1, Data = itemData };
        }
    }
}
