using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Can be used to write a dynamic list of named generic data points </summary>
    [Serializable]
    [DataContract]
    public class EndPointWriteValuesRequest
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

        /// <summary>
        /// User name of the currently logged in user, null/empty if no user is logged in or if user management is 
        /// absent or if user management are not evaluated by the
        /// application (you should only evaluate user management of UI actions: e.g. if a button is hidden due to 
        /// a none existing data point access right) </summary>
        [DataMember]
        public String User
        {
            // Null or empty when nobody is logged in.
            get;
            set;
        }

        /// <summary>
        /// If a message is sent lots of times the adapter can lower the amount of remote calls by sending the message
        /// only once and putting a list of the initiators here. The main application has to split the initiator list
        /// and send a corresponding message to the initiators, e.g. [DP(OP1)=1, DP(OP2)=0, S(NP3)=15] should be
        /// transformed into MSG(OP1, MSG(OP2, S(NP3))). This expects an exact knowledge of application names,
        /// connection names, dp names and param value names
        /// Null/empty if absent </summary>
        [DataMember]
        public String InitiatorUser
        {
            // Null or empty when a single initiator sent the message; otherwise the application
            // must split the list and forward one message to each initiator.
            get;
            set;
        }

        /// <summary>
        /// Configured list of data points; reading them can be alphabetical sorted, a call to the adapter
        /// can e.g. include up to 1000 data points </summary>
        [DataMember]
        public NamedDataPointValue[] DataPointValues
        {
            // Each entry pairs a point with the string value to write.
            get;
            set;
        }
    }
}
