/*
 * An HTTP server on a free loopback port for adapter tests, answering one request at a time on a
 * background thread. Paths under panel/ speak a JSON action protocol over the Values dictionary.
 * Any other path reads or changes the Document tree: data.json returns the whole tree, and a
 * single name addresses one key under machine. Each request's body is read before routing, and
 * both branches lock their data while they answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BrideVik.Tests.Web
{
    /// <summary>
    /// A small web end point on 127.0.0.1: the custom protocol (PUT ReadValues/WriteValues/
    /// ReadDataTables, GET IsAlive) under "panel/", and conventional JSON documents elsewhere.
    /// </summary>
    internal sealed class WebEndPointServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Thread m_Thread;

        /// <summary>
        /// The values the custom protocol reads and writes; WriteValues only changes keys that are
        /// already present.
        /// </summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string> { { "Speed", "12.5" }, { "Name", "Pump 1" } };
        /// <summary>
        /// The conventional document: speed 12.5, on true, and log, an array of two t/v objects.
        /// </summary>
        public JObject Document { get; } = JObject.Parse("{\"machine\":{\"speed\":12.5,\"on\":true,\"log\":[{\"t\":\"a\",\"v\":1},{\"t\":\"b\",\"v\":2}]}}");
        public int Port { get; }

        public WebEndPointServer()
        {
            // A probe listener on port 0 finds a free port, then stops so that HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which ends the serving
            // thread; any error from Close itself is ignored.
            try { m_Listener.Close(); } catch (Exception) { }
        }

        private void Serve()
        {
            // Requests are handled one at a time; an exception while answering becomes a 500 reply
            // with the exception message as plain text.
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); } catch (Exception) { return; }
                try { Answer(context); } catch (Exception ex) { Reply(context, 500, ex.Message, "text/plain"); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            // Slashes are trimmed from both ends, so /panel/ReadValues becomes panel/ReadValues
            // and the root becomes an empty path.
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var method = context.Request.HttpMethod;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

            if (path.StartsWith("panel/"))
            {
                var action = path.Substring("panel/".Length);
                // IsAlive is the only GET action; every other panel action must use PUT or gets
                // 405.
                if (action == "IsAlive" && method == "GET") { Reply(context, 200, "true"); return; }
                if (method != "PUT") { Reply(context, 405, "\"method\""); return; }
                var request = JObject.Parse(body);
                lock (Values)
                {
                    if (action == "ReadValues")
                    {
                        // Each requested address yields either its value with AccessState 0, or
                        // AccessState 1 with an error message, in request order.
                        var results = new JArray(request["DataPoints"].Select(a => (string)a["DataPointAddress"]).Select(a => Values.TryGetValue(a, out var v)
                            ? new JObject { ["Value"] = v, ["AccessState"] = 0 }
                            : new JObject { ["AccessState"] = 1, ["ErrorMessage"] = a + " is unknown" }));
                        Reply(context, 200, results.ToString());
                    }
                    else if (action == "WriteValues")
                    {
                        var points = request["DataPointValues"].Select(a => new { Address = (string)a["DataPoint"]["DataPointAddress"], Value = (string)a["Value"] }).ToArray();
                        // All or nothing: if any address is unknown, no value is written and the
                        // reply is false.
                        var known = points.All(a => Values.ContainsKey(a.Address));
                        if (known) foreach (var point in points) Values[point.Address] = point.Value;
                        Reply(context, 200, known ? "true" : "false");
                    }
                    else if (action == "ReadDataTables")
                    {
                        // Only the table Log exists, and it always returns the same two rows with
                        // modification id 1.
                        var results = new JArray(request["DataPoints"].Select(a => (string)a["DataPointAddress"] == "Log"
                            ? JObject.Parse("{\"DataTable\":{\"Rows\":[{\"Items\":[\"08:00\",\"on\"]},{\"Items\":[\"09:00\",\"off\"]}]},\"ModificationType\":0,\"AccessState\":0,\"ModificationId\":\"1\"}")
                            : new JObject { ["AccessState"] = 1, ["ErrorMessage"] = "unknown table" }));
                        Reply(context, 200, results.ToString());
                    }
                    else Reply(context, 404, "\"no action\"");
                }
                return;
            }

            lock (Document)
            {
                // The root answers GET with an empty object.
                if (path == "" && method == "GET") { Reply(context, 200, "{}"); return; }
                if (path == "data.json" && method == "GET") { Reply(context, 200, Document.ToString()); return; }
                // Any other path is taken as a key under machine; a key that is not there gives
                // 404.
                var token = Document["machine"][path];
                if (token == null) { Reply(context, 404, "{}"); return; }
                // GET wraps the token in an object named by the path, for example {"speed":12.5};
                // any other method replaces the token with the same-named property of the request
                // body.
                if (method == "GET") { Reply(context, 200, new JObject { [path] = token }.ToString()); return; }
                Document["machine"][path] = JObject.Parse(body)[path];
                Reply(context, 200, "{}");
            }
        }

        private static void Reply(HttpListenerContext context, int status, string text, string contentType = "application/json")
        {
            // The content length is set from the UTF-8 bytes before writing, and Close then ends
            // the response.
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
