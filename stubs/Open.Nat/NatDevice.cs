// Stand-in for Open.NAT's NatDevice (UPnP only): calls the router's WANIPConnection/WANPPPConnection
// SOAP actions to read the external address and to list, create and delete port mappings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Open.Nat
{
    public class NatDevice
    {
        private readonly Uri m_ControlUri;
        private readonly string m_ServiceType;

        internal NatDevice(IPEndPoint hostEndPoint, IPAddress localAddress, Uri controlUri, string serviceType)
        {
            HostEndPoint = hostEndPoint;
            LocalAddress = localAddress;
            m_ControlUri = controlUri;
            m_ServiceType = serviceType;
        }

        public IPEndPoint HostEndPoint { get; }

        public IPAddress LocalAddress { get; }

        public async Task<IPAddress> GetExternalIPAsync()
        {
            var response = await InvokeAsync("GetExternalIPAddress").ConfigureAwait(false);
            return IPAddress.Parse(NatDiscoverer.Value(response, "NewExternalIPAddress"));
        }

        public Task CreatePortMapAsync(Mapping mapping)
        {
            // The request is sent once, so a router that only allows permanent leases fails it
            // here, whereas Open.NAT catches that UPnP error and retries with a lifetime of 0.
            return InvokeAsync("AddPortMapping",
                "NewRemoteHost", "",
                "NewExternalPort", mapping.PublicPort,
                "NewProtocol", ProtocolName(mapping.Protocol),
                "NewInternalPort", mapping.PrivatePort,
                "NewInternalClient", (Equals(mapping.PrivateIP, IPAddress.None) ? LocalAddress : mapping.PrivateIP).ToString(),
                "NewEnabled", 1,
                "NewPortMappingDescription", mapping.Description,
                "NewLeaseDuration", mapping.Lifetime);
        }

        public Task DeletePortMapAsync(Mapping mapping)
        {
            return InvokeAsync("DeletePortMapping",
                "NewRemoteHost", "",
                "NewExternalPort", mapping.PublicPort,
                "NewProtocol", ProtocolName(mapping.Protocol));
        }

        public async Task<IEnumerable<Mapping>> GetAllMappingsAsync()
        {
            var mappings = new List<Mapping>();
            for (var index = 0; ; index++)
            {
                XElement entry;
                try
                {
                    entry = await InvokeAsync("GetGenericPortMappingEntry", "NewPortMappingIndex", index).ConfigureAwait(false);
                }
                catch (WebException)
                {
                    // The router answers the first index past its list with a SOAP fault.
                    break;
                }
                IPAddress.TryParse(NatDiscoverer.Value(entry, "NewInternalClient"), out var privateIp);
                IPAddress.TryParse(NatDiscoverer.Value(entry, "NewRemoteHost"), out var publicIp);
                var mapping = new Mapping(
                    NatDiscoverer.Value(entry, "NewProtocol").Equals("UDP", StringComparison.OrdinalIgnoreCase) ? Protocol.Udp : Protocol.Tcp,
                    privateIp ?? IPAddress.None,
                    ParseInt(NatDiscoverer.Value(entry, "NewInternalPort")),
                    ParseInt(NatDiscoverer.Value(entry, "NewExternalPort")),
                    ParseInt(NatDiscoverer.Value(entry, "NewLeaseDuration")),
                    NatDiscoverer.Value(entry, "NewPortMappingDescription"));
                mapping.PublicIP = publicIp ?? IPAddress.None;
                mappings.Add(mapping);
            }
            return mappings;
        }

        /// <summary>
        /// A SOAP fault from the router reaches callers as the WebException thrown by WebClient,
        /// unlike Open.NAT, which raises a MappingException carrying the UPnP error code;
        /// GetAllMappingsAsync relies on that WebException to end its loop.
        /// </summary>
        private async Task<XElement> InvokeAsync(string action, params object[] arguments)
        {
            var body = new StringBuilder();
            for (var i = 0; i < arguments.Length; i += 2)
            {
                body.AppendFormat(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", arguments[i], SecurityElement.Escape(Convert.ToString(arguments[i + 1], CultureInfo.InvariantCulture)));
            }
            var envelope = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>"
                + $"<u:{action} xmlns:u=\"{m_ServiceType}\">{body}</u:{action}></s:Body></s:Envelope>";
            using (var client = new WebClient())
            {
                client.Headers.Add("Content-Type", "text/xml; charset=\"utf-8\"");
                client.Headers.Add("SOAPACTION", $"\"{m_ServiceType}#{action}\"");
                var response = await client.UploadStringTaskAsync(m_ControlUri, envelope).ConfigureAwait(false);
                return XDocument.Parse(response).Root;
            }
        }

        private static string ProtocolName(Protocol protocol)
        {
            return protocol == Protocol.Udp ? "UDP" : "TCP";
        }

        private static int ParseInt(string text)
        {
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value);
            return value;
        }
    }
}
