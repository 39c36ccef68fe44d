/*
 * Runs the license dialog, where the user either binds a hardware-bound license to this machine or
 * sets an online or offline server login. The constructor loads the stored server name, password
 * and license type into the child panels. ApplyButton_OnClick then picks one of two paths based on
 * SelectLicenseTypePanel. Both paths validate the identification fields first and then write the
 * result through App.CommonConfigurationService. UpdateAll keeps panel visibility in step with the
 * selected license type and whether a hardware license is already active.
 * OthersLicenseDetailsPanel calls back into GetMachineLicenseKeyAsync to fetch an offline key from
 * the license web service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.Interfaces;
using BrideVik.Web.ApiClient;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    public partial class ManageLicenseDialog : AppManagerDialogWindow
    {
        /// <summary>
        /// Server name stored when the dialog opened. ApplyOthersAsyc compares it with the entered
        /// name to detect that the user is switching to another gateway.
        /// </summary>
        private readonly string m_InitialServerName;

        /// <summary>
        /// Fills the identification panel from configuration before the window is shown. A failure
        /// to read the hardware-bound flag is only traced, and the flag stays false, so the
        /// "others" license type is selected.
        /// </summary>
        public ManageLicenseDialog()
        {
            string serverPassword;
            try
            {
                m_InitialServerName = App.CommonConfigurationService.GetServerName();
                serverPassword = App.CommonConfigurationService.GetServerPassword();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return;
            }

            InitializeComponent();
            
            // UpdateAll needs the child panels to be loaded, so it runs from the Loaded handler
            // rather than from here.
            this.Loaded += SetServerLoginDialog_Loaded;

            this.LicenseIdentificationPanel.FullyQualifiedGatewayName = m_InitialServerName;
            this.LicenseIdentificationPanel.Password = serverPassword;

            var isHardwareBoundLicense = false;

            try
            {
                isHardwareBoundLicense = App.CommonConfigurationService.GetIsHardwareBoundLicense();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            this.SelectLicenseTypePanel.IsHardwareBoundLicense = isHardwareBoundLicense;
        }

        private void SetServerLoginDialog_Loaded(
            object sender,
            System.Windows.RoutedEventArgs e)
        {
            // Unsubscribes straight away, so the handler runs only on the first Loaded event.
            this.Loaded -= SetServerLoginDialog_Loaded;
            this.HideMinimizeAndMaximizeButtons();
            UpdateAll();
        }

        private void CancelButton_OnClick(
            object sender,
            RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Fetches a machine-specific license key for offline use, using the entered gateway name,
        /// the password and the displayed server id. Returns null when validation fails, the name
        /// cannot be split into its parts, or the service call throws. In the last case an error
        /// message is shown.
        /// </summary>
        internal async Task<string> GetMachineLicenseKeyAsync()
        {
            var onlineUserName = this.LicenseIdentificationPanel.FullyQualifiedGatewayName;
            var onlinePassword = this.LicenseIdentificationPanel.Password;

            // ignoreOnlyOnlineAllowedError is true because ValidateOnlineServerLoginAsync itself
            // calls this method on OnlyOfflineLoginAllowed. Without the flag, that result would
            // lead back here again and again.
            if (await ValidateOnlineServerLoginAsync(isOnline: true, ignoreOnlyOnlineAllowedError: true) == false)
            {
                return null;
            }

            // Splits the fully qualified name into the domain and gateway parts that the request
            // needs. An unsplittable name gives null without any message.
            if (!WebUtilities.GetServerNameParts(onlineUserName, out string domainName, out string gatewayName))
            {
                return null;
            }

            // The apply button is disabled only while the service call runs. The finally block
            // turns it back on whatever the outcome.
            this.applyButton.IsEnabled = false;
            try
            {
                using (var licenseService = new LicenseServiceClient(
                    DefaultWebServiceContext.Instance))
                {
                    var getMachineLicenseKeyResponse = await licenseService.GetMachineLicenseKeyAsync(
                        new GetMachineLicenseKeyRequest
                        {
                            DomainName = domainName,
                            GatewayName = gatewayName,
                            MachineId = this.LicenseDetailsPanel.OthersLicenseDetailsPanel.ServerId,
                            Password = onlinePassword,
                        },
                        System.Threading.CancellationToken.None);

                    return getMachineLicenseKeyResponse.Licensekey;
                }
            }
            catch (Exception ex)
            {
                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.ErrorWhileGettingLicenseKey"),
                    this);

                AppTracer.WriteLine(ex);
            }
            finally
            {
                this.applyButton.IsEnabled = true;
            }

            return null;
        }

        /// <summary>
        /// Returns the hardware id from configuration, or null if reading it throws.
        /// ApplyHardwareBoundLicenseAsync treats null or empty as "cannot proceed".
        /// </summary>
        internal string GetHardwareId()
        {
            try
            {
                return App.CommonConfigurationService.GetHardwareId();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Same pattern as GetHardwareId: a failed read is traced and reported as null.
        /// </summary>
        internal HardwareLicenseInfo GetHardwareLicenseInfoOrNull()
        {
            try
            {
                return App.CommonConfigurationService.GetHardwareLicenseInfoOrNull();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return null;
        }

        /// <summary>
        /// The selected license type decides the path. The button stays disabled until that path
        /// finishes, and UpdateAll then refreshes visibility, for example to hide the
        /// identification box after a successful hardware binding.
        /// </summary>
        private async void ApplyButton_OnClick(
            object sender,
            RoutedEventArgs e)
        {
            applyButton.IsEnabled = false;

            if (this.SelectLicenseTypePanel.IsHardwareBoundLicense)
            {
                await ApplyHardwareBoundLicenseAsync();
            }
            else
            {
                await ApplyOthersAsyc();
            }

            applyButton.IsEnabled = true;

            UpdateAll();
        }

        /// <summary>
        /// Applies an online or offline server login. A failure in validation, a missing key, a
        /// declined confirmation or a failing configuration call each leave the dialog open. Only
        /// success sets DialogResult.
        /// </summary>
        private async Task ApplyOthersAsyc()
        {
            var isOnline = this.LicenseDetailsPanel.OthersLicenseDetailsPanel.IsOfflineLicense == false;

            if (await ValidateOnlineServerLoginAsync(isOnline) == false)
            {
                return;
            }

            // Read again because validation may switch the panel to offline when the server
            // reports OnlyOfflineLoginAllowed.
            isOnline = this.LicenseDetailsPanel.OthersLicenseDetailsPanel.IsOfflineLicense == false;
            var fullyQualifiedGatewayName = this.LicenseIdentificationPanel.FullyQualifiedGatewayName;
            var password = this.LicenseIdentificationPanel.Password;

            // Offline mode needs a key in the text box. Focus is moved there so the user can type
            // it in at once.
            if (isOnline == false &&
                string.IsNullOrEmpty(this.LicenseDetailsPanel.OthersLicenseDetailsPanel.OfflineLicenseKey))
            {
                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.PleaseEnterLicenseKey"),
                    this);

                this.LicenseDetailsPanel.OthersLicenseDetailsPanel.licenseKeyTextBox.Focus();

                return;
            }


            // A confirmation is needed only if a server name was stored and differs from the
            // entered one, ignoring case. For example, "a.b" to "A.B" goes ahead silently, while
            // "a.b" to "c.d" asks first. Any answer other than Yes stops the apply.
            if (string.IsNullOrEmpty(m_InitialServerName) == false &&
                string.Equals(m_InitialServerName, fullyQualifiedGatewayName, StringComparison.InvariantCultureIgnoreCase) == false)
            {
                if (FeedbackDialog.ShowQuestionMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.RemoveAllUsers"),
                    false,
                    FeedbackType.Warning,
                    this) != QuestionResult.Yes)
                {
                    return;
                }
            }

            this.applyButton.IsEnabled = false;
            try
            {
                // Online login sends the name, the password and the force-override flag. Offline
                // login stores the key together with the name.
                if (isOnline)
                {
                    App.CommonConfigurationService.SetOnlineServerLogin(
                        fullyQualifiedGatewayName,
                        password,
                        this.LicenseDetailsPanel.OthersLicenseDetailsPanel.ForceOverride);
                }
                else
                {
                    App.CommonConfigurationService.SetOfflineServerLogin(
                        this.LicenseDetailsPanel.OthersLicenseDetailsPanel.OfflineLicenseKey,
                        fullyQualifiedGatewayName);
                }
            }
            catch (Exception ex)
            {
                // do not show exception (may contain sensitive password)
                AppTracer.WriteLine(ex);

                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.FailedToLogin"),
                    this);

                applyButton.IsEnabled = true;

                return;
            }

            // Setting DialogResult to true closes a dialog shown with ShowDialog, so this line is
            // reached only on success.
            DialogResult = true;
        }

        /// <summary>
        /// Shows exactly one of the two detail panels for the selected type. The identification
        /// group is hidden only when hardware-bound is selected and a stored hardware license
        /// matches this machine, because there is nothing left to enter then.
        /// </summary>
        private void UpdateAll()
        {
            if(this.SelectLicenseTypePanel.IsHardwareBoundLicense)
            {
                this.LicenseDetailsPanel.HardwareBoundLicenseDetailsPanel.Visibility = Visibility.Visible;
                this.LicenseDetailsPanel.OthersLicenseDetailsPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.LicenseDetailsPanel.HardwareBoundLicenseDetailsPanel.Visibility = Visibility.Collapsed;
                this.LicenseDetailsPanel.OthersLicenseDetailsPanel.Visibility = Visibility.Visible;
            }

            if(IsHardwareBoundLicenseSucceeded() &&
                this.SelectLicenseTypePanel.IsHardwareBoundLicense)
            {
                this.LicenseIdentificationGroupBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.LicenseIdentificationGroupBox.Visibility = Visibility.Visible;
            }

            this.LicenseDetailsPanel.HardwareBoundLicenseDetailsPanel.UpdateAll();
        }

        private void SelectLicenseTypePanel_OnIsHardwareBoundLicenseChanged(
            object sender,
            EventArgs e)
        {
            // Skips change events raised before the window has loaded, such as one caused by the
            // constructor setting the license type. The Loaded handler runs UpdateAll once
            // instead.
            if(IsLoaded)
            {
                UpdateAll();
            }
        }

        /// <summary>
        /// True only when a hardware license info exists, the current hardware id is readable, and
        /// the two ids are equal. A null on either side or any exception gives false.
        /// </summary>
        private bool IsHardwareBoundLicenseSucceeded()
        {
            try
            {
                HardwareLicenseInfo hardwareLicenseInfo = App.CommonConfigurationService.GetHardwareLicenseInfoOrNull();

                string currentHardwareId = App.CommonConfigurationService.GetHardwareId();

                if (hardwareLicenseInfo != null &&
                    currentHardwareId != null)
                {
                    if (hardwareLicenseInfo.CurrentHardwareId == currentHardwareId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return false;
        }

        /// <summary>
        /// Binds the entered license to this machine's hardware through the license service. It
        /// checks the hardware id, the name and the password, then asks for confirmation showing
        /// the hardware id. On success it stores the returned key content and signature as the
        /// server login.
        /// </summary>
        private async Task ApplyHardwareBoundLicenseAsync()
        {
            string hardwareId = this.GetHardwareId();
            if(string.IsNullOrEmpty(hardwareId))
            {
                // No message is shown here. GetHardwareId has already traced the failure, if there
                // was one.
                return;
            }

            var fullyQualifiedGatewayName = this.LicenseIdentificationPanel.FullyQualifiedGatewayName;
            var password = this.LicenseIdentificationPanel.Password;

            if(string.IsNullOrEmpty(fullyQualifiedGatewayName))
            {
                FeedbackDialog.ShowMessage(
                    this.Title,
                    TextService.UiInstance.GetText("ManageLicenseDialog.InvalidLicenseName").Text,
                    FeedbackType.Info,
                    Window.GetWindow(this));
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                FeedbackDialog.ShowMessage(
                    this.Title,
                    TextService.UiInstance.GetText("ManageLicenseDialog.MissingPassword").Text,
                    FeedbackType.Info,
                    Window.GetWindow(this));
                return;
            }

            // The confirmation text is filled in with the hardware id, so the user sees which
            // machine the license will be bound to.
            if (FeedbackDialog.ShowQuestionMessage(
                this.Title,
                TextService.UiInstance.GetParametrizedText("ManageLicenseDialog.ConfirmActivation", hardwareId).Text,
                false,
                FeedbackType.Question,
                Window.GetWindow(this)) != QuestionResult.Yes)
            {
                return;
            }

            BindHardwareLicenseResponse bindHardwareLicenseResponse = null;
            
            try
            {
                // Runs inside the try, so a name that cannot be split gives an info message and
                // stops. An exception from the split is instead turned into UnknownError below.
                if(!WebUtilities.GetServerNameParts(fullyQualifiedGatewayName, out string domainName, out string gatewayName))
                {
                    FeedbackDialog.ShowMessage(
                        this.Title,
                        TextService.UiInstance.GetText("ManageLicenseDialog.InvalidLicenseName").Text,
                        FeedbackType.Info,
                        Window.GetWindow(this));
                    return;
                }

                var bindHardwareLicenseRequest = new BindHardwareLicenseRequest
                {
                    DomainName = domainName,
                    AdminUserName = null,
                    Password = password,
                    LicenseName = gatewayName,
                    HardwareId = Licensing.HardwareIdUtilities.GetHardwareId(),
                    HardwareType = HardwareType.GatewayPc
                };

                using (var licenseService = new LicenseServiceClient(DefaultWebServiceContext.Instance))
                {
                    bindHardwareLicenseResponse = await licenseService.BindHardwareLicenseAsync(
                        bindHardwareLicenseRequest,
                        System.Threading.CancellationToken.None);
                }

                // A null response is mapped to UnknownError so that the single ResultType check
                // below covers every outcome.
                if(bindHardwareLicenseResponse == null)
                {
                    bindHardwareLicenseResponse = new BindHardwareLicenseResponse
                    {
                        ResultType = BindHardwareLicenseResultType.UnknownError
                    };
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                bindHardwareLicenseResponse = new BindHardwareLicenseResponse
                {
                    ResultType = BindHardwareLicenseResultType.UnknownError
                };
            }

            if(bindHardwareLicenseResponse.ResultType == BindHardwareLicenseResultType.Succeeded)
            {

                try
                {
                    // If storing the login throws, the method returns without a message, and the
                    // dialog stays open with the binding already made on the service.
                    App.CommonConfigurationService.SetHardwareboundLicenseServerLogin(
                        bindHardwareLicenseResponse.LicensekeyContent,
                        bindHardwareLicenseResponse.LicensekeySignature,
                        fullyQualifiedGatewayName);
                }
                catch (Exception )
                {
                    return;
                }

                UpdateAll();

                FeedbackDialog.ShowMessage(
                    this.Title,
                    TextService.UiInstance.GetText("ManageLicenseDialog.ResultType.Succeeded").Text,
                    FeedbackType.Info,
                    Window.GetWindow(this));

                DialogResult = true;
            }
            else
            {
                // The message key is built from the result name. For example, UnknownError looks
                // up "ManageLicenseDialog.ResultType.UnknownError", so each result type needs a
                // matching text entry.
                FeedbackDialog.ShowMessage(
                    this.Title,
                    TextService.UiInstance.GetText(string.Format("ManageLicenseDialog.ResultType.{0}", bindHardwareLicenseResponse.ResultType)).Text,
                    FeedbackType.Error,
                    Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Checks the identification fields in a fixed order. First the name must be non-empty and
        /// contain a '.'. Then the password is required only when online. Offline then succeeds
        /// without contacting anything. Online logins are checked with CheckLoginData, and an
        /// exception there counts as UnexpectedError. Returns false after showing an error and
        /// focusing the offending field.
        /// </summary>
        private async Task<bool> ValidateOnlineServerLoginAsync(bool isOnline, bool ignoreOnlyOnlineAllowedError = false)
        {
            var userName = this.LicenseIdentificationPanel.FullyQualifiedGatewayName;
            var password = this.LicenseIdentificationPanel.Password;

            if (string.IsNullOrEmpty(userName) ||
                userName.Contains('.') == false)
            {
                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.PleaseEnterValidServerName"),
                    this);

                this.LicenseIdentificationPanel.serverNameTextBox.Focus();

                return false;
            }

            if (string.IsNullOrEmpty(password) && isOnline)
            {
                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.PleaseEnterPassword"),
                    this);

                this.LicenseIdentificationPanel.passwordBox.Focus();

                return false;
            }

            if (isOnline == false)
            {
                return true;
            }

            CheckLoginDataResultType checkLoginDataResultType;
            try
            {
                checkLoginDataResultType = App.CommonConfigurationService.CheckLoginData(
                    userName,
                    password);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                checkLoginDataResultType = CheckLoginDataResultType.UnexpectedError;
            }

            if (checkLoginDataResultType != CheckLoginDataResultType.Succeeded)
            {
                // The server allows only offline login. The panel is switched to offline, a
                // machine key is requested, and true is returned so that the caller goes on in
                // offline mode.
                if (checkLoginDataResultType == CheckLoginDataResultType.OnlyOfflineLoginAllowed)
                {
                    if (ignoreOnlyOnlineAllowedError)
                    {
                        return true;
                    }

                    FeedbackDialog.ShowMessage(
                        this.Title,
                        TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.OnlyOfflineLoginAllowed"),
                        feedbackType: FeedbackType.Info,
                        owner: this);

                    this.LicenseDetailsPanel.OthersLicenseDetailsPanel.IsOfflineLicense = true;

                    await this.GetMachineLicenseKeyAsync();

                    return true;
                }

                // Other failures show a text keyed by the result name, for example
                // "ManageLicenseDialog.Feedback.CheckLogin.UnexpectedError".
                FeedbackDialog.ShowCriticalErrorMessage(
                    this.Title,
                    TextService.GetUiInstanceString("ManageLicenseDialog.Feedback.CheckLogin." + checkLoginDataResultType.ToString()),
                    this);

                return false;
            }
            return true;
        }
    }
}
