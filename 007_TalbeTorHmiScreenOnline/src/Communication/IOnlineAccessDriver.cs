using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Driver interface
	/// </summary>
	public interface IOnlineAccessDriver : IOnlineAccess
	{
		/// <summary>
		/// Online state
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Connects with the driver... may throw an exception if failed
		/// </summary>
		OnlineOperationResult Connect();

		/// <summary>
		/// Disconnects
		/// </summary>
		OnlineOperationResult Disconnect();

		/// <summary>
		/// Event for inner connection state
		/// </summary>
		event EventHandler IsConnectedChanged;
	} // IOnlineAccessDriver
}   // namespace TalbeTor.HmiScreen.Online.Communication
