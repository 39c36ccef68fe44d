/*
 * Obsolete panel type that adds a relative image width, a horizontal alignment and a static image
 * id to the panel fields inherited from PanelBaseDescription.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  [Obsolete]
  public class ImagePanelDescription : PanelBaseDescription
  {
    [DataMember]
    public double RelativeImageWidthInPercentage { get; set; }
    [DataMember]
    public HorizontalAlignmentType HorizontalImageAlignment { get; set; }
    [DataMember]
    public string StaticImageId { get; set; }
  }
}
