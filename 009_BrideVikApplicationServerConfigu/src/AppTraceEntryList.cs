using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrideVik
{
    [DataContract]
    public class AppTraceEntryList
    {
        [DataMember]
        public IEnumerable<AppTraceEntry> Traces { get; set; }

        /// <summary>
        /// The id of the newest trace at the time of the query, also when Traces is empty.
        /// </summary>
        [DataMember]
        public long? LatestOverallTraceId { get; set; }
    }
}
