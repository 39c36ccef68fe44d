/*
 * Serializable border settings; every member is nullable or a reference, so each one may stay
 * unset.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class BorderAppearanceDescription
  {
    [DataMember]
    public double? StrokeThickness { get; set; }
    [DataMember]
    public CornerRadiusDescription CornerRadius { get; set; }
    [DataMember]
    public bool? IsAutoCornerRadiusEnabled { get; set; }
    /// <summary>
    /// This is a flags value, so positions combine: Top|Bottom is 5.
    /// </summary>
    [DataMember]
    public BorderPositionOptions? BorderPositionOptions { get; set; }
    [DataMember]
    public MarginDescription Margin { get; set; }
  }
}
