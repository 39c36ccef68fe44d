namespace TalbeTor.HmiScreen.Online.Communication
{
    /// <summary>
    /// Enables the support for this parameter.
    /// </summary>
    public interface IOnlineAccessTimeoutSupport
    {
        /// <summary>
        /// Gets the timeout in milliseconds.
        /// </summary>
        /// <value>The timeout in milliseconds.</value>
        int TimeoutInMilliseconds { get; }
    }
}
