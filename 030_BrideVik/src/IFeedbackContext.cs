/*
 * Declares blocking calls that show errors, information and questions, returning a question's
 * answer directly.
 */
namespace BrideVik
{
	public interface IFeedbackContext
	{
		void ShowCriticalErrorMessage(string title, string message);
		QuestionResult ShowQuestionMessage(string title, string message, bool allowCancel);
		void ShowInfoMessage(string title, string message);
	}
}
