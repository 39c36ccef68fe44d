using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using System.Web;
using System.Collections.Generic;
using System.Threading;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
	/// <summary>
	/// Web service client for the license service of the portal web server
	/// </summary>
	public class LicenseServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public LicenseServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"Licenses")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public LicenseServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"Licenses")
		{ }

		/// <summary>
		/// Renews a license
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The result of the renewal</returns>
		public Task<RenewLicenseResultType> RenewLicenseAsync(RenewLicenseRequest request, CancellationToken cancellationToken)
		{
			// Renewal is sent as PUT with the whole request object, and the server's outcome comes
			// back as a RenewLicenseResultType value.
			return PutRequestAsync<RenewLicenseRequest,RenewLicenseResultType>("RenewLicense",request,cancellationToken);
		}

		/// <summary>
		/// Sets IsAutorenewalEnabled on site license
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task SetIsAutoRenewalEnabled(SetIsAutoRenewalEnabledRequest request, CancellationToken cancellationToken)
		{
			// No result is read back, so completion of the returned task is all the caller
			// receives.
			return PutRequestAsync("SetIsAutoRenewalEnabled",request,cancellationToken);
		}

		/// <summary>
		/// Activates a license.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task ActivateAsync(ActivateLicenseRequest request, CancellationToken cancellationToken)
		{
			// Activate, Deactivate and Update all return no data, only a completed task.
			return PutRequestAsync("Activate",request,cancellationToken);
		}

		/// <summary>
		/// Deactivates a license.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task DeactivateAsync(DeactivateLicenseRequest request, CancellationToken cancellationToken)
		{
			return PutRequestAsync("Deactivate",request,cancellationToken);
		}

		/// <summary>
		/// Updates a license.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task UpdateAsync(UpdateLicenseRequest request, CancellationToken cancellationToken)
		{
			return PutRequestAsync("Update",request,cancellationToken);
		}

		/// <summary>
		/// Returns the latest license key, which an already existing license key may be renewed to.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<GetMachineLicenseKeyResponse> GetMachineLicenseKeyAsync(GetMachineLicenseKeyRequest request, CancellationToken cancellationToken)
		{
			// Although this only reads a key, it goes through PutRequestAsync with the full
			// request object rather than a query string.
			return PutRequestAsync<GetMachineLicenseKeyRequest, GetMachineLicenseKeyResponse>("GetMachineLicenseKey", request, cancellationToken);
		}

		/// <summary>
		/// Returns infos for licenses matching the specified filter params
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<LicenseInfo>> GetLicenseInfosAsync(GetLicenseInfosRequest request, CancellationToken cancellationToken)
		{
			// This is a read sent as PUT; the filter values are carried by the request object, not
			// the URL.
			return PutRequestAsync<GetLicenseInfosRequest, IEnumerable<LicenseInfo>>("GetLicenseInfos", request, cancellationToken);
		}

		/// <summary>
		/// Creates a new perpetual license
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<int> AddPerpetualLicenseAsync(AddPerpetualLicenseRequest request, CancellationToken cancellationToken)
		{
			// This is the only call in this client that uses POST, and the server's reply is
			// deserialised as a plain int.
			return PostRequestAsync<AddPerpetualLicenseRequest, int>("AddPerpetualLicense",request, cancellationToken);
		}

		/// <summary>
		/// Removes a perpetual license.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task RemovePerpetualLicenseAsync(RemovePerpetualLicenseRequest request, CancellationToken cancellationToken)
		{
			// Removal is sent as PUT with the request object, not as an HTTP DELETE.
			return PutRequestAsync("RemovePerpetualLicense", request, cancellationToken);
		}

		/// <summary>
		/// Checks if the specified license name within the specified domain is already in use.
		/// </summary>
		/// <param name="domainName">The name of the domain to check</param>
		/// <param name="licenseName">The name of the license to check</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns><c>true</c> if the license name is already in use, <c>false</c> otherwise.</returns>
		public Task<bool> IsLicenseNameInUseAsync(String domainName,String licenseName, CancellationToken cancellationToken)
		{
			// An empty parse yields an empty collection whose ToString URL-encodes every key and
			// value and joins the pairs with '&'. A name containing '&', '=' or a space therefore
			// cannot split into extra parameters.
			var parameters = HttpUtility.ParseQueryString(string.Empty);
			parameters["domainName"] = domainName;
			parameters["licenseName"] = licenseName;
			// Example: domainName "my domain" and licenseName "A&B" give
			// "domainName=my+domain&licenseName=A%26B". Pairs keep the order in which the keys
			// were set.
			var paramString = parameters.ToString();

			// No request object is sent here; both names travel only in the query string.
			return GetRequestAsync<bool>("IsLicenseNameInUse", paramString, cancellationToken);
		}

		/// <summary>
		/// Sets or changes the password of a site license key
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task SetLicensePasswordAsync(SetLicensePasswordRequest request, CancellationToken cancellationToken)
		{
			return PutRequestAsync("SetLicensePassword", request, cancellationToken);
		}

		/// <summary>
		/// Retrieves the information of a perpetual license
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<GetPerpetualLicenseInfoResult> GetPerpetualLicenseInfoAsync(GetPerpetualLicenseInfoRequest request, CancellationToken cancellationToken)
		{
			return PutRequestAsync<GetPerpetualLicenseInfoRequest, GetPerpetualLicenseInfoResult>("GetPerpetualLicenseInfo",request, cancellationToken);
		}

		/// <summary>
		/// Binds a hardware license
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<BindHardwareLicenseResponse> BindHardwareLicenseAsync(BindHardwareLicenseRequest request, CancellationToken cancellationToken)
		{
			// Unlike Activate, binding returns data: the server's answer is deserialised into a
			// BindHardwareLicenseResponse.
			return PutRequestAsync<BindHardwareLicenseRequest,BindHardwareLicenseResponse>("BindHardwareLicense", request, cancellationToken);
		}

		/// <summary>
		/// Returns infos for licenses which are due for server actions like deactivation etc.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<LicenseInfo>> GetDueServerActionsAsync(GetDueServerActionsRequest request, CancellationToken cancellationToken)
		{
			// This returns the same LicenseInfo shape as GetLicenseInfosAsync, limited to licenses
			// that have server actions due.
			return PutRequestAsync<GetDueServerActionsRequest, IEnumerable<LicenseInfo>>("GetDueServerActions",request, cancellationToken);
		}

		/// <summary>
		/// Executes all undone server actions for the specified license keys, returns the number of actions which have been executed
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<int> ExecuteSpecificDueServerActionsAsync(ExecuteSpecificDueServerActionsRequest request, CancellationToken cancellationToken)
		{
			// The int counts executed actions, not license keys; a single key may account for
			// several actions or none.
			return PutRequestAsync<ExecuteSpecificDueServerActionsRequest, int>("ExecuteSpecificDueServerActions", request, cancellationToken);
		}

		/// <summary>
		/// Returns infos for all licenses
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<LicenseInfo>> GetAllLicenseInfosAsync(GetAllLicenseInfosRequest request, CancellationToken cancellationToken)
		{
			// Even a request for all licenses still takes a request object and is sent as PUT like
			// the other queries.
			return PutRequestAsync<GetAllLicenseInfosRequest,IEnumerable<LicenseInfo>>("GetAllLicenseInfos", request, cancellationToken);
		}
	}

	/// <summary>
	/// Web service client for the license template service of the portal web server
	/// </summary>
	public class LicenseTemplateServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public LicenseTemplateServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			:base(webServiceContext,alternativeBaseAddress,"LicenseTemplates")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public LicenseTemplateServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			:base(webServiceContext,testHttpClient,"LicenseTemplates")
		{ }

		/// <summary>
		/// Creates a license template
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task CreateLicenseTemplateAsync(CreateLicenseTemplateRequest request, CancellationToken cancellationToken)
		{
			// Creation uses POST and returns no data, so the new template's ID is not available
			// from this call.
			return PostRequestAsync("CreateLicenseTemplate",request,cancellationToken);
		}

		/// <summary>
		/// Deactivates a license template. The template is marked as deactivated and cannot be created or updated.
		/// Links to this template become invalid.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task DeactivateLicenseTemplateAsync(DeactivateLicenseTemplateRequest request, CancellationToken cancellationToken)
		{
			// Per the contract above, after this call the template cannot be updated and links to
			// it stop working. This client offers no call to reactivate it.
			return PutRequestAsync("DeactivateLicenseTemplate",request,cancellationToken);
		}

		/// <summary>
		/// Sets the visibility of the license template with the specified id
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task SetLicenseTemplateVisibilityAsync(SetLicenseTemplateVisibilityRequest request, CancellationToken cancellationToken)
		{
			return PutRequestAsync("SetLicenseTemplateVisibility",request,cancellationToken);
		}

		/// <summary>
		/// Returns all license templates with the latest version. No history.
		/// </summary>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<BrideVik.Web.Interfaces.Model.LicenseTemplate>> GetLatestLicenseTemplateVersionsAsync(string adminUserName, string password, bool includeDeactivated, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(string.Empty);
			parameters["adminUserName"] = adminUserName;
			// The method parameter is named password, but its value is sent under the key
			// "adminUserPassword".
			parameters["adminUserPassword"] = password;
			// bool.ToString yields "True" or "False" whatever the culture, so this key is always
			// one of those two words.
			parameters["includeDeactivated"] = includeDeactivated.ToString(CultureInfo.InvariantCulture);
			var paramString = parameters.ToString();

			// Only the latest version of each template is returned;
			// GetHistoricalLicenseTemplateVersionsAsync returns the earlier ones.
			return GetRequestAsync<IEnumerable<Interfaces.Model.LicenseTemplate>>("GetLatestLicenseTemplateVersions", paramString, cancellationToken);
		}

		/// <summary>
		/// Returns all historical versions of a license template
		/// </summary>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<BrideVik.Web.Interfaces.Model.LicenseTemplate>> GetHistoricalLicenseTemplateVersionsAsync(string adminUserName, string password, int licenseTemplateId, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(string.Empty);
			parameters["adminUserName"] = adminUserName;
			parameters["adminUserPassword"] = password;
			// Example: ID 1234 is sent as "licenseTemplateId=1234". The invariant culture keeps
			// the digits and sign independent of the client's regional settings.
			parameters["licenseTemplateId"] = licenseTemplateId.ToString(CultureInfo.InvariantCulture);
			var paramString = parameters.ToString();

			return GetRequestAsync<IEnumerable<Interfaces.Model.LicenseTemplate>>("GetHistoricalLicenseTemplateVersions", paramString, cancellationToken);
		}

		/// <summary>
		/// Returns the available license templates for a given domain and authenticated admin user
		/// </summary>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<BrideVik.Web.Interfaces.Model.LicenseTemplate>> GetPossibleLicenseTemplatesAsync(string domainName, string adminUserName, string password, CancellationToken cancellationToken)
		{
			var parameters = HttpUtility.ParseQueryString(string.Empty);
			parameters["domainName"] = domainName;
			parameters["adminUserName"] = adminUserName;
			// This query sends the password under the key "password", while the two queries above
			// use "adminUserPassword". Renaming either key changes what the server receives.
			parameters["password"] = password;
			var paramString = parameters.ToString();

			return GetRequestAsync<IEnumerable<Interfaces.Model.LicenseTemplate>>("GetPossibleLicenseTemplates", paramString, cancellationToken);
		}

	}
}
