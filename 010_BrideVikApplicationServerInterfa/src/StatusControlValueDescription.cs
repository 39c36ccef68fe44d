/*
 * Specifies the value behind one control input: the data point it is bound to, input type and
 * mode, status text type, format, step, length limit, list data point, password flag, value range
 * and time-zone handling. The five older min/max members remain serialized next to ValueRange, so
 * data written in either shape still deserializes.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusControlValueDescription
    {
        [DataMember()]
        public string DataPoint { get; set; }

        [DataMember()]
        public ControlElementInputType InputType { get; set; }

        [DataMember()]
        public string StatusTextType { get; set; }

        [DataMember()]
        public string Format { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to ValueRange", false)]
        public ControlElementMinMaxType MinMaxType { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to ValueRange", false)]
        public string MinValue { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to ValueRange", false)]
        public string MaxValue { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to ValueRange", false)]
        public string MinDataPoint { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to ValueRange", false)]
        public string MaxDataPoint { get; set; }

        /// <summary>
        /// StepValue is a non-nullable double, so an absent value deserializes as 0. No check here
        /// rejects zero or negative steps.
        /// </summary>
        [DataMember()]
        public double StepValue { get; set; }

        /// <summary>
        /// Nullable, so a missing length limit stays null instead of becoming 0, unlike StepValue.
        /// </summary>
        [DataMember()]
        public int? MaxLength { get; set; }
        
        [DataMember()]
        public string ListDataPoint { get; set; }
        
        [DataMember()]
        public ControlElementInputMode InputMode { get; set; }
                
        [DataMember()]
        public bool IsPasswordInput { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: Moved to StatusControlPanelDescription", false)]
        public bool IsCurrentValueHidden { get; set; }

        [DataMember()]
        [System.Obsolete("Mar 2021: No longer in use: Default is always wide", false)]
        public bool IsWideInputField { get; set; }

        [DataMember()]
        public NumericMinMaxDescription ValueRange { get; set; }

        [DataMember()]
        public DataPointTimeZoneType DataPointTimeZoneType { get; set; }
        
        [DataMember()]
        public bool IsSecondaryDisplayHidden { get; set; }
    }
}
