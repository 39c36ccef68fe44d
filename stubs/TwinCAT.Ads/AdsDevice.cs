// Stand-in for the TwinCAT PLC runtime that TcAdsClient reaches through the AMS router: a device is not rebuilt,
// so this keeps a target's symbol table and its memory (per index group) in this process, filled by the run or test.
using System;
using System.Collections.Generic;

namespace TwinCAT.Ads
{
    public sealed class AdsDevice
    {
        /// <summary>The AMS Net Id a local connect (Connect(port)) goes to.</summary>
        public const string LocalNetId = "127.0.0.1.1.1";

        private static readonly Dictionary<string, AdsDevice> s_Devices = new Dictionary<string, AdsDevice>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<long, byte[]> m_Memory = new Dictionary<long, byte[]>();

        private AdsDevice()
        {
            Symbols = new TcAdsSymbolInfoCollection();
        }

        public TcAdsSymbolInfoCollection Symbols { get; private set; }

        /// <summary>Starts a target at AMS Net Id and port, replacing one already there.</summary>
        public static AdsDevice Add(string netId, int port)
        {
            lock (s_Devices)
                return s_Devices[netId + ":" + port] = new AdsDevice();
        }

        internal static AdsDevice Find(string netId, int port)
        {
            lock (s_Devices)
            {
                AdsDevice device;
                s_Devices.TryGetValue(netId + ":" + port, out device);
                return device;
            }
        }

        /// <summary>Declares a symbol; its index group grows to hold it.</summary>
        public TcAdsSymbolInfo AddSymbol(TcAdsSymbolInfo symbol)
        {
            lock (this)
            {
                Symbols.Add(symbol);
                byte[] memory;
                m_Memory.TryGetValue(symbol.IndexGroup, out memory);
                long end = symbol.IndexOffset + symbol.Size;
                if (memory == null || memory.Length < end)
                {
                    var grown = new byte[end];
                    if (memory != null)
                        memory.CopyTo(grown, 0);
                    m_Memory[symbol.IndexGroup] = grown;
                }
            }
            return symbol;
        }

        public byte[] Read(long indexGroup, long indexOffset, int length)
        {
            byte[] data;
            AdsErrorCode error = TryRead(indexGroup, indexOffset, length, out data);
            if (error != AdsErrorCode.NoError)
                throw new AdsErrorException("Read failed", error);
            return data;
        }

        public void Write(long indexGroup, long indexOffset, byte[] data)
        {
            AdsErrorCode error = TryWrite(indexGroup, indexOffset, data);
            if (error != AdsErrorCode.NoError)
                throw new AdsErrorException("Write failed", error);
        }

        internal AdsErrorCode TryRead(long indexGroup, long indexOffset, int length, out byte[] data)
        {
            data = new byte[length];
            lock (this)
            {
                byte[] memory;
                AdsErrorCode error = Check(indexGroup, indexOffset, length, out memory);
                if (error == AdsErrorCode.NoError)
                    Array.Copy(memory, indexOffset, data, 0, length);
                return error;
            }
        }

        internal AdsErrorCode TryWrite(long indexGroup, long indexOffset, byte[] data)
        {
            lock (this)
            {
                byte[] memory;
                AdsErrorCode error = Check(indexGroup, indexOffset, data.Length, out memory);
                if (error == AdsErrorCode.NoError)
                    Array.Copy(data, 0, memory, indexOffset, data.Length);
                return error;
            }
        }

        private AdsErrorCode Check(long indexGroup, long indexOffset, int length, out byte[] memory)
        {
            if (!m_Memory.TryGetValue(indexGroup, out memory))
                return AdsErrorCode.DeviceInvalidGroup;
            if (indexOffset < 0 || length < 0 || indexOffset + length > memory.Length)
                return AdsErrorCode.DeviceInvalidOffset;
            return AdsErrorCode.NoError;
        }
    }
}
