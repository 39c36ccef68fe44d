/*
 * Backs a grid of the operator devices registered as users of one application, and the buttons
 * that act on them. Initialize must run first: it stores the application id that every service
 * call uses, loads the role list the edit dialog needs, and fills the grid. m_ConfigurationUsers
 * is the grid's live item source; UpdateUsers rebuilds or refreshes it from the configuration
 * service, and UpdateOnlineStates later matches diagnosis data to its rows by user name. Register,
 * delete and edit change users through the service and then reload the list, and the button states
 * follow the grid selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.UI.ViewModel;
using BrideVik.DiagnosisInfo;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    /// <summary>Interaction logic for OperatorDevicesPanel.xaml</summary>
    public partial class OperatorDevicesPanel
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor, so every Clear and Add here
        /// shows up in the grid without rebinding.
        /// </summary>
        private readonly ObservableCollection<ConfigurationUserModel> m_ConfigurationUsers;
        /// <summary>
        /// Role names handed to the edit dialog; stays null until a role lookup succeeds.
        /// </summary>
        private List<string> m_UserRoles;
        private IDiagnosisInfoDialogCloseSupport m_DialogCloseSupport;

        /// <summary>
        /// Set only by Initialize; the service calls below run against the application identified
        /// by this value.
        /// </summary>
        private string ApplicationGuid { get; set; }

        public OperatorDevicesPanel()
        {
            // Created before InitializeComponent so the collection already exists when the grid is
            // bound to it a few lines later.
            m_ConfigurationUsers = new ObservableCollection<ConfigurationUserModel>();
            
            InitializeComponent();
            
            OperatorDevicesDataGrid.ItemsSource = m_ConfigurationUsers;
            OperatorDevicesDataGrid.SelectionChanged += OperatorDevicesDataGridSelectionChanged;
            OperatorDevicesDataGrid.MouseDoubleClick += OperatorDevicesDataGridMouseDoubleClick;
            // The device notification type and URI columns stay defined in the markup but are
            // hidden in this panel.
            deviceNotificationTypeDataGridTextColumn.Visibility = Visibility.Collapsed;
            uriDataGridTextColumn.Visibility = Visibility.Collapsed;
        }

        public void Initialize([NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
        {
            ApplicationGuid = applicationGuid ?? throw new ArgumentNullException(nameof(applicationGuid));
            m_DialogCloseSupport = closeSupport ?? throw new ArgumentNullException(nameof(closeSupport));
            
            // Roles load before users so a later edit request already has the role list, and the
            // button states are set before any row exists.
            UpdateUserRoles();
            UpdateButtonsState();
            UpdateUsers();
        }

        public void UpdateOnlineStates()
        {
            // Each user name serves as the endpoint name when asking for diagnosis data, and the
            // answer is matched back to rows by that same name.
            var endPoints = m_ConfigurationUsers.Select(a => a.UserName).ToArray();
            var operatorDeviceDiagnosisDatas = GetOperatorDeviceDiagnosisDatas(endPoints);

            foreach (var operatorDeviceModel in m_ConfigurationUsers)
            {
                // If the diagnosis lookup failed, the array is null and every row receives null
                // data, which sets it to the not-connected state with no text.
                UpdateOperatorDeviceOnlineState(operatorDeviceModel,
                    operatorDeviceDiagnosisDatas?.FirstOrDefault(a => a.Name == operatorDeviceModel.UserName));
            }
        }

        public void UpdateUsers()
        {
            List<ConfigurationUser> configurationUsers = null;

            try
            {
                // A failed lookup returns at once, leaving the current rows and the button states
                // as they were.
                configurationUsers = App.ApplicationConfigurationService.GetAllUsers(ApplicationGuid).ToList();
            }
            catch (Exception)
            {
                return;
            }

            // User ids are compared as invariant-culture strings, so the result does not depend on
            // the machine's culture settings.
            if (ApplicationPanelUtilities.IsRefreshRequired(
                    configurationUsers.Select(a => a.UserId.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    m_ConfigurationUsers.Select(a => a.UserId.ToString(System.Globalization.CultureInfo.InvariantCulture))))
            {
                m_ConfigurationUsers.Clear(); // simple update with clear and add again.

                foreach (var user in configurationUsers)
                {
                    m_ConfigurationUsers.Add(new ConfigurationUserModel(user));
                }
            }
            else
            {
                // The same set of ids is present, so the existing row objects are updated in
                // place; no rows are removed and the grid's current selection stays.
                foreach (var model in m_ConfigurationUsers)
                {
                    model.UpdateConfigurationUser(configurationUsers.First(a => a.UserId == model.UserId));
                }
            }

            // Runs after either branch because clearing the collection can drop the selected row.
            UpdateButtonsState();
        }
        
        public void UpdateUserRoles()
        {
            try
            {
                // On failure the error is traced and the previous role list, or null, stays in
                // place.
                m_UserRoles = App.ApplicationConfigurationService.GetAllUserRoles(ApplicationGuid).ToList();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        private void OperatorDevicesDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonsState();
        }

        private void UpdateButtonsState()
        {
            var selectedUser = OperatorDevicesDataGrid.SelectedItem as ConfigurationUserModel;
            // Delete and diagnosis need any selected item, while edit needs the selection to be a
            // ConfigurationUserModel.
            deleteButton.IsEnabled = OperatorDevicesDataGrid.SelectedItem != null;
            showDiagnosisButton.IsEnabled = OperatorDevicesDataGrid.SelectedItem != null;
            editUserButton.IsEnabled = selectedUser != null;
        }

        /// <summary>
        /// Checks run in order (application info, server login, license limits) and the first
        /// failure ends the click before the register dialog opens.
        /// </summary>
        private void RegisterButton_OnClick(object sender, RoutedEventArgs e)
        {
            InstalledApplicationInfo applicationInfo;

            try
            {
                applicationInfo = App.ApplicationConfigurationService.GetApplicationInfo(ApplicationGuid);
            }
            catch (Exception)
            {
                applicationInfo = null;
            }

            if (applicationInfo == null)
            {
                return;
            }

            try
            {
                // Registration needs a succeeded server login; in any other state only an info
                // message is shown.
                if (App.CommonConfigurationService.GetServerLoginState() !=
                    ServerLoginState.Succeeded)
                {
                    const FeedbackType feedbackType = FeedbackType.Info;
                    FeedbackDialog.ShowMessage(TextService.UiInstance.GetString("RegisterOperatorDeviceDialog.RegisterNewOperatorDevice"),
                        TextService.UiInstance.GetString("Application.Feedback.UserRegistrationNotPossible"), feedbackType);
                    return;
                }
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                return;
            }

            if (!AreLicenseChecksOkay())
            {
                return;
            }

            var registerUserDialog = new RegisterOperatorDeviceDialog(ApplicationGuid,
                applicationInfo.UniqueApplicationName) {Owner = Window.GetWindow(this)};
            // The handler is attached only while the modal dialog is open, because ShowDialog
            // blocks until the dialog closes and the next line then detaches it.
            registerUserDialog.NewUserRegistered += registerUserDialog_NewUserRegistered;
            registerUserDialog.ShowDialog();
            registerUserDialog.NewUserRegistered -= registerUserDialog_NewUserRegistered;
        }

        /// <summary>
        /// A lookup failure is reported as a critical error and counts as a failed check.
        /// </summary>
        private bool AreLicenseChecksOkay()
        {
            ServerLicenseInfo serverLicenseInfo;
            int allUsersCount;

            try
            {
                serverLicenseInfo = App.CommonConfigurationService.GetServerLicenseInfo();
                allUsersCount = App.CommonConfigurationService.GetAllUsersCount();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                FeedbackDialog.ShowCriticalErrorMessage("Error", e.Message);
                return false;
            }

            // Both limits apply only to perpetual licenses; any other period usage type passes
            // straight through to true.
            if (serverLicenseInfo.PeriodUsageType == LicensePeriodUsageType.Perpetual)
            {
                // A negative MaxUsersCount skips the limit. For example, with MaxUsersCount 10,
                // registration stops once 10 users exist in total; the count comes from
                // GetAllUsersCount, not from this application's rows.
                if (allUsersCount >= serverLicenseInfo.MaxUsersCount && serverLicenseInfo.MaxUsersCount >= 0)
                {
                    const FeedbackType feedbackType = FeedbackType.Info;
                    FeedbackDialog.ShowMessage(TextService.UiInstance.GetString("RegisterOperatorDeviceDialog.RegisterNewOperatorDevice"),
                        TextService.UiInstance.GetString("Application.RegisterNewOperatorDevice.Feedback.MaxUsersReached"), feedbackType);
                    return false;
                }

                // A license without a service expiry date is never treated as expired here.
                if (serverLicenseInfo.ServiceExpiresOn != null && serverLicenseInfo.ServiceExpiresOn < DateTime.Now)
                {
                    const FeedbackType feedbackType = FeedbackType.Info;
                    FeedbackDialog.ShowMessage(TextService.UiInstance.GetString("RegisterOperatorDeviceDialog.RegisterNewOperatorDevice"),
                        TextService.UiInstance.GetString("Application.RegisterNewOperatorDevice.Feedback.LicenseExpired"), feedbackType);
                    return false;
                }
            }

            return true;
        }

        private void registerUserDialog_NewUserRegistered(object sender, NewUserRegisteredEventArgs e)
        {
            // Reloads the list first so the new user's row exists before the selection lookup; if
            // no row has the new id, null is passed on.
            UpdateUsers();

            OperatorDevicesDataGrid.SelectItem(((IEnumerable<ConfigurationUserModel>)OperatorDevicesDataGrid.ItemsSource)
                .FirstOrDefault(a => a.UserId == e.NewUserId), true);
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            var user = OperatorDevicesDataGrid.SelectedItem as ConfigurationUserModel;

            if (user != null)
            {
                const FeedbackType feedbackType = FeedbackType.Question;
                const bool question = true;

                var result = FeedbackDialog.ShowQuestionMessage(TextService.UiInstance.GetString("Application.Feedback.RemoveUserTitle"),
                    TextService.UiInstance.GetString("Application.Feedback.RemoveUserMessage", user.UserName),
                    question, feedbackType);

                if (result != QuestionResult.Yes)
                {
                    return;
                }

                try
                {
                    // UpdateUsers below runs whether or not RemoveUser threw, so the grid shows
                    // whatever the service reports afterwards.
                    App.ApplicationConfigurationService.RemoveUser(ApplicationGuid, user.UserId);
                }
                catch (Exception)
                {
                }

                UpdateUsers();
            }
        }

        private void EditUserButton_OnClick(object sender, RoutedEventArgs e)
        {
            EditUser();
        }

        private void EditUser()
        {
            var user = OperatorDevicesDataGrid.SelectedItem as ConfigurationUserModel;

            if (user == null)
            {
                return;
            }

            // Only users under local user management can have their role changed here; any other
            // mode gets an info message and no dialog.
            if (user.ConfigurationUser.UserManagementMode != UserManagementMode.LocalUserManagement)
            {
                var feedbackType = FeedbackType.Info;
                FeedbackDialog.ShowMessage(TextService.UiInstance.GetString("Application.ChangeUserRole.Feedback.Title"),
                    TextService.UiInstance.GetString("Application.ChangeUserRole.Feedback.CannotChangeUserRole"), feedbackType);
                return;
            }

            var editUserDialog = new EditUserDialog(user.ConfigurationUser, m_UserRoles)
            {
                Owner = Window.GetWindow(this),
            };

            var result = editUserDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as accepted.
            if (result.HasValue && result.Value)
            {
                // The role is written only when it differs from the current one and is not empty,
                // so accepting without a change makes no service call.
                if (user.RoleName != editUserDialog.UserRole && !string.IsNullOrEmpty(editUserDialog.UserRole))
                {
                    try
                    {
                        App.ApplicationConfigurationService.SetUserRole(ApplicationGuid, user.UserId, editUserDialog.UserRole);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Reloads after any accepted dialog, even when no role was written.
                UpdateUsers();
            }
        }

        private void OperatorDevicesDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The edit button is enabled only while a user row is selected, so a double-click on
            // an empty area does nothing.
            if (editUserButton.IsEnabled)
            {
                EditUser();
            }
        }

        private OperatorDeviceDiagnosisData[] GetOperatorDeviceDiagnosisDatas(string[] endPoints)
        {
            try
            {
                // On failure the error is traced and null is returned; UpdateOnlineStates treats
                // null as "no data for any device".
                return App.ApplicationConfigurationService.GetOperatorDeviceDiagnosisDatas(ApplicationGuid, endPoints, true);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return null;
            }
        }

        private void UpdateOperatorDeviceOnlineState([NotNull] ConfigurationUserModel userModel,
            OperatorDeviceDiagnosisData diagnosisData)
        {
            if (userModel == null) throw new ArgumentNullException(nameof(userModel));

            if (diagnosisData == null)
            {
                userModel.UpdateOnlineState(DiagnosisEndPointConnectionState.None, null);
                return;
            }

            // An operator device has no connection property of its own: it counts as connected while
            // its read state is set, which the service resets to None once the device stops reading.
            var connectionState = ApplicationPanelUtilities.GetPropertyValueOrNull(diagnosisData.Properties,
                (int)OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadState, DiagnosisReadState.None) == DiagnosisReadState.None
                ? DiagnosisEndPointConnectionState.None : DiagnosisEndPointConnectionState.Connected;

            // The same CurrentReadState property, read again for the error case: ReadingWithErrors
            // turns the connected state into ConnectionError.
            var readState = ApplicationPanelUtilities.GetPropertyValueOrNull(diagnosisData.Properties,
                (int)OperatorDeviceAppManagerRequestPropertyIdType.CurrentReadState, DiagnosisReadState.None);

            if (readState == DiagnosisReadState.ReadingWithErrors)
            {
                connectionState = DiagnosisEndPointConnectionState.ConnectionError;
            }

            // Example: read state None gives None and the "NotConnected" text; ReadingWithErrors
            // gives ConnectionError and "ConnectedWithReadErrors"; any other value gives Connected
            // and "Connected".
            switch (connectionState)
            {
                case DiagnosisEndPointConnectionState.None:
                    userModel.UpdateOnlineState(DiagnosisEndPointConnectionState.None,
                        TextService.GetUiText("Application.OperatorDeviceOnlineState.NotConnected"));
                    break;
                default:
                    {
                        var hasReadErrors = connectionState == DiagnosisEndPointConnectionState.ConnectionError;
                        var text = hasReadErrors
                            ? "Application.OperatorDeviceOnlineState.ConnectedWithReadErrors"
                            : "Application.OperatorDeviceOnlineState.Connected";
                        userModel.UpdateOnlineState(hasReadErrors
                                ? DiagnosisEndPointConnectionState.ConnectionError
                                : DiagnosisEndPointConnectionState.Connected,
                            TextService.GetUiText(text));
                    }
                    break;
            }
        }

        private void OperatorDeviceOnlineStateIcon_OnShowDetailsRequest(object sender, EventArgs e)
        {
            // The icon sits inside a grid row, so its DataContext is that row's model; a sender of
            // any other type would make the cast throw.
            var item = (ConfigurationUserModel) ((OnlineStatusIcon) sender).DataContext;
            ShowDiagnosisInfoDialog(item);
        }

        private void ShowDiagnosisButton_OnClick(object sender, RoutedEventArgs e)
        {
            var item = OperatorDevicesDataGrid.SelectedItem as ConfigurationUserModel;
            ShowDiagnosisInfoDialog(item);
        }

        private void ShowDiagnosisInfoDialog(ConfigurationUserModel operatorDevice)
        {
            // A null device, such as no grid selection, opens nothing.
            if (operatorDevice != null)
            {
                var dialogContext = new OperatorDeviceDiagnosisInfoDialogContext(operatorDevice.UserName, ApplicationGuid);

                var title = TextService.UiInstance.GetParametrizedText("OperatorDeviceDiagnosisInfoDialog.Title", dialogContext.DisplayObjectName.Text);

                // Passes on the close support stored by Initialize, so Initialize must have run
                // before a diagnosis dialog is opened.
                var dialog = new DiagnosisInfoDialog(dialogContext, m_DialogCloseSupport, title, true) { Owner = Window.GetWindow(this) };
                dialog.ShowDialog();
            }
        }
    }
}
