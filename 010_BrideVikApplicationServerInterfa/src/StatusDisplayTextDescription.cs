/*
 * Specifies how a status value is shown: the data point it comes from, the display type and a
 * status text type. A format can be given as Format or as FormatDataPoint, with
 * FormatConfigurationMode stored alongside both. Value range, time-zone type and a
 * secondary-display flag complete the description.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusDisplayTextDescription
    { 
        [DataMember()]
        public string DataPoint {
            get;
            set;
        }
       
        [DataMember()]
        public StatusElementDisplayType DisplayType { get; set; }

        [DataMember()]
        public string StatusTextType {
            get;
            set;
        }

        [DataMember()]
        public ConfigurationMode FormatConfigurationMode { get; set; }
        
        [DataMember()]
        public string Format
        {
            get;
            set;
        }

        [DataMember()]
        public string FormatDataPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Width and alignment remain serialized. The width is an unchecked double, so values
        /// outside 0 to 100 are not rejected here.
        /// </summary>
        [DataMember()]
        [System.Obsolete("Since March 2021, now in Appearance", false)]
        public double RelativeWidthInPercentage {
            get;
            set;
        }

        [DataMember()]
        [System.Obsolete("Since March 2021, now in Appearance", false)]
        public HorizontalAlignmentType HorizontalAlignment { get; set; }
        
        [DataMember()]
        public NumericMinMaxDescription ValueRange { get; set; }
        
        [DataMember()]
        public DataPointTimeZoneType DataPointTimeZoneType { get; set; }

        [DataMember()]
        public bool IsSecondaryDisplayHidden { get; set; }
    }
}
