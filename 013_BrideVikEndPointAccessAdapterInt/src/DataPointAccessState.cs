/*
 * Lists per-data-point access outcomes reported in read results and data table results.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public enum DataPointAccessState {
		Valid,
		DataPointNotFound,
		Error
	}
}
