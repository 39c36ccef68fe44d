using System.ServiceModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[ServiceContract]
	public interface IEndPointAdapterAccessConnectionTest {
		/// <summary>
		/// Test the current connection of a possibly connected <see cref="IEndPointAccessAdapter"/> instance.
		/// </summary>
		[OperationContract]
		ConnectionTestResult TestConnection(EndPointConnectionTestRequest request);
	}
}
