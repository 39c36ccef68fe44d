/*
 * Combo box of user roles built from UserRoleViewModel items; it displays DisplayText.Text and
 * exposes the selected role's name. Every selection change is forwarded as
 * SelectedUserRoleChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.UserControls
{
   internal class UserRolesComboBox : ExtendedComboBox
   {
      public event EventHandler SelectedUserRoleChanged;

      public UserRolesComboBox()
      {
         SelectionChanged += UserRolesComboBox_SelectionChanged;
      }

      public bool HasUserRolesDefined
      {
         get; private set;
      }

      /// <summary>
      /// Null when nothing is selected or when a placeholder row is selected, because placeholders
      /// carry no role name.
      /// </summary>
      public string SelectedUserRole => ((UserRoleViewModel) SelectedItem)?.RoleName;

      public void Initialize(IEnumerable<string> availableUserRoles)
      {
         IEnumerable<UserRoleViewModel> items = UserRoleViewModel.CreateUserRoleViewModels(availableUserRoles);
         UserRoleViewModel[] itemArray = items as UserRoleViewModel[] ?? items.ToArray();
         ItemsSource = itemArray;
         DisplayMemberPath = "DisplayText.Text";
         // Setting SelectedIndex raises SelectionChanged, so listeners are notified during
         // Initialize as well.
         SelectedIndex = 0;

         // One item means only the no-roles placeholder. Two items means the placeholder plus
         // exactly one role, and that role is pre-selected.
         if (itemArray.Length == 1)
         {
            IsEnabled = false;
            HasUserRolesDefined = false;
         }
         else
         {
            HasUserRolesDefined = true;
            if (itemArray.Length == 2)
            {
               SelectedIndex = 1;
            }
         }
      }

      public void SelectUserRole(string userRole)
      {
         if (!string.IsNullOrEmpty(userRole))
         {
            // Assumes Initialize has set ItemsSource. An unknown role name selects null, which
            // clears the selection.
            var result = (IEnumerable<UserRoleViewModel>)ItemsSource;
            SelectedItem = result.FirstOrDefault(a => a.RoleName == userRole);
         }
      }

      private void UserRolesComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         SelectedUserRoleChanged?.Invoke(this, EventArgs.Empty);
      }
   }
}
