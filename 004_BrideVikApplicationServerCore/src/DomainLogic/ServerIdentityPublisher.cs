/*
 * Publishes this server's gateway identity (addresses, ports, certificate thumbprint and operation
 * mode) to a web service when the login state, connectivity, server address or application access
 * listener change. Every trigger goes through PublishIfRequired, which runs on a thread-pool task,
 * cancels any in-flight publish, and checks offline mode, internet and login. It then builds the
 * identity with GetGatewayIdentityInfo and skips the web call when nothing has changed since the
 * last success. PerformPublishingAsync sends the update with retries on another task and records
 * the outcome. Progress is exposed as ServerIdentityPublisherState with PropertyChanged
 * notifications, and `lock (this)` guards the token source and the last-published fields.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using DeepEqual.Syntax;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Settings;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    public sealed class ServerIdentityPublisher : IDisposable, IGatewayIdentityInfoSupport, INotifyPropertyChanged
    {
        private readonly SettingsManager m_SettingsManager;
        private readonly ConnectivityManager m_ConnectivityManager;
        private readonly WcfApplicationAccessListener m_ApplicationAccessListener;
        private readonly CertificateManager m_CertificateManager;

        private readonly LoginManager m_LoginManager;
        private readonly ServerAddressProvider m_ServerAddressProvider;
        /// <summary>
        /// Together with m_LastGatewayName and m_LastDomainName, this holds what the last
        /// successful publish sent. All three are reset to null after a failed or cancelled
        /// publish, so the next trigger sends again.
        /// </summary>
        private GatewayIdentityInfo m_PublishedGatewayIdentityInfo = null;
        private string m_LastGatewayName = null;
        private string m_LastDomainName = null;
        /// <summary>
        /// Source of the publish currently in flight, or null when none is pending.
        /// PublishIfRequired replaces it under the lock. ClearCancellationTokenSource nulls it only
        /// if it still refers to the same source, so a finishing older publish cannot clear a newer
        /// one.
        /// </summary>
        private System.Threading.CancellationTokenSource m_CurrentPublishingCancellationToken = null;

        private ServerIdentityPublisherState m_ServerIdentityPublisherState;

        public ServerIdentityPublisherState ServerIdentityPublisherState
        {
            get { return this.m_ServerIdentityPublisherState; }
        }

        /// <summary>
        /// The constructor only wires up event handlers and sets the initial state; no publish
        /// starts until one of the subscribed events fires.
        /// </summary>
        public ServerIdentityPublisher(SettingsManager settings, LoginManager loginManager, ConnectivityManager connectivityManager, ServerAddressProvider serverAddressProvider, WcfApplicationAccessListener listener, CertificateManager certificateManager)
        {
            if (settings == null) { throw new ArgumentNullException(nameof(settings)); }
            if (loginManager == null) { throw new ArgumentNullException(nameof(loginManager)); }
            if (connectivityManager == null) { throw new ArgumentNullException(nameof(connectivityManager)); }
            if (serverAddressProvider == null) { throw new ArgumentNullException(nameof(serverAddressProvider)); }
            if (listener == null) { throw new ArgumentNullException(nameof(listener)); }

            m_SettingsManager = settings;
            m_LoginManager = loginManager;
            m_ServerAddressProvider = serverAddressProvider;
            m_ConnectivityManager = connectivityManager;
            m_CertificateManager = certificateManager;

            m_ServerIdentityPublisherState = ServerIdentityPublisherState.NotPublished;

            m_LoginManager.PropertyChanged += m_LoginManager_PropertyChanged;
            m_ServerAddressProvider.PropertyChanged += m_ServerAddressProvider_PropertyChanged;
            m_ConnectivityManager.PropertyChanged += m_ConnectivityManager_PropertyChanged;

            m_ApplicationAccessListener = listener;
            m_ApplicationAccessListener.RelayActivated += M_ApplicationAccessListener_RelayActivated;
            m_ApplicationAccessListener.Restarted += M_ApplicationAccessListener_Restarted;

            // special case: as we are always offline, no further event will be signalled. Therefore we set the state on ourselves here.
            if (IsOffline())
            {
                m_ServerIdentityPublisherState = ServerIdentityPublisherState.PublishNotRequired;
            }
        }

        /// <summary>
        /// Cancelling under the lock makes an in-flight publish treat its result as superseded, so
        /// its task resets the state to NotPublished instead of recording success. The handlers are
        /// unsubscribed after the lock is released.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (m_CurrentPublishingCancellationToken != null)
                {
                    m_CurrentPublishingCancellationToken.CancelCatchExceptions();
                    m_CurrentPublishingCancellationToken = null;
                }
            }
            m_LoginManager.PropertyChanged -= m_LoginManager_PropertyChanged;
            m_ServerAddressProvider.PropertyChanged -= m_ServerAddressProvider_PropertyChanged;
            m_ConnectivityManager.PropertyChanged -= m_ConnectivityManager_PropertyChanged;

            m_ApplicationAccessListener.RelayActivated -= M_ApplicationAccessListener_RelayActivated;
            m_ApplicationAccessListener.Restarted -= M_ApplicationAccessListener_Restarted;
        }

        /// <summary>
        /// Fields depend on the operation mode. Relay sends no local address. DirectManual and
        /// DirectUpnp send local and public address and port. Any other mode sends only the local
        /// fields. For example, DirectUpnp fills LocalIpAddress, LocalComputerName, LocalPort,
        /// PublicAddress and PublicPort. A null address info yields null, which PublishIfRequired
        /// reports as ServerAddressInfoIncomplete.
        /// </summary>
        public GatewayIdentityInfo GetGatewayIdentityInfo()
        {
            GatewayOperationMode gatewayOperationMode = m_SettingsManager.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);

            // prepare active address info
            BrideVik.ApplicationServer.Interfaces.ServerAddressInfo serverAddressInfo = m_ServerAddressProvider.ServerAddressInfo;
            if (serverAddressInfo == null)
            {
                return null;
            }

            BrideVik.Web.Interfaces.GatewayIdentityInfo gatewayIdentityInfo = new BrideVik.Web.Interfaces.GatewayIdentityInfo();
            if (gatewayOperationMode != GatewayOperationMode.Relay)
            {
                gatewayIdentityInfo.LocalIpAddress = serverAddressInfo.LocalIpAddress;
                gatewayIdentityInfo.LocalComputerName = serverAddressInfo.LocalComputerName;
                gatewayIdentityInfo.LocalPort = serverAddressInfo.LocalPort;
            }
            if (gatewayOperationMode == GatewayOperationMode.DirectManual || gatewayOperationMode == GatewayOperationMode.DirectUpnp)
            {
                gatewayIdentityInfo.PublicAddress = serverAddressInfo.PublicAddress;
                gatewayIdentityInfo.PublicPort = serverAddressInfo.PublicPort;
            }
            // The thumbprint stays null when the certificate manager returns no client certificate
            // info.
            gatewayIdentityInfo.CertificateThumbprint = m_CertificateManager.GetClientCertificateInfo()?.Thumbprint;
            gatewayIdentityInfo.ActiveOperationMode = gatewayOperationMode;

            return gatewayIdentityInfo;
        }

        /// <summary>
        /// Called from PublishIfRequired while it holds the lock, so the Publishing state is set
        /// before the lock is released. The web call then continues on its own task. The given
        /// source belongs to this publish and is disposed through ClearCancellationTokenSource once
        /// the outcome has been recorded.
        /// </summary>
        private void PerformPublishingAsync(string domainName, string gatewayName, string password, GatewayIdentityInfo gatewayIdentityInfo, System.Threading.CancellationTokenSource source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            AppTracer.WriteLine("Start");

            // When offline, the source is released at once and no request is made.
            if (IsOffline())
            {
                ClearCancellationTokenSource(source);
                SetServerIdentityPublisherState(ServerIdentityPublisherState.PublishNotRequired);
                return;
            }

            SetServerIdentityPublisherState(ServerIdentityPublisherState.Publishing);
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    AppTracer.WriteLine("PerformPublishing: Thread started");
                    // prepare web update request
                    UpdateIdentityInfoRequest request = new UpdateIdentityInfoRequest()
                    {
                        DomainName = domainName,
                        GatewayName = gatewayName,
                        Password = password,
                        GatewayIdentityInfo = gatewayIdentityInfo
                    };

                    // One attempt creates a new client, sends the request and turns any exception,
                    // including cancellation through source.Token, into a failed result. Both
                    // outcomes pass shouldRetry: false.
                    Func<System.Threading.Tasks.Task<RetryExecuterResult<bool>>> action = async () =>
                    {
                        // invoke web method
                        using (var client = new GatewayServiceClient(SettingsWebServiceContext.Create()))
                        {
                            try
                            {
                                await client.UpdateIdentityInfoAsync(request, source.Token);
                                AppTracer.WriteLine("PerformPublishing done: mode = " + request.GatewayIdentityInfo.ActiveOperationMode);
                            }
                            catch (Exception ex)
                            {
                                AppTracer.WriteLine("PerformPublishing: Failed: " + ex.Message);
                                return new RetryExecuterResult<bool>(isSucceeded: false, shouldRetry: false);
                            }
                        }

                        return new RetryExecuterResult<bool>(isSucceeded: true, shouldRetry: false);
                    };

                    RetryExecuterResult<bool> result;
                    try
                    {
                        // An exception from the executer itself is turned into a failed result, so
                        // the state update below still runs.
                        result = await RetryExecuter.ExecuteWithRetryAsync(source.Token, action, maximumNumberOfRetries: 5, waitTimeInMillisecondsFactor: 5000);
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                        result = new RetryExecuterResult<bool>(isSucceeded: false, shouldRetry: false);
                    }

                    // A cancelled source means PublishIfRequired or Dispose has replaced this
                    // publish. Its result is then discarded even if the web call succeeded, so
                    // stale data is never recorded as published.
                    lock (this)
                    {
                        // check if it was succeeded and the next publishing has now been started
                        if (!source.IsCancellationRequested && result.IsSucceeded)
                        {
                            m_LastDomainName = domainName;
                            m_LastGatewayName = gatewayName;
                            m_PublishedGatewayIdentityInfo = gatewayIdentityInfo;

                            SetServerIdentityPublisherState(ServerIdentityPublisherState.Published);
                            AppTracer.WriteLine("PerformPublishing: Succeeded");
                        }
                        else
                        {
                            // Clearing the last-published values makes the next PublishIfRequired
                            // send again instead of reporting Published.
                            m_LastDomainName = null;
                            m_LastGatewayName = null;
                            m_PublishedGatewayIdentityInfo = null;
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.NotPublished);
                        }

                        // Monitor locks are re-entrant, so taking the lock again inside
                        // ClearCancellationTokenSource does not block here.
                        ClearCancellationTokenSource(source);
                    }

                    // Settings or license info may have changed during the call, so offline mode
                    // is checked again and takes precedence over the recorded outcome.
                    if (IsOffline())
                    {
                        SetServerIdentityPublisherState(ServerIdentityPublisherState.PublishNotRequired);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            });
        }

        /// <summary>
        /// The source is disposed in every case, but the field is only nulled when it still holds
        /// this source. A newer publish started meanwhile keeps its own token.
        /// </summary>
        private void ClearCancellationTokenSource(System.Threading.CancellationTokenSource source)
        {
            // delete current token as a precaution
            lock (this)
            {
                if (m_CurrentPublishingCancellationToken == source)
                {
                    m_CurrentPublishingCancellationToken = null;
                }
            }
            source.Dispose();
        }

        /// <summary>
        /// Only changes of ServerAddressInfo trigger a publish; other property changes of the
        /// provider are ignored.
        /// </summary>
        private void m_ServerAddressProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ServerAddressProvider.ServerAddressInfo))
            {
                this.PublishIfRequired();
            }
        }

        /// <summary>
        /// Runs on a thread-pool task so the raising event handler returns immediately; caller is
        /// filled in by the compiler and only traced. The checks run in a fixed order: offline,
        /// internet, login, address info, then unchanged identity. The first one that fails sets
        /// its state and stops.
        /// </summary>
        private void PublishIfRequired(bool force = false, [CallerMemberName] String caller = "")
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    AppTracer.WriteLine("force = " + force.ToString(CultureInfo.InvariantCulture) + "; Caller is " + caller);

                    lock (this)
                    {
                        // Any pending publish is cancelled before the checks, so even a trigger
                        // that returns early stops the older request from being recorded.
                        if (this.m_CurrentPublishingCancellationToken != null)
                        {
                            // cancel pending publishing
                            AppTracer.WriteLine("Cancel pending publishing");
                            m_CurrentPublishingCancellationToken.CancelCatchExceptions();
                            m_CurrentPublishingCancellationToken = null;
                        }

                        if (IsOffline())
                        {
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.PublishNotRequired);
                            return;
                        }

                        // check if we are connected first to a server. Break if we don't.
                        if (m_ConnectivityManager.ServerConnectivityState != ServerConnectivityState.ConnectedToInternet)
                        {
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.NoInternet);
                            return;
                        }

                        // check if we are logged in first to a server. Break if we don't.
                        if (m_LoginManager.ServerLoginState != ServerLoginState.Succeeded)
                        {
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.LoginRequired);
                            return;
                        }

                        // get gatewayIdentityInfo info
                        GatewayIdentityInfo gatewayIdentityInfo = this.GetGatewayIdentityInfo();
                        if (gatewayIdentityInfo == null)
                        {
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.ServerAddressInfoIncomplete);
                            AppTracer.WriteLine("Server address is null");
                            return;
                        }

                        // determinte current parameters
                        string domainName;
                        string gatewayName;
                        string password;
                        m_LoginManager.GetLoginCredentials(out domainName, out gatewayName, out password);

                        // if no publish required state found, set state
                        if (!force && gatewayIdentityInfo.IsDeepEqual(m_PublishedGatewayIdentityInfo) && m_LastDomainName == domainName && m_LastGatewayName == gatewayName)
                        {
                            AppTracer.WriteLine("Publishing not required");
                            SetServerIdentityPublisherState(ServerIdentityPublisherState.Published);
                            return;
                        }

                        // A fresh source per publish is stored before the call, so a later trigger
                        // can cancel it under the lock.
                        this.m_CurrentPublishingCancellationToken = new System.Threading.CancellationTokenSource();
                        // perform publish action
                        PerformPublishingAsync(domainName, gatewayName, password, gatewayIdentityInfo, this.m_CurrentPublishingCancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            });
        }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, on whichever thread
        /// calls this (task threads or the constructor's caller).
        /// </summary>
        private void SetServerIdentityPublisherState(ServerIdentityPublisherState serverIdentityPublisherState)
        {
            if (serverIdentityPublisherState != m_ServerIdentityPublisherState)
            {
                AppTracer.WriteLine("New state = " + serverIdentityPublisherState);
                m_ServerIdentityPublisherState = serverIdentityPublisherState;
                this.OnPropertyChanged(nameof(ServerIdentityPublisherState));
            }
        }

        private void m_LoginManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a transition to a successful login triggers, and it forces the publish. After a
            // re-login the identity is sent even if it matches the last published one.
            if (e.PropertyName == nameof(LoginManager.ServerLoginState) && m_LoginManager.ServerLoginState == ServerLoginState.Succeeded)
            {
                PublishIfRequired(force: true);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void m_ConnectivityManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any connectivity change triggers; PublishIfRequired itself decides from the new
            // state whether to publish or report NoInternet.
            if (e.PropertyName == nameof(ConnectivityManager.ServerConnectivityState))
            {
                PublishIfRequired();
            }
        }

        /// <summary>
        /// Settings are read on every call, so a changed operation mode or offline flag takes
        /// effect on the next trigger. A perpetual license counts as offline, and a null license
        /// info does not.
        /// </summary>
        private bool IsOffline()
        {
            // 1st case: the gateway operation mode is switched off
            GatewayOperationMode gatewayOperationMode = m_SettingsManager.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
            if (gatewayOperationMode == GatewayOperationMode.None) { return true; }

            // 2nd case: clients can force us to be offline
            bool isOfflineServerLogin = m_SettingsManager.GetSettingValue<bool>(ServiceSettings.General.IsOfflineServerLogin);
            if (isOfflineServerLogin) { return true; }

            // 3rd case: we have an offline license
            ServerLicenseInfo serverLicenseInfo = m_LoginManager.ServerLicenseInfo;
            if (serverLicenseInfo != null && serverLicenseInfo.PeriodUsageType == LicensePeriodUsageType.Perpetual) { return true; }

            return false;
        }

        /// <summary>
        /// A restart publishes only if the identity, domain or gateway name differs from the last
        /// successful publish.
        /// </summary>
        private void M_ApplicationAccessListener_Restarted(object sender, EventArgs e)
        {
            PublishIfRequired();
        }

        private void M_ApplicationAccessListener_RelayActivated(object sender, EventArgs e)
        {
            PublishIfRequired(force: true); // the relay might have changed from Off to On, in which case address change is no longer published
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
