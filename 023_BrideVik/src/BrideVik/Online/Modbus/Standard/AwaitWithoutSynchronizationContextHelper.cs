using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik.Online.Modbus.Standard
{
    /// <summary>
    /// Clears the current SynchronizationContext in c'tor, restores it in Dispose() and waits for tasks
    /// without re-entrance in the message loop and without deadlocks.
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

        /// <summary>
        /// Returns when the task ends or the timeout expires; faults are traced, not rethrown.
        /// </summary>
        public void Await(Task t, int timeoutInMilliseconds)
        {
            try
            {
                t.Wait(timeoutInMilliseconds);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }
        }
    }
}
