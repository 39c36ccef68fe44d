/*
 * Tells whether a described data point is a status value or a control value.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public enum DataPointAccessType {
		StatusValue,
		ControlValue
	}
}
