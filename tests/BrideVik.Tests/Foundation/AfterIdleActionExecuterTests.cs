/*
 * Tests AfterIdleActionExecuter against a synchronization context that queues every posted
 * callback instead of running it, so the test decides when each continuation runs. RunNext takes
 * one queued callback and runs it with the queue installed as the current context, so any await
 * inside it posts its continuation back into the same queue. The test then steps through that
 * queue by hand and counts how often the action runs.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace BrideVik.Tests.Foundation
{
    public class AfterIdleActionExecuterTests
    {
        /// <summary>
        /// Queues posted callbacks, including await continuations, and runs them one at a time.
        /// </summary>
        private sealed class QueuedContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                Posted.Add(() => d(state));
            }

            public void RunNext()
            {
                // Waits up to 5000 ms for a callback; an empty queue fails the test instead of
                // hanging it.
                Assert.True(Posted.TryTake(out Action action, 5000), "nothing was posted");
                SynchronizationContext previous = Current;
                // Making this context current while the callback runs is what sends the callback's
                // own await continuations into Posted.
                SetSynchronizationContext(this);
                try
                {
                    action();
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }

        [Fact]
        public void ACallJustAfterAnEarlierWaitEndedStillRunsTheAction()
        {
            var context = new QueuedContext();
            int executed = 0;
            var executer = new AfterIdleActionExecuter(context, () => executed++, 10);

            executer.ExecuteAfterIdle();
            context.RunNext();
            // The first wait has ended and its continuation is queued when the second call comes.
            Assert.True(SpinWait.SpinUntil(() => context.Posted.Count > 0, 5000));
            executer.ExecuteAfterIdle();
            context.RunNext();
            // After the step that follows the second call, the action has not run yet. It runs
            // only after two more queued callbacks, and only once for both calls.
            Assert.Equal(0, executed);
            context.RunNext();
            context.RunNext();

            Assert.Equal(1, executed);
        }
    }
}
