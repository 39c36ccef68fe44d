/*
 * Carries a snapshot of one message log event and decides which outputs should record it. The
 * constructor reads the flags and strings from the ActualMessage once, so later changes to that
 * message do not show here. Archive, CSV and e-mail relevance need the matching flag in the
 * message data's log events and no dedicated user. Push notifications check only the flag.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public class LogMessageEventOccurredEventArgs : EventArgs
    {
        #region Constructors

        internal LogMessageEventOccurredEventArgs(MessageLogEventType logType, [NotNull] ActualMessage actualMessage, DateTime dateTimeUtc)
        {
            if (actualMessage == null)
            {
                throw new ArgumentNullException(nameof(actualMessage));
            }

            DateTimeUtc = dateTimeUtc;
            LogType = logType;
            IsCleared = actualMessage.IsCleared;
            IsAcknowledged = actualMessage.IsAcknowledged;
            MessageData = actualMessage.MessageData;
            RawMessageTextParameters = actualMessage.RawMessageTextParameters;
            DedicatedUserOrNull = actualMessage.DedicatedUserOrNull;
            AcknowledgedBy = actualMessage.AcknowledgedBy;
            Context = actualMessage.Context;
        }

        #endregion

        #region Public attributes

        public MessageLogEventType LogType { get; }
        public bool IsAcknowledged { get; }
        public bool IsCleared { get; }
        public DateTime DateTimeUtc { get; }
        /// <summary>
        /// An empty string counts as no dedicated user.
        /// </summary>
        public bool HasDedicatedUser => !string.IsNullOrEmpty(DedicatedUserOrNull);
        public string DedicatedUserOrNull { get; }
        public string AcknowledgedBy { get; }
        public MessageData MessageData { get; }
        public IEnumerable<string> RawMessageTextParameters { get; }
        public string Context { get; }
        #endregion

        #region Public methods

        /// <summary>
        /// For example, a Gone event whose ArchiveLogEvents include Gone and that has no dedicated
        /// user is relevant; the same event for a dedicated user is not.
        /// </summary>
        public bool IsArchiveRelevant()
        {
            return IsLogRelevant(MessageData.ArchiveLogEvents) && !HasDedicatedUser;
        }

        public bool IsCsvRelevant()
        {
            return IsLogRelevant(MessageData.CsvLogEvents) && !HasDedicatedUser;
        }

        public bool IsEmailRelevant()
        {
            return IsLogRelevant(MessageData.EmailLogEvents) && !HasDedicatedUser;
        }

        /// <summary>
        /// Unlike the other three, a dedicated user does not rule out push notifications.
        /// </summary>
        public bool IsPushNotificiationRelevant()
        {
            return IsLogRelevant(MessageData.PushNotificationLogEvents);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Acknowledged events of AutoAcknowledged or NotAcknowledgeable messages are never
        /// relevant, whatever the flags say. Other cases map to their flag, and an unknown LogType
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private bool IsLogRelevant(MessageLogEvents activatedLogEvents)
        {
            // #TF BZ25101 - 01. 020d message type "Quit by operator" log entries are written to the archive if there is no user instance
            if (LogType == MessageLogEventType.Acknowledged && IsWithoutAcknowledge())
            {
                return false;
            }

            switch (LogType)
            {
                case MessageLogEventType.Arrived:
                    return activatedLogEvents.HasFlag(MessageLogEvents.Arrived);
                case MessageLogEventType.Acknowledged:
                    return activatedLogEvents.HasFlag(MessageLogEvents.Acknowledged);
                case MessageLogEventType.Gone:
                    return activatedLogEvents.HasFlag(MessageLogEvents.Gone);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // #TF BZ25101 - 01. 020d message type "Quit by operator" log entries are written to the archive if there is no user instance
        private bool IsWithoutAcknowledge()
        {
            // True for exactly these two acknowledge types; with every other type the flag
            // decides.
            if (MessageData.AcknowledgeType == MessageAcknowledgeType.AutoAcknowledged
                || MessageData.AcknowledgeType == MessageAcknowledgeType.NotAcknowledgeable)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
