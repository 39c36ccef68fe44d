/*
 * Describes a hyperlink element with label text, image, visibility and input-lock behavior. Its
 * target is given either as a fixed Url or through UrlDataPoint, with ConfigurationMode stored
 * beside both. Nothing in this class checks that the mode and the filled field agree.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusHyperlinkElementDescription : LayoutPanelElementDescription,
                                                     ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        [DataMember()]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        [DataMember()]
        public StatusImageLabelImageDescription ImageDescription { get; set; }

        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        [DataMember()]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Still serialized; using it only raises a compiler warning.
        /// </summary>
        [DataMember()]
        [System.Obsolete("2.5.5: Mar. 2021: Now in appearance", false)]
        public bool IsContentUnderlined { get; set; }
        
        [DataMember()]
        public ConfigurationMode ConfigurationMode { get; set; }

        [DataMember()]
        public string UrlDataPoint { get; set; }

        [DataMember()]
        public string Url { get; set; }
    }
}
