using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Core.WcfServices;

namespace BrideVik.Tests.Service
{
    /// <summary>
    /// The started core's device API over HTTPS on 127.0.0.1: the port is set through the configuration
    /// service (in-process, as the admin UI's app mode), and a self-signed certificate is registered for
    /// it with Mono's httpcfg (.ci/mono-https-cert). Calls are plain XML over HTTPS as a device sends them.
    /// </summary>
    internal static class ServiceHttps
    {
        private static readonly Lazy<int> s_Port = new Lazy<int>(Start);

        public static int Port => s_Port.Value;

        private static int Start()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();

            var script = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(RepositoryRoot(), ".ci", "mono-https-cert")}\" {port}") { UseShellExecute = false });
            script.WaitForExit();
            if (script.ExitCode != 0)
                throw new InvalidOperationException("httpcfg failed");
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Process.Start(new ProcessStartInfo("httpcfg", "-del -port " + port) { UseShellExecute = false }).WaitForExit();

            // The test's client trusts the server's self-signed certificate.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;

            var configuration = new WcfConfigurationService();
            configuration.SetPort(port);
            // Setting the mode restarts the listener and waits for it.
            configuration.SetGatewayOperationMode(configuration.GetGatewayOperationMode());
            return port;
        }

        private static string RepositoryRoot([CallerFilePath] string thisFile = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", ".."));

        public static string Get(string contract, string operation)
        {
            using (var client = new WebClient())
                return client.DownloadString($"https://127.0.0.1:{Port}/{contract}/{operation}");
        }

        /// <summary>
        /// POSTs the request as XML; the HTTP status is returned, and the answer when it is 200.
        /// </summary>
        public static HttpStatusCode Post<TRequest, TResult>(string contract, string operation, TRequest request, out TResult result)
        {
            result = default(TResult);
            var web = (HttpWebRequest)WebRequest.Create($"https://127.0.0.1:{Port}/{contract}/{operation}");
            web.Method = "POST";
            web.ContentType = "application/xml";
            using (var body = web.GetRequestStream())
                new DataContractSerializer(typeof(TRequest)).WriteObject(body, request);
            try
            {
                using (var response = (HttpWebResponse)web.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    if (typeof(TResult) != typeof(object))
                        result = (TResult)new DataContractSerializer(typeof(TResult)).ReadObject(stream);
                    return response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse error)
            {
                return error.StatusCode;
            }
        }
    }
}
