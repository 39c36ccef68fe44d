/*
 * Runs one CIP encapsulation session to a controller over TCP. Connect opens the socket, registers
 * a session, checks CIP through SessionUtilities and opens a connection with ForwardOpen, storing
 * the handle and connection data in the shared SessionContext. After that, SendUnitData wraps
 * common packet items in a SendUnitData encapsulation packet and does one send-and-receive round
 * trip through SendWithReply, Send and Receive. Socket errors are recorded in LastSocketError
 * instead of being thrown, and -1 or null is returned when the socket is gone. Close, also reached
 * through Dispose, attempts a ForwardClose before disposing the socket.
 */
#region Using statements

using System;
using System.Net.Sockets;
using TalbeTor.HmiScreen.Online.Communication;

#endregion Using statements

namespace BrideVik.Online.ControlLogix.Standard
{
    internal class Session : IDisposable
    {
        readonly SessionContext m_SessionContext;
        /// <summary>
        /// Static, so every Session instance draws from one counter. NextSequenceNumber checks for
        /// the wrap before incrementing, so it hands out 1 to 65535 and then starts again at 1,
        /// never returning 0.
        /// </summary>
        static ushort m_CurrentNumber;
        /// <summary>
        /// Receive reads until one whole encapsulation packet has arrived, at most 40000 bytes per call.
        /// </summary>
        readonly byte[] m_ReceiveBuffer = new byte[40000];
        readonly object m_LockObject = new object();

        /// <summary>
        /// Volatile, so a value written by Send or Receive on one thread is seen by readers of
        /// LastSocketError on another thread. It is reset only by the constructor and by
        /// ClearLastSocketError.
        /// </summary>
        volatile SocketError m_SocketError;


        private Socket SessionSocket { get; set; }
        public SocketError LastSocketError => m_SocketError;
        internal SessionContext SessionContext => m_SessionContext;

        public Session(SessionContext context)
        {
            m_SocketError = SocketError.Success;
            m_SessionContext = context;
        }

        public void ClearLastSocketError()
        {
            m_SocketError = SocketError.Success;
        }

        public void Dispose()
        {
            Close();
        }

        public ConnectResult Connect()
        {
            // Reconnecting first closes the old connection, which includes a ForwardClose attempt,
            // and then draws a fresh sender context.
            if (SessionSocket != null) Close();

            m_SessionContext.ResetSenderContext();

            SessionSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            SessionSocket.ReceiveTimeout = m_SessionContext.SocketTimeoutMilliseconds;
            SessionSocket.SendTimeout = m_SessionContext.SocketTimeoutMilliseconds;

            try
            {
                // The connect timeout is the socket timeout plus 500 ms, which is 2500 ms with the
                // defaults. On failure the socket is dropped and the exception message becomes the
                // result.
                SessionSocket.Connect(m_SessionContext.IpAddress, m_SessionContext.IpPort, m_SessionContext.SocketTimeoutMilliseconds + 500);
            }
            catch (Exception e)
            {
                SessionSocket = null;
                return new ConnectResult(e.Message);
            }

            try
            {
                byte[] sessionResponse = SendWithReply(SessionUtilities.CreateRegisterSession(m_SessionContext));
                ReplyPacket replyPacket = SessionUtilities.ParsePacket(sessionResponse);
                // Status 0 means RegisterSession succeeded. The handle from the reply is stored
                // first, because every SendUnitData packet carries SessionContext.SessionHandle.
                if (replyPacket.Status == 0)
                {
                    m_SessionContext.SessionHandle = replyPacket.SessionHandle;
                    if (!SessionUtilities.VerifyCIP(this))
                    {
                        SessionSocket.Dispose();
                        return new ConnectResult("VerifyCIP failed.");
                    }

                    // Derives the tick bytes from the CIP transaction timeout (30 minutes by
                    // default) and draws a fresh T2O id and connection serial number before
                    // ForwardOpen runs.
                    SessionContext.SetSessionParameters((uint)SessionContext.CipTransactionTimeoutMilliseconds, 0xFACE, 0xEFFEC);
                    if (!SessionUtilities.ForwardOpen(this))
                    {
                        SessionSocket.Dispose();
                        return new ConnectResult("ForwardOpen failed");
                    }
                }
                else
                {
                    SessionSocket.Dispose();
                    return new ConnectResult("RegisterSession failed.");
                }
            }
            catch (Exception e)
            {
                return new ConnectResult(e.Message);
            }

            return new ConnectResult();
        }

        public int Send(byte[] data)
        {
            if (!IsSessionAlive()) return -1;
            try
            {
                return SessionSocket.Send(data);
            }
            catch (SocketException socketException)
            {
                m_SocketError = socketException.SocketErrorCode;
            }
            return -1;
        }

