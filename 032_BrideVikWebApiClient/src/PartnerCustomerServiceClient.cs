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
	/// Web service client for the partner customer service of the portal web server
	/// </summary>
	public class PartnerCustomerServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public PartnerCustomerServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"PartnerCustomers")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public PartnerCustomerServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"PartnerCustomers")
		{ }

		/// <summary>
		/// Returns all partner customers, optionally filtered for the specified partner
		/// </summary>
		/// <param name="adminUserName">The name of the admin user requesting the partner customers</param>
		/// <param name="adminUserPassword">The password of admin user requesting the partner customers</param>
		/// <param name="partnerId">The ID of the partner which is used as filter to retrieve the partner customers</param>
		/// <param name="includeDeleted">Indicates if partner customers which are deleted shall be included</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<PartnerCustomer>> GetPartnerCustomersAsync(string adminUserName,string adminUserPassword, int partnerId, bool includeDeleted, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// partnerId and includeDeleted are formatted with the invariant culture, so their text
			// never depends on the client's regional settings.
			parameters["partnerId"] = partnerId.ToString(CultureInfo.InvariantCulture);
			parameters["includeDeleted"] = includeDeleted.ToString(CultureInfo.InvariantCulture);
			// Example: partnerId 7 and includeDeleted false end the query with
			// "partnerId=7&includeDeleted=False".
			var paramString = parameters.ToString();
			return GetRequestAsync<IEnumerable<PartnerCustomer>>("GetPartnerCustomers", paramString, cancellationToken);
		}

		/// <summary>
		/// Adds a partner customer. If the specified account already exists, the existing account is enabled and updated, and no new account is added.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The newly created partner customer</returns>
		public async Task<PartnerCustomer> AddPartnerCustomerAsync(SetPartnerCustomerRequest request, CancellationToken cancellationToken)
		{
			// If the account already exists, the server enables and updates it instead of adding
			// one. The returned customer may therefore be an existing record, and repeating the
			// call adds no duplicate.
			return await PostRequestAsync<SetPartnerCustomerRequest, PartnerCustomer>("AddPartnerCustomer", request, cancellationToken);
		}

		/// <summary>
		/// Updates a partner customer
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The updated partner customer</returns>
		public async Task<PartnerCustomer> UpdatePartnerCustomerAsync(SetPartnerCustomerRequest request, CancellationToken cancellationToken)
		{
			// This uses the same SetPartnerCustomerRequest as adding; only the verb and the
			// endpoint name decide between add and update.
			return await PutRequestAsync<SetPartnerCustomerRequest,PartnerCustomer>("UpdatePartnerCustomer", request, cancellationToken);
		}

		/// <summary>
		/// Remopves a partner customer
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task RemovePartnerCustomerAsync(RemovePartnerCustomerRequest request, CancellationToken cancellationToken)
		{
			// Removal is sent as PUT and no data comes back.
			await PutRequestAsync("RemovePartnerCustomer",request,cancellationToken);
		}
	}
}
