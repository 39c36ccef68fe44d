/*
 * A condition on a data point, made of a condition type, two string parameters and a compare type;
 * EnabledDisabledDescription repeats these same five fields.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ConditionDescription
  {
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public ConditionType Condition { get; set; }
    [DataMember]
    public string Parameter1 { get; set; }
    [DataMember]
    public string Parameter2 { get; set; }
    [DataMember]
    public ConditionCompareType CompareType { get; set; }
  }
}