        public byte[] Receive()
        {
            if (!IsSessionAlive()) return null;
            try
            {
                // A single read may return only part of a packet. The loop keeps reading until the
                // length given in the header is reached, a read returns 0, or the buffer is full.
                // For example, if the first read returns 10 bytes, 14 more are requested to
                // complete the 24-byte header, and then the remainder given by its length field is
                // read.
                int received = SessionSocket.Receive(m_ReceiveBuffer);
                while (received > 0 && received < ExpectedPacketLength(received))
                {
                    int more = SessionSocket.Receive(m_ReceiveBuffer, received, ExpectedPacketLength(received) - received, SocketFlags.None);
                    if (more == 0) break;
                    received += more;
                }
                byte[] data = new byte[received];
                Buffer.BlockCopy(m_ReceiveBuffer, 0, data, 0, received);
                return data;
            }
            catch (SocketException)
            {
                // Every socket exception here is recorded as the generic SocketError value rather
                // than its specific code.
                m_SocketError = SocketError.SocketError;
            }
            return null;
        }

        private int ExpectedPacketLength(int received)
        {
            // The encapsulation header is 24 bytes; its length field at offset 2 is little-endian.
            if (received < 24) return 24;
            // For example, bytes 0x1E and 0x00 at offsets 2 and 3 give 24 + 30 = 54. Results are
            // capped at the 40000-byte buffer size, so reads never go past the buffer.
            int length = 24 + (m_ReceiveBuffer[2] | (m_ReceiveBuffer[3] << 8));
            return Math.Min(length, m_ReceiveBuffer.Length);
        }

        public byte[] SendWithReply(byte[] data)
        {
            if (!IsSessionAlive()) return null;
            // Receive runs only when Send did not return -1; either kind of failure yields null.
            return Send(data) != -1 ? Receive() : null;
        }

        public ushort NextSequenceNumber
        {
            get
            {
                lock (m_LockObject)
                {
                    if (m_CurrentNumber == ushort.MaxValue) m_CurrentNumber = 0;
                    m_CurrentNumber++;
                    return m_CurrentNumber;
                }
            }
        }

        public ReplyPacket SendUnitData(CommonPacketItem addressItem, CommonPacketItem dataItem, CommonPacketItem[] additionalItems = null)
        {
            if (!IsSessionAlive()) return null;

            // For connection-based addressing, the address item's data is replaced with the stored
            // O2T connection id, written as 4 bytes in machine byte order.
            if(addressItem.TypeId == Constants.CommonPacketTypeId.ConnectionBased) 
                addressItem.Data = BitConverter.GetBytes(this.SessionContext.ConnectionParameters.O2T_CID);

            EncapsRRData rrData = new EncapsRRData();
            rrData.CPF = new CommonPacket();
            // The timeout field is the socket timeout cast to ushort, which is 2000 with the
            // defaults.
            rrData.Timeout = (ushort)m_SessionContext.SocketTimeoutMilliseconds;
            rrData.CPF.AddressItem = addressItem;
            rrData.CPF.DataItem = dataItem;

            if (additionalItems != null)
            {
                for (int i = 0; i < additionalItems.Length; i++)
                {
                    rrData.CPF.AddItem(additionalItems[i]);
                }
            }

            // The common packet items are packed into the RR data first. That payload is then
            // wrapped in an encapsulation header carrying the session handle and sender context.
            byte[] sndBuffer = CreateSendUnitData(SessionContext.SessionHandle, SessionContext.SenderContext, rrData.Pack()).Pack();

            byte[] receivedBuffer = SendWithReply(sndBuffer);

            return receivedBuffer == null ? null : SessionUtilities.ParsePacket(receivedBuffer);
        }

        public void Close()
        {
            // ForwardClose is attempted even when the socket is already gone. Any exception from
            // it is ignored, so the socket is still disposed.
            try
            {
                SessionUtilities.ForwardClose(this);
            }
            catch (Exception)
            {
                //ignore
            }
            try
            {
                if (SessionSocket != null)
                {
                    SessionSocket.Dispose();
                    SessionSocket = null;
                }
            }
            catch (Exception) { /* ignore */ }
        }

        public static void TracePacket(string name, byte[] data)
        {
        }

        /// <summary>
        /// Builds the encapsulation header with Length set to the payload length and with status
        /// and option flags set to zero.
        /// </summary>
        private static EncapsPacket CreateSendUnitData(uint sessionHandle, byte[] senderContext, byte[] encapsData)
        {
            EncapsPacket encapsPacket = new EncapsPacket
            {
                Command = Constants.EncapsCommand.SendUnitData,
                Length = (ushort)encapsData.Length,
                SessionHandle = sessionHandle,
                Status = 0,
                SenderContext = senderContext,
                OptionsFlags = 0,
                EncapsData = encapsData
            };
            return encapsPacket;
        }

        internal bool IsSessionAlive()
        {
            // A session counts as alive only while a socket exists and reports Connected.
            lock (m_LockObject)
            {
                return SessionSocket != null && SessionSocket.Connected;
            }
        }
    }
}
