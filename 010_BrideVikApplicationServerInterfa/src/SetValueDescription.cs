/*
 * A data point name and the string value to set on it; it has the same shape as
 * DataPointSetterDescription.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class SetValueDescription
  {
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public string SetValue { get; set; }
  }
}
