/*
 * Shows the current root and client certificate details, lets the user edit the certificate
 * creation settings (auto-renewal on or off, validity in days, key length), and can start a
 * certificate renewal on the configuration service. Edits mark the dialog dirty through SetDirty.
 * SetDirty is ignored until the window has loaded, so values set in the constructor do not count
 * as changes. Apply saves the settings and, if the user agrees, goes on to RenewCertificate; the
 * Renew button calls RenewCertificate directly. After a renewal both info panels are reloaded from
 * the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.TaskExecution;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CertificateDialog.xaml
    /// </summary>
    public partial class CertificateDialog : AppManagerDialogWindow
    {
        #region Construction 
        /// <summary>
        /// A null rootInfo or clientInfo is accepted: that panel keeps its initial content and no
        /// key length is added to the choices for it.
        /// </summary>
        public CertificateDialog(CertificateCreationSettingsData creationSettings, CertificateInfo rootInfo, CertificateInfo clientInfo)
        {
            InitializeComponent();
            this.RootPanel.Reset(rootInfo);
            this.ClientPanel.Reset(clientInfo);

            this.AutoRenewalRadioButton.IsChecked = creationSettings.IsAutoRenewalEnabled;
            this.WithoutAutoRenewalRadioButton.IsChecked = !this.AutoRenewalRadioButton.IsChecked;
            this.AutoRenewalValidityInDays = creationSettings.AutoRenewalValidityInDays;

            // Key lengths of the existing certificates are offered even when they are not standard
            // sizes, so the combo box can show what is in use.
            var keySizesToSupport = new List<int>();
            if (rootInfo != null)
            {
                keySizesToSupport.Add(rootInfo.KeyLength);
            }
            if (clientInfo != null)
            {
                keySizesToSupport.Add(clientInfo.KeyLength);
            }
            this.KeyLengthComboBox.ItemsSource = GetSupportedKeyLengths(keySizesToSupport);
            this.KeyLengthComboBox.SelectedItem = creationSettings.KeySize;

            // Dirty tracking starts only after the window has loaded; see SetDirty.
            this.Loaded += CertificateDialog_Loaded;
        }


        #endregion

        #region Properties
        public int AutoRenewalValidityInDays
        {
            get => (int)GetValue(AutoRenewalValidityInDaysProperty);
            set => SetValue(AutoRenewalValidityInDaysProperty, value);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs once, because the handler detaches itself. It then clears the dirty flag and
        /// disables Apply, so the dialog opens unchanged.
        /// </summary>
        private void CertificateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= CertificateDialog_Loaded;
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            SetDirty(false);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// With no changes, Apply just closes. Otherwise the question includes a Cancel choice.
        /// Cancel keeps the dialog open, No saves the settings and closes, and any other answer
        /// saves, renews and then closes.
        /// </summary>
        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!m_IsDirty)
            {
                this.Close();
                return;
            }

            var result = FeedbackDialog.ShowQuestionMessage(TextService.GetUiInstanceString("CertificateDialog.Title"), 
                TextService.GetUiInstanceString("CertificateDialog.ChangesFeedback.Message"), true, FeedbackType.Question, this);
            if (result == QuestionResult.Cancel)
            {
                return;
            }

            ApplySettings();

            if (result == QuestionResult.No)
            {
                this.Close();
                return;
            }
            
          
            RenewCertificate();
            this.Close();
        }

        /// <summary>
        /// Builds the settings from the current controls and saves them. The cast needs a selected
        /// key length. A failure on the service is only traced, so callers carry on as if the save
        /// had worked.
        /// </summary>
        private void ApplySettings()
        {
            var isAutoRenewalEnabled = this.AutoRenewalRadioButton.IsChecked.GetValueOrDefault();
            var selectedRsaKeySize = (int) this.KeyLengthComboBox.SelectedItem;
            
            var creationSettings = new CertificateCreationSettingsData
            {
                IsAutoRenewalEnabled = isAutoRenewalEnabled,
                AutoRenewalValidityInDays = this.AutoRenewalValidityInDays,
                KeySize = selectedRsaKeySize
            };

            try
            {
                App.CommonConfigurationService.SetCertificateCreationSettings(creationSettings);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }
        }

        private void RenewButton_OnClick(object sender, RoutedEventArgs e)
        {
            RenewCertificate();
        }

        /// <summary>
        /// Asks for confirmation without a Cancel choice, and only No aborts. Pending setting
        /// changes are saved first, so the renewal uses them.
        /// </summary>
        private void RenewCertificate()
        {
            if (FeedbackDialog.ShowQuestionMessage(TextService.GetUiInstanceString("CertificateDialog.Title"),
                TextService.GetUiInstanceString("CertificateDialog.RenewFeedback.Message"), false, FeedbackType.Question, this) == QuestionResult.No)
            {
                return;
            }

            if (m_IsDirty)
            {
                ApplySettings();
                SetDirty(false);
            }

            // Runs RenewCertificateMethodAsync inside a progress dialog. The dialog stays open
            // after the task ends, so the user sees the result message.
            TaskExecutionDialog.ShowDialog(this, 
                TextService.GetUiText("CertificateDialog.RenewingCertificate.Title"),
                TextService.GetUiText("CertificateDialog.RenewingCertificate.Message"),
                RenewCertificateMethodAsync,
                CloseButtonType.Close,
                closeAfterExecuted: false);

            // Both certificates are reloaded afterwards whatever the outcome. Lookup errors are
            // traced and leave the panels as they were.
            try
            {
                var clientInfo = App.CommonConfigurationService.GetCertificateInfo(CertificateType.ClientCertificate);
                var rootInfo = App.CommonConfigurationService.GetCertificateInfo(CertificateType.RootCertificate);
                this.ClientPanel.Reset(clientInfo);
                this.RootPanel.Reset(rootInfo);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }
        }

        /// <summary>
        /// The work runs on the thread pool, so the polling below does not block the UI thread.
        /// </summary>
        private Task<TaskExecutionResult> RenewCertificateMethodAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    App.CommonConfigurationService.StartRenewCertificate();

                    // Polls the service every 200 ms until the renewal is no longer active; there
                    // is no time limit.
                    while (App.CommonConfigurationService.GetCertificateRenewalResultType() == CertificateRenewalResultType.RenewingActive)
                    {
                        Thread.Sleep(200);
                    }

                    if (App.CommonConfigurationService.GetCertificateRenewalResultType() == CertificateRenewalResultType.Succeeded)
                    {
                        return new TaskExecutionResult(TaskExecutionResultType.Succeeded, TextService.GetUiText("CertificateDialog.RenewingCertificate.Succeeded"));
                    }


                }
                catch (Exception exception)
                {
                    AppTracer.WriteLine(exception);
                }

                // Reached for any final state other than Succeeded and for any exception.
                return new TaskExecutionResult(TaskExecutionResultType.Error, TextService.GetUiText("CertificateDialog.RenewingCertificate.Failed"));
            });
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetDirty(true);
        }

        private void WithoutAutoRenewalRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            SetDirty(true);
        }

        private void AutoRenewalRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            SetDirty(true);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Offers 2048 and 4096 plus the given sizes, without duplicates and in ascending order.
        /// For example, inputs 3072 and 2048 give 2048, 3072, 4096.
        /// </summary>
        private static IEnumerable<int> GetSupportedKeyLengths(IEnumerable<int> requiredKeySizes)
        {
            var supportedKeySizes = new List<int> { 2048, 4096 };
            supportedKeySizes.AddRange(requiredKeySizes);
            return supportedKeySizes
                .Distinct()
                .OrderBy(a => a)
                .ToList();
        }

        /// <summary>
        /// Calls made before the window has loaded are dropped. This keeps control events raised
        /// while the constructor sets initial values from marking the dialog as changed. The flag
        /// also enables or disables the Apply button.
        /// </summary>
        private void SetDirty(bool isDirty)
        {
            if (!this.IsLoaded)
            {
                return;
            }

            m_IsDirty = isDirty;
            this.ApplyButton.IsEnabled = isDirty;
        }
        #endregion 

        #region Dependency Properties


        public static readonly DependencyProperty AutoRenewalValidityInDaysProperty =
            DependencyProperty.Register(nameof(AutoRenewalValidityInDays), typeof(int), typeof(CertificateDialog), new PropertyMetadata(default(int)));

        #endregion

        #region Private fields

        /// <summary>
        /// True when settings have been edited since load or since the last save done by
        /// RenewCertificate. ApplyButton_OnClick uses it to decide whether to ask anything.
        /// </summary>
        private bool m_IsDirty;

        #endregion

        private void KeyLengthComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetDirty(true);
        }
    }
}
