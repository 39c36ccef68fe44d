/*
 * Shows application trace entries in a grid and, while the panel is visible, polls for new ones
 * every two seconds. In Latest mode each poll passes the id saved from the previous fetch, inserts
 * the returned entries at the top and trims the bottom to the max-entries setting. In History mode
 * polling is paused, and the Older button fetches entries older than the smallest shown id,
 * appends them at the bottom and trims the top. Reload resets the saved id and calls UpdateGrid.
 * Ctrl+D and changes to the setting both restart Latest mode. A severity combo box filters the
 * rows on the client side, a language change refreshes each row's text, and Export writes the
 * shown entries to a table.
 */
namespace BrideVik.ApplicationServer.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using BrideVik.ApplicationServer.UI.ViewModel;
    using BrideVik.ImportExport;
    using BrideVik.Settings;

    /// <summary>
    ///     Interaction logic for LogsPanel.xaml
    /// </summary>
    public partial class LogsPanel : UserControl, IImportExportDataTableView
    {
        #region Fields

        /// <summary>
        /// Drives polling; it is created only outside design mode and runs only while the panel is
        /// visible.
        /// </summary>
        private readonly DispatcherTimer m_Timer;
        /// <summary>
        /// Caps the number of rows kept in the grid; a change triggers a fresh reload.
        /// </summary>
        private readonly SettingValue m_MaxEntriesSetting;

        /// <summary>
        /// Backs the grid, newest entry first; it is replaced on a full rebuild and edited in place
        /// otherwise.
        /// </summary>
        private ObservableCollection<TraceEntryModel> m_TraceEntryModels;

        /// <summary>
        /// When set, category 0 is requested in addition to the default categories.
        /// </summary>
        private bool m_ShowDebuggingLogs;

        /// <summary>
        /// LatestOverallTraceId from the last Latest-mode fetch; null makes the next Latest fetch
        /// rebuild the collection instead of merging into it.
        /// </summary>
        private long? m_LastIdOnUpdate;

        private LogsMode m_CurrentMode = LogsMode.Latest;

        /// <summary>
        /// Trace categories always requested; UpdateGrid copies this list before adding to it, so
        /// the field itself stays unchanged.
        /// </summary>
        private readonly List<int> m_TraceDefaultCategories = new List<int>
            {
                1,
                2,
                3,
                4,
            };

        #endregion

        #region Constructors and Destructors
        
        public LogsPanel()
        {
            // The setting is subscribed before the controls exist, so its handler must cope with
            // being called at any time.
            this.m_MaxEntriesSetting = App.SettingsManager.GetSettingObject<int>(UiSettings.General.MaxLogEntriesInView);
            this.m_MaxEntriesSetting.PropertyChanged += this.M_MaxEntriesSetting_PropertyChanged;
            InitializeComponent();
            // Rows show the nested Text.Text of each SeverityFilterEntry.
            this.severityFilterComboBox.DisplayMemberPath = "Text.Text";
            this.severityFilterComboBox.ItemsSource = CreateSeverityFilterEntries();
            // Index 0 is the "All" entry with a null severity, so the grid starts unfiltered.
            this.severityFilterComboBox.SelectedIndex = 0;

            // In the designer no timer is made and no service call happens.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Ticks run at ContextIdle priority, below input and rendering, every 2000 ms; the
            // timer starts disabled and is started only when the panel becomes visible.
            this.m_Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher)
                {
                    IsEnabled = false,
                    Interval = new TimeSpan(0, 0, 0, 0, 2000),
                };
            this.m_Timer.Tick += (sender, args) =>
                {
                    // History pages are not polled, so newer entries never mix into a page of
                    // older ones.
                    if (this.m_CurrentMode == LogsMode.History)
                    {
                        return;
                    }

                    this.UpdateGrid();
                };

            this.IsVisibleChanged += this.LogsPanel_IsVisibleChanged;
            // First fetch, with the saved id still null, builds the initial collection.
            this.UpdateGrid();
            this.PreviewKeyDown += this.LogsPanel_PreviewKeyDown;

            // A weak handler on CurrentLanguage detaches the grid source, lets each row rebuild
            // its language text, then reattaches the source so the grid shows the new text.
            PropertyChangedEventManager.AddHandler(TextService.UiInstance, (sender, args) =>
                {
                    this.logsDataGrid.ItemsSource = null;

                    if (this.m_TraceEntryModels != null)
                    {
                        foreach (var traceEntryModel in this.m_TraceEntryModels)
                        {
                            traceEntryModel.LanguageChanged();
                        }
                    }

                    this.logsDataGrid.ItemsSource = this.m_TraceEntryModels;
                }, "CurrentLanguage");
        }

        #endregion

        #region Enums

        /// <summary>
        /// Latest follows the newest entries as they arrive; History holds pages of older entries.
        /// </summary>
        public enum LogsMode
        {
            Latest,

            History
        }

        #endregion

        #region Methods

        /// <summary>
        /// The handler checks live keyboard state rather than e.Key, so Ctrl+D is caught whichever
        /// of the two keys produced the event. It toggles the debugging category and reloads from
        /// scratch in Latest mode.
        /// </summary>
        private void LogsPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.D))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.m_CurrentMode = LogsMode.Latest;
                    this.m_LastIdOnUpdate = null;

                    this.m_ShowDebuggingLogs = !this.m_ShowDebuggingLogs;
                    this.m_LastIdOnUpdate = null;
                    this.Reload();

                    e.Handled = true;
                    return;
                }
            }

            return;
        }

        /// <summary>
        /// Becoming visible starts polling and fetches at once; becoming hidden stops polling, so
        /// no service calls are made in the background.
        /// </summary>
        private void LogsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                UIUtilities.SetBusyState(true);
                this.m_Timer.Start();
                this.UpdateGrid();
            }
            else
            {
                this.m_Timer.Stop();
            }
        }

        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The header texts of the same column descriptions that Export uses are passed along
            // as the column names.
            ImportExportUtilities.Export(this, Application.Current.MainWindow, this.GetDataTableColumnDescriptions().Select(a => a.HeaderText.Text), null);
        }

        /// <summary>
        /// currentOldestId is used only in History mode, as the bound for older entries.
        /// </summary>
        private void UpdateGrid(long? currentOldestId = null)
        {
            IEnumerable<AppTraceEntry> traceEntries = null;

            var counter = this.m_MaxEntriesSetting.Int32Value;

            var currentCategories = this.m_TraceDefaultCategories;
            // With debugging on, a copy of the defaults is extended, for example [1,2,3,4] becomes
            // [1,2,3,4,0].
            if (this.m_ShowDebuggingLogs)
            {
                currentCategories = new List<int>(this.m_TraceDefaultCategories);
                currentCategories.Add(0);
            }

            // The id is captured before the fetch overwrites it, so the rebuild test further down
            // sees the value in force for this fetch.
            var currentLastId = this.m_LastIdOnUpdate;

            if (this.m_CurrentMode == LogsMode.Latest)
            {
                AppTraceEntryList result;
                try
                {
                    result = App.CommonConfigurationService.GetLatestTraces(currentCategories.ToArray(), counter, currentLastId);
                    traceEntries = result.Traces;
                    // Stored for the next tick, which passes it back to the service.
                    this.m_LastIdOnUpdate = result.LatestOverallTraceId;
                }
                catch (Exception ex)
                {
                    // On failure the grid and the saved id stay as they were.
                    AppTracer.WriteLine(ex);
                    return;
                }
            }
            else
            {
                try
                {
                    traceEntries = App.CommonConfigurationService.GetHistoryTraces(currentCategories.ToArray(), counter, currentOldestId);
                    // An empty history page clears the busy state before showing the info message,
                    // which would otherwise stay behind it.
                    if (!traceEntries.Any())
                    {
                        UIUtilities.SetBusyState(false);
                        FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("Logs.History"), TextService.GetUiInstanceString("Logs.Feedback.NoOlderEntriesAvailable"), FeedbackType.Info);
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return;
                }
            }

            // The collection is rebuilt when none exists yet or on the first Latest fetch after a
            // reset, sorted newest first.
            if (this.m_TraceEntryModels == null || (!currentLastId.HasValue && this.m_CurrentMode == LogsMode.Latest))
            {
                this.m_TraceEntryModels = new ObservableCollection<TraceEntryModel>(this.GetModelListReverse(traceEntries));
                this.logsDataGrid.ItemsSource = this.m_TraceEntryModels;
            }
            else
            {
                if (traceEntries.AnyAllowNull())
                {
                    var newResult = traceEntries.Select(a => new TraceEntryModel(a)).ToList();
                    if (this.m_CurrentMode == LogsMode.Latest)
                    {
                        // Each model goes to index 0, so the last entry in the returned sequence
                        // ends up topmost.
                        foreach (var newModel in newResult)
                        {
                            this.m_TraceEntryModels.Insert(0, newModel);
                        }

                        // Trimming drops the oldest rows from the bottom; for example, with a
                        // limit of 100, 100 rows shown and 3 new entries, the count reaches 103
                        // and the last 3 rows are removed.
                        while (this.m_TraceEntryModels.Count > counter)
                        {
                            this.m_TraceEntryModels.RemoveAt(this.m_TraceEntryModels.Count - 1);
                        }
                    }
                    else
                    {
                        // Older entries are reversed and appended at the bottom.
                        foreach (var traceEntry in newResult.Cast<TraceEntryModel>().Reverse())
                        {
                            this.m_TraceEntryModels.Add(traceEntry);
                        }

                        // Trimming drops the newest rows from the top; for example, 100 rows plus
                        // an older page of 100 gives 200, and the first 100 are removed, leaving
                        // only the older page.
                        while (this.m_TraceEntryModels.Count > counter)
                        {
                            this.m_TraceEntryModels.RemoveAt(0);
                        }
                    }
                }
            }
        }

        private List<TraceEntryModel> GetModelListReverse(IEnumerable<AppTraceEntry> entries)
        {
            // Sorts by Id descending, so the highest id comes first.
            return entries.OrderByDescending(a => a.Id).Select(a => new TraceEntryModel(a)).ToList();
        }

        /// <summary>
        /// In History mode the smallest shown id becomes the bound for the next older page. In
        /// Latest mode the rows are cleared, and the 0 passed on is not used because that branch
        /// ignores the argument.
        /// </summary>
        private void Reload()
        {
            long currentMinId = 0;
            if (this.m_CurrentMode == LogsMode.History)
            {
                if (this.m_TraceEntryModels.Count > 0)
                {
                    currentMinId = this.m_TraceEntryModels.Min(a => a.Id);
                }
            }
            else
            {
                this.m_TraceEntryModels?.Clear();
            }

            // A null saved id makes a Latest fetch rebuild the list; in History mode the
            // collection exists, so the fetched page is appended.
            this.m_LastIdOnUpdate = null;
            this.UpdateGrid(currentMinId);
        }

        /// <summary>
        /// With no rows there is no oldest id to page back from. The first click switches to
        /// History mode, and later clicks page further back, each starting from the smallest shown
        /// id.
        /// </summary>
        private void OlderEntriesButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.m_TraceEntryModels.AnyAllowNull())
            {
                return;
            }

            UIUtilities.SetBusyState(true);

            if (this.m_CurrentMode == LogsMode.Latest)
            {
                this.m_CurrentMode = LogsMode.History;

                this.Reload();
            }
            else
            {
                this.Reload();
            }

            this.m_TraceEntryModels.AnyAllowNull();
        }

        /// <summary>
        /// This acts only in History mode, returning to Latest and rebuilding the newest entries;
        /// in Latest mode only the busy state is set.
        /// </summary>
        private void CurrentEntriesButton_OnClick(object sender, RoutedEventArgs e)
        {
            UIUtilities.SetBusyState(true);

            if (this.m_CurrentMode == LogsMode.History)
            {
                this.m_LastIdOnUpdate = null;
                this.m_CurrentMode = LogsMode.Latest;
                this.Reload();
            }
        }

        /// <summary>
        /// Any change to the limit returns to Latest mode and refetches with the new count.
        /// </summary>
        private void M_MaxEntriesSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.m_LastIdOnUpdate = null;
            this.m_CurrentMode = LogsMode.Latest;
            this.Reload();
        }

        public ImportExportDataTable Export(object customOptions = null)
        {
            // The whole collection is exported, not the severity-filtered view.
            return ImportExportUtilities.CreateImportExportDataTable(this.m_TraceEntryModels, this.GetDataTableColumnDescriptions());
        }

        public ImportResult Import(ImportExportDataTable dataTable, object customOptions = null)
        {
            // The log view is read-only; import always throws.
            throw new NotSupportedException();
        }

        private List<DataTableColumnDescription> GetDataTableColumnDescriptions()
        {
            // Each column pairs a UI text key for its header with property names of
            // TraceEntryModel.
            var columnDescriptions = new List<DataTableColumnDescription>
            {
                new DataTableColumnDescription("Logs.Severity", "SeverityText", "SeverityText"), 
                new DataTableColumnDescription("Logs.TimeStamp", "TimeStampText", "TimeStampText"), 
                new DataTableColumnDescription("Logs.Message", "Message", "Message"), 
                new DataTableColumnDescription("Logs.Application", "Application", "Application"), 
                new DataTableColumnDescription("Logs.User", "User", "User")
            };

            return columnDescriptions;
        }

        private static IEnumerable<SeverityFilterEntry> CreateSeverityFilterEntries()
        {
            // The order fixes the combo indexes, so "All" must stay first for the selection at
            // index 0 in the constructor.
            var entries = new List<SeverityFilterEntry>();
            entries.Add(new SeverityFilterEntry(null, TextService.GetUiText("Logs.SeverityFilter.All")));
            entries.Add(new SeverityFilterEntry(AppTraceSeverity.Information, TextService.UiInstance.GetText("Logs.SeverityFilter.Information")));
            entries.Add(new SeverityFilterEntry(AppTraceSeverity.Critical, TextService.UiInstance.GetText("Logs.SeverityFilter.Critical")));
            entries.Add(new SeverityFilterEntry(AppTraceSeverity.Operation, TextService.UiInstance.GetText("Logs.SeverityFilter.Operation")));
            return entries;
        }

        /// <summary>
        /// Null means no severity filter.
        /// </summary>
        private AppTraceSeverity? m_CurrentFilter;

        private void SeverityFilterComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected entry installs the predicate, and even the "All" entry does so; the
            // predicate itself then passes every row because the severity is null.
            if (this.severityFilterComboBox.SelectedItem != null)
            {
                this.m_CurrentFilter = ((SeverityFilterEntry)this.severityFilterComboBox.SelectedItem).Severity;
                this.logsDataGrid.SetCustomFilter(this.IsSeverityMatching);
            }
            else
            {
                this.m_CurrentFilter = null;

                this.logsDataGrid.SetCustomFilter(null);
            }
        }

        private bool IsSeverityMatching(object item)
        {
            if (this.m_CurrentFilter == null)
            {
                return true;
            }

            // With a filter active, any item that is not a TraceEntryModel is hidden.
            return
                    item is TraceEntryModel traceEntryModel
                    && traceEntryModel.Severity == this.m_CurrentFilter.Value;
        }
        #endregion
    }
}
