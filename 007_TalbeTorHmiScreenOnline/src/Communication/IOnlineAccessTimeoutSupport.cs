namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Driver with support for timeout
	/// </summary>
	public interface IOnlineAccessTimeoutSupport
	{
		/// <summary>
		/// Timeout for communication in ms
		/// </summary>
		int TimeoutInMilliseconds { get; }
	} // IOnlineAccessTimeoutSupport
}   // namespace TalbeTor.HmiScreen.Online.Communication
