using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik
{
    /// <summary>
    /// Clears the current SynchronizationContext in c'tor, restores it in Dispose() and provides methods to await without re-entrance
    /// in the message loop and without deadlocks 
    /// for main thread of current process.
    /// </summary>
    public sealed class AwaitWithoutSynchronizationContextHelper : IDisposable
    {
        private readonly SynchronizationContext m_PreviouSynchronizationContext;

        /// <summary>
        /// The context is cleared for the current thread only; Dispose must run on the same thread
        /// to restore it.
        /// </summary>
        public AwaitWithoutSynchronizationContextHelper()
        {
            m_PreviouSynchronizationContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(m_PreviouSynchronizationContext);
        }

        // Using this is necessary to avoid starting new tasks when the main thread is going to exit
        public void Await(Task t, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation ends the wait silently. Task faults come as AggregateException and
                // are not caught here.
                t.Wait(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Await(Task t, int timeoutInMilliseconds)
        {
            try
            {
                // Returns when the timeout expires even if the task is unfinished, and gives no
                // indication of which happened.
                t.Wait(timeoutInMilliseconds);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        /// <summary>
        /// Blocks without a limit. Faults are traced, not rethrown.
        /// </summary>
        public void Await(Task t)
        {
            try
            {
                t.Wait();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }
    }
}
