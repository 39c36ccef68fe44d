using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Fully specified data point value parameter </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("{ToString()}")]
    public class NamedValueParameter
    {
        /// <summary>
        /// CR 1225593 </summary>
        /// <returns>Summarizing string</returns>
        public override String ToString()
        {
            // Shown in the debugger through DebuggerDisplay; null parts appear as empty text.
            return "NamedValueParameter: Name=" + Name + ", Value=" + Value;
        }

        /// <summary>
        /// Name of the value parameter </summary>
        [DataMember]
        public String Name
        {
            // Parameter names are matched by the adapter per point.
            get;
            set;
        }

        /// <summary>
        /// Value of the value parameter </summary>
        [DataMember]
        public String Value
        {
            // Kept as a string like every other value in these contracts.
            get;
            set;
        }
    }
}
