/*
 * Configuration of one message: a data point with an active condition, two parameters and a
 * compare kind, an evaluation period, its text, message, class and group ids, the acknowledge
 * setup, and which events go to archive, CSV, email and push logs. The debugger shows it through
 * ToString.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [DebuggerDisplay("{ToString()}")]
    public class MessageData
    {
        /// <summary>
        /// Id is a string, while MessageId further down is a separate long; the two are independent
        /// members.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// April 2019: Now in TextDescription
        /// </summary>
        [Obsolete("April 2019: Now in TextDescription")]
        [DataMember]
        public string TextId { get; set; }

        [DataMember]
        public string DataPoint { get; set; }

        [DataMember]
        public string AffectedViewId { get; set; }

        [DataMember]
        public ConditionType IsActiveCondition { get; set; }

        [DataMember]
        public string Parameter1 { get; set; }

        [DataMember]
        public string Parameter2 { get; set; }

        [DataMember]
        public int EvaluationRateInSeconds { get; set; }

        [DataMember]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        [DataMember]
        public ConditionCompareType CompareType { get; set; }

        [DataMember]
        public long MessageId { get; set; }

        [DataMember]
        public MessageAcknowledgeType AcknowledgeType { get; set; }

        /// <summary>
        /// Class and group ids are nullable longs, so an absent id stays null rather than 0.
        /// </summary>
        [DataMember]
        public long? MessageClassId { get; set; }

        [DataMember]
        public long? MessageGroupId { get; set; }

        /// <summary>
        /// Acknowledgement through a data point is described by its name plus a bit number held as
        /// an int; no range is enforced here.
        /// </summary>
        [DataMember]
        public string AcknowledgeDataPoint { get; set; }

        [DataMember]
        public int AcknowledgeBit { get; set; }

        /// <summary>
        /// Four MessageLogEvents members select the logged events separately for each output:
        /// archive, CSV, email and push notification.
        /// </summary>
        [DataMember]
        public MessageLogEvents ArchiveLogEvents { get; set; }

        [DataMember]
        public MessageLogEvents CsvLogEvents { get; set; }

        [DataMember]
        public MessageLogEvents EmailLogEvents { get; set; }

        [DataMember]
        public MessageLogEvents PushNotificationLogEvents { get; set; }
    }
}
