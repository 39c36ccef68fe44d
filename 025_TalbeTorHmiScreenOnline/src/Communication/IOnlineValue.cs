using System.ComponentModel;
using System.Security;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Represents basic data for an online value.
    /// </summary>
    public interface IOnlineValue
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        OnlineValueDescription Description { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Sets an extended value for the online value. (e.g. for strings)
        /// </summary>
        /// <value>The extended value.</value>
        object ExtendedValue { get; set; }

        /// <summary>
        /// Gets the quality of the handled value.
        /// </summary>
        /// <value>The quality.</value>
        OnlineValueQuality Quality { get; set; }
    }
}
