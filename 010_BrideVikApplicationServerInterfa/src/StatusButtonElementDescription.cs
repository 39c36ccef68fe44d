/*
 * Serializable description of a status button placed in a layout panel. It holds the button's
 * name, visibility, confirmation and input-lock settings, text and image descriptions, button
 * type, user event actions and a secondary text id. Its interface list marks it as supporting
 * control confirmation, input-lock behavior and user actions. Many older members stay serialized
 * with obsolete warnings, so stored descriptions written in the earlier shape still load.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusButtonElementDescription : LayoutPanelElementDescription,
                                                  ILayoutPanelElementDescriptionControlConfirmationSupport,
                                                  ILayoutPanelElementDescriptionInputLockBehaviorSupport,
                                                  ILayoutPanelElementDescriptionUserActionsSupport
    {
        [DataMember()]
        public string UniqueName { get; set; }
        
        [DataMember()]
        [System.Obsolete("Version 1.6: Dez. 2016: Now in TextDescription", false)]
        public string DisplayNameId { get; set; }
        
        /// <summary>
        /// These three grid fields stay serialized, so older descriptions that carry them still
        /// load without error; reading or writing them in code produces only a compiler warning.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Moved to base class Aug 2017", false)]
        public int ColumnIndex { get; set; }
        
        [DataMember()]
        [System.Obsolete("Moved to base class Aug 2017", false)]
        public int RowIndex { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to base class Aug 2017", false)]
        public int ColumnWidth { get; set; }

        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }
        
        [DataMember()]
        public ControlConfirmationDescription ControlConfirmationDescription { get; set; }

        [DataMember()]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// The pressed, alive-trigger and released members form the older action model. They still
        /// round-trip through serialization alongside UserEventActions, so a single description can
        /// carry both forms at once.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Moved to UserActions in March 2021", false)]
        public SetValueDescription PressedAction { get; set; }
        
        [DataMember()]
        [System.Obsolete("Moved to UserActions in March 2021", false)]
        public bool IsAliveTriggerEnabled { get; set; }
        
        /// <summary>
        /// Plain int with no range check here, so zero or negative values pass through unchanged.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Moved to UserActions in March 2021", false)]
        public int AliveTriggerTimeInMilliseconds { get; set; }
        
        [DataMember()]
        [System.Obsolete("Moved to UserActions in March 2021", false)]
        public SetValueDescription AliveTrigger { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to UserActions in March 2021", false)]
        public SetValueDescription ReleasedAction { get; set; }
        
        [DataMember()]
        public StatusImageLabelTextDescription TextDescription { get; set; }

        [DataMember()]
        public StatusImageLabelImageDescription ImageDescription { get; set; }

        /// <summary>
        /// These three are kept as data members for older payloads. StaticImageId and ImagePosition
        /// also exist on StatusImageLabelImageDescription, which is reachable through
        /// ImageDescription.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Replaced with AppearanceColor starting from AppMangerInterfaceVersion = 1.2 in Sep 2016", false)]
        public ColorDescription BorderColorDescription { get; set; }

        [DataMember()]
        [System.Obsolete("Replaced with AppearanceColor starting from AppMangerInterfaceVersion = 1.3 in Oct 2016", false)]
        public string StaticImageId { get; set; }
        
        [DataMember()]
        [System.Obsolete("Replaced with AppearanceColor starting from AppMangerInterfaceVersion = 1.3 in Oct 2016", false)]
        public ImagePositionType ImagePosition { get; set; }

        [DataMember()]
        public ButtonType ButtonType { get; set; }
        
        /// <summary>
        /// No validation is applied, so null and an empty array are both accepted as they are.
        /// </summary>
        [DataMember()]
        public UserEventActionDescription[] UserEventActions { get; set; }

        [DataMember()]
        public string SecondaryTextId { get; set; }
    }
}
