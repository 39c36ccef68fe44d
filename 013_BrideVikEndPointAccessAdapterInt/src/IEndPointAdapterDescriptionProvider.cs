/*
 * Lets an adapter hand out its EndPointAdapterDescription.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IEndPointAdapterDescriptionProvider {
		EndPointAdapterDescription GetAdapterDescription();
	}
}
