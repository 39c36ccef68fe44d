/*
 * Hosts three settings panels (logs, service account, security) initialized from the caller's
 * values, and reports only what the user changed. A Changed event from any panel enables Apply.
 * Apply walks the dirty panels in a fixed order and lets the log and service-account panels
 * validate and apply their edits. It stops at the first failure by switching to that panel's tab.
 * The New… properties stay null for panels that were not dirty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.UI.UserControls;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : AppManagerDialogWindow
    {
        
        /// <summary>
        /// Null unless the log panel was dirty and applied successfully.
        /// </summary>
        public LogSettings NewLogsSettings { get; private set;}
        public ServiceAccountSettings NewServiceAccountSettings { get; private set; }
        /// <summary>
        /// Nullable so that null means the security setting was not changed, which is distinct from
        /// false.
        /// </summary>
        public bool? NewIsAppDesignerAccessGranted { get; private set; }

        public SettingsDialog(LogSettings logsSettings, ServiceAccountSettings serviceAccountSettings, bool isAppDesignerAccessGranted)
		{
            // Both settings objects are required because the panels are initialized from them; the
            // bool needs no check.
            if (logsSettings == null)
                throw new ArgumentNullException("logsSettings");

            if (serviceAccountSettings == null)
                throw new ArgumentNullException("serviceAccountSettings");
			
			InitializeComponent();
			
            logSettingsPanel.Initialize(logsSettings);
            serviceAccountSettingsPanel.Initialize(serviceAccountSettings);
            securityPanel.Initialize(isAppDesignerAccessGranted);

            // Handlers are attached after Initialize, so any Changed event raised while the
            // initial values are loaded is not seen.
            serviceAccountSettingsPanel.Changed += serviceAccountSettingsPanel_Changed;
            logSettingsPanel.Changed += LogsSettingsPanel_Changed;
            securityPanel.Changed += SecurityPanel_Changed;

            Loaded += SettingsDialog_Loaded;
		}

        private void SecurityPanel_Changed(object sender, EventArgs e)
        {
            applyButton.IsEnabled = true;
        }

        void LogsSettingsPanel_Changed(object sender, EventArgs e)
        {
            applyButton.IsEnabled = true;
        }
        
        void serviceAccountSettingsPanel_Changed(object sender, EventArgs e)
        {
            applyButton.IsEnabled = true;
        }

        private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
		{
            Loaded -= SettingsDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();
        }
        
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Cancel leaves DialogResult null and closes, so no true result is reported.
			DialogResult = null;
			Close();
		}
		
		private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (logSettingsPanel.IsDirty)
            {
                // If a later panel fails, values already taken from earlier panels remain set on
                // the dialog even though it stays open.
                if (!logSettingsPanel.Apply())
                {
                    tabControl.SelectedItem = logsSettingsTabItem;
                    return;
                }

                NewLogsSettings = logSettingsPanel.NewLogsSettings;
            }

            if (serviceAccountSettingsPanel.IsDirty)
            {
                if (!serviceAccountSettingsPanel.Apply())
                {
                    tabControl.SelectedItem = serviceAccountTabItem;
                    return;
                }

                NewServiceAccountSettings = serviceAccountSettingsPanel.NewServiceAccountSettings;
            }

            // The security panel has no Apply step, so its value is taken as is.
            if (securityPanel.IsDirty)
            {
                NewIsAppDesignerAccessGranted = securityPanel.NewIsAppDesignerAccessGranted;
            }

            DialogResult = true;
		}
	}
}
