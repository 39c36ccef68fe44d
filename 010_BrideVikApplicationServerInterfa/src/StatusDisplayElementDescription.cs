/*
 * Describes a status display element in a layout panel. It combines a label text, a status text
 * bound to a data point, a status color, an optional image and visibility settings.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusDisplayElementDescription : LayoutPanelElementDescription
    {
        [DataMember()]
        [System.Obsolete("Version 1.6: Dez. 2016: Now in TextDescription", false)]
        public string DisplayNameId { get; set; }

        [DataMember()]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        /// <summary>
        /// This type carries the data point, format, value range and time zone for the shown value.
        /// </summary>
        [DataMember()]
        public StatusDisplayTextDescription StatusTextDescription { get; set; }

        [DataMember()]
        public ColorDescription StatusColorDescription { get; set; }

        [DataMember()]
        public StatusImageLabelImageDescription ImageDescription { get; set; }

        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }
    }
}
