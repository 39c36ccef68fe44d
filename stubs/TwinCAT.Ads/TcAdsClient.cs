// Stand-in for TwinCAT.Ads.TcAdsClient (Beckhoff TwinCAT.Ads, classic API): the ADS client the Beckhoff driver uses.
// Requests go to the in-memory AdsDevice registered for the AMS Net Id and port; sum read (0xF080) and
// sum write (0xF081) are carried out item by item as ADS does.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TwinCAT.Ads
{
    public class TcAdsClient : IDisposable
    {
        private const long SumUpRead = 0xF080;
        private const long SumUpWrite = 0xF081;

        private string m_NetId;
        private int m_Port;
        private bool m_IsConnected;

        public event EventHandler<AdsStateChangedEventArgs> AdsStateChanged;

        public int Timeout { get; set; }

        public bool IsConnected
        {
            get { return m_IsConnected; }
        }

        public void Connect(int port)
        {
            Connect(AdsDevice.LocalNetId, port);
        }

        public void Connect(string netId, int port)
        {
            m_NetId = netId;
            m_Port = port;
            m_IsConnected = true;
        }

        public void Dispose()
        {
            m_IsConnected = false;
        }

        public TcAdsSymbolInfoLoader CreateSymbolInfoLoader()
        {
            return new TcAdsSymbolInfoLoader(this);
        }

        internal AdsDevice GetDevice()
        {
            if (!m_IsConnected)
                throw new AdsErrorException("Client not connected", AdsErrorCode.TargetPortNotFound);
            AdsDevice device = AdsDevice.Find(m_NetId, m_Port);
            if (device == null)
                throw new AdsErrorException("No ADS device at " + m_NetId + ":" + m_Port, AdsErrorCode.TargetPortNotFound);
            return device;
        }

        public int Read(long indexGroup, long indexOffset, AdsStream dataStream, int offset, int length)
        {
            byte[] data = GetDevice().Read(indexGroup, indexOffset, length);
            dataStream.Position = offset;
            dataStream.Write(data, 0, length);
            dataStream.Position = 0;
            return length;
        }

        public object ReadAny(long indexGroup, long indexOffset, Type type)
        {
            byte[] data = GetDevice().Read(indexGroup, indexOffset, type == typeof(bool) ? 1 : Marshal.SizeOf(type));
            if (type == typeof(bool))
                return data[0] != 0;
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type); }
            finally { handle.Free(); }
        }

        /// <summary>
        /// Sum commands: the write data holds one (group, offset, length) header per item, for a sum write followed
        /// by all item data; the read data gets one error code per item, for a sum read followed by all item data.
        /// Returns the number of bytes read.
        /// </summary>
        public int ReadWrite(long indexGroup, long indexOffset, AdsStream rdDataStream, AdsStream wrDataStream)
        {
            AdsDevice device = GetDevice();
            if (indexGroup != SumUpRead && indexGroup != SumUpWrite)
                throw new AdsErrorException("ReadWrite", AdsErrorCode.DeviceServiceNotSupported);
            int count = (int)indexOffset;
            var request = new BinaryReader(new MemoryStream(wrDataStream.ToArray()));
            var items = new int[count, 3];
            for (int i = 0; i < count; i++)
                for (int j = 0; j < 3; j++)
                    items[i, j] = request.ReadInt32();
            var errors = new MemoryStream();
            var data = new MemoryStream();
            var errorWriter = new BinaryWriter(errors);
            for (int i = 0; i < count; i++)
            {
                AdsErrorCode error;
                if (indexGroup == SumUpRead)
                {
                    byte[] value;
                    error = device.TryRead(items[i, 0], items[i, 1], items[i, 2], out value);
                    data.Write(value, 0, value.Length);
                }
                else
                    error = device.TryWrite(items[i, 0], items[i, 1], request.ReadBytes(items[i, 2]));
                errorWriter.Write((int)error);
            }
            rdDataStream.Position = 0;
            rdDataStream.Write(errors.ToArray(), 0, (int)errors.Length);
            rdDataStream.Write(data.ToArray(), 0, (int)data.Length);
            int read = (int)rdDataStream.Position;
            rdDataStream.Position = 0;
            return read;
        }
    }
}
