using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Generic data point </summary>
    [Serializable]
    [DataContract]
    public class EndPointDataPoint
    {
        /// <summary>
        /// Logical name of the data point </summary>
        [DataMember]
        public String DataPointAddress
        {
            // Key for looking up the point in the adapter.
            get;
            set;
        }

        /// <summary>
        /// Value parameters are specific for the data point e.i. DataType </summary>
        [DataMember]
        public NamedValueParameter[] Parameters
        {
            // May be null; names and values are specific to the point.
            get;
            set;
        }
    }
}
