/*
 * Writes a tag value over a session whose connection is already open. The tag address is turned
 * into a write-data service request. The request is packed into a connected data item with the
 * session's next sequence number, and addressed by the session's O2T connection id. It is then
 * sent with SendUnitData. The reply is parsed into a WriteDataServiceReply, or the method returns
 * null.
 */
using System;

namespace BrideVik.Online.ControlLogix.Standard
{
    public static class WriterUtilities
    {
        /// <summary>
        /// Returns null rather than throwing, both when no reply arrives and when the reply status
        /// is nonzero. Callers therefore cannot tell these two cases apart. The session must
        /// already hold connection parameters, because the address item reads O2T_CID from them.
        /// </summary>
        internal static WriteDataServiceReply Write(Session session, string tagAddress, ushort dataType,
            ushort elementCount, byte[] data, ushort structHandle = 0)
        {
            // Create a request 
            WriteDataServiceRequest wdsr = BuildRequest(tagAddress, dataType, elementCount, data, structHandle);

            // Create the Unit Data RR
            EncapsRRData encapData = new EncapsRRData();
            encapData.CPF = new CommonPacket();
            encapData.CPF.AddressItem = CommonPacketItem.GetConnectedAddressItem(session.SessionContext.ConnectionParameters.O2T_CID);
            encapData.CPF.DataItem = CommonPacketItem.GetConnectedDataItem(wdsr.Pack(), session.NextSequenceNumber);
            encapData.Timeout = (ushort)session.SessionContext.SocketTimeoutMilliseconds;
            ReplyPacket reply = session.SendUnitData(encapData.CPF.AddressItem, encapData.CPF.DataItem, null);
            if (reply == null)
            {
                // Internal error confirm the segments are connected.
                return null;
            }
            if (reply.Status != 0)
            {
                // WriteFailed
                return null;
            }
            return new WriteDataServiceReply(reply.Data);
        }

        /// <summary>
        /// Sets the service code, the path length in 16-bit words (a 10-byte path gives a PathSize
        /// of 5), the element count, the type, the struct handle and the raw data.
        /// </summary>
        private static WriteDataServiceRequest BuildRequest(string tagAddress, ushort dataType,
            ushort elementCount, byte[] data, ushort structHandle = 0)
        {
            // Build the Path in the tag
            byte[] path = TagPathBuilder.BuildTagPath(tagAddress);
            int replyDataSize = path.Length;
            // Create a request with data;
            WriteDataServiceRequest request = new WriteDataServiceRequest
            {
                Service = (byte)Constants.ControlNetService.CIP_WriteData,
                PathSize = (byte)(replyDataSize / 2)
            };
            // The request gets its own copy of the path bytes, so it does not share the array
            // returned by the path builder.
            byte[] pathCopy = new byte[replyDataSize ];
            System.Buffer.BlockCopy(path, 0, pathCopy, 0, path.Length);
 
            request.Path = pathCopy;
            request.Elements = elementCount;
            request.DataType = dataType;
            // Stays 0 unless the caller passes a handle for a structured type.
            request.StructHandle = structHandle;
            request.Data = data;
            return request;
        }
    }
}
