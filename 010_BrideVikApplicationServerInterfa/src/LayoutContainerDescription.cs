/*
 * Describes how a container arranges its children: the panel type, grid row and column counts and
 * spacing, row and column definitions, scroll bars and proportional resizing.
 */
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LayoutContainerDescription
  {
    [DataMember]
    public int RowCount { get; set; }
    [DataMember]
    public int ColumnCount { get; set; }
    [DataMember]
    public LayoutPanelType LayoutPanelType { get; set; }
    [DataMember]
    public double RowSpacing { get; set; }
    [DataMember]
    public double ColumnSpacing { get; set; }
    /// <summary>
    /// Nothing here ties the lengths of RowDefinitions and ColumnDefinitions to RowCount and
    /// ColumnCount, so readers should not assume that they match.
    /// </summary>
    [DataMember]
    public LayoutGridLengthDescription[] RowDefinitions { get; set; }
    [DataMember]
    public LayoutGridLengthDescription[] ColumnDefinitions { get; set; }
    [DataMember]
    public bool IsHorizontalScrollBarEnabled { get; set; }
    [DataMember]
    public bool IsVerticalScrollBarEnabled { get; set; }
    [DataMember]
    public bool IsProportionalElementResizingEnabled { get; set; }
  }
}
