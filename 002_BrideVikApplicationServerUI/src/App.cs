/*
 * Hosts a WPF tray application that manages a Windows service's configuration. It reaches that
 * configuration in one of two ways: over named-pipe channels to the running service, or through a
 * configuration object loaded in-process from the Core executable. Main sets up tracing, settings
 * and texts, runs the App, and once the message loop ends it either restarts the program or
 * launches a setup. OnStartup either runs a single admin command, or calls Initialize to enforce
 * one instance through a named semaphore, obtain the services, and start the tray listener, the
 * status provider and a background loop that reopens the window when another instance signals. The
 * static service fields are shared under one lock and revalidated on every property read, a
 * keep-alive timer exercises them every 30 seconds, and OnExit releases everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Globalization;
using BrideVik.Admin;
using BrideVik.AssemblyResolver;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Settings;
using System.Threading;
using BrideVik.Web.ApiClient;
using BrideVik.DiagnosisReport;
using BrideVik.TaskExecution;
using BrideVik.FeedbackWindow;
using System.ServiceProcess;
using BrideVik.ApplicationServer.UI;

namespace BrideVik.ApplicationServer.UI
{
    public class App : Application
    {
        #region ApplicationGuid

        public static Guid ApplicationGuid = new Guid("{7BA9C715-F697-4FC3-8B93-2353A4379595}");

        #endregion // ApplicationGuid
        #region Members

        public const string ApplicationName = "Unified-E App Manager";
        public const string ApplicationShortName = "AppManager";
        /// <summary>
        /// In channel mode these hold proxies from CreateChannel; in-process both hold the same
        /// factory object cast to each interface. ShowWindow and EnsureServicesAccessible replace
        /// them, and OnExit clears them.
        /// </summary>
        private static IApplicationConfigurationService m_ApplicationConfigurationService;
        private static ICommonConfigurationService m_CommonConfigurationService;
        /// <summary>
        /// Created on the first in-process GetServices and then reused, so exit and window close
        /// can release its configuration service.
        /// </summary>
        private static IConfigurationServiceFactory m_ConfigurationServiceFactory;
        /// <summary>
        /// Guards the two service fields, channel creation and channel closing. Monitor locks are
        /// re-entrant, so CreateChannel and CloseChannel can run inside a property getter's lock on
        /// the same thread.
        /// </summary>
        private static object m_ServicesLockObject = new object();
        /// <summary>
        /// Set only after Initialize succeeds. Until then ShowWaitWindow may show the wait dialog,
        /// and ShowWindow(true) refuses to open a window.
        /// </summary>
        private static bool m_IsStartupFinished;
        /// <summary>
        /// Set in OnExit before the semaphore is released, so the WaitForOpen loop sees it on
        /// waking and stops instead of reopening the window.
        /// </summary>
        private static bool m_IsShuttingDown;
        private bool m_IsAdminCommandInstance;
        private System.Windows.Threading.DispatcherTimer m_KeepAliveTimer;
        private static App m_Current;
        private TrayIconListener m_TrayIconListener;
        /// <summary>
        /// Holds the negation of StartupParameters.IsAppMode, as passed by OnStartup. True selects
        /// named-pipe channels to the running service; false selects the in-process configuration
        /// object.
        /// </summary>
        private bool m_CommunicateWithService;
        private bool m_TrayIconOnlyStarted;
        /// <summary>
        /// Nonzero after a failed Initialize or an admin command. For normal instances, OnExit
        /// reports it as the exit code and skips all resource release.
        /// </summary>
        private int m_InitExitCode;
        private Window m_WaitWindow;
        /// <summary>
        /// Named semaphore with count 0 and maximum 1, shared by every instance of the same
        /// executable file name. A second instance releases it to ask the first one to show its
        /// window.
        /// </summary>
        private System.Threading.Semaphore m_AppSemaphore;
        /// <summary>
        /// True while EnsureServicesAccessible closes the window and shows its final message, so
        /// property reads made meanwhile skip the accessibility check.
        /// </summary>
        private static bool m_IsCloseMessageShown;

        #endregion // Members
        #region Properties

        /// <summary>
        /// Created once by the first ShowWindow that finds an adapters directory, and disposed in
        /// OnExit.
        /// </summary>
        internal static BrideVik.EndPointAdapter.EndPointAdapterService EndPointAdapterService { get; private set; }

        /// <summary>
        /// Created in Initialize, started after the window is shown, and disposed in OnExit.
        /// </summary>
        internal static ServerStatusProvider ServerStatusProvider { get; private set; }

        internal static ITextService TextService { get; private set; }

        internal static BrideVik.Settings.SettingsManager SettingsManager { get; private set; }

        internal static string DataPath { get; private set; }

        /// <summary>
        /// On exit this makes StopServiceIfRequested stop the service; in service mode it also
        /// makes Main stop the service and relaunch this executable.
        /// </summary>
        public static bool IsRestartRequested { get; internal set; }

        /// <summary>
        /// When set, Main runs this setup after Run returns, but only if the service is stopped.
        /// </summary>
        public static string SetupFileToRun { get; internal set; }

        public static App CurrentApp
        {
            get { return m_Current; }
        }

        public static bool IsExitForced { get; set; }

        public static bool IsServiceShutdownForced { get; set; }

        public static StartupParameters StartupParameters { get; private set; }

        /// <summary>
        /// Equals StartupParameters.IsAppMode because OnStartup negates the flag and this property
        /// negates it again. True means the configuration object lives in-process rather than
        /// behind pipes.
        /// </summary>
        public bool IsAppMode
        {
            get { return !m_CommunicateWithService; }
        }

        /// <summary>
        /// Each read revalidates the channels under the lock and may reconnect or start shutdown. A
        /// later read can therefore return a different proxy, or null after a failed reconnect.
        /// </summary>
        public static IApplicationConfigurationService ApplicationConfigurationService
        {
            get
            {
                lock (m_ServicesLockObject)
                {
                    EnsureServicesAccessible();
                    return m_ApplicationConfigurationService;
                }
            }
        }

        public static bool IsAsyncOperationRunning { get; set; }

        public static ICommonConfigurationService CommonConfigurationService
        {
            get
            {
                lock (m_ServicesLockObject)
                {
                    EnsureServicesAccessible();
                    return m_CommonConfigurationService;
                }
            }
        }

        #endregion // Properties
        #region Methods

        #region Application startup/shutdown

        /// <summary>
        /// WPF requires an STA thread. Returns 1 when a pending setup is cancelled because the
        /// service still runs, 0 after launching the setup, and Environment.ExitCode otherwise.
        /// </summary>
        [STAThread()]
        public static int Main(string[] args)
        {
            StartupParameters = new StartupParameters();
            if (!String.IsNullOrEmpty(StartupParameters.WebServiceUrl))
            {
                WebServiceClientBase.DefaultBaseAddress = StartupParameters.WebServiceUrl;
            }

            // DataPath is the machine-wide common application data folder plus the application
            // name. Tracing, Settings.xml and the uninstalldata admin command all use it.
            DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName);
            AppTraceListener.Create(DataPath);
            DiagnosisHelper.ReportUnhandledAppDomainExceptions(null, App.ApplicationName, true);

            var settingsFile = System.IO.Path.Combine(DataPath, "Settings.xml");
            SettingsManager = new BrideVik.Settings.SettingsManager(settingsFile);

            // Shared UI texts come first, followed by this assembly's embedded German and English
            // resources. The active language is the saved LanguageId setting.
            List<TextLanguageSource> textLanguageSources = new List<TextLanguageSource>();
            textLanguageSources.AddRange(UIUtilities.GetTextLanguageSources());
            textLanguageSources.Add(new TextLanguageSource(TextLanguages.German, @"_TextService.ApplicationServer-UI-de-de.xml", TextLanguageSourceType.EmbeddedResource, Assembly.GetExecutingAssembly()));
            textLanguageSources.Add(new TextLanguageSource(TextLanguages.English, @"_TextService.ApplicationServer-UI-en-us.xml", TextLanguageSourceType.EmbeddedResource, Assembly.GetExecutingAssembly()));
            // Created as the UI instance, which the screens read through TextService.UiInstance.
            TextService = new TextService(new SpecificTextServiceSupport(), textLanguageSources, SettingsManager.GetSettingValue<string>(UiSettings.General.LanguageId), true);

            // Run blocks until Shutdown ends the dispatcher loop, so the code below runs only
            // after OnExit has torn down the window, tray icon and services.
            m_Current = new App();
            m_Current.Run();

            // A restart in service mode first stops the service, so the relaunched copy finds it
            // stopped and GetServices starts it again. A failure to stop is ignored and the
            // relaunch still happens.
            if (IsRestartRequested && !m_Current.IsAppMode)
            {
                try
                {
                    StopService();
                }
                catch (Exception)
                {
                }

                System.Diagnostics.Process.Start(typeof(App).Assembly.Location);
            }

            // A pending setup runs only while the service is stopped; otherwise the update is
            // cancelled with a message and exit code 1.
            if (!string.IsNullOrEmpty(SetupFileToRun))
            {
                using (var serviceManager = new UnifiedEServiceManager())
                {
                    if (!serviceManager.IsServiceStopped)
                    {
                        ApplicationUpdater.ShowUpdateCanceledMessageBox();
                        return 1;
                    }
                }
                ApplicationUpdater.RunSetup(SetupFileToRun);
                return 0;
            }

            return Environment.ExitCode;
        }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            AppTracer.WriteLine("Entering");
            // Explicit shutdown mode keeps the process alive with only the tray icon after the
            // main window closes, so every exit has to go through Shutdown.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            SharedControlUtilities.SetBestRenderingMode(false);
            base.OnStartup(e);

            bool communicateWithService = StartupParameters.IsAppMode;
            if (StartupParameters.NoWindow)
            {
                m_TrayIconOnlyStarted = true;
            }

            // An admin command instance does no initialization. The work is queued to the
            // dispatcher so it runs once Run has started the message loop, and Shutdown then ends
            // the process with the command's result.
            if (!string.IsNullOrEmpty(StartupParameters.AdminCommand))
            {
                m_Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    m_IsAdminCommandInstance = true;
                    int adminCommandExitCode;
                    try
                    {
                        adminCommandExitCode = ExecuteAdminCommand(StartupParameters.AdminCommand);
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                        adminCommandExitCode = 1;
                    }

                    m_InitExitCode = adminCommandExitCode;
                    Shutdown();
                }));
                return;
            }

            //  Initialize parts
            int initExitCode = Initialize(!communicateWithService, !communicateWithService && m_TrayIconOnlyStarted);
            // The wait window is closed whether or not initialization succeeded, so neither a
            // failure message nor an exit leaves it behind.
            HideWaitWindow();
            // Exit code 2 means another instance was found; 1 means the services or the window
            // could not be set up.
            if (initExitCode != 0)
            {
                m_InitExitCode = initExitCode;
                this.Shutdown();
                return;
            }

            m_IsStartupFinished = true;
            StartKeepAliveTimer();
        }

        /// <summary>
        /// Ending the Windows session triggers a normal shutdown, so OnExit runs its cleanup; the
        /// session end is never cancelled.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            App.Current.Shutdown();
            e.Cancel = false;
            base.OnSessionEnding(e);
        }

        /// <summary>
        /// The wait window runs on its own dispatcher thread. It is closed by shutting that
        /// dispatcher down from within itself rather than by touching the window from this thread.
        /// The field is cleared at once, so repeated calls do nothing.
        /// </summary>
        private void HideWaitWindow()
        {
            if (m_WaitWindow != null)
            {
                var wnd = m_WaitWindow;
                wnd.Dispatcher.BeginInvoke((Action)(() =>
                {
                    wnd.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
                }));
                m_WaitWindow = null;
            }
        }

        private void ShowWaitWindow()
        {
            if (m_IsStartupFinished) //  do not launch the wait window if app manager is already started
                return;
            // Only one wait window is created. It runs on its own thread so it stays responsive
            // while this thread blocks starting the service.
            if (m_WaitWindow == null)
            {
                m_WaitWindow = TaskExecutionDialog.ShowInOwnThread(TextService.GetInvariantText(App.ApplicationName),
                    TextService.GetText("MainWindow.StartingApplication"), null, CloseButtonType.Cancel, true);
            }
        }

        private int Initialize(bool communicateWithService, bool trayIconOnly)
        {
            AppTracer.WriteLine(string.Format(CultureInfo.InvariantCulture, "communicateWithService ={0}; trayIconOnly={1}", communicateWithService, trayIconOnly));

            m_CommunicateWithService = communicateWithService;

            bool isNew;
            // The name comes from the entry executable's file name, so copies of the same file
            // share it regardless of folder; for example App.exe gives App.exe_StartupSemaphore.
            // Without a Global prefix the name is scoped to the user's session.
            string sem = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "_StartupSemaphore";
            m_AppSemaphore = new System.Threading.Semaphore(0, 1, sem, out isNew);
            // An existing semaphore means another instance is running. Releasing it raises the
            // count from 0 to 1, which wakes that instance's WaitForOpen loop so it brings its
            // window forward.
            if (!isNew)
            {
                try
                {
                    m_AppSemaphore.Release();
                }
                catch (SemaphoreFullException)
                {
                    // Reaching here means the count is already 1 because the other instance has
                    // not consumed an earlier signal. This instance then only restores its own
                    // minimized main window, if it has one.
                    try
                    {
                        if (Application.Current.MainWindow != null && Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // After two seconds, any count still unconsumed is taken back so a stale signal
                // cannot reopen the window later. This instance then exits with code 2.
                System.Threading.Thread.Sleep(2000);
                try
                {
                    m_AppSemaphore.WaitOne(0);
                }
                catch (Exception)
                {
                }

                return 2;
            }

            // In the in-process mode, the user is offered to stop a running service. IsExitForced
            // is set for the call so that StopServiceIfRequested neither returns early in tray
            // mode nor skips its question. The caller's value is restored afterwards.
            if (!communicateWithService)
            {
                using (var serviceManager = new UnifiedEServiceManager())
                {
                    if (serviceManager.IsServiceRunning)
                    {
                        //  Ask for stopping service
                        bool isExitForced = IsExitForced;
                        IsExitForced = true;
                        StopServiceIfRequested(m_TrayIconOnlyStarted);
                        IsExitForced = isExitForced;
                    }
                }
            }

            // In channel mode the status provider gets no configuration object. In-process it
            // needs the one from GetServices, and failing to load that aborts startup with code 1.
            if (m_CommunicateWithService)
            {
                ServerStatusProvider = new ServerStatusProvider(null);
            }
            else
            {
                //  In App mode, the ServerStatusProvider must have a CommonConfigurationService instance
                ICommonConfigurationService commonConfigurationService;
                IApplicationConfigurationService applicationConfigurationService;
                if (GetServices(m_CommunicateWithService, !trayIconOnly, true, out applicationConfigurationService, out commonConfigurationService))
                {
                    ServerStatusProvider = new ServerStatusProvider(commonConfigurationService);
                }
                else
                {
                    return 1;
                }
            }

            // The tray listener is built from ServerStatusProvider, so it is created only after
            // the provider exists.
            InitializeTrayIconListener();
            MainWindow wnd = null;
            if (!trayIconOnly)
            {
                wnd = ShowWindow(false);
            }

            // From here on, launches of further instances are answered by this process through the
            // semaphore.
            WaitForOpen();

            // The window is initialized only after the provider has started. ShowWindow(true), by
            // contrast, refreshes the provider itself before initializing.
            ServerStatusProvider.Start();
            if (wnd != null)
            {
                wnd.Initialize();
            }

            // Tray-only startup counts as success without a window; otherwise a null window from
            // ShowWindow means failure.
            return (trayIconOnly || wnd != null) ? 0 : 1;
        }

        /// <summary>
        /// Used by startup with initialize false and by the reopen loop with initialize true.
        /// Returns null at once when a window already exists or startup is unfinished. Other nulls
        /// come from failed services or a missing adapters directory.
        /// </summary>
        internal static MainWindow ShowWindow(bool initialize)
        {
            AppTracer.WriteLine("Start");

            App app = (App)Application.Current;
            if (app.MainWindow != null)
            {
                //  Any window exists
                return null;
            }

            if (initialize && !m_IsStartupFinished)
            {
                return null;
            }

            IApplicationConfigurationService applicationConfigurationService;
            ICommonConfigurationService commonConfigurationService;
            if (!GetServices(app.m_CommunicateWithService, true, true, out applicationConfigurationService, out commonConfigurationService))
            {
                return null;
            }

            // New services replace the static fields each time a window opens, because
            // MainWindow_Closed released the previous ones.
            m_ApplicationConfigurationService = applicationConfigurationService;
            m_CommonConfigurationService = commonConfigurationService;

            // The endpoint adapter service is built once per process from the adapters directory
            // reported by the configuration service. An exception or an empty directory yields
            // null, and no window opens.
            if (EndPointAdapterService == null)
            {
                string adaptersDirectory = null;
                try
                {
                    adaptersDirectory = CommonConfigurationService.GetAdaptersDirectory();
                }
                catch (Exception)
                {
                }

                if (String.IsNullOrEmpty(adaptersDirectory))
                {
                    return null;
                }

                EndPointAdapterService = new EndPointAdapter.EndPointAdapterService(adaptersDirectory, null, true);
            }

            if (EndPointAdapterService == null)
            {
                return null;
            }

            //  Initialize AssemblyResolver when communicating with the service
            if (!app.IsAppMode)
            {
                // Only in channel mode is the assembly resolver pointed at this executable's
                // folder.
                AssemblyResolver.AssemblyResolver.Initialize(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            }

            ((App)Application.Current).HideWaitWindow();

            // Activation and the Topmost toggle are queued so they run after Show has been
            // processed. Setting Topmost and clearing it again brings the window in front of
            // others without leaving it always on top.
            MainWindow wnd = new MainWindow();
            Application.Current.MainWindow = wnd;
            Application.Current.MainWindow.Closed += MainWindow_Closed;
            Application.Current.MainWindow.Show();
            wnd.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Application.Current.MainWindow.Activate();
                    Application.Current.MainWindow.Topmost = true;
                    Application.Current.MainWindow.Topmost = false;
                }));

            if (initialize)
            {
                ServerStatusProvider.Refresh();
                wnd.Initialize();
            }
            return wnd;
        }

        /// <summary>
        /// The handler detaches itself and releases the services. The process keeps running in the
        /// tray, and the next ShowWindow obtains new services.
        /// </summary>
        private static void MainWindow_Closed(object sender, EventArgs e)
        {
            ((Window)sender).Closed -= MainWindow_Closed;
            //  Releases the service instances
            ReleaseServices(((App)Application.Current).m_CommunicateWithService);
        }

        /// <summary>
        /// Runs for the process lifetime on a thread-pool thread, blocking on the semaphore. Each
        /// signal from another instance is marshalled to the UI thread, which restores and
        /// activates the existing window or opens a new one. Signals arriving during the one-second
        /// pause collapse into one, because the count cannot exceed 1.
        /// </summary>
        private static void WaitForOpen()
        {
            Task.Run(new Action(() =>
            {
                while (!m_IsShuttingDown)
                {
                    m_Current.m_AppSemaphore.WaitOne();
                    // OnExit releases the semaphore after setting m_IsShuttingDown, so that
                    // wake-up lands here and ends the loop.
                    if (m_IsShuttingDown)
                    {
                        break;
                    }
                    m_Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized || !Application.Current.MainWindow.IsVisible)
                                Application.Current.MainWindow.WindowState = WindowState.Normal;
                            Application.Current.MainWindow.Activate();
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Topmost = false;
                        }
                        else
                        {
                            ShowWindow(true);
                        }
                    }));
                    System.Threading.Thread.Sleep(1000);
                }
            }));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The timer is stopped and set to null first, so a tick already queued finds it null
            // and makes no service calls during teardown.
            if (m_KeepAliveTimer != null)
            {
                m_KeepAliveTimer.Stop();
                m_KeepAliveTimer = null;
            }

            // An admin command instance created nothing beyond the timer, so it skips all release
            // steps and the trace save.
            if (m_IsAdminCommandInstance)
            {
                base.OnExit(e);
                return;
            }

            AppTracer.WriteLine("Entering");

            m_IsShuttingDown = true;

            // After a failed Initialize, such as a second instance returning 2, the semaphore is
            // not released, so this exit never signals the other instance.
            if (m_InitExitCode != 0)
            {
                //  Initialization failed, do not release resources
                e.ApplicationExitCode = m_InitExitCode;
            }
            else
            {
                //  Perform release and shutdown
                if (m_TrayIconListener != null)
                {
                    m_TrayIconListener.Dispose();
                    m_TrayIconListener = null;
                }

                //  Do resource cleanup
                if (EndPointAdapterService != null)
                {
                    EndPointAdapterService.Dispose();
                }

                if (ServerStatusProvider != null)
                {
                    ServerStatusProvider.Dispose();

                    //  Release configuration service in App mode
                    if (!m_CommunicateWithService)
                    {
                        m_ConfigurationServiceFactory.ReleaseConfigurationService();
                    }
                }

                ReleaseServices(m_CommunicateWithService);

                // Releasing the semaphore wakes the WaitForOpen thread so it can see
                // m_IsShuttingDown and end.
                if (m_AppSemaphore != null)
                {
                    try
                    {
                        m_AppSemaphore.Release();
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        m_AppSemaphore.Dispose();
                        m_AppSemaphore = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Only in channel mode can exit stop the service. Whether it does depends on the
                // forced, restart and shutdown flags and on tray-only startup.
                if (m_CommunicateWithService)
                {
                    StopServiceIfRequested(m_TrayIconOnlyStarted);
                }

                m_CommonConfigurationService = null;
                m_ApplicationConfigurationService = null;
            }

            // The trace is saved last so messages from the steps above are included. A failed save
            // does not stop the exit.
            try
            {
                AppTraceListener.Instance.Save();
            }
            catch (Exception)
            {
            }

            base.OnExit(e);
        }

        #endregion

        #region Runtime Services

        /// <summary>
        /// The notification resources must be merged before FindResource runs, otherwise the
        /// NotifyIcon key cannot be found.
        /// </summary>
        private void InitializeTrayIconListener()
        {
            this.AddNotificationResources();
            var notifyIcon = (TaskbarNotification.TaskbarIcon)FindResource("NotifyIcon");
            m_TrayIconListener = new TrayIconListener(notifyIcon, ServerStatusProvider);
        }

        private void AddNotificationResources()
        {
            var dictNotify = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri("/BrideVik.ApplicationServer.UI;component/TaskbarNotification/NotifyIconResources.xaml", UriKind.RelativeOrAbsolute));
            Resources.MergedDictionaries.Add(dictNotify);
        }

        /// <summary>
        /// Returns true only with usable services. In channel mode, allowServiceStart lets it
        /// install, reinstall and start the service with visible errors, and allowRetryGetServices
        /// lets channel creation retry. In-process, both flags are unused.
        /// </summary>
        private static bool GetServices(bool communicateWithService, bool allowServiceStart, bool allowRetryGetServices,
            out IApplicationConfigurationService applicationConfigurationService,
            out ICommonConfigurationService commonConfigurationService)
        {
            AppTracer.WriteLine("Start");
            applicationConfigurationService = null;
            commonConfigurationService = null;

            if (communicateWithService)
            {
                if (allowServiceStart)
                {
                    //  Start service if necessary
                    if (!UnifiedEServiceManager.IsServiceInstalled)
                    {
                        // Success of an install attempt is judged only by checking the installed
                        // state again afterwards.
                        TryInstallService();
                        if (!UnifiedEServiceManager.IsServiceInstalled)
                        {
                            HideWaitWindowStatic();
                            FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceNotInstalled").Text);
                            return false;
                        }
                    }
                    if (UnifiedEServiceManager.IsReinstallRequired)
                    {
                        TryInstallService();
                        if (UnifiedEServiceManager.IsReinstallRequired)
                        {
                            HideWaitWindowStatic();
                            FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.WrongServiceDirectory").Text);
                            return false;
                        }
                    }
                    using (var serviceManager = new UnifiedEServiceManager())
                    {
                        if (!serviceManager.IsServiceRunning)
                        {
                            ((App)Application.Current).ShowWaitWindow();
                            // Without administrator rights, the program is restarted elevated with
                            // /startservice. Either way the service then gets up to 15 seconds to
                            // reach Running; a timeout is only logged, because the check below
                            // decides.
                            if (AdminUtilities.IsRunningAsAdministrator())
                            {
                                StartService();
                            }
                            else
                            {
                                if (!AdminUtilities.TryAdministratorRestart("/startservice"))
                                {
                                    HideWaitWindowStatic();
                                    FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceStartMissingAddminRights").Text);
                                    return false;
                                }
                            }
                            try
                            {
                                serviceManager.ServiceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 15));
                            }
                            catch (Exception ex)
                            {
                                AppTracer.WriteLine(ex);
                            }
                        }
                    }

                    //  Check again service is running
                    using (var serviceManager = new UnifiedEServiceManager())
                    {
                        if (!serviceManager.IsServiceRunning)
                        {
                            HideWaitWindowStatic();
                            FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceStartFailed").Text);
                            return false;
                        }
                    }
                }

                //  Try access the service channels
                if (!CreateChannels(out applicationConfigurationService, out commonConfigurationService, allowRetryGetServices))
                {
                    // Errors are shown only when service start was allowed.
                    // EnsureServicesAccessible passes false and shows its own closing message
                    // instead.
                    if (allowServiceStart)
                    {
                        HideWaitWindowStatic();
                        FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceNotAccessible").Text, true, null);
                    }
                    return false;
                }

                return true;
            }
            else
            {
                // Loads the Core executable from this assembly's folder and takes the first type
                // assignable to IConfigurationServiceFactory. No such type returns false without a
                // message. The one returned object is cast to both interfaces, and a failed load
                // or cast shows the error and returns false.
                try
                {
                    string configAssemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BrideVik.ApplicationServer.Core.exe");
                    var configAssembly = Assembly.LoadFrom(configAssemblyPath);
                    var configFactoryType = (from t in configAssembly.GetTypes() where typeof(IConfigurationServiceFactory).IsAssignableFrom(t) select t).FirstOrDefault();
                    if (configFactoryType != null)
                    {
                        if (m_ConfigurationServiceFactory == null)
                        {
                            m_ConfigurationServiceFactory = (IConfigurationServiceFactory)Activator.CreateInstance(configFactoryType);
                        }
                        object configurationService = m_ConfigurationServiceFactory.GetConfigurationService();
                        applicationConfigurationService = (IApplicationConfigurationService)configurationService;
                        commonConfigurationService = (ICommonConfigurationService)configurationService;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    HideWaitWindowStatic();
                    FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceNotAccessible").Text, true, null);
                    return false;
                }
            }

            return true;
        }

        private static bool TryInstallService()
        {
            try
            {
                var filename = Assembly.GetExecutingAssembly().Location;
                var coreName = Path.GetFileNameWithoutExtension(filename);
                // Drops the last three characters of this assembly's file name and appends
                // ".Core.exe". For example, "BrideVik.ApplicationServer.UI" becomes
                // "BrideVik.ApplicationServer.Core.exe". A name shorter than three characters
                // makes Substring throw, and the method returns false.
                coreName = coreName.Substring(0, coreName.Length - 3);
                // Runs the Core executable elevated with /i /silent. Any exception, including the
                // Substring one, ends in false.
                return AdminUtilities.TryProcessStartAsAdmin(Path.Combine(Path.GetDirectoryName(filename), coreName + ".Core.exe"), "/i /silent");
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Lets static error paths hide the wait window; it does nothing while no App instance
        /// exists.
        /// </summary>
        private static void HideWaitWindowStatic()
        {
            var app = CurrentApp;
            if (app != null)
            {
                app.HideWaitWindow();
            }
        }

        /// <summary>
        /// Without allowRetry, exactly one attempt is made. With it, up to ten attempts run 4
        /// seconds apart, sleeping after the last failure too, so a service that never answers
        /// costs about 40 seconds plus any open timeouts.
        /// </summary>
        private static bool CreateChannels(out IApplicationConfigurationService applicationConfigurationService, out ICommonConfigurationService commonConfigurationService, bool allowRetry = false)
        {
            applicationConfigurationService = null;
            commonConfigurationService = null;

            int retryCounter = 10;
            while (retryCounter > 0)
            {
                try
                {
                    applicationConfigurationService = CreateChannel<IApplicationConfigurationService>();
                    commonConfigurationService = CreateChannel<ICommonConfigurationService>();
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }

                // Because && binds tighter than ||, the loop stops when retrying is off or when
                // both channels exist.
                if (!allowRetry || applicationConfigurationService != null && commonConfigurationService != null)
                {
                    break;
                }

                retryCounter--;
                System.Threading.Thread.Sleep(4000);
            }

            return applicationConfigurationService != null && commonConfigurationService != null;
        }

        #region Create Channel

        /// <summary>
        /// Opens a named-pipe channel to the local service at an address ending in the interface
        /// name; for example, T = ICommonConfigurationService ends in ICommonConfigurationService.
        /// All timeouts are 60 seconds and the message size limit is int.MaxValue. Any failure to
        /// create or open the channel returns null instead of throwing.
        /// </summary>
        internal static T CreateChannel<T>() where T : class
        {
            lock (m_ServicesLockObject)
            {
                //  Open new service connection
                int timeoutSeconds = 60;
                ChannelFactory<T> factoryService = new ChannelFactory<T>(
                    new NetNamedPipeBinding()
                    {
                        MaxReceivedMessageSize = 2147483647,
                        // The service sends large arrays and strings (traces, recordings); the
                        // default quotas would reject them, so they match the service's maximum.
                        ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
                        OpenTimeout = new TimeSpan(0, 0, timeoutSeconds),
                        CloseTimeout = new TimeSpan(0, 0, timeoutSeconds),
                        SendTimeout = new TimeSpan(0, 0, timeoutSeconds),
                        ReceiveTimeout = new TimeSpan(0, 0, timeoutSeconds)
                    },
                    new EndpointAddress("net.pipe://localhost/Unified_E_Service_Configuration/" + typeof(T).Name));
                try
                {
                    T serviceChannel = factoryService.CreateChannel();
                    ((ICommunicationObject)serviceChannel).Open();
                    return serviceChannel;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion // Create Channel

        /// <summary>
        /// In channel mode both channels are closed. In-process, the factory's configuration
        /// service is released instead, if the factory was ever created.
        /// </summary>
        private static void ReleaseServices(bool communicateWithService)
        {
            AppTracer.WriteLine("Entering: communicateWithService = " + communicateWithService.ToString(CultureInfo.InvariantCulture), "ReleaseServices");

            if (communicateWithService)
            {
                CloseChannel(CommonConfigurationService);
                CloseChannel(ApplicationConfigurationService);
            }
            else
            {
                if (m_ConfigurationServiceFactory != null)
                {
                    m_ConfigurationServiceFactory.ReleaseConfigurationService();
                }
            }
        }

        /// <summary>
        /// Decides from the static flags whether to stop the service. A tray-only start without a
        /// forced exit leaves it running. A restart or forced shutdown stops it without asking, an
        /// attached debugger always stops it, and a plain forced exit asks first; for example,
        /// IsExitForced true with both other flags false stops it only on Yes.
        /// </summary>
        private static void StopServiceIfRequested(bool trayIconOnlyStarted)
        {
            AppTracer.WriteLine("Entering: IsExitForced = " + IsExitForced.ToString(CultureInfo.InvariantCulture) + "; trayIconOnlyStarted = " + trayIconOnlyStarted.ToString(CultureInfo.InvariantCulture), "StopServiceIfRequested");
            if (trayIconOnlyStarted && !IsExitForced)
            {
                return;
            }

            bool stopService = false;
            if (IsExitForced && !IsRestartRequested && !IsServiceShutdownForced)
            {
                //  Ask for stopping service
                QuestionResult result = FeedbackDialog.ShowQuestionMessage(ApplicationName, TextService.GetText("App.ShouldStopService").Text);
                if (result == QuestionResult.Yes)
                {
                    stopService = true;
                }
            }
            if (IsRestartRequested)
            {
                //  Request Service restart
                stopService = true;
            }
            if (IsServiceShutdownForced)
            {
                //  Request Service shutdown
                stopService = true;
            }

            if (Debugger.IsAttached || stopService)
            {
                // A forced shutdown stops the service silently, without the not-accessible
                // message.
                TryStopService(IsServiceShutdownForced);
            }
        }

        /// <summary>
        /// Treats a service already stopped or stopping as done. As administrator it stops the
        /// service directly and returns that result. Otherwise it restarts the program elevated
        /// with /stopservice; when that fails and silent is false, it shows an error and returns
        /// false.
        /// </summary>
        internal static bool TryStopService(bool silent = false)
        {
            try
            {
                using (var serviceManager = new UnifiedEServiceManager())
                {
                    if (serviceManager.IsServiceStopPending || serviceManager.IsServiceStopped)
                    {
                        //  Task successfully performed
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            if (AdminUtilities.IsRunningAsAdministrator())
            {
                return StopService();
            }

            if (!AdminUtilities.TryAdministratorRestart("/stopservice") && !silent)
            {
                HideWaitWindowStatic();
                FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ServiceNotAccessible").Text);

                AppTracer.WriteLine("Failed to stop service", "TryStopService");
                return false;
            }

            AppTracer.WriteLine("Service successfully stopped", "TryStopService");
            return true;
        }

        /// <summary>
        /// Skips channels that are already closed or closing, and swallows any exception from Close
        /// so releasing a broken channel does not interrupt shutdown.
        /// </summary>
        private static void CloseChannel(object channel)
        {
            lock (m_ServicesLockObject)
            {
                if (channel != null)
                {
                    try
                    {
                        ICommunicationObject service = (ICommunicationObject)channel;
                        switch (service.State)
                        {
                            case CommunicationState.Closed:
                            case CommunicationState.Closing:
                                break;
                            default:
                                service.Close();
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs one command for an admin command instance. Matching ignores case, so StopService
        /// and stopservice both work. Success returns 0; unknown commands and any exception return
        /// exit code 1.
        /// </summary>
        private static int ExecuteAdminCommand(string adminCommand)
        {
            if (adminCommand == null)
            {
                throw new ArgumentNullException("adminCommand");
            }

            try
            {
                switch (adminCommand.ToLowerInvariant())
                {
                    case "startservice":
                        StartService();
                        return 0;
                    case "stopservice":
                        StopService();
                        return 0;
                    case "uninstalldata":
                        ClearApplicationData();
                        return 0;
                    default:
                        return 1;
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Recursively deletes the whole data folder built in Main, including Settings.xml. Any
        /// error is ignored.
        /// </summary>
        private static void ClearApplicationData()
        {
            try
            {
                if (Directory.Exists(DataPath))
                {
                    Directory.Delete(DataPath, true);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void StartService()
        {
            using (var serviceManager = new UnifiedEServiceManager())
            {
                serviceManager.EnsureServiceRunning();
            }
        }

        /// <summary>
        /// Returns the service manager's stop result; Main ignores it when restarting.
        /// </summary>
        private static bool StopService()
        {
            Application.Current.Dispatcher.CheckAccess();
            using (var serviceManager = new UnifiedEServiceManager())
            {
                AppTracer.WriteLine("Before stopping service", "StopService");
                return serviceManager.StopService();
            }
        }

        /// <summary>
        /// Called under m_ServicesLockObject from each service property read. Only values
        /// implementing ICommunicationObject are checked; any other value leaves serviceFailed
        /// false.
        /// </summary>
        private static void EnsureServicesAccessible()
        {
            if (m_IsCloseMessageShown)
            {
                return;
            }

            bool serviceFailed = false;
            ICommunicationObject channel;

            channel = m_CommonConfigurationService as ICommunicationObject;
            if (channel != null)
            {
                CommunicationState state = channel.State;
                // Any state other than Opened, such as Faulted after the service went away, counts
                // as failed. Once the first channel has failed, the second check is skipped.
                serviceFailed = state != CommunicationState.Opened;
            }

            channel = m_ApplicationConfigurationService as ICommunicationObject;
            if (channel != null && !serviceFailed)
            {
                CommunicationState state = channel.State;
                serviceFailed = state != CommunicationState.Opened;
            }

            // Both channels are aborted rather than closed, because Close on a faulted WCF channel
            // throws. One reconnect attempt follows, with no service start and no retry.
            if (serviceFailed)
            {
                try
                {
                    if (m_CommonConfigurationService is ICommunicationObject co)
                    {
                        co.Abort();
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (m_ApplicationConfigurationService is ICommunicationObject co)
                    {
                        co.Abort();
                    }
                }
                catch (Exception)
                {
                }

                //  Reconnect to the service
                IApplicationConfigurationService applicationConfigurationService;
                ICommonConfigurationService commonConfigurationService;
                if (!GetServices(m_Current.m_CommunicateWithService, false, false, out applicationConfigurationService, out commonConfigurationService))
                {
                    //  Close the App manager
                    m_IsCloseMessageShown = true;
                    // The flag is set before the window closes because closing raises
                    // MainWindow_Closed, whose ReleaseServices reads the properties and would
                    // re-enter this check. With the flag set, that read returns at once.
                    MainWindow wnd = (MainWindow)Application.Current.MainWindow;
                    if (wnd != null)
                    {
                        wnd.Close();
                    }
                    HideWaitWindowStatic();
                    FeedbackWindowDialog.ShowCriticalErrorMessage(ApplicationName, TextService.GetText("App.ApplicationWillBeClosed").Text, false, null);
                    m_IsCloseMessageShown = false;
                    // Both flags make OnExit stop the service silently through
                    // StopServiceIfRequested and TryStopService.
                    IsExitForced = true;
                    IsServiceShutdownForced = true;
                    Application.Current.Shutdown();
                }

                // After a failed reconnect both fields become null, so later reads find no
                // channel, skip the check and return null.
                m_ApplicationConfigurationService = applicationConfigurationService;
                m_CommonConfigurationService = commonConfigurationService;
            }
        }

        /// <summary>
        /// Fires on the UI dispatcher at ContextIdle priority and calls one method through each
        /// service property. Each read runs EnsureServicesAccessible, so a dropped channel is found
        /// and reconnected between user actions. Exceptions from the calls are ignored.
        /// </summary>
        private void StartKeepAliveTimer()
        {
            m_KeepAliveTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ContextIdle, System.Windows.Threading.Dispatcher.CurrentDispatcher);
            // 30000 milliseconds, that is a tick every 30 seconds.
            m_KeepAliveTimer.Interval = new TimeSpan(0, 0, 0, 0, 30000);
            m_KeepAliveTimer.Tick += new EventHandler(delegate (object sender, EventArgs args)
                {
                    if (m_KeepAliveTimer == null)
                    {
                        return;
                    }

                    try
                    {
                        CommonConfigurationService?.GetLatestTraceId();
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        ApplicationConfigurationService?.EnsureAlive();
                    }
                    catch (Exception)
                    {
                    }
                });
            m_KeepAliveTimer.Start();
        }

        #endregion
    }
}
