/*
 * Hosts the server as a Windows service and also works as a command-line tool. Main picks the mode
 * from its arguments: with none it runs under the service control manager, an internal
 * communication-setup command runs a single setup step, and switch arguments install, uninstall,
 * start or stop the service, clear data or run the service in-process. Service start and stop
 * requests pass through one worker thread that calls StartInternal or StopInternal, which bring
 * CoreServices up and down. Separately, the configuration service factory shares one
 * WcfConfigurationService among callers through a reference count, initializing CoreServices on
 * first use and shutting it down when the count returns to zero.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Configuration.Install;
using BrideVik.Admin;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup;
using BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.ApplicationServer.Interfaces;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using BrideVik.DiagnosisReport;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.LogStorage;
using BrideVik.SimpleAppTraceStorage;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core
{
	public class UnifiedEService : ServiceBase, IConfigurationServiceFactory
	{
		#region ServiceStatusManagement

		/// <summary>
		/// Win32 call that sets the thread's execution state, so Windows will not sleep while the
		/// flags are in force. It is used with the ES_ constants below.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern uint SetThreadExecutionState(uint esFlags);

		private const uint ES_SYSTEM_REQUIRED = 1;
		private const uint ES_DISPLAY_REQUIRED = 2;
		private const uint ES_USER_PRESENT = 4;
		private const uint ES_AWAYMODE_REQUIRED = 0x40;
		/// <summary>
		/// With ES_CONTINUOUS the requested state stays in force until it is changed by another
		/// call, rather than only resetting the idle timer once.
		/// </summary>
		private const uint ES_CONTINUOUS = 0x80000000;

		#endregion ServiceStatusManagement

		public const string ApplicationName = "Unified-E Service";
		
		/// <summary>
		/// Records whether the access listener was running when a Suspend event arrived, so that
		/// OnPowerEvent can start it again on resume.
		/// </summary>
		private bool m_IsListeningBeforeSuspend;

		private WcfConfigurationService m_ConfigurationService;
		/// <summary>
		/// Counts outstanding GetConfigurationService calls that returned a service. It is only
		/// changed under lock(this).
		/// </summary>
		private int m_ConfigurationServiceRefCount;

		#region Public Members

		public UnifiedEService()
		{
			ServiceName = ApplicationName;
		}

		[STAThread]
		public static int Main(string[] args)
		{
			// With no arguments the process was started by the service control manager. Exceptions
			// from Run are traced, and the exit code is still 0.
			if (!args.Any()) 
			{
				var service = new UnifiedEService();
				service.CanHandlePowerEvent = true;
				service.AutoLog = true;
				service.ServiceName = ApplicationName;
				try
				{
					Run(service);
				}
				catch (Exception e)
				{
					AppTracer.WriteLine(e);
				}
				
				return 0;
			}
			// An internal command initializes CoreServices in CommunicationSetup mode and runs one
			// administrator command with an optional second argument. Any exception leaves isOk
			// false, and the process then exits with code 1.
			if (args.Length >= 1 && CommunicationSetupUtilities.IsInternalCmd(args[0]))
			{
				bool isOk = false;
				try
				{
					CoreServices.Initialize(CoreServices.InitializationMode.CommunicationSetup);
					string cmd = CommunicationSetupUtilities.ExtractAdminCmd(args[0]);
					string para = args.Length > 1 ? args[1] : null;
					isOk = CommunicationSetupUtilities.ExecuteAdministratorCmd(CoreServices.ConnectivityManager, CoreServices.SettingsManager, cmd, para);
				}
				catch (Exception)
				{
				}
				if (!isOk)
				{
					Environment.Exit(1);
				}
				else
				{
					return 0;
				}
			}

			bool doCreateService = false;
			// The -s switch runs the service inside this process instead of through the service
			// control manager. Any other switch is handed to ExecuteAdminCommand, where exceptions
			// become exit code 1.
			if (AdminUtilities.IsSwitchCommand(args))
			{
				if (args[0].ToLowerInvariant() == "-s" || args[0].ToLowerInvariant() == "-S")
				{
					doCreateService = true;
				}
				else
				{
					try
					{
						return ExecuteAdminCommand(args);
					}
					catch (Exception e)
					{
						AppTracer.WriteLine(e);
						return 1;
					}
				}
			}

			if (doCreateService)
			{
				var service = new UnifiedEService();
				service.CanHandlePowerEvent = true;
				// OnStart only queues a Start request, so the actual startup runs on the worker
				// thread from QueueAsyncStartStop.
				service.OnStart(null);
			}
			// Arguments that are neither an internal command nor a switch also reach this point
			// and return 0 with nothing done.
			return 0;
		}

		private static int ExecuteAdminCommand(string[] args)
		{
			// Without elevation, the same command line is relaunched elevated. A successful
			// relaunch returns 0 here; otherwise a message box reports the failure and the method
			// returns 1.
			if (!AdminUtilities.IsRunningAsAdministratorOrLocalSystem())
			{
				if (AdminUtilities.TryAdministratorRestart(AdminUtilities.GetCommandLineArgs(false)))
				{
					return 0;
				}
				MessageBox.Show("It seems you do not have administrator privileges. Command execution not possible.", ApplicationName);
				return 1;
			}
			bool isServiceInstalled = UnifiedEServiceManager.IsServiceInstalled;
			bool isSilent = false;
			try
			{
				// Substring(1) drops the leading switch character, so "/silent" or "-silent" as
				// the second argument suppresses message boxes. A too-short argument throws, and
				// the exception leaves isSilent false.
				isSilent = args.Length > 1 ? args[1].Substring(1).ToLowerInvariant() == "silent" : false;
			}
			catch (Exception)
			{
			}

			switch (args[0].Substring(1).ToLowerInvariant())
			{
				case "i":
				case "install":
				case "installsetup":
					// The "setup" variants always run silently, whatever the second argument says.
					if (args[0].Substring(1).ToLowerInvariant() == "installsetup")
					{
						isSilent = true;
					}

					var argMatch = true;
					var isInstalled = true;
					// An existing installation is removed first. WMI finds the registered service
					// by name to get its executable path, the quotes around that path are
					// stripped, the service is stopped, and that executable is uninstalled,
					// falling back to UninstallMe if that fails.
					if (isServiceInstalled)
					{
						string runningExePath = null;
						using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service"))
						{
							foreach (ManagementObject queryObj in searcher.Get())
							{
								if ((string)queryObj["Name"] == ApplicationName)
								{
									var serviceProgramPath = (string)queryObj["PathName"];
									if (serviceProgramPath != null)
									{
										serviceProgramPath = serviceProgramPath.Trim('"');
									}
									runningExePath = serviceProgramPath;
									break;
								}
							}
						}
						if (!String.IsNullOrEmpty(runningExePath))
						{
							if (argMatch)
							{
								var isStopped = false;
								try
								{
									using (var manager = new UnifiedEServiceManager())
									{
										if (manager.IsServiceRunning)
										{
											manager.StopService();
										}
									}
									using (var manager = new UnifiedEServiceManager())
									{
										isStopped = manager.IsServiceStopped;
									}
								}
								catch (Exception ex)
								{
									if (!isSilent)
									{
										MessageBox.Show("Error while stopping service: " + ex.Message, ApplicationName);
									}
								}
								if (!isStopped)
								{
									if (!isSilent)
									{
										MessageBox.Show("Service could not be stopped", ApplicationName);
									}
								}
								runningExePath = runningExePath.Replace("\"", string.Empty).Trim();
								if (!SelfInstaller.Uninstall(runningExePath))
								{
									SelfInstaller.UninstallMe();
								}
							}
						}
					}
					if (argMatch)
					{
						// If the service is still registered after the uninstall step, the
						// reinstall is abandoned with exit code 1.
						isServiceInstalled = UnifiedEServiceManager.IsServiceInstalled;
						if (isServiceInstalled)
						{
							if (!isSilent)
							{
								MessageBox.Show("Errors while uninstalling the service.", ApplicationName);
							}
							return 1;
						}
						isInstalled = SelfInstaller.InstallMe();
					}
					// After a successful install, the service account is configured from the
					// global settings and the service is started.
					if (isInstalled)
					{
						LoginService();
						using (var manager = new UnifiedEServiceManager())
						{
							manager.EnsureServiceRunning();
						}
					}
					// The exit code is 0 whether or not the install succeeded; the result appears
					// only in the message.
					var msg = !isInstalled ? "Install failed." : "Install succeeded.";
					if (!isSilent)
					{
						MessageBox.Show(msg, ApplicationName);
					}

					return 0;

				case "u":
				case "uninstall":
				case "uninstallsetup":

					if (args[0].Substring(1).ToLowerInvariant() == "uninstallsetup")
					{
						isSilent = true;
					}

					if (!isServiceInstalled)
					{
						if (!isSilent)
						{
							MessageBox.Show("Service not installed. Uninstall not possible.", ApplicationName);
						}
						return 1;
					}
					// A failure to stop only produces a message. The uninstall below runs in
					// either case.
					var isStopped2 = false;
					try
					{
						using (var manager = new UnifiedEServiceManager())
						{
							if (manager.IsServiceRunning)
							{
								manager.StopService();
							}
						}
						using (var manager = new UnifiedEServiceManager())
						{
							isStopped2 = manager.IsServiceStopped;
						}
					}
					catch (Exception ex)
					{
						if (!isSilent)
						{
							MessageBox.Show("Error while stopping service: " + ex.Message, ApplicationName);
						}
					}
					if (!isStopped2)
					{
						if (!isSilent)
						{
							MessageBox.Show("Service could not be stopped", ApplicationName);
						}
					}
					// UninstallMe's result only decides the message; the exit code stays 0.
					msg = !SelfInstaller.UninstallMe() ? "Uninstall failed." : "Uninstall succeeded.";
					if (!isSilent)
					{
						MessageBox.Show(msg, ApplicationName);
					}
					return 0;

				case "start":
					using (var manager = new UnifiedEServiceManager())
					{
						if (!UnifiedEServiceManager.IsServiceInstalled)
						{
							if (!isSilent)
							{
								MessageBox.Show("Can't start the service because it is not installed.", ApplicationName);
							}
							return 1;
						}
						manager.EnsureServiceRunning();
					}
					return 0;

				case "stop":
					using (var manager = new UnifiedEServiceManager())
					{
						if (!UnifiedEServiceManager.IsServiceInstalled)
						{
							if (!isSilent)
							{
								MessageBox.Show("Can't stop the service because it is not installed.", ApplicationName);
							}
							return 1;
						}
						manager.StopService();
					}
					return 0;

				case "uninstalldata":
					ClearApplicationData();
					return 0;

				case "uninstallcommunication":
					UninstallCommunication();
					return 0;
			}
			// An unrecognized switch gives exit code 1.
			return 1;
		}

		/// <summary>
		/// Reads the service account type, user name and domain from the global settings and
		/// applies them to the installed service. Any failure is swallowed, so the install still
		/// reports success.
		/// </summary>
		private static void LoginService()
		{
			try
			{
				SettingsManager globalSettingsManager = CoreServices.CreateGlobalSettingsManager();
				WindowsServiceLoginUtilitites.SetServiceAccountSettings(
					new ServiceAccountSettings()
						{
							ServiceAccountType =
								globalSettingsManager.GetSettingValue<ServiceAccountType>(
									ServiceSettings.ServiceAccount.ServiceAccountType),
							UserName =
								globalSettingsManager.GetSettingValue<string>(ServiceSettings.ServiceAccount.UserName),
							Domain = globalSettingsManager.GetSettingValue<string>(ServiceSettings.ServiceAccount.Domain)
						});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Passes every CommunicationSetupType value with the Uninstall action to undo all
		/// communication setups on the configured port. CoreServices is shut down in every case,
		/// and exceptions still propagate to the caller.
		/// </summary>
		private static void UninstallCommunication()
		{
			try
			{
				CoreServices.Initialize(CoreServices.InitializationMode.CommunicationSetup);
				var portNumber = CoreServices.SettingsManager.GetSettingValue<int>(ServiceSettings.General.PortNumber);
				var gatewayOperationMode = CoreServices.SettingsManager.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode);
				var cerificateGuid = CoreServices.SettingsManager.GetSettingValue<string>(ServiceSettings.General.CertificateGuid);
				CommunicationSetupUtilities.ExcecuteCommunicationSetups(CoreServices.ConnectivityManager, portNumber, null, gatewayOperationMode, cerificateGuid, 0, 0, Enum.GetValues(typeof(CommunicationSetupType)).Cast<CommunicationSetupType>().ToArray(), CommunicationSetupActionType.Uninstall);
			}
			finally
			{
				CoreServices.Shutdown();
			}
		}

		/// <summary>
		/// Recursively deletes the common application data directory. A new EnvironmentService is
		/// used when CoreServices has none, as happens when no initialization ran in this process.
		/// Errors are swallowed.
		/// </summary>
		private static void ClearApplicationData()
		{
			try
			{
				var environmentService = CoreServices.EnvironmentService ?? new EnvironmentService();
				if (Directory.Exists(environmentService.CommonApplicationDataDirectory))
				{
					Directory.Delete(environmentService.CommonApplicationDataDirectory, true);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The first successful call sets up tracing and CoreServices in Application mode, keeps
		/// the system awake, and creates the service. Each later call reuses the same instance. For
		/// example, two calls give a count of 2, and a failed creation returns null without
		/// counting.
		/// </summary>
		object IConfigurationServiceFactory.GetConfigurationService()
		{
			lock (this)
			{
				if (m_ConfigurationService == null)
				{
					try
					{
						CreateTraceListener();
						CoreServices.Initialize(CoreServices.InitializationMode.Application);
						SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_AWAYMODE_REQUIRED);
						m_ConfigurationService = new WcfConfigurationService();
					}
					catch (Exception e)
					{
						AppTracer.WriteLine(e);
						MessageBox.Show(e.Message);
						return null;
					}
				}
				if (m_ConfigurationService != null)
				{
					m_ConfigurationServiceRefCount++;
				}
				return m_ConfigurationService;
			}
		}

		/// <summary>
		/// Each release lowers the count. When it reaches 0, for example after the second of two
		/// releases, the service is dropped and CoreServices is shut down, so the next Get
		/// initializes everything again.
		/// </summary>
		void IConfigurationServiceFactory.ReleaseConfigurationService()
		{
			lock (this)
			{
				if (m_ConfigurationService != null)
				{
					m_ConfigurationServiceRefCount--;
				}
				if (m_ConfigurationServiceRefCount == 0)
				{
					m_ConfigurationService = null;
					CoreServices.Shutdown();
				}
			}
		}

		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			AppTracer.WriteLine("powerStatus = " + powerStatus.ToString());
			// Returning false for QuerySuspend asks Windows to refuse the suspend request.
			if (powerStatus == PowerBroadcastStatus.QuerySuspend)
			{
				return false;
			}
			// Before suspend, traces are saved and the listener's running state is recorded before
			// it is stopped, since Stop would otherwise lose that information.
			if (powerStatus == PowerBroadcastStatus.Suspend)
			{
				CoreServices.AppTracePersistenceManager.Save();
				m_IsListeningBeforeSuspend = CoreServices.ApplicationAccessListener.IsRunning;
				CoreServices.ApplicationAccessListener.Stop();
			}
			if (powerStatus.HasFlag(PowerBroadcastStatus.ResumeSuspend) || powerStatus.HasFlag(PowerBroadcastStatus.ResumeCritical) || powerStatus.HasFlag(PowerBroadcastStatus.ResumeAutomatic))
			{
				// A listener stopped at suspend is started again, since a restart leaves a stopped listener stopped.
				if (m_IsListeningBeforeSuspend)
				{
					m_IsListeningBeforeSuspend = false;
					var settings = CoreServices.SettingsManager;
					CoreServices.ApplicationAccessListener.Start(settings.GetSettingValue<int>(ServiceSettings.General.PortNumber), settings.GetSettingValue<GatewayOperationMode>(ServiceSettings.General.GatewayOperationMode),
						settings.GetSettingValue<string>(ServiceSettings.General.ServerName), settings.GetSettingValue<string>(ServiceSettings.General.ServerPassword), CoreServices.CertificateManager.GetClientCertificate());
				}
				CoreServices.ApplicationAccessListenerRestarter.Restart(false, false, false);
			}
			// The base implementation supplies the result for every status except QuerySuspend.
			return base.OnPowerEvent(powerStatus);
		}

		#endregion Public Members

		#region Protected Members

		protected override void OnStart(string[] args)
		{
			base.OnStart(args);
			QueueAsyncStartStop(AsyncRequestType.Start);
		}

		/// <summary>
		/// This static flag is set before the work runs, so a failed pre-initialization is not
		/// retried by a later start.
		/// </summary>
		private static bool m_Initialized = false;

		/// <summary>
		/// Sets up tracing and unhandled-exception reporting once per process. A failure is written
		/// to the Windows event log and rethrown, so it escapes StartInternal.
		/// </summary>
		private static void PreInitialize()
		{
			if (!m_Initialized)
			{
				m_Initialized = true;
				try
				{
					CreateTraceListener();
					DiagnosisHelper.ReportUnhandledAppDomainExceptions(null, "Unified-E App Server", true);
					CheckExeConfiguration();

					AppTracer.WriteLine("Finished");
					AppTraceListener.Instance.Save();
				}
				catch (Exception e)
				{
					WriteEventLog("Error whie pre-initializing: " + e);
					throw;
				}
			}
		}

		private static void CheckExeConfiguration() 
		{
		}

		/// <summary>
		/// Creates the event source under the Application log on first use, which needs
		/// administrator rights, and then writes the entry with event id 1.
		/// </summary>
		private static void WriteEventLog(string message, EventLogEntryType type = EventLogEntryType.Information)
		{
			string eventSource = ApplicationName;
			string eventLog = "Application";
			if (!EventLog.SourceExists(eventSource))
			{
				EventLog.CreateEventSource(eventSource, eventLog);
			}
			EventLog.WriteEntry(eventSource, message, EventLogEntryType.Information, 1);
		}

		protected override void OnStop()
		{
			AppTracer.WriteLine("Begin");
			// Waits at most 10 seconds for the worker to finish shutting down. After that, the
			// stop continues even if CoreServices.Shutdown is still running.
			QueueAsyncStartStop(AsyncRequestType.Stop).Join(10000);
			DiagnosisHelper.DetachListening();
			try
			{
				base.OnStop();
			}
			catch (Exception e)
			{
				AppTracer.WriteLine(e);
			}
		}

		protected override void OnShutdown()
		{
			AppTracer.WriteLine("Begin");
			base.OnShutdown();
			AppTracer.WriteLine("End");
		}

		#endregion Protected Members


		private static void CreateTraceListener()
		{
			// An AppTraceListener that is already registered is removed before a new one is
			// created for the logs directory. This matters because both PreInitialize and
			// GetConfigurationService call this method.
			var oldListener = System.Diagnostics.Trace.Listeners.OfType<AppTraceListener>().FirstOrDefault();
			if (oldListener != null)
			{
				System.Diagnostics.Trace.Listeners.Remove(oldListener);
			}

			AppTraceListener.Create(CoreServices.GetLogsDirectory(), typeof(LogStorage.LogStorage));

			TryMigrateOldTraceFile();
		}

		/// <summary>
		/// Moves entries from an old XML trace file in the data directory into the current
		/// listener, skipping Debug entries and keeping their timestamps. The file is deleted even
		/// when loading fails, so an unreadable file is discarded. Every exception is swallowed.
		/// </summary>
		private static void TryMigrateOldTraceFile()
		{
			try
			{
				var environmentService = new EnvironmentService();
				var path = AppTracePersistence.GetFullPath(environmentService.DataDirectory, TraceFileType.Xml);
				if (!File.Exists(path))
				{
					return;
				}
				List<AppTraceEntry> list = null;
				var isErr = false;
				try
				{
					list = AppTracePersistence.Load(environmentService.DataDirectory);
				}
				catch (Exception e)
				{
					AppTracer.WriteLine(e);
					isErr = true;
				}
				if (!isErr)
				{
					if (list != null)
					{
						for (var i = 0; i < list.Count; i++)
						{
							var item = list[i];
							if(item.TraceCategory != AppTraceCategoryId.Debug)
							{
								AppTraceListener.Instance.AddEntry(item.Message, item.TraceCategory, item.Group, item.SubGroup, item.TimeStamp);
							}
						}
					}
				}
				AppTraceListener.Instance.Save();
				File.Delete(path);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the DiagnosisReports folder under the common application data directory.
		/// </summary>
		private static string GetErrorReportDirectory()
		{
			var environmentService = new EnvironmentService();
			return Path.Combine(environmentService.CommonApplicationDataDirectory, "DiagnosisReports");
		}

		public enum AsyncRequestType
		{
			None,
			Start,
			Stop,
		}
		private AsyncRequestType m_PendingAsyncRequest;
		private System.Threading.Thread m_AsyncThread;
		/// <summary>
		/// Only the latest request is kept. If Start and then Stop arrive before the worker reads
		/// them, only Stop runs. A worker thread is created only when none is active, and the
		/// method returns the thread that will handle the request.
		/// </summary>
		private System.Threading.Thread QueueAsyncStartStop(AsyncRequestType request)
		{
			System.Threading.Thread thread;
			lock(this)
			{
				m_PendingAsyncRequest = request;
				if (m_AsyncThread == null)
				{
					m_AsyncThread = new System.Threading.Thread(ExcecuteStartStop);
					m_AsyncThread.Start();
				}
				thread = m_AsyncThread;
			}
			return thread;
		}

		/// <summary>
		/// Each pass takes the pending request and clears it under the lock. When nothing is
		/// pending, the thread clears m_AsyncThread while still holding the lock and exits, so the
		/// next queued request starts a new thread. The m_IsRunning checks make repeated Start or
		/// Stop requests do nothing.
		/// </summary>
		private void ExcecuteStartStop()
		{
			for (;;)
			{
				AsyncRequestType request;
				lock(this)
				{
					request = m_PendingAsyncRequest;
					m_PendingAsyncRequest = AsyncRequestType.None;
					if (request == AsyncRequestType.None)
					{
						m_AsyncThread = null;
						return;
					}
				}
				if (request == AsyncRequestType.Start)
				{
					if (!m_IsRunning)
					{
						StartInternal();
					}
				}
				else if (request == AsyncRequestType.Stop)
				{
					if (m_IsRunning)
					{
						StopInternal();
					}
				}
				else
				{
					break;
				}
			}
			throw new NotSupportedException();
		}

		private bool m_IsRunning;

		/// <summary>
		/// A failure in CoreServices.Initialize is traced and produces a diagnosis report, but
		/// m_IsRunning is still set. That way a later Stop request still calls
		/// CoreServices.Shutdown.
		/// </summary>
		private void StartInternal()
		{
			LogServiceStarting();
			PreInitialize();
			try
			{
				PowerManagement.EnableSystemRequired("Unified-E Service is communicating with devices and monitoring for alarms.");
			}
			catch (Exception e)
			{
				AppTracer.WriteLine(e);
			}
			try
			{
				CoreServices.Initialize(CoreServices.InitializationMode.WindowsService);
			}
			catch (Exception e)
			{
				AppTracer.WriteLine("Error in CoreServices.Initialize");
				AppTracer.WriteLine(e);

				DiagnosisHelper.CreateDiagnosisReports(null);
			}
			CoreServices.AppTracePersistenceManager.Save();
			m_IsRunning = true;
			AppTracer.WriteLine("End");
		}

		private void StopInternal()
		{
			// The flag is cleared before shutting down, so a Start queued afterwards is carried
			// out.
			m_IsRunning = false;
			AppTracer.WriteLine("Before shutdown");
			CoreServices.Shutdown();
		}

		/// <summary>
		/// Overwrites StartInfo.txt in the logs directory with this process's command line and
		/// writes a start entry to the event log. Each step ignores its own errors.
		/// </summary>
		private void LogServiceStarting()
		{
			try
			{
				File.WriteAllText(System.IO.Path.Combine(CoreServices.GetLogsDirectory(), "StartInfo.txt"),
					Environment.CommandLine);
			}
			catch (Exception)
			{
			}
			try
			{
				WriteEventLog("Starting Unified-E Service");
			}
			catch (Exception)
			{
			}
		}
	}
}

namespace BrideVik.ApplicationServer.Core.WcfServices
{
	/// <summary>
	/// Answered with its HTTP status and text by DetailedWebFaultErrorHandler (Mono has no WebFaultException).
	/// </summary>
	public class DetailedWebFaultException : FaultException<string>
	{
		/// <summary>
		/// The error text is passed to the base class as both the fault detail and the fault
		/// reason.
		/// </summary>
		public DetailedWebFaultException(string errorText, HttpStatusCode statusCode)
			: base(errorText, errorText)
		{
			StatusCode = statusCode;
		}

		public HttpStatusCode StatusCode { get; }
	}
}
