/*
 * Builds and holds the server's process-wide service objects as static fields, each exposed
 * through a read-only property. Initialize must run first: it resolves the environment paths,
 * loads the global settings file, then builds the services in dependency order, handing earlier
 * instances to later constructors, and finally starts the access listener. CommunicationSetup mode
 * stops after the connectivity and session pieces. Shutdown disposes and nulls the services under
 * a lock, at most once per process. A separately locked timestamp records when data was last
 * marked modified.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using BrideVik.EndPointAdapter;
using BrideVik.Settings;
using BrideVik.Shared.Portable;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
	public static class CoreServices
	{
		/// <summary>
		/// Set by Initialize and set back to null by Shutdown; while it is null,
		/// CreateGlobalSettingsManager builds a temporary instance instead.
		/// </summary>
		private static EnvironmentService m_EnvironmentService;
		/// <summary>
		/// Guards m_DataModifiedOn so that a read of the DateTime never overlaps a write from
		/// another thread.
		/// </summary>
		private static readonly object m_DataModifiedOnLock = new object();

		/// <summary>
		/// Returns default(DateTime) until RegisterDataModified has been called at least once.
		/// </summary>
		public static DateTime DataModifiedOn
		{
			get
			{
				lock (m_DataModifiedOnLock)
				{
					return m_DataModifiedOn;
				}
			}
		}

		/// <summary>
		/// Records local wall-clock time from DateTime.Now, not UTC.
		/// </summary>
		public static void RegisterDataModified()
		{
			lock (m_DataModifiedOnLock)
			{
				m_DataModifiedOn = DateTime.Now;
			}
		}

		private static ApplicationServiceCollection m_Applications;

		private static AccessControlService m_AccessControlService;
		private static WcfApplicationAccessListener m_ApplicationAccessListener;
		private static WcfApplicationAccessListenerRestarter m_ApplicationAccessListenerRestarter;
		private static WcfConfigurationListener m_ConfigurationListener;

		private static SettingsManager m_GlobalSettings;

		private static ServerAddressProvider m_ServerAddressProvider;
		private static EndPointAdapterService m_EndPointAdapterService;
		private static ServerIdentityPublisher m_ServerIdentityPublisher;
		private static CommunicationSetupManager m_CommunicationSetupManager;
		private static CommunicationSetupWatcher m_CommunicationSetupWatcher;

		private static ExternalIpAddressProvider m_ExternalIpAddressProvider;
		private static LoginManager m_LoginManager;
		private static ConnectivityManager m_ConnectivityManager;
		private static AppTracePersistenceManager m_AppTracePersistenceManager;
		private static LicenseStateManager m_LicenseStateManager;
		private static UserSessionListener m_UserSessionListener;
		private static CertificateManager m_CertificateManager;

		private static DateTime m_DataModifiedOn;

        /// <summary>
        /// Usable before Initialize, because a temporary EnvironmentService supplies the data
        /// directory when none exists yet. Each call returns a new SettingsManager bound to
        /// data/GlobalSettings.xml.
        /// </summary>
        public static SettingsManager CreateGlobalSettingsManager()
		{
			var environmentService = CoreServices.EnvironmentService ?? new EnvironmentService();
			var globalSettingsFilePath = Path.Combine(environmentService.DataDirectory, "GlobalSettings.xml");
			var globalSettings = new SettingsManager(globalSettingsFilePath);

			return globalSettings;
		}

        /// <summary>
        /// Order matters here: each constructor below receives services created above it, so moving
        /// a line above one of its dependencies would pass null.
        /// </summary>
        public static void Initialize(InitializationMode initializationMode)
		{
			m_EnvironmentService = new EnvironmentService();
            // Written before the settings load, so each start leaves a timestamped marker with its
            // mode even if a later step throws.
            WriteInitializeLogFile(m_EnvironmentService, initializationMode);
			m_GlobalSettings = CreateGlobalSettingsManager();
			// A null or empty URL leaves the client's default base address unchanged.
			string webServiceUrl = m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.WebServiceUrl);
			if (!string.IsNullOrEmpty(webServiceUrl))
				BrideVik.Web.ApiClient.WebServiceClientBase.DefaultBaseAddress = webServiceUrl;

			m_CommunicationSetupManager = new CommunicationSetupManager();

			m_ConnectivityManager = new ConnectivityManager(m_GlobalSettings);
			m_UserSessionListener = new UserSessionListener();

            // In this mode every field assigned below stays null, so the matching properties
            // return null.
            if (initializationMode == InitializationMode.CommunicationSetup)
                // applications don't need to continue
                return;
			
            // this seems to be the first time the global settings are loaded after a fresh installation
			if (string.IsNullOrEmpty(m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.ServerGuid)))
			{
				m_GlobalSettings.SetSettingValue<string>(ServiceSettings.General.ServerGuid, Guid.NewGuid().ToString());
				m_GlobalSettings.SetSettingValue<string>(ServiceSettings.General.ServerId, RandomIdGenerator.GetBase36(6));
				m_GlobalSettings.Save();
			}
			m_CertificateManager = new CertificateManager(m_GlobalSettings);

            // Started without being awaited, so Initialize does not wait for the state update; a
            // failure is only traced.
            Task.Run(() =>
			{
				try
				{
                    CommunicationSetupUtilities.UpdateStates(m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.CertificateGuid),
						m_GlobalSettings.GetSettingValue<int>(ServiceSettings.General.PortNumber));
				}
				catch(Exception e)
				{
					AppTracer.WriteLine(e);
				}
			});

            m_AppTracePersistenceManager = new AppTracePersistenceManager();

			m_LoginManager = new LoginManager(m_GlobalSettings, m_ConnectivityManager);
			m_ExternalIpAddressProvider = new ExternalIpAddressProvider(m_GlobalSettings, m_ConnectivityManager);
			m_ServerAddressProvider = new ServerAddressProvider(m_GlobalSettings, m_ExternalIpAddressProvider, m_ConnectivityManager);
			m_ApplicationAccessListener = new WcfApplicationAccessListener();
			// Reads the SettingsManager and LoginManager properties, which return m_GlobalSettings
			// and m_LoginManager as they were set above.
			m_ApplicationAccessListenerRestarter = new WcfApplicationAccessListenerRestarter(m_ApplicationAccessListener, SettingsManager, LoginManager, m_CertificateManager);
			m_ServerIdentityPublisher = new ServerIdentityPublisher(m_GlobalSettings, m_LoginManager, m_ConnectivityManager, m_ServerAddressProvider, m_ApplicationAccessListener, m_CertificateManager);

			m_EndPointAdapterService = new EndPointAdapterService(m_EnvironmentService.EndPointAdaptersDirectory, null);

			BrideVik.AssemblyResolver.AssemblyResolver.Initialize(m_EnvironmentService.AppDirectory);

            string autoRegistrationPassword = GetAutoRegistrationPasswordOrNull(m_EnvironmentService.DataDirectory);
			// Application configuration comes from config/Applications and application data goes
			// to data/Applications; the password is null when the file is absent or unreadable.
			m_Applications = new ApplicationServiceCollection(Path.Combine(m_EnvironmentService.ConfigDirectory, "Applications"), Path.Combine(m_EnvironmentService.DataDirectory, "Applications"), m_EndPointAdapterService, m_ServerIdentityPublisher, autoRegistrationPassword);
			m_LicenseStateManager = new LicenseStateManager(m_LoginManager, m_Applications, SettingsManager);
			// The collection and the license manager need each other, so the collection is built
			// first and receives the license manager afterwards through Initialize.
			m_Applications.Initialize(m_LicenseStateManager);
			m_AccessControlService = new AccessControlService(m_EnvironmentService.DataDirectory, m_Applications, m_LicenseStateManager);

            m_CommunicationSetupWatcher = new CommunicationSetupWatcher(m_GlobalSettings, m_CommunicationSetupManager, m_ExternalIpAddressProvider, m_ConnectivityManager, m_ApplicationAccessListenerRestarter, m_CertificateManager);

			int portNumber = m_GlobalSettings.GetSettingValue<int>(ServiceSettings.General.PortNumber);
			GatewayOperationMode operationMode = m_GlobalSettings.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
			string serverName = m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.ServerName);
			string serverPassword = m_GlobalSettings.GetSettingValue<string>(ServiceSettings.General.ServerPassword);
			// The listener starts only after every dependent service exists, using the port,
			// gateway mode, name, password and client certificate from the settings.
			m_ApplicationAccessListener.Start(portNumber, operationMode, serverName, serverPassword, m_CertificateManager.GetClientCertificate());

            // Only WindowsService mode opens the configuration listener; in Application mode
            // m_ConfigurationListener stays null, and Shutdown checks for that.
            if (initializationMode == InitializationMode.WindowsService)
            {
                m_ConfigurationListener = new WcfConfigurationListener();
                m_ConfigurationListener.Start();
            }
            Cleanup();
		}

        /// <summary>
        /// Runs at the end of a full start and deletes the log file in the application directory;
        /// any error, such as a locked file, is ignored.
        /// </summary>
        private static void Cleanup()
        {
            try
            {
                File.Delete(Path.Combine(EnvironmentService.AppDirectory, "Error.svclog"));
            }
            catch(Exception)
            {
            }
        }
		
		/// <summary>
		/// The lock serializes concurrent callers, and the finished flag makes later calls return
		/// at once. Watchers and listeners are disposed before the services they use, and each
		/// field is nulled after disposal. If a Dispose throws, the rest of the chain is skipped,
		/// the exception is traced, and the finally block still sets the flag, so no later call
		/// runs the chain again.
		/// </summary>
		public static void Shutdown()
		{
			lock (m_ShutdownLock)
			{
				if (m_IsShutDownFinished)
					return;

				try
				{
					// These two are only dropped, not disposed.
					m_EnvironmentService = null;
					m_AccessControlService = null;

					if(m_CommunicationSetupWatcher != null)
					{
						AppTracer.WriteLine("Disposing m_CommunicationSetupWatcher");
						m_CommunicationSetupWatcher.Dispose();
						m_CommunicationSetupWatcher = null;
					}
					
					if(m_ConfigurationListener != null)
					{
						AppTracer.WriteLine("Disposing m_ConfigurationListener");
						m_ConfigurationListener.Dispose();
						m_ConfigurationListener = null;
					}
					
					if(m_ApplicationAccessListenerRestarter != null)
					{
						AppTracer.WriteLine("Disposing m_ApplicationAccessListenerRestarter");
						m_ApplicationAccessListenerRestarter.Dispose();
						m_ApplicationAccessListenerRestarter = null;
					}

					if(m_ApplicationAccessListener != null)
					{
						AppTracer.WriteLine("Disposing m_ApplicationAccessListener");
						m_ApplicationAccessListener.Dispose();
						m_ApplicationAccessListener = null;
					}

					if(m_LicenseStateManager != null)
					{
						AppTracer.WriteLine("Disposing m_LicenseStateManager");
						m_LicenseStateManager.Dispose();
						m_LicenseStateManager = null;
					}

					if(m_Applications != null)
					{
						// Times the disposal of the applications and writes the elapsed
						// milliseconds to the trace.
						var tickStart = SharedUtilities.GetTickCount64();
						AppTracer.WriteLine("Disposing m_Applications");
						m_Applications.Dispose();
						m_Applications = null;
						AppTracer.WriteLine($"Disposing m_Applications took {SharedUtilities.GetTickCount64() - tickStart} ms");
					}
						
					if(m_ServerAddressProvider != null)
					{
						AppTracer.WriteLine("Disposing m_ServerAddressProvider");
						m_ServerAddressProvider.Dispose();
						m_ServerAddressProvider = null;
					}

					if(m_EndPointAdapterService != null)
					{
						AppTracer.WriteLine("Disposing m_EndPointAdapterService");
						m_EndPointAdapterService.Dispose();
						m_EndPointAdapterService = null;
					}

					if(m_ServerIdentityPublisher != null)
					{
						AppTracer.WriteLine("Disposing m_ServerIdentityPublisher");
						m_ServerIdentityPublisher.Dispose();
						m_ServerIdentityPublisher = null;
					}

					if(m_ExternalIpAddressProvider!=null)
					{
						AppTracer.WriteLine("Disposing m_ExternalIpAddressProvider");
						m_ExternalIpAddressProvider.Dispose();
						m_ExternalIpAddressProvider = null;
					}

					if(m_LoginManager != null)
					{
						AppTracer.WriteLine("Disposing m_LoginManager");
						m_LoginManager.Dispose();
						m_LoginManager = null;
					}

					if(m_LicenseStateManager != null)
					{
						AppTracer.WriteLine("Disposing m_LicenseStateManager");
						m_LicenseStateManager.Dispose();
						m_LicenseStateManager = null;
					}

					if(m_ConnectivityManager != null)
					{
						AppTracer.WriteLine("Disposing m_ConnectivityManager");
						m_ConnectivityManager.Dispose();
						m_ConnectivityManager = null;
					}

					if(m_CertificateManager != null)
					{
						m_CertificateManager.Dispose();
						m_CertificateManager = null;
					}

					if(m_AppTracePersistenceManager != null)
					{
						AppTracer.WriteLine("Disposing m_AppTracePersistenceManager");
						m_AppTracePersistenceManager.Dispose();
						m_AppTracePersistenceManager = null;
					}

					if(m_UserSessionListener != null)
					{
						AppTracer.WriteLine("Disposing m_UserSessionListener");
						m_UserSessionListener.Dispose();
						m_UserSessionListener = null;
					}
				}
				catch (Exception e)
				{
					AppTracer.WriteLine(e);
				}
				finally
				{
					m_IsShutDownFinished = true;
				}
			}
        }

        /// <summary>
        /// This property and those below return null before Initialize and after Shutdown; for
        /// services built past the early return, they also return null in CommunicationSetup mode.
        /// </summary>
        public static EnvironmentService EnvironmentService
		{
			get { return m_EnvironmentService; }
		}

        public static LoginManager LoginManager
		{
			get { return m_LoginManager; }
		}

        public static UserSessionListener UserSessionListener
		{
			get { return m_UserSessionListener; }
		}

		public static LicenseStateManager LicenseStateManager
		{
			get { return m_LicenseStateManager; }
		}

        public static AppTracePersistenceManager AppTracePersistenceManager
		{
			get { return m_AppTracePersistenceManager; }
		}

        public static ConnectivityManager ConnectivityManager
		{
			get { return m_ConnectivityManager; }
		}

        public static ServerIdentityPublisher ServerIdentityPublisher
		{
			get { return m_ServerIdentityPublisher; }
		}

		public static CertificateManager CertificateManager
		{
			get { return m_CertificateManager; }
		}

		public static ApplicationServiceCollection Applications
		{
			get { return m_Applications; }
		}

		public static EndPointAdapterService EndPointAdapterService
		{
			get { return m_EndPointAdapterService; }
		}

        public static ServerAddressProvider ServerAddressProvider
		{
			get { return m_ServerAddressProvider; }
		}

        public static AccessControlService AccessControlService
        {
            get
            {
                return m_AccessControlService;
            }
        }
        public static CommunicationSetupManager CommunicationSetupManager
        {
            get
            {
                return m_CommunicationSetupManager;
            }
        }

        public static WcfApplicationAccessListener ApplicationAccessListener
        {
            get
            {
                return m_ApplicationAccessListener;
            }
        }

        public static WcfApplicationAccessListenerRestarter ApplicationAccessListenerRestarter
        {
            get
            {
                return m_ApplicationAccessListenerRestarter;
            }
        }
        public static CommunicationSetupWatcher CommunicationSetupWatcher
        {
            get
            {
                return m_CommunicationSetupWatcher;
            }
        }

        /// <summary>
        /// Shutdown never clears m_GlobalSettings, so the settings stay available after shutdown.
        /// </summary>
        public static SettingsManager SettingsManager
		{
			get
			{
				return m_GlobalSettings;
			}
		}

		/// <summary>
		/// Returns the trimmed file contents, or null when the file is missing or reading fails;
		/// read errors are traced.
		/// </summary>
		private static string GetAutoRegistrationPasswordOrNull(string dataDirectory)
		{
			try
			{
				var filePath = Path.Combine(dataDirectory, "AutoRegistrationPassword.txt");
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath).Trim();
				}
			}
			catch (Exception e)
			{
				AppTracer.WriteLine(e);
			}

			return null;
		}

        /// <summary>
        /// Sets how far Initialize goes: CommunicationSetup returns early, WindowsService also
        /// starts the configuration listener, and Application does neither.
        /// </summary>
        public enum InitializationMode
        {
            WindowsService,
            Application,
            CommunicationSetup
        }
        /// <summary>
        /// Creates data/Start if needed and writes the mode name into a file named Start_ followed
        /// by the local date and time to the millisecond. Any failure is swallowed, so this marker
        /// can never stop startup.
        /// </summary>
        private static void WriteInitializeLogFile(EnvironmentService environmentService, InitializationMode initializationMode)
        {
            try
            {
                var now = DateTime.Now;
                var fileName = $"Start_{now:yyyyMMdd_HHmmss.fff}.txt";
                var directoryPath = Path.Combine(environmentService.DataDirectory, "Start");
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                File.WriteAllText(Path.Combine(directoryPath, fileName), initializationMode.ToString());
            }
            catch (Exception)
            {
                // never mind
            }
        }

        /// <summary>
        /// Builds a fresh EnvironmentService, so it works before Initialize and after Shutdown.
        /// </summary>
        internal static string GetLogsDirectory()
        {
            var environmentService = new EnvironmentService();
            return Path.Combine(environmentService.DataDirectory, "Logs");
        }

        private static readonly object m_ShutdownLock = new object();
        /// <summary>
        /// Set once in Shutdown's finally block and never reset.
        /// </summary>
        private static volatile bool m_IsShutDownFinished;
    }
}
