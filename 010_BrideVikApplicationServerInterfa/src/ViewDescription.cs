/*
 * Describes a whole view: identity, title and image ids, background image and item appearances,
 * screen-group containers, data points set on initialization, the polymorphic ViewElements array
 * and an optional ViewFrameId. The KnownType attribute routes the DataContractSerializer to
 * GetKnownTypes so the concrete element types inside ViewElements can be resolved. Per-kind panel
 * arrays from earlier layouts stay serialized next to ViewElements, so stored views in either
 * shape still load.
 */
using System;
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class ViewDescription : IScreenGroupAwareLayoutContainerDescription, IObjectIdSupport
    {
        /// <summary>
        /// ViewId and Id are independent strings; nothing in this class keeps them equal.
        /// </summary>
        [DataMember()]
        public string ViewId { get; set; }

        [DataMember()]
        public string Id { get; set; }

        [DataMember()]
        public string DisplayNameId { get; set; }
        
        [DataMember()]
        public string ImageId { get; set; }

        [DataMember()]
        [System.Obsolete("Removed in May 2017 because view back navigation is with back button now", false)]
        public bool IsNaviationBarVisible { get; set; }
        
        [DataMember()]
        [System.Obsolete("Removed in Sep 2018; now in ScreenGroupObject", false)]
        public bool IsRootView { get; set; }

        [DataMember()]
        public bool IsTitleHidden { get; set; }

        /// <summary>
        /// A plain bool, so views stored without this member read back as false.
        /// </summary>
        [DataMember()]
        public bool IsAutomaticDataPointPollingDisabled { get; set; }

        [DataMember()]
        [System.Obsolete("Has been disabled in 2018", false)]
        public StatusDisplayPanelDescription[] StatusDisplayPanels { get; set; }

        [DataMember()]
        [System.Obsolete("2.4.2.2: April 2020: Now in ViewElements", false)]
        public StatusControlPanelDescription[] StatusControlPanels { get; set; }

        [DataMember()]
        [System.Obsolete("Has been disabled in 2018", false)]
        public StatusButtonPanelDescription[] StatusButtonPanels { get; set; }

        [DataMember()]
        [System.Obsolete("2.4.2.2: April 2020: Now in ViewElements", false)]
        public MessageListPanelDescription[] MessageListPanels { get; set; }

        [DataMember()]
        [System.Obsolete("2.4.2.2: April 2020: Now in ViewElements", false)]
        public ChartPanelDescription[] ChartPanels { get; set; }

        [DataMember()]
        [System.Obsolete("Has been disabled in 2018", false)]
        public ImagePanelDescription[] ImagePanels { get; set; }

        [DataMember()]
        [System.Obsolete("Has been disabled in 2016", false)]
        public ViewReferenceDescription[] ViewReferences { get; set; }

        [DataMember()]
        public ItemAppearanceDescription[] ItemAppearances { get; set; }

        [DataMember()]
        public BackgroundImageDescription BackgroundImage { get; set; }

        [DataMember()]
        public ScreenGroupContainerDescription[] ScreenGroupContainers { get; set; }

        [DataMember()]
        public DataPointSetterDescription[] InitializationDataPoints { get; set; }

        /// <summary>
        /// Interface-typed array, so each element's runtime type must be resolvable through
        /// GetKnownTypes or serialization throws.
        /// </summary>
        [DataMember()]
        public ILayoutPanelElementDescription[] ViewElements { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to LayoutContainerSupport in 2021 -> screen-aware", false)]
        public MarginDescription InnerMargin { get; set; }

        [DataMember()]
        public string ViewFrameId { get; set; }

        /// <summary>
        /// Shares DescriptionUtilities.GetKnownLayoutElementTypes with
        /// StatusControlPanelDescription, so a type added there becomes valid in both classes.
        /// </summary>
        public static Type[] GetKnownTypes()
        {
            return DescriptionUtilities.GetKnownLayoutElementTypes(); 
        }
    }
}
