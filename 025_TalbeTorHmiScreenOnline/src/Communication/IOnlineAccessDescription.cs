using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Provides information about the access methods of an online access driver.
    /// </summary>
    public interface IOnlineAccessDescription
    {
        /// <summary>
        /// Gets the default parameters.
        /// </summary>
        IDictionary<string, string> DefaultParameters { get; }

        /// <summary>
        /// Gets a value indicating whether the devices supports the symbolic addressing.
        /// </summary>
        bool IsSymbolicAddressing { get; }

        /// <summary>
        /// Lists the data type names the driver can read and write, complementing the default
        /// parameters and addressing flag above.
        /// </summary>
        IEnumerable<string> SupportedDataTypes { get; }
    }
}
