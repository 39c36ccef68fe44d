// Stand-in for Jetter's Jet32 API of the Jet64AppDotNet library. The controller itself is a plain
// stand-in kept in this process: an Ethernet connection to 127.0.0.1 succeeds (any other address
// and serial ports fail), registers 0..1999999 hold 32-bit values (floats share them), strings are
// kept per register; any other register number is unknown and fails.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Jetter.Jet64DotNet
{
    public static class Jet32
    {
        private const uint RegisterCount = 2000000;
        private static readonly object m_Lock = new object();
        private static readonly Dictionary<uint, int> m_Registers = new Dictionary<uint, int>();
        private static readonly Dictionary<uint, string> m_Strings = new Dictionary<uint, string>();
        private static readonly HashSet<int> m_Handles = new HashSet<int>();
        private static int m_NextHandle;
        private static uint m_LastError;

        public enum JET32INTERFACEDotNet
        {
            JET32_INT_SERIALW = 1,
            JET32INTERFACE_TCPIP = 2
        }

        public enum JET32CONTROLLERTYPEDotNet
        {
            JGC_4_35XX = 0
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CONNECTPARAMDotNet
        {
            public uint dwSize;
            public uint dwBaudrate;
            public uint dwTimeout;
            public int bForceOldProtocol;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct INTERFACEPARAMWDotNet
        {
            public uint dwStructSize;
            public JET32INTERFACEDotNet jet32Interface;
            public int nInterfaceNo;
            public int bUseTcpIp;
            public uint ulIPAddress;
            public int nControllerType;
            public CONNECTPARAMDotNet connectParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CONNECTINFODotNet
        {
            public uint dwSize;
        }

        public static int Jet32ConvertIPAddressW(string ipAddress, ref uint ipAddressValue)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address)) return 0;
            ipAddressValue = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            return 1;
        }

        /// <summary>
        /// Only bUseTcpIp and ulIPAddress are checked here; interface number, controller type and
        /// connectParam (baud rate, timeout) are ignored, and connectInfo is left as passed.
        /// </summary>
        public static int Jet32ConnectExW(ref INTERFACEPARAMWDotNet interfaceParam, ref int handle, ref CONNECTINFODotNet connectInfo)
        {
            uint loopback = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            lock (m_Lock)
            {
                if (interfaceParam.bUseTcpIp == 0 || interfaceParam.ulIPAddress != loopback)
                {
                    m_LastError = 1;
                    return 0;
                }
                handle = ++m_NextHandle;
                m_Handles.Add(handle);
                return 1;
            }
        }

        public static int Jet32Disconnect(int handle)
        {
            lock (m_Lock) return m_Handles.Remove(handle) ? 1 : 0;
        }

        /// <summary>
        /// One code is shared by all handles and threads in this stub; calls that go through
        /// IsAvailable reset it to 0 on success, while Jet32Disconnect never changes it.
        /// </summary>
        public static uint Jet32GetLastError()
        {
            return m_LastError;
        }

        /// <summary>
        /// The text depends only on the code: 1 and 2 get their own texts, and any other value, 0
        /// included, gives the not-connected text.
        /// </summary>
        public static int Jet32GetErrorDescriptionW(uint error, StringBuilder description)
        {
            description.Append(error == 1 ? "No controller at this interface" : error == 2 ? "Register not available" : "Not connected");
            return 1;
        }

        /// <summary>
        /// A register that was never written reads as 0.
        /// </summary>
        public static int Jet32GetRegister(int handle, uint register, ref int value)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, register, 1, 1)) return 0;
                m_Registers.TryGetValue(register, out value);
                return 1;
            }
        }

        public static int Jet32SetRegister(int handle, uint register, int value)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, register, 1, 1)) return 0;
                m_Registers[register] = value;
                return 1;
            }
        }

        public static int Jet32GetFloatRegister(int handle, uint register, ref float value)
        {
            int bits = 0;
            int result = Jet32GetRegister(handle, register, ref bits);
            value = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
            return result;
        }

        public static int Jet32SetFloatRegister(int handle, uint register, float value)
        {
            return Jet32SetRegister(handle, register, BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        }

        /// <summary>
        /// Reads count registers, step apart, into the array that first is the first element of.
        /// </summary>
        public static unsafe int Jet32GetRegisterBlock(int handle, int count, int step, uint startRegister, ref int first)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, startRegister, count, step)) return 0;
                fixed (int* values = &first)
                {
                    for (int i = 0; i < count; i++)
                    {
                        int value;
                        m_Registers.TryGetValue(startRegister + (uint)(i * step), out value);
                        values[i] = value;
                    }
                }
                return 1;
            }
        }

        public static unsafe int Jet32SetRegisterBlock(int handle, int count, int step, uint startRegister, ref int first)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, startRegister, count, step)) return 0;
                fixed (int* values = &first)
                {
                    for (int i = 0; i < count; i++)
                    {
                        m_Registers[startRegister + (uint)(i * step)] = values[i];
                    }
                }
                return 1;
            }
        }

        public static unsafe int Jet32GetFloatRegisterBlock(int handle, int count, int step, uint startRegister, ref float first)
        {
            fixed (float* values = &first)
            {
                return Jet32GetRegisterBlock(handle, count, step, startRegister, ref *(int*)values);
            }
        }

        public static unsafe int Jet32SetFloatRegisterBlock(int handle, int count, int step, uint startRegister, ref float first)
        {
            fixed (float* values = &first)
            {
                return Jet32SetRegisterBlock(handle, count, step, startRegister, ref *(int*)values);
            }
        }

        /// <summary>
        /// registerType, isAscii and options have no effect in this stub, and strings are kept
        /// apart from the 32-bit values, so writing one at a register number leaves the other
        /// unchanged.
        /// </summary>
        public static int Jet32GetStringEx2W(int handle, uint register, int registerType, int isAscii, int options, StringBuilder content, ref int maxLength)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, register, 1, 1)) return 0;
                string value;
                m_Strings.TryGetValue(register, out value);
                value = value ?? "";
                content.Append(value.Length > maxLength ? value.Substring(0, maxLength) : value);
                maxLength = content.Length;
                return 1;
            }
        }

        public static int Jet32SetStringExW(int handle, uint register, int registerType, int isAscii, int options, string value)
        {
            lock (m_Lock)
            {
                if (!IsAvailable(handle, register, 1, 1)) return 0;
                m_Strings[register] = value;
                return 1;
            }
        }

        private static bool IsAvailable(int handle, uint startRegister, int count, int step)
        {
            m_LastError = !m_Handles.Contains(handle) ? 3u : count < 1 || startRegister + (ulong)((count - 1) * step) >= RegisterCount ? 2u : 0u;
            return m_LastError == 0;
        }
    }
}
