/*
 * Placement of an element for one screen group type, identified by ScreenGroupType, with its own
 * LayoutElementDescription and with hidden and shared-layout flags.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ScreenGroupElementDescription
  {
    [DataMember]
    public string ScreenGroupType { get; set; }
    /// <summary>
    /// The obsolete index fields parallel ColumnIndex and RowIndex in LayoutElementDescription.
    /// </summary>
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int ColumnIndex { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int RowIndex { get; set; }
    [DataMember]
    [Obsolete("Since Aug 2018")]
    public int ColumnWidth { get; set; }
    [DataMember]
    public LayoutElementDescription LayoutElementDescription { get; set; }
    [DataMember]
    public bool IsHidden { get; set; }
    [DataMember]
    public bool IsSharedLayout { get; set; }

  }
}
