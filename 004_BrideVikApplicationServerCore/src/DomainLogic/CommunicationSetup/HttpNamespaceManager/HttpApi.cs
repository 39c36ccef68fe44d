/*
 * Enumerates the http.sys URL reservations through httpapi.dll and also gives HttpApiSslCert the
 * shared Initialize and Query helpers. Query pulls one record per enumeration token into unmanaged
 * memory and grows its buffer until the record fits. The caller reads the record and then frees
 * it. Enumeration stops when Query returns IntPtr.Zero. An instance initializes the API in its
 * constructor, and the matching HttpTerminate runs once in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager.AccessControl;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager
{
    /// <summary>
    /// Reads the http.sys configuration (httpapi.dll, as "netsh http show urlacl"). The instance keeps the
    /// API initialized until Dispose.
    /// </summary>
    public sealed class HttpApi : IDisposable
    {
        /// <summary>
        /// Values from the native HTTP Server API headers; they must match what httpapi.dll
        /// expects.
        /// </summary>
        internal const uint HTTP_INITIALIZE_CONFIG = 0x00000002;
        internal const int HttpServiceConfigSSLCertInfo = 1;
        internal const int HttpServiceConfigUrlAclInfo = 2;
        internal const int HttpServiceConfigQueryNext = 1;
        internal const uint NO_ERROR = 0;
        internal const uint ERROR_INSUFFICIENT_BUFFER = 122;
        internal const uint ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// The struct layouts must match the native definitions field for field, because they are
        /// marshalled as raw memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HTTPAPI_VERSION
        {
            public ushort Major;
            public ushort Minor;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public int QueryDesc;
            public IntPtr pUrlPrefix;
            public uint dwToken;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public IntPtr pUrlPrefix;
            public IntPtr pStringSecurityDescriptor;
        }

        [DllImport("httpapi.dll", SetLastError = true)]
        internal static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr reserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        internal static extern uint HttpTerminate(uint flags, IntPtr reserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        internal static extern uint HttpQueryServiceConfiguration(IntPtr serviceHandle, int configId, IntPtr pInputConfigInfo, int inputConfigInfoLength, IntPtr pOutputConfigInfo, int outputConfigInfoLength, out int pReturnLength, IntPtr pOverlapped);

        private bool m_IsInitialized;

        /// <summary>
        /// A Win32Exception from Initialize is not caught and leaves the constructor. Only a
        /// missing DLL is tolerated.
        /// </summary>
        public HttpApi()
        {
            try
            {
                Initialize();
                // Set only after success, so Dispose never terminates an API that was not
                // initialized.
                m_IsInitialized = true;
            }
            catch (DllNotFoundException)
            {
                // No http.sys on this machine (e.g. under Mono): the queries fail where the caller catches.
            }
        }

        /// <summary>
        /// URL prefix (for example "https://+:9000/") and its security descriptor of every reservation.
        /// </summary>
        public Dictionary<string, SecurityDescriptor> QueryHttpNamespaceAcls()
        {
            var result = new Dictionary<string, SecurityDescriptor>();
            var query = new HTTP_SERVICE_CONFIG_URLACL_QUERY { QueryDesc = HttpServiceConfigQueryNext };
            // Each call asks for the record at the token position, and the token grows by one
            // until Query reports no more items.
            for (query.dwToken = 0; ; query.dwToken++)
            {
                var output = Query(HttpServiceConfigUrlAclInfo, query);
                if (output == IntPtr.Zero)
                {
                    return result;
                }
                try
                {
                    var set = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(output, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                    // The strings point into the output buffer, so they are copied into managed
                    // strings before the finally frees it. A repeated prefix overwrites the
                    // earlier entry.
                    result[Marshal.PtrToStringUni(set.pUrlPrefix)] = new SecurityDescriptor(Marshal.PtrToStringUni(set.pStringSecurityDescriptor));
                }
                finally
                {
                    Marshal.FreeHGlobal(output);
                }
            }
        }

        public void Dispose()
        {
            if (m_IsInitialized)
            {
                // The flag is cleared first, so a second Dispose does not call HttpTerminate
                // again.
                m_IsInitialized = false;
                HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }
        }

        internal static void Initialize()
        {
            var error = HttpInitialize(new HTTPAPI_VERSION { Major = 1, Minor = 0 }, HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            if (error != NO_ERROR)
            {
                throw new Win32Exception((int)error);
            }
        }

        /// <summary>
        /// One configuration record for the query, in memory the caller frees with FreeHGlobal; IntPtr.Zero
        /// past the last record.
        /// </summary>
        internal static IntPtr Query<TQuery>(int configId, TQuery query) where TQuery : struct
        {
            var input = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TQuery)));
            try
            {
                Marshal.StructureToPtr(query, input, false);
                // The buffer starts at 1024 bytes. If a record needs 1500, the first call reports
                // ERROR_INSUFFICIENT_BUFFER with needed = 1500, and the loop retries with 1500
                // bytes.
                var size = 1024;
                while (true)
                {
                    var output = Marshal.AllocHGlobal(size);
                    var error = HttpQueryServiceConfiguration(IntPtr.Zero, configId, input, Marshal.SizeOf(typeof(TQuery)), output, size, out var needed, IntPtr.Zero);
                    if (error == NO_ERROR)
                    {
                        return output;
                    }
                    // A failed call frees its buffer before the error is examined, so only a
                    // successful buffer leaves the method.
                    Marshal.FreeHGlobal(output);
                    if (error == ERROR_NO_MORE_ITEMS)
                    {
                        return IntPtr.Zero;
                    }
                    if (error != ERROR_INSUFFICIENT_BUFFER)
                    {
                        throw new Win32Exception((int)error);
                    }
                    size = needed;
                }
            }
            finally
            {
                // The input copy is freed on every exit path, including when an exception is
                // thrown.
                Marshal.FreeHGlobal(input);
            }
        }
    }
}
