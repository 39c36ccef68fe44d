/*
 * Collects an email address and a user role in a modal dialog. The apply button is enabled only
 * while the text is non-empty and contains "@". That check runs on load and on every text change.
 * After DialogResult is set, the caller reads Email and UserRole.
 */
using System.Collections.Generic;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    public partial class AddEmailDialog : AppManagerDialogWindow
    {
        public string Email => emailTextBox.Text;

        public string UserRole => userRolesComboBox.SelectedUserRole;

        public AddEmailDialog(IEnumerable<string> userRoles)
        {
            InitializeComponent();
            Loaded += UniqueAppNameDialog_Loaded;

            // Fills the role list from the caller's roles, and UserRole then returns whatever the
            // combo box reports as selected.
            userRolesComboBox.Initialize(userRoles);
        }

        void UniqueAppNameDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so this setup runs a single time even if Loaded fires again.
            Loaded -= UniqueAppNameDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();

            // Sets the initial button state, because TextChanged has not fired for the starting
            // text.
            UpdateApplyButton();
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void EmailTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateApplyButton();
        }

        void UpdateApplyButton()
        {
            // The only format check is for an "@": for example "a@" enables the button, while "ab"
            // keeps it disabled.
            applyButton.IsEnabled =
                !string.IsNullOrEmpty(Email) &&
                Email.Contains("@");
        }

        void UserRoleComboBox_OnSelectedUserRoleChanged(object sender, System.EventArgs e)
        {
        }
    }
}
