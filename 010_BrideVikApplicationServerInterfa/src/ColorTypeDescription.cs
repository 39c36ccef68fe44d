/*
 * A named list of ColorConditionDescription entries, together with the ConditionCompareType
 * applied to them.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ColorTypeDescription
  {
    [DataMember]
    public string TypeName { get; set; }
    [DataMember]
    public ColorConditionDescription[] Colors { get; set; }
    [DataMember]
    public ConditionCompareType CompareType { get; set; }

  }
}
