using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for ManageMessageCsvFilesDialog.xaml
    /// </summary>
    public partial class ManageMessageCsvFilesDialog
    {
        #region Public Properties =============================================================================

        /// <summary>
        /// The current selected language id i.e: "de-DE"
        /// </summary>
        public string SelectedLanguageId => ((LanguageInfo)languageCombobx.SelectedItem).LanguageId;

        /// <summary>
        /// The current selected "Is local culture enabled" option
        /// </summary>
        public bool SelectedIsLocalCultureEnabled => localRadioButton.IsChecked.GetValueOrDefault();

        #endregion




        #region Private Fields =============================================================================

        /// <summary>
        /// The application id passed in by the caller; it is used to locate the CSV directory.
        /// </summary>
        private readonly string m_ApplicationGuid;

        #endregion




        #region Private fields =============================================================================

        private bool m_IsDirty;

        #endregion




        #region Construction and Destruction =============================================================================


        /// <summary>
        /// Creates a new instance of the model for <see cref="ManageMessageCsvFilesDialog"/>
        /// </summary>
        /// <param name="csvCultureSettingsData">The initial settings</param>
        /// <param name="languages">The available languages</param>
        /// <param name="applicationId">The application id</param>
        public ManageMessageCsvFilesDialog(MessageCsvCultureSettingsData csvCultureSettingsData, IEnumerable<LanguageInfo> languages, string applicationId)
        {
            if (csvCultureSettingsData == null)
            {
                throw new ArgumentNullException(nameof(csvCultureSettingsData));
            }

            if (languages==null)
            {
                throw new ArgumentNullException(nameof(languages));
            }

            if (applicationId == null)
            {
                throw new ArgumentNullException(nameof(applicationId));
            }


            InitializeComponent();

            // set language items
            m_ApplicationGuid = applicationId;
            // Binding the items raises SelectionChanged and the radio buttons raise Checked during
            // construction; the Loaded handler resets the dirty state afterwards.
            languageCombobx.ItemsSource = languages;
            languageCombobx.DisplayMemberPath = nameof(LanguageInfo.LanguageName);

            // set current language
            languageCombobx.SelectedItem = languages.FirstOrDefault(a => a.LanguageId == csvCultureSettingsData.LanguageId);
            // If the stored language id is not in the list, the first language is used; with an
            // empty list the index stays -1 and SelectedLanguageId would throw.
            if (languageCombobx.SelectedIndex < 0)
            {
                languageCombobx.SelectedIndex = 0;
            }

            // set current culture
            if (csvCultureSettingsData.IsLocalCultureEnabled)
            {
                localRadioButton.IsChecked = true;
            }
            else
            {
                invariantRadioButton.IsChecked = true;
            }

            // finally adding event handlers...
            Loaded += ManageMessageCsvFilesDialog_Loaded;
        }

        /// <summary>
        /// Handles the event raised when the windows is loaded
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void ManageMessageCsvFilesDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ManageMessageCsvFilesDialog_Loaded;
            
            // Clearing the flag on Loaded discards the dirty marks raised while the initial values
            // were set, so Apply starts disabled until the user changes something.
            SetIsDirty(false);

            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        #endregion




        #region Event handling =============================================================================

        /// <summary>
        /// Handles the event raised when the user clicks on the cancel button
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handles the event raised when the user clicks on the apply button
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Apply only closes the dialog; the caller reads SelectedLanguageId and
            // SelectedIsLocalCultureEnabled to store the choice.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles the event raised when the 'Open CSV files' button is clicked 
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OpenCsvFilesButton_OnClick(object sender, RoutedEventArgs e)
        {
            string csvDirectory = null;
            try
            {
                csvDirectory = App.ApplicationConfigurationService.GetCsvFilesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            if (!string.IsNullOrEmpty(csvDirectory))
            {
                ArchiveFolderUtilities.OpenFolder(csvDirectory);
            }
        }

        /// <summary>
        /// Handles the event raised when the 'Clear CSV files' button is clicked 
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void ClearCsvFilesButton_OnClick(object sender, RoutedEventArgs e)
        {
            string csvDirectory = null;
            try
            {
                csvDirectory = App.ApplicationConfigurationService.GetCsvFilesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            // Only null stops the clear; an empty path still leads to the confirmation.
            if (csvDirectory == null)
            {
                return;
            }

            var questionResult = FeedbackDialog.ShowQuestionMessage(
                TextService.GetUiInstanceString("ManageMessageCsvFilesDialog.ClearFeedback.ClearCsvFiles"),
                TextService.GetUiInstanceString("ManageMessageCsvFilesDialog.ClearFeedback.ConfirmClearCsvFiles"),
                false, FeedbackType.Error, this);

            // Only an explicit No aborts; any other answer goes on to clear the files.
            if (questionResult == QuestionResult.No)
            {
                return;
            }

            bool wasSuccesfull = false;
            try
            {
                // The files are cleared at once, whatever the dialog's later Cancel or Apply
                // result is.
                wasSuccesfull = App.ApplicationConfigurationService.ClearCsvFilesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            var textKey = wasSuccesfull ? "ManageMessageCsvFilesDialog.ClearFeedback.Succeeded" : "ManageMessageCsvFilesDialog.ClearFeedback.Failed";
            FeedbackDialog.ShowMessage(
                TextService.GetUiInstanceString("ManageMessageCsvFilesDialog.ClearFeedback.ClearCsvFiles"),
                TextService.GetUiInstanceString(textKey),
                wasSuccesfull ? FeedbackType.Info : FeedbackType.Warning, this);
        }

        /// <summary>
        /// Handles the event raised when the local radio button is checked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void LocalRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Any user change, even a change back to the initial value, enables Apply; no
            // comparison with the initial settings is made.
            SetIsDirty(true);
        }

        /// <summary>
        /// Handles the event raised when the invariant radio button is checked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void InvariantRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            SetIsDirty(true);
        }

        /// <summary>
        /// Handles the event raised when the selection of the language combo-box changes
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void LanguageCombobx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetIsDirty(true);
        }

        #endregion



        #region Private Methods =============================================================================


        /// <summary>
        /// Updates the current isDirty state
        /// </summary>
        /// <param name="newIsDirty"></param>
        private void SetIsDirty(bool newIsDirty)
        {
            // The flag is only mirrored into applyButton.IsEnabled, so Apply is available exactly
            // while the dialog is dirty.
            m_IsDirty = newIsDirty;
            applyButton.IsEnabled = m_IsDirty;
        }

        #endregion
    }
}
