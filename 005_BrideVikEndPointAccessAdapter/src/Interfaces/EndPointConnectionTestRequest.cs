using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Can be used to request one result per data point defined by the directory </summary>
    [Serializable]
    [DataContract]
    public class EndPointConnectionTestRequest
    {
        /// <summary>
        /// Language id or null/empty, language ids can e.g. be (de), (de-DE) or (en-US) </summary>
        [DataMember]
        public String LanguageId
        {
            // Null or empty means no language is selected.
            get;
            set;
        }
    }
}
