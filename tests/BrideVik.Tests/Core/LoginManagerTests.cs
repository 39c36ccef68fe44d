/*
 * Checks which ServerLoginState a LoginManager reaches for a missing, foreign or unsigned licence
 * key and for an online login without a server name. Each test gets its own settings file in a
 * temporary directory with server id ABC123. LoginOffline turns on offline login and reads the
 * state right after constructing ConnectivityManager and LoginManager, without calling Login, so
 * the offline outcome is fixed during construction. The online case calls Login(false) explicitly.
 */
using System;
using System.IO;
using System.Text;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.Settings;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class LoginManagerTests : IDisposable
    {
        private readonly string m_Directory = Path.Combine(Path.GetTempPath(), "login-" + Guid.NewGuid().ToString("N"));
        private readonly SettingsManager m_Settings;

        public LoginManagerTests()
        {
            Directory.CreateDirectory(m_Directory);
            m_Settings = new SettingsManager(Path.Combine(m_Directory, "GlobalSettings.xml"));
            m_Settings.SetSettingValue(ServiceSettings.General.ServerId, "ABC123");
        }

        public void Dispose()
        {
            Directory.Delete(m_Directory, true);
        }

        private ServerLoginState LoginOffline()
        {
            // Set before the managers are created, since the state is read straight after
            // construction.
            m_Settings.SetSettingValue(ServiceSettings.General.IsOfflineServerLogin, true);
            using (var connectivityManager = new ConnectivityManager(m_Settings))
            using (var loginManager = new LoginManager(m_Settings, connectivityManager))
            {
                // Every offline case here ends without licence info.
                Assert.Null(loginManager.ServerLicenseInfo);
                return loginManager.ServerLoginState;
            }
        }

        [Fact]
        public void OfflineLoginWithoutKeyMissesLoginData()
        {
            Assert.Equal(ServerLoginState.MissingLoginData, LoginOffline());
        }

        [Fact]
        public void OfflineKeyThatDoesNotDecodeForThisServerIsRefused()
        {
            // The key is base64 of UTF-16 text starting with OTHER1 rather than the configured
            // server id ABC123; it is refused as invalid, not treated as missing.
            m_Settings.SetSettingValue(ServiceSettings.General.ServerLicenseKey, Convert.ToBase64String(Encoding.Unicode.GetBytes("OTHER1:<GatewayLicenseInfo/>")));
            Assert.Equal(ServerLoginState.InvalidLicenseKey, LoginOffline());
        }

        [Fact]
        public void HardwareBoundKeyWithoutValidSignatureIsRefused()
        {
            // A hardware-bound key with content but a signature that is not valid for it is
            // refused as invalid.
            m_Settings.SetSettingValue(ServiceSettings.General.IsHardwareBoundLicense, true);
            m_Settings.SetSettingValue(ServiceSettings.General.HardwareLicenseKeyContent, "<HardwareLicenseInfo><CurrentHardwareId>X</CurrentHardwareId></HardwareLicenseInfo>");
            m_Settings.SetSettingValue(ServiceSettings.General.HardwareLicenseKeySignature, Convert.ToBase64String(new byte[256]));
            Assert.Equal(ServerLoginState.InvalidLicenseKey, LoginOffline());
        }

        [Fact]
        public void OnlineLoginWithoutServerNameMissesLoginData()
        {
            using (var connectivityManager = new ConnectivityManager(m_Settings))
            using (var loginManager = new LoginManager(m_Settings, connectivityManager))
            {
                // Without offline login and with no server name set, Login(false) finds its data
                // missing and stores no licence info.
                loginManager.Login(false);
                Assert.Equal(ServerLoginState.MissingLoginData, loginManager.ServerLoginState);
                Assert.Null(loginManager.ServerLicenseInfo);
            }
        }
    }
}
