using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Provides all information that needs to be known about the read and write cycle
    /// </summary>
    public interface IOnlineAccessDescription
    {
        /// <summary>
        /// default parameter for the connection
        /// </summary>
        IDictionary<string, string> DefaultParameters { get; }

        /// <summary>
        /// Should the data address be displayed
        /// </summary>
        bool IsSymbolicAddressing { get; }

        /// <summary>
        /// handling of the datatypes
        /// </summary>
        IEnumerable<string> SupportedDataTypes { get; }
    }
}
