/*
 * Lets an adapter list the data points available at an endpoint address, given its parameters and
 * a feedback context for messages.
 */
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IDataPointImporter {
		IEnumerable<DataPointDescription> GetAvailableDataPoints(
			IEndPointAdapterFeedbackContext feedbackContext,
			string address,
			IEnumerable<OnlineNamedParameter> endPointParameters);
	}
}
