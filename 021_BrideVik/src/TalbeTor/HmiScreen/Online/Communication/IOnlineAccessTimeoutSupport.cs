/*
 * Lets a driver expose its communication timeout in milliseconds.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccessTimeoutSupport
    {
        int TimeoutInMilliseconds { get; }
    }
}
