/*
 * Wraps one connection to a controller and reads and writes its tags by name. The constructor and
 * the four setting properties fill a shared SessionContext, and Connect builds a Session from it.
 * That session is stored in a volatile field and handed to the reader and writer utilities. Every
 * method that uses or replaces the session runs under lock(this). A write first reads the tag to
 * learn its type code, then converts the new value to bytes for that type. The bytes go out in one
 * or two write requests, depending on the type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communication.Protocols.ControlLogixPCCC.Cip;
using Communication.Protocols.ControlLogixPCCC.Cip.Cpf;
using Communication.Protocols.ControlLogixPCCC.Cip.Enip;
using BrideVik.Online.ControlLogix._Utilities;
using System.Net.Sockets;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.ControlLogix.Standard
{
    /// <summary>
    /// Base helper class for ab EtherNet/IP access.
    /// Tag names are case sensitive!
    /// 
    /// Implementation is based on information given by ab with documents:
    /// - Logix Program Tags.PDF
    /// - 1756-RM084H-EN-E_-Logix5000ControllersGeneralInstructRefManual.pdf
    /// </summary>
    public sealed class ControlLogixClient : IDisposable
    {
        /// <summary>
        /// Holds the address, port, path, CPU type and timing settings; Connect passes this same
        /// object to each Session it creates.
        /// </summary>
        private readonly SessionContext m_SessionContext;
        /// <summary>
        /// Null whenever there is no usable connection; every assignment happens under lock(this),
        /// and volatile lets IsConnected and IsSessionAlive read it without the lock.
        /// </summary>
        private volatile Session m_ActiveSession;

        /// <summary>
        /// These four properties write straight through to the shared context; Connect builds its
        /// Session from that context, so set them before calling Connect.
        /// </summary>
        public int SocketTimeoutMilliseconds
        {
            get { return m_SessionContext.SocketTimeoutMilliseconds; }
            set { m_SessionContext.SocketTimeoutMilliseconds = value; }
        }
        public int CipRequestedPacketRateMilliseconds
        {
            get { return m_SessionContext.CipRequestedPacketRateMilliseconds; }
            set { m_SessionContext.CipRequestedPacketRateMilliseconds = value; }
        }
        public int CipConnectionTimeoutMultiplier
        {
            get { return m_SessionContext.CipConnectionTimeoutMultiplierValue; }
            set { m_SessionContext.CipConnectionTimeoutMultiplierValue = value; }
        }
        public int CipTransactionTimeoutMilliseconds
        {
            get { return m_SessionContext.CipTransactionTimeoutMilliseconds; }
            set { m_SessionContext.CipTransactionTimeoutMilliseconds = value; }
        }
        
        /// <summary>
        /// To eplc object
        /// </summary>
        /// <param name="ipAddress">To eplc ip address</param>
        /// <param name="cpuType">To eplc CPU type</param>
        /// <param name="ipPort">To eplc ip port for the communication</param>
        /// <param name="processorPath">To eplc processor path</param>
        public ControlLogixClient(string ipAddress, CpuType cpuType, int ipPort = 44818, string processorPath = null)
        {
            // Only records the settings; no network traffic happens until Connect.
            m_SessionContext = new SessionContext();
            m_SessionContext.IpAddress = ipAddress;
            m_SessionContext.IpPort = ipPort;
            m_SessionContext.ProcessorPath = processorPath;
            m_SessionContext.CpuType = cpuType;
        }

        /// <summary>
        /// If session is null then it's not connected
        /// </summary>
        public bool IsConnected
        {
            // True only means a session object exists after a successful Connect; it does not test
            // whether the link still works, which is what IsSessionAlive is for.
            get { return m_ActiveSession != null; }
        }

        /// <summary>
        /// If session is null or session is not alive (timeout) then it's not connected
        /// </summary>
        public bool IsSessionAlive
        {
            get
            {
                // The volatile field is copied once, so a concurrent Disconnect setting it to null
                // cannot cause a null dereference between the check and the call.
                Session session = m_ActiveSession;
                if (session == null)
                {
                    return false;
                }
                try
                {
                    return session.IsSessionAlive();
                }
                catch (Exception)
                {
                    // An exception from the liveness check is reported as not alive rather than
                    // propagated.
                    return false;
                }
            }
        }

        /// <summary>
        /// LastSocketError
        /// </summary>
        public SocketError LastSocketError
        {
            get
            {
                lock (this)
                {
                    // With no session there is nothing that can have failed, so Success is
                    // reported.
                    return m_ActiveSession == null ? SocketError.Success : m_ActiveSession.LastSocketError;
                }
            }
        }

        /// <summary>
        /// Clears the last error.
        /// </summary>
        public void ClearLastSocketError()
        {
            lock (this)
            {
                if (m_ActiveSession != null)
                {
                    m_ActiveSession.ClearLastSocketError();
                }
            }
        }
        
        public void Dispose()
        {
            // A second Dispose does nothing, because Disconnect skips the work once the session is
            // null.
            Disconnect();
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <returns>ConnectResult</returns>
        public ConnectResult Connect()
        {
            lock (this)
            {
                if (m_ActiveSession != null)
                {
                    // Monitor locks are re-entrant, so Disconnect can take the lock again here
                    // without deadlocking; the old session is disposed before its replacement is
                    // created.
                    Disconnect();
                }
                m_ActiveSession = new Session(m_SessionContext);

                ConnectResult result = m_ActiveSession.Connect();
                if (!result.IsSucceeded)
                {
                    // A failed session is disposed and dropped, so IsConnected stays false and
                    // reads and writes never see a half-opened session.
                    m_ActiveSession.Dispose();
                    m_ActiveSession = null;
                }
                return result;
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                if (m_ActiveSession != null)
                {
                    m_ActiveSession.Dispose();
                    m_ActiveSession = null;
                }
            }
        }
        
        /// <summary>
        /// Read tag (bulk optimized)
        /// Only used by AB-LogixNode due to T7 base rewrite.
        /// </summary>
        public void ReadTags(CipTagValue[] tagValues, LargeTagsHolder largeTagsHolder)
        {
            lock (this)
            {
                // The current session is passed as it is, and the holder carries state that lasts
                // across bulk reads of the same connection.
                BulkTagReaderUtilities.BulkReadTags(tagValues, m_ActiveSession, largeTagsHolder);
            }
        }
        
        /// <summary>
        /// Read tag
        /// </summary>
        public TagValue ReadTag(string fullTagName, int elementCount = 1)
        {
            lock (this)
            {
                try
                {
                    // Any exception is reported as TagMissing, so the caller gets a result object
                    // instead of an exception.
                    return SingleTagReaderUtilities.ReadTag(m_ActiveSession, fullTagName, elementCount);
                }
                catch (Exception)
                {
                    return new TagValue(TagValueResultType.TagMissing);
                }
            }
        }

        /// <summary>
        /// Write tag array
        /// </summary>
        /// <param name="startTagName">StartTagName</param>
        /// <param name="newValues">other values to write</param>
        public WriteTagResultType WriteTagArray(string startTagName, IEnumerable<object> newValues)
        {
            // A null or empty sequence is rejected before the lock is taken or the session is
            // touched.
            if (newValues == null)
            {
                return WriteTagResultType.UnknownError;
            }
            if (newValues.Count() == 0)
            {
                return WriteTagResultType.UnknownError;
            }
            lock (this)
            {
                if (m_ActiveSession == null)
                {
                    return WriteTagResultType.NotConnected;
                }
                string plcTagName;
                int? bitOffset;
                // The bit suffix is split off and not used, so the array write always starts at
                // the plain tag name.
                OnlineUtilities.GetAddressAndBitAddress(startTagName, out plcTagName, out bitOffset);

                // first fetch the tag to get type
                TagValue value = ReadTag(plcTagName);
                // The type code from this read is reused for every element, so every new value
                // must convert to the tag's own type.
                if (value.HasError)
                {
                    if (value.ResultType == TagValueResultType.TagMissing)
                    {
                        return WriteTagResultType.TagMissing;
                    }
                    return WriteTagResultType.UnknownError;
                }

                List<byte> data = new List<byte>();
                try
                {
                    foreach (object newValue in newValues)
                    {
                        // The per-value bytes are appended in order; for example, three values
                        // whose conversion yields 4 bytes each give 12 bytes sent with an element
                        // count of 3.
                        data.AddRange(TagValueConverter.GetBytes(value.TypeCode, newValue));
                    }
                }
                catch (Exception)
                {
                    return WriteTagResultType.InvalidType;
                }

                WriteDataServiceReply reply = WriterUtilities.Write(m_ActiveSession, plcTagName, (ushort)value.TypeCode, (ushort)newValues.Count(), data.ToArray());
                if (reply == null)
                {
                    return WriteTagResultType.UnknownError;
                }

                // status = 0 => OK
                if (reply.Status == 0)
                {
                    return WriteTagResultType.Succeeded;
                }
            }
            // Reached when the controller replies with a nonzero status.
            return WriteTagResultType.UnknownError;
        }

        /// <summary>
        /// WriteTag method
        /// </summary>
        /// <param name="fullTagName">Tag full name</param>
        /// <param name="newValue">the new value of the tag</param>
        /// <returns>WriteTagResultType</returns>
        public WriteTagResultType WriteTag(string fullTagName, object newValue)
        {
            lock (this)
            {
                if (m_ActiveSession == null)
                {
                    return WriteTagResultType.NotConnected;
                }
                string plcTagName;
                int? bitOffset;
                // bitOffset is non-null only when the name carries a bit address; plcTagName is
                // what gets read and written in both cases.
                OnlineUtilities.GetAddressAndBitAddress(fullTagName, out plcTagName, out bitOffset);

                // first fetch the tag to get type
                TagValue value = ReadTag(plcTagName);
                if (value.HasError)
                {
                    if (value.ResultType == TagValueResultType.TagMissing)
                    {
                        return WriteTagResultType.TagMissing;
                    }
                    return WriteTagResultType.UnknownError;
                }

                // Special case writing a single bit
                byte[] valueBytes;
                // A bit write changes only that bit in the raw bytes just read and sends the whole
                // value back, so the other bits keep the values they had at the read.
                if (bitOffset != null)
                {
                    try
                    {
                        // Just to check if newValue can be from type bool or not
                        byte[] valueTmp = TagValueConverter.GetBytes(193u, newValue);
                        if (valueTmp == null)
                        {
                            return WriteTagResultType.InvalidType;
                        }

                        // Only the first converted byte is looked at, and any nonzero byte means
                        // true.
                        bool boolValue = BitConverter.ToBoolean(valueTmp, 0);
                        byte[] valueBitBytes = OnlineUtilities.SetBit(value.RawValue, (int)bitOffset, boolValue);
                        if (valueBitBytes == null)
                        {
                            return WriteTagResultType.InvalidType;
                        }
                        valueBytes = valueBitBytes;
                    }
                    catch (Exception) 
                    {
                        return WriteTagResultType.InvalidType;
                    }
                }
                else
                {
                    try
                    {
                        // A plain write converts the value with the type code the controller
                        // reported for the tag.
                        valueBytes = TagValueConverter.GetBytes(value.TypeCode, newValue);
                    }
                    catch (Exception)
                    {
                        return WriteTagResultType.InvalidType;
                    }
                    if (valueBytes == null)
                    {
                        return WriteTagResultType.InvalidType;
                    }
                }

                // For this type the characters and the length go out as two requests. If the
                // conversion yields 2 bytes, 2 elements are written to .Data[0] and then .Len is
                // set to 2. An empty value skips the data write and only sets .Len to 0.
                if (value.TypeCode == 672u) // String type
                {
                    // Write array
                    if (valueBytes.Length > 0)
                    {
                        // A null reply or a nonzero status on the data write is an error here.
                        WriteDataServiceReply reply = WriterUtilities.Write(m_ActiveSession, plcTagName + ".Data[0]"
                            , 194, (ushort)(valueBytes.Length), valueBytes);
                        if (reply == null || reply.Status != 0)
                        {
                            return WriteTagResultType.UnknownError;
                        }
                    }
                    // Write Len
                    byte[] dataBytes = TagValueConverter.GetBytes(196u, valueBytes.Length);
                    // The length is written only after the character write succeeded, because a
                    // failed data write has already returned.
                    WriteDataServiceReply lengthReply = WriterUtilities.Write(m_ActiveSession, plcTagName + ".Len",
                        196, 1, dataBytes);
                    if (lengthReply == null)
                    {
                        return WriteTagResultType.UnknownError;
                    }
                    // status = 0 => OK
                    if (lengthReply.Status == 0)
                    {
                        return WriteTagResultType.Succeeded;
                    }
                }
                else if (value.TypeCode == 218u)
                {
                    // Sent as one element with the converted bytes unchanged, and any nonzero
                    // status counts as failure.
                    WriteDataServiceReply reply = WriterUtilities.Write(m_ActiveSession, plcTagName, 218, 1, valueBytes);
                    if (reply == null || reply.Status != 0)
                    {
                        return WriteTagResultType.UnknownError;
                    }
                    return WriteTagResultType.Succeeded;
                }
                else if (value.TypeCode == 219u)
                {
                    // Write the characters length-prefixed, at most 254 of them
                    int stringBytes = Math.Min(valueBytes.Length, 254);

                    // Example: 300 converted bytes are cut to 254, giving a 255-byte buffer that
                    // starts with 254; 3 bytes give a 4-byte buffer that starts with 3.
                    byte[] stringValueBytes = new byte[stringBytes + 1];
                    stringValueBytes[0] = (byte)stringBytes;
                    Array.Copy(valueBytes, 0, stringValueBytes, 1, stringBytes);

                    WriteDataServiceReply serviceReply = WriterUtilities.Write(m_ActiveSession, plcTagName, 219, 1, stringValueBytes);
                    if (serviceReply == null || serviceReply.Status != 0)
                    {
                        return WriteTagResultType.UnknownError;
                    }
                    return WriteTagResultType.Succeeded;
                }
                else
                {
                    // All other types
                    WriteDataServiceReply reply = WriterUtilities.Write(m_ActiveSession, plcTagName, (ushort)value.TypeCode, 1, valueBytes);
                    // Bit writes on these types also end here, with valueBytes holding the whole
                    // modified value and an element count of 1.
                    if (reply == null)
                    {
                        return WriteTagResultType.UnknownError;
                    }
                    if (reply.Status == 0)
                    {
                        // status = 0 => OK
                        return WriteTagResultType.Succeeded;
                    }
                }
            }
            // Reached when the length write or the generic write returns a nonzero status.
            return WriteTagResultType.UnknownError;
        }
    }
}
