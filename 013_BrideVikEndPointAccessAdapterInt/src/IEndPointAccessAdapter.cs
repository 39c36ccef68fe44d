using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// End point adapter factory calls one of these two methods when the adapter is loaded.
	/// 
	/// For the same adapter model, first <see cref="Initialize(string, IEnumerable{OnlineNamedParameter})"/> is called,
	/// and then <see cref="Connect()"/> (if required), where the parameters are <see cref="OnlineNamedParameter"/> pairs configured by the user.
	/// 
	/// Before all access methods (<see cref="IEndPointAccess"/>, <see cref="IEndPointAccessSupport"/> and <see cref="IDataPointImporter"/>), the <see cref="Connect"/> method is called first (if required).
	/// 
	/// Access methods, <see cref="Connect"/>, and <see cref="Disconnect"/> are never called simultaneously. They can be assumed to be called sequentially
	/// – not from multiple threads at the same time.
	/// </summary>
	public interface IEndPointAccessAdapter : IEndPointAccess {
		/// <param name="address">Address string configured by the user.</param>
		/// <param name="parameters">Configurable parameters of the adapter configured by the user.</param>
		void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters);
		/// <summary>
		/// Changes are reported through IsConnectedChanged.
		/// </summary>
		bool IsConnected { get; }
		/// <summary>
		/// Failures are returned in the result object rather than by throwing.
		/// </summary>
		EndPointOperationResult Connect();
		EndPointOperationResult Disconnect();
		/// <summary>
		/// Optimally five seconds, but if the external library or driver has a default timeout, it may be preferred.
		/// </summary>
		int TimeoutInMilliseconds { get; }

		///<remarks>New events must be fired without locking the adapter, as the event can be fired from any thread.</remarks>
		event System.EventHandler IsConnectedChanged;
	}
}
