/*
 * Raises CancellationRequested on demand, so a feedback dialog subscribed to it closes itself;
 * with no subscribers, invoking does nothing.
 */
using System;


namespace BrideVik.FeedbackWindow
{
    public sealed class FeedbackWindowCancellation : IFeedbackDialogCancallationCallback
    {
        public event EventHandler CancellationRequested;

        public void InvokeCancellationRequested()
        {
            CancellationRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
