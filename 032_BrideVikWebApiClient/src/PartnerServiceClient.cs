using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using BrideVik.Web.Interfaces;
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.ApiClient
{
	/// <summary>
	/// Web service client for the partners service of the portal web server
	/// </summary>
	public class PartnerServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public PartnerServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"Partners")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public PartnerServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"Partners")
		{ }

		/// <summary>
		/// Returns all partners, optionally including partners which are deleted
		/// </summary>
		/// <param name="adminUserName">name of the admin user which is retrieving the partners</param>
		/// <param name="adminUserPassword">password of the aaadmin user which is retrieving the partners</param>
		/// <param name="includeDeleted">Indicates if deleted partners shall be included</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<Partner>> GetPartnersAsync(string adminUserName, string adminUserPassword, bool includeDeleted, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// includeDeleted is sent as "True" or "False". With True, partners that
			// RemovePartnerAsync marked as deleted are included.
			parameters["includeDeleted"] = includeDeleted.ToString(CultureInfo.InvariantCulture);
			var paramString = parameters.ToString();
			return GetRequestAsync<IEnumerable<Partner>>("GetPartners", paramString, cancellationToken);
		}

		/// <summary>
		/// Returns a partner identified by its ID
		/// </summary>
		/// <param name="partnerId">The ID of the partner to retrieve</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<Partner> GetPartnerAsync(int partnerId,string adminUserName,string adminUserPassword, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			// This method takes partnerId before the credentials, unlike the other queries. The
			// query string follows the same order, for example starting
			// "partnerId=5&adminUserName=".
			parameters["partnerId"] = partnerId.ToString(CultureInfo.InvariantCulture);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			var paramString = parameters.ToString();
			return GetRequestAsync<Partner>("GetPartner", paramString, cancellationToken);
		}

		/// <summary>
		/// Adds a partner, its naming, country and language associations are replaced from the request argument.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The newly created partner</returns>
		public async Task<Partner> AddPartnerAsync(SetPartnerRequest request, CancellationToken cancellationToken)
		{
			// Naming, country and language associations are replaced as a whole from the request,
			// so associations left out of the request are not kept.
			return await PostRequestAsync<SetPartnerRequest, Partner>("AddPartner", request, cancellationToken);
		}

		/// <summary>
		/// Updates a partner, its naming, country and language associations are replaced from the request argument.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The newly updated partner</returns>
		public async Task<Partner> UpdatePartnerAsync(SetPartnerRequest request, CancellationToken cancellationToken)
		{
			// This uses the same SetPartnerRequest as AddPartnerAsync. Associations missing from
			// the request are dropped on update too, since they are replaced rather than merged.
			return await PutRequestAsync<SetPartnerRequest,Partner>("UpdatePartner", request, cancellationToken);
		}

		/// <summary>
		/// Removes a partner. The partner is marked as "deleted" and cannot be used anymore.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task RemovePartnerAsync(RemovePartnerRequest request, CancellationToken cancellationToken)
		{
			// The partner is only marked deleted, not erased; GetPartnersAsync with includeDeleted
			// true still returns it.
			await PutRequestAsync("RemovePartner",request,cancellationToken);
		}
	}
}
