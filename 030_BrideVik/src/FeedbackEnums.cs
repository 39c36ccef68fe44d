/*
 * Defines the kinds of feedback message and the three answers a question can get.
 */
namespace BrideVik
{
	public enum FeedbackType
	{
		Info,
		Warning,
		Error,
		Question,
		Exclamation
	}

	public enum QuestionResult
	{
		Yes,
		No,
		Cancel
	}
}
