/*
 * Layout panel description holding an array of status display elements. It also keeps an obsolete
 * image-label array that stays serialized for older data.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusDisplayPanelDescription : LayoutPanelDescription
    {
        [DataMember()]
        public StatusDisplayElementDescription[] StatusDisplayElements { get; set; }

        [DataMember()]
        [System.Obsolete("Removed in 1.7.1.0 in Aug 2017", false)]
        public StatusImageLabelElementDescription[] StatusImageLabelElements { get; set; }
    }
}
