/*
 * Describes a message list panel: its data point, the initial row limit InitialMaxRowRount, and
 * the layout elements it contains.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  /// <summary>
  /// KnownType points DataContractSerializer at GetKnownTypes, which supplies the concrete classes
  /// allowed in the interface-typed LayoutElements array; without it those elements could not be
  /// serialized.
  /// </summary>
  [DataContract]
  [KnownType("GetKnownTypes")]
  public class MessageListPanelDescription : LayoutPanelDescription, ILayoutElementsContainerDescription
  {
    [DataMember]
    [Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
    public StatusDisplayElementDescription[] StatusDisplayElements { get; set; }
    [DataMember]
    public ILayoutPanelElementDescription[] LayoutElements { get; set; }
    [DataMember]
    public string DataPoint { get; set; }
    [DataMember]
    public int InitialMaxRowRount { get; set; }
    /// <summary>
    /// Settings before 1.13; the upgrade moves them to the panel and its status elements.
    /// </summary>
    [DataMember]
    public MessageListDescription MessageList { get; set; }

    public static Type[] GetKnownTypes()
    {
      return DescriptionUtilities.GetKnownLayoutElementTypes();
    }
  }
}
