/*
 * Pairs a condition type and its two string parameters with the color string that belongs to that
 * condition.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ColorConditionDescription
  {
    [DataMember]
    public ConditionType Condition { get; set; }
    [DataMember]
    public string Color { get; set; }
    [DataMember]
    public string Parameter1 { get; set; }
    [DataMember]
    public string Parameter2 { get; set; }
  }
}
