/*
 * Builds a LicensedServer on a temporary directory for each test. It checks how
 * LicenseStateManager turns a login result into a ServerLicenseState, and how AccessControlService
 * checks a user token once a licence is set. Login writes a ServerLicenseInfo into the
 * LoginManager by calling its non-public SetLoginResult through reflection, then reads
 * LicenseStateManager's state right away, so the tests rely on that state being updated within the
 * call. Both test classes sit in the "CoreServices" collection because LicensedServer uses the
 * static CoreServices.ConnectivityManager, EndPointAdapterService and ServerIdentityPublisher.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;
using Xunit;

namespace BrideVik.Tests.Core
{
    /// <summary>
    /// Login, applications, licence state and access control wired as CoreServices.Initialize
    /// wires them, on own settings (offline login, OfflineServer mode) and one installed app with
    /// one registered user ("1#secret"). A licence is handed to the LoginManager the way a login
    /// result is stored.
    /// </summary>
    internal sealed class LicensedServer : IDisposable
    {
        /// <summary>
        /// Unique per instance so runs do not share files; Dispose deletes it recursively.
        /// </summary>
        private readonly string m_Directory = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N"));

        public LicensedServer()
        {
            var appGuid = Guid.NewGuid().ToString();
            // The config and data folders are both keyed by the app GUID, and the package files
            // saved into the config folder make up the single installed application.
            var configDirectory = Path.Combine(m_Directory, "config", appGuid);
            Directory.CreateDirectory(configDirectory);
            Directory.CreateDirectory(Path.Combine(m_Directory, "data", appGuid));
            PackageDataFilePersistence.SaveToDirectory(new ApplicationInfoData { ApplicationName = "Line1", ApplicationId = "line1", ApplicationVersion = "1.0.0.0" }, configDirectory);
            PackageDataFilePersistence.SaveToDirectory(new EndPointAccessData(), configDirectory);
            PackageDataFilePersistence.SaveToDirectory(new PresentationData
            {
                AppManagerInterfaceVersion = "1.35.0.0", Views = new ViewDescription[0],
                LanguageTexts = new[] { new LanguageTextData { LanguageId = "en-US", LanguageName = "English", Texts = new TextDescription[0] } }
            }, configDirectory);

            Settings = new SettingsManager(Path.Combine(m_Directory, "GlobalSettings.xml"));
            // The Succeeded cases rely on this pair of offline login and OfflineServer mode;
            // OfflineLoginNeedsOfflineServerMode changes only the mode.
            Settings.SetSettingValue(ServiceSettings.General.IsOfflineServerLogin, true);
            Settings.SetSettingValue(ServiceSettings.General.GatewayOperationMode, GatewayOperationMode.OfflineServer);
            LoginManager = new LoginManager(Settings, CoreServices.ConnectivityManager);
            Applications = new ApplicationServiceCollection(Path.Combine(m_Directory, "config"), Path.Combine(m_Directory, "data"), CoreServices.EndPointAdapterService, CoreServices.ServerIdentityPublisher, null);
            // Applications is created without a licence manager, LicenseStateManager then needs
            // both it and LoginManager, and only afterwards does Applications.Initialize receive
            // the licence manager.
            LicenseStateManager = new LicenseStateManager(LoginManager, Applications, Settings);
            Applications.Initialize(LicenseStateManager);
            AccessControlService = new AccessControlService(m_Directory, Applications, LicenseStateManager);
            // User id 1 with password "secret" is what the token "1#secret" refers to, and this
            // single user is why maxUsers: 0 is too few.
            Applications.UserAdded(new User(1, "Panel1", "Tablet", DeviceNotificationType.None, DateTime.Now, "secret", UserManagementMode.NoLocalUserManagement, appGuid));
        }

        public SettingsManager Settings { get; }
        public LoginManager LoginManager { get; }
        public ApplicationServiceCollection Applications { get; }
        public LicenseStateManager LicenseStateManager { get; }
        public AccessControlService AccessControlService { get; }

        /// <summary>
        /// The defaults allow one app and one user and an expiry 30 days ahead, so a plain
        /// Login(Subscription) succeeds; each named argument narrows one limit.
        /// </summary>
        public ServerLicenseState Login(LicensePeriodUsageType periodUsageType, int maxApplications = 1, int maxUsers = 1, DateTime? expiresOn = null)
        {
            var info = new ServerLicenseInfo
            {
                PeriodUsageType = periodUsageType, MaxApplicationsCount = maxApplications, MaxUsersCount = maxUsers,
                ServiceExpiresOn = expiresOn ?? DateTime.UtcNow.AddDays(30), LicenseFeatureType = LicenseFeatureType.Basic
            };
            // SetLoginResult is private and found by name; if the name no longer matches,
            // GetMethod returns null and this Invoke throws.
            typeof(LoginManager).GetMethod("SetLoginResult", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(LoginManager, new object[] { ServerLoginState.Succeeded, info });
            return LicenseStateManager.ServerLicenseState;
        }

        public void Dispose()
        {
            // The licence manager is disposed before the applications and login manager it was
            // built on, and the directory is deleted last.
            LicenseStateManager.Dispose();
            Applications.Dispose();
            LoginManager.Dispose();
            Directory.Delete(m_Directory, true);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which keeps the shared static
    /// CoreServices objects used by one test at a time.
    /// </summary>
    [Collection("CoreServices")]
    public class LicenseStateManagerTests
    {
        [Fact]
        public void WithoutLicenceInfoTheStateIsUnknownAndStillUsable()
        {
            using (var server = new LicensedServer())
            {
                // No Login has been made, so the offline login finds no key; the licence state
                // stays Unknown, and IsLicenseUsable still accepts that.
                Assert.Equal(ServerLoginState.MissingLoginData, server.LoginManager.ServerLoginState);
                Assert.Equal(ServerLicenseState.Unknown, server.LicenseStateManager.ServerLicenseState);
                Assert.True(server.LicenseStateManager.IsLicenseUsable());
            }
        }

        [Fact]
        public void SubscriptionRefusesTooManyApplicationsOrUsers()
        {
            using (var server = new LicensedServer())
            {
                Assert.Equal(ServerLicenseState.Succeeded, server.Login(LicensePeriodUsageType.Subscription));
                Assert.True(server.LicenseStateManager.IsLicenseUsable());

                // The one installed app exceeds maxApplications 0 and the one user exceeds
                // maxUsers 0; each of these refused states makes the licence unusable.
                Assert.Equal(ServerLicenseState.TooManyApplications, server.Login(LicensePeriodUsageType.Subscription, maxApplications: 0));
                Assert.False(server.LicenseStateManager.IsLicenseUsable());
                Assert.Equal(ServerLicenseState.TooManyUsers, server.Login(LicensePeriodUsageType.Subscription, maxUsers: 0));
                Assert.False(server.LicenseStateManager.IsLicenseUsable());
            }
        }

        [Fact]
        public void ExpiredSubscriptionRefusesAfterOneRefreshTry()
        {
            using (var server = new LicensedServer())
            {
                // Yesterday's date, used for both logins so the second still sees an expired
                // licence.
                var expiredOn = DateTime.UtcNow.AddDays(-1);
                server.Login(LicensePeriodUsageType.Subscription, expiresOn: expiredOn);
                // The first look at an expired licence only asks for a fresh one (an offline login gets none).
                Assert.Equal(ServerLicenseState.LicenseExpired, server.Login(LicensePeriodUsageType.Subscription, expiresOn: expiredOn));
                Assert.False(server.LicenseStateManager.IsLicenseUsable());
            }
        }

        [Fact]
        public void OfflineLoginNeedsOfflineServerMode()
        {
            using (var server = new LicensedServer())
            {
                // The settings keep offline login while the mode becomes DirectUpnp, and that pair
                // is refused.
                server.Settings.SetSettingValue(ServiceSettings.General.GatewayOperationMode, GatewayOperationMode.DirectUpnp);
                Assert.Equal(ServerLicenseState.OnlyOfflineServerModeAllowed, server.Login(LicensePeriodUsageType.Subscription));
            }
        }

        [Fact]
        public void PerpetualLicenceIsOnlyOkInOfflineServerMode()
        {
            using (var server = new LicensedServer())
            {
                // A perpetual licence in OfflineServer mode succeeds even with maxUsers 0, unlike
                // a subscription.
                Assert.Equal(ServerLicenseState.Succeeded, server.Login(LicensePeriodUsageType.Perpetual, maxUsers: 0));

                server.Settings.SetSettingValue(ServiceSettings.General.GatewayOperationMode, GatewayOperationMode.LanOnly);
                // In LanOnly mode a perpetual licence is refused with
                // OnlyOfflineModeSupportedByLicense and becomes unusable.
                Assert.Equal(ServerLicenseState.OnlyOfflineModeSupportedByLicense, server.Login(LicensePeriodUsageType.Perpetual));
                Assert.False(server.LicenseStateManager.IsLicenseUsable());
            }
        }
    }

    [Collection("CoreServices")]
    public class AccessControlServiceTests
    {
        [Fact]
        public void RightTokenIsAllowedAndWrongPasswordRefused()
        {
            using (var server = new LicensedServer())
            {
                // A usable licence is set first, so the access checks below run against it.
                server.Login(LicensePeriodUsageType.Subscription);

                // The token is the user id and password joined by '#'; on success the matching
                // application and user are both returned.
                Assert.True(server.AccessControlService.IsAccessAllowed("1#secret", "127.0.0.1", out var application, out var user));
                Assert.Equal("Panel1", user.UserName);
                Assert.Equal(user.ApplicationGuid, application.ApplicationGuidAsString);

                Assert.False(server.AccessControlService.IsAccessAllowed("1#wrong", "127.0.0.1", out application, out user));
                Assert.Null(user);
                Assert.Single(server.AccessControlService.GetSuspiciousIpAddresses());
            }
        }
    }
}
