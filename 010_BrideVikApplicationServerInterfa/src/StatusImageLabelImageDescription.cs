/*
 * Specifies an element's image: ImageMode together with an image type, a data point and a static
 * image id. Six obsolete sizing and alignment members are still kept for older data.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusImageLabelImageDescription
    {
        [DataMember()]
        public StatusImageLabelImageMode ImageMode { get; set; }

        [DataMember()]
        public string ImageType { get; set; }

        /// <summary>
        /// DataPoint and StaticImageId are independent strings. The class does not enforce which
        /// one is set for a given ImageMode.
        /// </summary>
        [DataMember()]
        public string DataPoint { get; set; }

        [DataMember()]
        public string StaticImageId { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public ImagePositionType ImagePosition { get; set; }

        /// <summary>
        /// Width, Height and DistanceBetweenTextAndImage are unchecked doubles, so an absent value
        /// deserializes as 0 and negative values are not rejected here.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public double Width { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public double Height { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public double DistanceBetweenTextAndImage { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public HorizontalAlignmentType HorizontalImageAlignment { get; set; }
        
        [DataMember()]
        [System.Obsolete("Moved to Appearance in 2021", false)]
        public VerticalAlignmentType VerticalImageAlignment { get; set; }

    }
}
