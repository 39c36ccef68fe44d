using System.Collections.Generic;
using System.ServiceModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <remarks>
	/// Unlike other interfaces, this has the [ServiceContract] attribute.
	///
	/// It is not shared to the adapters through an implementation faking the remote service calls, because the intended use
	/// is that the class implements both <see cref="IEndPointAccessAdapter"/> and this interface, and now the implementation
	/// is up to the adapter maintainers, whether they add new methods to the class, or this interface, so that the same
	/// code base is both an adapter, and the remote endpoint.
	///
	/// (Normally we would recommend to split the adapter and OPC UA service into two separate projects, but if there's already only one
	/// project available (like the TcpIp OPC UA adapter), then this is alternative.) (Version 1.4.6.)
	/// </remarks>
	[ServiceContract]
	public interface IParametersUiSupport {
		/// <summary>
		/// Parameter visibility can depend on the values of the other parameters.
		/// </summary>
		[OperationContract]
		ParameterUiState GetParameterState(string parameter, IEnumerable<OnlineNamedParameter> endPointParameters);
		/// <summary>
		/// Category display names follow languageId.
		/// </summary>
		[OperationContract]
		ParameterUiCategory[] GetCategories(string languageId);
	}
}
