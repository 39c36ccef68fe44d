/*
 * Lets an adapter validate custom data point addresses and supply a default one.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IAddressSupport {
		bool IsAddressOkay(IEndPointAdapterFeedbackContext feedbackContext, string newAddress);
		string DefaultAddress { get; }
	}
}
