using System.Windows;
using BrideVik.FeedbackWindow;

namespace BrideVik
{
    /// <summary>
    /// Modal messages and questions to the user. Critical errors use the FeedbackWindowDialog,
    /// the rest the system message box with the icon of the feedback type.
    /// </summary>
    public static class FeedbackDialog
    {
        private static int s_DisplayCount;

        /// <summary>
        /// True while one of these dialogs is open.
        /// </summary>
        public static bool IsDisplaying => s_DisplayCount > 0;

        public static void ShowMessage(string title, string text, FeedbackType feedbackType = FeedbackType.Info, Window owner = null)
        {
            Show(owner, text, title, MessageBoxButton.OK, feedbackType);
        }

        /// <summary>
        /// Yes or No, or Cancel when allowed; closing the box answers Cancel (No without Cancel).
        /// </summary>
        public static QuestionResult ShowQuestionMessage(string title, string text, bool allowCancel = false, FeedbackType feedbackType = FeedbackType.Question, Window owner = null)
        {
            var result = Show(owner, text, title, allowCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo, feedbackType);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return QuestionResult.Yes;
                case MessageBoxResult.Cancel:
                    return allowCancel ? QuestionResult.Cancel : QuestionResult.No;
                default:
                    return QuestionResult.No;
            }
        }

        public static void ShowCriticalErrorMessage(string title, string text, Window owner = null)
        {
            s_DisplayCount++;
            try
            {
                FeedbackWindowDialog.ShowCriticalErrorMessage(title, text, false, owner);
            }
            finally
            {
                s_DisplayCount--;
            }
        }

        private static MessageBoxResult Show(Window owner, string text, string title, MessageBoxButton buttons, FeedbackType feedbackType)
        {
            s_DisplayCount++;
            try
            {
                var image = GetImage(feedbackType);
                return owner != null
                    ? MessageBox.Show(owner, text, title, buttons, image)
                    : MessageBox.Show(text, title, buttons, image);
            }
            finally
            {
                s_DisplayCount--;
            }
        }

        private static MessageBoxImage GetImage(FeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                case FeedbackType.Warning:
                    return MessageBoxImage.Warning;
                case FeedbackType.Error:
                    return MessageBoxImage.Error;
                case FeedbackType.Question:
                    return MessageBoxImage.Question;
                case FeedbackType.Exclamation:
                    return MessageBoxImage.Exclamation;
                default:
                    return MessageBoxImage.Information;
            }
        }
    }
}
