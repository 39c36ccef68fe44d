/*
 * Shows a modal feedback window with an error or success icon, a message and an optional
 * support-email link. The static ShowDialog and ShowCriticalErrorMessage build the window, set its
 * owner and block until it closes. An optional cancellation callback lets other code close the
 * window early: the constructor subscribes to its event and OnClosed unsubscribes. Clicking the
 * link goes through OnNavigate to TryStartSupportEmailClient, which launches the URI and shows a
 * message if that fails.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using BrideVik.ImportExport;


namespace BrideVik.FeedbackWindow
{
    public partial class FeedbackWindowDialog : ExtendedDialogWindow
    {
        /// <summary>
        /// Kept so OnClosed can detach the handler the constructor attached; may be null.
        /// </summary>
        private readonly IFeedbackDialogCancallationCallback m_CancallationCallback;

        public FeedbackWindowDialog(string title, string text, bool isErrorFeedback, string emailSupportSubject, IFeedbackDialogCancallationCallback cancallationCallback)
            : base()
		{
            InitializeComponent();

            Title = title;

            if (isErrorFeedback == true)
            {
                resultImage.Source = (ImageSource)SharedControlUtilities.GetImageFromResource("error.png");
            }
            else
            {
                resultImage.Source = (ImageSource)SharedControlUtilities.GetImageFromResource("succeeded.png");
            }

            currentText.Text = text;

	        m_CancallationCallback = cancallationCallback;
	        if (m_CancallationCallback != null)
	        {
		        m_CancallationCallback.CancellationRequested += M_CancallationCallback_CancellationRequested;
	        }

	        // A null or empty subject hides the email line; otherwise the subject is appended to
	        // the mailto URI as given, without escaping.
	        if (String.IsNullOrEmpty(emailSupportSubject) == true)
            {
                emailSupportTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                hyperLink.NavigateUri = new Uri("mailto:support@vendor.example?subject=" + emailSupportSubject);
            }
        }

        private void M_CancallationCallback_CancellationRequested(object sender, EventArgs e)
        {
	        Close();
        }

        //--------------------------------------------------------------------------

        public static void ShowCriticalErrorMessage(string title, string message, bool withEmailSupportLink = false, Window owner = null)
        {
            // The title doubles as the email subject when a link is wanted; null hides the link.
            ShowDialog(title, message, true, withEmailSupportLink ? title : null, owner);
        }

        //---------------------------------------------------------------

	    public static void ShowDialog(string title, string text, bool isErrorFeedback, string emailSupportSubbject = null, Window owner = null, IFeedbackDialogCancallationCallback cancallationCallback = null)
	    {
		    if (title == null) throw new ArgumentNullException("title");
		    if (text == null) throw new ArgumentNullException("text");
		    
		    FeedbackWindowDialog dialog = new FeedbackWindowDialog(title, text, isErrorFeedback, emailSupportSubbject, cancallationCallback);
		    if (owner != null)
			{
				dialog.Owner = owner;
			}
		    // Blocks the caller until the window closes, whether by OK, the title bar or a
		    // cancellation request.
		    dialog.ShowDialog();
	    }

        //---------------------------------------------------------------

        public static void TryStartSupportEmailClient(string uri)
        {
            try
            {
                // Hands the URI to the shell, which opens the default handler for a mailto link;
                // any failure shows a message that no email client was found.
                Process.Start(uri);
            }
            catch (Exception)
            {
                FeedbackDialog.ShowMessage(TextService.GetUiText("SharedControls.TaskExecutionDialog.RequestEmailSupport").Text, 
                    TextService.GetUiText("SharedControls.TaskExecutionDialog.EmailClientNotFound").Text);
            }
        }

        private void OkayButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

	    protected override void OnClosed(EventArgs e)
	    {
		    base.OnClosed(e);

		    if (m_CancallationCallback != null)
		    {
			    // Detaching here stops a later cancellation request from calling Close on an
			    // already closed window and keeps the callback from holding a reference to it.
			    m_CancallationCallback.CancellationRequested -= M_CancallationCallback_CancellationRequested;
		    }
	    }

        #region Event handlers

        private void OnNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                TryStartSupportEmailClient(e.Uri.AbsoluteUri);
            }
            catch (Exception)
            {
                //ignored
            }

            // Marks the navigation handled so the hyperlink does not try to navigate on its own.
            e.Handled = true;
        }

        #endregion
    }
}
