/*
 * Implements IFeedbackContext by forwarding each call to the matching static FeedbackDialog
 * method.
 */
namespace BrideVik
{
	public class DefaultFeedbackContext : IFeedbackContext
	{
		public void ShowCriticalErrorMessage(string title, string message)
		{
			FeedbackDialog.ShowCriticalErrorMessage(title, message);
		}
		
		public QuestionResult ShowQuestionMessage(string title, string message, bool allowCancel)
		{
			// Questions are always shown with the Warning feedback type.
			return FeedbackDialog.ShowQuestionMessage(title, message, allowCancel, FeedbackType.Warning);
		}
		
		public void ShowInfoMessage(string title, string message)
		{
			FeedbackDialog.ShowMessage(title, message);
		}
	}
}
