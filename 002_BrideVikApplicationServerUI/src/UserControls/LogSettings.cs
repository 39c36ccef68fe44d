/*
 * Immutable holder for the log folder, the number of entries shown and an optional log period in
 * months, set once by the constructor.
 */
namespace BrideVik.ApplicationServer.UI.UserControls
{
  public class LogSettings
  {
    public LogSettings(string logsDirectory, int maxLogEntriesInView, int? logPeriodInMonths)
    {
      LogsDirectory = logsDirectory;
      MaxLogEntriesInView = maxLogEntriesInView;
      LogPeriodInMonths = logPeriodInMonths;
    }

    public string LogsDirectory { get; private set; }

    public int MaxLogEntriesInView { get; private set; }

    /// <summary>
    /// A null value matches the first period entry in LogSettingsPanel.
    /// </summary>
    public int? LogPeriodInMonths { get; private set; }
  }
}
