/*
 * Describes an image element in a layout panel, whose image may be static or come from a data
 * point. It adds alignment, fill and flip settings and visibility.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusImageElementDescription : LayoutPanelElementDescription
    {
        [DataMember()]
        public StatusImageLabelImageDescription ImageDescription { get; set; }

        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        [DataMember()]
        [System.Obsolete("No longer supported by newer versions (removed in 2020)", false)]
        public double RelativeImageWidthInPercentage { get; set; }
        
        [DataMember()]
        public HorizontalAlignmentType HorizontalImageAlignment { get; set; }

        [DataMember()]
        public VerticalAlignmentType VerticalImageAlignment { get; set; }
        
        /// <summary>
        /// IsFillEnabled and both flip flags are plain bools, so they read as false when absent
        /// from serialized data.
        /// </summary>
        [DataMember()]
        public bool IsFillEnabled { get; set; }

        [DataMember()]
        public bool IsHorizontallyFlipped { get; set; }

        [DataMember()]
        public bool IsVerticallyFlipped { get; set; }
    }
}
