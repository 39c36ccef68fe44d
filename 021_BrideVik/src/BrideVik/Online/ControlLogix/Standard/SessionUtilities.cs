/*
 * Builds and sends the EtherNet/IP encapsulation and CIP packets that set up and tear down a
 * session's connection with the controller. ForwardOpen and ForwardClose send a connection-manager
 * request through SendMessageRouterRequest and SendRRData. Those wrap it as unconnected data,
 * frame it with the session handle and sender context, and hand the bytes to
 * Session.SendWithReply. State is shared through session.SessionContext: ForwardOpen writes the
 * connection IDs that SendRRData and the connected tag reads use later, so it must succeed before
 * connection-based traffic is sent. CreateRegisterSession, VerifyCIP and ParsePacket build or
 * parse raw 24-byte encapsulation headers directly.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.ControlLogix.Standard
{
    // this class hides the creation of packet connenctions from the client
    public static class SessionUtilities
    {
        #region Private Methods

        /// <summary>
        /// Opens the CIP connection by sending Forward Open to the connection manager over the
        /// unconnected path. When a success reply comes back, it copies the returned O2T/T2O
        /// connection IDs and API values into the shared connection parameters. Returns false when
        /// there is no reply, when the reply converts to the failure variant, or when the
        /// encapsulation status is nonzero.
        /// </summary>
        internal static bool ForwardOpen(Session session)
        {
            short messageRouterRequestServicePakcetSize = 0;
            // The processor path followed by the router path; ForwardClose builds the same bytes
            // for its own request.
            var path = GetInternalPath(session.SessionContext);
            // The request is seeded from the session's stored connection parameters.
            var request = new ForwardOpenRequest(session.SessionContext.ConnectionParameters);

            // Both directions get the same connection parameters word; with the size variable at
            // zero, the fixed default below is used.
            if (messageRouterRequestServicePakcetSize == 0)
            {
                request.O2T_ConnectionParameters = 18428;
                request.T2O_ConnectionParameters = request.O2T_ConnectionParameters;
            }
            else
            {
                request.O2T_ConnectionParameters = messageRouterRequestServicePakcetSize;
                request.T2O_ConnectionParameters = messageRouterRequestServicePakcetSize;
            }

            request.ConnectionTimeoutMultiplier = (byte)session.SessionContext.CipConnectionTimeoutMultiplierValue;
            // Converts the millisecond setting to the microsecond units the request carries; 10 ms
            // gives 10000, and the T2O interval is set to the same value.
            request.O2T_RPI = (uint)(session.SessionContext.CipRequestedPacketRateMilliseconds * 1000);
            request.T2O_RPI = request.O2T_RPI;
            request.TransportTrigger = 163;
            request.TransportTrigger = 163;
            request.Connection_Path = path;

            // Traces the packed bytes; the request is packed again for the send call on the next
            // line.
            Session.TracePacket("fwRequest", request.Pack());
            // Sent unconnected, with the connection manager as the target path and the packed
            // request as the service data.
            var forwardOpenReply = SendMessageRouterRequest(session, Constants.ConnectionManagerService.ForwardOpen, Constants.CommonPaths.ConnectionManager, request.Pack());

            if (forwardOpenReply == null)
            {
                return false;
            }

            // The encapsulation reply is converted to a Forward Open reply, which comes back as
            // either the failure or the success variant.
            var reply = (ForwardOpenReply)forwardOpenReply;
            if (reply is ForwardOpenReply_Fail)
            {
                return false;
            }

            var successReply = (ForwardOpenReply_Success)reply;
            // From here on, connection-based address items built in SendRRData and by the tag
            // reader carry this O2T_CID.
            session.SessionContext.ConnectionParameters.O2T_CID = successReply.O2T_ConnectionId;
            session.SessionContext.ConnectionParameters.T2O_CID = successReply.T2O_ConnectionId;
            session.SessionContext.ConnectionParameters.O2T_API = successReply.O2T_API;
            session.SessionContext.ConnectionParameters.T2O_API = successReply.T2O_API;

            // A success reply with a nonzero encapsulation status still counts as failure.
            if (forwardOpenReply.Status == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the connection opened by ForwardOpen. The connection serial number, vendor ID and
        /// originator serial number come from the shared connection parameters and identify which
        /// connection the controller should drop. Returns true only for a reply with status zero.
        /// </summary>
        internal static bool ForwardClose(Session session)
        {
            var path = GetInternalPath(session.SessionContext);
            var request = new ForwardCloseRequest();
            request.ConnectionSerialNumber = session.SessionContext.ConnectionParameters.ConnectionSerialNumber;
            request.VendorId = session.SessionContext.ConnectionParameters.VendorID;
            request.OriginatorSerialNumber = session.SessionContext.ConnectionParameters.OriginatorSerialNumber;
            // The connection path is the one Forward Open was sent with.
            request.Path = path;

            // Sent the same unconnected way as Forward Open, to the connection manager path.
            var repliy = SendMessageRouterRequest(session, Constants.ConnectionManagerService.ForwardClose, Constants.CommonPaths.ConnectionManager, request.Pack());

            // A null reply means SendWithReply got nothing back, which is treated as failure.
            if (repliy == null)
            {
                return false;
            }

            if (repliy.Status == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the full route to the controller's message router: the processor path bytes
        /// followed by Constants.CommonPaths.Router. For example, ProcessorPath "1,0" gives 0x01
        /// 0x01 0x00 followed by the router bytes.
        /// </summary>
        internal static byte[] GetInternalPath(SessionContext context)
        {
            var path = GetProcessorPath(context);
            // http://compactcom.odvaonline.org/embedded/compactcom_3_0/protocols/ethernetip_adapter/3_0_00_03/doc/ethernetip_adapter/functional_description/explicit_and_implicit_connections/class_codes_and_connection_paths.htm
            // this value is something like: port segment + Processor Slot Address description
            // for slot description explanation take look at: http://www.odva.org/Portals/0/Library/Publications_Numbered/PUB00213R0_EtherNetIP_Implementation_Guide_v3-18.pdf on page 211
            // Common paths: http://infosys.beckhoff.com/english.php?content=../content/1033/tc3_ads/html/AdsNetRef.Beckhoff.ADS.AdsLogicalPath_AdsLogicalPath.htm&id=717031643989054767
            // Common paths: http://infosys.beckhoff.com/english.php?content=../content/1033/tc3_t1000_tcat_embeded_pc/230170891.html&id=1685761476966640341
            // example path: 0x01 0x00 0x20 0x01 0x24 0x00
            // explanation: 0x01: Port segment, 0x00: Port Segment for LibLogixEIP, 0x20: extra port segment, 0x0X: 0 based processor slot #, 0x24: Extra packing segment, 0xYZ: Processor slice offset (0 based memory offset of a given processor in slot 0, YZ: LSW of 32 bit offset by #), 0x00: EXTRA PACKING SEGMENT 

            var temp = new byte[path.Length + Constants.CommonPaths.Router.Length];
            // The array is sized for both parts; the router path is appended directly after the
            // processor path.
            Buffer.BlockCopy(path, 0, temp, 0, path.Length);
            Buffer.BlockCopy(Constants.CommonPaths.Router, 0, temp, path.Length, Constants.CommonPaths.Router.Length);
            return temp;
        }

        /// <summary>
        /// Turns the comma-separated ProcessorPath setting into bytes, prefixed with the port
        /// segment byte.
        /// </summary>
        private static byte[] GetProcessorPath(SessionContext context)
        {
            // SoftLogix_Unknown gets no processor path at all, so the internal path is just the
            // router path.
            if (context.CpuType == CpuType.SoftLogix_Unknown)
            {
                return new byte[0];
            }

            var cpuPath = context.ProcessorPath;
            // A null setting is treated as an empty one.
            if (cpuPath == null)
            {
                cpuPath = "";
            }

            // Splitting an empty string yields one empty entry, which then fails to parse below.
            var values = cpuPath.Split(new[] { ',' });
            byte[] pathValues;
            try
            {
                // Each entry is trimmed and parsed as a decimal byte with invariant culture, so "
                // 1, 0 " gives {1, 0}.
                pathValues = values.Select(a =>
                    Byte.Parse(a.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }
            catch (Exception)
            {
                // Any entry that is empty, non-numeric or outside 0..255 discards the whole list
                // and leaves only the port segment byte; null, "" and "1,300" all give {0x01}.
                pathValues = new byte[0];
            }

            var temp = new byte[pathValues.Length + 1];
            temp[0] = 0x01; // port segment
            Buffer.BlockCopy(pathValues, 0, temp, 1, pathValues.Length);

            return temp;
        }

        #endregion // Private Methods

        #region Internal Methods

        /// <summary>
        /// Builds a message router request object. requestPathSize is the path length in bytes and
        /// is stored as a count of 16-bit words, rounded up.
        /// </summary>
        public static MessageRouterRequest BuildMessageRouterRequest(byte service, byte[] path, byte requestPathSize, byte[] requestData)
        {
            var request = new MessageRouterRequest();
            request.Service = service;
            // Converts the byte count to a word count, rounding odd lengths up: 6 bytes gives 3,
            // and 5 bytes gives 2 + 1 = 3.
            request.Request_Path_Size = (byte) ((requestPathSize / 2) + requestPathSize % 2);
            request.Request_Path = path;
            Buffer.BlockCopy(path, 0, request.Request_Path, 0, path.Length);
            request.Request_Data = requestData;

            return request;
        }

        #endregion // Internal Methods

        #region Private Mehtods

        /// <summary>
        /// Wraps the packed request in an unconnected data item with a null address item, so it
        /// goes out as an unconnected message through SendRRData.
        /// </summary>
        private static EncapsPacket SendMessageRouterRequest(Session session, MessageRouterRequest request)
        {
            var dataItem = CommonPacketItem.GetUnconnectedDataItem(request.Pack());

            Session.TracePacket("dataItem", dataItem.Pack());

            return SendRRData(session, CommonPacketItem.GetNullAddressItem(), dataItem);
        }

        /// <summary>
        /// Passes the path length in bytes; BuildMessageRouterRequest converts it to words.
        /// </summary>
        private static EncapsPacket SendMessageRouterRequest(Session sesson, byte service, byte[] path, byte[] requestBytes)
        {
            var request = BuildMessageRouterRequest(service, path, (byte)path.Length, requestBytes);
            Session.TracePacket("MR_REQUEST", request.Pack());

            return SendMessageRouterRequest(sesson, request);
        }

        /// <summary>
        /// Frames a common packet format (address item, data item, optional extra items) as
        /// SendRRData and sends it through the session. Parses the reply into an EncapsPacket, or
        /// returns null when no reply comes back.
        /// </summary>
        private static EncapsPacket SendRRData(Session session, CommonPacketItem addressItem, CommonPacketItem dataItem, CommonPacketItem[] additionalItems = null)
        {
            // Connection-based address items get the O2T connection ID stored by ForwardOpen,
            // replacing whatever data they carried.
            if (addressItem.TypeId == Constants.CommonPacketTypeId.ConnectionBased)
            {
                addressItem.Data = BitConverter.GetBytes(session.SessionContext.ConnectionParameters.O2T_CID);
            }

            var encapsRrData = new EncapsRRData();
            encapsRrData.CPF = new CommonPacket();
            encapsRrData.Timeout = 10000;
            encapsRrData.CPF.AddressItem = addressItem;
            encapsRrData.CPF.DataItem = dataItem;

            // Extra items are added after the data item, in array order.
            if (additionalItems != null)
            {
                for (var i = 0; i < additionalItems.Length; ++i)
                {
                    encapsRrData.CPF.AddItem(additionalItems[i]);
                }
            }

            // Uses the session handle and sender context from the shared context; the packed RR
            // data becomes the encapsulation payload.
            var bytes = CreateSendRRData(session.SessionContext.SessionHandle, 0, session.SessionContext.SenderContext, encapsRrData.Pack()).Pack();

            var responsePacket = session.SendWithReply(bytes);

            if (responsePacket == null)
            {
                return null;
            }

            var result = new EncapsPacket();
            int dummy = 0;
            // Parsed from offset 0; the consumed byte count is not needed.
            result.Expand(responsePacket, 0, out dummy);

            return result;
        }

        #endregion // Private Mehtods

        #region Register Session

        /*
            24 bytes of data in response consisting of:
            ushort	Command: 0x0065
            ushort	Length: 4
            uint	Session Handle
            uint	Status: 0
            byte[8]Sender Context: Existing sender context
            uint	Options flags: 0
            ushort	Protocol version: 1
            ushort	Options flags

            Replies with:
            C3 C6 25 F0
        */
        public static byte[] CreateRegisterSession(SessionContext context)
        {
            // The payload is 4 bytes: protocol version 1 in the first two bytes, and option flags
            // left at zero in the last two.
            var data = new byte[4];
            Buffer.BlockCopy(BitConverter.GetBytes((ushort) 1), 0, data, 0, 2);
            // CreatePacket replaces the sender context with zeros for this command and writes the
            // context's current session handle.
            var temp = CreatePacket(Constants.EncapsCommand.RegisterSession, data, 0, 0, context);

            return temp;
        }

        /// <summary>
        /// Builds a SendRRData encapsulation header whose Length is the payload length plus 6, so a
        /// 20-byte payload gives 26. A null payload gives an empty data array and Length 6.
        /// </summary>
        private static EncapsPacket CreateSendRRData(uint SessionHandle, uint Timeout, byte[] SenderContext = null, byte[] EncapsData = null)
        {
            var header = new EncapsPacket()
            {
                Command = Constants.EncapsCommand.SendRRData, Length = (ushort)(6 + (EncapsData == null ? 0 : EncapsData.Length)), SessionHandle = SessionHandle, Status = 0,
                SenderContext = SenderContext, OptionsFlags = 0
            };
            
            var data = new byte[EncapsData == null  ? 0 : EncapsData.Length];

            if (EncapsData != null)
            {
                Buffer.BlockCopy(EncapsData, 0, data, 0, EncapsData.Length);
            }
            
            // data must be set before accessing the encapsData member because of the packed array that 'Data' is bound to
            header.EncapsData = data; 

            return header;
        }

        /// <summary>
        /// Checks that the target answers ListIdentity within the registered session. Returns false
        /// when the reply has a nonzero encapsulation status or converts to the failure variant,
        /// and true for any success reply.
        /// </summary>
        internal static bool VerifyCIP(Session session)
        {
            var listIdPacket = CreateListIdentity();
            // The template has a zero handle and context; both are replaced with the session's
            // before packing.
            listIdPacket.SessionHandle = session.SessionContext.SessionHandle;
            listIdPacket.SenderContext = session.SessionContext.SenderContext;

            var replyPacket = new EncapsPacket();

            var responsePacket = session.SendWithReply(listIdPacket.Pack());
            int dummy = 0;
            // Parsed from the start of the response; the consumed byte count is ignored.
            replyPacket.Expand(responsePacket, 0, out dummy);

            if (replyPacket.Status != 0)
            {
                return false;
            }

            var replyListId = (ListIdentityReply) replyPacket;
            if (replyListId is ListIdentityReply_Failure)
            {
                return false;
            }

            var successReply = (ListIdentityReply_Success) replyListId;
            for (var i = 0; i < successReply.ItemCount; ++i)
            {
                if (successReply.IdentityItems[i].ItemTypeCode == 0x0C)
                {
                    return true;
                }
            }

            return true;
        }

        #region Creation methods

        /// <summary>
        /// Writes a raw 24-byte encapsulation header followed by the payload. The header holds
        /// command (2 bytes), length (2), session handle (4), status (4), sender context (8) and
        /// option flags (4). Only the first two bytes of each BitConverter result go into the
        /// 2-byte fields. A 4-byte payload gives a 28-byte packet with length 4.
        /// </summary>
        private static byte[] CreatePacket(uint command, byte[] data, uint optionFlags, uint status, SessionContext context)
        {
            var length = (data == null ? 0 : data.Length);
            var temp = new byte[24 + length];

            var senderContext = context.SenderContext;

            // RegisterSession is sent with a fresh, zero-filled 8-byte sender context instead of
            // the session's.
            if (command == Constants.EncapsCommand.RegisterSession)
            {
                senderContext = new byte[8];
            }

            Buffer.BlockCopy(BitConverter.GetBytes(command), 0, temp, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, temp, 2, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(context.SessionHandle), 0, temp, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(status), 0, temp, 8, 4);
            // Needs at least 8 bytes of sender context; a shorter or null one makes BlockCopy
            // throw.
            Buffer.BlockCopy(senderContext, 0, temp, 12, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(optionFlags), 0, temp, 20, 4);

            if (data != null && data.Length > 0)
            {
                Buffer.BlockCopy(data, 0, temp, 24, data.Length);
            }

            return temp;
        }

        /// <summary>
        /// A template ListIdentity header with no payload; callers fill in the session handle and
        /// sender context.
        /// </summary>
        private static EncapsPacket CreateListIdentity()
        {
            var header = new EncapsPacket()
            {
                Command = Constants.EncapsCommand.ListIdentity,
                Length = 0x00,
                SessionHandle = 0x00,
                Status = 0x00,
                SenderContext = new byte[8],
                OptionsFlags = 0x00
            };

            return header;
        }

        #endregion // Creation methods

        #endregion // Register Session

        #region Response methods

        /*
         * EtherNet/IP Encapsulation header: 24 bytes
         * UInt16: Command: 2 Bytes
         * UInt16: Length: 2 Bytes
         * UInt32: Session Handle: 4 Bytes
         * UInt32: Status: 4 Bytes
         * Byte[8]: Sender Context: 8 Bytes
         * UInt32: OptionFlag: 4 Bytes
         * 
         * Length 0 - 65,511 Bytes
         */
        internal static ReplyPacket ParsePacket(byte[] rawData, int offset = 0)
        {
            // Parses a 24-byte encapsulation header at offset and copies the DataLength payload
            // bytes that follow it.
            var reply = new ReplyPacket();

            // Header fields are read before the length check, so a buffer with fewer than 24 bytes
            // after offset throws from BitConverter or BlockCopy instead.
            reply.Command = BitConverter.ToUInt16(rawData, offset);
            reply.DataLength = BitConverter.ToUInt16(rawData, offset + 2);
            reply.SessionHandle = BitConverter.ToUInt32(rawData, offset + 4);
            reply.Status = BitConverter.ToUInt32(rawData, offset + 8);
            var senderContext = new byte[8];
            Buffer.BlockCopy(rawData, offset + 12, senderContext, 0, 8);
            reply.SenderContext = senderContext;
            reply.OptionFlags = BitConverter.ToUInt32(rawData, offset + 20);

            // For example, at offset 0 with DataLength 4, at least 28 bytes are needed.
            if (rawData.Length < offset + 24 + reply.DataLength)
            {
                throw new IndexOutOfRangeException("Not enough data in the DataArray for the encapsulated packet");
            }

            // With DataLength 0, Data is left unset.
            if (reply.DataLength > 0)
            {
                var data = new byte[reply.DataLength];
                Buffer.BlockCopy(rawData, offset + 24, data, 0, (int)reply.DataLength);

                reply.Data = data;
            }

            return reply;
        }

        #endregion // Response methods
    }
}
