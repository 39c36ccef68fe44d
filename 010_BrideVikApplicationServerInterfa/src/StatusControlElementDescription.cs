/*
 * Describes one input control inside a control panel: its unique name, visibility, input value
 * settings, label text and input-lock behavior. It also keeps obsolete fields for older data. The
 * input itself is specified by the StatusControlValueDescription held in InputValueDescription.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusControlElementDescription : LayoutPanelElementDescription,
                                                   ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        [DataMember()]
        public string UniqueName { get; set; }

        [DataMember()]
        [System.Obsolete("Version 1.6: Dez. 2016: Now in TextDescription", false)]
        public string DisplayNameId { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to StatusControlPanelDescription", false)]
        public bool IsEnteredValueInitialized { get; set; }

        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        [DataMember()]
        public StatusControlValueDescription InputValueDescription { get; set; }

        [DataMember()]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        /// <summary>
        /// A bare Obsolete attribute with no message still only warns, and the member is still
        /// serialized.
        /// </summary>
        [DataMember()]
        [System.Obsolete]
        public bool IsControlPinRequired { get; set; }

        [DataMember()]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

    }
}
