/*
 * Kind of change a data table result carries relative to earlier reads; underlying values are set
 * explicitly.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public enum EndPointDataTableModificationType {
		Reset = 0,
		NoModifications = 1,
		NewRowsAppended = 3,
	}
}
