/*
 * Describes a control panel, a layout panel whose child elements are held in the polymorphic
 * LayoutElements array. It adds settings for sending entered values to a data point and for hiding
 * and initializing input values. The KnownType attribute points the DataContractSerializer to
 * GetKnownTypes, which supplies the concrete element types the array may contain. The older
 * per-kind element arrays and margin fields stay serialized next to LayoutElements, so a payload
 * may carry either form.
 */
using System;
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class StatusControlPanelDescription : LayoutPanelDescription, 
                                                 ILayoutElementsContainerDescription,
                                                 ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        [DataMember()]
        [System.Obsolete("2.6: July 2021, Now in user event action", false)]
        public bool IsControlPinRequired { get; set; }
        
        /// <summary>
        /// Each per-kind array still round-trips. An older payload fills these while
        /// LayoutElements, if absent from the data, stays null.
        /// </summary>
        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusControlElementDescription[] StatusControlElements { get; set; }
        
        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusDisplayElementDescription[] StatusDisplayElements { get; set; }
        
        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusButtonElementDescription[] StatusButtonElements { get; set; }
        
        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusImageElementDescription[] StatusImageElements { get; set; }
        
        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusHyperlinkElementDescription[] StatusHyperlinkElements { get; set; }

        [DataMember()]
        [System.Obsolete("2.4.2.2: Mai 2020, now in LayoutElements property", false)]
        public StatusTemplateElementDescription[] TemplateElements { get; set; }

        /// <summary>
        /// Declared as an interface array, so every runtime element type must be known to the
        /// serializer through GetKnownTypes. Otherwise serialization or deserialization throws.
        /// </summary>
        [DataMember()]
        public ILayoutPanelElementDescription[] LayoutElements { get; set; }

        [DataMember()]
        [System.Obsolete("2.5.2.4: March 2021, now input lock on view level", false)]
        public bool IsButtonInputAlwaysUnlocked { 
            get; 
            set; 
        }

        [DataMember()]
        [System.Obsolete("2.5.2.4: March 2021, now input lock on view level", false)]
        public double ButtonInputAllowedLeftMargin { 
            get; 
            set; 
        }

        [DataMember()]
        [System.Obsolete("2.5.2.4: March 2021, now input lock on view level", false)]
        public double ButtonInputAllowedRightMargin { 
            get; 
            set; 
        }

        [DataMember()]
        [System.Obsolete("2.5.2.4: March 2021, now input lock on view level", false)]
        public double ButtonInputAllowedTopMargin { 
            get; 
            set; 
        }

        [DataMember()]
        [System.Obsolete("2.5.2.4: March 2021, now input lock on view level", false)]
        public double ButtonInputAllowedBottomMargin { 
            get; 
            set; 
        }     
        
        /// <summary>
        /// DataSendDataPoint and DataSendValue are plain strings with no validation here, and
        /// either may be null.
        /// </summary>
        [DataMember()]
        public string DataSendDataPoint {
            get;
            set;
        }

        [DataMember()]
        public string DataSendValue {
            get;
            set;
        }

        /// <summary>
        /// Nothing in this class ties this flag to the two DataSend properties; they are stored
        /// independently.
        /// </summary>
        [DataMember()]
        public bool AreInputValuesSentDirectly {
            get;
            set;
        }

        [DataMember()]
        [System.Obsolete("2.5.5.0: March 2021, now in Appearance", false)]
        public double SendButtonLeftMargin {
            get;
            set;
        }

        [DataMember()]
        [System.Obsolete("2.5.5.0: March 2021, now in Appearance", false)]
        public double SendButtonRightMargin {
            get;
            set;
        }

        [DataMember()]
        [System.Obsolete("2.5.5.0: March 2021, now in Appearance", false)]
        public double SendButtonTopMargin {
            get;
            set;
        }

        [DataMember()]
        [System.Obsolete("2.5.5.0: March 2021, now in Appearance", false)]
        public double SendButtonBottomMargin {
            get;
            set;
        }
      

        [DataMember()]
        public bool AreInputElementCurrentValuesHidden
        {
            get;
            set;
        }

        [DataMember()]
        public bool AreInputElementsInitialized
        {
            get;
            set;
        }

        [DataMember()]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Delegates to DescriptionUtilities.GetKnownLayoutElementTypes, the same source
        /// ViewDescription uses, so both classes accept the same element types.
        /// ViewFrameDescription keeps its own fixed list instead.
        /// </summary>
        public static Type[] GetKnownTypes()
        {
            return DescriptionUtilities.GetKnownLayoutElementTypes(); 
        }
    }
}
