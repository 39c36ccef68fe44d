using System;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for ManageMessageArchiveDialog.xaml
    /// </summary>
    public partial class ManageMessageArchiveDialog
    {
        #region Private Fields =============================================================================

        /// <summary>
        /// The application id passed in by the caller; it is used to locate the directory for both
        /// the open and the clear action.
        /// </summary>
        private readonly string m_ApplicationGuid;

        #endregion




        #region Construction and Destruction =============================================================================

        /// <summary>
        /// Creates a new instance of the model for <see cref="ManageMessageArchiveDialog"/>
        /// </summary>
        /// <param name="applicationId">The application id</param>
        public ManageMessageArchiveDialog(string applicationId)
        {
            if (applicationId==null)
            {
                throw new ArgumentNullException(nameof(applicationId));
            }

            InitializeComponent();

            // The id is stored only after InitializeComponent, but no handler can run before the
            // constructor returns.
            m_ApplicationGuid = applicationId;
            Loaded += ManageMessageArchiveDialog_Loaded;
        }

        /// <summary>
        /// Handles the event raised when the windows is loaded
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void ManageMessageArchiveDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ManageMessageArchiveDialog_Loaded;

            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        #endregion




        #region Event handling =============================================================================

        /// <summary>
        /// Handles the event raised when the close button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Close reports true because the archive actions take effect at once; there is nothing
            // to cancel.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles the event raised when the 'Open message archive'-button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void OpenArchiveButton_OnClick(object sender, RoutedEventArgs e)
        {
            string archiveDirectory = null;

            try
            {
                archiveDirectory = App.ApplicationConfigurationService.GetMessageArchivesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            // A failed lookup leaves null, and an empty path is also skipped, so no folder is
            // opened.
            if (!string.IsNullOrEmpty(archiveDirectory))
            {
                ArchiveFolderUtilities.OpenFolder(archiveDirectory);
            }
        }

        /// <summary>
        /// Handles the event raised when the 'Clear message archive'-button is clicked
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void ClearArchiveButton_OnClick(object sender, RoutedEventArgs e)
        {
            string archiveDirectory = null;

            try
            {
                archiveDirectory = App.ApplicationConfigurationService.GetMessageArchivesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            // Only null stops the clear; an empty path still leads to the confirmation, and the
            // service gets the id, not the path.
            if (archiveDirectory == null)
            {
                return;
            }

            var questionResult = FeedbackDialog.ShowQuestionMessage(
                TextService.GetUiInstanceString("ManageMessageArchiveDialog.ClearFeedback.ClearMessageArchive"),
                TextService.GetUiInstanceString("ManageMessageArchiveDialog.ClearFeedback.ConfirmClearMessageArchive"),
                false, FeedbackType.Error, this);

            // Only an explicit No aborts; any other answer from the dialog goes on to clear the
            // archive.
            if (questionResult == QuestionResult.No)
            {
                return;
            }

            bool wasSuccesfull = false;
            try
            {
                // An exception counts as failure and is shown as a warning, not as a crash.
                wasSuccesfull = App.ApplicationConfigurationService.ClearMessageArchivesDirectory(m_ApplicationGuid);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            var textKey = wasSuccesfull ? "ManageMessageArchiveDialog.ClearFeedback.Succeeded" : "ManageMessageArchiveDialog.ClearFeedback.Failed";
            FeedbackDialog.ShowMessage(
                TextService.GetUiInstanceString("ManageMessageArchiveDialog.ClearFeedback.ClearMessageArchive"),
                TextService.GetUiInstanceString(textKey),
                wasSuccesfull ? FeedbackType.Info : FeedbackType.Warning, this);
        }

        #endregion
    }
}
