using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Collects result data that corresponds to an <see cref="EndPointReadDataTablesRequest"/> call </summary>
    [Serializable]
    [DataContract]
    public class EndPointReadDataTablesResult
    {
        /// <summary>
        /// Operation result </summary>
        [DataMember]
        public EndPointOperationResult Result
        {
            // Check IsSucceeded before reading Values.
            get;
            set;
        }

        /// <summary>
        /// Result values (in the same order as in the requests, directory or datapoint list)
        /// Values[index] != null, this is a possible situation (e.g. see DirectoryDataPoint)
        /// Only valid if result.IsSucceeded (otherwise null) </summary>
        [DataMember]
        public EndPointDataTableValueResult[] Values
        {
            // Index i answers DataPoints[i] of the request; individual entries may be null.
            get;
            set;
        }
    }
}
