/*
 * A color setting selected by Mode; a default instance has Mode Default and all three strings
 * null.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ColorAppearanceDescription
  {
    [DataMember]
    public ColorAppearanceMode Mode { get; set; }
    [DataMember]
    public string Color { get; set; }
    [DataMember]
    public string ColorType { get; set; }
    [DataMember]
    public string DataPoint { get; set; }
  }
}
