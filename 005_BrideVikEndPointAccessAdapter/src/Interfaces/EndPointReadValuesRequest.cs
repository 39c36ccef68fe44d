using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Can be used to read the value of a dynamic list of generic data points </summary>
    [Serializable]
    [DataContract]
    public class EndPointReadValuesRequest
    {
        /// <summary>
        /// Language id or null/empty, language ids can e.g. be (de), (de-DE) or (en-US) </summary>
        [DataMember]
        public String LanguageId
        {
            // Null or empty selects the user's or the global value.
            get;
            set;
        }

        /// <summary>
        /// User name of the currently logged in user, null/empty if no user is logged in or if user management is 
        /// absent or if user management are not evaluated by the
        /// application (you should only evaluate user management of UI actions: e.g. if a button is hidden due to 
        /// a none existing data point access right) </summary>
        [DataMember]
        public String User
        {
            // A non-empty user overrides LanguageId when choosing the stored context.
            get;
            set;
        }

        /// <summary>
        /// Configured list of data points; reading them can be alphabetical sorted, a call to the adapter
        /// can e.g. include up to 1000 data points </summary>
        [DataMember]
        public EndPointDataPoint[] DataPoints
        {
            // Results come back in this order, one per point.
            get;
            set;
        }
    }
}
