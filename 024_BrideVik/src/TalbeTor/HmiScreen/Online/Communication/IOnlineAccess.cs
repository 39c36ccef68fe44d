using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Contains possible methods to access the communication device
    /// </summary>
    public interface IOnlineAccess
    {
        /// <summary>
        /// Requests a value from a data point from a corresponding driver and writes it to the corresponding object
        /// </summary>
        /// <param name="values">Contains two objects that have information about the access and are filled by the driver. Call by reference</param>
        /// <returns>Enumeration with information about success or failure</returns>
        OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);

        /// <summary>
        /// Writes a value to the datapoint from a corresponding driver
        /// </summary>
        /// <param name="values">Contains an object that has information to access and the values to be written</param>
        /// <returns>Enumeration with information about success or failure</returns>
        OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
    }
}
