using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BrideVik.Admin
{
    /// <summary>
    /// Keeps the system from sleeping while the service runs (Windows power request with a reason text).
    /// </summary>
    public static class PowerManagement
    {
        private const uint POWER_REQUEST_CONTEXT_VERSION = 0;
        private const uint POWER_REQUEST_CONTEXT_SIMPLE_STRING = 0x1;
        private const int PowerRequestSystemRequired = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct REASON_CONTEXT
        {
            public uint Version;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SimpleReasonString;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr PowerCreateRequest(ref REASON_CONTEXT context);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerSetRequest(IntPtr powerRequest, int requestType);

        private static IntPtr m_PowerRequest = IntPtr.Zero;

        /// <summary>
        /// The request stays set for the life of the process. Throws Win32Exception when Windows refuses it
        /// (and DllNotFoundException without Windows).
        /// </summary>
        public static void EnableSystemRequired(string reason)
        {
            if (m_PowerRequest != IntPtr.Zero)
            {
                return;
            }
            var context = new REASON_CONTEXT
            {
                Version = POWER_REQUEST_CONTEXT_VERSION,
                Flags = POWER_REQUEST_CONTEXT_SIMPLE_STRING,
                SimpleReasonString = reason
            };
            var request = PowerCreateRequest(ref context);
            // INVALID_HANDLE_VALUE (-1) on failure
            if (request == new IntPtr(-1) || !PowerSetRequest(request, PowerRequestSystemRequired))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            m_PowerRequest = request;
        }
    }
}
