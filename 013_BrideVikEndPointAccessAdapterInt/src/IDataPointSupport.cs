namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Checks data point addresses and hands out data point services such as the address converter.
	/// </summary>
	public interface IDataPointSupport : IAddressSupport, System.IServiceProvider {
	}
}
