using System.Windows;

namespace BrideVik
{
	/// <summary>
	/// The feedback context used for errors while updating HMI software
	/// </summary>
	public class EndPointAdapterFeedbackContextDialog
		: EndPointAdapter.EndPointAdapterFeedbackContext
	{
		#region Constructors
		public EndPointAdapterFeedbackContextDialog()
		{
		}

		#endregion // Constructors

		#region Public API

		/// <summary>
		/// Add a message to the feedback
		/// </summary>
		/// <param name="message">The message</param>
		public override void AddMessage(string message)
		{
			// Each message immediately opens its own critical-error dialog; nothing is collected.
			FeedbackDialog.ShowCriticalErrorMessage("Error", message, null);
		}

		#endregion // Public API
	}
}
