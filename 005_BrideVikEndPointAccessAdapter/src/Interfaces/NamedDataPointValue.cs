using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Value of a generic data point </summary>
    [Serializable]
    [DataContract]
    public class NamedDataPointValue
    {
        /// <summary>
        /// The datapoint </summary>
        [DataMember]
        public EndPointDataPoint DataPoint
        {
            // Identifies the target point; its Parameters travel with the write.
            get;
            set;
        }

        /// <summary>
        /// The value written for the data point </summary>
        [DataMember]
        public String Value
        {
            // Always a string; the adapter converts it for the point's type.
            get;
            set;
        }
    }
}
