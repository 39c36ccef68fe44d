using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// Watches the chosen network adapter (or, without a choice, the default one) and whether the
    /// internet can be reached, and keeps the UPnP port mappings of this server on the router.
    /// Checks run at start, on network changes, on setting changes and every 30 seconds.
    /// </summary>
    public sealed class ConnectivityManager : INotifyPropertyChanged, IDisposable
    {
        private readonly SettingsManager m_SettingsManager;
        private readonly SettingValue m_NetworkAdapterGuidValue;
        private readonly SettingValue m_OperationModeValue;
        private readonly Timer m_Timer;
        private readonly object m_UpdateLock = new object();

        /// <summary>
        /// NatAccessWrapper gives its router search 10 seconds (FindNatDeviceOrNullAsync2); a read of the mappings that has not
        /// answered by then means no router answered.
        /// </summary>
        private static readonly TimeSpan RouterSearchTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A read that found no router answers the refreshes of this long after its start.
        /// </summary>
        private static readonly TimeSpan NoRouterAnswerTime = TimeSpan.FromSeconds(30);

        private List<PortMappingData> m_PortMappings = new List<PortMappingData>();
        private Task<List<PortMappingData>> m_PortMappingsRead;
        private IPAddress m_PortMappingsReadAddress;
        private DateTime m_PortMappingsReadStartUtc;
        private volatile bool m_IsInternetConnected;
        private volatile string m_LocalIpAddress;
        private volatile string m_DefaultLocalIpAddress;
        private volatile bool m_IsChecked;
        private ServerConnectivityState m_LastServerConnectivityState = ServerConnectivityState.Searching;
        private volatile UpnpAccessibilityState m_UpnpAccessibilityState = UpnpAccessibilityState.Unknown;

        public ConnectivityManager(SettingsManager settingsManager)
        {
            m_SettingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            m_NetworkAdapterGuidValue = settingsManager.GetSettingObject(ServiceSettings.General.NetworkAdapterGuid);
            m_NetworkAdapterGuidValue.PropertyChanged += SettingValue_PropertyChanged;
            m_OperationModeValue = settingsManager.GetSettingObject(ServiceSettings.General.GatewayOperationMode);
            m_OperationModeValue.PropertyChanged += SettingValue_PropertyChanged;

            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

            // The first check runs at once, so the addresses are known before the constructor returns.
            Update();
            m_Timer = new Timer(a => Update(), null, 30000, 30000);
        }

        public bool IsInternetConnected => m_IsInternetConnected;

        /// <summary>
        /// IPv4 address of the chosen adapter; the default adapter's address when none is chosen.
        /// Null while the adapter has no address.
        /// </summary>
        public string LocalIpAddress => m_LocalIpAddress;

        /// <summary>
        /// IPv4 address of the adapter that holds the default route.
        /// </summary>
        public string DefaultLocalIpAddress => m_DefaultLocalIpAddress;

        public ServerConnectivityState ServerConnectivityState
        {
            get
            {
                if (!m_IsChecked)
                    return ServerConnectivityState.Searching;

                var adapterGuid = GetChosenAdapterGuid();
                if (adapterGuid.HasValue && !IsAdapterActive(adapterGuid.Value))
                    return ServerConnectivityState.NetworkAdapterNotActive;

                var mode = m_OperationModeValue.GetValue<GatewayOperationMode>();
                if (mode == GatewayOperationMode.None || mode == GatewayOperationMode.OfflineServer)
                    return ServerConnectivityState.InternetConnectionNotRequired;

                return m_IsInternetConnected ? ServerConnectivityState.ConnectedToInternet : ServerConnectivityState.DisconnectedFromInternet;
            }
        }

        public UpnpAccessibilityState UpnpAccessibilityState
        {
            get
            {
                if (m_OperationModeValue.GetValue<GatewayOperationMode>() != GatewayOperationMode.DirectUpnp)
                    return UpnpAccessibilityState.NotNeeded;

                return m_UpnpAccessibilityState;
            }
        }

        /// <summary>
        /// True when an adapter with this id exists and is up.
        /// </summary>
        public bool IsAdapterActive(Guid adapterGuid)
        {
            var adapter = FindAdapterOrNull(adapterGuid);
            return adapter != null && adapter.OperationalStatus == OperationalStatus.Up;
        }

        /// <summary>
        /// Classifies the port against the router's mappings last read by RefreshPortMappingInfos.
        /// </summary>
        public PortState IsPortForwardingActive(int port)
        {
            List<PortMappingData> portMappings;
            lock (m_UpdateLock)
            {
                portMappings = m_PortMappings;
            }

            return OpenNatStrategy.IsPortForwardingInstalled(GetLocalIpAddressOrNone(), port, GetServerId(), portMappings).PortState;
        }

        public void AddPortForwarding(int port)
        {
            RunPortMappingAction(() => OpenNatStrategy.AddPortForwardingAsync(port, m_LocalIpAddress, GetServerId()));
        }

        public void RemovePortForwarding(int port)
        {
            RunPortMappingAction(() => OpenNatStrategy.RemovePortForwardingAsync(GetLocalIpAddressOrNone(), port, GetServerId()));
        }

        /// <summary>
        /// Creates the mapping of the configured port again, so the router's lease does not run out.
        /// </summary>
        public void RenewPortForwarding()
        {
            var port = m_SettingsManager.GetSettingValue(ServiceSettings.General.PortNumber);
            RunPortMappingAction(() => OpenNatStrategy.RenewPortForwardingAsync(port, m_LocalIpAddress, GetServerId()));
        }

        /// <summary>
        /// Reads the router's mappings again and updates UpnpAccessibilityState for the configured port.
        /// A running read serves every call, each waiting no longer than the read's router search may
        /// take; a read that found no router answers the calls of the next NoRouterAnswerTime.
        /// </summary>
        public void RefreshPortMappingInfos()
        {
            var localIpAddress = GetLocalIpAddressOrNone();
            Task<List<PortMappingData>> read;
            DateTime readStartUtc;
            lock (m_UpdateLock)
            {
                if (!localIpAddress.Equals(m_PortMappingsReadAddress) || (m_PortMappingsRead.IsCompleted
                    && (!NatAccessWrapper.IsNatNotFound() || DateTime.UtcNow - m_PortMappingsReadStartUtc >= NoRouterAnswerTime)))
                {
                    m_PortMappingsReadAddress = localIpAddress;
                    m_PortMappingsReadStartUtc = DateTime.UtcNow;
                    m_PortMappingsRead = Task.Run(() => OpenNatStrategy.GetPortMappingsAsync(localIpAddress));
                }

                read = m_PortMappingsRead;
                readStartUtc = m_PortMappingsReadStartUtc;
            }

            var wait = readStartUtc + RouterSearchTimeout - DateTime.UtcNow;
            var isAnswered = read.Wait(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
            var portMappings = (isAnswered ? read.Result : null) ?? new List<PortMappingData>();
            lock (m_UpdateLock)
            {
                m_PortMappings = portMappings;
            }

            var port = m_SettingsManager.GetSettingValue(ServiceSettings.General.PortNumber);
            var result = OpenNatStrategy.IsPortForwardingInstalled(localIpAddress, port, GetServerId(), portMappings);
            if (!isAnswered || NatAccessWrapper.IsNatNotFound())
                SetUpnpAccessibilityState(UpnpAccessibilityState.PortMappingsNotAccessible);
            else
                SetUpnpAccessibilityState(result.PortMappingData != null ? UpnpAccessibilityState.Opened : UpnpAccessibilityState.Closed);
        }

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            m_NetworkAdapterGuidValue.PropertyChanged -= SettingValue_PropertyChanged;
            m_OperationModeValue.PropertyChanged -= SettingValue_PropertyChanged;
            m_Timer.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RunPortMappingAction(Func<Task> action)
        {
            // Without a router the action would only search for it again, as long as the read did.
            RefreshPortMappingInfos();
            if (m_UpnpAccessibilityState == UpnpAccessibilityState.PortMappingsNotAccessible)
                return;

            var previousState = m_UpnpAccessibilityState;
            SetUpnpAccessibilityState(UpnpAccessibilityState.Processing);
            try
            {
                Task.Run(action).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
            finally
            {
                SetUpnpAccessibilityState(previousState);
            }

            RefreshPortMappingInfos();
        }

        private void Update()
        {
            try
            {
                lock (m_UpdateLock)
                {
                    var defaultAdapter = GetDefaultAdapterOrNull();
                    var adapterGuid = GetChosenAdapterGuid();
                    var adapter = adapterGuid.HasValue ? FindAdapterOrNull(adapterGuid.Value) : defaultAdapter;

                    var defaultLocalIpAddress = GetIPv4AddressOrNull(defaultAdapter);
                    var localIpAddress = GetIPv4AddressOrNull(adapter);
                    var isInternetConnected = adapter != null && adapter.OperationalStatus == OperationalStatus.Up && HasGateway(adapter);
                    m_IsChecked = true;

                    SetValue(ref m_DefaultLocalIpAddress, defaultLocalIpAddress, nameof(DefaultLocalIpAddress));
                    SetValue(ref m_LocalIpAddress, localIpAddress, nameof(LocalIpAddress));
                    if (m_IsInternetConnected != isInternetConnected)
                    {
                        m_IsInternetConnected = isInternetConnected;
                        OnPropertyChanged(nameof(IsInternetConnected));
                    }

                    var state = ServerConnectivityState;
                    if (m_LastServerConnectivityState != state)
                    {
                        m_LastServerConnectivityState = state;
                        OnPropertyChanged(nameof(ServerConnectivityState));
                    }
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        private void SetValue(ref string field, string value, string propertyName)
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void SetUpnpAccessibilityState(UpnpAccessibilityState state)
        {
            if (m_UpnpAccessibilityState == state)
                return;

            m_UpnpAccessibilityState = state;
            OnPropertyChanged(nameof(UpnpAccessibilityState));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Guid? GetChosenAdapterGuid()
        {
            Guid guid;
            return Guid.TryParse(m_NetworkAdapterGuidValue.GetValue<string>(), out guid) ? guid : (Guid?)null;
        }

        private string GetServerId()
        {
            return m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerId) ?? string.Empty;
        }

        private IPAddress GetLocalIpAddressOrNone()
        {
            IPAddress address;
            return IPAddress.TryParse(m_LocalIpAddress ?? string.Empty, out address) ? address : IPAddress.None;
        }

        private static NetworkInterface FindAdapterOrNull(Guid adapterGuid)
        {
            Guid id;
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(a => Guid.TryParse(a.Id, out id) && id == adapterGuid);
        }

        /// <summary>
        /// The first adapter that is up, is not a loopback and has a default gateway; without such an
        /// adapter the first one that is up and not a loopback.
        /// </summary>
        private static NetworkInterface GetDefaultAdapterOrNull()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback && GetIPv4AddressOrNull(a) != null)
                .ToList();
            return adapters.FirstOrDefault(HasGateway) ?? adapters.FirstOrDefault();
        }

        private static bool HasGateway(NetworkInterface adapter)
        {
            return adapter.GetIPProperties().GatewayAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !a.Address.Equals(IPAddress.Any));
        }

        private static string GetIPv4AddressOrNull(NetworkInterface adapter)
        {
            return adapter?.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();
        }

        private void SettingValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
                Task.Run(() => Update());
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Update();
        }
    }
}
