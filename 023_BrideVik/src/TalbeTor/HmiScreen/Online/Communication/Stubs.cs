using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Register addressing means values are reached by numeric address instead of by symbol name.
	/// </summary>
	public enum AddressingMode
	{
		Symbolic,
		Register
	}

	/// <summary>
	/// An object that can access data values asynchronously.
	/// </summary>
	public interface IOnlineAccess
	{
		/// <summary>
		/// Reads the given values.
		/// </summary>
		/// <param name="values">The values to read.</param>
		/// <returns>result of the operation: true when done, false if access was not possible, exception if read failed.</returns>
		OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);

		/// <summary>
		/// Writes the given values. All input values are written last to ensure that the updated values are getting used
		/// also due to synchronization. E.g. Items and ItemValue are updated in the correct order in HmiCoreUnit.
		/// </summary>
		/// <param name="values">The values to be written.</param>
		/// <returns>result of the operation: true when done, false if access was not possible, exception if read failed.</returns>
		OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
	}

	/// <summary>
	/// Describes whether the data access driver instance supports multiple connections.
	/// </summary>
	public interface IMultiDriverInstancesSupport
	{
		/// <summary>
		/// Called once per driver instance with its own parameter string, so several connections
		/// can be set up side by side.
		/// </summary>
		void Initialize(string param);
	}

	/// <summary>
	/// An object that can connect to and disconnect from pieces of data.
	/// </summary>
	public interface IOnlineAccessDriver : IOnlineAccess
	{
		/// <summary>
		/// True when the managed device is connected to, false when the device is not connected to.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>Connects to the online access device.</summary>
		/// <returns>result of the operation: true when done, false if access was not possible, exception if read failed.</returns>
		OnlineOperationResult Connect();

		/// <summary>Disconnects from the online access device.</summary>
		/// <returns>result of the operation: true when done, false if access was not possible, exception if read failed.</returns>
		OnlineOperationResult Disconnect();

		/// <summary>
		/// Event to inform about changed IsConnected state.
		/// </summary>
		event EventHandler IsConnectedChanged;
	}

	/// <summary>
	/// Describes a type of online device.
	/// </summary>
	public interface IOnlineAccessDescription
	{
		/// <summary>
		/// Keys and values are kept as text; each driver must parse what it needs.
		/// </summary>
		IDictionary<string, string> DefaultParameters { get; }

		/// <summary>
		/// True when this device supports symbolic addressing. False when only absolute/register addressing is supported.
		/// </summary>
		bool IsSymbolicAddressing { get; }

		/// <summary>
		/// The names accepted here must be ones the driver's own type checks can size and read.
		/// </summary>
		IEnumerable<string> SupportedDataTypes { get; }
	}

	/// <summary>
	/// Describes an online access device that supports timeout values
	/// </summary>
	public interface IOnlineAccessTimeoutSupport
	{
		/// <summary>
		/// Given in milliseconds; a driver applies it to connect, read and write calls.
		/// </summary>
		int TimeoutInMilliseconds { get; }
	}

	/// <summary>
	/// A single value of an <see cref="IOnlineAccess"/> online access device.
	/// </summary>
	public interface IOnlineValue
	{
		/// <summary>
		/// Gets the description object of the value, can be used by the implementing device to unambiguously describe the value.
		/// </summary>
		OnlineValueDescription Description { get; }

		/// <summary>
		/// Holds integer values; data that does not fit an int goes through ExtendedValue.
		/// </summary>
		int Value { get; set; }

		object ExtendedValue { get; set; }

		/// <summary>
		/// Set by the driver after each read or write to show whether Value can be used.
		/// </summary>
		OnlineValueQuality Quality { get; set; }
	}

}
