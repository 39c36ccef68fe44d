using System.Collections.Generic;
using System.Security;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Provides an access to the online data.
    /// </summary>
    public interface IOnlineAccess
    {
        /// <summary>
        /// Gets the online values.
        /// </summary>
        /// <param name="values">The values.</param>
        OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);

        /// <summary>
        /// Sets the online values.
        /// </summary>
        /// <param name="values">The values.</param>
        OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
    }
}
