/*
 * A WPF dialog that lets an operator open a timed registration window for one application's device
 * and shows the connection data as a QR code. The constructor proposes a unique default device
 * name and reads server and user-role settings. The start button asks the configuration service
 * for a PIN and toggles into cancel mode. A 500 ms DispatcherTimer started at Loaded polls the
 * registration state and remaining time, and drops back to the idle state once registration is no
 * longer allowed. When the service reports a last registered user, the dialog raises
 * NewUserRegistered and closes, and closing always blocks further registration. The shared flag
 * m_IsPinActive decides the QR image, the button caption and whether editing is allowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.UserControls;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    ///     Interaction logic for RegisterOperatorDeviceDialog.xaml
    /// </summary>
    public partial class RegisterOperatorDeviceDialog
    {
        /// <summary>
        /// Backs the device name text box through the binding that AddNameValidation creates; the
        /// constructor seeds it with GetNextUserName.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(
            "UserName", typeof(string), typeof(RegisterOperatorDeviceDialog), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to true; it turns false once a PIN has been generated and true again when the
        /// registration is cancelled.
        /// </summary>
        public static readonly DependencyProperty IsEditingAllowedProperty = DependencyProperty.Register(
            "IsEditingAllowed", typeof(bool), typeof(RegisterOperatorDeviceDialog), new PropertyMetadata(true));

        /// <summary>
        /// Passed to every configuration service call to select which application's users, roles
        /// and registration state are meant.
        /// </summary>
        private readonly string m_ApplicationGuid;
        private readonly string m_ApplicationName;

        /// <summary>
        /// Created in the Loaded handler and stopped in OnClosed.
        /// </summary>
        private DispatcherTimer m_DispatcherTimer;
        /// <summary>
        /// True from a successful StartRegistrationProcess until a cancel or a poll that no longer
        /// reports RegistrationAllowed; the QR code and button caption are derived from it.
        /// </summary>
        private bool m_IsPinActive;

        public RegisterOperatorDeviceDialog(string applicationGuid, string applicationName)
        {
            m_ApplicationGuid = applicationGuid;
            m_ApplicationName = applicationName;

            InitializeComponent();

            // The value reaches the text box only when AddNameValidation binds it at Loaded and
            // calls UpdateTarget.
            UserName = GetNextUserName();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Loaded += RegisterOperatorDeviceDialog_Loaded;
            startButton.Click += startButton_Click;
            closeButton.Click += closeButton_Click;

            string serverName;
            string[] userRoles = null;
            GatewayOperationMode gatewayOperationMode = GatewayOperationMode.None;
            bool useLocalUserManagement = false;
            // All four lookups share one try block, so a throw leaves the later values at their
            // defaults: null roles, mode None and no local user management, with the server name
            // cleared.
            try
            {
                serverName = App.CommonConfigurationService.GetServerName();
                gatewayOperationMode = App.CommonConfigurationService.GetGatewayOperationMode();
                userRoles = App.ApplicationConfigurationService.GetAllUserRoles(m_ApplicationGuid);
                useLocalUserManagement = App.ApplicationConfigurationService.IsLocalUserManagementActivated(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                serverName = null;
            }

            userRoleComboBox.Initialize(userRoles);

            serverNameTextBox.Text = serverName;
            applicationNameTextBox.Text = m_ApplicationName;

            // Without local user management the mode choice is hidden and forced to the without
            // option, so the role combo box then decides whether start is enabled.
            if (useLocalUserManagement == false)
            {
                UserManagementModePanel.Visibility = Visibility.Collapsed;
                UserRolePanel.Margin = new Thickness(0d);
                SelectUserRoleLabel.Width = 150d;

                WithoutUserManagementRadioButton.IsChecked = true;
            }
            else
            {
                WithUserManagementRadioButton.IsChecked = true;
            }

            // The identity tab is shown only when a gateway mode other than None is configured.
            identityTabItem.Visibility = (gatewayOperationMode == GatewayOperationMode.None) 
                ? Visibility.Collapsed 
                : Visibility.Visible;

            UpdateStartButtonIsEnabled();
        }

        /// <summary>
        /// Raised from UpdateStatusText with the id of the user the service reports as last
        /// registered, just before the dialog closes.
        /// </summary>
        public event EventHandler<NewUserRegisteredEventArgs> NewUserRegistered;

        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public bool IsEditingAllowed
        {
            get { return (bool)GetValue(IsEditingAllowedProperty); }
            set { SetValue(IsEditingAllowedProperty, value); }
        }

        /// <summary>
        /// Rebinds Text to UserName with a PropertyChanged trigger, so each keystroke is checked by
        /// ObjectNameValidationRule. UpdateTarget then pushes the current UserName into the box.
        /// This runs inside Loaded, where IsLoaded is already true, so any text change it causes
        /// goes through the full DeviceNameTextBox_OnTextChanged path.
        /// </summary>
        private void AddNameValidation()
        {
            BindingOperations.ClearBinding(deviceNameTextBox, TextBox.TextProperty);

            var binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("UserName");
            binding.ValidationRules.Add(new ObjectNameValidationRule());

            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            deviceNameTextBox.SetBinding(TextBox.TextProperty, binding).UpdateTarget();
        }

        /// <summary>
        /// Blocks registration for the application whether or not a PIN is active; a failure is
        /// only traced, so closing never stops on it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                App.ApplicationConfigurationService.BlockClientRegistration(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            m_DispatcherTimer.Stop();
            base.OnClosed(e);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// One button toggles between starting a registration and cancelling the active one, chosen
        /// by m_IsPinActive.
        /// </summary>
        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            if (!m_IsPinActive)
            {
                var userManagementMode = WithUserManagementRadioButton.IsChecked.GetValueOrDefault()
                    ? UserManagementMode.LocalUserManagement
                    : UserManagementMode.NoLocalUserManagement;

                var userRole = userRoleComboBox.SelectedUserRole;
                // With local user management the role is sent as null; only the mode without it
                // passes the combo box choice.
                userRole = userManagementMode == UserManagementMode.LocalUserManagement ? null : userRole;

                var newDeviceName = deviceNameTextBox.Text ?? "---";
                // Removes the binding SetAutoGeneratedText attached, so the PIN assigned below is
                // not replaced by the placeholder.
                BindingOperations.ClearBinding(serverPinTextBox, TextBox.TextProperty);
                try
                {
                    // The null-conditional leaves the box empty if the service returns no result;
                    // the flag below still becomes true in that case.
                    serverPinTextBox.Text = App.ApplicationConfigurationService
                        .StartRegistrationProcess(m_ApplicationGuid, newDeviceName, userManagementMode, userRole)
                        ?.GeneratedPin;
                }
                catch (Exception exception)
                {
                    AppTracer.WriteLine(exception);

                    FeedbackDialog.ShowCriticalErrorMessage(Title,
                        "Failed to start. Please try again or check if Service is running.", this);
                    // Returning here keeps the dialog idle with editing allowed and skips
                    // UpdateAll.
                    return;
                }

                m_IsPinActive = true;
                IsEditingAllowed = false;
            }
            else
            {
                CancelRegistration();
            }

            // After a start this shows the QR code for the new PIN and switches the caption to
            // cancel.
            UpdateAll();
        }

        /// <summary>
        /// The flags are reset before the service call, so the dialog is locally idle even when
        /// blocking fails. Every name change after load comes through here, so editing the name
        /// withdraws any active PIN.
        /// </summary>
        private void CancelRegistration()
        {
            m_IsPinActive = false;
            IsEditingAllowed = true;

            try
            {
                App.ApplicationConfigurationService.BlockClientRegistration(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);

                FeedbackDialog.ShowCriticalErrorMessage(Title,
                    "Failed to cancel. Please try again or check if Service is running.", this);
                // After the message is shown, control returns to whichever handler started the
                // cancel.
                return;
            }

            UpdateAll();
        }

        private void RegisterOperatorDeviceDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the setup below run only once.
            Loaded -= RegisterOperatorDeviceDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();

            try
            {
                // Clearing the last registered user before polling starts keeps an earlier
                // registration from making the first tick raise NewUserRegistered and close the
                // dialog.
                App.ApplicationConfigurationService.ClearLastRegisteredUser(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            SetAutoGeneratedText();
            UpdateQrCode();

            // Create a timer to update the remaining time and regenerate the QR code, when needed
            m_DispatcherTimer = new DispatcherTimer();
            m_DispatcherTimer.Tick += dispatcherTimer_Tick;
            // Two ticks per second keep the mm:ss countdown current.
            m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_DispatcherTimer.Start();

            UpdateStatusText();

            deviceNameTextBox.SelectAll();
            deviceNameTextBox.Focus();

            // Done last, after focus and selection, so the validating binding is attached to a
            // fully initialised box.
            AddNameValidation();
        }

        /// <summary>
        /// Refreshes every view of m_IsPinActive after it changes; the QR code is rebuilt only
        /// through here or through the idle branch of UpdateStatusText.
        /// </summary>
        private void UpdateAll()
        {
            UpdateQrCode();
            UpdateStatusText();
            UpdateResetButtonText();
            UpdateStartButtonText();
        }

        private void UpdateStartButtonText()
        {
            (m_IsPinActive ? TextService.GetUiText("RegisterOperatorDeviceDialog.Cancel") : TextService.GetUiText("RegisterOperatorDeviceDialog.Start")).BindToProperty(startButton,
                ContentControl.ContentProperty);
        }

        /// <summary>
        /// Runs on every timer tick. The remaining time is formatted with mm:ss, so 125 seconds
        /// shows as 02:05 and a null result as 00:00. The mm field holds only the minutes part, so
        /// 3700 seconds shows as 01:40.
        /// </summary>
        private void UpdateStatusText()
        {
            IMultiLanguageText newStatusText = null;

            var isRegistrationPossible = false;
            try
            {
                var state = App.ApplicationConfigurationService.GetRegistrationState(m_ApplicationGuid);

                var remainingTime = TimeSpan.FromSeconds(App.ApplicationConfigurationService
                        .GetRemainingRegistrationTimeInSeconds(m_ApplicationGuid)
                        .GetValueOrDefault())
                    .ToString("mm\\:ss");

                switch (state)
                {
                    case RegistrationState.NoRegistrationPossible:
                        newStatusText = TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.Status.NoRegistrationPossible");
                        break;

                    case RegistrationState.RegistrationAllowed:
                        newStatusText = TextService.UiInstance.GetParametrizedText("RegisterOperatorDeviceDialog.Status.RegistrationAllowed", remainingTime);
                        isRegistrationPossible = true;
                        break;

                    case RegistrationState.RegistrationTimeout:
                        newStatusText = TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.Status.RegistrationTimeout");
                        break;

                    default:
                        newStatusText = TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.Status.Error");
                        break;
                }
            }
            catch (Exception exception)
            {
                // The exception message itself becomes the status text. isRegistrationPossible
                // stays false, so the idle reset below also runs.
                newStatusText = App.TextService.GetInvariantText(exception.Message);
            }

            newStatusText.BindToProperty(statusTextBlock, TextBlock.TextProperty);

            // Any state other than RegistrationAllowed, including a failed poll, puts the dialog
            // back to idle: flag off, placeholder PIN text, name box enabled, QR image cleared.
            // While idle this repeats on every tick.
            if (!isRegistrationPossible)
            {
                m_IsPinActive = false;
                SetAutoGeneratedText();
                deviceNameTextBox.IsEnabled = true;
                UpdateQrCode();
                UpdateResetButtonText();
            }

            // Green only while registration is allowed; every other state and error shows red.
            statusTextBlock.Foreground = isRegistrationPossible ? Brushes.Green : Brushes.Red;

            ConfigurationUser newUser = null;
            try
            {
                newUser = App.ApplicationConfigurationService.GetLastRegisteredUser(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            // A non-null user means a device completed registration. Close then runs OnClosed,
            // which blocks registration and stops the timer.
            if (newUser != null)
            {
                if (NewUserRegistered != null)
                {
                    NewUserRegistered(this, new NewUserRegisteredEventArgs(newUser.UserId));
                }

                Close();
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            UpdateStatusText();
            UpdateResetButtonText();
        }

        /// <summary>
        /// While no PIN is active the image is cleared and the press-start hint shown. Either
        /// failed lookup shows an error and also leaves no image.
        /// </summary>
        private void UpdateQrCode()
        {
            if (!m_IsPinActive)
            {
                qrCodeImage.Source = null;
                pressStartLabel.Visibility = Visibility.Visible;
                return;
            }

            pressStartLabel.Visibility = Visibility.Collapsed;

            ServerAddressInfo serverAddressInfo;
            try
            {
                serverAddressInfo = App.CommonConfigurationService.GetServerAddressInfo();
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);

                FeedbackDialog.ShowCriticalErrorMessage(Title,
                    "Failed to get server address. Please try again or check if Service is running.", this);
                qrCodeImage.Source = null;
                return;
            }

            string serverName;
            GatewayOperationMode gatewayOperationMode;
            try
            {
                serverName = App.CommonConfigurationService.GetServerName();
                gatewayOperationMode = App.CommonConfigurationService.GetGatewayOperationMode();
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);

                FeedbackDialog.ShowCriticalErrorMessage(Title,
                    "Failed to get server name. Please try again or check if Service is running.", this);
                qrCodeImage.Source = null;
                return;
            }

            // Pin is read from the text box, so it is the value startButton_Click stored there.
            var data = new QrCodeData
            {
                // In gateway mode, don't include server name since user selects from discovered gateways
                ServerName = (gatewayOperationMode == GatewayOperationMode.LanOnly) ? "" : serverName,
                LocalIpAddress = serverAddressInfo.LocalIpAddress,
                LocalPort = serverAddressInfo.LocalPort,
                Pin = serverPinTextBox.Text,
                ApplicationName = m_ApplicationName
            };

            // The helper serialises the data to a string, which is encoded as an image and also
            // written to the trace.
            var qrCodeString = RegistrationQrCodeHelper.CreateString(data);

            var image = QrCodeEncoder.GetQrImage(qrCodeString);
            qrCodeImage.Stretch = Stretch.Uniform;
            qrCodeImage.Source = image;
            AppTracer.WriteLine("QR-code updated to '" + qrCodeString + "'");
        }

        private void DeviceNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores changes made before load, such as those during InitializeComponent.
            if (!IsLoaded)
            {
                return;
            }

            CancelRegistration();

            UpdateStartButtonIsEnabled();

            UpdateAll();
        }

        /// <summary>
        /// Uses a fresh instance of the rule the binding applies, so the button state matches the
        /// validation shown on the box.
        /// </summary>
        private bool IsEnteredNameValid()
        {
            return new ObjectNameValidationRule().Validate(deviceNameTextBox.Text, CultureInfo.CurrentCulture)
                .IsValid;
        }

        /// <summary>
        /// Appends an increasing invariant-culture index to the localised default name until no
        /// existing user matches case-insensitively. For example, with a default name of Operator
        /// and existing users Operator_1 and operator_2, both are taken and Operator_3 is returned.
        /// If the user list cannot be read, the fallback name User is used.
        /// </summary>
        private string GetNextUserName()
        {
            try
            {
                List<string> allUserNames = App.ApplicationConfigurationService.GetAllUsers(m_ApplicationGuid)
                    .Select(a => a.UserName.ToLowerInvariant()).ToList();

                var nextIndex = 1;
                for (;;)
                {
                    var newUserName =
                        TextService.GetUiInstanceString("RegisterOperatorDeviceDialog.DefaultUserName") + "_" +
                        nextIndex.ToString(CultureInfo.InvariantCulture);
                    if (!allUserNames.Contains(newUserName.ToLowerInvariant()))
                    {
                        return newUserName;
                    }

                    nextIndex++;
                }
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            return "User";
        }

        /// <summary>
        /// Binds the start button caption to the cancel text while a PIN is active and to the start
        /// text otherwise.
        /// </summary>
        private void UpdateResetButtonText()
        {
            (m_IsPinActive
                    ? TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.Cancel")
                    : TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.Start"))
                .BindToProperty(startButton, ContentControl.ContentProperty);
        }

        /// <summary>
        /// Binds the placeholder text shown in the PIN box while no PIN has been generated.
        /// </summary>
        private void SetAutoGeneratedText()
        {
            TextService.UiInstance.GetText("RegisterOperatorDeviceDialog.AutoGeneratedPin")
                .BindToProperty(serverPinTextBox, TextBox.TextProperty);
        }

        /// <summary>
        /// Start needs a name that passes ObjectNameValidationRule. When roles are defined and the
        /// mode without user management is checked, it also needs a role selected at an index above
        /// 0, so index 0 or no selection (-1) keeps it disabled.
        /// </summary>
        private void UpdateStartButtonIsEnabled()
        {
            if (!IsLoaded)
            {
                return;
            }

            var value = true;

            if (!IsEnteredNameValid())
            {
                value = false;
            }

            if (userRoleComboBox.HasUserRolesDefined)
            {
                if (WithoutUserManagementRadioButton.IsChecked.GetValueOrDefault() &&
                    userRoleComboBox.SelectedIndex <= 0)
                {
                    value = false;
                }
            }

            startButton.IsEnabled = value;
        }

        /// <summary>
        /// Re-evaluates the start button when the role changes, once the dialog is loaded.
        /// </summary>
        private void UserRoleComboBox_OnSelectedUserRoleChanged(object sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            UpdateStartButtonIsEnabled();
        }

        /// <summary>
        /// Switching to local user management can lift the role requirement, so the button state is
        /// rechecked.
        /// </summary>
        private void WithUserManagementRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            UpdateStartButtonIsEnabled();
        }

        /// <summary>
        /// Switching to the mode without user management brings in the role requirement, so the
        /// button state is rechecked.
        /// </summary>
        private void WithoutUserManagementRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            UpdateStartButtonIsEnabled();
        }
    }
}
