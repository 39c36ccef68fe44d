/*
 * Wraps Open.Nat UPnP discovery and port-mapping calls behind static methods that cache one
 * discovered NAT device, keyed by the client address it was found for. Public entry points first
 * resolve the device through GetNatDeviceOrNullAsync. That method rediscovers when the key
 * changes, when no device is cached or when a refresh is forced. The entry points then read
 * mappings, classify a port with IsPortForwardingInstalled, and create or delete TCP mappings.
 * Every discovery and every device request runs under the single non-reentrant semaphore m_Lock,
 * so a method holding it must release it before calling another method that takes it. Most
 * failures are logged and turned into false, null or an empty list.
 */
using Open.Nat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping
{
    public static class NatAccessWrapper
    {
        #region Fields

        /// <summary>
        /// One discoverer shared by every search; each of its calls below runs while m_Lock is
        /// held.
        /// </summary>
        private static readonly NatDiscoverer m_NatDiscoverer = new NatDiscoverer();
        /// <summary>
        /// An initial count of 1 makes this an async mutex. SemaphoreSlim is not reentrant, so
        /// awaiting it again while holding it would deadlock; this is why SearchUpnpDevicesAsync
        /// releases it before calling GetPortMappingsAsync.
        /// </summary>
        private static readonly SemaphoreSlim m_Lock = new SemaphoreSlim(initialCount: 1);

        /// <summary>
        /// The cached device and the address it was found for are written only in
        /// ResetNatDeviceAsync under m_Lock. GetLocalAddress, IsNatNotFound and
        /// GetLocalAddressAsync read them without the lock, and volatile makes those reads see the
        /// latest write.
        /// </summary>
        private static volatile NatDevice m_ActiveDevice = null;
        /// <summary>
        /// Starts as IPAddress.None rather than null, so IsNatNotFound reports true until a device
        /// has been found.
        /// </summary>
        private static volatile IPAddress m_ClientIpAddress = IPAddress.None;
        #endregion

        #region Methods

        public static IPAddress GetLocalAddress(IPAddress clientIpAddress)
        {
            return object.Equals(clientIpAddress, m_ClientIpAddress) ? m_ActiveDevice?.LocalAddress ?? clientIpAddress : IPAddress.None;
        }

        public static bool IsNatNotFound()
        {
            return m_ClientIpAddress != null && m_ActiveDevice == null;
        }

        /// <summary>
        /// Discovers only when nothing is cached, so a device cached for another client address is
        /// reused as it is. The device's local address is returned only if it is IPv4; otherwise
        /// the given address comes back unchanged.
        /// </summary>
        public static async Task<IPAddress> GetLocalAddressAsync(IPAddress clientAddress)
        {
            if (m_ActiveDevice == null)
            {
                await GetNatDeviceOrNullAsync(clientAddress);
            }

            return m_ActiveDevice?.LocalAddress?.AddressFamily == AddressFamily.InterNetwork ? m_ActiveDevice?.LocalAddress ?? clientAddress : clientAddress;
        }

        /// <summary>
        /// Never returns null: a missing device or any failure yields an empty list, so callers
        /// cannot tell an empty router table from a failed read.
        /// </summary>
        public static async Task<List<PortMappingData>> GetPortMappingsAsync(IPAddress clientIpAddress)
        {
            var portMappings = new List<PortMappingData>();

            try
            {
                var device = await GetNatDeviceOrNullAsync(clientIpAddress);

                if (device == null)
                {
                    return portMappings;
                }

                // The private overload takes m_Lock itself, which is why the device lookup, which
                // holds the same lock, finishes first.
                return await GetPortMappingsAsync(device);
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
            }

            return portMappings;
        }

        public static async Task<string> GetExternalIpAddressAsync(IPAddress clientIpAddress)
        {
            try
            {
                var natDevice = await GetNatDeviceOrNullAsync(clientIpAddress);

                if (natDevice == null)
                {
                    return null;
                }

                // The device is resolved before this wait because GetNatDeviceOrNullAsync takes
                // the same lock and would deadlock inside it.
                await m_Lock.WaitAsync();

                try
                {
                    IPAddress externalIp;

                    // A first TimeoutException gets exactly one retry; a second timeout or any
                    // other error reaches the outer catch, and the method returns null.
                    try
                    {
                        externalIp = await natDevice.GetExternalIPAsync();
                    }
                    catch (TimeoutException)
                    {
                        externalIp = await natDevice.GetExternalIPAsync();
                    }

                    return externalIp.ToString();
                }
                finally
                {
                    m_Lock.Release();
                }
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
                return null;
            }
        }

        /// <summary>
        /// Re-sends the create request directly, skipping the classification and removal that
        /// AddPortForwardingAsync performs first.
        /// </summary>
        public static async Task<bool> RenewPortForwardingAsync(int toPort, string clientIpAddress, string serverId)
        {
            return await CreatePortForwardingAsync(toPort, clientIpAddress, serverId);
        }

        /// <summary>
        /// Returns false for an empty address, a missing device, a port held by another rule, or
        /// any error inside the try. A malformed address string still throws from IPAddress.Parse,
        /// which runs before the try.
        /// </summary>
        public static async Task<bool> AddPortForwardingAsync(int toPort, string clientIpAddress, string serverId)
        {
            if (string.IsNullOrEmpty(clientIpAddress))
            {
                return false;
            }

            var clientIp = IPAddress.Parse(clientIpAddress);
            // From here on, device lookups are keyed on this device-side local address, which may
            // differ from the client address passed in.
            var lcoalIp = await GetLocalAddressAsync(clientIp);

            // Check for device existance
            var natDevice = await GetNatDeviceOrNullAsync(lcoalIp, true);

            // The discovery above was forced, so null here means no router answered just now, not
            // that a stale cache entry was read.
            if (natDevice == null)
            {
                return false;
            }

            if (lcoalIp == null)
            {
                return false;
            }

            try
            {
                // Check if the current configuration is already set...
                var currentPortMappings = await GetPortMappingsAsync(lcoalIp);

                // Passing the list already read keeps IsPortForwardingInstalledAsync from querying
                // the router a second time.
                var portState = (await IsPortForwardingInstalledAsync(clientIp, toPort, serverId, currentPortMappings)).PortState;

                // Conflict?! -> fail!
                if (portState == PortState.AlreadyInUse)
                {
                    return false;
                }

                // Already set -> success
                if (portState == PortState.Opened)
                {
                    // Opened is only reported for a mapping whose external port equals toPort in
                    // this same list, so this lookup finds it and yields true.
                    return currentPortMappings.FirstOrDefault(a => a.ExternalPort == toPort) != null;
                }

                // It exists, but points to another Ip address -> remove?!
                if (portState == PortState.WrongClientIpAddress)
                {
                    // Forced removal skips the Opened check, which this state would fail, and
                    // deletes the TCP mapping on toPort so the create below can take the port. The
                    // lookup is keyed by clientIp, so if that differs from the cached
                    // local-address key it costs another discovery.
                    await RemovePortForwardingAsync(clientIp, toPort, serverId, true).ConfigureAwait(continueOnCapturedContext: false);
                }

                // Set it
                return await CreatePortForwardingAsync(toPort, clientIpAddress, serverId).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
                return false;
            }
        }

        /// <summary>
        /// Without forceRemove, the mapping is deleted only when the classification is Opened,
        /// meaning the rule carries the marker and this serverId and points at this client. A null
        /// serverId throws instead of returning false.
        /// </summary>
        public static async Task<bool> RemovePortForwardingAsync(IPAddress clientIp, int toPort, string serverId, bool forceRemove = false)
        {
            if (serverId == null)
            {
                throw new ArgumentNullException(nameof(serverId));
            }

            // Reading mappings by clientIp rekeys the cache and rediscovers when clientIp is not
            // the current key.
            var portState = IsPortForwardingInstalled(clientIp, toPort, serverId, await GetPortMappingsAsync(clientIp)).PortState;

            if (forceRemove == false && portState != PortState.Opened)
            {
                return false;
            }

            try
            {
                var device = await GetNatDeviceOrNullAsync(clientIp);

                if (device == null)
                {
                    return false;
                }

                await m_Lock.WaitAsync();

                try
                {
                    // The Mapping passed carries only the protocol and the ports, with no internal
                    // address, so whichever address the existing rule targets plays no part.
                    await device.DeletePortMapAsync(new Mapping(Protocol.Tcp, toPort, toPort));
                }
                finally
                {
                    m_Lock.Release();
                }

                return true;
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
                return false;
            }
        }

        public static PortStateResult IsPortForwardingInstalled(IPAddress clientIpAddress, int port, string serverId, IEnumerable<PortMappingData> currentPortMappings)
        {
            if (serverId == null)
            {
                throw new ArgumentNullException(nameof(serverId));
            }

            if (currentPortMappings == null)
            {
                throw new ArgumentNullException(nameof(currentPortMappings));
            }

            // This is IPAddress.None when clientIpAddress is not the cached key, and it then
            // matches no real internal address.
            var localIpAddress = GetLocalAddress(clientIpAddress);
            IPAddress foreignIpAddress = null;

            foreach (var pm in currentPortMappings)
            {
                if (port == pm.ExternalPort)
                {
                    var ipAddress = IPAddress.Parse(pm.InternalAddress);

                    // Our port forwarding rule
                    if (string.IsNullOrEmpty(pm.Description) == false)
                    {
                        if (pm.Description.Contains("Unified-E") == true && pm.Description.Contains(serverId) == true)
                        {
                            if (string.IsNullOrEmpty(pm.InternalAddress))
                            {
                                continue;
                            }

                            // A marked rule counts as this client's when it targets either the
                            // given address or the device-side local address, because callers pass
                            // either one.
                            if (!(clientIpAddress.Equals(ipAddress)) && !(localIpAddress.Equals(ipAddress)))
                            {
                                foreignIpAddress = ipAddress;
                                continue;
                            }

                            return new PortStateResult(PortState.Opened, ipAddress, pm);
                        }
                        else
                        {
                            return new PortStateResult(PortState.AlreadyInUse, ipAddress);
                        }
                    }

                    return new PortStateResult(PortState.AlreadyInUse, ipAddress);
                }
            }

            // Checked only after the scan, so a matching mapping in the list is still classified
            // with no device cached. A scan with no match, or only foreign matches, reports
            // NatDeviceNotFound before WrongClientIpAddress.
            if (IsNatNotFound())
            {
                // No Nat Device found...
                return new PortStateResult(PortState.NatDeviceNotFound, null);
            }

            if (foreignIpAddress != null)
            {
                // Found our rule, but for another ip address...
                return new PortStateResult(PortState.WrongClientIpAddress, foreignIpAddress);
            }

            // All rules have be good...
            return new PortStateResult(PortState.Closed, IPAddress.None);
        }

        /// <summary>
        /// Discovers one router or all of them within the timeout, then for each reads its mappings
        /// and external address and copies them into configuration objects. This discovery neither
        /// reads nor replaces m_ActiveDevice. Example: timeoutInSeconds 5 gives a 5000 ms
        /// cancellation token.
        /// </summary>
        public static async Task<UpnpRouter[]> SearchUpnpDevicesAsync(int timeoutInSeconds, bool searchMultiple)
        {
            // Starts empty so a failed discovery falls through to an empty array.
            IEnumerable<NatDevice> devices = new List<NatDevice>();

            await m_Lock.WaitAsync();

            try
            {
                using (var cts = new CancellationTokenSource(timeoutInSeconds * 1000))
                {
                    // Search for multiple devices...
                    if (searchMultiple)
                    {
                        // And return them all...
                        devices = (await m_NatDiscoverer.DiscoverDevicesAsync(PortMapper.Upnp, cts)).ToList();
                    }
                    else
                    {
                        // Cache the current one...
                        var device = await m_NatDiscoverer.DiscoverDeviceAsync(PortMapper.Upnp, cts);

                        if (device != null)
                        {
                            devices = new List<NatDevice>() { device };
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failed or timed-out discovery is only logged; devices stays empty.
                AppTracer.WriteLine(exc);
            }
            finally
            {
                m_Lock.Release();
            }

            var routers = new List<UpnpRouter>();

            // Runs after m_Lock has been released, because GetPortMappingsAsync takes the lock
            // itself.
            foreach (var natDevice in devices)
            {
                // Read port mappings from device
                var portForwardings = await GetPortMappingsAsync(natDevice);

                await m_Lock.WaitAsync();

                string externalIp = null;

                try
                {
                    // If this fails, PublicIpAddress stays null on every forwarding of this
                    // router, and the router is still listed.
                    externalIp = (await natDevice.GetExternalIPAsync()).ToString();
                }
                catch (Exception exc)
                {
                    AppTracer.WriteLine(exc);
                }
                finally
                {
                    m_Lock.Release();
                }

                var upnpPortForwardings = new List<Configuration.Interfaces.UpnpPortForwarding>();

                if (portForwardings != null)
                {
                    foreach (var portForwarding in portForwardings)
                    {
                        // ExpiresOn converts the UTC expiration to local time; permanent rules
                        // keep it null because GetPortMappingsAsync leaves ExpirationUtc null for
                        // them.
                        var upnpPortForwarding = new Configuration.Interfaces.UpnpPortForwarding()
                        {
                            Protocol = portForwarding.Protocol,
                            Description = portForwarding.Description,

                            PublicIpAddress = externalIp,
                            PublicPort = portForwarding.ExternalPort,

                            PrivateIpAddress = portForwarding.InternalAddress,
                            PrivatePort = portForwarding.InternalPort,
                            ExpiresOn = portForwarding.ExpirationUtc?.ToLocalTime(),
                            Lifetime = portForwarding.Lifetime,
                        };

                        upnpPortForwardings.Add(upnpPortForwarding);
                    }
                }

                var upnpRouter = new Configuration.Interfaces.UpnpRouter()
                {
                    HostIpAddress = natDevice.HostEndPoint?.Address?.ToString(),
                    LocalIpAddress = natDevice.LocalAddress?.ToString(),
                    PortForwardings = upnpPortForwardings.ToArray()
                };

                routers.Add(upnpRouter);
            }

            return routers.ToArray();
        }
        #endregion

        #region Private 

        /// <summary>
        /// Returns the cached device, running discovery under m_Lock first when the key address
        /// changed, nothing is cached, or forceRefresh is set. Because a null device always
        /// triggers a new search, every call made while no router answers waits for a full
        /// discovery. Other lock users are blocked meanwhile.
        /// </summary>
        private static async Task<NatDevice> GetNatDeviceOrNullAsync(IPAddress clientIpAddress, bool forceRefresh = false)
        {
            await m_Lock.WaitAsync();

            try
            {
                // Changed client? - Search new one...
                if ((!(m_ClientIpAddress.Equals(clientIpAddress)) || m_ActiveDevice == null) || forceRefresh)
                {
                    await ResetNatDeviceAsync(clientIpAddress);
                }

                return m_ActiveDevice;
            }
            finally
            {
                m_Lock.Release();
            }
        }

        /// <summary>
        /// Called only from GetNatDeviceOrNullAsync while m_Lock is held. The key is stored in
        /// finally, so after a failed search m_ClientIpAddress names the address tried and
        /// m_ActiveDevice is null, which is the state IsNatNotFound reports.
        /// </summary>
        private static async Task ResetNatDeviceAsync(IPAddress clientIpAddress)
        {
            try
            {
                m_ActiveDevice = await FindNatDeviceOrNullAsync2(clientIpAddress);
            }
            catch (Exception)
            {
                m_ActiveDevice = null;
            }
            finally
            {
                m_ClientIpAddress = clientIpAddress;
            }
        }

        /// <summary>
        /// Takes the first UPnP router that answers within 10 s. If the client's interface has an
        /// IPv4 gateway and that router is not it, a second 5 s search looks for a router whose
        /// host is the gateway, keeping the first router if none matches. Any exception, including
        /// a discovery timeout, yields null.
        /// </summary>
        private static async Task<NatDevice> FindNatDeviceOrNullAsync2(IPAddress clientIpAddress)
        {
            try
            {
                NatDevice natDevice;

                using (var cts = new CancellationTokenSource(10000))
                {
                    natDevice = await m_NatDiscoverer.DiscoverDeviceAsync(PortMapper.Upnp, cts);
                    AppTracer.WriteLine($"Found NAT Host={natDevice?.HostEndPoint?.Address}, Local={natDevice?.LocalAddress}");
                }

                if (natDevice == null)
                {
                    return null;
                }

                // Check for gateway...
                var gatewayIpAddress = GetGatewayIpAddressOrNull(clientIpAddress);

                if (gatewayIpAddress != null)
                {
                    AppTracer.WriteLine($"Gateway found; NatDevice.Host={natDevice?.HostEndPoint?.Address}, Gateway={gatewayIpAddress}, clientIpAddress={clientIpAddress}");

                    // This could be a problem in a WiFi/Ethernet(VPN) situation, where we could take the wrong network:
                    if (object.Equals(natDevice.HostEndPoint?.Address, gatewayIpAddress) == false)
                    {
                        // Search for the real device...
                        var newNatDevice = await FindBestNatDeviceAsync2(gatewayIpAddress);

                        if (newNatDevice != null)
                        {
                            natDevice = newNatDevice;
                        }
                    }
                }

                return natDevice;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first discovered router whose host address equals the gateway, or null.
        /// Exceptions are not caught here; the caller's catch handles them.
        /// </summary>
        private static async Task<NatDevice> FindBestNatDeviceAsync2(IPAddress gatewayAddress)
        {
            using (var cts = new CancellationTokenSource(5000))
            {
                var natDevices = await m_NatDiscoverer.DiscoverDevicesAsync(PortMapper.Upnp, cts);

                if (natDevices != null)
                {
                    foreach (var natDevice in natDevices)
                    {
                        AppTracer.WriteLine($"Found NAT Host={natDevice.HostEndPoint?.Address}, Local={natDevice.LocalAddress}");

                        if (object.Equals(natDevice.HostEndPoint?.Address, gatewayAddress) == true)
                        {
                            return natDevice;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Finds an interface that is up and whose first IPv4 unicast address equals the client
        /// address, then returns its first IPv4 gateway. Only that first IPv4 address is compared,
        /// so a client address that is a secondary address on its interface is not matched and null
        /// is returned.
        /// </summary>
        private static IPAddress GetGatewayIpAddressOrNull(IPAddress clientIpAddress)
        {
            if (clientIpAddress == null)
            {
                return null;
            }

            foreach (var item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    var ipAddress = item.GetIPProperties()?.UnicastAddresses?.Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.FirstOrDefault()?.Address;

                    if (object.Equals(ipAddress, clientIpAddress))
                    {
                        var gatewayIpAddresses = item.GetIPProperties().GatewayAddresses;

                        if (gatewayIpAddresses.Count > 0)
                        {
                            foreach (var gatewayIpAddress in gatewayIpAddresses.ToArray())
                            {
                                var ip = gatewayIpAddress.Address;

                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    return ip;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads all mappings under m_Lock, retrying once on timeout, and converts them to
        /// PortMappingData. Any failure is logged and yields an empty list rather than an
        /// exception.
        /// </summary>
        private static async Task<List<PortMappingData>> GetPortMappingsAsync(NatDevice device)
        {
            try
            {
                var portMappings = new List<PortMappingData>();

                if (device == null)
                {
                    return portMappings;
                }


                IEnumerable<Mapping> mappings = null;

                await m_Lock.WaitAsync();

                try
                {
                    AppTracer.WriteLine($"Before device.GetAllMappingsAsync: ThreadId={Thread.CurrentThread.ManagedThreadId}");

                    try
                    {
                        mappings = await device.GetAllMappingsAsync();
                    }
                    catch (TimeoutException exc)
                    {
                        AppTracer.WriteLine(exc);

                        AppTracer.WriteLine("Retry GetAllMappingsAsync");

                        mappings = await device.GetAllMappingsAsync();
                    }
                    AppTracer.WriteLine($"After device.GetAllMappingsAsync succeeded : ThreadId={Thread.CurrentThread.ManagedThreadId}");
                }
                catch (Exception exc)
                {
                    AppTracer.WriteLine(exc);
                }
                finally
                {
                    m_Lock.Release();
                }

                // mappings stays null when both attempts fail, which falls through to an empty
                // list.
                if (mappings != null)
                {
                    foreach (var mapping in mappings)
                    {
                        // A rule counts as temporary unless it is permanent with lifetime 0. A
                        // permanent rule with lifetime 0 gets a null ExpirationUtc, while one with
                        // lifetime 3600 keeps the device's Expiration value.
                        var isTemporary = mapping.LifetimeType != MappingLifetime.Permanent || mapping.Lifetime != 0;
                        var portMapping = new PortMappingData()
                        {
                            Protocol = mapping.Protocol.ToString(),

                            ExternalAddress = mapping.PublicIP.ToString(),
                            ExternalPort = mapping.PublicPort,
                            
                            InternalAddress = mapping.PrivateIP.ToString(),
                            InternalPort = mapping.PrivatePort,
                            Description = mapping.Description,

                            ExpirationUtc = isTemporary ? mapping.Expiration : (DateTime?)null,
                            IsPerament = mapping.LifetimeType == MappingLifetime.Permanent,
                            Lifetime = mapping.Lifetime
                        };

                        portMappings.Add(portMapping);
                    }
                }

                return portMappings;
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
                return new List<PortMappingData>();
            }
        }

        /// <summary>
        /// Fetches mappings only when none are passed. It then classifies against the device-side
        /// local address when a cached device has an IPv4 one, and otherwise against the client
        /// address.
        /// </summary>
        private static async Task<PortStateResult> IsPortForwardingInstalledAsync(IPAddress clientIpAddress, int port, string serverId, IEnumerable<PortMappingData> currentPortMappings = null)
        {
            if (serverId == null)
            {
                throw new ArgumentNullException(nameof(serverId));
            }

            if (currentPortMappings == null)
            {
                currentPortMappings = await GetPortMappingsAsync(clientIpAddress);
            }

            return IsPortForwardingInstalled(await GetLocalAddressAsync(clientIpAddress) ?? clientIpAddress, port, serverId, currentPortMappings);
        }

        /// <summary>
        /// Creates a TCP mapping from toPort to the same port on the device-side local address,
        /// after a forced rediscovery keyed on that address. The description comes from
        /// OpenNatStrategy.BuildPortDescription, which is what IsPortForwardingInstalled later
        /// matches. Any failure is logged and returns false.
        /// </summary>
        private static async Task<bool> CreatePortForwardingAsync(int toPort, string clientIpAddress, string serverId)
        {
            if (string.IsNullOrEmpty(clientIpAddress))
            {
                return false;
            }

            var lcoalIp = await GetLocalAddressAsync(IPAddress.Parse(clientIpAddress));

            // Check for device existance
            var device = await GetNatDeviceOrNullAsync(lcoalIp, true);

            if (device == null)
            {
                return false;
            }

            if (lcoalIp == null)
            {
                return false;
            }

            try
            {
                var description = OpenNatStrategy.BuildPortDescription(lcoalIp.ToString(), toPort, serverId);

                try
                {
                    // Set it...
                    await m_Lock.WaitAsync();

                    try
                    {
                        // Lifetime 0 is requested; when the device reports such a rule as
                        // permanent with lifetime 0, GetPortMappingsAsync leaves its expiration
                        // null.
                        var duration = 0;
                        var mapping = new Mapping(Protocol.Tcp, lcoalIp, toPort, toPort, duration, description);
                        await device.CreatePortMapAsync(mapping);
                    }
                    finally
                    {
                        m_Lock.Release();
                    }
                }
                catch (Exception exc)
                {
                    AppTracer.WriteLine(exc);
                    return false;
                }
            }
            catch (Exception exc)
            {
                AppTracer.WriteLine(exc);
                return false;
            }

            return true;
        }
        #endregion
    }
}
