using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter {
	/// <summary>
	/// Called by the UHMI core when deserializing the UHMI application to replace hard-coded endpoint addresses, in the data point addresses provided by the Productivity Suite code editor.
	///
	/// The current UHMI core will call this for the data points that do not have a
	/// configuration UI provided by <see cref="IDataPointAddressConfigurationPanel"/>, a UHMI core's native fall-back UI,
	/// or if the range of the data points is configured to ^[A-Za-z_][A-Za-z0-9_]*(|"instance"|"static")$, to indicate that all of the instances should be read.
	/// 
	/// If using user-provided data point panel, and there are no valid data points of the type, an empty list is passed in rather than null,
	/// so the adapter can return an empty list, and indicate clearly that value address configuration could not be done.
	/// </summary>
	public interface IDataPointAddressConverter {
		/// <param name="allDataPoints">Data point addresses, all of them, of some given type (not null). Is empty if nothing is configured.</param>
		/// <returns>null if the interface should not be called in the future for selecting data points of that type</returns>
		IEnumerable<string> GetConvertedNativeAddressesOrNull(IEnumerable<AddressConverterDataPointDescription> allDataPoints, IEnumerable<OnlineNamedParameter> adapterParameters);
	}
}
