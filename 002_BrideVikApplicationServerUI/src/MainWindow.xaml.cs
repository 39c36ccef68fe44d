/*
 * This is the main window of the server manager UI. It binds localized tab headers, shows server
 * status, license and login state in the title and status bar, and opens or closes dialogs when
 * the server fails or cannot be reached. Initialize runs InitializeComponent and subscribes to the
 * shared status provider. The Loaded handler later applies the saved layout, starts the background
 * update searcher and checks the service login. Status events flow into RefreshStatus, which
 * either shuts the application down or updates the status controls and the failure dialog. The
 * window also serves as the application updater's client, supplying names, version and update
 * folder, and exits when a setup has to run.
 */
using System.Reflection;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using BrideVik.EndPointAccessAdapter.Interfaces;
using System.Threading;
using BrideVik.Web.Interfaces;
using System.Globalization;
using System.IO;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.UserControls;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.DiagnosisReport;
using BrideVik.EndPointAccessAdapter;
using BrideVik.FeedbackWindow;
using BrideVik.Admin;
using BrideVik.Settings;
using CommonControlsUtilities = BrideVik.CommonControlsUtilities;

namespace BrideVik.ApplicationServer.UI;

/// <summary>
///     Interaktionslogik für MainWindow.xaml
/// </summary>
public partial class MainWindow : ExtendedWindow, IApplicationUpdaterClient
{
    /// <summary>
    /// Taken from App in Initialize. Its PropertyChanged drives RefreshStatus, and its Login and
    /// License change events drive UpdateTitle.
    /// </summary>
    private ServerStatusProvider m_ServerStatusProvider;

    /// <summary>
    /// Guards against showing the "will be closed" message twice while that modal message is still
    /// open and further status events arrive.
    /// </summary>
    private bool m_ShowMessageBox;
    /// <summary>
    /// Set in OnClosed so that status notifications arriving after closing no longer touch the
    /// window's controls.
    /// </summary>
    private bool m_IsClosed;

    private RestartListener m_RestartListener;
    private ApplicationUpdateBackgroundSearcher m_ApplicationUpdateBackgroundSearcher;
    /// <summary>
    /// One instance lives as long as the window and is handed to every failure dialog, so
    /// RemoveFailedDialogIfOpened can close whichever one is open.
    /// </summary>
    private readonly FeedbackWindowCancellation m_FailedDialogCancellation;
    /// <summary>
    /// The state text last shown in a failure dialog. It is compared by reference so the same error
    /// is not shown again, and RefreshStatus resets it to null once the server is no longer failed.
    /// </summary>
    private IMultiLanguageText m_LastDisplayedErrorText;

    public MainWindow()
    {
        Loaded += MainWindow_Loaded;
        m_FailedDialogCancellation = new FeedbackWindowCancellation();
    }

    private void MainWindow_Loaded(
        object sender,
        RoutedEventArgs e)
    {
        // Unsubscribed on the first run because Loaded can be raised again, which would otherwise
        // create a second update searcher and repeat the login check.
        Loaded -= MainWindow_Loaded;
        CommonControlsUtilities.ApplyWindowSettings(
           App.SettingsManager, this, UiSettings.Window, false, false);
        // The searcher gets this window in its IApplicationUpdaterClient role.
        m_ApplicationUpdateBackgroundSearcher = new ApplicationUpdateBackgroundSearcher( this);
        // Not awaited: the async void method continues on its own after its delays.
        CheckIfServiceLoginCorrect();
    }

