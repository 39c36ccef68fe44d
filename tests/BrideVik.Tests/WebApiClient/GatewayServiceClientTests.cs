/*
 * Checks that a portal login rejected with 403 surfaces as an exception carrying both the status
 * and the response body. A one-shot HttpListener on a free loopback port records the method, path
 * and body of the single request it receives, then answers 403 with a text body. The static
 * DefaultBaseAddress is pointed at that listener for the duration of the call and restored
 * afterwards. The recorded request is only checked once the server task has finished.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;
using Xunit;

namespace BrideVik.Tests.WebApiClient
{
    /// <summary>
    /// The portal client against a local HttpListener on 127.0.0.1 that stands in for the portal
    /// and refuses; the address comes from the DefaultBaseAddress setting.
    /// </summary>
    public class GatewayServiceClientTests
    {
        [Fact]
        public async Task LoginAgainstRefusingPortalThrowsWithStatusAndMessage()
        {
            int port = GetFreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();

                // Filled in by the server task and read only after it has been awaited.
                string method = null, path = null, body = null;
                // Serves exactly one request: GetContextAsync is awaited once, so a second request
                // would never be answered.
                Task server = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    method = context.Request.HttpMethod;
                    path = context.Request.Url.AbsolutePath;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }

                    context.Response.StatusCode = 403;
                    byte[] answer = System.Text.Encoding.UTF8.GetBytes("Gateway is locked");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    // Closing the response completes it, so the client's pending call can return.
                    context.Response.Close();
                });

                string oldAddress = WebServiceClientBase.DefaultBaseAddress;
                // The setting is static, so it is swapped here and put back in the finally block;
                // otherwise later tests would still target this short-lived listener.
                WebServiceClientBase.DefaultBaseAddress = $"http://127.0.0.1:{port}/";
                try
                {
                    using (var client = new GatewayServiceClient(DefaultWebServiceContext.Instance))
                    {
                        var request = new LoginRequest { DomainName = "plant", GatewayName = "gw1", Password = "pw" };
                        Exception error = await Assert.ThrowsAsync<Exception>(() => client.LoginAsync(request, CancellationToken.None));

                        // The test expects the message to include "Forbidden", the standard reason
                        // phrase for 403, alongside the body text.
                        Assert.Contains("Forbidden", error.Message);
                        Assert.Contains("Gateway is locked", error.Message);
                    }
                }
                finally
                {
                    WebServiceClientBase.DefaultBaseAddress = oldAddress;
                }

                // Awaiting the server makes the captured fields safe to read and rethrows anything
                // that failed on the server side.
                await server;
                Assert.Equal("PUT", method);
                Assert.Equal("/api/Gateways/Login", path);
                Assert.Contains("\"DomainName\":\"plant\"", body);
            }
        }

        private static int GetFreePort()
        {
            // Port 0 lets the operating system pick an unused port. Stopping the listener frees
            // that port so HttpListener can bind it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }
    }
}
