/*
 * A layout element that refers to another view by ViewId. It adds a selection mode, text and image
 * descriptions, an underline flag for the content, and a visibility description to the members of
 * LayoutPanelElementDescription.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class ViewReferenceDescription : LayoutPanelElementDescription, ILayoutPanelElementDescription
  {
    [DataMember]
    public string ViewId { get; set; }
    [DataMember]
    public ViewReferenceSelectionMode SelectionMode { get; set; }
    [DataMember]
    public StatusImageLabelTextDescription TextDescription { get; set; }
    [DataMember]
    public StatusImageLabelImageDescription ImageDescription { get; set; }
    [DataMember]
    public bool IsContentUnderlined { get; set; }
    [DataMember]
    public VisibilityDescription VisibilityDescription { get; set; }
  }
}
