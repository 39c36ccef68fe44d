/*
 * Derives a ServerLicenseState from the login manager's license info, the application and user
 * counts, the gateway operation mode and the offline-login setting, and raises PropertyChanged
 * when the state changes. Refresh recomputes the state under lock(this). It runs from the
 * constructor, from the change events of its four sources and from a timer, which fires every
 * three minutes or every five seconds with a debugger attached. The timer also asks the login
 * manager for fresh license info while a license is within three days of expiry. Refresh does the
 * same the first time it sees an expired license, before it reports LicenseExpired.
 * IsLicenseUsable grants a grace period of up to two whole days while the state is Unknown.
 */
using System;
using System.Web;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ComponentModel;

using System.IO;

using BrideVik.Settings;
using BrideVik.ApplicationServer.Configuration.Interfaces;

using BrideVik.Web.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
	public sealed class LicenseStateManager : IDisposable, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Volatile because Refresh writes it under the lock while the getter and the fast path in
        /// IsLicenseUsable read it without the lock.
        /// </summary>
        private volatile ServerLicenseState m_ServerLicenseState;
        
        private readonly LoginManager m_LoginManager;
        private readonly ApplicationServiceCollection m_Applications;
        private readonly Timer m_ExpirationCheckerTimer;

        private readonly SettingValue m_CurrentOperationModeValue;
        private readonly SettingValue m_IsOfflineServerLoginValue;

        /// <summary>
        /// Becomes true after the first successful server refresh; from then on the timer stops
        /// requesting refreshes. Nothing in this class resets it.
        /// </summary>
        private volatile bool m_AreLicenseInfosRequestedFromServer;
        /// <summary>
        /// Makes the first expired sighting trigger a refresh instead of LicenseExpired; every
        /// later Refresh with an expired license reports LicenseExpired. Nothing here resets it.
        /// </summary>
        private volatile bool m_AreLicenseInfosRequestedFromServerWhenExpired;

        /// <summary>
        /// Set on every Refresh that finds no license info, so it holds the latest such time rather
        /// than the first; cleared as soon as info is present.
        /// </summary>
        private DateTime? m_LastLicenseStateUnknownSinceUtc;

        /// <summary>
        /// Keeps TryRefreshServerLicenseInfoAsync from starting a second request while one is in
        /// flight.
        /// </summary>
        private volatile bool m_InRequesting;
        #endregion
        
        #region Constructor

        public LicenseStateManager(LoginManager loginManager, ApplicationServiceCollection applications, SettingsManager settingsManager)
        {
            if (loginManager == null) throw new ArgumentNullException("loginManager");
            if (applications == null) throw new ArgumentNullException("applications");
            if (settingsManager == null) throw new ArgumentNullException("settingsManager");
            
            m_LoginManager = loginManager;
            m_Applications = applications;

            this.m_CurrentOperationModeValue = settingsManager.GetSettingObject<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            this.m_CurrentOperationModeValue.PropertyChanged += m_CurrentOperationModeValue_PropertyChanged;
            this.m_IsOfflineServerLoginValue = settingsManager.GetSettingObject<bool>(ServiceSettings.General.IsOfflineServerLogin);
            this.m_IsOfflineServerLoginValue.PropertyChanged += m_IsOfflineServerLoginValue_PropertyChanged;

            m_LoginManager.PropertyChanged += m_LoginManager_PropertyChanged;
            m_Applications.PropertyChanged += m_Applications_PropertyChanged;
            

        	// The period is in milliseconds: 3 * 60 * 1000 = 180000, three minutes; with a
        	// debugger 5 * 1000 = 5000, five seconds. It is used as both due time and period, so
        	// the first tick comes one period after construction.
        	int period = 3 * 60 * 1000;

            if (Debugger.IsAttached)
            {
                period = 5 * 1000;
            }
            m_ExpirationCheckerTimer = new System.Threading.Timer(TimerTask, null, period, period);
            
            // Computes the initial state so ServerLicenseState does not stay at its default until
            // the first event or tick.
            Refresh();
        }

        void m_Applications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These counts feed the subscription limit checks in Refresh.
            if (e.PropertyName == "ApplicationsCount" || e.PropertyName == "AllUsersCount")
            {
                Refresh();
            }
        }

        private void m_IsOfflineServerLoginValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                Refresh();
            }
        }

        #endregion

        #region #~ Implementation of IDisposable

        public void Dispose()
        {
            this.m_CurrentOperationModeValue.PropertyChanged -= m_CurrentOperationModeValue_PropertyChanged;
            this.m_IsOfflineServerLoginValue.PropertyChanged -= m_IsOfflineServerLoginValue_PropertyChanged;

            m_LoginManager.PropertyChanged -= m_LoginManager_PropertyChanged;
            m_Applications.PropertyChanged -= m_Applications_PropertyChanged;

            if(m_ExpirationCheckerTimer != null)
            {
                m_ExpirationCheckerTimer.Dispose();
            }
        }

        #endregion

        #region Public Methods

        public ServerLicenseState ServerLicenseState
        {
            get { return m_ServerLicenseState; }
        }

        /// <summary>
        /// Succeeded is usable; Unknown with a timestamp stays usable while TimeSpan.Days is at
        /// most 2, so after 2 days 23 hours Days is 2 and the result is true, and after 3 days it
        /// is false; every other state returns false.
        /// </summary>
        public bool IsLicenseUsable()
        {
            if (m_ServerLicenseState == ServerLicenseState.Succeeded)
            {
                return true;
            }
            lock (this)
            {
                if (m_ServerLicenseState == ServerLicenseState.Unknown
                    && m_LastLicenseStateUnknownSinceUtc.HasValue)
                {
                    if ((DateTime.UtcNow - m_LastLicenseStateUnknownSinceUtc.Value).Days > 2)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Private Methods

        private void Refresh()
        {
            var serverLicenseInfo = m_LoginManager.ServerLicenseInfo;
            // Captured before the lock and compared after it, so the event fires only when this
            // call changed the state.
            var originalState = m_ServerLicenseState;

            lock (this)
            {
                if (serverLicenseInfo == null)
                {
                    m_ServerLicenseState = ServerLicenseState.Unknown;
                    m_LastLicenseStateUnknownSinceUtc = DateTime.UtcNow;
                }
                else
                {
                    m_LastLicenseStateUnknownSinceUtc = null;


                    // Subscription checks run in priority order and the first match wins, e.g. 5
                    // apps against MaxApplicationsCount 3 gives TooManyApplications even if the
                    // user count is also over its limit.
                    if (serverLicenseInfo.PeriodUsageType == LicensePeriodUsageType.Subscription)
                    {
                        int applicationsCount = m_Applications.ApplicationsCount;
                        int currentUsersCount = m_Applications.AllUsersCount;
                        var currentOperationMode = m_CurrentOperationModeValue.GetValue<GatewayOperationMode>();

                        if (applicationsCount > serverLicenseInfo.MaxApplicationsCount) // too many apps
                        {
                            m_ServerLicenseState = ServerLicenseState.TooManyApplications;
                        }
                        else if (currentUsersCount > serverLicenseInfo.MaxUsersCount)
                        {
                            m_ServerLicenseState = ServerLicenseState.TooManyUsers;
                        }
                        else if (serverLicenseInfo.LicenseFeatureType != LicenseFeatureType.RelayMode
                            && GatewayOperationMode.Relay == currentOperationMode)
                        {
                            m_ServerLicenseState = ServerLicenseState.RelayNotSupported;
                        }
                        else if (m_IsOfflineServerLoginValue.GetValue<bool>() && currentOperationMode != GatewayOperationMode.OfflineServer) // offline System
                        {
                            m_ServerLicenseState = ServerLicenseState.OnlyOfflineServerModeAllowed;
                        }
                        else if (!m_IsOfflineServerLoginValue.GetValue<bool>() && currentOperationMode == GatewayOperationMode.OfflineServer) // online System
                        {
                            m_ServerLicenseState = ServerLicenseState.OfflineServerLoginRequired;
                        }
                        else if (serverLicenseInfo.ServiceExpiresOn.HasValue && serverLicenseInfo.ServiceExpiresOn.Value < DateTime.UtcNow)
                        {
                            if (m_AreLicenseInfosRequestedFromServerWhenExpired)
                            {
                                m_ServerLicenseState = ServerLicenseState.LicenseExpired;
                            }
                            else
                            {
                                // On the first expired sighting the state keeps its previous value
                                // and a fire-and-forget refresh starts; if the login manager then
                                // reports new ServerLicenseInfo, m_LoginManager_PropertyChanged
                                // runs Refresh again.
                                TryRefreshServerLicenseInfoAsync(); // first time expired, try refreshing
                                m_AreLicenseInfosRequestedFromServerWhenExpired = true;
                            }
                        }
                        else
                        {
                            m_ServerLicenseState = ServerLicenseState.Succeeded;
                        }
                    }
                    else
                    {
                        // Non-subscription licenses skip the count checks and are accepted only in
                        // OfflineServer mode.
                        ServerLicenseState newState = ServerLicenseState.Succeeded;
                        if (m_CurrentOperationModeValue.GetValue<GatewayOperationMode>() != GatewayOperationMode.OfflineServer)
                        {
                            newState = ServerLicenseState.OnlyOfflineModeSupportedByLicense;
                        }
                        m_ServerLicenseState = newState;
                    }
                }
            }
            // The event is raised after the lock is released, so handlers do not run while it is
            // held.
            if (originalState != m_ServerLicenseState)
            {
                OnPropertyChanged("ServerLicenseState");
            }
        }

        #endregion

        #region Eventhandler

        void m_LoginManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ServerLicenseInfo")
            {
                Refresh();
            }
        }
        
        #endregion


        /// <summary>
        /// Returns the file system's last write time, in local time, of the executing assembly's
        /// file.
        /// </summary>
        private DateTime GetAppManagerTimeStamp()
        {
            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
        
        #region #~ Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void m_CurrentOperationModeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Unlike the other handlers, this one runs Refresh on the thread pool instead of
                // on the setting's notifying thread.
                Task.Run(() => Refresh());
            }
        }

        private void TimerTask(object state)
        {
            Refresh();
            
            bool isOfflineServerLogin = m_IsOfflineServerLoginValue.GetValue<bool>();
            var operationMode = m_CurrentOperationModeValue.GetValue<GatewayOperationMode>();

            // A consistent offline setup, with the setting on and the mode OfflineServer, never
            // asks the server for license info.
            bool isServerLicenseStateOk_Offline = isOfflineServerLogin && (operationMode == GatewayOperationMode.OfflineServer);

            var license = m_LoginManager.ServerLicenseInfo;
            if (!isServerLicenseStateOk_Offline && license != null)
            {
                if (!m_AreLicenseInfosRequestedFromServer)
                {   // Ask Server for Licenses (because license may expire that check w/o reconnect!)
                    if (license.ServiceExpiresOn.HasValue)
                    {
                        // Example: expiry in 2.5 days gives TotalDays 2.5 < 3 and a request; an
                        // already expired license gives a negative value and also qualifies;
                        // requests repeat on each tick until one succeeds.
                        if ((license.ServiceExpiresOn.Value - DateTime.UtcNow).TotalDays < 3)
                        {
#pragma warning disable 4014
                            // Not awaited; the task's exceptions are caught inside the method, so
                            // nothing reaches this timer callback.
                            TryRefreshServerLicenseInfoAsync().ConfigureAwait(false);
#pragma warning restore 4014
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A false result leaves m_AreLicenseInfosRequestedFromServer unset, so the next timer tick
        /// tries again; exceptions are logged, and the finally block always clears m_InRequesting.
        /// </summary>
        private async Task TryRefreshServerLicenseInfoAsync()
        {
            if (m_InRequesting)
            {
                return;
            }
            try
            {
                m_InRequesting = true;
                if (await m_LoginManager.TryRefreshServerLicenseInfoAsync())
                {
                    AppTracer.WriteLine("Calling TryRefreshServerLicenseInfoAsync succeeded");
                    m_AreLicenseInfosRequestedFromServer = true;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
            finally
            {
                m_InRequesting = false;
            }
        }

    }
}
