/*
 * Data contract for a panel border: outer and inner margins for each side, visibility of each side
 * and of the title border, corner radius, stroke width and vertical alignment of the content
 * inside the border.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  /// <summary>
  /// The class and every member carry [Obsolete], so any code that reads or writes them builds with
  /// warnings; the [DataMember] attributes are still present, so these values are still serialized.
  /// </summary>
  [DataContract]
  [Obsolete("Since Feb 2021")]
  public class BorderDescription
  {
    /// <summary>
    /// Outer and inner margins are separate doubles for each side, and nothing here checks them, so
    /// negative or NaN values pass through unchanged.
    /// </summary>
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double OuterLeftMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double OuterRightMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double OuterTopMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double OuterBottomMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double InnerLeftMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double InnerRightMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double InnerTopMargin { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double InnerBottomMargin { get; set; }
    /// <summary>
    /// Each side has its own visibility flag, and IsTitleBorderVisible is a fifth flag separate
    /// from the four sides.
    /// </summary>
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public bool IsLeftBorderVisible { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public bool IsRightBorderVisible { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public bool IsTopBorderVisible { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public bool IsBottomBorderVisible { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public bool IsTitleBorderVisible { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double BorderCornerRadius { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public double BorderStrokeWidth { get; set; }
    [DataMember]
    [Obsolete("Since Feb 2021")]
    public VerticalAlignmentType VerticalBorderContentAlignment { get; set; }

  }
}