    internal void Initialize()
    {
        InitializeComponent();
        Title = "Unified-E App Manager";
        // The headers are bound rather than assigned, so they follow later language changes.
        TextService.GetUiText("MainWindow.Tab.Communication").BindToProperty(communicationTab, HeaderedContentControl.HeaderProperty);
        TextService.GetUiText("MainWindow.Tab.Diagnosis").BindToProperty(diagnosisTab, HeaderedContentControl.HeaderProperty);
        TextService.GetUiText("MainWindow.Tab.Applications").BindToProperty(applicationsTab, HeaderedContentControl.HeaderProperty);
        TextService.GetUiText("MainWindow.Tab.Logs").BindToProperty(logsTab, HeaderedContentControl.HeaderProperty);
        // The overflow grid is a template part, which only exists once the toolbar is loaded, so
        // hiding it is deferred to Loaded.
        mainToolBar.Loaded += delegate (
            object sender,
            RoutedEventArgs args)
        {
            HideOverflowArrow(mainToolBar);
        };
        statusToolBar.Loaded += delegate (
            object sender,
            RoutedEventArgs args)
        {
            HideOverflowArrow(statusToolBar);
        };
        m_ServerStatusProvider = App.ServerStatusProvider;
        m_ServerStatusProvider.PropertyChanged +=
           m_ServerStatusProvider_PropertyChanged;
        m_ServerStatusProvider.Login.PropertyChanged += Login_PropertyChanged;
        m_ServerStatusProvider.License.PropertyChanged += License_PropertyChanged;
        // The title holds localized license text, so it is rebuilt on every language change.
        TextService.UiInstance.PropertyChanged += delegate
        {
            UpdateTitle();
        };
        // Brings the status, check boxes and first-start setup in line before the keyboard
        // shortcuts become active.
        RefreshStatus();
        UpdateAutoRunCheckBoxes();
        DoInitialChecks();
        PreviewKeyDown += MainWindow_PreviewKeyDown;
        UpdateTitle();
        // If the restart listener fails to start, the error is only traced and the window works on
        // without it.
        try
        {
            m_RestartListener = new RestartListener( this, m_ServerStatusProvider);
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
    }

    /// <summary>
    /// First-start setup, gated by the LastStartupVersion setting. Once any non-empty value has
    /// been saved, later starts return at once, even under a newer version.
    /// </summary>
    private void DoInitialChecks()
    {
        if (!string.IsNullOrEmpty(App.SettingsManager.GetSettingValue<string>(
               UiSettings.General.LastStartupVersion)))
        {
            return;
        }
        try
        {
            // Auto start is switched on at first start; a failure here is traced and the remaining
            // setup still runs.
            App.CommonConfigurationService.SetIsAutoStartedOnStartup(true);
            UpdateAutoRunCheckBoxes();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
        ServerUiUtilities.InstallAllCommunicationSetups();
        // Written only after the communication setups are installed; saving it marks the first
        // start as done.
        App.SettingsManager.SetSettingValue(UiSettings.General.LastStartupVersion,
           GetFullVersion().ToString());
        App.SettingsManager.Save();
        try
        {
            // An empty server name counts as "no license yet": the license dialog is shown, then
            // the communication view is refreshed and its tab selected.
            if (string.IsNullOrEmpty(App.CommonConfigurationService.GetServerName()))
            {
                ServerUiUtilities.ShowGetLicenseDialog();
                communication.UpdateOperationMode();
                communicationTab.IsSelected = true;
            }
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
    }

    private void License_PropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        UpdateTitle();
    }

    private void Login_PropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        UpdateTitle();
    }

    /// <summary>
    /// The title is "name version - license text". It starts from the not-found text; a
    /// subscription shows its template name plus expiry date, other license types show the template
    /// name only, and no license info while not logged in gives an empty suffix. An exception keeps
    /// whatever text was last assigned.
    /// </summary>
    private void UpdateTitle()
    {
        var applicationNameWithVersion = GetApplicationNameWithVersion();
        var str = TextService.UiInstance.GetText("MainWindow.LicenseNotFound").Text;
        try
        {
            var serverLicenseInfo = App.CommonConfigurationService.GetServerLicenseInfo();
            if (serverLicenseInfo != null)
            {
                if (serverLicenseInfo.PeriodUsageType == LicensePeriodUsageType.Subscription)
                {
                    var licenseTemplateName = WebUtilities.GetLicenseTemplateName(
                        WebUtilities.GetWebLanguage(TextService.UiInstance.CurrentLanguage.Id),
                        serverLicenseInfo.LicenseName, true, serverLicenseInfo.LicenseUsageType, false);
                    // Placeholder for the date slot when the subscription has no expiry date, for
                    // example "Template name, ---".
                    var str2 = "---";
                    if (serverLicenseInfo.ServiceExpiresOn.HasValue)
                    {
                        var utc = serverLicenseInfo.ServiceExpiresOn.Value;
                        // Converted to local time, then formatted with the current culture's short
                        // date pattern.
                        utc = utc.ToLocalTime();
                        str2 = utc.ToShortDateString();
                    }
                    str = string.Format(TextService.UiInstance.GetText(
                        "MainWindow.ActualLicense").Text, licenseTemplateName, str2);
                }
                else
                {
                    str = WebUtilities.GetLicenseTemplateName(
                        WebUtilities.GetWebLanguage(TextService.UiInstance.CurrentLanguage.Id),
                        serverLicenseInfo.LicenseName, true, serverLicenseInfo.LicenseUsageType, false);
                }
            }
            else if (m_ServerStatusProvider.Login.State == ServerLoginState.NotLoggedIn)
            {
                str = string.Empty;
            }
        } catch (Exception)
        {
        }
        applicationNameWithVersion = applicationNameWithVersion + " - " + str;
        Title = applicationNameWithVersion;
    }

    private void MainWindow_PreviewKeyDown(
        object sender,
        KeyEventArgs e)
    {
        // Auto-repeat events are ignored, so holding the keys down does not create reports or
        // cycle languages over and over.
        if (e.IsRepeat)
        {
            return;
        }
        if (KeyboardShortcuts.AreCreateDiagnosisReportKeysDown())
        {
            // UI-side reports are written first, then the service's reports. If the service call
            // throws, the method returns without marking the key handled and skips the language
            // shortcut.
            DiagnosisHelper.CreateDiagnosisReports();
            try
            {
                App.CommonConfigurationService.CreateDiagnosisReports();
            } catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return;
            }
            e.Handled = true;
        }
        if (!KeyboardShortcuts.AreSwitchLanguageKeysDown())
        {
            return;
        }
        // Cycles through the languages, wrapping to the start. With 3 items, index 2 becomes 0,
        // and -1 (nothing selected) becomes 0. Setting SelectedIndex raises
        // LanguagesComboBox_OnSelectionChanged, which saves the choice.
        var selectedIndex = languagesComboBox.SelectedIndex;
        selectedIndex++;
        if (selectedIndex < languagesComboBox.Items.Count)
        {
            languagesComboBox.SelectedIndex = selectedIndex;
        } else
        {
            languagesComboBox.SelectedIndex = 0;
        }
    }

