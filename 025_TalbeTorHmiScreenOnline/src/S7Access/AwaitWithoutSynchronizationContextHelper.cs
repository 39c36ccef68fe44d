using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace TalbeTor.HmiScreen.Online.S7Access
{
    /// <summary>
    /// Clears the current SynchronizationContext in c'tor, restores it in Dispose() and provides methods to await without re-entrance
    /// in the message loop and without deadlocks.
    /// </summary>
    internal sealed class AwaitWithoutSynchronizationContextHelper : IDisposable
    {
        private readonly SynchronizationContext m_PreviouSynchronizationContext;

        public AwaitWithoutSynchronizationContextHelper()
        {
            m_PreviouSynchronizationContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(m_PreviouSynchronizationContext);
        }

        public void Await(Task t, int timeoutInMilliseconds)
        {
            try
            {
                // Returns when the timeout expires even if the task is unfinished.
                t.Wait(timeoutInMilliseconds);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
    }
}
