/*
 * Service contract with a single liveness probe that an adapter answers.
 */
using System.ServiceModel;
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	[ServiceContract]
	public interface IAliveChecker {
		/// <returns>true</returns>
		[OperationContract]
		bool IsAlive();
	}
}
