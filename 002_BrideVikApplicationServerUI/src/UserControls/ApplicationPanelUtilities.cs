/*
 * Static helpers shared by the application panels. One asks the user to confirm before clearing an
 * application's active diagnosis errors. Another opens a modal dialog showing active and archived
 * error log items side by side. There is also an order-sensitive comparison of key sequences and a
 * typed reader for diagnosis properties that falls back to a default. The last helper picks the
 * status tooltip text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  static class ApplicationPanelUtilities
  {
    public static void ResetActiveSystemErrrors(string applicationGuid, Window owner = null)
    {
      var msg = TextService.GetUiInstanceString("Application.ConfirmSystemErrors");
      var title = TextService.GetUiInstanceString("Application.ConfirmSystemErrors.ConfirmClear");
      // No service call is made unless the user answers Yes.
      var result = FeedbackDialog.ShowQuestionMessage(msg, title, false, FeedbackType.Question, owner);
      if (result == QuestionResult.Yes)
      {
        try
        {
          App.ApplicationConfigurationService.ConfirmActiveDiagnosisErrors(applicationGuid);
        }
        catch (Exception exception)
        {
          // Failures are only traced; the caller gets no exception or result to tell it the
          // confirmation failed.
          AppTracer.WriteLine(exception, "ResetActiveSystemErrrors");
        }
      }
    }
    public static void ShowErrorLogItemsDialog([NotNull] FrameworkElement owner, [NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
    {
      if (owner == null) throw new ArgumentNullException("owner");
      if (applicationGuid == null) throw new ArgumentNullException("applicationGuid");
      if (closeSupport == null) throw new ArgumentNullException("closeSupport");
      // The left side of the dialog lists active errors and the right side lists archived errors,
      // both for the same application.
      var leftItems = new DiagnosisErrorLogItemDialogContext(applicationGuid, DiagnosisErrorLogItemMode.ActiveErrors);
      var rightItems = new DiagnosisErrorLogItemDialogContext(applicationGuid, DiagnosisErrorLogItemMode.ArchivedErrors);
      var dialog = new DiagnosisErrorLogItemDialog(leftItems, rightItems, closeSupport);
      // The dialog is owned by the window that contains the element; ShowDialog blocks until it
      // closes.
      dialog.Owner = Window.GetWindow(owner);
      dialog.ShowDialog();
    }
    /// <summary>
    /// Order matters: ["a","b"] against ["b","a"] gives true, two empty sequences give false, and a
    /// count difference returns true before any element is compared.
    /// </summary>
    internal static bool IsRefreshRequired(IEnumerable<string> newKeys, IEnumerable<string> currentKeys)
    {
      var newKeyList = newKeys.ToList();
      var currentKeyList = currentKeys.ToList();
      if (newKeyList.Count != currentKeyList.Count)
      {
        return true;
      }
      for (int i = 0; i < newKeyList.Count; i++)
      {
        if (newKeyList[i] != currentKeyList[i])
        {
          return true;
        }
      }
      return false;
    }
    internal static T GetPropertyValueOrNull<T>(IEnumerable<GeneralDiagnosisPropertyData> properties, int propertyId, T defaultValue)
    {
      if (properties == null)
      {
        return defaultValue;
      }
      // If several properties share the id, only the first one is used.
      var property = properties.FirstOrDefault(item => item.PropertyId == propertyId);
      if (property == null)
      {
        return defaultValue;
      }
      if (string.IsNullOrEmpty(property.Value) || string.IsNullOrEmpty(property.FulllValueTypeName))
      {
        return defaultValue; 
      }
      try
      {
        var value = DiagnosisPropertySerializer.GetParsedValue(property.Value, property.FulllValueTypeName);
        // A parse failure or a cast to the wrong T is caught below and yields defaultValue instead
        // of throwing.
        return (T)value;
      }
      catch (Exception exception)
      {
        AppTracer.WriteLine(exception, "GetPropertyValueOrNull");
        return defaultValue; 
      }
    }

    public static IMultiLanguageText GetToolTipTextForActiveSystemErrors(bool hasActiveErrors)
    {
      // Returns the same text for every call with false, whatever the application's other state.
      var key = hasActiveErrors ? "Applications.ApplicationStatus.HasActiveErrors" : "Applications.ApplicationStatus.NoErrors";
      return TextService.GetUiText(key);
    }
  }
}
