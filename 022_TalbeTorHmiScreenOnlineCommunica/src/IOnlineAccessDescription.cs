/*
 * Describes an access implementation: default name-value parameters, whether addressing is
 * symbolic, and supported data type names.
 */
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccessDescription
    {
        IDictionary<string,string> DefaultParameters { get; }

        bool IsSymbolicAddressing { get; }

        IEnumerable<string> SupportedDataTypes { get; }
    }
}
