/*
 * Lets the user choose a role for one user and returns it through UserRole when applied. The role
 * combo box is filled from the passed role names and preselected with the user's current role. The
 * apply button is re-evaluated on each role change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	public partial class EditUserDialog : AppManagerDialogWindow
	{
		#region Properties

		public string UserRole
		{
			get;
			private set;
		}
		#endregion

		#region Construction

		public EditUserDialog(ConfigurationUser user, List<string> allUserRoles)
		{
			if(user == null)
			{
				throw new ArgumentNullException("user");
			}

			InitializeComponent();

			TextService.UiInstance.GetParametrizedText("EditUser.EditUser", user.UserName).BindToProperty(target: this, property: Window.TitleProperty);

			userRoleComboBox.Initialize(allUserRoles);

			if(userRoleComboBox.HasUserRolesDefined)
			{
				userRoleComboBox.SelectUserRole(user.RoleName);
			}

			Loaded += ModifyUserDialog_Loaded;

			UpdateApplyButton();
		}

		void ModifyUserDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= ModifyUserDialog_Loaded;

			//////  make sure that you can't resize this window by maximizing and minimizing it

			WindowExtensions.HideMinimizeAndMaximizeButtons(window: this);
		}
		#endregion

		#region Event handling

		void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			// UserRole stays null when no roles are defined or nothing is selected, yet the dialog
			// still closes as accepted.
			if(userRoleComboBox.HasUserRolesDefined && userRoleComboBox.SelectedIndex >= 0)
			{
				this.UserRole = userRoleComboBox.Text;
			}

			this.DialogResult = true;
		}
		#endregion

		#region Utilities
		private void UpdateApplyButton()
		{
			// While roles are defined, selecting the first entry disables apply; any other index,
			// or having no roles at all, enables it.
			if(userRoleComboBox.HasUserRolesDefined && userRoleComboBox.SelectedIndex == 0)
			{
				this.applyButton.IsEnabled = false;
			}
			else
			{
				this.applyButton.IsEnabled = true;
			}
		}
		#endregion

		private void UserRoleComboBox_OnSelectedUserRoleChanged(object sender, EventArgs e)
		{
			UpdateApplyButton();
		}
		
	}
}
