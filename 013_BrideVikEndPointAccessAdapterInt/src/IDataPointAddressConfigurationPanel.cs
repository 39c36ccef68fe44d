using System;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	//
	// Instances implementing this interface must also implement <see cref="IDisposable"/>.
	//
	public interface IDataPointAddressConfigurationPanel {
		/// <summary>
		/// Fired if the panel want to close the host window. The host
		/// window should close subsequently, and return <see cref="PanelResult"/> as the dialog's data point selection, and cancel flag.
		/// </summary>
		event EventHandler CloseRequested;
		/// <summary>
		/// The result, null until the user has decided to close the panel.
		/// </summary>
		bool? PanelResult { get; }
		/// <summary>
		/// The data point address that the user configured.
		/// </summary>
		string ConfiguredAddress { get; }

		/// <summary>
		/// UI element to host; typed as object so the contract does not depend on a UI framework.
		/// </summary>
		object Control { get; }
	}
}
