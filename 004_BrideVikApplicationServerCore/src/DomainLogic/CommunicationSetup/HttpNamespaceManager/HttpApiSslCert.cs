/*
 * Lists the SSL certificate bindings of http.sys. It wraps the enumeration in its own
 * HttpInitialize/HttpTerminate pair and uses the Query helper of HttpApi token by token. Each
 * native record is copied into managed values (endpoint, app id, hash bytes, store name) before
 * its buffer is freed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager
{
    /// <summary>
    /// Reads the SSL certificate bindings of http.sys (httpapi.dll).
    /// </summary>
    public static class HttpApiSslCert
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_SSL_QUERY
        {
            public int QueryDesc;
            public IntPtr pIpPort;
            public uint dwToken;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_SSL_SET
        {
            public IntPtr pIpPort;
            public int SslHashLength;
            public IntPtr pSslHash;
            public Guid AppId;
            public IntPtr pSslCertStoreName;
            public uint DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout;
            public IntPtr pDefaultSslCtlIdentifier;
            public IntPtr pDefaultSslCtlStoreName;
            public uint DefaultFlags;
        }

        public static List<SslCertificateInfo> QuerySslCertificateInfo()
        {
            var result = new List<SslCertificateInfo>();
            try
            {
                // Any error other than a missing DLL leaves here as a Win32Exception; the
                // terminate in the finally below is then never reached.
                HttpApi.Initialize();
            }
            catch (DllNotFoundException)
            {
                // No http.sys on this machine (e.g. under Mono): no bindings.
                return result;
            }
            try
            {
                var query = new HTTP_SERVICE_CONFIG_SSL_QUERY { QueryDesc = HttpApi.HttpServiceConfigQueryNext };
                for (query.dwToken = 0; ; query.dwToken++)
                {
                    var output = HttpApi.Query(HttpApi.HttpServiceConfigSSLCertInfo, query);
                    if (output == IntPtr.Zero)
                    {
                        return result;
                    }
                    try
                    {
                        var set = (HTTP_SERVICE_CONFIG_SSL_SET)Marshal.PtrToStructure(output, typeof(HTTP_SERVICE_CONFIG_SSL_SET));
                        // The hash is copied out with the length the record reports, because the
                        // buffer holding it is freed in the finally.
                        var hash = new byte[set.SslHashLength];
                        Marshal.Copy(set.pSslHash, hash, 0, hash.Length);
                        result.Add(new SslCertificateInfo
                        {
                            IpPort = ReadSocketAddress(set.pIpPort),
                            AppId = set.AppId,
                            Hash = hash,
                            StoreName = Marshal.PtrToStringUni(set.pSslCertStoreName)
                        });
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(output);
                    }
                }
            }
            finally
            {
                // Pairs with the Initialize above on every return or exception inside the
                // enumeration.
                HttpApi.HttpTerminate(HttpApi.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }
        }

        /// <summary>
        /// SOCKADDR_IN / SOCKADDR_IN6: family, port in network order, address.
        /// </summary>
        private static IPEndPoint ReadSocketAddress(IntPtr socketAddress)
        {
            if (socketAddress == IntPtr.Zero)
            {
                return null;
            }
            var family = Marshal.ReadInt16(socketAddress);
            // The port is stored big-endian, so bytes 0x23 and 0x28 give 0x2328 = 9000.
            var port = (Marshal.ReadByte(socketAddress, 2) << 8) | Marshal.ReadByte(socketAddress, 3);
            // Any family other than IPv6 is read as IPv4. An IPv6 address starts at offset 8,
            // after the flow info; an IPv4 address starts at offset 4.
            var address = new byte[family == (short)System.Net.Sockets.AddressFamily.InterNetworkV6 ? 16 : 4];
            Marshal.Copy(socketAddress + (address.Length == 16 ? 8 : 4), address, 0, address.Length);
            return new IPEndPoint(new IPAddress(address), port);
        }
    }
}
