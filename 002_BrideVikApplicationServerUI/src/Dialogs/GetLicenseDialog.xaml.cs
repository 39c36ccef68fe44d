/*
 * Lets the user choose between a developer license, which opens an account-creation web page, and
 * a trial license, which registers a new gateway through the gateway web service and keeps the
 * resulting login data for the caller. The Apply handler branches on the radio button. The trial
 * branch refuses if a trial gateway name is already stored in settings. Otherwise it runs
 * AddGatewayAsync on a worker thread inside a task-execution dialog. AddGatewayAsync first asks
 * GetFreeGatewayNameAsync for an unused name, then sends the add request, and one cancellation
 * token covers both calls. After the dialog closes, callers read IsNewGatewayLoginDataValid to
 * learn whether the trial succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using BrideVik.TaskExecution;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for GetLicenseDialog.xaml
    /// </summary>
    public partial class GetLicenseDialog
    {
        /// <summary>
        /// Used as the domain name and the account password, and as the prefix of every generated
        /// gateway name and of the full name stored in GatewayLoginData.
        /// </summary>
        private const string m_DeveloperAccount = "demo";
        /// <summary>
        /// Set by NavigateToCreateAccount, so Apply with the developer option does not open the
        /// page a second time after the hyperlink already did.
        /// </summary>
        private bool m_AlreadyNavigatedToPricing;

        /// <summary>
        /// Assigned from the worker task only when the trial gateway was created with a usable name
        /// and password; otherwise it stays null.
        /// </summary>
        public GatewayLoginData NewGatewayLoginData { get; private set; }
        public bool IsNewGatewayLoginDataValid => HasValidGatewayLoginData(NewGatewayLoginData);

        /// <summary>
        /// False for null data, or when either the full name or the password is null or empty.
        /// </summary>
        private static bool HasValidGatewayLoginData(GatewayLoginData loginData)
        {
            if (loginData != null &&
                !string.IsNullOrEmpty(loginData.FullGatewayName) &&
                !string.IsNullOrEmpty(loginData.GatewayPassword))
                return true;
            return false;
        }

        public GetLicenseDialog()
        {
            InitializeComponent();

            Loaded += GetLicenseDialog_Loaded;
        }

        private void GetLicenseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the title-bar buttons are hidden only on the first load.
            Loaded -= GetLicenseDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (develperLicenseRadioButton.IsChecked == true)
            {
                if (!m_AlreadyNavigatedToPricing)
                    NavigateToCreateAccount();

                DialogResult = true;
            }
            else
            {
                // A non-empty stored trial gateway name means a trial was already taken, so the
                // message is shown and the dialog stays open.
                if (!string.IsNullOrEmpty(App.SettingsManager.GetSettingValue<string>(
                    UiSettings.General.TrialLicenseGatewayName)))
                {
                    FeedbackDialog.ShowMessage(
                        Title,
                        TextService.GetUiInstanceString("GetLicense.TrialLicenseAlreadyUsed"));
                    return;
                }

                // Runs on a thread-pool thread, and the helper's Await returns once
                // AddGatewayAsync is done before task.Result is read. Null or incomplete login
                // data becomes an Error result and leaves NewGatewayLoginData unchanged.
                Func<Task<TaskExecutionResult>> taskProvider = () => Task.Run(() =>
                {
                    using (var awaitHelper = new AwaitWithoutSynchronizationContextHelper())
                    {
                        var task = AddGatewayAsync();
                        awaitHelper.Await(task);
                        var loginData = task.Result;

                        if (!HasValidGatewayLoginData(loginData))
                            return new TaskExecutionResult(
                                TaskExecutionResultType.Error,
                                TextService.GetUiText("GetLicense.TrialLicenseFailed"));

                        NewGatewayLoginData = loginData;
                        return new TaskExecutionResult(
                            TaskExecutionResultType.Succeeded,
                            TextService.GetUiText("GetLicense.TrialLicenseSucceeded"));
                    }
                });

                TaskExecutionDialog.ShowDialog(this, TextService.GetUiText("GetLicense.Title"),
                    TextService.GetUiText("GetLicense.GetTrialLicenseAction"),
                    taskProvider, CloseButtonType.Close);

                // Set whether or not the trial succeeded; the caller tells the outcomes apart
                // through IsNewGatewayLoginDataValid.
                DialogResult = true;
            }
        }

        private void GetLicenseHyperlink_OnRequestNavigate(
            object sender, RequestNavigateEventArgs e)
        {
            NavigateToCreateAccount();
            // Marks the event handled, so the hyperlink's own navigation is not processed further
            // after the page was opened here.
            e.Handled = true;
        }

        private void NavigateToCreateAccount()
        {
            // The URL is the base URL, a slash, the current URL language, then /CreateAccount.
            ServerUiUtilities.NavigateTo(
                RootUrlProvider.UnifiedEBaseUrl + "/" +
                ServerUiUtilities.GetUrlLanguage() + "/CreateAccount");
            m_AlreadyNavigatedToPricing = true;
        }

        private static async Task<GatewayLoginData> AddGatewayAsync()
        {
            var cancellationTokenSource = new CancellationTokenSource(60000); //Timeout after 1 minute
            try
            {
                var request = new AddGatewayRequest
                {
                    DomainName = m_DeveloperAccount,
                    Password = m_DeveloperAccount,
                    GatewayName = await GetFreeGatewayNameAsync(cancellationTokenSource.Token),
                    GatewayPassword = RandomIdGenerator.GetBase36(10),
                    UseAccountPassword = false,
                    Region = "West Europe",
                    LicenseTemplateId = 50, //Demo license
                    GrantedUsersCount = 5 //Demo license
                };

                // GetFreeGatewayNameAsync returns null when the name is taken or the check fails,
                // so no add request is sent in that case.
                if (string.IsNullOrEmpty(request.GatewayName))
                    return null;

                using (var gatewayService = new GatewayServiceClient(DefaultWebServiceContext.Instance))
                {
                    await gatewayService.AddGatewayAsync(request, cancellationTokenSource.Token);
                    // The full name joins the account constant and the gateway name with a dot;
                    // the random 10-character base-36 password is returned as sent.
                    return new GatewayLoginData($"{m_DeveloperAccount}.{request.GatewayName}", request.GatewayPassword);
                }

            }
            catch (Exception x)
            {
                // Any failure, including the token cancelling after the timeout, is logged and
                // turns into a null result.
                AppTracer.WriteLine(x);
            }

            return null;
        }
        /// <summary>
        /// Tries a single random candidate, the account constant followed by six base-36
        /// characters. If that name is in use it returns null and does not try again; exceptions
        /// also yield null after logging.
        /// </summary>
        private static async Task<string> GetFreeGatewayNameAsync(CancellationToken cancellationToken)
        {
            try
            {
                using (var gatewayService = new GatewayServiceClient(DefaultWebServiceContext.Instance))
                {
                    var gatewayName = m_DeveloperAccount + RandomIdGenerator.GetBase36(6);
                    if (!await gatewayService.IsGatewayNameInUseAsync(m_DeveloperAccount, gatewayName, cancellationToken))
                        return gatewayName;
                }
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }

            return null;
        }

        public class GatewayLoginData
        {
            public string FullGatewayName { get; private set; }
            public string GatewayPassword { get; private set; }

            public GatewayLoginData(string fullGatewayName, string gatewayPassword)
            {
                FullGatewayName = fullGatewayName;
                GatewayPassword = gatewayPassword;
            }
        }
    }
}
