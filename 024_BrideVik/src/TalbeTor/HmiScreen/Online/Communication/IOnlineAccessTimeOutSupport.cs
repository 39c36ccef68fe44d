using System.Runtime.CompilerServices;


namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Describes an interface that is supported by drivers that are potentially able to let the Engine know about access failures using a timeout
    /// </summary>
    public interface IOnlineAccessTimeoutSupport
    {
        /// <summary>
        /// Time after which the driver should be aborted in milliseconds.
        /// </summary>
        int TimeoutInMilliseconds { get; }
    }
}
