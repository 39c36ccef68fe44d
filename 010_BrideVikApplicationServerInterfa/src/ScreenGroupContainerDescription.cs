/*
 * Container layout for one screen group type: its LayoutContainerDescription, the shared-layout
 * flags, the input lock mode and the inner margin, plus three obsolete grid fields that duplicate
 * values held in the container.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ScreenGroupContainerDescription
  {
    [DataMember]
    public string ScreenGroupType { get; set; } 
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int RowCount { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int ColumnCount { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public LayoutPanelType LayoutPanelType { get; set; }
    [DataMember]
    public LayoutContainerDescription LayoutContainerDescription { get; set; }
    /// <summary>
    /// IsSharedLayout and IsAssignedToSharedLayout are independent flags, and nothing here stops
    /// both from being true.
    /// </summary>
    [DataMember]
    public bool IsSharedLayout { get; set; }
    [DataMember]
    public bool IsAssignedToSharedLayout { get; set; }
    [DataMember]
    public ControlInputLockMode ControlInputLockMode { get; set; }
    [DataMember]
    public MarginDescription InnerMargin { get; set; }



  }
}
