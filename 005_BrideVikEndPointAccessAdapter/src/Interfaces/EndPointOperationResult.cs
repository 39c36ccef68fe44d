using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Operation result status </summary>
    [Serializable]
    [DataContract]
    public class EndPointOperationResult
    {
        /// <summary>
        /// True if succeeded </summary>
        [DataMember]
        public Boolean IsSucceeded
        {
            // When false, Values in the matching result are null.
            get;
            set;
        }

        /// <summary>
        /// Error code if succeeded is false </summary>
        [DataMember]
        public String ErrorMessage
        {
            // Only meaningful when IsSucceeded is false.
            get;
            set;
        }

        /// <summary>
        /// Error id if succeeded is false; application can perform specific actions depending on this id </summary>
        [DataMember]
        public Int32 ErrorId
        {
            // Zero by default; only meaningful on failure.
            get;
            set;
        }
    }
}
