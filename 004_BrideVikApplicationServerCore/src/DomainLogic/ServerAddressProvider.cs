/*
 * Update builds one address record from four sources: the port setting, the manual public address
 * setting, the external address of ExternalIpAddressProvider and the local address of
 * ConnectivityManager. It runs once in the constructor and again whenever one of those sources
 * reports a change. The record is swapped under a lock, and PropertyChanged fires only when an
 * address or port differs from the stored record.
 */
using System;
using System.ComponentModel;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Settings;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// Keeps the addresses under which devices reach this server: the local address of the watched
    /// adapter with the port and machine name, and the public address, which is the manual public
    /// address when one is set, else the router's external address found through UPnP.
    /// </summary>
    public sealed class ServerAddressProvider : INotifyPropertyChanged, IDisposable
    {
        private readonly ExternalIpAddressProvider m_ExternalIpAddressProvider;
        private readonly ConnectivityManager m_ConnectivityManager;
        private readonly SettingValue m_PortNumberValue;
        private readonly SettingValue m_ManualPublicAddressValue;
        /// <summary>
        /// Replaced as a whole by Update and never modified in place, so readers get either the old
        /// or the new record.
        /// </summary>
        private ServerAddressInfo m_ServerAddressInfo;

        public ServerAddressProvider(SettingsManager settingsManager, ExternalIpAddressProvider externalIpAddressProvider, ConnectivityManager connectivityManager)
        {
            if (settingsManager == null) throw new ArgumentNullException(nameof(settingsManager));
            m_ExternalIpAddressProvider = externalIpAddressProvider ?? throw new ArgumentNullException(nameof(externalIpAddressProvider));
            m_ConnectivityManager = connectivityManager ?? throw new ArgumentNullException(nameof(connectivityManager));

            m_PortNumberValue = settingsManager.GetSettingObject(ServiceSettings.General.PortNumber);
            m_ManualPublicAddressValue = settingsManager.GetSettingObject(ServiceSettings.General.ManualPublicAddress);

            m_PortNumberValue.PropertyChanged += Source_PropertyChanged;
            m_ManualPublicAddressValue.PropertyChanged += Source_PropertyChanged;
            m_ExternalIpAddressProvider.PropertyChanged += Source_PropertyChanged;
            m_ConnectivityManager.PropertyChanged += Source_PropertyChanged;

            Update();
        }

        /// <summary>
        /// Null while neither a local nor a public address is known.
        /// </summary>
        public ServerAddressInfo ServerAddressInfo => m_ServerAddressInfo;

        public void Dispose()
        {
            m_PortNumberValue.PropertyChanged -= Source_PropertyChanged;
            m_ManualPublicAddressValue.PropertyChanged -= Source_PropertyChanged;
            m_ExternalIpAddressProvider.PropertyChanged -= Source_PropertyChanged;
            m_ConnectivityManager.PropertyChanged -= Source_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Value" comes from either setting object and "GatewayInfo" from the external
            // provider; of ConnectivityManager's properties only LocalIpAddress triggers an
            // update.
            if (e.PropertyName == "Value" || e.PropertyName == "GatewayInfo" || e.PropertyName == nameof(ConnectivityManager.LocalIpAddress))
                Update();
        }

        private void Update()
        {
            var port = m_PortNumberValue.GetValue<int>();
            var publicAddress = m_ManualPublicAddressValue.GetValue<string>();
            // The router's address counts only when no manual public address is set; an empty
            // manual value falls back to it.
            if (string.IsNullOrEmpty(publicAddress))
                publicAddress = m_ExternalIpAddressProvider.GatewayInfo?.ExternalIpAddress;
            var localIpAddress = m_ConnectivityManager.LocalIpAddress;

            ServerAddressInfo info = null;
            if (!string.IsNullOrEmpty(publicAddress) || !string.IsNullOrEmpty(localIpAddress))
            {
                info = new ServerAddressInfo
                {
                    PublicAddress = string.IsNullOrEmpty(publicAddress) ? null : publicAddress,
                    PublicPort = string.IsNullOrEmpty(publicAddress) ? (int?)null : port,
                    LocalIpAddress = localIpAddress,
                    LocalPort = port,
                    LocalComputerName = Environment.MachineName
                };
            }

            lock (this)
            {
                var old = m_ServerAddressInfo;
                // LocalComputerName is not compared, so a change of machine name alone does not
                // replace the record.
                if (old == info || (old != null && info != null && old.PublicAddress == info.PublicAddress && old.PublicPort == info.PublicPort
                                    && old.LocalIpAddress == info.LocalIpAddress && old.LocalPort == info.LocalPort))
                    return;

                m_ServerAddressInfo = info;
            }

            // Raised after the lock is released.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ServerAddressInfo)));
        }
    }
}
