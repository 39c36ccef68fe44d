/*
 * Placement of one element in a layout container: grid cell and span, fixed sizes and alignment,
 * absolute X and Y with positioning types, rotation with an anchor, z-order, flow order and outer
 * margin. Most numeric settings also have a companion string field whose name ends in DataPoint.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LayoutElementDescription
  {
    [DataMember]
    public int ColumnIndex { get; set; }
    [DataMember]
    public int ColumnSpan { get; set; }
    /// <summary>
    /// FixedWidth and FixedHeight are nullable, unlike X and Y, so having no fixed size can be told
    /// apart from a size of zero.
    /// </summary>
    [DataMember]
    public double? FixedWidth { get; set; }
    [DataMember]
    public HorizontalAlignmentType HorizontalAlignment { get; set; }
    [DataMember]
    public int RowIndex { get; set; }
    [DataMember]
    public int RowSpan { get; set; }
    [DataMember]
    public double? FixedHeight { get; set; }
    [DataMember]
    public VerticalAlignmentType VerticalAlignment { get; set; }
    [DataMember]
    public double X { get; set; }
    [DataMember]
    public double Y { get; set; }
    [DataMember]
    public ElementPositioningType HorizontalPositioningType { get; set; }
    [DataMember]
    public ElementPositioningType VerticalPositioningType { get; set; }
    /// <summary>
    /// The custom anchor coordinates are plain doubles, so they are serialized whatever
    /// RotationAnchorType says.
    /// </summary>
    [DataMember]
    public double CustomRotationAnchorX { get; set; }
    [DataMember]
    public double CustomRotationAnchorY { get; set; }
    [DataMember]
    public double RotationAngle { get; set; }
    [DataMember]
    public LayoutRotationAnchorType RotationAnchorType { get; set; }
    [DataMember]
    public int ZIndex { get; set; }
    [DataMember]
    public int FlowIndex { get; set; }
    [DataMember]
    public MarginDescription OuterMargin { get; set; }

    /// <summary>
    /// Seven data point names follow: one each for width, height, X, Y and rotation angle, and one
    /// for each of the two anchor coordinates.
    /// </summary>
    [DataMember]
    public string WidthDataPoint { get; set; }
    [DataMember]
    public string HeightDataPoint { get; set; }
    [DataMember]
    public string XDataPoint { get; set; }
    [DataMember]
    public string YDataPoint { get; set; }
    [DataMember]
    public string RotationAngleDataPoint { get; set; }
    [DataMember]
    public string CustomRotationAnchorXDataPoint { get; set; }
    [DataMember]
    public string CustomRotationAnchorYDataPoint { get; set; }

  }
}
