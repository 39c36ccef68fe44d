/*
 * Common base for panels: it implements ILayoutPanelElementDescription and IObjectIdSupport and
 * holds the id, appearance name and item appearances, visibility and enabled conditions, label
 * text, screen group elements and layout placement. ImagePanelDescription and
 * LayoutPanelDescription derive from it and add their own members. Several members are kept but
 * marked obsolete.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class PanelBaseDescription : ILayoutPanelElementDescription, IObjectIdSupport
  {
    [DataMember]
    public string Id { get; set; }
    [DataMember]
    public string AppearanceElementName { get; set; }
    [DataMember]
    public ItemAppearanceDescription[] ItemAppearances { get; set; }
    [DataMember]
    [Obsolete("Version 1.6: Dez. 2016: Now in TextDescription")]
    public string DisplayNameId { get; set; }
    [DataMember]
    [Obsolete("2.4.2.2: Apr. 2020: LayoutElementDescription.FlowIndex")]
    public int PositionIndex { get; set; }
    [DataMember]
    [Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property in derived classes")]
    public ViewReferenceDescription[] ViewReferences { get; set; }
    [DataMember]
    public VisibilityDescription VisibilityDescription { get; set; }
    [DataMember]
    public EnabledDisabledDescription EnabledDisabledDescription { get; set; }
    [DataMember]
    public StatusImageLabelTextDescription TextDescription { get; set; }
    [DataMember]
    [Obsolete("2.6: Feb 2021, now in appearance")]
    public BorderDescription BorderDescription { get; set; }
    [DataMember]
    public ScreenGroupElementDescription[] ScreenGroupElements { get; set; }
    /// <summary>
    /// LayoutElementDescription and ScreenGroupElements also appear on
    /// LayoutPanelElementDescription, so panels and status elements share the same placement model.
    /// </summary>
    [DataMember]
    public LayoutElementDescription LayoutElementDescription { get; set; }
  }
}
