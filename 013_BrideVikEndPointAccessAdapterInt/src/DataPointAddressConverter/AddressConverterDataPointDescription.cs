/*
 * Immutable description of one data point handed to the address converter: its name, display
 * address and value data type, all fixed at construction.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter {
	public sealed class AddressConverterDataPointDescription {
		public string DataPointName { get; }
		public string DisplayAddress { get; }
		public AddressConverterDataType DataType { get; }
		/// <summary>
		/// No argument is checked, so any of the strings may be null.
		/// </summary>
		public AddressConverterDataPointDescription(string dataPointName, string displayAddress, AddressConverterDataType dataType) {
			DataPointName = dataPointName;
			DisplayAddress = displayAddress;
			DataType = dataType;
		}
	}
}
