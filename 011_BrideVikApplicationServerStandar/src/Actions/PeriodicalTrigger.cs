/*
 * Queues its trigger data on an ITriggerContext at a fixed interval, using a
 * System.Threading.Timer that fires its first tick as soon as it is constructed. Each tick passes
 * through TimerCallback, which skips the tick while a previous Execute is still running or once
 * Dispose has run. Execute wraps the queueing call in the m_WithinExecute flag, so overlapping
 * ticks are dropped instead of stacked. Dispose marks the instance disposed, stops the timer and
 * cancels the token source.
 */
using System;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public sealed class PeriodicalTrigger : TriggerBase, IDisposable
    {
        #region Fields

        readonly TriggerData m_TriggerData;
        readonly ITriggerContext m_TriggerContext;
        readonly CancellationTokenSource m_CancellationTokenSource;
        readonly Timer m_Timer;

        volatile bool m_WithinExecute;
        volatile bool m_IsDisposed;

        #endregion

        #region Constructors

        public static bool IsConfigured(TriggerData triggerData)
        {
            if ((triggerData.Actions?.Length ?? 0) == 0)
                return false;

            return true;
        }

        public PeriodicalTrigger([NotNull] TriggerData triggerData, [NotNull] ITriggerContext triggerContext)
        {
            m_TriggerData = triggerData ?? throw new ArgumentNullException("triggerData");
            m_TriggerContext = triggerContext ?? throw new ArgumentNullException("triggerContext");
            m_CancellationTokenSource = new CancellationTokenSource();
            // A dueTime of zero fires the first tick at once. The period is
            // IntervalInMilliseconds, so 1000 queues the trigger about once per second, and 0
            // disables repetition and gives a single tick.
            m_Timer = new Timer(
                TimerCallback,
                state: null,
                dueTime: new TimeSpan(0),
                period: new TimeSpan(0, 0, 0, 0, triggerData.IntervalInMilliseconds));
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Set before the timer is disposed so that a callback already in flight returns
            // without queueing.
            m_IsDisposed = true;
            m_Timer.Dispose();

            try
            {
                m_CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

        }

        #endregion

        #region Methods

        private void TimerCallback(object state)
        {
            if (m_WithinExecute)
                return;

            if (m_IsDisposed)
                return;

            Execute();
        }

        private void Execute()
        {
            if (m_WithinExecute)
                return;

            m_WithinExecute = true;

            try
            {
                m_TriggerContext.QueueExcecute(m_TriggerData);
            }
            finally
            {
                // Cleared in finally so that an exception from QueueExcecute does not block every
                // later tick.
                m_WithinExecute = false;
            }
        }

        #endregion
    }
}
