// Stand-in for Open.NAT's NatDiscoverer: sends an SSDP M-SEARCH for internet gateway devices from every
// IPv4 address of this machine and reads each answering router's description for its WAN connection service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Open.Nat
{
    public class NatDiscoverer
    {
        private static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        public async Task<NatDevice> DiscoverDeviceAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            var devices = await DiscoverAsync(portMapper, cancellationTokenSource.Token, true).ConfigureAwait(false);
            var device = devices.FirstOrDefault();
            if (device == null)
                throw new NatDeviceNotFoundException();
            return device;
        }

        public Task<IEnumerable<NatDevice>> DiscoverDevicesAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            return DiscoverAsync(portMapper, cancellationTokenSource.Token, false);
        }

        private static async Task<IEnumerable<NatDevice>> DiscoverAsync(PortMapper portMapper, CancellationToken token, bool firstOnly)
        {
            var devices = new List<NatDevice>();
            // Only UPnP gateways are searched, so a mask holding just PortMapper.Pmp yields no
            // device, and DiscoverDeviceAsync then throws NatDeviceNotFoundException; Open.NAT
            // also probes NAT-PMP gateways.
            if ((portMapper & PortMapper.Upnp) == 0)
                return devices;

            var request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 3\r\nST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n\r\n");
            var clients = new List<UdpClient>();
            try
            {
                foreach (var address in GetLocalAddresses())
                {
                    try
                    {
                        var client = new UdpClient(new IPEndPoint(address, 0));
                        await client.SendAsync(request, request.Length, SsdpEndPoint).ConfigureAwait(false);
                        clients.Add(client);
                    }
                    catch (SocketException)
                    {
                    }
                }

                var locations = new HashSet<string>();
                var receives = clients.ToDictionary(c => (Task)c.ReceiveAsync(), c => c);
                var cancelled = Task.Delay(Timeout.Infinite, token).ContinueWith(t => { });
                while (receives.Count > 0)
                {
                    var done = await Task.WhenAny(receives.Keys.Concat(new[] { cancelled })).ConfigureAwait(false);
                    if (done == cancelled)
                        break;
                    var client = receives[done];
                    receives.Remove(done);
                    if (done.Status != TaskStatus.RanToCompletion)
                        continue;
                    receives[client.ReceiveAsync()] = client;

                    var answer = Encoding.ASCII.GetString(((Task<UdpReceiveResult>)done).Result.Buffer);
                    var location = Regex.Match(answer, @"^LOCATION:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value;
                    if (location.Length == 0 || !locations.Add(location))
                        continue;
                    var device = await CreateDeviceOrNullAsync(new Uri(location), ((IPEndPoint)client.Client.LocalEndPoint).Address).ConfigureAwait(false);
                    if (device != null)
                    {
                        devices.Add(device);
                        if (firstOnly)
                            break;
                    }
                }
            }
            finally
            {
                foreach (var client in clients)
                    client.Close();
            }
            return devices;
        }

        private static IEnumerable<IPAddress> GetLocalAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        private static async Task<NatDevice> CreateDeviceOrNullAsync(Uri location, IPAddress localAddress)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var description = XDocument.Parse(await client.DownloadStringTaskAsync(location).ConfigureAwait(false));
                    var service = description.Descendants().Where(e => e.Name.LocalName == "service")
                        .FirstOrDefault(e => Regex.IsMatch(Value(e, "serviceType"), "WAN(IP|PPP)Connection"));
                    if (service == null)
                        return null;
                    var hostAddress = Dns.GetHostAddresses(location.Host).First();
                    return new NatDevice(new IPEndPoint(hostAddress, location.Port), localAddress, new Uri(location, Value(service, "controlURL")), Value(service, "serviceType"));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string Value(XElement element, string localName)
        {
            return element.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value ?? string.Empty;
        }
    }
}
