/*
 * Describes an element's color: a ColorMode value plus three alternative sources, which are a data
 * point, a color type name and a fixed color string.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ColorDescription
  {
    [DataMember]
    public ColorMode ColorMode { get; set; }
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public string ColorType { get; set; }
    [DataMember]
    public string StaticColor { get; set; }
  }
}
