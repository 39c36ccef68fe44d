using System;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.Shared;

namespace BrideVik
{
    /// <summary>
    /// Runs an action on a synchronization context once no ExecuteAfterIdle call has happened for
    /// the idle time; each call restarts the wait.
    /// </summary>
    public sealed class AfterIdleActionExecuter
    {
        // This TaskCompletionSource is completed when a RegisterBusy is canceled or superseded.
        // It is replaced by the next ExecuteAfterIdle() call
        private volatile TaskCompletionSource<bool> m_TaskCompletionSource;

        public AfterIdleActionExecuter(SynchronizationContext synchronizationContext, Action executeAfterIdleAction, int idleTimeInMilliseconds)
        {
            m_SynchronizationContext = synchronizationContext ?? throw new ArgumentNullException("synchronizationContext");
            m_Execute = executeAfterIdleAction ?? throw new ArgumentNullException("executeAfterIdleAction");
            m_IdleTimeInMilliseconds = idleTimeInMilliseconds;
        }

        /// <summary>
        /// Executes the action on the SynchronizationContext passed in the constructor once the idle time
        /// has passed without a further call.
        /// Calls made while waiting are coalesced.
        /// Only the last call executes the action. The calls in between are canceled.
        /// </summary>
        public void ExecuteAfterIdle()
        {
            RegisterBusy();
        }

        public void Cancel()
        {
            lock (this)
            {
                // Completing the pending source wakes its waiting callback, which then returns
                // without running the action.
                m_TaskCompletionSource?.SetResult(false);

                m_TaskCompletionSource = null;
            }
        }

        private void RegisterBusy()
        {
            lock (this)
            {
                // Completing the previous source stops its pending wait, so only the newest
                // registration can run the action.
                m_TaskCompletionSource?.SetResult(false);

                m_TaskCompletionSource = new TaskCompletionSource<bool>();
            }

            try
            {
                // Intentionally not waited for task
                // Post can be called multiple times
                // => only last action is executed
                m_SynchronizationContext.Post(async (o) =>
                {
                    bool executeAction = false;
                    TaskCompletionSource<bool> localTaskCompletionSource;
                    // Checked under the lock, because a Cancel before the callback runs leaves the
                    // field null.
                    lock (this)
                    {
                        // Cancel always may  acquire the lock
                        if (m_TaskCompletionSource == null)
                        {
                            // Canceled
                            return;
                        }

                        localTaskCompletionSource = m_TaskCompletionSource;
                    }

                    try
                    {
                        var t = localTaskCompletionSource.Task;
                        var completedTask = await Task.WhenAny(t, Task.Delay(m_IdleTimeInMilliseconds)); // may be canceled
                        // can be canceled / busy registered or completed by delay

                        if (completedTask == t)
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    { // semantically the same as previous case
                        return;
                    }

                    lock (this)
                    {
                        // Cancel always may  acquire the lock
                        if (m_TaskCompletionSource == localTaskCompletionSource)
                        {
                            executeAction = true;

                            // Cleared so that a later Cancel has nothing left to complete.
                            m_TaskCompletionSource = null; // purpose of Cancel
                        }
                    }

                    if (executeAction)
                    {
                        // Runs outside the lock, so the action may call ExecuteAfterIdle or Cancel
                        // again without deadlocking.
                        m_Execute();
                    }
                }, null);
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
            }
        }

        private readonly SynchronizationContext m_SynchronizationContext;
        private readonly int m_IdleTimeInMilliseconds;
        private readonly Action m_Execute;
    }
}
