/*
 * Describes when something is visible: a data point, a condition with one parameter, the value
 * meaning visible, and flags for paragraphs before and after.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class VisibilityDescription
  {
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public ConditionType Condition { get; set; }
    [DataMember]
    public string Parameter1 { get; set; }
    [DataMember]
    public string IsVisibleValue { get; set; }
    [DataMember]
    public bool HasParagraphBefore { get; set; }
    [DataMember]
    public bool HasParagraphAfter { get; set; }
  }
}
