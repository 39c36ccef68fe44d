/*
 * Lets an adapter report which context, global, language or user, an address's data point has.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IDataPointContextSupport {
		DataPointContextType GetDataPointContextType(string address, System.Collections.Generic.IEnumerable<OnlineNamedParameter> parameters);
	}
}
