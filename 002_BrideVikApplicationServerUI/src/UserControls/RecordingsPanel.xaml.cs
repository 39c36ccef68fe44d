/*
 * Offers buttons that act on one application's recordings, keyed by the ApplicationGuid given to
 * Initialize. Each handler asks App.ApplicationConfigurationService for a folder, the recording
 * data points or the CSV culture settings. It then opens a folder in Explorer or shows a modal
 * dialog owned by the panel's window. Folder lookups that fail are traced and the click does
 * nothing. Failures in the CSV settings calls are also shown in an error box. Initialize must run
 * before any click, because every handler depends on ApplicationGuid or on the connector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  public partial class RecordingsPanel
  {
    public RecordingsPanel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// closeSupport is checked first, so when both arguments are null the exception names
    /// closeSupport.
    /// </summary>
    public void Initialize([NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
    {
      if (closeSupport == null)
        throw new ArgumentNullException(nameof(closeSupport));

      ApplicationGuid = applicationGuid ?? throw new ArgumentNullException(nameof(applicationGuid));
      // Kept for the details button, which hands display of the details dialog to this connector.
      m_DataPointRecordingsStateConnector = new DataPointRecordingsStateConnector(applicationGuid, closeSupport);
    }

    #region Private Members,

    private DataPointRecordingsStateConnector m_DataPointRecordingsStateConnector;

    private string ApplicationGuid { get; set; }

    #endregion

    #region Private Event Handlers, 

    private void RecordingButton_OnClick(object sender, RoutedEventArgs e)
    {
      string recordingFilesDirectory = null;

      // If the lookup fails, the error is traced and the directory stays null, so no folder is
      // opened.
      try
      {
        recordingFilesDirectory = App.ApplicationConfigurationService.GetRecordingFilesDirectory(ApplicationGuid);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
      }

      if (!string.IsNullOrEmpty(recordingFilesDirectory))
        ArchiveFolderUtilities.OpenFolder(recordingFilesDirectory);
    }

    private void DisplayRecordingsButton_OnClick(object sender, RoutedEventArgs e)
    {      
      BrideVik.ApplicationServer.Configuration.Interfaces.ConfigurationRecordingDataPoint[] configurationRecordingDataPoints = null;
      BrideVik.ApplicationServer.Interfaces.InstalledApplicationInfo installedApplicationInfo = null;

      // Both calls share one try with errors ignored. The data points are fetched after the
      // application info, so if either call throws they stay unset and the message below is shown.
      try
      {        
        installedApplicationInfo = App.ApplicationConfigurationService.GetApplicationInfo(ApplicationGuid);
        configurationRecordingDataPoints = App.ApplicationConfigurationService.GetAllRecordingDataPoints(ApplicationGuid);
      }
      catch (Exception)
      {

      }

      // Shows an information message and stops when the helper finds no data points to display.
      if (!SharedUtilities.AnyAllowNull(configurationRecordingDataPoints))
      {
        FeedbackDialog.ShowMessage(TextService.UiInstance.GetString("Application.Feedback.RecordingsTitle"),
          TextService.UiInstance.GetString("Application.Feedback.RecordingsNotAvailable"),
          FeedbackType.Info);
        return;
      }

      // Reaching this line means both service calls returned without throwing.
      var dataPointRecordingsDialog = new DataPointRecordingsDialog(ApplicationGuid, installedApplicationInfo.UniqueApplicationName, configurationRecordingDataPoints);
      // Owner ties the modal dialog to the window that hosts this panel.
      dataPointRecordingsDialog.Owner = Window.GetWindow(this);
      dataPointRecordingsDialog.ShowDialog();
    }

    private void ShowDiagnosisDetailsButton_OnClick(object sender, RoutedEventArgs e)
    {
      m_DataPointRecordingsStateConnector.ShowDetailsDialog(this);
    }

    private void ManageCsvRecordingFilesButton_OnClick(object sender, RoutedEventArgs e)
    {
      BrideVik.ApplicationServer.Configuration.Interfaces.RecordingCsvCultureSettingsData recordingCsvCultureSettingsData;

      try
      {
        // If loading fails, the error is traced and shown, and the dialog is never opened.
        recordingCsvCultureSettingsData = App.ApplicationConfigurationService.GetRecordingCsvCultureSettings(ApplicationGuid);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
        return;
      }

      var manageRecordingCsvFilesDialog = new ManageRecordingCsvFilesDialog(recordingCsvCultureSettingsData, ApplicationGuid);
      manageRecordingCsvFilesDialog.Owner = Window.GetWindow(this);
      
      // ShowDialog returns bool?, so only an accepted dialog (true) leads to a save.
      if (manageRecordingCsvFilesDialog.ShowDialog() == true)
      {
        // Only IsLocalCultureEnabled is taken from the dialog into the object that is saved.
        var configuration = new BrideVik.ApplicationServer.Configuration.Interfaces.RecordingCsvCultureSettingsData
        {
          IsLocalCultureEnabled = manageRecordingCsvFilesDialog.SelectedIsLocalCultureEnabled,          
        };

        try
        {
          App.ApplicationConfigurationService.SetRecordingCsvCultureSettings(ApplicationGuid, configuration);
        }
        catch (Exception ex)
        {
          AppTracer.WriteLine(ex);
          FeedbackDialog.ShowCriticalErrorMessage("Error", ex.Message);
        }

      }
    }

    /// <summary>
    /// Works like the recording folder button, but for the CSV recordings folder.
    /// </summary>
    private void CsvRecordingArchiveButton_OnClick(object sender, RoutedEventArgs e)
    {
      string recordingCsvFilesDirectory = null;

      try
      {
        recordingCsvFilesDirectory = App.ApplicationConfigurationService.GetCsvRecordingsDirectory(ApplicationGuid);
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
      }

      if (!string.IsNullOrEmpty(recordingCsvFilesDirectory))
        ArchiveFolderUtilities.OpenFolder(recordingCsvFilesDirectory);
    }

    #endregion
  }
}  
