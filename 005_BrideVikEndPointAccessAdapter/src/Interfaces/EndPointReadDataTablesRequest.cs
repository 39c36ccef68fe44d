using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Can be used to read the whole contents of data tables (e.g. this includes all filter parameters) </summary>
    [Serializable]
    [DataContract]
    public class EndPointReadDataTablesRequest
    {
        /// <summary>
        /// Language id or null/empty, language ids can e.g. be (de), (de-DE) or (en-US) </summary>
        [DataMember]
        public String LanguageId
        {
            // Used together with User to choose the per-context value; a user takes precedence
            // over a language.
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
            // Empty means the request falls back to the language or the global value.
            get;
            set;
        }

        /// <summary>
        /// Configured list of data points; reading them can be alphabetical sorted, a call to the adapter
        /// can e.g. include up to 1000 data points </summary>
        [DataMember]
        public EndPointDataTableDataPoint[] DataPoints
        {
            // One result is returned per entry, in this order.
            get;
            set;
        }
    }
}
