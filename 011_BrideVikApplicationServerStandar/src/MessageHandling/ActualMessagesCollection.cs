/*
 * Keeps the list of pending messages in step with an IMessageEventListener and reports arrivals,
 * acknowledgements and clears through LogMessageEventOccurred. Raised events add a message or
 * refresh the one with the same MessageId, and Cleared events mark it cleared. Each stored message
 * is watched through PropertyChanged until IsPending turns false, when it is dropped.
 * TryAcknowlegeMessages acknowledges messages, forwards the ids to the listener and confirms
 * diagnosis errors. The list is guarded by its own monitor and handed out only as copies, while a
 * counter under a lock on the instance grows after each handled event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class ActualMessagesCollection : IEnumerable<ActualMessage>, ILogMessageEventNotifier, IDisposable
    {
        #region Private event/event invoker

        /// <summary>
        /// Raised synchronously on the thread handling the listener or property event, in the
        /// Raised case while the list lock is held.
        /// </summary>
        public event EventHandler<LogMessageEventOccurredEventArgs> LogMessageEventOccurred;

        private void InvokeLogMessageEventOccurred(LogMessageEventOccurredEventArgs args)
        {
            LogMessageEventOccurred?.Invoke(this, args);
        }

        #endregion

        #region Private variables

        private readonly IMessageEventListener m_MessageEventListener;
        private readonly ObservableCollection<ActualMessage> m_ActualMessages;
        /// <summary>
        /// Grows by one after every listener event and every property change of a stored message,
        /// even when nothing in the list changed.
        /// </summary>
        private long m_ModificationCounter;

        #endregion

        #region Constructors

        public ActualMessagesCollection([NotNull] IMessageEventListener messageEventListener)
        {
            m_ActualMessages = new ObservableCollection<ActualMessage>();

            m_MessageEventListener = messageEventListener ?? throw new ArgumentNullException(nameof(messageEventListener));
            // The subscription lasts until Dispose; until then the listener keeps this collection
            // reachable.
            m_MessageEventListener.MessageEventOccurred += M_MessageEventListener_MessageEventOccurred;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unsubscribes first so no new events arrive. It then detaches from every stored message
        /// before clearing, so those messages no longer call back into this instance.
        /// </summary>
        public void Dispose()
        {
            m_MessageEventListener.MessageEventOccurred -= M_MessageEventListener_MessageEventOccurred;
            lock (m_ActualMessages)
            {
                foreach (ActualMessage actual in m_ActualMessages)
                {
                    actual.PropertyChanged -= ActualMessage_PropertyChanged;
                }

                m_ActualMessages.Clear();
            }
        }

        public void SetAcknowledgeDataPointsAsync(IEnumerable<long> acknowledgedMessageIds)
        {
            m_MessageEventListener.SetAcknowledgeDataPointsAsync(acknowledgedMessageIds);
        }

        /// <summary>
        /// Leaves out messages bound to a dedicated user; a null or empty DedicatedUserOrNull
        /// counts as global.
        /// </summary>
        public List<ActualMessage> GetGlobalActualMessagesList()
        {
            lock (m_ActualMessages)
            {
                // return copy, so that collections can be changed by multiple threads
                return m_ActualMessages.Where(a => string.IsNullOrEmpty(a.DedicatedUserOrNull)).ToList();
            }
        }

        public long GetModificationCounter()
        {
            lock (this)
            {
                return m_ModificationCounter;
            }
        }

        /// <summary>
        /// messageIds must not be null. Ids with no stored message are skipped here but still
        /// forwarded to the listener. Diagnosis errors only record who acknowledged them and are
        /// collected for the ErrorLogItemManager; other messages go through SetAcknowledged.
        /// </summary>
        public void TryAcknowlegeMessages(long[] messageIds, string acknowledgedBy, IDiagnosisAccess diagnosisAccess)
        {
            var acknowledgedDiagnosisErrorMessages = new List<long>();
            foreach (long messageId in messageIds)
            {
                ActualMessage actualMessage = FindActualMessageOrNull(messageId);
                if (actualMessage != null)
                {
                    if (actualMessage.IsDiagnosisError)
                    {
                        acknowledgedDiagnosisErrorMessages.Add(messageId);
                        actualMessage.RegisterAcknowledgedBy(acknowledgedBy);
                    }
                    else
                    {
                        actualMessage.SetAcknowledged(acknowledgedBy);
                    }
                }
            }

            SetAcknowledgeDataPointsAsync(messageIds);

            // Nothing is confirmed when no diagnosis access is given or no diagnosis error was
            // among the found messages.
            if (diagnosisAccess != null && acknowledgedDiagnosisErrorMessages.Any())
            {
                var errorIds = new List<DiagnosisErrorTypes>();
                foreach (long acknowledgedDiagnosisErrorMessage in acknowledgedDiagnosisErrorMessages)
                {
                    // Ids that DiagnosisUtilities cannot map to a DiagnosisErrorTypes value are
                    // dropped, so ConfirmActiveErrors may receive an empty array.
                    DiagnosisErrorTypes? diagnosisErrorType = DiagnosisUtilities.GetDiagnosisErrorTypeById(acknowledgedDiagnosisErrorMessage);
                    if (diagnosisErrorType != null)
                    {
                        errorIds.Add(diagnosisErrorType.Value);
                    }
                }

                diagnosisAccess.ErrorLogItemManager.ConfirmActiveErrors(errorIds.ToArray());
            }
        }

        public IEnumerator<ActualMessage> GetEnumerator()
        {
            lock (m_ActualMessages)
            {
                // return copy, so that collections can be changed by multiple threads
                return m_ActualMessages.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Private methods

        private void M_MessageEventListener_MessageEventOccurred(object sender, MessageEventOccurredEventArgs e)
        {
            // Events of any other type change nothing but still bump the modification counter.
            if (e.EventType == MessageEventType.Raised)
            {
                lock (m_ActualMessages)
                {
                    ActualMessage actual;
                    // Auto-acknowledged messages are logged as arrived but never stored or
                    // watched, so they do not appear in the list or the enumeration.
                    if (MessageEventListener.IsAutoAcknowlegedMessage(e.MessageData))
                    {
                        // #TF BZ25034 - 01. 020c acknowldegement from dialog window do not works for n-to-1 messages.
                        actual = new ActualMessage(e.MessageData, e.TimeStampUtc, e.RawContext, e.RawMessageTextParameters, e.DedicatedUser);
                        InvokeLogMessageEventOccurred(new LogMessageEventOccurredEventArgs(MessageLogEventType.Arrived, actual, e.TimeStampUtc));
                    }
                    else
                    {
                        // At most one stored message per MessageId. A repeated Raised updates the
                        // text parameters and resets IsCleared on the existing entry, keeps its
                        // other state, and logs Arrived again.
                        ActualMessage actualIdMatch = FindActualMessageOrNull(e.MessageData.MessageId);
                        if (actualIdMatch == null)
                        {
                            actual = new ActualMessage(e.MessageData, e.TimeStampUtc, e.RawContext, e.RawMessageTextParameters, e.DedicatedUser);
                            m_ActualMessages.Add(actual);
                            InvokeLogMessageEventOccurred(new LogMessageEventOccurredEventArgs(MessageLogEventType.Arrived, actual, e.TimeStampUtc));

                            // Subscribed after adding so that the message is removed again once
                            // IsPending turns false.
                            actual.PropertyChanged += ActualMessage_PropertyChanged;
                        }
                        else
                        {
                            actualIdMatch.RawMessageTextParameters = e.RawMessageTextParameters;
                            actualIdMatch.IsCleared = false;

                            InvokeLogMessageEventOccurred(new LogMessageEventOccurredEventArgs(MessageLogEventType.Arrived, actualIdMatch, e.TimeStampUtc));
                        }
                    }
                }
            }
            else if (e.EventType == MessageEventType.Cleared)
            {
                // A Cleared for an unknown id only bumps the counter.
                ActualMessage actual = FindActualMessageOrNull(e.MessageData.MessageId);
                if (actual != null)
                {
                    actual.IsCleared = true;
                    InvokeLogMessageEventOccurred(new LogMessageEventOccurredEventArgs(MessageLogEventType.Gone, actual, e.TimeStampUtc));

                    if (actual.IsDiagnosisError)
                    {
                        // Is done just as fallback!
                        actual.RegisterAcknowledgedBy("<System>");
                    }
                }
            }

            AddModificationCounter();
        }

        /// <summary>
        /// Removal follows only a change of IsPending to false. The handler is detached inside the
        /// same lock, so the removed message stops calling back.
        /// </summary>
        private void ActualMessage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var message = (ActualMessage)sender;
            if (e.PropertyName == nameof(ActualMessage.IsPending) && !message.IsPending)
            {
                lock (m_ActualMessages)
                {
                    m_ActualMessages.Remove(message);
                    message.PropertyChanged -= ActualMessage_PropertyChanged;
                }
            }

            if (e.PropertyName == nameof(ActualMessage.IsAcknowledged) && message.IsAcknowledged)
            {
                InvokeLogMessageEventOccurred(new LogMessageEventOccurredEventArgs(MessageLogEventType.Acknowledged, message, DateTime.UtcNow));
            }

            AddModificationCounter();
        }

        /// <summary>
        /// Linear search by MessageId that returns the first match or null. The monitor is
        /// reentrant, so calling it while already holding the list lock does not block.
        /// </summary>
        private ActualMessage FindActualMessageOrNull(long messageId)
        {
            lock (m_ActualMessages)
            {
                return m_ActualMessages.FirstOrDefault(a => a.MessageId == messageId);
            }
        }

        /// <summary>
        /// Uses the instance lock rather than the list lock, so counter reads do not wait on list
        /// operations.
        /// </summary>
        private void AddModificationCounter()
        {
            lock (this)
            {
                m_ModificationCounter++;
            }
        }

        #endregion
    }
}
