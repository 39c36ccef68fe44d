/*
 * Panel whose layout is given by LayoutContainerDescription; its three obsolete grid fields
 * duplicate the row count, column count and panel type that the container also carries.
 */
using System;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class LayoutPanelDescription: PanelBaseDescription
  {
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int GridColumnCount { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int GridRowCount { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public LayoutPanelType LayoutPanelType { get; set; }
    [DataMember]
    public LayoutContainerDescription LayoutContainerDescription { get; set; }
  }
}
