/*
 * Login is the single entry point that does the work, and m_LoginLock lets only one login run at a
 * time, whether it comes from the constructor, a caller or the connectivity handler. Each login
 * reads the offline setting again and takes the offline or the online path. Every path ends in
 * SetLoginResult, which stores the state and licence together and raises PropertyChanged for
 * whichever of the two changed. Portal calls run on the thread pool and the caller blocks on them,
 * each with its own 30 second cancellation. CheckLoginData and TryRefreshServerLicenseInfoAsync
 * use the same licence query.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.Settings;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// Logs this server in and holds the licence it got. An online login asks the portal with the
    /// stored server name ("domain.gateway") and password; an offline login decodes the stored
    /// licence key, which only holds for this server's id; a hardware-bound login checks the signed
    /// key and that it names this machine's hardware id.
    /// </summary>
    public sealed class LoginManager : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Used by both the login request and the licence query: each creates a
        /// CancellationTokenSource that cancels after 30 000 ms.
        /// </summary>
        private const int m_LoginTimeoutInMilliseconds = 30000;

        private readonly SettingsManager m_SettingsManager;
        private readonly ConnectivityManager m_ConnectivityManager;
        private readonly object m_LoginLock = new object();
        /// <summary>
        /// Volatile because the properties read the state and licence without taking m_LoginLock,
        /// while SetLoginResult writes them from background threads.
        /// </summary>
        private volatile ServerLoginState m_ServerLoginState = ServerLoginState.NotLoggedIn;
        private volatile ServerLicenseInfo m_ServerLicenseInfo;
        /// <summary>
        /// Filled lazily by HardwareId and not under any lock.
        /// </summary>
        private string m_HardwareId;

        public LoginManager(SettingsManager settingsManager, ConnectivityManager connectivityManager)
        {
            m_SettingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            m_ConnectivityManager = connectivityManager ?? throw new ArgumentNullException(nameof(connectivityManager));
            // Subscribed before the first login starts, so a rise of IsInternetConnected during
            // that login can still start a retry.
            m_ConnectivityManager.PropertyChanged += ConnectivityManager_PropertyChanged;

            // An offline login needs no network, so its licence is known before the constructor
            // returns; an online login runs in the background.
            if (m_SettingsManager.GetSettingValue(ServiceSettings.General.IsOfflineServerLogin))
                Login(false);
            else
                Task.Run(() => Login(false));
        }

        public ServerLoginState ServerLoginState => m_ServerLoginState;

        /// <summary>
        /// Null while not logged in.
        /// </summary>
        public ServerLicenseInfo ServerLicenseInfo => m_ServerLicenseInfo;

        /// <summary>
        /// Id of this machine that a hardware-bound licence is bound to; null when it can't be read.
        /// </summary>
        public string HardwareId
        {
            get
            {
                // A null result is not cached, so each read tries GetHardwareId again until it
                // returns an id.
                if (m_HardwareId == null)
                    m_HardwareId = Licensing.HardwareIdUtilities.GetHardwareId();
                return m_HardwareId;
            }
        }

        /// <summary>
        /// forceLoginOverride only reaches the online request, as AllowOverrideCurrentGateway; an
        /// offline login ignores it.
        /// </summary>
        public void Login(bool forceLoginOverride)
        {
            lock (m_LoginLock)
            {
                try
                {
                    // Read on every call, so switching between offline and online login takes
                    // effect at the next Login.
                    if (m_SettingsManager.GetSettingValue(ServiceSettings.General.IsOfflineServerLogin))
                        LoginOffline();
                    else
                        LoginOnline(forceLoginOverride);
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                    // Any exception, from the settings, key decoding or the portal path, ends as
                    // LoginServerError and drops the licence.
                    SetLoginResult(ServerLoginState.LoginServerError, null);
                }
            }
        }

        /// <summary>
        /// The stored hardware-bound licence, when its signature is valid; else null.
        /// </summary>
        public HardwareLicenseInfo GetHardwareLicenseInfoOrNull()
        {
            return WebUtilities.GetHardwareLicenseInfoOrNullByLicenseKey(
                m_SettingsManager.GetSettingValue(ServiceSettings.General.HardwareLicenseKeyContent),
                m_SettingsManager.GetSettingValue(ServiceSettings.General.HardwareLicenseKeySignature));
        }

        /// <summary>
        /// domainName and gatewayName stay null when no server name is stored; otherwise
        /// GetServerNameParts sets them. The stored password is turned back into plain text by
        /// GetUnprotectedText.
        /// </summary>
        public void GetLoginCredentials(out string domainName, out string gatewayName, out string password)
        {
            domainName = null;
            gatewayName = null;
            var serverName = m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerName);
            if (serverName != null)
                WebUtilities.GetServerNameParts(serverName, out domainName, out gatewayName);

            password = SystemUtilities.GetUnprotectedText(m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerPassword), true);
        }

        /// <summary>
        /// Asks the portal for the licence of the given gateway without logging in. A perpetual licence
        /// allows an offline login only.
        /// </summary>
        public CheckLoginDataResultType CheckLoginData(string fullyQualifiedGatewayName, string password)
        {
            try
            {
                string domainName, gatewayName;
                // A null name or one that can't be split into domain and gateway gives
                // UnexpectedError, the same result as a failed query.
                if (fullyQualifiedGatewayName == null || !WebUtilities.GetServerNameParts(fullyQualifiedGatewayName, out domainName, out gatewayName))
                    return CheckLoginDataResultType.UnexpectedError;

                // Blocks until the query finishes; an exception from it, including one raised by
                // its 30 second cancellation, is caught below.
                var licenseInfo = Task.Run(() => GetLicenseInfoAsync(domainName, gatewayName, password)).GetAwaiter().GetResult();
                if (licenseInfo == null)
                    return CheckLoginDataResultType.UnexpectedError;

                // Only a Subscription licence allows an online login; any other period usage type,
                // such as Perpetual, gives OnlyOfflineLoginAllowed.
                return licenseInfo.PeriodUsageType == LicensePeriodUsageType.Subscription ? CheckLoginDataResultType.Succeeded : CheckLoginDataResultType.OnlyOfflineLoginAllowed;
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return CheckLoginDataResultType.UnexpectedError;
            }
        }

        /// <summary>
        /// Fetches the licence of an online login again. False when offline, not logged in or the
        /// portal gives none.
        /// </summary>
        public async Task<bool> TryRefreshServerLicenseInfoAsync()
        {
            if (m_SettingsManager.GetSettingValue(ServiceSettings.General.IsOfflineServerLogin) || m_ServerLoginState != ServerLoginState.Succeeded)
                return false;

            GetLoginCredentials(out string domainName, out string gatewayName, out string password);
            var licenseInfo = await GetLicenseInfoAsync(domainName, gatewayName, password).ConfigureAwait(false);
            if (licenseInfo == null)
                return false;

            // ToServerLicenseInfo makes a new object each time, so the reference check in
            // SetLoginResult always raises the licence event; the state stays Succeeded, so no
            // state event follows.
            SetLoginResult(ServerLoginState.Succeeded, ToServerLicenseInfo(licenseInfo));
            return true;
        }

        public void Dispose()
        {
            m_ConnectivityManager.PropertyChanged -= ConnectivityManager_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void LoginOffline()
        {
            if (m_SettingsManager.GetSettingValue(ServiceSettings.General.IsHardwareBoundLicense))
            {
                var hardwareLicenseInfo = GetHardwareLicenseInfoOrNull();
                // Fails when the signature check gave no licence, when the machine's id can't be
                // read, or when the ids differ ignoring case.
                if (hardwareLicenseInfo == null || HardwareId == null
                    || !string.Equals(hardwareLicenseInfo.CurrentHardwareId, HardwareId, StringComparison.OrdinalIgnoreCase))
                {
                    SetLoginResult(ServerLoginState.InvalidLicenseKey, null);
                    return;
                }

                // A hardware-bound licence is always recorded as commercial and perpetual; a key
                // without a granted device count gives MaxUsersCount 0.
                SetLoginResult(ServerLoginState.Succeeded, new ServerLicenseInfo
                {
                    LastUpdatedOn = DateTime.UtcNow,
                    LicenseUsageType = LicenseUsageType.Commercial,
                    LicenseName = hardwareLicenseInfo.LicenseTemplateName,
                    PeriodUsageType = LicensePeriodUsageType.Perpetual,
                    MaxUsersCount = hardwareLicenseInfo.NumberOfGrantedOperatorDevices ?? 0,
                    CreatedOn = hardwareLicenseInfo.LicenseCreatedOn,
                    FullyQualifiedGatewayName = hardwareLicenseInfo.FullyQualifiedLicenseName,
                    IsHardwareBound = true
                });
                return;
            }

            var licenseKey = m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerLicenseKey);
            var serverId = m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerId);
            // Both values are needed to decode the key, so an empty one of either gives
            // MissingLoginData.
            if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(serverId))
            {
                SetLoginResult(ServerLoginState.MissingLoginData, null);
                return;
            }

            // The key names the server id it was made for; a key for another server decodes to null.
            var licenseInfo = WebUtilities.GetGatewayLicenseInfoFromBase64Encrypted(licenseKey, serverId);
            // ToServerLicenseInfo turns a null licence into null, so a key that doesn't decode
            // leaves no licence.
            SetLoginResult(licenseInfo == null ? ServerLoginState.InvalidLicenseKey : ServerLoginState.Succeeded, ToServerLicenseInfo(licenseInfo));
        }

        private void LoginOnline(bool forceLoginOverride)
        {
            GetLoginCredentials(out string domainName, out string gatewayName, out string password);
            var serverName = m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerName);
            // Checked on the raw name before parsing, so an empty password gives MissingLoginData
            // even when the name is malformed too.
            if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(password))
            {
                SetLoginResult(ServerLoginState.MissingLoginData, null);
                return;
            }

            // The name is stored but could not be split into its two parts.
            if (domainName == null || gatewayName == null)
            {
                SetLoginResult(ServerLoginState.InvalidServerName, null);
                return;
            }

            // NoInternet is the one failure state that the connectivity handler retries on its
            // own.
            if (!m_ConnectivityManager.IsInternetConnected)
            {
                SetLoginResult(ServerLoginState.NoInternet, null);
                return;
            }

            // Keeps the current licence while the request runs, so readers still see the last
            // licence during a re-login.
            SetLoginResult(ServerLoginState.LoginInProcess, m_ServerLicenseInfo);
            // The request also carries the running assembly's version and the server's stored
            // guid.
            var request = new LoginRequest
            {
                DomainName = domainName,
                GatewayName = gatewayName,
                Password = password,
                GatewayGuid = m_SettingsManager.GetSettingValue(ServiceSettings.General.ServerGuid),
                CurrentAppManagerVersion = typeof(LoginManager).Assembly.GetName().Version.ToString(),
                AllowOverrideCurrentGateway = forceLoginOverride
            };

            LoginResponse response;
            try
            {
                // Runs the request on the thread pool and blocks this thread, which holds
                // m_LoginLock, until it answers or is cancelled.
                response = Task.Run(async () =>
                {
                    using (var client = new GatewayServiceClient(SettingsWebServiceContext.Create()))
                    using (var cancellationTokenSource = new CancellationTokenSource(m_LoginTimeoutInMilliseconds))
                    {
                        return await client.LoginAsync(request, cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                }).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                SetLoginResult(ServerLoginState.LoginServerError, null);
                return;
            }

            // A null response or a result type not listed here falls to the default case and gives
            // LoginServerError.
            switch (response?.ResultType)
            {
                case LoginResultType.Succeeded:
                    // A successful login without licence data gives MissingLicense with a null
                    // licence.
                    SetLoginResult(response.LicenseInfo == null ? ServerLoginState.MissingLicense : ServerLoginState.Succeeded, ToServerLicenseInfo(response.LicenseInfo));
                    break;
                case LoginResultType.WrongPassword:
                    SetLoginResult(ServerLoginState.WrongPassword, null);
                    break;
                case LoginResultType.GatewayNotRegistered:
                    SetLoginResult(ServerLoginState.GatewayNotRegistered, null);
                    break;
                case LoginResultType.GatewayNameAlreadyInUse:
                    SetLoginResult(ServerLoginState.GatewayNameAlreadyInUse, null);
                    break;
                case LoginResultType.MissingLicenseInfo:
                    SetLoginResult(ServerLoginState.MissingLicense, null);
                    break;
                case LoginResultType.OnlyOfflineLoginSupported:
                    SetLoginResult(ServerLoginState.OnlyOfflineLoginSupported, null);
                    break;
                default:
                    SetLoginResult(ServerLoginState.LoginServerError, null);
                    break;
            }
        }

        /// <summary>
        /// Changes no state of this class; each call uses its own client and its own 30 second
        /// cancellation.
        /// </summary>
        private static async Task<GatewayLicenseInfo> GetLicenseInfoAsync(string domainName, string gatewayName, string password)
        {
            using (var client = new GatewayServiceClient(SettingsWebServiceContext.Create()))
            using (var cancellationTokenSource = new CancellationTokenSource(m_LoginTimeoutInMilliseconds))
            {
                var request = new GetGatewayLicenseInfoRequest { DomainName = domainName, GatewayName = gatewayName, Password = password };
                return await client.GetLicenseInfoAsync(request, cancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copies the licence fields and stamps LastUpdatedOn with the current UTC time;
        /// IsHardwareBound keeps its default here.
        /// </summary>
        private static ServerLicenseInfo ToServerLicenseInfo(GatewayLicenseInfo info)
        {
            if (info == null)
                return null;

            return new ServerLicenseInfo
            {
                LastUpdatedOn = DateTime.UtcNow,
                LicenseUsageType = info.LicenseUsageType,
                LicenseFeatureType = info.LicenseFeatureType,
                MaxUsersCount = info.MaxUsersCount,
                MaxApplicationsCount = info.MaxApplicationsCount,
                LicenseName = info.LicenseName,
                ServiceExpiresOn = info.ServiceExpiresOn,
                PeriodUsageType = info.PeriodUsageType,
                SoftwareUpdateSupportExpiresOn = info.SoftwareUpdateSupportExpiresOn,
                CreatedOn = info.CreatedOn,
                FullyQualifiedGatewayName = info.FullyQualifiedGatewayName
            };
        }

        private void SetLoginResult(ServerLoginState state, ServerLicenseInfo licenseInfo)
        {
            // Both changes are found before either field is written; the licence is compared by
            // reference, not by content.
            var isLicenseChanged = !ReferenceEquals(m_ServerLicenseInfo, licenseInfo);
            var isStateChanged = m_ServerLoginState != state;
            m_ServerLicenseInfo = licenseInfo;
            m_ServerLoginState = state;

            // The licence event comes before the state event, so a listener reacting to the state
            // reads the new licence.
            if (isLicenseChanged)
                OnPropertyChanged(nameof(ServerLicenseInfo));
            if (isStateChanged)
            {
                AppTracer.WriteLine("New login state = " + state);
                OnPropertyChanged(nameof(ServerLoginState));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An online login that failed for want of internet is tried again once the internet is back.
        /// </summary>
        private void ConnectivityManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConnectivityManager.IsInternetConnected) && m_ConnectivityManager.IsInternetConnected
                && m_ServerLoginState == ServerLoginState.NoInternet)
            {
                // Run on the thread pool because ConnectivityManager raises this event while
                // holding its own lock, and a login can block for up to 30 seconds.
                Task.Run(() => Login(false));
            }
        }
    }
}
