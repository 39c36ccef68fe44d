/*
 * Shows the server's local-network, internet, port and messaging-service identity, refreshing it
 * from ServerUiUtilities when loaded, whenever the panel becomes visible, and every two seconds
 * while it stays visible. Each refresh fetches update data asynchronously, picks the visible
 * panels for the gateway operation mode, fills their text boxes, then stores the new address info
 * and raises ServerAddressInfoChanged only when the object reference changes. The setting buttons
 * read the current value from App.CommonConfigurationService, show an owned dialog, write a
 * changed value back, and then refresh directly or raise UpdateRequested. Configuration exceptions
 * are written to AppTracer and do not propagate.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.TaskExecution;
using BrideVik.Web.Interfaces;
using System.Threading.Tasks;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    public partial class ServerIdentityPanel : UserControl
    {
        /// <summary>
        /// Drives the periodic refresh; it ticks on this control's dispatcher at ContextIdle
        /// priority, so a tick waits until higher-priority UI work is done, and only visibility
        /// changes start and stop it.
        /// </summary>
        private readonly DispatcherTimer m_Timer;

        public ServerIdentityPanel()
        {
            InitializeComponent();

            // The first refresh happens on Loaded, whether or not the timer is running yet.
            Loaded += (sender, args) => UpdateControlsAsync();

            m_Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
            // Starts disabled; ServerIdentityPanel_IsVisibleChanged starts it, so a hidden panel
            // does not poll.
            m_Timer.IsEnabled = false;
            // 2000 ms between refreshes.
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 2000);
            m_Timer.Tick += (sender, args) => UpdateControlsAsync();

            IsVisibleChanged += ServerIdentityPanel_IsVisibleChanged;
        }

        public event EventHandler UpdateRequested;
        /// <summary>
        /// When true, UpdateControls collapses the edit buttons; it is read on every refresh, so a
        /// change takes effect at the next tick.
        /// </summary>
        public bool IsReadOnlyPanel { get; set; }

        /// <summary>
        /// Last address info received; null before the first fetch completes or when a fetch
        /// returned no data.
        /// </summary>
        public BrideVik.ApplicationServer.Interfaces.ServerAddressInfo ServerAddressInfo { get; private set; }
        public event EventHandler ServerAddressInfoChanged;

        private void ServerIdentityPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                m_Timer.Start();
                // Refreshes at once on becoming visible instead of waiting up to two seconds for
                // the first tick.
                UpdateControlsAsync();
            }
            else
            {
                m_Timer.Stop();
            }
        }


        /// <summary>
        /// Async void so it can be attached directly to Loaded, Tick and the button handlers; it is
        /// always started from the UI thread, so the code after the await runs there too and can
        /// touch the controls.
        /// </summary>
        public async void UpdateControlsAsync()
        {
            ServerIdentityUpdateData data = await ServerUiUtilities.GetServerIdentityUpdateDataAsync();
            // A null result leaves the controls as they are, but UpdateServerAddressInfo below
            // still clears ServerAddressInfo.
            if (data != null)
            {
                UpdateControls(data.ServerAddressInfo, data.GatewayOperationMode, data.NetworkAdapterInfo, data.MessagingServiceUrl);
            }

            UpdateServerAddressInfo(data);
        }

        /// <summary>
        /// Compares by reference: a freshly fetched object with identical values still raises
        /// ServerAddressInfoChanged, while two null results in a row do not.
        /// </summary>
        private void UpdateServerAddressInfo(ServerIdentityUpdateData data)
        {
            var prevServerAddressInfo = ServerAddressInfo;

            if (data == null)
            {
                ServerAddressInfo = null;
            }
            else
            {
                ServerAddressInfo = data.ServerAddressInfo;
            }

            if (!ReferenceEquals(prevServerAddressInfo, ServerAddressInfo))
            {
                ServerAddressInfoChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works in two passes: first it sets panel and button visibility from the mode and
        /// IsReadOnlyPanel, then it fills only the panels that pass made visible, so the later
        /// checks depend on the Visibility values set here.
        /// </summary>
        private void UpdateControls(BrideVik.ApplicationServer.Interfaces.ServerAddressInfo serverAddressInfo, GatewayOperationMode mode, NetworkAdapterInfo networkAdapterInfo, string messagingServiceUrl)
        {
            // Relay mode shows only the messaging-service panel.
            if (mode == GatewayOperationMode.Relay)
            {
                messagingServicePanel.Visibility = Visibility.Visible;
                internetPanel.Visibility = Visibility.Collapsed;
                portPanel.Visibility = Visibility.Collapsed;
                localNetworkPanel.Visibility = Visibility.Collapsed;
            }
            else if (mode == GatewayOperationMode.LanOnly || mode == GatewayOperationMode.OfflineServer)
            {
                // LAN-only and offline-server modes show the local network and port panels,
                // without the internet or messaging panels.
                internetPanel.Visibility = Visibility.Collapsed;
                portPanel.Visibility = Visibility.Visible;
                // The local network panel always follows the port panel's visibility.
                localNetworkPanel.Visibility = portPanel.Visibility;
                setPortButton.Visibility = IsReadOnlyPanel ? Visibility.Collapsed : Visibility.Visible;
                messagingServicePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Every other mode shows the internet, port and local network panels.
                messagingServicePanel.Visibility = Visibility.Collapsed;
                internetPanel.Visibility = Visibility.Visible;

                // The external IP panel appears only for DirectUpnp and DirectManual; only
                // DirectManual also gets the set button below, and only when the panel is not
                // read-only.
                externalIpAddressPanel.Visibility = mode == GatewayOperationMode.DirectUpnp || mode == GatewayOperationMode.DirectManual 
                    ? Visibility.Visible 
                    : Visibility.Collapsed;

                internetHintLabel.Visibility = mode != GatewayOperationMode.DirectUpnp && !IsReadOnlyPanel
                    ? Visibility.Visible 
                    : Visibility.Collapsed;

                setExternalIpAddressButton.Visibility = mode == GatewayOperationMode.DirectManual && !IsReadOnlyPanel
                    ? Visibility.Visible 
                    : Visibility.Collapsed;

                // The port and adapter buttons are hidden whenever the panel is read-only.
                setPortButton.Visibility = IsReadOnlyPanel ? Visibility.Collapsed : Visibility.Visible;

                setNetworkAdapterButton.Visibility = IsReadOnlyPanel ? Visibility.Collapsed : Visibility.Visible;

                internetHintLabel.Visibility = mode == GatewayOperationMode.DirectManual 
                    ? Visibility.Visible 
                    : Visibility.Collapsed;

                portPanel.Visibility = Visibility.Visible;
                localNetworkPanel.Visibility = portPanel.Visibility;
            }

            // With no address info yet, every value box shows the localized searching text instead
            // of a value.
            if (serverAddressInfo == null)
            {
                // A single localized text object is bound to all five boxes.
                IMultiLanguageText text = GetSearchingText();
                text.BindToProperty(computerNameTextBox, TextBox.TextProperty);
                text.BindToProperty(localIpAddressTextBox, TextBox.TextProperty);
                text.BindToProperty(publicAddressTextBox, TextBox.TextProperty);
                text.BindToProperty(portTextBox, TextBox.TextProperty);
                text.BindToProperty(messagingServiceUrlTextBox, TextBox.TextProperty);
            }
            else
            {
                // Bindings left from an earlier searching or placeholder state are removed before
                // real values are written.
                BindingOperations.ClearBinding(computerNameTextBox, TextBlock.TextProperty);
                BindingOperations.ClearBinding(localIpAddressTextBox, TextBlock.TextProperty);
                BindingOperations.ClearBinding(publicAddressTextBox, TextBlock.TextProperty);
                BindingOperations.ClearBinding(portTextBox, TextBlock.TextProperty);
                BindingOperations.ClearBinding(messagingServiceUrlTextBox, TextBox.TextProperty);

                if (localNetworkPanel.Visibility == Visibility.Visible)
                {
                    // Writes only when the value differs, so the two-second refresh does not
                    // reassign unchanged text.
                    if (computerNameTextBox.Text != serverAddressInfo.LocalComputerName)
                    {
                        computerNameTextBox.Text = serverAddressInfo.LocalComputerName;
                    }
                
                    if (localIpAddressTextBox.Text != serverAddressInfo.LocalIpAddress)
                    {
                        localIpAddressTextBox.Text = serverAddressInfo.LocalIpAddress;
                    }

                    string adapterDisplayName = null;
                    if (networkAdapterInfo != null)
                    {
                        adapterDisplayName = networkAdapterInfo.DisplayName;
                    }

                    if (!string.IsNullOrEmpty(adapterDisplayName))
                    {
                        BindingOperations.ClearBinding(networkAdapterNameTextBox, TextBlock.TextProperty);

                        // Counts as active only if the adapter reports active and a local IP is
                        // known; an active adapter with an empty LocalIpAddress is therefore shown
                        // as inactive.
                        bool isNetworkAdapterActive = networkAdapterInfo.IsActive && !string.IsNullOrEmpty(serverAddressInfo.LocalIpAddress);
                        IMultiLanguageText networkAdapterStateText = 
                            TextService.UiInstance.GetText(isNetworkAdapterActive ? "ServerIdentity.NetworkAdapterActive" : "ServerIdentity.NetworkAdapterInactive");
                                              
                        // Produces the display name followed by the localized state text in
                        // parentheses.
                        TextService.UiInstance.GetFormattedText("{0} ({1})", 
                                        adapterDisplayName, networkAdapterStateText).BindToProperty(networkAdapterNameTextBox, TextBox.TextProperty);
                    }
                    else
                    {
                        IMultiLanguageText networkAdapterMissingText = TextService.UiInstance.GetText("ServerIdentity.Missing");

                        // No adapter at all shows as not specified, while an adapter whose display
                        // name is empty shows as missing.
                        if (networkAdapterInfo == null)
                        {
                            networkAdapterMissingText = TextService.UiInstance.GetText("ServerIdentity.NotSpecified");
                        }
                        
                        networkAdapterMissingText.BindToProperty(networkAdapterNameTextBox, TextBox.TextProperty);
                    }
                }


                // Filled only when the mode made the internet panel visible, so hidden panels keep
                // whatever they showed before.
                if (internetPanel.Visibility == Visibility.Visible)
                {
                    if (publicAddressTextBox.Text != serverAddressInfo.PublicAddress)
                    {
                        publicAddressTextBox.Text = serverAddressInfo.PublicAddress;
                    }

                    // An empty address is replaced by a placeholder binding: not found when the
                    // mode is DirectUpnp, not set for every other mode.
                    if (string.IsNullOrEmpty(serverAddressInfo.PublicAddress))
                    {
                        if (mode == GatewayOperationMode.DirectUpnp)
                        {
                            GetNotFoundText().BindToProperty(publicAddressTextBox, TextBox.TextProperty);
                        }
                        else
                        {
                            GetNotSetText().BindToProperty(publicAddressTextBox, TextBox.TextProperty);
                        }
                    }
                }

                if (portPanel.Visibility == Visibility.Visible)
                {
                    string portNumberString;

                    // LAN-only and offline modes show the local port; all other modes show the
                    // public port under the PortNumberAll label.
                    if (mode == GatewayOperationMode.LanOnly || mode == GatewayOperationMode.OfflineServer)
                    {
                        portNumberString = GetAsInvariantString(serverAddressInfo.LocalPort);

                        TextService.UiInstance.GetText("ServerIdentity.PortNumber").BindToProperty(portNumberLabel, TextBlock.TextProperty);
                    }
                    else
                    {
                        portNumberString = GetAsInvariantString(serverAddressInfo.PublicPort);

                        TextService.UiInstance.GetText("ServerIdentity.PortNumberAll").BindToProperty(portNumberLabel, TextBlock.TextProperty);
                    }


                    // A missing port gives null here, which leaves the box empty.
                    if (portTextBox.Text != portNumberString)
                    {
                        portTextBox.Text = portNumberString;
                    }
                }

                if (messagingServicePanel.Visibility == Visibility.Visible)
                {
                    if (messagingServiceUrlTextBox.Text != messagingServiceUrl)
                    {
                        messagingServiceUrlTextBox.Text = messagingServiceUrl;
                    }

                    // An empty URL gets a not-found placeholder, and the connection test button is
                    // disabled.
                    if (string.IsNullOrEmpty(messagingServiceUrl))
                    {
                        GetNotFoundText().BindToProperty(messagingServiceUrlTextBox, TextBox.TextProperty);
                    }

                    connectionTestButton.IsEnabled = !string.IsNullOrEmpty(messagingServiceUrl);
                }
            }
        }

        /// <summary>
        /// Formats the port culture-independently, so 8080 becomes "8080" whatever the UI culture
        /// is; no value gives null.
        /// </summary>
        private static string GetAsInvariantString(int? nullableInt32)
        {
            if (!nullableInt32.HasValue)
            {
                return null;
            }
            return nullableInt32.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// If reading the current address throws, no dialog is shown and no update is requested.
        /// </summary>
        private void SetExternalIpAddressButton_OnClick(object sender, RoutedEventArgs e)
        {
            string manualPublicAddress;

            try
            {
                manualPublicAddress = App.CommonConfigurationService.GetManualPublicAddress();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return;
            }

            // Owned by the main window, so it stays in front of that window and closes with it.
            PublicAddressDialog dialog = new PublicAddressDialog(manualPublicAddress)
            {                   
                Owner = Application.Current.MainWindow
            };

            // Saves only on OK with a changed address; a cancelled or unchanged dialog still leads
            // to UpdateRequested, but a failed save returns without raising it.
            if (dialog.ShowDialog() == true && manualPublicAddress != dialog.NewPublicAddress)
            {
                try
                {
                    App.CommonConfigurationService.SetManualPublicAddress(dialog.NewPublicAddress);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return;
                }              
            }

            if (UpdateRequested != null)
            {
                UpdateRequested(this, EventArgs.Empty);
            }
        }

        private static IMultiLanguageText GetSearchingText()
        {
            return TextService.UiInstance.GetText("ServerIdentity.Searching");
        }

        private static IMultiLanguageText GetNotFoundText()
        {
            return TextService.UiInstance.GetText("ServerIdentity.NotFound");
        }

        private static IMultiLanguageText GetNotSetText()
        {
            return TextService.UiInstance.GetText("ServerIdentity.NotSet");
        }

        private void SetNetworkAdapterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Stays null when no adapter is configured; the value is passed to the dialog.
            Guid? adapterGuid = null;

            try
            {
                NetworkAdapterInfo adapter = App.CommonConfigurationService.GetNetworkAdapter();

                if (adapter != null)
                {
                    adapterGuid = adapter.AdapterGuid;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return;
            }

            SelectNetworkAdapterDialog dialog = new SelectNetworkAdapterDialog(adapterGuid)
            {                
                Owner = Application.Current.MainWindow
            };

            bool? result = dialog.ShowDialog();

            // False or null from the dialog ends here, without saving or refreshing.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            
            try
            {
                App.CommonConfigurationService.SetNetworkAdapter(dialog.SelectedAdapter);
            }
            catch (Exception ex)
            {
                // A failed save is only traced, and the refresh below still runs.
                AppTracer.WriteLine(ex);
            }

            // Refreshes this panel directly instead of raising UpdateRequested.
            UpdateControlsAsync();
        }

        private void SetPortButton_OnClick(object sender, RoutedEventArgs e)
        {
            int portNumber;
            // The current box text is the starting value; if it does not parse, for example while
            // the searching placeholder is shown, the button does nothing, not even raise
            // UpdateRequested.
            if (!int.TryParse(portTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out portNumber))
            {
                return;
            }

            EditPortNumberDialog dialog = new EditPortNumberDialog(portNumber)
            {               
                Owner = Application.Current.MainWindow
            };

            // Only a confirmed, different port is saved, through a progress dialog that runs
            // SetNewPortAsync; UpdateRequested is raised after this either way.
            if (dialog.ShowDialog() == true && portNumber != dialog.NewPortNumber)
            {
                TaskExecutionDialog.ShowDialog(Window.GetWindow(this),
                    TextService.GetUiText("ServerIdentity.SetPortFeedback.Title"),
                    TextService.GetUiText("ServerIdentity.SetPortFeedback.Message"),
                    () => SetNewPortAsync(dialog.NewPortNumber),
                    CloseButtonType.Close, false, false, null, true);
            }

            if (UpdateRequested != null)
            {
                UpdateRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Saves the port at the service; success comes with a restart message, a failure is traced
        /// and reported with its message.
        /// </summary>
        private Task<TaskExecutionResult> SetNewPortAsync(int newPortNumber)
        {
            // Task.Run moves the SetPort call off the UI thread.
            return Task.Run(() =>
            {
                try
                {
                    App.CommonConfigurationService.SetPort(newPortNumber);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    // The exception message is passed through GetInvariantText together with the
                    // localized failure title.
                    return new TaskExecutionResult(TextService.GetUiText("ServerIdentity.SetPortFeedback.Failed"), TextService.UiInstance.GetInvariantText(ex.Message));
                }
                return new TaskExecutionResult(TaskExecutionResultType.Succeeded,
                    TextService.GetUiText("ServerIdentity.SetPortFeedback.RestartApplication"));
            });
        }

        private void ConnectionTestButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            // Unlike the direct test, this delegate queries reachability synchronously wherever it
            // is invoked and wraps the outcome in a completed task.
            Func<Task<TaskExecutionResult>> task = () =>
            {
                try
                {
                    GatewayReachabilityViaMessagingServiceType messagingServiceConnection = App.CommonConfigurationService.GetGatewayReachabilityViaMessagingService();
                    // Any state other than OkAlive, like any exception, ends in the failed result.
                    if (messagingServiceConnection == GatewayReachabilityViaMessagingServiceType.OkAlive)
                    {
                        return Task.FromResult(new TaskExecutionResult(TaskExecutionResultType.Succeeded, TextService.GetUiText("ServerIdentity.ConnectionTest.Succeeded")));
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }

                return Task.FromResult(new TaskExecutionResult(TaskExecutionResultType.Error, TextService.GetUiText("ServerIdentity.ConnectionTest.Failed")));
            };

            TaskExecutionDialog.ShowDialog(Window.GetWindow(this),
                TextService.GetUiText("ServerIdentity.ConnectionTest"),
                TextService.GetUiText("ServerIdentity.ConnectionTest.Connecting"),
                task,
                CloseButtonType.Close);
        }

        private void DirectConnectionTestButton_OnClick(object sender, RoutedEventArgs args)
        {
            // The online-service check runs on the thread pool; a false result and an exception
            // both give the failed result.
            Func<Task<TaskExecutionResult>> task = () =>
            {
                return Task.Run(() =>
                {
                    try
                    {                  
                        if (App.CommonConfigurationService.IsDirectInternetReachableViaOnlineService())
                        {
                            return new TaskExecutionResult(TaskExecutionResultType.Succeeded, TextService.GetUiText("ServerIdentity.ConnectionTest.Succeeded"));
                        }
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                    }
                    return new TaskExecutionResult(TaskExecutionResultType.Error, TextService.GetUiText("ServerIdentity.ConnectionTest.Failed"));
                });
            };

            TaskExecutionDialog.ShowDialog(Window.GetWindow(this),
                TextService.GetUiText("ServerIdentity.ConnectionTest"),
                TextService.GetUiText("ServerIdentity.ConnectionTest.Connecting"),
                task,
                CloseButtonType.Close);
        }
    }
}
