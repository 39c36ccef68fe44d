// Stand-in for a ControlLogix controller: answers EtherNet/IP RegisterSession, ListIdentity,
// Forward Open/Close and connected Read Tag (0x4C, 0x52) / Write Tag (0x4D) on 127.0.0.1, with the
// tags kept in memory. Multiple Service Packets are refused (status 0x08), as small controllers do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Communication.Protocols.ControlLogixPCCC.Cip.Cpf;
using Communication.Protocols.ControlLogixPCCC.Cip.Enip;

namespace ControlLogixDevice
{
    public sealed class ControlLogixDeviceStandIn : IDisposable
    {
        private readonly TcpListener m_Listener;
        private readonly Dictionary<string, KeyValuePair<ushort, byte[]>> m_Tags = new Dictionary<string, KeyValuePair<ushort, byte[]>>();

        public ControlLogixDeviceStandIn(int port = 0)
        {
            // The listener is bound only to the loopback address, on a free port when port is 0
            // (read back through Port). A controller serves EtherNet/IP on TCP port 44818 instead.
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

        /// <summary>
        /// Sets a tag with its CIP type code and raw little-endian value; a STRING structure (0x2A0)
        /// holds its handle, DINT length and 82 characters.
        /// </summary>
        public void SetTag(string name, ushort cipType, byte[] data)
        {
            lock (m_Tags) m_Tags[name] = new KeyValuePair<ushort, byte[]>(cipType, data);
        }

        public byte[] GetTagData(string name)
        {
            lock (m_Tags) return m_Tags[name].Value;
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] header = ReadExactly(stream, 24);
                        byte[] body = header == null ? null : ReadExactly(stream, BitConverter.ToUInt16(header, 2));
                        if (body == null) return;
                        var packet = new EncapsPacket();
                        int offset;
                        var raw = new byte[24 + body.Length];
                        Buffer.BlockCopy(header, 0, raw, 0, 24);
                        Buffer.BlockCopy(body, 0, raw, 24, body.Length);
                        packet.Expand(raw, 0, out offset);
                        byte[] reply = Handle(packet).Pack();
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // connection dropped
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        private EncapsPacket Handle(EncapsPacket packet)
        {
            switch (packet.Command)
            {
                case 0x65: // RegisterSession: echo the protocol version with a handle
                    // Every session gets the fixed handle 1, and later requests are never checked
                    // against it. A real target assigns a handle at registration and refuses
                    // requests that carry an unknown one.
                    packet.SessionHandle = 1;
                    return packet;
                case 0x63: // ListIdentity: one CIP identity item
                    // The whole reply is eight bytes, far shorter than a controller's identity
                    // item, which carries vendor, device type, product code, revision, serial
                    // number and product name.
                    packet.EncapsData = new byte[] { 1, 0, 0x0C, 0, 2, 0, 1, 0 };
                    return packet;
                case 0x6F: // SendRRData
                case 0x70: // SendUnitData
                    var rrData = new EncapsRRData();
                    int offset;
                    rrData.Expand(packet.EncapsData, 0, out offset);
                    CommonPacketItem item = rrData.CPF.DataItem;
                    bool connected = item.TypeId == 0x00B1;
                    var request = new byte[item.Data.Length - (connected ? 2 : 0)];
                    Buffer.BlockCopy(item.Data, connected ? 2 : 0, request, 0, request.Length);
                    byte[] reply = HandleCip(request);
                    rrData.CPF = new CommonPacket();
                    // Connected replies always carry connection id 1, while a target puts the T->O
                    // connection id agreed in Forward Open there. Only the request's sequence
                    // number is echoed.
                    rrData.CPF.AddressItem = connected ? CommonPacketItem.GetConnectedAddressItem(1) : CommonPacketItem.GetNullAddressItem();
                    rrData.CPF.DataItem = connected ? CommonPacketItem.GetConnectedDataItem(reply, BitConverter.ToUInt16(item.Data, 0)) : CommonPacketItem.GetUnconnectedDataItem(reply);
                    packet.EncapsData = rrData.Pack();
                    return packet;
                default:
                    packet.Status = 0x01; // invalid command
                    packet.EncapsData = new byte[0];
                    return packet;
            }
        }

        private byte[] HandleCip(byte[] request)
        {
            byte service = request[0];
            int dataStart = 2 + request[1] * 2;
            var path = new byte[dataStart - 2];
            Buffer.BlockCopy(request, 2, path, 0, path.Length);
            var data = new byte[request.Length - dataStart];
            Buffer.BlockCopy(request, dataStart, data, 0, data.Length);
            switch (service)
            {
                case 0x54: // Forward Open: O2T id, T2O id, serial, vendor, originator serial, both RPIs
                    var open = new MemoryStream();
                    var writer = new BinaryWriter(open);
                    // The O->T connection id is the same for every connection, and the requested
                    // intervals come back unchanged as the actual ones. No connection state is
                    // kept, so a later Forward Close succeeds for any connection, where a
                    // controller reports an error for one it does not know.
                    writer.Write((uint)0x1001);
                    writer.Write(data, 6, 4);
                    writer.Write(data, 10, 8);
                    writer.Write(data, 22, 4);
                    writer.Write(data, 28, 4);
                    writer.Write((ushort)0);
                    return Reply(service, 0, open.ToArray());
                case 0x4E: // Forward Close: serial, vendor, originator serial
                    var close = new byte[10];
                    Buffer.BlockCopy(data, 2, close, 0, 8);
                    return Reply(service, 0, close);
                case 0x4C: // Read Tag
                case 0x52: // Read Tag Fragmented
                    // Both read services answer with status 0 and all requested bytes in one
                    // reply. The partial-data status 0x06, which a controller sends when a reply
                    // would not fit its connection size, never occurs here.
                    return Read(service, path, BitConverter.ToUInt16(data, 0), service == 0x52 ? (int)BitConverter.ToUInt32(data, 2) : 0);
                case 0x4D: // Write Tag
                    return Write(service, path, data);
                default:
                    return Reply(service, 0x08, new byte[0]); // service not supported
            }
        }

        private byte[] Read(byte service, byte[] path, int count, int fragmentOffset)
        {
            lock (m_Tags)
            {
                byte[] tag;
                ushort type;
                int offset;
                int size = Resolve(path, out tag, out type, out offset);
                if (tag == null) return Reply(service, 0x05, new byte[0]); // path destination unknown
                int length = (size < 0 ? tag.Length - offset : size * count) - fragmentOffset;
                if (offset + fragmentOffset + length > tag.Length || length < 0) return Reply(service, 0x05, new byte[0]);
                var body = new byte[2 + length];
                Buffer.BlockCopy(BitConverter.GetBytes(type), 0, body, 0, 2);
                Buffer.BlockCopy(tag, offset + fragmentOffset, body, 2, length);
                return Reply(service, 0, body);
            }
        }

        private byte[] Write(byte service, byte[] path, byte[] data)
        {
            lock (m_Tags)
            {
                ushort writeType = BitConverter.ToUInt16(data, 0);
                // The element count after the type (and after the structure handle) is skipped, so
                // every remaining byte is written whatever count was sent. A controller writes
                // only the given number of elements.
                int valueStart = writeType == 0x02A0 ? 6 : 4;
                var value = new byte[data.Length - valueStart];
                Buffer.BlockCopy(data, valueStart, value, 0, value.Length);
                byte[] tag;
                ushort type;
                int offset;
                int size = Resolve(path, out tag, out type, out offset);
                if (tag == null) return Reply(service, 0x05, new byte[0]);
                if (type != writeType) return Reply(service, 0xFF, new byte[0]); // type mismatch
                // Here the stored array is replaced and takes the length of the written data. A
                // controller's STRING structure keeps its fixed size.
                if (size < 0 && offset == 0)
                {
                    // strings of variable length take the written bytes as they are
                    string name = Encoding.ASCII.GetString(path, 2, path[1]);
                    m_Tags[name] = new KeyValuePair<ushort, byte[]>(type, value);
                    return Reply(service, 0, new byte[0]);
                }
                if (offset + value.Length > tag.Length) return Reply(service, 0x05, new byte[0]);
                Buffer.BlockCopy(value, 0, tag, offset, value.Length);
                return Reply(service, 0, new byte[0]);
            }
        }

        /// <summary>
        /// Follows the symbolic (0x91) and element (0x28/0x29/0x2A) segments to a tag's bytes, the
        /// addressed type and byte offset; "Len" and "Data" address the members of a STRING
        /// structure. Returns the element size, or -1 for a whole string value.
        /// </summary>
        private int Resolve(byte[] path, out byte[] tag, out ushort type, out int offset)
        {
            tag = null;
            type = 0;
            offset = 0;
            int size = -1;
            for (int i = 0; i < path.Length;)
            {
                if (path[i] == 0x91)
                {
                    string name = Encoding.ASCII.GetString(path, i + 2, path[i + 1]);
                    i += 2 + path[i + 1] + path[i + 1] % 2;
                    KeyValuePair<ushort, byte[]> entry;
                    if (tag == null && m_Tags.TryGetValue(name, out entry))
                    {
                        tag = entry.Value;
                        type = entry.Key;
                    }
                    else if (tag != null && type == 0x02A0 && (name == "Len" || name == "Data"))
                    {
                        type = (ushort)(name == "Len" ? 0xC4 : 0xC2);
                        offset = name == "Len" ? 2 : 6;
                    }
                    else
                    {
                        tag = null;
                        return -1;
                    }
                    size = ElementSize(type);
                    continue;
                }
                int index = path[i] == 0x28 ? path[i + 1] : path[i] == 0x29 ? BitConverter.ToUInt16(path, i + 2) : (int)BitConverter.ToUInt32(path, i + 2);
                i += path[i] == 0x28 ? 2 : path[i] == 0x29 ? 4 : 6;
                offset += index * Math.Max(size, 0);
            }
            return size;
        }

        private static int ElementSize(ushort type)
        {
            switch (type)
            {
                case 0xC1: case 0xC2: case 0xC6: return 1;
                case 0xC3: case 0xC7: return 2;
                case 0xC4: case 0xC8: case 0xCA: return 4;
                case 0xC5: case 0xC9: case 0xCB: return 8;
                default: return -1;
            }
        }

        private static byte[] Reply(byte service, byte status, byte[] body)
        {
            var reply = new byte[4 + body.Length];
            reply[0] = (byte)(service | 0x80);
            reply[2] = status;
            Buffer.BlockCopy(body, 0, reply, 4, body.Length);
            return reply;
        }
    }
}
