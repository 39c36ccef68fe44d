/*
 * Holds the settings and identifiers for one controller connection: address, port, timeouts,
 * sender context, session handle and ConnectionParameters. The constructor sets the defaults and a
 * random sender context. SetSessionParameters turns a timeout into the priority/tick byte pair and
 * draws new random connection identifiers. All instances share one Random that is seeded once from
 * Environment.TickCount.
 */
#region Using statements

using System;

#endregion Using statements

namespace BrideVik.Online.ControlLogix.Standard
{
    public class SessionContext
    {
        static readonly Random m_Random;


        static SessionContext()
        {
            m_Random = new Random(Environment.TickCount);
        }

        public SessionContext()
        {
            ResetSenderContext();
            ConnectionParameters = new ConnectionParameters();
            SocketTimeoutMilliseconds = 2 * 1000; //2 seconds
            CipRequestedPacketRateMilliseconds = 1000;
            CipConnectionTimeoutMultiplierValue = 5;
            CipTransactionTimeoutMilliseconds = 30 * 60 * 1000; //30 Minuten
        }

        public int SocketTimeoutMilliseconds { get; set; }
        public int CipTransactionTimeoutMilliseconds { get; set; }
        public  int CipRequestedPacketRateMilliseconds { get; set; }
        public  int CipConnectionTimeoutMultiplierValue { get; set; }
        public string IpAddress { get; set; }
        public int IpPort { get; set; }
        public string ProcessorPath { get; set; }
        public CpuType CpuType { get; set; }
        public byte[] SenderContext { get; private set; }
        public uint SessionHandle { get; set; }

        public ConnectionParameters ConnectionParameters { get; private set; }

        public void SetSessionParameters(uint cipTimeoutMs, ushort vendorId, uint originatorSerialNumber)
        {
            byte[] tickTime = CalculateTickTime(cipTimeoutMs);

            if (tickTime == null) throw new ApplicationException("Tick time could not be calculated");

            ConnectionParameters.PriorityAndTick = tickTime[0];
            ConnectionParameters.ConnectionTimeoutTicks = tickTime[1];
            ConnectionParameters.O2T_CID = 0;
            ConnectionParameters.VendorID = vendorId;
            ConnectionParameters.OriginatorSerialNumber = originatorSerialNumber;

            ResetConnectionParameters();
        }

        public void ResetConnectionParameters()
        {
            // Random.Next excludes its upper bound, so the T2O id ranges from 0 to int.MaxValue -
            // 1 and the serial number from 0 to 0xFFFE.
            ConnectionParameters.T2O_CID = (uint)m_Random.Next(0, int.MaxValue);
            ConnectionParameters.ConnectionSerialNumber = (ushort)m_Random.Next(0, 0xffff);
        }

        public void ResetSenderContext()
        {
            // Consists of five fixed bytes followed by three random bytes. Session.Connect calls
            // this, so each connection gets a new context.
            SenderContext = new byte[]
            {
                0x01, 0x02, 0x03, 0x04, 0x05,
                (byte) m_Random.Next(0,255), (byte)m_Random.Next(0,255), (byte) m_Random.Next(0,255)
            };
        }

        private byte[] CalculateTickTime(uint milliseconds)
        {
            
            const uint maxTickTimeInMs = 8355840;
            byte[] calculatedTickTime = new byte[2];
            // Each time increment represents 1ms
            // PriorityAndTick * ConnectionTimeOutTicks <= 8,355,840
            if (milliseconds > maxTickTimeInMs)
                milliseconds = maxTickTimeInMs;
            
            // Halves the value until it fits in a byte, counting the halvings in the first byte,
            // so the timeout is roughly the second byte × 2^first byte ms. For example, 1,800,000
            // ms (30 minutes) gives 13 halvings and 219, since 219 × 8192 = 1,794,048. The cap of
            // 8,355,840 = 255 × 2^15 gives 15 and 255, and an input of 0 gives 0 and 0.
            while (milliseconds > 0xff)
            {
                calculatedTickTime[0]++;
                milliseconds >>= 1;
            }
            
            calculatedTickTime[1] = (byte)milliseconds;
            
            return calculatedTickTime;
        }

    }
}
