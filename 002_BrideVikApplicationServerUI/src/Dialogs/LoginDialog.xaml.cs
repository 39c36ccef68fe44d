using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog
    {
        #region Private Fields[] =============================================================================

        /// <summary>
        /// The server name configured when the dialog was opened
        /// </summary>
        private readonly string m_InitialServerName;

        /// <summary>
        /// The server password configured when the dialog was opened
        /// </summary>
        private readonly string m_InitialServerPassword;

        #endregion




        #region Construction and Destruction[] ===============================================================

        /// <summary>
        /// Creates a new instance of the model for <see cref="LoginDialog"/>
        /// </summary>
        public LoginDialog()
        {
            // initiaize the initial server values for quicker access
            try
            {
                // Both values are read before InitializeComponent; a configuration failure leaves
                // them null and the dialog still builds its controls.
                m_InitialServerName = App.CommonConfigurationService.GetServerName();
                m_InitialServerPassword = App.CommonConfigurationService.GetServerPassword();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            InitializeComponent();

            // Radio buttons and the server id are filled in on Loaded, because the Checked
            // handlers ignore events raised before IsLoaded is true.
            Loaded += SetServerLoginDialog_Loaded;

            serverNameTextBox.Text = m_InitialServerName;

            passwordBox.Password = m_InitialServerPassword;
        }

        /// <summary>
        /// Initializes the extended ui elements
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void SetServerLoginDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so that a window reloaded into a new visual tree does not
            // overwrite the user's edits with the stored values.
            Loaded -= SetServerLoginDialog_Loaded;

            WindowExtensions.HideMinimizeAndMaximizeButtons(this);

            try
            {
                serverIdTextBox.Text = App.CommonConfigurationService.GetServerId();
                licenseKeyTextBox.Text = App.CommonConfigurationService.GetOfflineLicenseKey();

                // Exactly one of the two radio buttons is checked here, and UpdatePanelsEnabled
                // relies on that.
                var isOfflineServerLogin = App.CommonConfigurationService.GetIsOfflineServerLogin();
                offlineRadioButton.IsChecked = isOfflineServerLogin;
                onlineRadioButton.IsChecked = !isOfflineServerLogin;
            }
            catch (Exception)
            {
            }

            // This runs even when reading the configuration failed; then neither radio button is
            // checked and the offline panels end up enabled.
            UpdatePanelsEnabled();
        }

        #endregion




        #region Event handling[] =============================================================================

        /// <summary>
        /// Handles the event raised when the user clicks on the cancel button
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handles the event raised when the user clicks on the apply button
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private async void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // This is read before validation because ValidateOnlineServerLoginAsync may switch the
            // dialog to offline.
            var isOnline = onlineRadioButton.IsChecked.HasValue && onlineRadioButton.IsChecked.Value;
            // apply online login data
            if (!await ValidateOnlineServerLoginAsync(isOnline))
            {
                return;
            }

            // This is read again because an OnlyOfflineAllowed reply checks the offline radio
            // button during validation, and the rest of Apply must follow that switch.
            isOnline = onlineRadioButton.IsChecked.HasValue && onlineRadioButton.IsChecked.Value;
            // validate offline login data
            if (!isOnline && string.IsNullOrEmpty(licenseKeyTextBox.Text))
            {
                FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.GetUiInstanceString("Login.Feedback.PleaseEnterLicenseKey"), this);

                licenseKeyTextBox.Focus();
                return;
            }

            // ask if all users should be removed
            if (!string.IsNullOrEmpty(m_InitialServerName) &&
                !string.Equals(m_InitialServerName, serverNameTextBox.Text, StringComparison.InvariantCultureIgnoreCase))
            {
                var questionResult = FeedbackDialog.ShowQuestionMessage(Title, TextService.GetUiInstanceString(
                    "Login.Feedback.RemoveAllUsers"), false, FeedbackType.Question, this);

                // Any answer other than Yes cancels Apply, and no login data is written.
                if (questionResult != QuestionResult.Yes)
                {
                    // do not continue...
                    return;
                }
            }

            // Apply stays disabled while the login is written so that a second click cannot send
            // it twice; it is enabled again only on failure.
            applyButton.IsEnabled = false;

            try
            {
                // apply login data
                if (isOnline)
                {
                    // Value on the nullable IsChecked assumes a two-state check box; a null state
                    // would throw inside this try and be reported as a failed login.
                    App.CommonConfigurationService.SetOnlineServerLogin(serverNameTextBox.Text, passwordBox.Password, forceOverrideCheckBox.IsChecked.Value);
                }
                else
                {
                    App.CommonConfigurationService.SetOfflineServerLogin(licenseKeyTextBox.Text, serverNameTextBox.Text);
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);

                FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.GetUiInstanceString(
                    "Login.Feedback.FailedToLogin"), this);
                applyButton.IsEnabled = true;

                return;
            }

            // Setting DialogResult closes a modal window, so no explicit Close is needed on
            // success.
            DialogResult = true;
        }

        /// <summary>
        /// Checks the online log in data
        /// </summary>
        /// <param name="isOnline">Indicates if the online log in option was selected by the user</param>
        /// <param name="ignoreOnlyOnlineAllowedError">Indicates if an <see cref="CheckLoginDataResultType.OnlyOfflineLoginAllowed"/> error should be ignored</param>
        private async Task<bool> ValidateOnlineServerLoginAsync(bool isOnline, bool ignoreOnlyOnlineAllowedError = false)
        {
            // check fields
            if (string.IsNullOrEmpty(serverNameTextBox.Text) || !serverNameTextBox.Text.Contains('.'))
            {
                // A name without a dot is rejected here because WebUtilities.GetServerNameParts
                // later splits it into a domain and a gateway part.
                FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.GetUiInstanceString("Login.Feedback.PleaseEnterValidServerName"), this);

                serverNameTextBox.Focus();
                return false;
            }

            // The password is needed only online; an offline login may leave it empty.
            if (string.IsNullOrEmpty(passwordBox.Password) && isOnline)
            {
                FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.GetUiInstanceString("Login.Feedback.PleaseEnterPassword"), this);

                passwordBox.Focus();
                return false;
            }

            if (!isOnline)
            {
                return true;
            }

            // check login data
            CheckLoginDataResultType result;
            try
            {
                // A thrown exception is mapped to UnexpectedError, so every failure goes through
                // the same localized message path below.
                result = App.CommonConfigurationService.CheckLoginData(serverNameTextBox.Text, passwordBox.Password);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                result = CheckLoginDataResultType.UnexpectedError;
            }

            if (result != CheckLoginDataResultType.Succeeded)
            {
                if (result == CheckLoginDataResultType.OnlyOfflineLoginAllowed)
                {
                    // GetMachineLicenseKeyAsync validates with this flag set, because the licence
                    // service is called exactly when the server refuses online access.
                    if (ignoreOnlyOnlineAllowedError)
                    {
                        // do nothing here. The login dialog is opened because the offline login data need to be checked
                        // and so it is normal that the server reject access for the user because only online login is allowed
                        return true;
                    }

                    // display message and activate offline elements
                    FeedbackDialog.ShowMessage(Title,
                        TextService.GetUiInstanceString("Login.Feedback.OnlyOfflineLoginAllowed"), FeedbackType.Info, this);

                    offlineRadioButton.IsChecked = true;
                    // The key is fetched automatically after switching to offline, and the result
                    // is true so that Apply goes on to the offline licence key check.
                    await GetMachineLicenseKeyAsync();
                    return true;
                }

                // The text key is built from the enum name, for example
                // "Login.Feedback.CheckLogin.UnexpectedError", so every result value needs a
                // matching resource string.
                FeedbackDialog.ShowCriticalErrorMessage(Title, TextService.GetUiInstanceString("Login.Feedback.CheckLogin." + result), this);
                return false;
            }

            // login data is valid
            return true;
        }

        /// <summary>
        /// Handles the event raised when the user checks the online check box
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OnlineRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Checked fires when IsChecked is set before or during Loaded; the Loaded handler
            // updates the panels itself afterwards.
            if (!IsLoaded)
            {
                return;
            }

            UpdatePanelsEnabled();
        }

        /// <summary>
        /// Handles the event raised when the user checks the offline check box
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OfflineRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            UpdatePanelsEnabled();
        }

        /// <summary>
        /// Updates the enabled panels
        /// </summary>
        private void UpdatePanelsEnabled()
        {
            var isOnline = onlineRadioButton.IsChecked.HasValue && onlineRadioButton.IsChecked.Value;
            onlinePanel.IsEnabled = isOnline;
            offlinePanel.IsEnabled = !isOnline;
            // The licence key row lives in a separate grid and must follow the offline panel's
            // state.
            licenseKeyPanel.IsEnabled = offlinePanel.IsEnabled;
        }

        /// <summary>
        /// Handles the event raised when the user clicks on the 'Get license key...' button
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private async void GetLicenesKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
           await GetMachineLicenseKeyAsync();
        }

        /// <summary>
        /// Requests the license key of this machine from the license web service
        /// </summary>
        private async Task GetMachineLicenseKeyAsync()
        {
            // apply online check
            if (!await ValidateOnlineServerLoginAsync(true, true))
            {
                return;
            }

            // process server name
            string domainName;
            string gatewayName;
            if (!WebUtilities.GetServerNameParts(serverNameTextBox.Text, out domainName, out gatewayName))
            {
                // An unsplittable name ends the request without a message to the user.
                return;
            }

            // get license ket via web api

            getLicenesKeyButton.IsEnabled = false;
            // Both buttons are disabled during the web call so that Apply cannot run on a
            // half-fetched key and the request cannot overlap itself.
            applyButton.IsEnabled = false;

            try
            {
                using (var client = new LicenseServiceClient(DefaultWebServiceContext.Instance))
                {
                    var request = new GetMachineLicenseKeyRequest()
                    {
                        DomainName = domainName,
                        GatewayName = gatewayName,
                        MachineId = serverIdTextBox.Text,
                        Password = passwordBox.Password
                    };

                    var response = await client.GetMachineLicenseKeyAsync(request, System.Threading.CancellationToken.None);
                    // The returned key replaces whatever the user had typed into the licence key
                    // box.
                    licenseKeyTextBox.Text = response.Licensekey;
                }
            }
            catch (Exception ex)
            {

                FeedbackDialog.ShowCriticalErrorMessage(Title,TextService.GetUiInstanceString(
                    "Login.Feedback.ErrorWhileGettingLicenseKey"), this);

                AppTracer.WriteLine(ex);
            }

            // The buttons are enabled again after both success and failure, because the exception
            // is caught above.
            getLicenesKeyButton.IsEnabled = true;
            applyButton.IsEnabled = true;
        }


        #endregion
    }
}
