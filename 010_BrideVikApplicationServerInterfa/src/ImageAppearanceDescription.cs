/*
 * Holds the image settings of an appearance: width, height, distance, position and auto width;
 * each may be null.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ImageAppearanceDescription
  {
    [DataMember]
    public double? Width { get; set; }
    [DataMember]
    public double? Height { get; set; }
    [DataMember]
    public double? Distance { get; set; }
    [DataMember]
    public ImagePositionType? Position { get; set; }
    [DataMember]
    public bool? IsAutoImageWidthEnabled { get; set; }
  }
}
