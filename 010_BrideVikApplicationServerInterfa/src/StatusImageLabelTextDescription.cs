/*
 * Specifies an element's text: TextMode, a text id, a status text type, line-break permission,
 * data-point text parameters and a status text data point. The older direct DataPoint and Format
 * members are kept for stored data.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusImageLabelTextDescription
    {
        [DataMember()]
        public StatusImageLabelTextMode TextMode { get; set; }

        [DataMember()]
        [System.Obsolete("Version 2.1 (Jul. 2019): Now in TextParameters", false)]
        public string DataPoint { get; set; }

        [DataMember()]
        [System.Obsolete("Version 2.1 (Jul. 2019): Now in TextParameters or statustext datapoint", false)]
        public string Format { get; set; }

        [DataMember()]
        public string StatusTextType { get; set; }

        [DataMember()]
        public string TextId { get; set; }

        [DataMember()]
        [System.Obsolete("Feb 2021")]
        public HorizontalAlignmentType HorizontalAlignment { get; set; }

        [DataMember()]
        public bool IsLineBreakAllowed { get; set; }

        /// <summary>
        /// No default array is created, so this stays null unless it is set or deserialized.
        /// </summary>
        [DataMember()]
        public DataPointParameterDescription[] TextParameters { get; set; }

        [DataMember()]
        public string StatusTextDataPoint { get; set; }
    }
}
