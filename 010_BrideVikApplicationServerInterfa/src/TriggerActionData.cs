/*
 * One action of a trigger, selected by ActionType; the other members cover the variants: a
 * destination data point with a configuration mode, a source data point or a constant value, a
 * view to navigate to with a navigation-stack flag, or a script data point.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;
   
    [DataContract]
    public class TriggerActionData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public TriggerActionType ActionType { get; set; }

        [DataMember]
        public string DestinationDataPoint { get; set; }

        [DataMember]
        public ConfigurationMode SetDataPointConfigurationMode { get; set; }

        [DataMember]
        public string SourceDataPoint { get; set; }

        [DataMember]
        public string SourceConstantValue { get; set; }

        [DataMember]
        public string NavigateToViewId { get; set; }

        [DataMember]
        public bool IsNavigationStackIgnored { get; set; }

        [DataMember]
        public string ScriptDataPoint { get; set; }
    }
}
