/*
 * Process-wide notifier. InvokeDatabaseAdded returns at once and raises DatabaseAdded on a new
 * long-running task, so handlers run on another thread and their exceptions stay in that task
 * instead of reaching the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public sealed class DatabaseNotifier
    {
        #region Event

        public event EventHandler DatabaseAdded;

        #endregion

        #region Internal methods

        public void InvokeDatabaseAdded()
        {
            Task.Factory.StartNew(
                () =>
                {
                    DatabaseAdded?.Invoke(this, EventArgs.Empty);
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        #endregion

        #region Singleton pattern

        // ReSharper disable once InconsistentNaming
        public static readonly DatabaseNotifier Instance = new DatabaseNotifier();

        #endregion
    }
}
