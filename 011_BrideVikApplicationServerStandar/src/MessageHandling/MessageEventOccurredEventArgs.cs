using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    ///     Holds relevant information about occurred message events
    /// </summary>
    public class MessageEventOccurredEventArgs : EventArgs
    {
        /// <summary>
        ///     MessageData
        /// </summary>
        public MessageData MessageData { get; }

        /// <summary>
        ///    The dedicated user for the message
        /// </summary>
        /// <remarks>
        ///     Can be NULL if no individual message delivery should happen.
        /// </remarks>
        [CanBeNull]
        public string DedicatedUser { get; }

        /// <summary>
        ///     Event type
        /// </summary>
        public MessageEventType EventType { get; }

        /// <summary>
        ///     Trigger time stamp, which is to be used as the general logtime reference.
        /// </summary>
        public DateTime TimeStampUtc { get; }

        /// <summary>
        ///     String describing the order id of the message, if any.
        /// </summary>
        [CanBeNull]
        public string RawContext { get; }

        /// <summary>
        ///     List of strings to be used as parameters for string formatting text parameters.
        /// </summary>
        [CanBeNull]
        public IEnumerable<string> RawMessageTextParameters { get; }

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="dedicatedUser"></param>
        /// <param name="messageEventType"></param>
        /// <param name="rawContext"></param>
        /// <param name="rawMessageTextParameters"></param>
        public MessageEventOccurredEventArgs([NotNull] MessageData messageData, [CanBeNull] string dedicatedUser, MessageEventType messageEventType, [CanBeNull] string rawContext, [CanBeNull] IEnumerable<string> rawMessageTextParameters)
        {
            // Fields are stored as passed with no null checks, so a null messageData is not
            // rejected here despite the annotation.
            MessageData = messageData;
            DedicatedUser = dedicatedUser;
            EventType = messageEventType;
            // The time stamp is taken at construction in UTC, not when the event is raised or
            // handled, so every consumer logs against the same instant.
            TimeStampUtc = DateTime.UtcNow;
            RawContext = rawContext;
            // The sequence is kept as given, not copied; a lazy enumerable is evaluated each time
            // it is read and may yield different values.
            RawMessageTextParameters = rawMessageTextParameters;
        }
    }
}