    protected override void OnClosing(
        System.ComponentModel.CancelEventArgs e)
    {
        // Layout is saved before base.OnClosing, so it is stored even if a Closing handler then
        // cancels the close.
        CommonControlsUtilities.SaveWindowSettings(App.SettingsManager, this, UiSettings.Window);
        App.SettingsManager.Save();
        base.OnClosing(e);
        if (mainTabControl != null)
        {
            // Each tab whose content implements IView is unloaded when the window closes.
            foreach (TabItem item in mainTabControl.Items)
            {
                var view = item.Content as IView;
                if (view != null)
                {
                    view.Unload();
                }
            }
        }
        if (m_ServerStatusProvider != null)
        {
            m_ServerStatusProvider.PropertyChanged -=
               m_ServerStatusProvider_PropertyChanged;
        }
    }

    protected override void OnClosed(
        EventArgs e)
    {
        if (m_ApplicationUpdateBackgroundSearcher != null)
        {
            // Set to null after disposing so a second pass through OnClosed does not dispose it
            // again.
            m_ApplicationUpdateBackgroundSearcher.Dispose();
            m_ApplicationUpdateBackgroundSearcher = null;
        }
        App.SettingsManager.Save();
        m_IsClosed = true;
        base.OnClosed(e);
    }

    private void ExitButton_OnClick(
        object sender,
        RoutedEventArgs e)
    {
        Exit();
    }

