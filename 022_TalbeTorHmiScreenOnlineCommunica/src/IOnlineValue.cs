using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// A interface that define type of simple data information for a device property.
    /// </summary>
    public interface IOnlineValue
    {
        /// <summary>
        /// Type of the online value.
        /// </summary>
        OnlineValueDescription Description { get; }

        /// <summary>
        /// Value for the property.
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Extented value for the property.
        /// </summary>
        object ExtendedValue { get; set; }

        /// <summary>
        /// Quallity of value.
        /// </summary>
        OnlineValueQuality Quality { get; set; }
    }
}
