/*
 * Declares awaitable calls that show critical errors, information and questions, where a question
 * resolves to a QuestionResult.
 */
using System.Threading.Tasks;

namespace BrideVik
{
	public interface IAsyncFeedbackContext
	{
		Task ShowCriticalErrorMessageAsync(string title, string message);
		Task<QuestionResult> ShowQuestionMessageAsync(string title, string message,
													  bool allowCancel);
		Task ShowInfoMessageAsync(string title, string message);
	}
}
