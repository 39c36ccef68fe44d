/*
 * Lets the user edit a LogSettings in a panel. Initialize fills the entry-count box and the period
 * combo from the given settings and starts a background measure of the log folder's size. Edits
 * made after the control is loaded raise Changed and set IsDirty. Apply checks the entry count
 * and, if it is valid, builds NewLogsSettings from the edited values and the folder kept from
 * Initialize. Initialize must therefore run before Apply or the folder button are used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik.ApplicationServer.UI.UserControls
{
  /// <summary>
  /// One combo item: a month count, null for the first entry, paired with the text the combo shows.
  /// </summary>
  public class LogPeriodEntry
  {
    public LogPeriodEntry(int? months, IMultiLanguageText text)
    {
      Months = months;
      Text = text;
    }

    public int? Months { get; private set; }

    public IMultiLanguageText Text { get; private set; }
  }

  public partial class LogSettingsPanel
  {
    public LogSettingsPanel()
    {
      InitializeComponent();
    }

    public void Initialize(LogSettings logsSettings)
    {
      if (logsSettings == null)
        throw new ArgumentNullException(nameof(logsSettings));

      m_LogsDirectory = logsSettings.LogsDirectory;

      maxLogEntriesTextBox.Text = logsSettings.MaxLogEntriesInView.ToString(CultureInfo.CurrentCulture);
      logPeriodComboBox.ItemsSource = CreateLogPeriodEntries();
      // The nested path "Text.Text" makes each item show the Text of its IMultiLanguageText.
      logPeriodComboBox.DisplayMemberPath = nameof(LogPeriodEntry.Text) + "." + nameof(IMultiLanguageText.Text);

      // Matching uses int? equality, so a null period selects the first entry. A value other than
      // 6, 12 or 24 leaves nothing selected, and Apply then yields null.
      foreach (LogPeriodEntry logPeriodEntry in logPeriodComboBox.ItemsSource)
      {
        if (logPeriodEntry.Months == logsSettings.LogPeriodInMonths)
        {
          logPeriodComboBox.SelectedItem = logPeriodEntry;
          break;
        }
      }

      // Not awaited: Initialize returns at once and the size label fills in later.
      UpdateMegabytesAsync();
    }

    #region Public Members

    public event EventHandler Changed;

    public bool IsDirty { get; private set; }

    public LogSettings NewLogsSettings { get; private set; }    

    #endregion
    #region Internal Members

    internal bool Apply()
    {      
      int maxLogEntriesInView;

      // NumberStyles.Any accepts the current culture's group separators, so "1,000" under en-US
      // parses to 1000.
      if (!int.TryParse(maxLogEntriesTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out maxLogEntriesInView))
      {
        FeedbackDialog.ShowCriticalErrorMessage(GetTitle(), 
          TextService.UiInstance.GetParametrizedText("LogSettings.Feedback.InvalidMaxEntries", new object[] { m_MinMaxEntries, m_MaxMaxEntries }).Text);

        return false;
      }

      // Both bounds are inclusive: 500 and 10000 pass, 499 fails. The message is the same as for
      // text that does not parse.
      if (maxLogEntriesInView < m_MinMaxEntries || maxLogEntriesInView > m_MaxMaxEntries)
      {
        FeedbackDialog.ShowCriticalErrorMessage(GetTitle(),
          TextService.UiInstance.GetParametrizedText("LogSettings.Feedback.InvalidMaxEntries", new object[] { m_MinMaxEntries, m_MaxMaxEntries }).Text);

        return false;
      }

      int? maxLogPeriodInMonths = null;

      // With no selection, the period stays null.
      if (logPeriodComboBox.SelectedItem != null)
        maxLogPeriodInMonths = ((LogPeriodEntry)logPeriodComboBox.SelectedItem).Months;

      NewLogsSettings = new LogSettings(m_LogsDirectory, maxLogEntriesInView, maxLogPeriodInMonths);

      return true;
    }

    #endregion

    #region Private Members 

    private string m_LogsDirectory;
    /// <summary>
    /// Inclusive bounds for the entry count, also passed into the error message.
    /// </summary>
    private int m_MinMaxEntries = 500;
    private int m_MaxMaxEntries = 10000;
    

    private string GetTitle()
    {
      return TextService.UiInstance.GetUiString("LogSettings.Title");
    }

    private static IEnumerable<LogPeriodEntry> CreateLogPeriodEntries()
    {
      var res = new List<LogPeriodEntry>();

      res.Add(new LogPeriodEntry(null, TextService.GetUiText("LogSettings.Period.Unlimitied")));
      res.Add(new LogPeriodEntry(6, TextService.UiInstance.GetParametrizedText("LogSettings.Period.Months", 6)));
      res.Add(new LogPeriodEntry(12, TextService.UiInstance.GetParametrizedText("LogSettings.Period.Months", 12)));
      res.Add(new LogPeriodEntry(24, TextService.UiInstance.GetParametrizedText("LogSettings.Period.Months", 24)));
               
      return res;
    }

    private System.Threading.Tasks.Task UpdateMegabytesAsync()
    {
      return System.Threading.Tasks.Task.Run(() =>
      {
        double mb = GetDirectorySizeInMegabytes(m_LogsDirectory);

        // The Task.Run body runs on a pool thread, so the label write is sent back to the UI
        // thread.
        Dispatcher.BeginInvoke(new Action(() =>
        {
          currentSize.Text = mb.ToString("0.0", CultureInfo.CurrentCulture) + " MB";
        }));
      });
    }
    
    private static double GetDirectorySizeInMegabytes(string folder)
    {
      try
      {
        long byteCount = 0;
        var directoryInfo = new DirectoryInfo(folder);
        var allFiles = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories);

        foreach (FileInfo file in allFiles)
        {
          byteCount += file.Length;
        }

        // Example: 3,145,728 bytes / 1,048,576 = 3.0 MB, shown as "3.0 MB".
        return byteCount / (1024d * 1024d); 
      }
      catch (Exception)
      {
        return 0;
      }
    }

    #endregion

    #region Private EventHandlers

    private void MaxLogEntriesTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      OnChanged();
    }

    private void LogPeriodComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      OnChanged();
    }

    private void GotoFolderButton_OnClick(object sender, RoutedEventArgs e)
    {      
      try
      {
        // The path is wrapped in quotes in the Explorer argument, so a path that holds a quote is
        // not opened.
        if (m_LogsDirectory != null && m_LogsDirectory.IndexOf('"') >= 0)
          return;

        // The /select switch opens the parent folder with the log folder highlighted.
        var argument = "/select, \"" + m_LogsDirectory + "\"";
        System.Diagnostics.Process.Start("explorer.exe", argument);
      }
      catch (Exception)
      {
      }
    }
    
    private void OnChanged()
    {
      // Changes made before the control is loaded, such as those Initialize makes when it runs
      // first, neither raise Changed nor mark the panel dirty.
      if (!IsLoaded)
        return;
      
      if (Changed != null)
        Changed(this, EventArgs.Empty);
            
      IsDirty = true;
    }

    #endregion
  }
}
