/*
 * Captures the fields of a log event that archiving needs, at construction, as an immutable
 * snapshot that is later read by formatting such as MessageDisplayTextProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    /// Stores information, that is relevant for logging a message.
    /// </summary>
    internal sealed class LogMessageJob
    {
        #region Constructors

        public LogMessageJob(LogMessageEventOccurredEventArgs logEventArgs)
        {
            if (logEventArgs == null) throw new ArgumentNullException(nameof(logEventArgs));

            TimeStampUtc = logEventArgs.DateTimeUtc;
            MessageData = logEventArgs.MessageData;
            // ToArray copies the parameters, so later changes to the event's sequence don't reach
            // the job. A null sequence stays null.
            RawMessageTextParameters = logEventArgs.RawMessageTextParameters?.ToArray();
            // The cleared flag collapses to either Cleared or Active; no other state is produced
            // here.
            MessageStateType = logEventArgs.IsCleared ? MessageStateType.Cleared : MessageStateType.Active;
            IsAcknowledged = logEventArgs.IsAcknowledged;
            AcknowledgedBy = logEventArgs.AcknowledgedBy;
            Context = logEventArgs.Context;
        }

        #endregion

        #region Properties

        public MessageData MessageData { get; }
        public IEnumerable<string> RawMessageTextParameters { get; }
        public MessageStateType MessageStateType { get; }
        public DateTime TimeStampUtc { get; }

        public bool IsAcknowledged { get; }
        public string AcknowledgedBy { get; }
        public string Context { get; }

        #endregion
    }
}
