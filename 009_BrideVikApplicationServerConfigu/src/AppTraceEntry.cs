using System;
using System.Runtime.Serialization;

namespace BrideVik
{
    /// <summary>
    /// One trace line as the trace listener stores it and the configuration service hands it out.
    /// </summary>
    [DataContract]
    public class AppTraceEntry
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// One of the AppTraceCategoryId values.
        /// </summary>
        [DataMember]
        public int TraceCategory { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public string SubGroup { get; set; }
    }
}
