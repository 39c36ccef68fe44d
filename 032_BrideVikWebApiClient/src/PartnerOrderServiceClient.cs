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
	/// Web service client for the partner orders service of the portal web server
	/// </summary>
	public class PartnerOrderServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public PartnerOrderServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"PartnerOrders")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public PartnerOrderServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"PartnerOrders")
		{ }

		/// <summary>
		/// Adds a partner order
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The newly created partner order</returns>
		public async Task<PartnerOrder> AddPartnerOrderAsync(AddPartnerOrderRequest request, CancellationToken cancellationToken)
		{
			// Because the method is async, any exception from PostRequestAsync, even one raised
			// before it returns a task, reaches the caller through the returned task.
			return await PostRequestAsync<AddPartnerOrderRequest, PartnerOrder>("AddPartnerOrder", request, cancellationToken);
		}

		/// <summary>
		/// Removes a partner order
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task RemovePartnerOrderAsync(RemovePartnerOrderRequest request, CancellationToken cancellationToken)
		{
			await PutRequestAsync("RemovePartnerOrder",request,cancellationToken);
		}

		/// <summary>
		/// Calculates update product and trade-in product line details before a partner order is created
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task<PartnerOrderCalculationInfo> CalculatePartneOrderAsync(CalculatePartneOrderRequest request, CancellationToken cancellationToken)
		{
			// This only calculates the order details and can be called before
			// AddPartnerOrderAsync. The endpoint name "CalculatePartneOrder" is sent exactly as
			// written, so changing its spelling changes the route that is called.
			return await PutRequestAsync<CalculatePartneOrderRequest,PartnerOrderCalculationInfo>("CalculatePartneOrder", request, cancellationToken);
		}

		/// <summary>
		/// Returns partner product line infos for all partner product lines which are defined for a partner, including inactive lines
		/// </summary>
		/// <param name="adminUserName">The name of the admin user requesting the partner product lines</param>
		/// <param name="adminUserPassword">The password of the admin user requesting the partner product lines</param>
		/// <param name="languageCode">the language to be used for localization of class names</param>
		/// <param name="partnerId">the ID of the partner whose partner product lines are to be returned</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<PartnerProductLineInfo>> GetPartnerProductLineInfosAsync(string adminUserName,string adminUserPassword,string languageCode, int partnerId, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// string.ToString returns the same string, so the provider has no effect. A null
			// languageCode throws NullReferenceException here, before any request is sent, and
			// because the method is not async it is thrown directly from the call.
			parameters["languageCode"] = languageCode.ToString(CultureInfo.InvariantCulture);
			parameters["partnerId"] = partnerId.ToString(CultureInfo.InvariantCulture);
			// Example: languageCode "de" and partnerId 12 end the query with
			// "languageCode=de&partnerId=12".
			var paramString = parameters.ToString();
			return GetRequestAsync<IEnumerable<PartnerProductLineInfo>>("GetPartnerProductLineInfos", paramString, cancellationToken);
		}

		/// <summary>
		/// Returns partner order infos for all partner orders which have been created
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task<IEnumerable<PartnerOrderInfo>> GetPartnerOrderInfosAsync(GetPartnerOrderInfosRequest request, CancellationToken cancellationToken)
		{
			// This is a query that carries a request object, so it is sent as PUT like the other
			// such reads.
			return await PutRequestAsync<GetPartnerOrderInfosRequest,IEnumerable<PartnerOrderInfo>>("GetPartnerOrderInfos", request, cancellationToken);
		}

		/// <summary>
		/// Sends multiple license keys as attachments via email
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public async Task<bool> SendLicenseKeysAsync(SendLicenseKeysRequest request, CancellationToken cancellationToken)
		{
			// The untyped PostRequestAsync hands back the HTTP response itself rather than a
			// deserialised body.
			var response = await PostRequestAsync("SendLicenseKeys", request, cancellationToken);

			// Only the status is used: any 2xx code yields true and every other code yields false.
			// The body is never read.
			return response.IsSuccessStatusCode;
		}

		/// <summary>
		///  Returns a license key which matches the specified license key string
		/// </summary>
		/// <param name="adminUserName">The name of the admin which is requesting the license key</param>
		/// <param name="adminUserPassword">The password of the admin which is requesting the license key</param>
		/// <param name="key">The license key string of the license key data record to retrieve</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<LicenseKeyInfo> GetLicenseKeyByKeyAsync(string adminUserName,string adminUserPassword, string key, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// The key text is URL-encoded by the collection, so characters such as '+' or '&' in a
			// license key are percent-encoded rather than read as a space or a separator.
			parameters["key"] = key;
			var paramString = parameters.ToString();

			return GetRequestAsync<LicenseKeyInfo>("GetLicenseKeyByKey", paramString, cancellationToken);
		}

		/// <summary>
		///  Returns a license key which matches the specified license key ID.
		/// </summary>
		/// <param name="adminUserName">The name of the admin which is requesting the license key</param>
		/// <param name="adminUserPassword">The password of the admin which is requesting the license key</param>
		/// <param name="licenseKeyId">The ID of the license key data record to retrieve</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<LicenseKeyInfo> GetLicenseKeyByIdAsync(string adminUserName,string adminUserPassword, int licenseKeyId, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			// licenseKeyId is the record ID, not the key text; GetLicenseKeyByKeyAsync looks a key
			// up by its text.
			parameters["licenseKeyId"] = licenseKeyId.ToString(CultureInfo.InvariantCulture);
			var paramString = parameters.ToString();

			return GetRequestAsync<LicenseKeyInfo>("GetLicenseKeyById", paramString, cancellationToken);
		}

		/// <summary>
		/// Returns a list of all license keys within a specific partner order
		/// </summary>
		/// <param name="adminUserName">The name of the admin which is requesting the license keys</param>
		/// <param name="adminUserPassword">The password of the admin which is requesting the license keys</param>
		/// <param name="partnerOrderId">The ID of the partner order from which to retrieve license keys</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<LicenseKey>> GetLicenseKeysAsync(string adminUserName,string adminUserPassword, int partnerOrderId, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(String.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = adminUserPassword;
			parameters["partnerOrderId"] = partnerOrderId.ToString(CultureInfo.InvariantCulture);
			var paramString = parameters.ToString();
			// This returns LicenseKey items, not the LicenseKeyInfo shape that the two single-key
			// lookups return.
			return GetRequestAsync<IEnumerable<LicenseKey>>("GetLicenseKeys", paramString, cancellationToken);
		}
	}
}