    /// <summary>
    /// Both App flags are set before Shutdown, so they are already in place when the application's
    /// shutdown path runs.
    /// </summary>
    internal void Exit()
    {
        App.IsExitForced = true;
        App.IsServiceShutdownForced = true;
        Application.Current.Shutdown();
    }


    private void HideOverflowArrow(
        ToolBar toolbar)
    {
        // Every item is cast to FrameworkElement and set never to overflow. Then the OverflowGrid
        // template part is collapsed; if the template has no such part, only the overflow mode is
        // applied.
        foreach (var item in toolbar.Items)
        {
            ToolBar.SetOverflowMode((FrameworkElement)item, OverflowMode.Never);
        }
        if (!(toolbar.Template.FindName("OverflowGrid", toolbar) is FrameworkElement frameworkElement))
        {
            return;
        }
        frameworkElement.Visibility = Visibility.Collapsed;
    }

    private void m_ServerStatusProvider_PropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Ignores status events that arrive after OnClosed has run.
        if (m_IsClosed)
        {
            return;
        }
        RefreshStatus();
    }

    /// <summary>
    /// A failure dialog is wanted only when the base state is Failed and the restart-required state
    /// is not itself failed.
    /// </summary>
    private bool ShouldDisplayFailedDialog()
    {
        if (m_ServerStatusProvider.BaseState == ServerBaseState.Failed)
        {
            return !m_ServerStatusProvider.RestartRequired.IsFailed;
        }
        return false;
    }

    private void RefreshStatus()
    {
        // While the provider is still initializing, an unreachable server is not treated as fatal
        // yet.
        if (!m_ServerStatusProvider.IsInitializing && m_ServerStatusProvider.IsServerNotAccessible)
        {
            if (!m_ShowMessageBox)
            {
                // Set before the modal message so that RefreshStatus calls pumped during it skip
                // this branch.
                m_ShowMessageBox = true;
                FeedbackDialog.ShowCriticalErrorMessage(Title,
                   App.TextService.GetText("App.ApplicationWillBeClosed").Text);
                Close();
                m_ShowMessageBox = false;
                App.IsExitForced = true;
                App.IsServiceShutdownForced = true;
                Application.Current.Shutdown();
            }
        } else
        {
            var stateImage = m_ServerStatusProvider.StateImage;
            // The image source is only reassigned when the reference changes.
            if (stateImage != this.stateImage.Source)
            {
                this.stateImage.Source = stateImage;
            }
            this.stateImage.Visibility = stateImage != null ? Visibility.Visible : Visibility.Collapsed;
            // Both the label text and its tooltip are bound. A null state text clears only the
            // text binding, so the tooltip keeps its last binding.
            if (m_ServerStatusProvider.StateText != null)
            {
                m_ServerStatusProvider.StateText.BindToProperty(stateLabel,
                   TextBlock.TextProperty);
                m_ServerStatusProvider.StateText.BindToProperty(stateLabel,
                   ToolTipProperty);
            } else
            {
                BindingOperations.ClearBinding(stateLabel, TextBlock.TextProperty);
            }
            if (ShouldDisplayFailedDialog())
            {
                // ShowFailedDialog returns to this caller at its first await, so RefreshStatus
                // does not wait for the delay or the dialog.
                ShowFailedDialog(true);
            } else
            {
                // Cancels any open failure dialog and forgets the last error, so the same error is
                // shown again if it comes back later.
                RemoveFailedDialogIfOpened();
                m_LastDisplayedErrorText = null;
            }
        }
    }

    private void RemoveFailedDialogIfOpened()
    {
        m_FailedDialogCancellation.InvokeCancellationRequested();
    }

    private void LanguagesComboBox_OnSelectionChanged(
        object sender,
        SelectionChangedEventArgs e)
    {
        // The cast assumes every combo box item is a TextLanguageInfo. The setting is saved right
        // away.
        App.SettingsManager.SetSettingValue(UiSettings.General.LanguageId,
           ((TextLanguageInfo)languagesComboBox.SelectedItem).Id);
        App.SettingsManager.Save();
    }

    private void AutoRunOnCheckBox_OnChecked(
        object sender,
        RoutedEventArgs e)
    {
        // Checked events raised while the window is not visible are ignored, so setting IsChecked
        // from code at that time does not write back to the configuration.
        if (!IsVisible)
        {
            return;
        }
        try
        {
            var commonConfigurationService = App.CommonConfigurationService;
            // Returns when auto start is already on. This also ends the chain started when
            // UpdateAutoRunCheckBoxes sets IsChecked and raises this handler again.
            if (commonConfigurationService.GetIsAutoStartedOnStartup())
            {
                return;
            }
            commonConfigurationService.SetIsAutoStartedOnStartup(true);
            UpdateAutoRunCheckBoxes();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
    }

    private void AutoRunOffCheckBox_OnChecked(
        object sender,
        RoutedEventArgs e)
    {
        if (!IsVisible)
        {
            return;
        }
        try
        {
            var commonConfigurationService = App.CommonConfigurationService;
            if (!commonConfigurationService.GetIsAutoStartedOnStartup())
            {
                return;
            }
            commonConfigurationService.SetIsAutoStartedOnStartup(false);
            UpdateAutoRunCheckBoxes();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
    }

    /// <summary>
    /// Keeps the two check boxes mutually exclusive, based on the service's value. If the service
    /// call throws, both keep their current state.
    /// </summary>
    private void UpdateAutoRunCheckBoxes()
    {
        try
        {
            var autoStartedOnStartup =
               App.CommonConfigurationService.GetIsAutoStartedOnStartup();
            autoRunOnCheckBox.IsChecked = autoStartedOnStartup;
            autoRunOffCheckBox.IsChecked = !autoStartedOnStartup;
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
    }

    private void InfoButton_OnClick(
        object sender,
        RoutedEventArgs e)
    {
        // A pack URI to the icon embedded in the application's resources.
        var uri = new Uri("pack://application:,,,/_Resources/_Application/AppManager.ico",
           UriKind.RelativeOrAbsolute);
        var aboutBoxInfo = new AboutBoxInfo
        {
            ApplicationImage = new BitmapImage(uri),
            ApplicationName = GetApplicationNameWithVersion(),
            Version = GetFullVersion(),
            CopyrightYear = Convert.ToInt32("2026",
               CultureInfo.InvariantCulture)
        };
        AboutBoxDialog.ShowDialog(Application.Current.MainWindow, aboutBoxInfo);
    }

    private static string GetApplicationNameWithVersion()
    {
        return "Unified-E App Manager " + GetVersion();
    }

    private static string GetVersion()
    {
        return GetFullVersion().ToString();
    }

    private static Version GetFullVersion()
    {
        return Version.Parse(FileVersionInfo.GetVersionInfo(
           Assembly.GetExecutingAssembly().Location).FileVersion);
    }

    private async void HelpButton_OnClick(
        object sender,
        RoutedEventArgs e)
    {
        // Passes the first two characters of the language id as the documentation language and
        // cancels after 10,000 ms. The error dialog appears only if the call fails while the
        // window is still visible.
        if (!await OnlineDocumentationAccess.ShowDocumentationFileAsync(App.DataPath,
               App.ApplicationGuid, "AppManager", GetFullVersion(),
               RootUrlProvider.UnifiedEBaseUrl + "/SoftwareDocumentationFile?name=AppManager",
               TextService.UiInstance.CurrentLanguage.Id.Substring(0, 2),
               new CancellationTokenSource(10000).Token) && IsVisible)
        {
            OnlineDocumentationAccess.ShowOnlineDocumentationErrorDialog(
               "Unified-E App Manager");
        }
    }

    Window IApplicationUpdaterClient.MainWindow => this;

    string IApplicationUpdaterClient.InternalApplicationName => "AppManager";

    string IApplicationUpdaterClient.DisplayApplicationName => "Unified-E App Manager";

    Version IApplicationUpdaterClient.CurrentVersion => GetFullVersion();

    string IApplicationUpdaterClient.UpdatesDirectory => Path.Combine(App.DataPath, "Updates");

    SettingsManager IApplicationUpdaterClient.SettingsManager => App.SettingsManager;

    /// <summary>
    /// Clears any pending setup file and always allows the install to go ahead.
    /// </summary>
    bool IApplicationUpdaterClient.PrepareInstall()
    {
        App.SetupFileToRun = null;
        return true;
    }

    void IApplicationUpdaterClient.InstallCanceled()
    {
    }

    /// <summary>
    /// Stores the setup file to run, then exits the application with a forced service shutdown.
    /// </summary>
    void IApplicationUpdaterClient.Close(
        string setupFile)
    {
        App.SetupFileToRun = setupFile;
        App.IsServiceShutdownForced = true;
        Exit();
    }

    private async void CheckForUpdateButton_OnClick(
        object sender,
        RoutedEventArgs e)
    {
        // Marked handled before awaiting, because routed event handling finishes at the first
        // await.
        e.Handled = true;
        await ApplicationUpdater.CheckForUpdateAsync(this);
    }

    private void Settings_OnClick(
        object sender,
        RoutedEventArgs e)
    {
        // Current values are read one at a time. On failure, logsDir and logPeriod stay null and
        // are passed to the dialog that way.
        string logsDir = null;
        var settingValue = App.SettingsManager.GetSettingValue<int>(
           UiSettings.General.MaxLogEntriesInView);
        int? logPeriod = null;
        try
        {
            logsDir = App.CommonConfigurationService.GetLogsDirectory();
            logPeriod = App.CommonConfigurationService.GetMaxLogHistoryInMonths();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
        var logSettings = new BrideVik.ApplicationServer.UI.UserControls.LogSettings(logsDir, settingValue, logPeriod);
        ServiceAccountSettings serviceAccountSettings = null;
        try
        {
            serviceAccountSettings =
               App.CommonConfigurationService.GetServiceAccountSettings();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
        // Without service account settings the dialog is not shown at all.
        if (serviceAccountSettings == null)
        {
            return;
        }
        var isRemoteInstallGranted = false;
        try
        {
            isRemoteInstallGranted = App.CommonConfigurationService.IsRemoteInstallGranted();
        } catch (Exception ex)
        {
            AppTracer.WriteLine(ex);
        }
        var settingsDialog = new BrideVik.ApplicationServer.UI.Dialogs.SettingsDialog(logSettings, serviceAccountSettings, isRemoteInstallGranted);
        settingsDialog.Owner = Application.Current.MainWindow;
        var dialogResult = settingsDialog.ShowDialog();
        // Busy state is set after the dialog closes, whether or not it was confirmed.
        UIUtilities.SetBusyState(true);
        if (dialogResult.GetValueOrDefault())
        {
            // Each group of changes is applied on its own, so a failure in one does not stop the
            // others.
            if (settingsDialog.NewLogsSettings != null)
            {
                try
                {
                    App.SettingsManager.SetSettingValue(
                       UiSettings.General.MaxLogEntriesInView,
                       settingsDialog.NewLogsSettings.MaxLogEntriesInView);
                    App.SettingsManager.Save();
                    App.CommonConfigurationService.SetMaxLogHistoryInMonths(
                       settingsDialog.NewLogsSettings.LogPeriodInMonths);
                } catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
            if (settingsDialog.NewServiceAccountSettings != null)
            {
                var isServiceAccountApplied = false;
                try
                {
                    isServiceAccountApplied = App.CommonConfigurationService.SetServiceAccountSettings(
                       settingsDialog.NewServiceAccountSettings);
                } catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    isServiceAccountApplied = false;
                }
                // Only a failed service account change is reported to the user; the other failures
                // are only traced.
                if (!isServiceAccountApplied)
                {
                    FeedbackDialog.ShowCriticalErrorMessage(
                       TextService.GetUiInstanceString("Settings.Title"),
                       TextService.GetUiInstanceString(
                          "Settings.ErrorWhileApplyingServiceAccount"));
                }
            }
            if (settingsDialog.NewIsAppDesignerAccessGranted.HasValue)
            {
                try
                {
                    App.CommonConfigurationService.SetIsRemoteInstallGranted(
                       settingsDialog.NewIsAppDesignerAccessGranted.Value);
                } catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
        }
    }

    private async void CheckIfServiceLoginCorrect()
    {
        try
        {
            // If the running account matches the configured one, the method returns. An exception
            // while comparing falls through to the warning.
            var runningServiceAccount = App.CommonConfigurationService.GetRunningServiceAccount();
            var serviceAccountSettings = App.CommonConfigurationService.GetServiceAccountSettings();
            if (WindowsServiceLoginUtilitites.AreAccountsEqual(runningServiceAccount,
                   serviceAccountSettings))
            {
                return;
            }
        } catch (Exception)
        {
        }
        // Waits 3 s, then checks once a second until no dialog is open and the window is visible,
        // not minimized and has a non-zero width.
        await Task.Delay(3000);
        while (IsDialogOpened() || !IsVisible || WindowState == WindowState.Minimized ||
               ActualWidth == 0.0)
        {
            await Task.Delay(1000);
        }
        FeedbackDialog.ShowMessage("Unified-E App Manager",
           TextService.GetUiInstanceString("MainWindow.WindowsServiceLoginError"),
           FeedbackType.Warning);
    }

    private async void ShowFailedDialog(
        bool showDelayed)
    {
        // Called with true from RefreshStatus, which gives a short failure 2 s to clear before
        // anything is shown.
        if (showDelayed)
        {
            await Task.Delay(2000);
        }
        while (IsDialogOpened() || !IsVisible || WindowState == WindowState.Minimized)
        {
            await Task.Delay(1000);
        }
        // Checked again after waiting, because the server may have recovered in the meantime.
        if (m_ServerStatusProvider.BaseState != ServerBaseState.Failed)
        {
            return;
        }
        var stateText = m_ServerStatusProvider.StateText;
        var helpText = m_ServerStatusProvider.HelpText;
        // A reference comparison against the current state text, so an identical error object that
        // has already been shown is skipped.
        if (m_LastDisplayedErrorText == m_ServerStatusProvider.StateText)
        {
            return;
        }
        if (stateText != null)
        {
            // The message is the state text plus ".", followed by the help text on a new line if
            // there is one.
            var message = stateText.Text + ".";
            if (helpText != null)
            {
                message = message + Environment.NewLine + helpText.Text;
            }
            FeedbackWindowDialog.ShowDialog("Unified-E App Manager", message, true, owner: this,
               cancallationCallback: m_FailedDialogCancellation);
            m_LastDisplayedErrorText = stateText;
        }
    }

    /// <summary>
    /// Returns true while a feedback dialog is displaying or any open window is an
    /// ExtendedDialogWindow. An exception while checking counts as no dialog open.
    /// </summary>
    internal static bool IsDialogOpened()
    {
        try
        {
            if (FeedbackDialog.IsDisplaying)
            {
                return true;
            }
            foreach (Window window in Application.Current.Windows)
            {
                if (window is ExtendedDialogWindow)
                {
                    return true;
                }
            }
        } catch (Exception)
        {
        }
        return false;
    }

    private void OnNavigate(
        object sender,
        System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        try
        {
            // Hyperlink targets are handed to the support mail client, and errors are swallowed.
            // Marking the event handled stops the default navigation.
            FeedbackWindowDialog.TryStartSupportEmailClient(e.Uri.AbsoluteUri);
        } catch (Exception)
        {
        }
        e.Handled = true;
    }

    private void ShowVersionHistoryButton_OnClickk(
        object sender,
        RoutedEventArgs e)
    {
        // Modal and owned by this window.
        var versionHistoryDialog = new VersionHistoryDialog(this);
        versionHistoryDialog.Owner = this;
        versionHistoryDialog.ShowDialog();
    }
}
