// Stand-in for the CIP library's common packet format: item count, then address item, data item and further items.
using System.Collections.Generic;
using System.IO;
using System;

namespace Communication.Protocols.ControlLogixPCCC.Cip.Cpf
{
    public class CommonPacket
    {
        private readonly List<CommonPacketItem> m_AdditionalItems = new List<CommonPacketItem>();

        public CommonPacketItem AddressItem { get; set; }
        public CommonPacketItem DataItem { get; set; }

        public void AddItem(CommonPacketItem item)
        {
            m_AdditionalItems.Add(item);
        }

        public byte[] Pack()
        {
            var items = new List<CommonPacketItem> { AddressItem, DataItem };
            items.AddRange(m_AdditionalItems);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((ushort)items.Count);
            foreach (CommonPacketItem item in items)
            {
                writer.Write(item.Pack());
            }
            return stream.ToArray();
        }

        public void Expand(byte[] data, int offset, out int newOffset)
        {
            int count = BitConverter.ToUInt16(data, offset);
            offset += 2;
            for (int i = 0; i < count; i++)
            {
                var item = new CommonPacketItem { TypeId = BitConverter.ToUInt16(data, offset) };
                item.Data = new byte[BitConverter.ToUInt16(data, offset + 2)];
                Buffer.BlockCopy(data, offset + 4, item.Data, 0, item.Data.Length);
                offset += 4 + item.Data.Length;
                if (i == 0) AddressItem = item;
                else if (i == 1) DataItem = item;
                else AddItem(item);
            }
            newOffset = offset;
        }
    }
}
