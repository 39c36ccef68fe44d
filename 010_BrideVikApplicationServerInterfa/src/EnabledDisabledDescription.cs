/*
 * Condition that decides whether an element is enabled, with the same data point, condition,
 * parameter and compare fields as ConditionDescription.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class EnabledDisabledDescription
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
    /// <summary>
    /// This override is nullable so it can be left unset, and it is marked obsolete.
    /// </summary>
    [DataMember]
    [Obsolete("Now in ItemAppearance, April 2022")]
    public double? DisabledTransparencyOverride { get; set; }

  }
}
