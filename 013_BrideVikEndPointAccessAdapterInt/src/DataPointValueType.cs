/*
 * Value kinds of a data point; DataPointDescription.ValueType holds it as a nullable value.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public enum DataPointValueType {
		Numeric,
		YesNo,
		InvariantText,
		DataTable
	}
}
