using System.Runtime.CompilerServices;

namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Touch the communications device and also contains enclosed data type for an object that represents a HMI online value 
    /// </summary>
    public interface IOnlineValue
    {
        /// <summary>
        /// Describes the value
        /// </summary>
        /// <value>The description.</value>
        OnlineValueDescription Description { get;}

        /// <summary>
        ///  describes the value 
        /// </summary>
        int Value { get; set; }


        /// <summary>
        /// For example: Everything with periods, contains color of 32bits
        /// </summary>
        object ExtendedValue { get; set; }

        /// <summary>
        /// Fourth byte contains the value of the quality of the value (OPC Specific, isError/NotUsed, SignalFault, Bad, Good)
        /// </summary>
        OnlineValueQuality Quality { get; set; }
    }
}
