/*
 * Tracks the external IP address reachable through the gateway and publishes it, with a validity
 * state, through PropertyChanged. A dedicated thread starts an update at once and then every two
 * minutes until Dispose signals it. Updates also start when the connectivity manager reports a
 * change to its internet connection or local address, and when the operation-mode setting changes.
 * BeginUpdateGatewayInfos lets only one update run at a time, and requests that arrive during a
 * run collapse into a single follow-up run. Outside DirectUpnp mode the state becomes NotNeeded
 * with no gateway; otherwise the address is queried and the state becomes Valid or Invalid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using DeepEqual.Syntax;

using BrideVik.Settings;
using BrideVik.Web.Interfaces;

using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
	public sealed class ExternalIpAddressProvider : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        
        private readonly ConnectivityManager m_ConnectivityManager;
        private readonly SettingValue m_CurrentOperationModeValue;

        /// <summary>
        /// Dispose sets this event; the worker thread's timed wait returns true and its loop ends.
        /// </summary>
        private readonly ManualResetEvent m_DisposeEvent;
        private readonly Thread m_Thread;

        /// <summary>
        /// Volatile so State can be read from any thread without the lock; only SetGatewayInfo
        /// writes it, from thread-pool update tasks.
        /// </summary>
        private volatile ExternalIpAddressProviderState m_State;
        private GatewayInfo m_GatewayInfo;

        /// <summary>
        /// Both flags are read and written only under lock(this): m_IsUpdateRunning is true while
        /// an update is in flight, and m_IsUpdateQueued records that another request came in
        /// meanwhile.
        /// </summary>
        private bool m_IsUpdateQueued;
        private bool m_IsUpdateRunning;

        #endregion

        #region Constructors

        public ExternalIpAddressProvider(SettingsManager settingsManager, ConnectivityManager connectivityManager)
        {
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            if (connectivityManager == null) throw new ArgumentNullException("connectivityManager");

            m_ConnectivityManager = connectivityManager;
            m_ConnectivityManager.PropertyChanged += m_ConnectivityManager_PropertyChanged;

            m_CurrentOperationModeValue = settingsManager.GetSettingObject<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            m_CurrentOperationModeValue.PropertyChanged += m_CurrentOperationModeValue_PropertyChanged;

            m_DisposeEvent = new ManualResetEvent(false);
            // The thread is started last, so the subscriptions and fields exist before
            // RunOpenNat's first update reads them.
            m_Thread = new Thread(RunOpenNat);
            m_Thread.Start();
        }

        #endregion

        #region #~ Implementation of IDisposable

        public void Dispose()
        {
            m_CurrentOperationModeValue.PropertyChanged -= m_CurrentOperationModeValue_PropertyChanged;
            m_ConnectivityManager.PropertyChanged -= m_ConnectivityManager_PropertyChanged;

            // Signal first, then Join so the loop has left WaitOne before the handle is disposed;
            // disposing first would make WaitOne throw ObjectDisposedException.
            m_DisposeEvent.Set();
            m_Thread.Join();
            m_DisposeEvent.Dispose();
        }

        #endregion

        #region #~ Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe between the null
            // check and the call from invoking null.
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Eventhandler

        private void m_ConnectivityManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties change the outcome of GetGatewayInfoAsync; other property
            // changes are ignored.
            if (e.PropertyName == "IsInternetConnected" || e.PropertyName == "LocalIpAddress")
            {
                BeginUpdateGatewayInfos();
            }
        }


        #endregion

        #region Properties

        public GatewayInfo GatewayInfo
        {
            get { return m_GatewayInfo; }
        }

        public ExternalIpAddressProviderState State
        {
            get { return m_State; }
        }

        #endregion

        #region Private Methods

        private void SetGatewayInfo(GatewayInfo newInfo, ExternalIpAddressProviderState newState)
        {
            var oldState = m_State;
            GatewayInfo oldInfo = m_GatewayInfo;
            m_GatewayInfo = newInfo;
            m_State = newState;

            // The event fires only on a real change: two nulls or the same reference raise
            // nothing, and a new object deep-equal to the old one (same ExternalIpAddress) also
            // raises nothing, while null-to-object or object-to-null always raises it.
            if (!Object.ReferenceEquals(newInfo, oldInfo) && (Object.ReferenceEquals(newInfo, null) || Object.ReferenceEquals(oldInfo, null) || !oldInfo.IsDeepEqual(newInfo)))
            {
            	AppTracer.WriteLine("New gateway: " + newInfo);
            	OnPropertyChanged("GatewayInfo");
            }
			// State is compared on its own, so a change from Valid to Invalid raises this event
			// even when GatewayInfo was already null.
			if (oldState != newState)
			{
            	OnPropertyChanged("State");
            }
		}

        #endregion

        #region Worker Thread
        
        private void RunOpenNat()
        {
            BeginUpdateGatewayInfos();
            // WaitOne returns false after the two-minute timeout, which starts another update, and
            // true once disposed, which ends the loop; the call returns at its first await, so the
            // timer thread is not blocked by a running lookup.
            while (!m_DisposeEvent.WaitOne(new TimeSpan(0, 2, 0))) // every 2 Minutes
            {
                BeginUpdateGatewayInfos();
            }
        }

        private async void BeginUpdateGatewayInfos()
        {
            lock (this)
            {
                // A request during a running update only sets the flag; five such requests still
                // produce a single follow-up run.
                if (m_IsUpdateRunning)
                {
                    m_IsUpdateQueued = true;
                    return;
                }
                m_IsUpdateQueued = false;
                m_IsUpdateRunning = true;
            }

            // Task.Run moves the lookup to the thread pool, so event handlers calling this method
            // return quickly.
            await Task.Run(async () => await UpdateGatewayInfoAsync());

            bool isUpdateQueued = false;
            lock (this)
            {
                m_IsUpdateRunning = false;
                isUpdateQueued = m_IsUpdateQueued;
            }

            // The follow-up call takes the lock again and clears the queued flag, so requests
            // arriving during it queue once more.
            if (isUpdateQueued)
            {
                BeginUpdateGatewayInfos();
            }
        }


        private async Task UpdateGatewayInfoAsync()
        {
            // The mode is read at the start of each run; a change during a run queues a follow-up
            // through the setting's change event.
            var operationMode = m_CurrentOperationModeValue.GetValue<GatewayOperationMode>();
            if (operationMode != GatewayOperationMode.DirectUpnp)
            {
                SetGatewayInfo(null, ExternalIpAddressProviderState.NotNeeded);
                return;
            }

            GatewayInfo newGatewayInfo = await GetGatewayInfoAsync();
            SetGatewayInfo(newGatewayInfo, newGatewayInfo == null ? ExternalIpAddressProviderState.Invalid : ExternalIpAddressProviderState.Valid);
        }

        private async Task<GatewayInfo> GetGatewayInfoAsync()
        {
            // No internet connection or no local address yields null, which UpdateGatewayInfoAsync
            // turns into the Invalid state.
            if (!m_ConnectivityManager.IsInternetConnected)
            {
                return null;
            }

            var localIpAddressString = m_ConnectivityManager.LocalIpAddress;
            if (string.IsNullOrEmpty(localIpAddressString))
            {
                return null;
            }

            var localIpAddress = IPAddress.Parse(localIpAddressString);

            string ipAddress = null;
            // Any failure of the lookup is logged and handled like an empty result: no gateway,
            // state Invalid.
            try
            {
                ipAddress = await OpenNatStrategy.GetExternalIpAddressAsync(localIpAddress);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            GatewayInfo gateway = null;

            if (!string.IsNullOrEmpty(ipAddress))
            {
                gateway = new GatewayInfo();
                gateway.ExternalIpAddress = ipAddress;
            }

            return gateway;
        }

        #endregion

        #region Private Methods Settings PropertyChanged

        private void m_CurrentOperationModeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                BeginUpdateGatewayInfos();
            }
        }

        #endregion
    }
}
