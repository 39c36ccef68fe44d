/*
 * Turns a stream of data point values into trigger executions: a subclass passes each new value to
 * SetNewConditionValue, which ignores values whose access state is not Succeeded and ignores
 * everything once Dispose has been called. UpdateIsActive evaluates the configured condition
 * against the new value and the previously stored value, then keeps the new value as the next
 * comparison base. It reports whether the active state changed, and a change into the active state
 * queues the trigger data on the ITriggerContext. For AnyValueChange the previous state counts as
 * inactive, so every matching value counts as a new activation.
 */
using System;
using System.Threading;
using BrideVik.App;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public abstract class DataPointConditionTriggerBase : TriggerBase, IDisposable
    {
        #region Fields

        readonly TriggerData m_TriggerData;
        readonly ITriggerContext m_TriggerContext;
        readonly CancellationTokenSource m_CancellationTokenSource;

        ConditionTypeValueHolder m_OldValue;
        volatile bool m_IsActive;
        volatile bool m_IsDisposing;

        #endregion

        #region Propterties

        public String ConditionDataPoint
        {
            get { return m_TriggerData.DataPointConditionDataPoint; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A trigger counts as configured only with a non-empty condition data point name and at
        /// least one action; a null Actions array counts as zero actions.
        /// </summary>
        public static bool IsConfigured(
            TriggerData triggerData)
        {
            if (String.IsNullOrEmpty(triggerData.DataPointConditionDataPoint))
                return false;

            if ((triggerData.Actions?.Length ?? 0) == 0)
                return false;

            return true;
        }

        protected DataPointConditionTriggerBase([NotNull] TriggerData triggerData, [NotNull] ITriggerContext triggerContext)
        {
            m_TriggerData = triggerData ?? throw new ArgumentNullException("triggerData");
            m_TriggerContext = triggerContext ?? throw new ArgumentNullException("triggerContext");
            m_CancellationTokenSource = new CancellationTokenSource();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Set before Dispose(true) so that SetNewConditionValue stops acting on values that
            // arrive during or after disposal.
            m_IsDisposing = true;
            Dispose(true);
        }

        /// <summary>
        /// Cancels and then disposes the token source; any exception, such as the one Cancel throws
        /// on an already disposed source, is traced instead of thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                m_CancellationTokenSource.Cancel();
                m_CancellationTokenSource.Dispose();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// methode is internal to avoid public use
        /// </summary>
        /// <param name="newValue"></param>
        internal protected void SetNewConditionValue(StatusValue newValue)
        {
            if (!IsStatusValueOkay(newValue))
                return;

            if (m_IsDisposing)
                return;

            if (UpdateIsActive(newValue))
            {
                if (m_IsActive)
                    Execute();
            }
        }

        private void Execute()
        {
            // Hands the whole trigger data to the context's queue instead of running the actions
            // here.
            m_TriggerContext.QueueExcecute(m_TriggerData);
        }

        private bool UpdateIsActive(StatusValue newValue)
        {
            try
            {
                // For conditions other than AnyValueChange, four values that give match, match, no
                // match, match produce states true, true, false, true, so only the first and
                // fourth values execute. For AnyValueChange the old state is forced to false, so
                // every matching value executes.
                var oldIsActiveState = m_TriggerData.DataPointConditionType != ConditionType.AnyValueChange && m_IsActive;

                m_IsActive = IsConditionMatching(newValue);

                // Stored after evaluation so that the next call compares against this value; on
                // the first call m_OldValue still holds its default.
                m_OldValue = new ConditionTypeValueHolder(newValue.Value);

                return oldIsActiveState != m_IsActive;
            }
            catch (Exception ex)
            {
                // A failure is traced and reported as no state change, so nothing is queued for
                // this value.
                AppTracer.WriteLine(ex);
            }

            return false;
        }

        private bool IsConditionMatching(StatusValue newValue)
        {
            if (newValue?.AccessState != AccessState.Succeeded)
                return false;

            var result = ConditionTypeUtilities.IsConditionMatching(
                m_TriggerData.DataPointConditionType,
                m_TriggerData.DataPointConditionCompareType,
                m_TriggerData.DataPointConditionParameter1,
                m_TriggerData.DataPointConditionParameter2,
                newValue.Value, 
                m_OldValue);

            return result;
        }

        private static bool IsStatusValueOkay(StatusValue statusValue)
        {
            if (statusValue?.AccessState != AccessState.Succeeded)
                return false;

            return true;
        }

        #endregion
    }
}
