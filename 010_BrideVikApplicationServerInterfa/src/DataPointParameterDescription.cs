/*
 * Names a data point together with the format string for its value.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class DataPointParameterDescription
  {
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public string Format { get; set; }
  }
}
