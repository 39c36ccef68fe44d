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
	/// Web service client for the price conditions service of the portal web server
	/// </summary>
	public class PriceConditionServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public PriceConditionServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext, alternativeBaseAddress, "PriceConditions")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public PriceConditionServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext, testHttpClient, "PriceConditions")
		{ }

		/// <summary>
		/// Returns all price conditions, optionally filtered for a specific account
		/// </summary>
		/// <param name="adminUserName">The name of the admin user requesting the price conditions</param>
		/// <param name="adminUserPassword">The password of the admin user requesting the price conditions</param>
		/// <param name="accountId">The optional account filter which can be applied to retrieve the price conditions</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>A enumerable containing the matching price conditions</returns>
		public Task<IEnumerable<PriceConditionInfo>> GetAllPriceConditionsAsync(string adminUserName, string adminUserPassword, int? accountId, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// A null accountId leaves the key out entirely instead of sending an empty value, so
			// no account filter is applied and all price conditions are requested.
			if(accountId.HasValue) parameters["accountId"] = accountId.Value.ToString(CultureInfo.InvariantCulture);
			// Example: accountId 42 adds "&accountId=42" after the two credential keys, and a null
			// accountId sends only the credential keys.
			var paramString = parameters.ToString();
			return GetRequestAsync<IEnumerable<PriceConditionInfo>>("GetAllPriceConditions", paramString, cancellationToken);
		}

		/// <summary>
		/// Adds a price condition
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The newly added price condition</returns>
		public async Task<Web.Interfaces.Model.PriceCondition> AddPriceConditionAsync(AddPriceConditionRequest request, CancellationToken cancellationToken)
		{
			// The added price condition is returned as the server sends it back, typed as
			// Web.Interfaces.Model.PriceCondition.
			return await PostRequestAsync<AddPriceConditionRequest,Web.Interfaces.Model.PriceCondition>("AddPriceCondition",request,cancellationToken);
		}

		/// <summary>
		/// Removes a price condition
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task RemovePriceConditionAsync(RemovePriceConditionRequest request, CancellationToken cancellationToken)
		{
			await PutRequestAsync("RemovePriceCondition", request, cancellationToken);
		}

		/// <summary>
		/// Updates a price condition
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task UpdatePriceConditionAsync(UpdatePriceConditionRequest request, CancellationToken cancellationToken)
		{
			// Unlike adding, the update returns nothing, so a caller that needs the stored state
			// must query GetAllPriceConditionsAsync again.
			await PutRequestAsync("UpdatePriceCondition", request, cancellationToken);
		}

	}
}
