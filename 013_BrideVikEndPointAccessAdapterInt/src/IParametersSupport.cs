/*
 * Lets an adapter describe its configurable parameters and validate one parameter at a time, both
 * with a feedback context for messages.
 */
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IParametersSupport {
		IEnumerable<OnlineNamedParameterDescription> GetParameterDescriptions(IEndPointAdapterFeedbackContext feedbackContext);
		bool IsParameterValid(IEndPointAdapterFeedbackContext feedbackContext, OnlineNamedParameter parameter);
	}
}
