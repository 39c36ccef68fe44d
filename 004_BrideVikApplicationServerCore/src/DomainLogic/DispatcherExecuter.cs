/*
 * Runs a task-returning delegate on a WPF Dispatcher's thread and blocks the caller until the task
 * ends or a timeout passes. If the caller is already on that dispatcher's thread, the delegate
 * runs inline. Otherwise it is queued with BeginInvoke, and the caller waits on a completion
 * source without the current synchronization context. Exceptions and expired waits are traced, not
 * thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
	public static class DispatcherExecuter
	{
        public delegate Task GetTaskMethod();

        /// <summary>
        /// On the cross-thread path the timeout applies twice: once to the wait for the queued
        /// callback, and once inside the callback to the delegate's task. debuggingName prefixes
        /// the trace line when the outer wait fails.
        /// </summary>
        public static void ExecuteTask([NotNull] this Dispatcher dispatcher, GetTaskMethod method, int timeoutInMilliseconds, string debuggingName)
        {
            if (ReferenceEquals(Dispatcher.CurrentDispatcher, dispatcher))
            {
                ExecuteTask(method, timeoutInMilliseconds);
                return;
            }

            // not WPF sensitive
            using (var helper = new AwaitWithoutSynchronizationContextHelper())
            {
                var task = ExecuteTaskAsync(dispatcher, method, timeoutInMilliseconds, debuggingName);
                helper.Await(task);
            }
        }

        private static async Task ExecuteTaskAsync([NotNull] this Dispatcher dispatcher, [NotNull] GetTaskMethod method,
            int timeoutInMilliseconds, string debuggingName)
        {
            if (dispatcher == null)
                throw new ArgumentNullException(nameof(dispatcher));
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            
            // only WPF sensitive
            var completionSource = new TaskCompletionSource<bool>();
            // BeginInvoke returns immediately. Because ExecuteTask traces its own exceptions,
            // SetResult is always reached once the callback runs.
            dispatcher.BeginInvoke((Action)(() =>
            {
                ExecuteTask(method, timeoutInMilliseconds);
                completionSource.SetResult(true);
            }));
            using (new AwaitWithoutSynchronizationContextHelper())
            {
                // If the dispatcher does not run the callback within the timeout, the wait ends
                // and is traced, but the queued callback can still run later.
                using (var cancellationSource = new System.Threading.CancellationTokenSource(timeoutInMilliseconds))
                {
                    try
                    {
                        // not all tasks can be canceled, then the wait just canceled
                        await SharedUtilities.WithCancellation(completionSource.Task, cancellationSource.Token).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        AppTracer.WriteLine(debuggingName + ": " + e);
                    }
                }
            }
		}

		/// <summary>
		/// Calls the delegate and waits up to the timeout for its task; anything thrown, including
		/// by method() itself, is traced.
		/// </summary>
		private static void ExecuteTask([NotNull] GetTaskMethod method, int timeoutInMilliseconds)
		{
			try
			{
				// not WPF sensitive
				using (var helper = new AwaitWithoutSynchronizationContextHelper())
				{
					var task = method();
					helper.Await(task, timeoutInMilliseconds);
				}
			}
			catch (Exception e)
			{
				AppTracer.WriteLine(e);
			}
		}
	}
}
