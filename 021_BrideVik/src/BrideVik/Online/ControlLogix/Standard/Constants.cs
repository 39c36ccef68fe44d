/*
 * Protocol constants for building and reading CIP requests over EtherNet/IP: path segments,
 * Connection Manager services, encapsulation commands, data services, common packet item type ids,
 * reply status codes and Forward Open connection flags. The values are shared static fields that
 * request-building code reads directly, as WriterUtilities does for the write service code.
 */
using System;

namespace BrideVik.Online.ControlLogix.Standard
{
    public static class Constants
    {
        // From Section 3-2.2.3.2.3
        public static class CommonPaths
        {
            /// <summary>
            /// Logical segments from CIP: 0x20 selects a class (0x06, Connection Manager), and 0x24
            /// selects instance 0x01.
            /// </summary>
            public static byte[] ConnectionManager = new byte[] { 0x20, 0x06, 0x24, 0x01 };
            /// <summary>
            /// Same encoding as above, with class 0x02, the Message Router.
            /// </summary>
            public static byte[] Router = new byte[] { 0x20, 0x02, 0x24, 0x01 };
        }

        // From Chapter 3-5.5.2
        public static class ConnectionManagerService
        {
            public static byte ForwardOpen = 0x54;
            public static byte ForwardClose = 0x4E;
        }

        // Encapsulation constants
        // From Section 2.3.2
        public static class EncapsCommand
        {
            public static UInt16 ListIdentity = 0x0063;
            public static UInt16 RegisterSession = 0x0065;
            public static UInt16 SendRRData = 0x006F;
            public static UInt16 SendUnitData = 0x0070;
        }

        // From Table 5-2.1
        public static class ControlNetService
        {
            /// <summary>
            /// These service codes are ints while the next one is a byte, so callers cast, as
            /// BuildRequest does with (byte).
            /// </summary>
            public static int CIP_ReadData = 0x4C;
            public static int CIP_WriteData = 0x4D;
            public static int CIP_ReadDataFragmented = 0x52;
            
            public static byte CIP_MultipleServiceRequest = 0x0A;
        }

        // Section 2-4.1
        public static class CommonPacketTypeId
        {
            public static UInt16 ConnectionBased = 0x00A1; // 161
            public static UInt16 ConnectedTransportPacket = 0x00B1;
            public static UInt16 UnconnectedMessage = 0x00B2; // 178
            public static UInt16 SequencedAddressItem = 0x8002;
        }

        // General status codes of a CIP reply, Appendix B
        public enum ControlNetStatus : byte
        {
            Ok = 0x00,
            /// <summary>
            /// PartialTransfer means the reply carries only part of the requested data, so the
            /// reader must ask again for the remainder.
            /// </summary>
            PartialTransfer = 0x06
        }

        // 3-5.5.1.1
        public static class NetworkConnectionParams
        {
            /// <summary>
            /// Bit flags that are ORed into the 16-bit network connection parameters. Owned is
            /// zero, so it adds nothing; for example, Point2Point | HighPriority | Variable gives
            /// 0x4600.
            /// </summary>
            public const UInt16 Owned = 0x0000;
            public const UInt16 Point2Point = 0x4000;
            public const UInt16 HighPriority = 0x0400;
            public const UInt16 Variable = 0x0200;

            /// <summary>
            /// ORing these trigger/transport flags gives 0xA0.
            /// </summary>
            public const byte CM_Trig_App = 0x20;
            public const byte CM_Transp_IsServer = 0x80;
        }
    }
}
