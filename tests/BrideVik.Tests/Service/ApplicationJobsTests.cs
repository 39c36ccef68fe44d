/*
 * End-to-end tests against the core services started by the shared CoreServicesFixture collection.
 * They reach the core both through a WcfConfigurationService created directly and over HTTPS
 * through ServiceHttps. InstalledLine installs the test package bound to its own ModbusTcpDevice,
 * registers a device with the PIN and opens a user session, then uninstalls on dispose. Recording,
 * messages and connectivity work in the background, so tests poll with WaitUntil. Some tests swap
 * private static state through reflection, such as the administrator flag and the licence login
 * result, and restore it in finally because every test in the collection shares the core.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.DiagnosisReport;
using BrideVik.Tests.Core;
using BrideVik.Web.Interfaces;
using ModbusDevice;
using Xunit;

namespace BrideVik.Tests.Service
{
    /// <summary>
    /// The test package installed in the started core, one device registered with the PIN and its
    /// session registered, as DeviceApiTests does.
    /// </summary>
    internal sealed class InstalledLine : IDisposable
    {
        /// <summary>
        /// The package is built with this device's port, so each line talks to its own simulated
        /// PLC.
        /// </summary>
        public readonly ModbusTcpDevice Device = new ModbusTcpDevice();
        public readonly WcfConfigurationService Configuration = new WcfConfigurationService();
        public readonly string AppGuid;
        public readonly string Token;

        public InstalledLine()
        {
            int port = ServiceHttps.Port;
            // An eight-character random suffix keeps the application name distinct among lines
            // installed in the shared core.
            string name = "Line-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string package = TestPackage.Create(Device.Port);
            var installed = Configuration.InstallApplication(package, name);
            // The package file is only needed for the install call and is deleted straight after.
            File.Delete(package);
            Assert.Equal(InstallApplicationResultType.Installed, installed.ResultType);
            AppGuid = installed.AppGuid;
            // Registration hands out a PIN. The client key is XOR-combined with it and sent as
            // base64 of the result's UTF-16 bytes as CypheredKey.
            string pin = Configuration.StartRegistrationProcess(AppGuid, "Panel1", UserManagementMode.NoLocalUserManagement, null).GeneratedPin;
            const string clientKey = "client-key-0815";
            var register = new RegisterRequest { DeviceName = "Tablet", ServerApplicationName = name, CypheredKey = Convert.ToBase64String(Encoding.Unicode.GetBytes(WebUtilities.GetEncryptOrDecryptWithXor(clientKey, pin))) };
            Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IRegistrationService", "Register", register, out RegistrationResult registered));
            // The server returns user id and password encrypted with the client key; decrypted and
            // joined by '#', they form the token sent on every later call.
            Token = SymmetricEncryption.DecryptFromBase64String(registered.CypheredUserId, clientKey) + "#" + SymmetricEncryption.DecryptFromBase64String(registered.CypheredPassword, clientKey);
            // The results of this confirmation and of the two presentation calls are not checked.
            // The session registration passes back the InstalledOn it was given.
            ServiceHttps.Post("IRegistrationService", "ConfirmNewUserIdentity", new ConfirmNewUserIdentityRequest { UserToken = Token }, out object _);
            ServiceHttps.Post("IPresentationService", "GetPresentationData", new GetPresentationDataRequest { UserToken = Token }, out PresentationData presentation);
            ServiceHttps.Post("IPresentationService", "RegisterUserSession", new RegisterUserSessionRequest { UserToken = Token, ApplicationInstalledOn = presentation.InstalledOn }, out RegisterUserSessionResult _);
        }

        /// <summary>
        /// ServiceHttps.Post is generic over request and result and returns the result through an
        /// out parameter. Calling it by reflection with the request's runtime type lets callers
        /// take the result as a return value; after Invoke, the out value sits in the fourth array
        /// slot.
        /// </summary>
        public T Post<T>(string contract, string operation, object request)
        {
            var post = typeof(ServiceHttps).GetMethod(nameof(ServiceHttps.Post)).MakeGenericMethod(request.GetType(), typeof(T));
            var arguments = new object[] { contract, operation, request, null };
            Assert.Equal(HttpStatusCode.OK, post.Invoke(null, arguments));
            return (T)arguments[3];
        }

        /// <summary>
        /// Polls up to 100 times at 200 ms, about 20 seconds, then asserts once more so a condition
        /// that never holds fails the test.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(200);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Configuration.UninstallApplication(AppGuid);
            Device.Dispose();
        }
    }

    /// <summary>
    /// Joining the CoreServices collection makes these tests share one fixture and run one after
    /// another; the constructor takes the fixture only to join it.
    /// </summary>
    [Collection("CoreServices")]
    public class ApplicationJobsTests
    {
        public ApplicationJobsTests(CoreServicesFixture fixture)
        {
        }

        [Fact]
        public void DeviceReadsTablesGetsAndConfirmsNotificationsAndWorksWithRecipes()
        {
            using (var line = new InstalledLine())
            {
                // The package's recording of Plc.Speed is read as a data table.
                var tables = new GetDataTablesRequest { UserToken = line.Token, LanguageId = "en-US", DataPoints = new[] { new DataTableDataPoint { DataPoint = "Plc.SpeedLog", Parameters = new DataPointParameter[0] } } };
                // Polls until the recording's read succeeds and the table has at least one row.
                InstalledLine.WaitUntil(() => line.Post<DataTableValue[]>("IEndPointAccessService", "GetDataTables", tables).Single() is DataTableValue table && table.AccessState == AccessState.Succeeded && table.DataTable.Any());

                // The package's message is raised while the coil is set and pushed to the device.
                line.Device.Coils[3] = true;
                var pending = new GetPropertyRequest { UserToken = line.Token };
                // Waits until exactly one notification is pending for this token.
                InstalledLine.WaitUntil(() => line.Post<AppNotification[]>("INotificationService", "GetPendingNotifications", pending).Length == 1);
                var notification = line.Post<AppNotification[]>("INotificationService", "GetPendingNotifications", pending).Single();
                Assert.Equal("Line running", notification.LanguageSpecificMessage.MessageText);
                // Confirming it as Received removes it from the pending list, as the next
                // assertion checks.
                var confirm = new ConfirmNotificationRequest { UserToken = line.Token, Id = notification.MessageId, ConfirmationType = NotificationConfirmationType.Received };
                Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("INotificationService", "ConfirmNotification", confirm, out object _));
                Assert.Empty(line.Post<AppNotification[]>("INotificationService", "GetPendingNotifications", pending));
                // The raised message stands in the messages end point's actual list; like a message view, the read names the message classes it shows.
                var actual = new GetDataTablesRequest { UserToken = line.Token, LanguageId = "en-US", DataPoints = new[] { new DataTableDataPoint { DataPoint = "AEA19C6D-830E-4BE0-A413-D9AB94CD48EB.ActualMessages", Parameters = new[] { new DataPointParameter { Name = "ClassFilter", Value = "1" } } } } };
                // Exactly one actual message is listed, and its third item equals "1", the value
                // passed as ClassFilter.
                Assert.Equal("1", line.Post<DataTableValue[]>("IEndPointAccessService", "GetDataTables", actual).Single().DataTable.Single()[2]);
                // The archive read without a filter gives a modification id; a read with that id gets only what is archived after it.
                DataTableValue Archived(string lastId) => line.Post<DataTableValue[]>("IEndPointAccessService", "GetDataTables", new GetDataTablesRequest { UserToken = line.Token, LanguageId = "en-US", DataPoints = new[] { new DataTableDataPoint { DataPoint = "AEA19C6D-830E-4BE0-A413-D9AB94CD48EB.ArchivedMessages", LastModificiationId = lastId } } }).Single();
                // Waits until the archive holds one entry; DataTable may be null before then.
                InstalledLine.WaitUntil(() => Archived(null).DataTable?.Count() == 1);
                string archivedId = Archived(null).ModificationId;
                // Reading with the current modification id gives NothingChanged while nothing new
                // is archived.
                Assert.Equal(DataTableModificationType.NothingChanged, Archived(archivedId).ModificationType);
                // Clearing the coil ends the message and the actual list empties. Setting it again
                // raises a new one, which the archive reports against the saved id as an addendum
                // of exactly one row.
                line.Device.Coils[3] = false;
                InstalledLine.WaitUntil(() => line.Post<DataTableValue[]>("IEndPointAccessService", "GetDataTables", actual).Single().DataTable?.Any() == false);
                line.Device.Coils[3] = true;
                InstalledLine.WaitUntil(() => Archived(archivedId).ModificationType == DataTableModificationType.AddendumOnly);
                Assert.Single(Archived(archivedId).DataTable);

                // Recipes: a folder and a dataset are made, read back and activated into the PLC.
                Assert.Equal(RecipeCreateResultType.Succeeded, line.Post<RecipeCreateResult>("IRecipeService", "CreateFolder", new CreateFolderRequest { UserToken = line.Token, RecipeTypeName = "Bread", FolderName = "Rye" }).ResultType);
                // One group, Oven, with a single step at index 0 holding Speed = 230.
                var parameters = new RecipeDatasetParametersData { ParameterGroups = new[] { new RecipeDatasetGroupData { GroupName = "Oven", Steps = new[] { new RecipeDatasetStepData { StepIndex = 0, Parameters = new[] { new RecipeDatasetParameterData { Name = "Speed", Value = "230" } } } } } } };
                var save = new CreateOrSaveDatasetRequest { UserToken = line.Token, RecipeTypeName = "Bread", FolderName = "Rye", DatasetName = "Dark", NewParameters = parameters };
                Assert.Equal(RecipeCreateResultType.Succeeded, line.Post<RecipeCreateResult>("IRecipeService", "CreateOrSaveDataset", save).ResultType);
                var read = line.Post<ReadDatasetResult>("IRecipeService", "ReadDataset", new ReadDatasetRequest { UserToken = line.Token, RecipeTypeName = "Bread", FolderName = "Rye", DatasetName = "Dark" });
                Assert.Equal("230", read.Dataset.Parameters.ParameterGroups.Single().Steps.Single().Parameters.Single().Value);
                var activate = new ActivateDatasetRequest { UserToken = line.Token, RecipeTypeName = "Bread", FolderName = "Rye", DatasetName = "Dark", ActivateDatasetMode = DatasetActivationMode.FromStorageOnly };
                Assert.Equal(RecipeActivateDatasetResultType.Succeeded, line.Post<ActivateDatasetResult>("IRecipeService", "ActivateDataset", activate).ResultType);
                // Activation wrote 230 into holding register 10, the same register the recording
                // in the configuration test follows.
                Assert.Equal(230, line.Device.HoldingRegisters[10]);
            }
        }

        [Fact]
        public void RemoteInstallerNeedsTheServerPasswordAndTheGrant()
        {
            using (var line = new InstalledLine())
            {
                // The server password is the gateway password the installer service checks.
                string password = line.Configuration.GetServerPassword();
                var list = line.Post<GetInstalledApplicationsResult>("IApplicationInstallerService", "GetInstalledApplications", new GetInstalledApplicationsRequest { GatewayPassword = password });
                Assert.Equal(GetInstalledApplicationsResultType.Success, list.ResultType);
                Assert.Contains(list.InstalledApplications, a => a.ApplicationGuid == line.AppGuid);
                // Appending "x" to the password gives Unauthorized for the listing.
                Assert.Equal(GetInstalledApplicationsResultType.Unauthorized, line.Post<GetInstalledApplicationsResult>("IApplicationInstallerService", "GetInstalledApplications", new GetInstalledApplicationsRequest { GatewayPassword = password + "x" }).ResultType);

                // With remote install not granted, a wrong password still gives Unauthorized and
                // only the right one gives ControlForbidden, so the password is checked before the
                // grant.
                line.Configuration.SetIsRemoteInstallGranted(false);
                var install = new InstallApplicationRequest { GatewayPassword = password + "x", DisplayName = "Remote", ApplicationPackage = new byte[] { 1 } };
                Assert.Equal(InstallApplicationResultType.Unauthorized, line.Post<InstallApplicationResultType>("IApplicationInstallerService", "InstallApplication", install));
                install.GatewayPassword = password;
                Assert.Equal(InstallApplicationResultType.ControlForbidden, line.Post<InstallApplicationResultType>("IApplicationInstallerService", "InstallApplication", install));
            }
        }

        [Fact]
        public void ConfigurationServiceManagesUsersSettingsRecordingsTracesAndDiagnosis()
        {
            // The service's start makes the trace listener (UnifiedEService.CreateTraceListener) before it installs; the tests start CoreServices only.
            if (AppTraceListener.Instance == null)
                AppTraceListener.Create(new WcfConfigurationService().GetLogsDirectory(), typeof(BrideVik.LogStorage.LogStorage));
            using (var line = new InstalledLine())
            {
                var configuration = line.Configuration;
                // The one registered device produced exactly one user.
                var user = configuration.GetAllUsers(line.AppGuid).Single();
                Assert.Equal(new[] { "Operator" }, configuration.GetAllUserRoles(line.AppGuid));
                // "Nobody" is not one of the app's roles, so the user keeps a different role.
                // Setting Operator, the only role listed, takes effect.
                configuration.SetUserRole(line.AppGuid, user.UserId, "Nobody");
                Assert.NotEqual("Nobody", configuration.GetUser(line.AppGuid, user.UserId).RoleName);
                configuration.SetUserRole(line.AppGuid, user.UserId, "Operator");
                Assert.Equal("Operator", configuration.GetUser(line.AppGuid, user.UserId).RoleName);

                // Only the SMTP port is read back; the list of recipients is empty.
                configuration.SetMessageEmailsSettings(line.AppGuid, new MessageEmailsSettingsData { SmtpHost = "127.0.0.1", SmtpPort = 2525, SenderEmailAddress = "gateway@example.com", EmailRecipients = new MessageEmailRecipientData[0] });
                Assert.Equal(2525, configuration.GetMessageEmailsSettings(line.AppGuid).SmtpPort);
                configuration.SetMessageCsvCultureSettings(line.AppGuid, new MessageCsvCultureSettingsData { LanguageId = "en-US", IsLocalCultureEnabled = true });
                Assert.True(configuration.GetMessageCsvCultureSettings(line.AppGuid).IsLocalCultureEnabled);
                // Recording CSV settings are kept apart from message CSV settings: turning local
                // culture off for recordings leaves the message setting on.
                configuration.SetRecordingCsvCultureSettings(line.AppGuid, new RecordingCsvCultureSettingsData { IsLocalCultureEnabled = false });
                Assert.False(configuration.GetRecordingCsvCultureSettings(line.AppGuid).IsLocalCultureEnabled);
                Assert.True(configuration.GetMessageCsvCultureSettings(line.AppGuid).IsLocalCultureEnabled);

                // The package's Modbus end point: listed with its adapter, checked, given a custom port the check refuses, and reset.
                Assert.True(configuration.GetAllEndPoints(line.AppGuid).Single().IsAdapterInstalled);
                // The check connects to the device. After TcpPort is set to 1 it fails, and the
                // reset brings back the device's port from the package.
                Assert.True(configuration.CheckConnection(line.AppGuid, "Plc").IsSucceeded);
                configuration.SetCustomEndPointParameters(line.AppGuid, "Plc", "127.0.0.1", new[] { new NamedParameterData { Name = "TcpPort", Value = "1" } });
                Assert.Contains(configuration.GetAllEndPoints(line.AppGuid).Single().Parameters, a => a.Name == "TcpPort" && a.Value == "1");
                Assert.False(configuration.CheckConnection(line.AppGuid, "Plc").IsSucceeded);
                configuration.ResetEndPointParameters(line.AppGuid, "Plc");
                Assert.Contains(configuration.GetAllEndPoints(line.AppGuid).Single().Parameters, a => a.Name == "TcpPort" && a.Value == line.Device.Port.ToString());

                // The recording data point appears in the background, hence the wait.
                InstalledLine.WaitUntil(() => configuration.GetAllRecordingDataPoints(line.AppGuid).Length == 1);
                var recording = configuration.GetAllRecordingDataPoints(line.AppGuid).Single();
                Assert.Equal("Plc.SpeedLog", recording.RecordingDataPointId);
                line.Device.HoldingRegisters[10] = 5;
                // Register 10 set to 5 must turn up among the recorded values once the recording
                // samples it.
                InstalledLine.WaitUntil(() => configuration.GetRecordingDataPointValues(line.AppGuid, recording.RecordingDataPointId).Values.Any(a => a.Value == 5));

                // Installing the line in InstalledLine leaves an AppInstalled trace among the
                // latest ones.
                Assert.Contains(configuration.GetLatestTraces(null, 50, null).Traces, a => a.Message == "AppInstalled");
                AppTraceListener.Instance.Save(); // as the service's AutoSaveTimer does
                Assert.True(Directory.Exists(configuration.GetLogsDirectory()));
                // The previous maximum, which may be null, is saved and put back because the
                // setting outlives this test.
                int? months = configuration.GetMaxLogHistoryInMonths();
                configuration.SetMaxLogHistoryInMonths(6);
                Assert.Equal(6, configuration.GetMaxLogHistoryInMonths());
                configuration.SetMaxLogHistoryInMonths(months);

                string reports = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
                // Diagnosis reports go to a fresh temp folder, which is deleted once it holds at
                // least one file.
                DiagnosisHelper.SetDefaultDiagnosisHandler(reports, "Tests");
                configuration.CreateDiagnosisReports();
                Assert.NotEmpty(Directory.GetFiles(reports, "*", SearchOption.AllDirectories));
                Directory.Delete(reports, true);

                // A wrong token marks the caller's address as suspicious until the admin clears it.
                ServiceHttps.Post("IEndPointAccessService", "GetValues", new GetValuesRequest { UserToken = line.Token + "x" }, out StatusValue[] _);
                Assert.Contains(configuration.GetSuspiciousIpAddresses(), a => a.IpAddress == "127.0.0.1" && a.BadCallsCount > 0);
                // Clearing the loopback address keeps later tests in the shared core from starting
                // as suspicious.
                configuration.ClearSuspiciousIpAddress("127.0.0.1");
                Assert.DoesNotContain(configuration.GetSuspiciousIpAddresses(), a => a.IpAddress == "127.0.0.1");
            }
        }

        [Fact]
        public void DirectUpnpWithoutARouterAnswersNotAccessibleWithinTheRouterSearch()
        {
            // The test machine's network has no UPnP router; NatAccessWrapper gives the router search 10 seconds.
            var configuration = new WcfConfigurationService();
            // The current mode is saved and restored in finally because the core is shared.
            var mode = configuration.GetGatewayOperationMode();
            try
            {
                var watch = Stopwatch.StartNew();
                configuration.SetGatewayOperationMode(GatewayOperationMode.DirectUpnp);
                // The mode change returns only after the router search, which must end within 30
                // seconds.
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 30);
                Assert.Equal(UpnpAccessibilityState.PortMappingsNotAccessible, CoreServices.ConnectivityManager.UpnpAccessibilityState);
                // The PortForwarding setup state is an int holding a PortState value.
                Assert.Equal((int)PortState.NatDeviceNotFound, configuration.GetCommunicationSetupStates().Single(a => a.SetupType == CommunicationSetupType.PortForwarding).State);

                // The watcher's own check of the new mode, queued behind the call, answers from the same search.
                watch.Restart();
                // Setting the port to the value it already has queues another check behind the
                // mode change; it must finish within 10 seconds.
                configuration.SetPort(configuration.GetPort());
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
            }
            finally
            {
                configuration.SetGatewayOperationMode(mode);
            }
        }

        [Fact]
        public void WatcherOfAServiceWithoutAdminRightsLeavesTheSetupAlone()
        {
            // SystemUtilities caches the answer; a service run by a plain account answers false.
            var isAdministrator = typeof(SystemUtilities).GetField("m_IsAdministrator", BindingFlags.NonPublic | BindingFlags.Static);
            // The cached value is kept so finally can restore it; with false set, the watcher
            // behaves as under a plain account.
            var cached = isAdministrator.GetValue(null);
            isAdministrator.SetValue(null, false);
            try
            {
                // The watcher is built from the core's own managers; the external IP address
                // provider is private, so it is read by reflection.
                var externalIpAddressProvider = (ExternalIpAddressProvider)typeof(CoreServices).GetField("m_ExternalIpAddressProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                using (var watcher = new CommunicationSetupWatcher(CoreServices.SettingsManager, CoreServices.CommunicationSetupManager, externalIpAddressProvider, CoreServices.ConnectivityManager, CoreServices.ApplicationAccessListenerRestarter, CoreServices.CertificateManager))
                {
                    // The test passes if this check returns without throwing.
                    watcher.EnsureCommunicationSetupOkay();
                }
            }
            finally
            {
                isAdministrator.SetValue(null, cached);
            }
        }

        [Fact]
        public void CertificateInstalledOrRemovedForTheCachedGuidShowsAtTheNextUpdate()
        {
            string guid = Guid.NewGuid().ToString();
            // A fresh GUID has no certificates. Each store change below is followed by
            // UpdateCertificates before the cached answer is read.
            Assert.False(CommunicationSetupUtilities.AreCertificatesIntalled(guid));
            AddSelfSignedToStore(CertificateUtilities.GetFullClientCertificateSubjectName(guid), StoreName.My);
            AddSelfSignedToStore(CertificateUtilities.GetFullRootCertificateSubjectName(guid), StoreName.Root);
            CommunicationSetupUtilities.UpdateCertificates(guid);
            bool installed = CommunicationSetupUtilities.AreCertificatesIntalled(guid);
            // Removal runs before the assertions, so a failed check still leaves no certificates
            // for this GUID in the machine store.
            CertificateUtilities.RemoveFromStore(guid);
            CommunicationSetupUtilities.UpdateCertificates(guid);
            Assert.True(installed);
            Assert.False(CommunicationSetupUtilities.AreCertificatesIntalled(guid));
        }

        /// <summary>
        /// CertificateCreator's own generator makes the certificate. Under Mono its private key step
        /// (CryptoKeySecurity) is not supported and AddCertToStore's MaxAllowed opens the store read-only,
        /// so the certificate goes into the store here, without a key.
        /// </summary>
        private static void AddSelfSignedToStore(string subjectName, StoreName storeName)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // The private generator is called by reflection: a 1024-bit key pair, then a root
            // certificate for the subject starting now, with 30 as its last argument.
            var keys = typeof(CertificateCreator).GetMethod("GenerateKeyPair", flags).Invoke(null, new object[] { 1024 });
            var certificate = (Org.BouncyCastle.X509.X509Certificate)typeof(CertificateCreator).GetMethod("GenerateRootCertificate", flags).Invoke(null, new[] { keys, subjectName, DateTime.Now, 30 });
            using (var store = new X509Store(storeName, StoreLocation.LocalMachine))
            {
                // Only the encoded certificate is added to the LocalMachine store, so it carries
                // no private key.
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(certificate.GetEncoded()));
            }
        }

        [Fact]
        public void UnusableLicenceRefusesTheRightToken()
        {
            using (var line = new InstalledLine())
            {
                var values = new GetValuesRequest { UserToken = line.Token, DataPoints = new[] { "Plc.Running" } };
                // The valid token first reads Plc.Running successfully, before the licence is
                // changed.
                Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IEndPointAccessService", "GetValues", values, out StatusValue[] _));

                // SetLoginResult is private; the current state and licence are kept so finally can
                // put them back.
                var setLoginResult = typeof(LoginManager).GetMethod("SetLoginResult", BindingFlags.NonPublic | BindingFlags.Instance);
                var login = new object[] { CoreServices.LoginManager.ServerLoginState, CoreServices.LoginManager.ServerLicenseInfo };
                // A subscription allowing zero applications while one is installed makes the
                // licence state TooManyApplications.
                var licence = new ServerLicenseInfo { PeriodUsageType = LicensePeriodUsageType.Subscription, MaxApplicationsCount = 0, MaxUsersCount = 10, ServiceExpiresOn = DateTime.UtcNow.AddDays(30) };
                setLoginResult.Invoke(CoreServices.LoginManager, new object[] { ServerLoginState.Succeeded, licence });
                try
                {
                    Assert.Equal(ServerLicenseState.TooManyApplications, line.Configuration.GetServerLicenseState());
                    // The same valid token is now refused with Forbidden.
                    Assert.Equal(HttpStatusCode.Forbidden, ServiceHttps.Post("IEndPointAccessService", "GetValues", values, out StatusValue[] _));
                }
                finally
                {
                    setLoginResult.Invoke(CoreServices.LoginManager, login);
                }
                // With the original login result back, the token is accepted again.
                Assert.Equal(HttpStatusCode.OK, ServiceHttps.Post("IEndPointAccessService", "GetValues", values, out StatusValue[] _));
            }
        }
    }
}
