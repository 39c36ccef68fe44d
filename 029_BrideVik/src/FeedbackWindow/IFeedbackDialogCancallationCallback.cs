/*
 * Lets a caller ask an open feedback dialog to close itself.
 */
using System;


namespace BrideVik.FeedbackWindow
{
    public interface IFeedbackDialogCancallationCallback
    {
        event EventHandler CancellationRequested;
    }
}
