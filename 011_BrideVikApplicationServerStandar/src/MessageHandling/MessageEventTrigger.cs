/*
 * Tracks one message's activation condition against a single online data point. A caller checks
 * IsEvaluationDue with a millisecond tick count, then calls UpdateIsActive, which re-evaluates the
 * condition, keeps the current data point value as the previous value for the next comparison, and
 * reports whether the active flag changed. The evaluation interval comes from the message data in
 * seconds, raised to at least one second, and the same interval decides IsHighPriorityTrigger.
 * Text parameters are read fresh from their own data points each time CurrentMessageTextParameters
 * is accessed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.App;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;

// ReSharper disable RedundantJumpStatement
// ReSharper disable ForCanBeConvertedToForeach

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    ///     Holds all information regarding active triggers for the message event listener.
    /// </summary>
    [DebuggerDisplay("{" + nameof(ToString) + "()}")]
    internal sealed class MessageEventTrigger
    {
        /// <summary>
        ///     MessageData
        /// </summary>
        public MessageData MessageData { get; }

        /// <summary>
        ///     OnlineDataPoint
        /// </summary>
        public SimpleValueOnlineDataPoint OnlineDataPoint { get; }

        /// <summary>
        ///     DedicatedOperatorDevice
        /// </summary>
        public string DedicatedOperatorDevice { get; }

        /// <summary>
        ///     Gets the online data points for any message text parameter data point string
        /// </summary>
        public IEnumerable<SimpleValueOnlineDataPoint> MessageTextParameterOnlineDataPoints { get; }

        /// <summary>
        ///     The current message context, which is some sort of "Order" identifier, if applicable.
        /// </summary>
        [CanBeNull]
        public string CurrentMessageContext { get; set; }

        /// <summary>
        ///     Extracts the current text parameters from the message data points.
        /// </summary>
        [ItemCanBeNull]
        public IEnumerable<string> CurrentMessageTextParameters => MessageTextParameterOnlineDataPoints.Select(a => a?.GetDataPointValueInternal()?.Value).ToArray();

        /// <summary>
        /// Volatile, so IsActive reads the most recently written evaluation result without taking a
        /// lock.
        /// </summary>
        private volatile bool m_IsActive;
        private readonly int m_EvaluationRateInMilliseconds;
        /// <summary>
        /// Last successfully read data point value, passed to the condition check as the previous
        /// value; null until the first successful read.
        /// </summary>
        private ConditionTypeValueHolder m_OldValue;
        /// <summary>
        /// Written in the finally block of every UpdateIsActive call, including failing ones, and
        /// compared against by IsEvaluationDue.
        /// </summary>
        private long? m_LastEvaluationTickCount;

        /// <summary>
        ///     ctor
        /// </summary>
        public MessageEventTrigger(
            [NotNull] MessageData                                    messageData, 
            [NotNull] SimpleValueOnlineDataPoint                     onlineDataPoint, 
            string                                                   dedicatedUser,
            [NotNull] IEnumerable<SimpleValueOnlineDataPoint>        messageTextParameterOnlineDataPoints)
        {
            if (messageData == null)
            {
                throw new ArgumentNullException(nameof(messageData));
            }
            if (onlineDataPoint == null)
            {
                throw new ArgumentNullException(nameof(onlineDataPoint));
            }
            if (messageTextParameterOnlineDataPoints == null)
            {
                throw new ArgumentNullException(nameof(messageTextParameterOnlineDataPoints));
            }

            MessageData = messageData;
            OnlineDataPoint = onlineDataPoint;
            DedicatedOperatorDevice = dedicatedUser;

            m_OldValue = null;
            // Starting at zero makes the first due check compare the current tick against zero;
            // with a 5000 ms interval the trigger becomes due once the tick exceeds 5000.
            m_LastEvaluationTickCount = 0;

            MessageTextParameterOnlineDataPoints = messageTextParameterOnlineDataPoints;

            // For example, EvaluationRateInSeconds of 5 gives 5000 ms, while 0 or a negative value
            // gives less than 1000 and is raised to 1000 below.
            m_EvaluationRateInMilliseconds = MessageData.EvaluationRateInSeconds * 1000;

            if (m_EvaluationRateInMilliseconds < 1000)
            {
                m_EvaluationRateInMilliseconds = 1000;
            }

#pragma warning disable RECS0018
            SharedUtilities.AnyAllowNull(MessageData.TextDescription.TextParameters);
#pragma warning restore RECS0018
        }

        /// <summary>
        ///     IsHighPriorityTrigger
        /// </summary>
        public bool IsHighPriorityTrigger => m_EvaluationRateInMilliseconds <= 1000;

        /// <summary>
        ///     IsActive
        /// </summary>
        public bool IsActive => m_IsActive;

        /// <summary>
        ///     Indicator whether this trigger is due for evaluation.
        /// </summary>
        /// <param name="currentTickCountInMilliSeconds"></param>
        /// <returns></returns>
        public bool IsEvaluationDue(long currentTickCountInMilliSeconds)
        {
            if (!m_LastEvaluationTickCount.HasValue)
            {
                return true;
            }

            // Strict comparison: with a 1000 ms interval and a last evaluation at 4000, tick 5000
            // is not yet due but 5001 is.
            if ((currentTickCountInMilliSeconds - m_LastEvaluationTickCount.Value) > m_EvaluationRateInMilliseconds)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Invokes re-evaluation of condition.
        /// </summary>
        public bool UpdateIsActive(long currentTickCount)
        {
            try
            {
                bool oldFlag = m_IsActive;

                // The condition is evaluated before m_OldValue is replaced, so the check compares
                // the current value with the value from the previous evaluation.
                m_IsActive = IsConditionMatching();

                // The data point is read again here to store as the next previous value; a failed
                // read leaves the older stored value in place.
                OnlineDataPoint<string>.DataPointValue dataPoint = OnlineDataPoint.GetDataPointValue();

                if (dataPoint.AccessState == AccessState.Succeeded)
                {
                    m_OldValue = new ConditionTypeValueHolder(dataPoint.Value);
                }

                // True only when the active flag flipped, in either direction, so callers react to
                // transitions rather than to the steady state.
                return oldFlag != m_IsActive;
            }
            catch (Exception exception)
            {
                // Exceptions are traced and the method falls through to return false.
                AppTracer.WriteLine(exception);
            }
            finally
            {
                // Stamping the tick even after an exception means a failing trigger waits a full
                // interval before it is evaluated again.
                m_LastEvaluationTickCount = currentTickCount;
            }

            return false;
        }

        /// <summary>
        ///     To string impl
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{nameof(MessageEventTrigger)}: MessageNumber={MessageData.MessageId}; {MessageData.DataPoint}";
        }

        private bool IsConditionMatching()
        {
#pragma warning disable RECS0018
            OnlineDataPoint<string>.DataPointValue dataPoint = OnlineDataPoint.GetDataPointValue();
#pragma warning restore RECS0018

            // A failed read counts as not matching, so an active trigger becomes inactive when its
            // data point cannot be read.
            if (dataPoint.AccessState != AccessState.Succeeded)
            {
                return false;
            }

            // Passes the condition, compare type, both parameters, the current value and the
            // previous value to the shared condition utility.
            return ConditionTypeUtilities.IsConditionMatching(MessageData.IsActiveCondition, MessageData.CompareType, MessageData.Parameter1, MessageData.Parameter2, dataPoint.Value, m_OldValue);
        }
    }
}
