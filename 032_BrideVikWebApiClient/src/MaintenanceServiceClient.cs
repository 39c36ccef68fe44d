using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
	/// <summary>
	/// Web service client for the maintenance service of the portal web server
	/// </summary>
	public class MaintenanceServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public MaintenanceServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"Maintenance")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public MaintenanceServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"Maintenance")
		{ }

		/// <summary>
		/// Gets all namespaces which are dangling in the database (without translations, apps or partner product lines)
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<NamespaceData>> GetDanglingNamespacesAsync(GetDanglingNamespacesRequest request, CancellationToken cancellationToken)
		{
			// This is a read sent as PUT. The namespaces it returns are the candidates that
			// RemoveDanglingNamespacesAsync is meant to be given.
			return PutRequestAsync<GetDanglingNamespacesRequest,IEnumerable<NamespaceData>>("GetDanglingNamespaces", request, cancellationToken);
		}

		/// <summary>
		/// Upgrades the database with migrations needed
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task UpgradeDatabaseAsync(UpgradeDatabaseRequest request, CancellationToken cancellationToken)
		{
			// Only the request type is given as a type argument, so no result type is deserialised
			// from the reply.
			return PutRequestAsync<UpgradeDatabaseRequest>("UpgradeDatabase", request, cancellationToken);
		}

		/// <summary>
		/// Removes all specified namespaces which have been identified as dangling namespace
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns><c>true</c> if the service creates a background task for the removal of the namespaces, <c>false</c> otherwise.</returns>
		public Task<bool> RemoveDanglingNamespacesAsync(RemoveDanglingNamespacesRequest request, CancellationToken cancellationToken)
		{
			// A true result means the removal was handed to a background task on the server. The
			// namespaces may still exist when this task completes.
			return PutRequestAsync<RemoveDanglingNamespacesRequest,bool>("RemoveDanglingNamespaces",request,cancellationToken);
		}
	}
}
