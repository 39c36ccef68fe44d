using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Result data point value </summary>
    [Serializable]
    [DataContract]
    public class DataPointValueResult
    {
        /// <summary>
        /// The read value </summary>
        [DataMember]
        public String Value
        {
            // Carried as a string whatever the point's data type.
            get;
            set;
        }

        /// <summary>
        /// Status of the read access </summary>
        [DataMember]
        public DataPointAccessState AccessState
        {
            // Read Value only when this reports success.
            get;
            set;
        }

        /// <summary>
        /// Error message, only valid if AccessState in (OperationError, AddressError) </summary>
        [DataMember]
        public String ErrorMessage
        {
            // Ignore unless AccessState is OperationError or AddressError.
            get;
            set;
        }
    }
}
