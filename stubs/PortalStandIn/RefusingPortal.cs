// Stand-in for the vendor's web portal (api/Gateways/Login, GetLicenseInfo, GetRelayInfo, UpdateIdentityInfo,
// api/Licenses/..., api/Accounts/...): an HttpListener on 127.0.0.1 that answers every request with 403, so no
// login, licence or relay is ever granted. WebServiceClientBase.DefaultBaseAddress points at BaseAddress.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PortalStandIn
{
    public sealed class RefusingPortal : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();

        /// <summary>
        /// "VERB /path" of each request received, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public int Port { get; }

        public string BaseAddress => "http://127.0.0.1:" + Port + "/";

        /// <summary>
        /// Port 0 picks a free port.
        /// </summary>
        public RefusingPortal(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_Listener.Prefixes.Add(BaseAddress);
            m_Listener.Start();
            m_Listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_Listener.EndGetContext(result);
                m_Listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // listener stopped
            }

            Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
            byte[] body = Encoding.UTF8.GetBytes("The portal is not available: login, licence and relay requests are refused.");
            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            context.Response.ContentType = "text/plain";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => m_Listener.Close();
    }
}
