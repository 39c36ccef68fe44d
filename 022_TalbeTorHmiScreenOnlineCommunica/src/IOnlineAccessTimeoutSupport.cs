/*
 * Exposes a timeout, in milliseconds, for online access implementations.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IOnlineAccessTimeoutSupport
    {
        int TimeoutInMilliseconds { get; }
    }
}
