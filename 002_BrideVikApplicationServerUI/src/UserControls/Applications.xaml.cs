/*
 * Shows the installed applications in a list, hosts an ApplicationPanel for the selected one, and
 * lets the user install, update or uninstall applications from package files. Everything reads and
 * writes through App.CommonConfigurationService and App.ApplicationConfigurationService. Install
 * and update first copy the chosen package to a temp file, hand that copy to the service, and
 * delete it in a finally block. A one-second DispatcherTimer compares the service's data-modified
 * timestamp with the last one seen. On a change it rebuilds the list while keeping the selection
 * by application GUID, and on every tick it refreshes the per-application diagnosis error state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.UI.ViewModel;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  public partial class Applications
  {
    /// <summary>
    /// Polling timer; it is never created when the control runs in the designer.
    /// </summary>
    private readonly DispatcherTimer m_Timer;
    /// <summary>
    /// Last timestamp read from the service, or null when that read threw; any difference from a
    /// newly read value triggers RefreshList.
    /// </summary>
    private DateTime? m_DataModifiedOn;

    public Applications()
    {
      InitializeComponent();

      // In the designer the constructor stops here, before any service is used, so no list, panel
      // or timer is set up.
      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }


      // The title stays bound to localized text until UpdateApplicationPanel replaces it with an
      // application's name.
      TextService.GetUiText("Applications.NoApplicationSelected").BindToProperty(applicationTitleBar, TitleBar.TitleProperty);

      // The baseline is taken before the first list fill, so the first tick refreshes only if the
      // data changed after construction.
      m_DataModifiedOn = GetDataModifiedOn();

      UpdateList();

      applicationInfoPanel.Reset(GetSelectedApplicationGuid());

      // The handler is attached before the default selection is set, so selecting index 0 builds
      // the panel and resets the info panel through the handler.
      applicationsListBox.SelectionChanged += applicationsDataGrid_SelectionChanged;

      // default selection is the first application in the list
      applicationsListBox.SelectedIndex = 0;

      // Called directly so buttons and the error header match the state even when no
      // SelectionChanged is raised, such as with an empty list.
      UpdateApplicationPanel();

      // check for changes every 1000 ms
      m_Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
      // ContextIdle priority lets ticks wait behind higher-priority dispatcher work such as input
      // and rendering.
      m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
      m_Timer.Start();
      m_Timer.Tick += (sender, args) =>
      {
        // Ticks do nothing while the control is hidden. Because m_DataModifiedOn is not updated
        // meanwhile, changes made while hidden are picked up on the first visible tick.
        if (IsVisible && App.CommonConfigurationService != null)
        {
          var dataModifiedOn = GetDataModifiedOn();
          // Nullable comparison: a change from one timestamp to another refreshes the list, and so
          // does a switch between a value and null when the read starts or stops failing.
          if (dataModifiedOn != m_DataModifiedOn)
          {
            RefreshList();
            m_DataModifiedOn = dataModifiedOn;
          }

          // The error state is refreshed on every tick, whether or not the data timestamp changed.
          RefreshErrorStatus();
        }
      };
      applicationsListBox.ContextMenuOpening += ApplicationsListBox_ContextMenuOpening;
    }
  

    /// <summary>
    /// Turns any exception from the service into null, which the tick handler treats as just
    /// another timestamp value.
    /// </summary>
    private DateTime? GetDataModifiedOn()
    {
      try
      {
        return App.CommonConfigurationService.GetDataModifiedOn();
      }
      catch (Exception)
      {
        return null;
      }
    }


    private void AddButton_OnClick(object sender, RoutedEventArgs e)
    {
      var filePath = UIUtilities.ShowOpenFileDialog(
        TextService.GetUiInstanceString("Applications.InstallApplicationTitle"), 
        "*.uea",
        TextService.GetUiInstanceString("Applications.UnifiedEApplicationPackage"),
        null);

      try
      {
        if (!string.IsNullOrEmpty(filePath))
        {
          // The copy is named with a new GUID prefix plus the original file name, for example
          // "<guid>_app.uea" in the temp folder, so copies never collide and the user's file is
          // left alone.
          var newFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "_" + Path.GetFileName(filePath));

          try
          {
            File.Copy(filePath, newFile);
          }
          catch (Exception exc)
          {
            // The copy failed, so no temp file exists. Clearing filePath stops the finally block
            // from deleting the user's original package.
            filePath = null;
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.InstallApplicationTitle"), exc.Message, null);
            return;
          }

          // From here filePath names the temp copy, which the finally block deletes on every exit,
          // including a cancelled name dialog.
          filePath = newFile;
          string appName;

          try
          {
            var appInfo = App.ApplicationConfigurationService.GetApplicationInfoDataFromPackage(filePath);
            appName = appInfo.ApplicationName;
            // The package's own name is made unique by the service and then offered to the user
            // for editing.
            appName = App.CommonConfigurationService.GetUniqueApplicationName(appName);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.InstallApplicationTitle"), exc.Message, null);
            return;
          }

          var appNameDialog = new UniqueAppNameDialog(appName);
          appNameDialog.Owner = Application.Current.MainWindow;
          var dialogResult = appNameDialog.ShowDialog();

          // ShowDialog returns bool?, so both false and null count as cancel.
          if (dialogResult != true)
          {
            return;
          }

          InstallApplicationResult installResult;
          try
          {
            UIUtilities.SetBusyState(true);

            installResult = App.CommonConfigurationService.InstallApplication(filePath, appNameDialog.AppName);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(
              TextService.GetUiInstanceString("Applications.InstallApplicationTitle"),
              exc.Message,
              null);
            return;
          }

          // A null result falls through to the failure branch.
          if (installResult?.ResultType == InstallApplicationResultType.Installed)
          {
            // UpdateList creates new item objects, so the installed application is found again by
            // GUID. Setting SelectedItem raises SelectionChanged and builds its panel.
            UpdateList();
            // select application
            applicationsListBox.SelectedItem = applicationsListBox.ItemsSource.Cast<ApplicationListViewItemModel>()
              .FirstOrDefault(a => a.ApplicationGuid == installResult.AppGuid);

            FeedbackDialog.ShowMessage(
              TextService.GetUiInstanceString("Applications.InstallApplicationTitle"), 
              TextService.GetUiInstanceString("Applications.InstallationSucceeded"), 
              FeedbackType.Info, null);
          }
          else
          {
            // The reason key is built from the enum name. For a null result this gives
            // "Applications.InstallationFailed.InstallationFailed".
            var result = installResult?.ResultType ?? InstallApplicationResultType.InstallationFailed;
            var reason = TextService.GetUiInstanceString("Applications.InstallationFailed." + result);
            FeedbackDialog.ShowCriticalErrorMessage(
              TextService.GetUiInstanceString("Applications.InstallApplicationTitle"),
              TextService.GetUiInstanceString("Applications.InstallationFailed") + Environment.NewLine + reason,
              null);
          }
        }
      }
      finally
      {
        // Runs after every return above; it only deletes when filePath points at the temp copy.
        if (!string.IsNullOrEmpty(filePath))
        {
          try
          {
            File.Delete(filePath);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.InstallApplicationTitle"), exc.Message, null);
          }
        }
      }
    }


    /// <summary>
    /// Replaces ItemsSource with new model objects each time, so callers that keep a selection must
    /// match it again by GUID. If the service throws, the list is shown empty instead.
    /// </summary>
    private void UpdateList()
    {
      // update list of installed applications
      IEnumerable<ApplicationListViewItemModel> applications;
      try
      {
        applications = App.CommonConfigurationService.GetInstalledApplications()
          .Select(a => new ApplicationListViewItemModel(a)).ToArray();
      }
      catch (Exception)
      {
        applications = new List<ApplicationListViewItemModel>();
      }

      applicationsListBox.ItemsSource = applications;
    }


    private void UpdateButton_OnClick(object sender, RoutedEventArgs e)
    {
      UpdateSelectedApplication();
    }


    private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
    {
      RemoveSelectedApplication();
    }


    private void applicationsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      UpdateApplicationPanel();
      applicationInfoPanel.Reset(GetSelectedApplicationGuid());
    }

    /// <summary>
    /// Returns null when nothing is selected or the selected item is not an
    /// ApplicationListViewItemModel.
    /// </summary>
    private string GetSelectedApplicationGuid()
    {
      string guid = null;
      if (applicationsListBox.SelectedItem is ApplicationListViewItemModel application)
      {
        guid = application.ApplicationGuid;
      }
      return guid;
    }

    /// <summary>
    /// Rebuilds the hosted panel only when the selected GUID differs from the GUID of the panel
    /// already shown. The old panel's ApplicationUpdated handler is removed before it is discarded.
    /// </summary>
    private void UpdateApplicationPanel()
    {
      var newGuid = GetSelectedApplicationGuid();
      if (newGuid != GetCurrentApplicationGuid())
      {
        // it's definitely a different application panel, so delete old panel

        // 'refresh' doesn't work, as panel is not re-created
        // instead, create a new application panel every time the selection changes
        if (applicationContainer.Children.Count == 1)
        {
          ((ApplicationPanel)applicationContainer.Children[0]).ApplicationUpdated -= panel_ApplicationUpdated;
        }

        applicationContainer.Children.Clear();


        // get new application info
        InstalledApplicationInfo info = null;
        try
        {
          // No lookup is made for an empty or null GUID, so info stays null.
          if (!string.IsNullOrEmpty(newGuid))
          {
            info = App.ApplicationConfigurationService.GetApplicationInfo(newGuid);
          }
        }
        catch (Exception)
        {
        }

        // A failed or empty lookup is treated as no selection: no panel, the localized title, and
        // disabled buttons.
        if (info == null)
        {
          newGuid = null;
        }
       
        if (!string.IsNullOrEmpty(newGuid))
        {
          var panel = new ApplicationPanel(newGuid);
          panel.ApplicationUpdated += panel_ApplicationUpdated;
          applicationContainer.Children.Add(panel);

          // The binding is cleared so the localized text no longer drives the title once a literal
          // name is set.
          BindingOperations.ClearBinding(applicationTitleBar, TitleBar.TitleProperty);
          applicationTitleBar.Title = info.UniqueApplicationName;
        }
        else
        {
          TextService.GetUiText("Applications.NoApplicationSelected").BindToProperty(applicationTitleBar, TitleBar.TitleProperty);
        }
      }

      // When the GUID is unchanged, newGuid is the selected GUID without a new lookup; otherwise
      // it is null whenever the lookup gave no info.
      updateButton.IsEnabled = !string.IsNullOrEmpty(newGuid);
      removeButton.IsEnabled = !string.IsNullOrEmpty(newGuid);
      ManageSystemErrorButtonVisibility();
    }


    /// <summary>
    /// A change made inside the panel reloads the list while keeping the current selection.
    /// </summary>
    private void panel_ApplicationUpdated(object sender, EventArgs e)
    {
      RefreshList();
      applicationInfoPanel.Reset(GetSelectedApplicationGuid());

    }
    

    // updates the application list view while keeping the original selected application after refreshing the list
    private void RefreshList()
    {
      // unregister SelectionChanged event, otherwise, ApplicationPanel is refreshed
      applicationsListBox.SelectionChanged -= applicationsDataGrid_SelectionChanged;

      // The handler is detached first, so re-selecting below does not rebuild the panel;
      // UpdateApplicationPanel is called explicitly instead.
      var originalSelection = (ApplicationListViewItemModel) applicationsListBox.SelectedItem;

      UpdateList();

      // try to select original selection again
      if (originalSelection != null && applicationsListBox.ItemsSource != null)
      {
        // Example: if the selected application was uninstalled elsewhere, no GUID matches, the
        // selection becomes null, and the panel is removed with the buttons disabled.
        var lastSelectedApplication = applicationsListBox.ItemsSource
          .Cast<ApplicationListViewItemModel>()
          .FirstOrDefault(a => a.ApplicationGuid == originalSelection.ApplicationGuid);

        applicationsListBox.SelectedItem = lastSelectedApplication;
      }
      else
      {
        // after list refresh, select first application

        var firstApplication = applicationsListBox.ItemsSource?.Cast<ApplicationListViewItemModel>().FirstOrDefault();
        // Reached when nothing was selected before the refresh, in which case the first
        // application is selected.
        applicationsListBox.SelectedItem = firstApplication;
      }


      // Rebuilds only if the re-selected GUID differs from the hosted panel's GUID, so an
      // unchanged selection keeps its panel.
      UpdateApplicationPanel();

      // register SelectionChanged event again
      applicationsListBox.SelectionChanged += applicationsDataGrid_SelectionChanged;

      // The info panel reset runs after the handler is re-attached, using the final selection.
      applicationInfoPanel.Reset(GetSelectedApplicationGuid());
    }
    
    
    /// <summary>
    /// GUID of the hosted panel, or null when the container is empty.
    /// </summary>
    private string GetCurrentApplicationGuid()
    {
      if (applicationContainer.Children.Count == 1)
      {
        var panel = (ApplicationPanel)applicationContainer.Children[0];
        return panel.ApplicationGuid;
      }
      return null;
    }


    private void UpdateApplicationItem_OnClick(object sender, RoutedEventArgs e)
    {
      UpdateSelectedApplication();
    }


    private void UninstallApplicationItem_OnClick(object sender, RoutedEventArgs e)
    {
      RemoveSelectedApplication();
    }


    /// <summary>
    /// Asks for confirmation, uninstalls by GUID and reloads the list. An exception or a false
    /// result shows an error and leaves the list unchanged.
    /// </summary>
    private void RemoveSelectedApplication()
    {
      if (applicationsListBox.SelectedItem != null)
      {
        var info = (ApplicationListViewItemModel)applicationsListBox.SelectedItem;

        if (FeedbackDialog.ShowQuestionMessage(
          TextService.GetUiInstanceString("Applications.UninstallApplication"), 
          TextService.GetUiInstanceString("Applications.ConfirmUninstall", info.UniqueApplicationName)) == QuestionResult.Yes)
        {
          bool success;
          try
          {
            UIUtilities.SetBusyState(true);
            success = App.CommonConfigurationService.UninstallApplication(info.ApplicationGuid);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UninstallApplication"), exc.Message, null);
            return;
          }

          if (success)
          {
            UpdateList();
            FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("Applications.UninstallApplication"), TextService.GetUiInstanceString("Applications.UninstallSucceeded"), FeedbackType.Info, null);

          }
          else
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UninstallApplication"), TextService.GetUiInstanceString("Applications.UninstallFailed"), null);
          }
        }
      }
    }


    /// <summary>
    /// Picks a package, copies it to temp, confirms with the user, then asks the service to update
    /// the selected application from the copy.
    /// </summary>
    private void UpdateSelectedApplication()
    {
      var info = (ApplicationListViewItemModel)applicationsListBox.SelectedItem;
      if (info == null)
      {
        return;
      }

      // show open file dialog
      var filePath = UIUtilities.ShowOpenFileDialog(
        TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), 
        "*.uea",
        TextService.GetUiInstanceString("Applications.UnifiedEApplicationPackage"),
        null);

      if (string.IsNullOrEmpty(filePath))
      {
        return;
      }
      try
      {
        // The busy state covers only the file copy; the inner finally resets it before the
        // confirmation question is shown.
        UIUtilities.SetBusyState(true);

        // this may take a while depending on system
        var newFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "_" + Path.GetFileName(filePath));
        try
        {
          File.Copy(filePath, newFile);

        }
        catch (Exception exc)
        {
          // Same as during install: the copy failed, so clearing filePath keeps the user's
          // original file from being deleted.
          filePath = null;
          FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), exc.Message, null);
          return;
        }
        finally
        {
          UIUtilities.SetBusyState(false);
        }

        // The copy is made before confirmation, so declining still leaves a temp file, which the
        // outer finally deletes.
        filePath = newFile;

        var dialogResult = FeedbackDialog.ShowQuestionMessage(
          TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), 
          TextService.GetUiInstanceString("Applications.ConfirmUpdate", info.UniqueApplicationName));

        if (dialogResult != QuestionResult.Yes)
        {
          return;
        }

        if (!string.IsNullOrEmpty(filePath))
        {
          UpdateApplicationResultType result;
          try
          {
            UIUtilities.SetBusyState(true);

            // this may take a while depending on system
            result = App.CommonConfigurationService.UpdateApplication(info.ApplicationGuid, filePath);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), exc.Message, null);
            return;
          }

          // update list of installed applications
          if (result == UpdateApplicationResultType.Succeeded)
          {
            UpdateList();

            // select the updated application
            applicationsListBox.SelectedItem = applicationsListBox.ItemsSource.Cast<ApplicationListViewItemModel>()
              .FirstOrDefault(a => a.ApplicationGuid == info.ApplicationGuid);

            FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"),
               TextService.GetUiInstanceString("Applications.UpdateSucceeded"), FeedbackType.Info, null);
            return;
          }

          // Three result values get specific messages; any other non-success value shows the
          // unknown-error text.
          var resultText =
            result == UpdateApplicationResultType.ApplicationIdsNotMatching
              ? TextService.GetUiInstanceString("Applications.UpdateFailed.InvalidApplicationId")
              : result == UpdateApplicationResultType.InvalidPacket
                ? TextService.GetUiInstanceString("Applications.UpdateFailed.InvalidPackage")
                : result == UpdateApplicationResultType.AppManagerInterfaceVersionIsToHigh
                  ? TextService.GetUiInstanceString("Applications.InstallationFailed.InterfaceVersionNotSupported")
                  : TextService.GetUiInstanceString("Applications.UpdateFailed.UnknownError");


          FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), 
            TextService.GetUiInstanceString("Applications.UpdateFailed") + Environment.NewLine + resultText, null);
        }
      }
      finally
      {
        if (!string.IsNullOrEmpty(filePath))
        {
          try
          {
            File.Delete(filePath);
          }
          catch (Exception exc)
          {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("Applications.UpdateApplicationTitle"), exc.Message, null);
          }
        }
      }
    }


    /// <summary>
    /// Opens the context menu only when an item is selected. Marking the event handled suppresses
    /// the default opening, so with no selection no menu appears.
    /// </summary>
    private void ApplicationsListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if (applicationsListBox.SelectedItem != null)
      {
        contextMenu.PlacementTarget = applicationsListBox;
        contextMenu.IsOpen = true;
      }

      e.Handled = true;
    }


    /// <summary>
    /// Fetches diagnosis errors for all applications and updates the matching list items in place,
    /// so the selection and ItemsSource stay untouched. A service failure is traced and the tick is
    /// skipped.
    /// </summary>
    private void RefreshErrorStatus()
    {
      DiagnosisApplicationErrorInfo[] diagnosisStatuses;
      try
      {
        diagnosisStatuses = App.CommonConfigurationService.GetDiagnsosisErrorsOfApplications();
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
        return;
      }

      // ItemsSource is whatever UpdateList last set, either an array or an empty List.
      var appsInListBox = (IEnumerable<ApplicationListViewItemModel>)applicationsListBox.ItemsSource;
      var appsInList = appsInListBox?.ToList();

      if (appsInList == null)
      {
        return;
      }

      // Statuses whose GUID matches no listed application are ignored.
      foreach (var diagnosisStatus in diagnosisStatuses)
      {
        var appListViewItemModel =
          appsInList.FirstOrDefault(a => a.ApplicationGuid == diagnosisStatus.ApplicationGuid);
        appListViewItemModel?.UpdateState(diagnosisStatus);
      }

      ManageSystemErrorButtonVisibility();
    }


    /// <summary>
    /// Hides the error header when nothing is selected; otherwise sets the icon and tooltip from
    /// the selected item's HasErrors.
    /// </summary>
    private void ManageSystemErrorButtonVisibility()
    {
      var appListViewItemModel = applicationsListBox.SelectedItem as ApplicationListViewItemModel;
      if (appListViewItemModel == null)
      {
        DiagnosisErrorHeaderPanel.Visibility = Visibility.Collapsed;
        return;
      }

      DiagnosisErrorHeaderPanel.Visibility = Visibility.Visible;
      DiagnosisErrorIcon.UpdateHasErrors(appListViewItemModel.HasErrors, false);
      ApplicationPanelUtilities.GetToolTipTextForActiveSystemErrors(appListViewItemModel.HasErrors).BindToProperty(
        DiagnosisErrorIcon, ToolTipProperty);
    }


    /// <summary>
    /// The container holds at most the one panel added by UpdateApplicationPanel, so this returns
    /// that panel or null.
    /// </summary>
    private ApplicationPanel GetSelectedApplicationOrNull()
    {
      return applicationContainer.Children.OfType<ApplicationPanel>().FirstOrDefault();
    }


    /// <summary>
    /// Selecting the icon's row triggers the selection handler, which builds the panel. If no panel
    /// exists, for example because the info lookup failed, no dialog opens.
    /// </summary>
    private void OnlineStateIcon_OnShowDetailsRequest(object sender, EventArgs e)
    {
      if (((OnlineStatusIcon)sender).DataContext is ApplicationListViewItemModel appModel)
      {
        applicationsListBox.SelectedItem = appModel;

        var selectedPanelOrNull = GetSelectedApplicationOrNull();
        if (selectedPanelOrNull == null)
        {
          return;
        }

        ApplicationPanelUtilities.ShowErrorLogItemsDialog(this, appModel.ApplicationGuid, selectedPanelOrNull.GetCloseSupport());
      }
    }


    private void ShowHistoryButton_OnClick(object sender, EventArgs e)
    {
      ShowErrorLogItemsDialog();
    }


    private void DiagnosisErrorIcon_OnClick(object sender, EventArgs e)
    {
      ShowErrorLogItemsDialog();
    }


    /// <summary>
    /// Both the history button and the error icon open the log for the hosted panel's GUID; nothing
    /// happens when no panel is shown.
    /// </summary>
    private void ShowErrorLogItemsDialog()
    {
      var selectedPanelOrNull = GetSelectedApplicationOrNull();
      if (selectedPanelOrNull == null)
      {
        return;
      }

      ApplicationPanelUtilities.ShowErrorLogItemsDialog(this, selectedPanelOrNull.ApplicationGuid, selectedPanelOrNull.GetCloseSupport());
    }
  }
}
