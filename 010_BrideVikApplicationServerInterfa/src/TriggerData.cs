/*
 * Trigger definition: a trigger kind, a list of actions, and fields for the different kinds, such
 * as a view id with a view event, an application event, a data point condition spread over five
 * members, and an interval in milliseconds.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class TriggerData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public TriggerType TriggerType { get; set; }

        [DataMember]
        public TriggerActionData[] Actions { get; set; }

        [DataMember]
        public string ViewId { get; set; }

        [DataMember]
        public TriggerViewEventType ViewEventType { get; set; }

        [DataMember]
        public TriggerApplicationEventType ApplicationEventType { get; set; }

        /// <summary>
        /// These five flattened members carry the same types as the DataPoint, Condition,
        /// Parameter1, Parameter2 and CompareType members of DataPointConditionData.
        /// </summary>
        [DataMember]
        public ConditionType DataPointConditionType { get; set; }

        [DataMember]
        public string DataPointConditionParameter1 { get; set; }

        [DataMember]
        public string DataPointConditionParameter2 { get; set; }

        [DataMember]
        public string DataPointConditionDataPoint { get; set; }

        [DataMember]
        public ConditionCompareType DataPointConditionCompareType { get; set; }

        [DataMember]
        public int IntervalInMilliseconds { get; set; }
    }
}
