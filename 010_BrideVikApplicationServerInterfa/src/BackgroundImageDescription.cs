/*
 * Data contract for an image placed behind content, chosen by static image id, sized by a width
 * percentage and aligned both horizontally and vertically.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class BackgroundImageDescription
  {
    [DataMember]
    public double RelativeImageWidthInPercentage { get; set; }
    [DataMember]
    public HorizontalAlignmentType HorizontalImageAlignment { get; set; }
    [DataMember]
    public VerticalAlignmentType VerticalImageAlignment { get; set; }
    [DataMember]
    public string StaticImageId { get; set; }

  }
}
