/*
 * Limits and step for numeric input, with a MinMaxType mode, fixed minimum and maximum values, and
 * data point names for each bound.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Interfaces
{
  [System.Runtime.Serialization.DataContract]
  public class NumericMinMaxDescription
  {
    [System.Runtime.Serialization.DataMember]
    public ControlElementMinMaxType MinMaxType { get; set; }
    /// <summary>
    /// The fixed bounds are nullable, so either bound can be absent on its own.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public double? MinValue { get; set; }
    [System.Runtime.Serialization.DataMember]
    public double? MaxValue { get; set; }
    /// <summary>
    /// StepValue is not nullable, so a step that is never set arrives as 0.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public double StepValue { get; set; }

    [System.Runtime.Serialization.DataMember]
    public string MinDataPoint { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string MaxDataPoint { get; set; }

  }
}
