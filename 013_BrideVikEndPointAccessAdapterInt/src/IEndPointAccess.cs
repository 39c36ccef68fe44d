using System.ServiceModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[ServiceContract]
	public interface IEndPointAccess {
		/// <summary>
		/// Read requested data points. This method must be thread-safe, as it can be called simultaneously by multiple clients.
		/// </summary>
		[OperationContract]
		EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request);
		/// <summary>
		/// Write requested data points. This method must be thread-safe, as it can be called simultaneously by multiple clients.
		/// </summary>
		[OperationContract]
		EndPointOperationResult WriteValues(EndPointWriteValuesRequest request);
	}
}
