/*
 * Shows the recorded values of one data point of an application in a time chart. The combo box
 * lists the given recording data points and selects the first one if there is any. A selection
 * change, the update button, or a one-second timer tick while auto-update is checked all call
 * UpdateChartData. That method asks the application configuration service for values by
 * application GUID and data point id. The timer runs from construction until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    public partial class DataPointRecordingsDialog : AppManagerDialogWindow
    {
        /// <summary>
        /// Identifies the application whose recordings are queried on every chart refresh.
        /// </summary>
        private readonly string m_ApplicationGuid;
        /// <summary>
        /// Ticks every second on the window's dispatcher, so the callback runs on the UI thread and
        /// can touch controls directly.
        /// </summary>
        private readonly DispatcherTimer m_Timer;

        public DataPointRecordingsDialog(
            string applicationGuid,
            string applicationName,
            IEnumerable<ConfigurationRecordingDataPoint> recordingDataPoints)
        {
            if (applicationGuid == null) { throw new ArgumentNullException(nameof(applicationGuid)); }
            if (applicationName == null) { throw new ArgumentNullException(nameof(applicationName)); }
            if (recordingDataPoints == null) { throw new ArgumentNullException("recordingDataPoints"); }

            m_ApplicationGuid = applicationGuid;

            InitializeComponent();

            recordingDataPointsComboBox.DisplayMemberPath = nameof(ConfigurationRecordingDataPoint.DataPointName);
            recordingDataPointsComboBox.ItemsSource = recordingDataPoints;
            // Subscribed before SelectedIndex is set, so selecting the first item raises
            // SelectionChanged and fills the chart straight away.
            recordingDataPointsComboBox.SelectionChanged += recordingDataPointsListBox_SelectionChanged;
            // With no data points nothing is selected, and each refresh then passes null to the
            // chart.
            if (recordingDataPoints.Count() > 0)
            {
                recordingDataPointsComboBox.SelectedIndex = 0;
            }

            Loaded += DataPointRecordingsDialog_Loaded;
            // The localized title is a format string whose first placeholder receives the
            // application name.
            Title = string.Format(TextService.UiInstance.GetText("DataPointRecordingsDialog.Title").Text, applicationName);

            m_Timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Background, callback, Dispatcher);
            m_Timer.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops the timer so it no longer refreshes the chart after the window has closed.
            m_Timer.Stop();
            base.OnClosed(e);
        }

        private void callback(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, and an indeterminate (null) state is treated like
            // false.
            if(autoUpdateCheckBox.IsChecked.HasValue)
            {
                if(autoUpdateCheckBox.IsChecked.Value)
                {
                    UpdateChartData();
                }
            }
        }

        void recordingDataPointsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateChartData();
        }

        void DataPointRecordingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DataPointRecordingsDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();
        }

        private void UpdateChartData()
        {
            ConfigurationRecordingData data = null;

            try
            {
                ConfigurationRecordingDataPoint selectedRecordingDataPoint = recordingDataPointsComboBox.SelectedItem as ConfigurationRecordingDataPoint;
                if (selectedRecordingDataPoint != null)
                {
                    data = App.ApplicationConfigurationService.GetRecordingDataPointValues(
                        m_ApplicationGuid,
                        selectedRecordingDataPoint.RecordingDataPointId);
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            // Any exception is traced and swallowed, so the chart gets null instead of keeping
            // stale values, just as when nothing is selected.
            timeChart.Data = data;
        }

        void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        void UpdateButton_OnClick(object sender, RoutedEventArgs e)
        {
            UpdateChartData();
        }
    }
}
