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
    /// Web service client for the partner user REST API
    /// </summary>
    public class PartnerUserServiceClient : WebServiceClientBase
    {
        /// <summary>
        /// Constructor used when running within the actual context
        /// </summary>
        /// <param name="webServiceContext">Contains client connection details</param>
        public PartnerUserServiceClient(IWebServiceContext webServiceContext, string alternativeBaseAddress = null) : 
            base(webServiceContext, alternativeBaseAddress, "PartnerUsers")
        {
        }

        /// <summary>
        /// Constructor used for testing purposes only
        /// </summary>
        /// <param name="webServiceContext">Contains client connection details</param>
        /// <param name="testHttpClient">HTTP Client used for unit and integration testing</param>
        public PartnerUserServiceClient(IWebServiceContext webServiceContext, HttpClient testHttpClient) :
            base(webServiceContext, testHttpClient, "PartnerUsers")
        {
        }

        /// <summary>
        /// Gets the assigned login result for the specified user
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<DomainLoginResultType> CheckPartnerUserLoginAsync(string userName, string password, CancellationToken cancellationToken)
        {
            // A fresh, empty collection from ParseQueryString is used because its ToString
            // URL-encodes every key and value, so an '&', '=' or space in the credentials cannot
            // split or corrupt the query.
            var queryString = HttpUtility.ParseQueryString(string.Empty);

            queryString["userName"] = userName;
            queryString["password"] = password;

            // This holds only the encoded query, with no leading '?' and with keys in the order
            // they were set; for example userName "a b" and password "x&y" give
            // "userName=a+b&password=x%26y".
            string requestUri = queryString.ToString();

            return GetRequestAsync<DomainLoginResultType>("CheckPartnerUserLogin", requestUri, cancellationToken);
        }

        /// <summary>
        /// Gets a list of all partner users
        /// </summary>
        /// <param name="adminUserName">Administrator login information required to complete the call</param>
        /// <param name="adminUserPassword">Administrator login information required to complete the call</param>
        /// <param name="partnerId">Partner Id</param>
        /// <param name="includeDeleted">Include deleted items</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<IEnumerable<PartnerUser>> GetPartnerUsersAsync(string adminUserName, string adminUserPassword, int partnerId, bool includeDeleted, CancellationToken cancellationToken)
        {
            // As in the login check, every value set here is escaped when the collection is turned
            // into a string.
            var queryString = HttpUtility.ParseQueryString(string.Empty);

            queryString["adminUserName"] = adminUserName;
            queryString["adminUserPassword"] = adminUserPassword;
            // Invariant culture keeps the number as plain digits with a '-' sign whatever the
            // current thread culture, so -5 is always sent as "-5".
            queryString["partnerId"] = partnerId.ToString(CultureInfo.InvariantCulture);
            // Boolean text does not depend on culture, so this always yields "True" or "False".
            queryString["includeDeleted"] = includeDeleted.ToString(CultureInfo.InvariantCulture);

            string requestUri = queryString.ToString();

            return GetRequestAsync<IEnumerable<PartnerUser>>("GetPartnerUsers", requestUri, cancellationToken);
        }

        /// <summary>
        /// Adds a new partner user entry
        /// </summary>
        /// <param name="request">Details of the item to be added</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<PartnerUser> AddPartnerUserAsync(SetPartnerUserRequest request, CancellationToken cancellationToken)
        {
            return await PostRequestAsync<SetPartnerUserRequest, PartnerUser>("AddPartnerUser", request, cancellationToken);
        }

        /// <summary>
        /// Updates an existing partner user entry
        /// </summary>
        /// <param name="request">Details of the item to be updated</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<PartnerUser> UpdatePartnerUserAsync(SetPartnerUserRequest request, CancellationToken cancellationToken)
        {
            return await PutRequestAsync<SetPartnerUserRequest, PartnerUser>("UpdatePartnerUser", request, cancellationToken);
        }

        /// <summary>
        /// Removes an existing partner user from the list
        /// </summary>
        /// <param name="request">Details of the item to be removed</param>
        /// <param name="cancellationToken"></param>
        public async Task RemovePartnerUserAsync(RemovePartnerUserRequest request, CancellationToken cancellationToken)
        {
            await PutRequestAsync("RemovePartnerUser", request, cancellationToken);
        }

        /// <summary>
        /// Sets the password for an existing partner user
        /// </summary>
        /// <param name="request">Details of the password to be changed</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task SetPasswordAsync(SetPartnerUserPasswordRequest request, CancellationToken cancellationToken)
        {
            await PutRequestAsync("SetPassword", request, cancellationToken);
        }
    }
}
