/*
 * Layout panel element with no members of its own; it adds only a distinct serialized type.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class ViewPlaceHolderElementDescription : LayoutPanelElementDescription
    {
    }
}
