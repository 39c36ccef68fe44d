/*
 * Layout element that embeds a complete StatusControlPanelDescription as a template. It adds
 * visibility, flip flags and a default width and height.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusTemplateElementDescription : LayoutPanelElementDescription
    {
        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        /// <summary>
        /// The nested panel carries its own LayoutElements array, resolved through that class's
        /// known types.
        /// </summary>
        [DataMember()]
        public StatusControlPanelDescription ControlPanelDescription { get; set; }

        [DataMember()]
        public bool IsHorizontallyFlipped { get; set; }

        [DataMember()]
        public bool IsVerticallyFlipped { get; set; }

        [DataMember()]
        public double DefaultWidth { get; set; }

        [DataMember()]
        public double DefaultHeight { get; set; }

    }
}
