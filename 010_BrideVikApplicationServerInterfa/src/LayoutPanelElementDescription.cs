/*
 * Status element that can sit in a layout panel; it adds its own placement, a list of screen group
 * elements and an enabled/disabled condition to StatusBaseElementDescription.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LayoutPanelElementDescription: StatusBaseElementDescription, ILayoutPanelElementDescription
  {
    /// <summary>
    /// The obsolete grid index fields parallel ColumnIndex and RowIndex in
    /// LayoutElementDescription.
    /// </summary>
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int GridColumnIndex { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int GridRowIndex { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int GridColumnWidth { get; set; }
    [DataMember]
    public LayoutElementDescription LayoutElementDescription { get; set; }
    [DataMember]
    public ScreenGroupElementDescription[] ScreenGroupElements { get; set; }
    [DataMember]
    public EnabledDisabledDescription EnabledDisabledDescription { get; set; }
  }
}
