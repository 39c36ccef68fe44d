/*
 * Shows and changes how the server communicates: the gateway operation mode, the UPnP or manual
 * port forwarding choice, the server name and the login state. A mode change starts in a combo box
 * or radio button handler. SetOperationMode then disables the group boxes, starts a polling timer
 * and runs the store inside a task dialog on a pool thread. The timer's tick handler enables the
 * groups again once the stored mode matches the selection. The pool thread reports a failed store
 * through a volatile flag that the UI thread reads once the dialog call returns. Server status
 * changes and requests from the child panels lead to Refresh, which redraws the server name, the
 * login image and the login text.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.UI.ViewModel;
using BrideVik.TaskExecution;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    public partial class CommunicationPanel : UserControl
    {
        // Set by the background task when storing the new operation mode fails.
        private volatile bool m_OperationModeSetFailed;

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of the CommunicationPanel class.
        /// </summary>
        public CommunicationPanel()
        {
            InitializeComponent();

            // In the designer, the event wiring and the configuration reads below are skipped, so
            // the control can render without a running application.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // The displayed server name is re-read whenever the identity panel reports an address
            // change.
            serverIdentityPanel.ServerAddressInfoChanged += (sender, args) => UpdateCurrentServerLogin();

            operationModeComboBox.ItemsSource = GatewayOperationModeEntry.AllEntries;
            operationModeComboBox.DisplayMemberPath = "DisplayName.Text";
            // Runs before the control is loaded, so the SelectionChanged handler raised by setting
            // SelectedItem returns early and stores nothing.
            UpdateOperationMode();

            serverIdentityPanel.UpdateRequested += (sender, args) => Refresh();
            communicationSetupStatesPanel.UpdateRequested += (sender, args) => Refresh();

            // Passing an empty property name subscribes to changes of every property, and the
            // handler is held weakly. This Refresh path stays active whether or not the panel is
            // visible.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(
                App.ServerStatusProvider,
                (sender, args) => Refresh(),
                string.Empty);

            UpdateCurrentServerLogin();

            // This adds a second, strong subscription that exists only while the panel is visible,
            // so the login display follows status changes while it is shown.
            IsVisibleChanged += CommunicationPanel_IsVisibleChanged;
        }

        private void CommunicationPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Attach and detach come in pairs on each visibility change, so at most one
                // subscription exists at a time.
                App.ServerStatusProvider.PropertyChanged += ServerStatusProvider_PropertyChanged;
            }
            else
            {
                App.ServerStatusProvider.PropertyChanged -= ServerStatusProvider_PropertyChanged;
            }
        }

        private void ServerStatusProvider_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateCurrentServerLogin();
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Updates the operation mode controls from the configuration.
        /// </summary>
        internal void UpdateOperationMode()
        {
            GatewayOperationMode selectedMode;

            try
            {
                // If the mode cannot be read, the method returns and the controls keep their
                // current state.
                selectedMode = App.CommonConfigurationService.GetGatewayOperationMode();
            }
            catch (Exception)
            {
                return;
            }

            // The combo box shows DirectManual under the DirectUpnp entry, and the radio buttons
            // tell the two apart. For example, a stored DirectManual selects the DirectUpnp entry,
            // checks the manual button and shows the port forwarding panel. First throws if no
            // entry carries the mapped value.
            var selectedEntryMode = selectedMode == GatewayOperationMode.DirectManual
                ? GatewayOperationMode.DirectUpnp
                : selectedMode;

            GatewayOperationModeEntry modeEntry =
                operationModeComboBox.ItemsSource
                    .Cast<GatewayOperationModeEntry>()
                    .First(
                        a =>
                            a.Value == selectedEntryMode);

            // When the control is loaded, the selection handler defers its work through the
            // dispatcher. The radio buttons set below are therefore already updated when that work
            // reads the selection, and a selection matching the stored mode leads SetOperationMode
            // to store nothing.
            operationModeComboBox.SelectedItem = modeEntry;

            if (selectedMode == GatewayOperationMode.DirectUpnp
                || selectedMode == GatewayOperationMode.DirectManual)
            {
                useUpnpRadioButton.IsChecked = selectedMode == GatewayOperationMode.DirectUpnp;
                // IsChecked is a nullable bool, so the manual button receives the negation of the
                // UPnP button's value.
                manualRadioButton.IsChecked = !useUpnpRadioButton.IsChecked;
            }

            this.portForwardingPanel.Visibility
                = selectedEntryMode == GatewayOperationMode.DirectUpnp
                    ? Visibility.Visible
                    : Visibility.Collapsed;

            this.UpdateOperationModeControls(selectedMode);
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Applies the operation mode selected in the combo box.
        /// </summary>
        private void OperationModeComboBox_OnSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Ignores selections made during construction or before loading, such as the initial
            // selection made from the stored mode.
            if (!IsLoaded)
            {
                return;
            }

            // The work is deferred through the dispatcher so that it runs after the current
            // selection change has finished.
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    var entry = operationModeComboBox.SelectedItem as GatewayOperationModeEntry;

                    if (entry != null)
                    {
                        // Here the panel is Hidden rather than Collapsed, which keeps its layout
                        // space reserved.
                        portForwardingPanel.Visibility
                            = entry.Value == GatewayOperationMode.DirectUpnp
                                ? Visibility.Visible
                                : Visibility.Hidden;
                    }

                    this.SetOperationMode();
                    App.ServerStatusProvider.Refresh();
                }));
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Applies the selected operation mode.
        /// </summary>
        private void SetOperationMode()
        {
            try
            {
                // An exception from this read, or from any other step before the catch, enables
                // every group box again.
                var oldMode = App.CommonConfigurationService.GetGatewayOperationMode();
                var newMode = this.GetSelectedMode();

                // A missing selection (None) or a selection equal to the stored mode stores
                // nothing and leaves the controls enabled.
                if (newMode != GatewayOperationMode.None && newMode != oldMode)
                {
                    // The groups stay disabled until the timer sees the stored mode match the
                    // selection; an exception thrown in this method or a failed store enables
                    // them here instead.
                    serverLoginExtendedGroupBox.IsEnabled = false;
                    serverIdentityPanel.IsEnabled = false;
                    communicationSetupGroupBox.IsEnabled = false;
                    operationModeGroupBox.IsEnabled = false;

                    // The timer polls every 500 ms until the stored mode equals the selected one,
                    // then enables the groups again. If setting the mode fails in the background
                    // task, the timer is stopped below and the groups are enabled again.
                    var dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Tick += dispatcherTimer_Tick;
                    // The interval is 500 milliseconds. DispatcherTimer raises Tick on this
                    // control's UI thread, so the tick handler can touch controls directly.
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    dispatcherTimer.Start();

                    // The flag is cleared before the dialog runs the background action and read
                    // once the dialog call returns.
                    this.m_OperationModeSetFailed = false;
                    this.SetOperationModeWithinTaskDialog(newMode);

                    if (this.m_OperationModeSetFailed)
                    {
                        dispatcherTimer.Stop();
                        serverLoginExtendedGroupBox.IsEnabled = true;
                        serverIdentityPanel.IsEnabled = true;
                        communicationSetupGroupBox.IsEnabled = true;
                        operationModeGroupBox.IsEnabled = true;
                        // After a failed store, the combo box and radio buttons are reset to the
                        // mode that is still stored.
                        this.UpdateOperationMode();
                        return;
                    }

                    // An informational message is shown whenever the change enters or leaves
                    // OfflineServer. It is queued on the dispatcher so that it appears after the
                    // current work finishes.
                    if (newMode == GatewayOperationMode.OfflineServer || oldMode == GatewayOperationMode.OfflineServer)
                    {
                        this.Dispatcher.BeginInvoke(new Action(
                            () =>
                                FeedbackDialog.ShowMessage(
                                    TextService.GetUiInstanceString("CommunicationPanel.OperationMode"),
                                    TextService.GetUiInstanceString(
                                        "CommunicationPanel.Feedback.RemoveAllUsers"),
                                    FeedbackType.Info,
                                    null)));
                    }
                }
            }
            catch (Exception)
            {
                serverLoginExtendedGroupBox.IsEnabled = true;
                serverIdentityPanel.IsEnabled = true;
                communicationSetupGroupBox.IsEnabled = true;
                operationModeGroupBox.IsEnabled = true;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Sets the operation mode within a task dialog.
        /// </summary>
        private void SetOperationModeWithinTaskDialog(GatewayOperationMode newMode)
        {
            TaskExecutionDialog.ShowDialog(
                Window.GetWindow(this),
                TextService.GetUiText("CommunicationPanel.SetOperationModeFeedback.Title"),
                TextService.GetUiText("CommunicationPanel.SetOperationModeFeedback.Message"),
                () => this.SetOperationModeActionAsync(newMode), CloseButtonType.Close);
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Sets the operation mode and adjusts the server login.
        /// </summary>
        private System.Threading.Tasks.Task<TaskExecutionResult> SetOperationModeActionAsync(GatewayOperationMode newMode)
        {
            // Runs on a pool thread so the configuration calls and the online key request do not
            // block the UI thread. Each step is wrapped separately: a failure is traced, and
            // the result reports an error only when storing the mode failed.
            return System.Threading.Tasks.Task.Run(
                () =>
                {
                    // If this store fails, the flag makes the result an error, but the login steps
                    // below still run.
                    try
                    {
                        App.CommonConfigurationService.SetGatewayOperationMode(newMode);
                    }
                    catch (Exception exception)
                    {
                        AppTracer.WriteLine(exception);
                        this.m_OperationModeSetFailed = true;
                    }

                    // Entering OfflineServer switches to an offline login only when no offline
                    // login is already set and the license is not hardware-bound. A stored offline
                    // key is used first, then a key fetched online. If neither yields a key, the
                    // login is left unchanged.
                    if (newMode == GatewayOperationMode.OfflineServer)
                    {
                        try
                        {
                            if (!App.CommonConfigurationService.GetIsOfflineServerLogin()
                                && !App.CommonConfigurationService.GetIsHardwareBoundLicense())
                            {
                                string licenseKey = App.CommonConfigurationService.GetOfflineLicenseKey();
                                string serverName = App.CommonConfigurationService.GetServerName();

                                if (string.IsNullOrEmpty(licenseKey))
                                {
                                    licenseKey = this.GetLicenseKeyOnline();
                                }

                                if (!string.IsNullOrEmpty(licenseKey))
                                {
                                    App.CommonConfigurationService.SetOfflineServerLogin(licenseKey, serverName);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            AppTracer.WriteLine(exception);
                        }
                    }

                    // Leaving OfflineServer switches back to an online login only when an offline
                    // login is active, the license is not hardware-bound, and both the server
                    // password and the server name are non-empty.
                    if (newMode != GatewayOperationMode.OfflineServer)
                    {
                        try
                        {
                            if (App.CommonConfigurationService.GetIsOfflineServerLogin()
                                && !App.CommonConfigurationService.GetIsHardwareBoundLicense())
                            {
                                string serverPassword = App.CommonConfigurationService.GetServerPassword();
                                string serverName = App.CommonConfigurationService.GetServerName();

                                if (!string.IsNullOrEmpty(serverPassword) && !string.IsNullOrEmpty(serverName))
                                {
                                    App.CommonConfigurationService.SetOnlineServerLogin(serverName, serverPassword, true);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            AppTracer.WriteLine(exception);
                        }
                    }

                    // An error result carries no message. A success result carries the localized
                    // completion text.
                    return new TaskExecutionResult(
                        this.m_OperationModeSetFailed ? TaskExecutionResultType.Error : TaskExecutionResultType.Succeeded,
                        this.m_OperationModeSetFailed ? null : TextService.GetUiText("CommunicationPanel.SetOperationModeFeedback.Completed"));
                });
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the selected mode.
        /// </summary>
        private GatewayOperationMode GetSelectedMode()
        {
            // Returns None when nothing is selected. Callers treat None as "do nothing".
            var entry = operationModeComboBox.SelectedItem as GatewayOperationModeEntry;

            if (entry != null)
            {
                var selectedMode = entry.Value;

                if (selectedMode == GatewayOperationMode.DirectUpnp)
                {
                    // A null or unchecked UPnP button gives DirectManual. For example, the
                    // DirectUpnp entry with the manual button checked yields DirectManual, which
                    // matches what UpdateOperationMode expects.
                    selectedMode = useUpnpRadioButton.IsChecked != null && useUpnpRadioButton.IsChecked.Value
                        ? GatewayOperationMode.DirectUpnp
                        : GatewayOperationMode.DirectManual;
                }

                return selectedMode;
            }
            else
            {
                return GatewayOperationMode.None;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Event handler for timer.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The selection is read on every tick, so changing the selection while polling changes
            // which stored mode counts as done.
            GatewayOperationMode selectedMode = this.GetSelectedMode();

            // With no selection there is nothing to compare against, so polling stops.
            if (selectedMode == GatewayOperationMode.None)
            {
                ((DispatcherTimer)sender).Stop();
                return;
            }

            GatewayOperationMode newMode;

            try
            {
                // A failed read is traced, and the next tick tries again.
                newMode = App.CommonConfigurationService.GetGatewayOperationMode();
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                return;
            }

            // The timer stops only when the stored mode matches the selection. Until then the
            // groups stay disabled, and polling continues every 500 ms.
            if (selectedMode == newMode)
            {
                ((DispatcherTimer)sender).Stop();
                this.UpdateOperationModeControls(newMode);
                serverIdentityPanel.UpdateControlsAsync();
                communicationSetupStatesPanel.UpdateControls();

                serverLoginExtendedGroupBox.IsEnabled = true;
                serverIdentityPanel.IsEnabled = true;
                communicationSetupGroupBox.IsEnabled = true;
                operationModeGroupBox.IsEnabled = true;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Updates the mode description.
        /// </summary>
        private void UpdateOperationModeControls(GatewayOperationMode newMode)
        {
            IMultiLanguageText text = null;

            if (newMode != GatewayOperationMode.None)
            {
                // The text key is the mode's enum name appended to a prefix, for example
                // "CommunicationPanel.ModeDescription.DirectUpnp".
                string key = "CommunicationPanel.ModeDescription." + newMode;
                text = TextService.UiInstance.GetText(key);
            }

            // If the key has no text, or the mode is None, the binding is cleared instead of being
            // bound to a null text.
            if (text != null)
            {
                text.BindToProperty(this.modeDescriptionTextBlock, TextBlock.TextProperty);
            }
            else
            {
                BindingOperations.ClearBinding(this.modeDescriptionTextBlock, TextBlock.TextProperty);
            }

        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Applies the selected forwarding mode.
        /// </summary>
        private void UseUpnpRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            this.SetOperationMode();
            App.ServerStatusProvider.Refresh();
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Applies the selected forwarding mode.
        /// </summary>
        private void ManualRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            this.SetOperationMode();
            App.ServerStatusProvider.Refresh();
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        private void Refresh()
        {
            serverIdentityPanel.UpdateControlsAsync();
            communicationSetupStatesPanel.UpdateControls();
            this.UpdateCurrentServerLogin();
        }
        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Updates the login state.
        /// </summary>
        private void UpdateCurrentServerLogin()
        {
            var currentServerName = this.GetCurrentServerName();

            // A missing server name, or a failed read (GetCurrentServerName returns null), shows
            // the localized "not set" text through a binding.
            if (string.IsNullOrEmpty(currentServerName))
            {
                TextService.UiInstance.GetText("CommunicationPanel.NotSet").BindToProperty(
                    serverNameTextBox,
                    TextBox.TextProperty);
            }
            else
            {
                // The binding is cleared first, so that the plain text assignment below is not
                // replaced by the "not set" text.
                BindingOperations.ClearBinding(serverNameTextBox, TextBox.TextProperty);

                // The text is assigned only when it differs, so unchanged names do not reset the
                // box's contents.
                if (currentServerName != serverNameTextBox.Text)
                {
                    serverNameTextBox.Text = currentServerName;
                }
            }

            IStateListener provider;

            // When the relay is reported as not supported, the application access listener's image
            // and text are shown instead of the login listener's.
            if (App.ServerStatusProvider.ApplicationAccess.State
                 == ApplicationAccessListenerState.RelayNotSupported)
            {
                provider = App.ServerStatusProvider.ApplicationAccess;
            }
            else
            {
                provider = App.ServerStatusProvider.Login;
            }

            var image = provider.Image;

            // A null image collapses the image control rather than leaving an empty gap.
            loginStateImage.Visibility = image == null
                ? Visibility.Collapsed
                : Visibility.Visible;

            if (loginStateImage.Source != image)
            {
                loginStateImage.Source = image;
            }

            IMultiLanguageText text = provider.Text;

            if (text != null)
            {
                text.BindToProperty(loginStateLabel, TextBlock.TextProperty);
            }
            else
            {
                BindingOperations.ClearBinding(loginStateLabel, TextBlock.TextProperty);
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Shows the manage license dialog.
        /// </summary>
        private void LoginServerButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new Dialogs.ManageLicenseDialog();
            dialog.Owner = Application.Current.MainWindow;

            bool? dialogResult = dialog.ShowDialog();

            // ShowDialog returns a nullable bool. Only an explicit true refreshes the server
            // status.
            if (dialogResult != null && dialogResult.Value)
            {
                App.ServerStatusProvider.Refresh();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the name of the current server.
        /// </summary>
        private string GetCurrentServerName()
        {
            string serverName = null;

            try
            {
                // Any read failure is swallowed, so callers get null and treat it like an unset
                // name.
                serverName = App.CommonConfigurationService.GetServerName();
            }
            catch (Exception)
            {
            }

            return serverName;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Shows the get license dialog.
        /// </summary>
        private void RegisterAccountHyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ServerUiUtilities.ShowGetLicenseDialog();
            // The stored mode is re-read after the license dialog so the controls reflect any
            // change made there.
            this.UpdateOperationMode();
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Handles the RequestNavigate event of the licenseDetailsHyperLink control.
        /// </summary>
        private void LicenseDetailsHyperLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ServerLicenseInfo licenseInfo = null;
            int allUsersCount = 0;

            // If the user count read fails after the license info was read, the dialog still opens
            // with a count of 0.
            try
            {
                licenseInfo = App.CommonConfigurationService.GetServerLicenseInfo();
                allUsersCount = App.CommonConfigurationService.GetAllUsersCount();
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            // A null license info, whether returned by the call or left unset by a failure, shows
            // an informational message instead of the details dialog.
            if (licenseInfo == null)
            {
                FeedbackDialog.ShowMessage(
                    TextService.GetUiInstanceString("LicenseDetailsDialog.Title"),
                    TextService.GetUiInstanceString("LicenseDetailsDialog.Feedback.CantGetLicenseDetails"),
                    FeedbackType.Info,
                    null);
            }
            else
            {
                var dialog = new LicenseDetailsDialog(licenseInfo, allUsersCount);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Event handler for request navigation.
        /// </summary>
        private void ManageAccountHyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URL is the base URL, a slash, the current UI language and the login path.
            // Marking the event as handled stops the hyperlink's default navigation.
            ServerUiUtilities.NavigateTo(RootUrlProvider.CalvaTecBaseUrl + "/" + ServerUiUtilities.GetUrlLanguage() + "/Clients/Home/LogIn");
            e.Handled = true;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Requests the license key on server.
        /// </summary>
        private string GetLicenseKeyOnline()
        {
            string domain;
            string gateway;
            string serverName = this.GetCurrentServerName();

            // The server name must be non-empty and must split into domain and gateway parts.
            // Otherwise no request is sent and null is returned.
            if (string.IsNullOrEmpty(serverName)
                || !WebUtilities.GetServerNameParts(serverName, out domain, out gateway))
            {
                return null;
            }

            // A 5000 ms timeout on the token cancels both the request and the wait below.
            var cancellationTokenSource = new System.Threading.CancellationTokenSource(5000);

            try
            {
                using (var webClient = new LicenseServiceClient(DefaultWebServiceContext.Instance))
                {
                    using (var awaiter = new AwaitWithoutSynchronizationContextHelper())
                    {
                        // The request sends the domain and gateway parts together with the stored
                        // server id and server password.
                        var task = webClient.GetMachineLicenseKeyAsync(
                            new GetMachineLicenseKeyRequest
                            {
                                DomainName = domain,
                                GatewayName = gateway,
                                MachineId = App.CommonConfigurationService.GetServerId(),
                                Password = App.CommonConfigurationService.GetServerPassword()
                            },
                            cancellationTokenSource.Token);

                        // The call waits on this thread, the pool thread of
                        // SetOperationModeActionAsync, until the task ends or the token is
                        // cancelled. Result is then read from the task.
                        awaiter.Await(task, cancellationTokenSource.Token);
                        GetMachineLicenseKeyResponse response = task.Result;
                        return response.Licensekey;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure in the request or the wait is traced, and null is returned, so the
                // caller leaves the offline login unchanged.
                AppTracer.WriteLine(exception);
            }

            cancellationTokenSource.Dispose();

            return null;
        }

        private void UpnpDiagnosisButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new Dialogs.UpnpDiagnosisDialog();
            // The diagnosis dialog is owned by the window containing this panel and opens modally.
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }
    }
}
