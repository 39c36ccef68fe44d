using System.ServiceModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[ServiceContract]
	public interface IDataTableEndPointAccess {
		/// <summary>
		/// Read requested data points. This method must be thread-safe, as it can be called simultaneously by multiple clients.
		/// </summary>
		[OperationContract]
		EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request);
	}
}
