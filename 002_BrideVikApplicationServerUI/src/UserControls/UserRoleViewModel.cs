/*
 * Wraps a role name and its display text for use as a combo-box item. CreateUserRoleViewModels
 * returns either a single "no roles configured" placeholder or a "please select" placeholder
 * followed by one item per role. Placeholder items have a null RoleName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.ApplicationServer.UI.UserControls
{
   internal class UserRoleViewModel
   {
      public string RoleName { get; }
      public IMultiLanguageText DisplayText { get; }

      public UserRoleViewModel(string roleName)
      {
         RoleName = roleName ?? throw new ArgumentNullException(nameof(roleName));
         DisplayText = TextService.UiInstance.GetInvariantText(roleName);
      }

      /// <summary>
      /// Used for placeholder items only, so RoleName stays null.
      /// </summary>
      public UserRoleViewModel(IMultiLanguageText displayText)
      {
         DisplayText = displayText ?? throw new ArgumentNullException(nameof(displayText));
      }

      public static IEnumerable<UserRoleViewModel> CreateUserRoleViewModels(IEnumerable<string> availableUserRoles)
      {
         var result = new List<UserRoleViewModel>();

         if (!availableUserRoles.AnyAllowNull())
         {
            result.Add(new UserRoleViewModel(TextService.GetUiText("UserRoleViewModel.NoRolesConfigured")));
         }
         else
         {
            result.Add(new UserRoleViewModel(TextService.GetUiText("UserRoleViewModel.PleaseSelect")));
            // Adds one item per input role in input order; duplicate names produce duplicate
            // items.
            result.AddRange(availableUserRoles.Select(a => new UserRoleViewModel(a)));
         }

         return result;
      }
   }
}
