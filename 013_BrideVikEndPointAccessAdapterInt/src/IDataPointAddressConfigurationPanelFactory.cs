using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Creates the panel for one endpoint, pre-filled with originalAddress.
	/// </summary>
	public interface IDataPointAddressConfigurationPanelFactory {
		/// <param name="allEndPointDataPointAddresses">List of all the possible data points that the client could assign</param>
		/// <param name="originalAddress">Data point address selected initially, to be pre-configured in the UI</param>
		IDataPointAddressConfigurationPanel Create(
			IEndPointAdapterFeedbackContext feedbackContext,
			string endPointAddress,
			IEnumerable<OnlineNamedParameter> endPointParameters,
			IEnumerable<string> allEndPointDataPointAddresses,
			string originalAddress);
	}
}
