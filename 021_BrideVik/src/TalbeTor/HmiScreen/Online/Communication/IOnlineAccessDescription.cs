/*
 * Describes a driver: its default parameter names and values, its supported data types, and
 * whether it uses symbolic addressing.
 */
using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccessDescription
    {
        IDictionary<string, string> DefaultParameters { get; }

        IEnumerable<string> SupportedDataTypes { get; }

        bool IsSymbolicAddressing { get; }
    }
}
