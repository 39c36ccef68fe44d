/*
 * Reads one tag value over the session's connected CIP link. ReadTag splits off an optional bit
 * number, then Read builds a read-data request and sends it as connected unit data, addressed with
 * the O2T connection ID that ForwardOpen stored in the session context. While the reply status is
 * PartialTransfer, ReadFragmented asks for the rest, starting at the byte offset reached so far,
 * and the pieces are joined. The caller gets a TagValue whose bytes are the 2-byte type code
 * followed by the data, and any exception ends as TagMissing.
 */
using System;
using System.Diagnostics;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.ControlLogix.Standard
{
    internal static class SingleTagReaderUtilities
    {
        /// <summary>
        /// Returns NotConnected for a null session and TagMissing for no reply, a failing status or
        /// any exception. Otherwise it returns the value bytes, with elementCount as the count.
        /// </summary>
        public static TagValue ReadTag(Session activeSession, string fullTagName, int elementCount = 1)
        {
            try
            {
                if (activeSession == null)
                {
                    return new TagValue(TagValueResultType.NotConnected);
                }

                string addr;
                int? bitNumber;
                // Splits the name into the address to read and an optional bit number.
                OnlineUtilities.GetAddressAndBitAddress(fullTagName, out addr, out bitNumber);

                // This exception is caught below and becomes TagMissing.
                if (bitNumber.HasValue && elementCount != 1)
                {
                    throw new NotSupportedException("bit can only read with elementCount == 1");
                }

                var reply = Read(activeSession, addr, (ushort)elementCount);

                if (reply == null || reply.Data == null)
                {
                    return new TagValue(TagValueResultType.TagMissing);
                }

                if (bitNumber.HasValue)
                {
                    bool val;
                    if (!OnlineUtilities.GetBit(reply.Data, bitNumber.Value, out val))
                    {
                        // fail
                        return new TagValue(TagValueResultType.TagMissing);
                    }

                    // A bit value is returned as a 3-byte BOOL value: the BOOL type code in two
                    // bytes, then 1 or 0.
                    var at = new byte[3];
                    Buffer.BlockCopy(BitConverter.GetBytes((ushort)CipType.BOOL), 0, at, 0, 2);
                    at[2] = (byte)(val == true ? 1 : 0);

                    return new TagValue(at, 1);
                }

                // The type code comes first, then the data, the same layout as the bit case above.
                var temp = new byte[reply.Data.Length + 2];
                Buffer.BlockCopy(BitConverter.GetBytes(reply.DataType), 0, temp, 0, 2);
                Buffer.BlockCopy(reply.Data, 0, temp, 2, reply.Data.Length);

                if (reply.Status == (byte)Constants.ControlNetStatus.PartialTransfer)
                {
                    // we have to read more data.
                    var fragmentedOffset = (uint)reply.Data.Length;

                    while (reply.Status == (byte)Constants.ControlNetStatus.PartialTransfer)
                    {
                        // was partially transfeered, move on
                        reply = ReadFragmented(activeSession, addr, (ushort)elementCount, fragmentedOffset);
                        // A null reply here throws on reply.Data and ends in the catch below as
                        // TagMissing.
                        var next = new byte[temp.Length + reply.Data.Length];
                        Buffer.BlockCopy(temp, 0, next, 0, temp.Length);
                        Buffer.BlockCopy(reply.Data, 0, next, temp.Length, reply.Data.Length);
                        temp = next;
                        fragmentedOffset = fragmentedOffset + (uint)reply.Data.Length;
                    }
                }

                return new TagValue(temp, elementCount);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                return new TagValue(TagValueResultType.TagMissing);
            }
        }

        #region Private Methods

        /// <summary>
        /// Sends one unfragmented read for elementCount elements and returns the parsed reply.
        /// Returns null when there is no reply or its status is neither Ok nor PartialTransfer.
        /// </summary>
        private static ReadDataServiceReply Read(Session session, string tagAddress, ushort elementCount = 1)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (tagAddress == null)
            {
                throw new ArgumentNullException("tagAddress");
            }
            
            var requestPacket = BuildRequest(tagAddress, elementCount, null, false, 0);

            var addressItem = CommonPacketItem.GetConnectedAddressItem(session.SessionContext.ConnectionParameters.O2T_CID);
            var dataItem = CommonPacketItem.GetConnectedDataItem(requestPacket, session.NextSequenceNumber);
            // Each request takes the session's next sequence number.
            var reply = session.SendUnitData(addressItem, dataItem);

            if (reply == null)
            {
                return null;
            }

            if (reply.Status != (byte) Constants.ControlNetStatus.Ok && reply.Status != (byte) Constants.ControlNetStatus.PartialTransfer)
            {
                return null;
            }

            var response = new ReadDataServiceReply(reply.Data);
            return response;
        }

        /// <summary>
        /// Requests a tag's data starting at byteOffset, to continue a PartialTransfer read; null
        /// and status handling are the same as in Read.
        /// </summary>
        internal static ReadDataServiceReply ReadFragmented(Session session, string tagAddress, ushort elementCount, uint byteOffset)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (tagAddress == null)
            {
                throw new ArgumentNullException("tagAddress");
            }

            int requestSize = 0;
            var request = BuildFragmentedRequest(tagAddress, elementCount, byteOffset, out requestSize);

            var encapsPacket = new EncapsRRData();
            encapsPacket.CPF = new CommonPacket();
            // Only the address and data items of this wrapper are passed on to SendUnitData.
            encapsPacket.CPF.AddressItem = CommonPacketItem.GetConnectedAddressItem(session.SessionContext.ConnectionParameters.O2T_CID);
            encapsPacket.CPF.DataItem = CommonPacketItem.GetConnectedDataItem(request.Pack(), session.NextSequenceNumber);
            encapsPacket.Timeout = 2000;

            var reply = session.SendUnitData(encapsPacket.CPF.AddressItem, encapsPacket.CPF.DataItem);

            if (reply == null)
            {
                return null;
            }

            if (reply.Status != (byte) Constants.ControlNetStatus.Ok && reply.Status != (byte) Constants.ControlNetStatus.PartialTransfer)
            {
                return null;
            }

            var response = new ReadDataServiceReply(reply.Data);
            return response;
        }

        /// <summary>
        /// Builds a fragmented read request object holding the tag path, the element count and the
        /// byte offset at which to resume; requestSize reports the object's Size.
        /// </summary>
        internal static ReadDataServiceRequest BuildFragmentedRequest(string tagAddress, ushort number, uint offset, out int requestSize)
        {
            var tagName = TagPathBuilder.BuildTagPath(tagAddress);
            var tagPathSize = tagName.Length;

            var temp = new ReadDataServiceRequest();
            temp.Service = (byte) Constants.ControlNetService.CIP_ReadDataFragmented;
            // Path size is stored in 16-bit words, so an 8-byte tag path gives 4.
            temp.PathSize = (byte) (tagPathSize / 2);
            temp.IsFragmented = true;
            temp.DataOffset = offset;

            var fullTagName = new byte[tagPathSize];
            Buffer.BlockCopy(tagName, 0, fullTagName, 0, tagName.Length);
            temp.Path = fullTagName;

            temp.Elements = number;

            requestSize = temp.Size;

            return temp;
        }

        /// <summary>
        /// Builds a raw read request: service code, path size in words, then the tag path. After
        /// the path comes additionalData if given; otherwise the element count plus a 4-byte offset
        /// when fragmented, or just the element count.
        /// </summary>
        private static byte[] BuildRequest(string tagAddress, ushort number, byte[] additionalData, bool isFragemented, int dataOffset)
        {
            var tagName = TagPathBuilder.BuildTagPath(tagAddress);
            var tagPathSize = tagName.Length;

            var requestCode = (byte)Constants.ControlNetService.CIP_ReadData;
            var requestPathSize = (byte)((tagPathSize == 0) ? 0 : (tagPathSize / 2));


            var fullTagName = new byte[tagPathSize];
            Buffer.BlockCopy(tagName, 0, fullTagName, 0, tagName.Length);

            var elements = number;

            // For an 8-byte path with no extras: 2 + 8 + 2 = 12 bytes.
            var requestLength = 2/*requestCode + pathsize*/ + requestPathSize * 2/*path*/ + 2 /*Elements*/ + (isFragemented ? 4 : 0) + (additionalData == null ? 0 : additionalData.Length);
            var request = new byte[requestLength];

            if (additionalData != null)
            {
                // With additionalData the element count is not written, so its 2 bytes are
                // dropped: an 8-byte path and 4 extra bytes give 2 + 8 + 4 = 14.
                request = new byte[requestLength - 2];
            }

            request[0] = requestCode;
            request[1] = requestPathSize;

            Buffer.BlockCopy(fullTagName, 0, request, 2, fullTagName.Length);

            var offset = 2 + (requestPathSize * 2) + 0;

            if (additionalData != null)
            {
                Buffer.BlockCopy(additionalData, 0, request, offset, additionalData.Length);
                offset = offset + additionalData.Length;
            }
            else if (isFragemented)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(elements), 0, request, offset, sizeof (ushort));
                offset += 2;

                Buffer.BlockCopy(BitConverter.GetBytes(dataOffset), 0, request, offset, sizeof (uint));
                offset += 4;
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(elements), 0, request, offset, sizeof (ushort));
                offset += 2;
            }

            return request;
        }
        
        #endregion // Private Methods
    }
}
