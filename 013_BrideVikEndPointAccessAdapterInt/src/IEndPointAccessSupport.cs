/*
 * Adds to parameter support the adapter's choice of identifying data points by name or address.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IEndPointAccessSupport : IParametersSupport {
		DataPointIdentificationType GetDataPointIdentificationType();
	}
}
