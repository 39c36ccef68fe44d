/*
 * Runs against the core started by the shared CoreServices fixture. It covers IsAlive over HTTPS
 * and the configured port, a power suspend and resume of the service, and the full device path. In
 * that path a Modbus TCP device starts, a package pointing at its port is installed, and a PIN
 * registration begins. The device registers over HTTPS and decrypts its credentials and control
 * PIN. It then confirms its identity and opens a session. Finally it reads values and writes them
 * once with a wrong control PIN and once with the right one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Tests.Core;
using BrideVik.Web.Interfaces;
using ModbusDevice;
using Xunit;

namespace BrideVik.Tests.Service
{
    /// <summary>
    /// Jobs of the started core: IsAlive over HTTPS, an application package installed through the
    /// configuration service with one end point on the Modbus device stand-in, a device registered with
    /// the PIN, and values read and written over HTTPS.
    /// </summary>
    [Collection("CoreServices")]
    public class DeviceApiTests
    {
        /// <summary>
        /// Taking the fixture makes sure the core is started before these tests run; the instance
        /// itself is not used.
        /// </summary>
        public DeviceApiTests(CoreServicesFixture fixture)
        {
        }

        [Fact]
        public void IsAliveAnswersOverHttpsOnTheConfiguredPort()
        {
            int port = ServiceHttps.Port;

            // The response body is matched for >true<, the serialized true result.
            Assert.Contains(">true<", ServiceHttps.Get("IRegistrationService", "IsAlive"));
            var configuration = new WcfConfigurationService();
            Assert.Equal(port, configuration.GetPort());
            Assert.Equal(ApplicationAccessListenerState.Started, configuration.GetApplicationAccessListenerState());
        }

        [Fact]
        public void SuspendStopsTheListenerAndResumeStartsItAgain()
        {
            // Suspend saves the trace; the service's start makes the trace listener, the tests start CoreServices only.
            if (AppTraceListener.Instance == null)
                AppTraceListener.Create(new WcfConfigurationService().GetLogsDirectory(), typeof(BrideVik.LogStorage.LogStorage));
            using (var service = new UnifiedEService())
            {
                // OnPowerEvent is non-public, so it is found by reflection. Its first parameter's
                // enum type is read from the method, so that Suspend and ResumeSuspend can be
                // parsed by name.
                var onPowerEvent = typeof(UnifiedEService).GetMethod("OnPowerEvent", BindingFlags.NonPublic | BindingFlags.Instance);
                var status = onPowerEvent.GetParameters()[0].ParameterType;
                Assert.True((bool)onPowerEvent.Invoke(service, new[] { Enum.Parse(status, "Suspend") }));
                // While suspended, the access listener is not running. After resume it has to be
                // Started again and answer IsAlive.
                Assert.False(CoreServices.ApplicationAccessListener.IsRunning);
                Assert.True((bool)onPowerEvent.Invoke(service, new[] { Enum.Parse(status, "ResumeSuspend") }));
            }
            Assert.Equal(ApplicationAccessListenerState.Started, CoreServices.ApplicationAccessListener.State);
            Assert.Contains(">true<", ServiceHttps.Get("IRegistrationService", "IsAlive"));
        }

        [Fact]
        public void InstalledPackageServesARegisteredDeviceAndRefusesWrongTokenAndControlPin()
        {
            using (var device = new ModbusTcpDevice())
            {
                device.HoldingRegisters[10] = 1234;
                device.Coils[3] = true;
                var configuration = new WcfConfigurationService();
                // A random 8-character suffix keeps the application name unique on each run.
                string name = "Line-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string package = TestPackage.Create(device.Port);
                var installed = configuration.InstallApplication(package, name);
                // The package file is needed only for the install, so it is deleted straight
                // after.
                File.Delete(package);
                Assert.Equal(InstallApplicationResultType.Installed, installed.ResultType);
                try
                {
                    Assert.Contains(configuration.GetInstalledApplications(), a => a.ApplicationGuid == installed.AppGuid);
                    string pin = configuration.StartRegistrationProcess(installed.AppGuid, "Panel1", UserManagementMode.NoLocalUserManagement, null).GeneratedPin;

                    const string clientKey = "client-key-0815";
                    var register = new RegisterRequest
                    {
                        DeviceName = "Tablet",
                        ServerApplicationName = name,
                        CypheredKey = Convert.ToBase64String(Encoding.Unicode.GetBytes(WebUtilities.GetEncryptOrDecryptWithXor(clientKey, pin)))
                    };
                    Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IRegistrationService", "Register", register, out RegistrationResult registered));
                    Assert.Equal(RegistrationResultErrorType.Success, registered.Error);
                    // The user token is the decrypted user id and password joined with #.
                    string token = SymmetricEncryption.DecryptFromBase64String(registered.CypheredUserId, clientKey) + "#" +
                                   SymmetricEncryption.DecryptFromBase64String(registered.CypheredPassword, clientKey);
                    string controlPin = SymmetricEncryption.DecryptFromBase64String(registered.CypheredControlPin, clientKey);
                    Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IRegistrationService", "ConfirmNewUserIdentity", new ConfirmNewUserIdentityRequest { UserToken = token }, out object _));
                    Assert.Equal("Tablet", configuration.GetLastRegisteredUser(installed.AppGuid).DeviceName);

                    // A device fetches the presentation and registers its session before it reads values.
                    Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IPresentationService", "GetPresentationData", new GetPresentationDataRequest { UserToken = token }, out PresentationData presentation));
                    // The package is expected to contain a single language, en-US.
                    Assert.Equal("en-US", presentation.LanguageTexts.Single().LanguageId);
                    var session = new RegisterUserSessionRequest { UserToken = token, ApplicationInstalledOn = presentation.InstalledOn };
                    Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IPresentationService", "RegisterUserSession", session, out RegisterUserSessionResult _));

                    Assert.True(configuration.CheckConnection(installed.AppGuid, "Plc").IsSucceeded);
                    // Holding register 10 (1234) and coil 3 (true, read as "1") supply the two
                    // data points.
                    Assert.Equal(new[] { "1234", "1" }, ReadValues(token, "Plc.Speed", "Plc.Running"));

                    // Appending 9 makes the control PIN wrong, so this first SetValues is expected
                    // to be refused.
                    var write = new SetValuesRequest { UserToken = token, ControlPin = controlPin + "9", DataPoints = new[] { "Plc.Speed" }, NewValues = new[] { "77" } };
                    ServiceHttps.Post("IEndPointAccessService", "SetValues", write, out SetControlValuesResult refused);
                    Assert.Equal(SetControlValuesResult.InvalidControlPassword, refused);
                    write.ControlPin = controlPin;
                    ServiceHttps.Post("IEndPointAccessService", "SetValues", write, out SetControlValuesResult written);
                    Assert.Equal(SetControlValuesResult.Success, written);
                    // The accepted write lands in holding register 10.
                    Assert.Equal(77, device.HoldingRegisters[10]);

                    var wrongToken = new GetValuesRequest { UserToken = token + "x", DataPoints = new[] { "Plc.Speed" } };
                    // A token changed by one character is rejected with HTTP 403.
                    Assert.Equal(HttpStatusCode.Forbidden, ServiceHttps.Post("IEndPointAccessService", "GetValues", wrongToken, out StatusValue[] _));
                }
                finally
                {
                    // Uninstalling in finally removes the application even when an assertion
                    // fails.
                    configuration.UninstallApplication(installed.AppGuid);
                }
            }
        }

        /// <summary>
        /// The first reads may still be pending while the end point connects.
        /// </summary>
        private static string[] ReadValues(string token, params string[] dataPoints)
        {
            var request = new GetValuesRequest { UserToken = token, LanguageId = "en-US", DataPoints = dataPoints };
            StatusValue[] values = null;
            // The loop makes up to 50 attempts 200 ms apart, about 10 seconds, until every value
            // reports Succeeded.
            for (int i = 0; i < 50; i++)
            {
                Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IEndPointAccessService", "GetValues", request, out values));
                if (values.All(v => v.AccessState == AccessState.Succeeded))
                    break;
                Thread.Sleep(200);
            }
            // Values that never succeed come back as the name of their access state, so a failed
            // assertion shows that state.
            return values.Select(v => v.AccessState == AccessState.Succeeded ? v.Value : v.AccessState.ToString()).ToArray();
        }
    }
}
