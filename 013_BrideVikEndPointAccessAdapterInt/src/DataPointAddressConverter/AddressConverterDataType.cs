/*
 * Value kinds for the address converter; the members match DataPointValueType by name and order.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter {
	public enum AddressConverterDataType {
		Numeric,
		YesNo,
		InvariantText,
		DataTable
	}
}
