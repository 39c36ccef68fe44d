/*
 * Obsolete element that adds text, image and visibility to StatusBaseElementDescription, whose Id
 * and appearance data it inherits. It stays serializable so older display panels holding it still
 * load.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    [System.Obsolete("Removed in 1.7.1.0 in Aug 2017", false)]
    public class StatusImageLabelElementDescription : StatusBaseElementDescription
    {
        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        [DataMember()]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        [DataMember()]
        public StatusImageLabelImageDescription ImageDescription { get; set; }
    }
}
