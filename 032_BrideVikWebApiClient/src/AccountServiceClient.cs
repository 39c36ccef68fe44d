/*
 * Wraps the account endpoints of the web service as typed asynchronous calls. Every call goes
 * through the shared request helpers of the base class under the "Accounts" route segment.
 * Read-style calls put their arguments into a URL-encoded query string and issue a GET whose JSON
 * reply is deserialized into the result type. Write-style calls serialize a request object as the
 * JSON body of a POST or PUT. Any non-success status surfaces as an exception carrying the status
 * code and response text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;

using BrideVik.Web.Interfaces;
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.ApiClient
{
    public class AccountServiceClient : WebServiceClientBase
    {
        /// <summary>
        /// Falls back to the base class's default address when alternativeBaseAddress is null or
        /// empty, and creates an HttpClient owned by this instance.
        /// </summary>
        public AccountServiceClient( IWebServiceContext webServiceContext, string alternativeBaseAddress = null ) : base( webServiceContext, alternativeBaseAddress, "Accounts" )
        {

        }

        /// <summary>
        /// Takes an externally built HttpClient whose own BaseAddress decides where requests go;
        /// only the JSON Accept header is added to it.
        /// </summary>
        public AccountServiceClient( IWebServiceContext webServiceContext, HttpClient testHttpClient ) : base( webServiceContext, testHttpClient, "Accounts" )
        {

        }

        #region CheckDomainLogin

        public Task<DomainLoginResultType> CheckDomainLoginAsync( string domainName, string password, CancellationToken cancellationToken )
        {
            // Parsing an empty string yields an empty, writable collection whose ToString
            // URL-encodes each key and value, e.g. password "x&y" becomes "password=x%26y", so a
            // value cannot split the query.
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "domainName" ] = domainName;
            queryString[ "password" ] = password;

            string query = queryString.ToString();

            // The request goes to api/Accounts/CheckDomainLogin?domainName=...&password=...,
            // resolved against the client's base address.
            return GetRequestAsync<DomainLoginResultType>( "CheckDomainLogin", query, cancellationToken );
        }

        #endregion

        #region GetAccount

        public Task<Account> GetAccountAsync( string domainName, string adminUserName, string password, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "domainName" ] = domainName;
            queryString[ "adminUserName" ] = adminUserName;
            queryString[ "password" ] = password;

            string query = queryString.ToString();

            return GetRequestAsync<Account>( "GetAccount", query, cancellationToken );
        }

        #endregion

        #region GetAccounts

        public Task<IEnumerable<Account>> GetAccountsAsync( string adminUserName, string adminUserPassword, bool includeDeleted, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "adminUserName" ] = adminUserName;
            queryString[ "adminUserPassword" ] = adminUserPassword;
            // Invariant formatting sends "True" or "False" whatever the current culture is.
            queryString[ "includeDeleted" ] = includeDeleted.ToString( CultureInfo.InvariantCulture );

            string query = queryString.ToString();

            return GetRequestAsync<IEnumerable<Account>>( "GetAccounts", query, cancellationToken );
        }

        #endregion

        #region GetAccountInfos

        public Task<IEnumerable<AccountInfo>> GetAccountInfosAsync( string adminUserName, string adminUserPassword, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "adminUserName" ] = adminUserName;
            queryString[ "adminUserPassword" ] = adminUserPassword;

            string query = queryString.ToString();

            return GetRequestAsync<IEnumerable<AccountInfo>>( "GetAccountInfos", query, cancellationToken );
        }

        #endregion

        #region AddAccount

        public async Task<Account> AddAccountAsync( SetAccountRequest request, CancellationToken cancellationToken )
        {
            // Awaits the POST and returns the Account deserialized from the response body.
            return await PostRequestAsync<SetAccountRequest, Account>( "AddAccount", request, cancellationToken );
        }

        #endregion

        #region UpdateAccount

        public Task UpdateAccountAsync( SetAccountRequest request, CancellationToken cancellationToken )
        {
            // The single-type-argument overload is picked because no response type is given; its
            // HttpResponseMessage is dropped, so completion only signals a success status.
            return PutRequestAsync( "UpdateAccount", request, cancellationToken );
        }

        #endregion

        #region SetPassword

        public Task SetPasswordAsync( SetAccountPasswordRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "SetPassword", request, cancellationToken );
        }
        #endregion

        #region RemoveAccount

        public Task RemoveAccountAsync( RemoveAccountRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "RemoveAccount", request, cancellationToken );
        }

        #endregion

        #region IsDomainNameAvailableAsync

        /// <summary>
        /// A GET carrying just the domain name; the JSON reply is read as a boolean.
        /// </summary>
        public Task<bool> IsDomainNameAvailableAsync( string domainName, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "domainName" ] = domainName;

            string query = queryString.ToString();

            return GetRequestAsync<bool>( "IsDomainNameAvailable", query, cancellationToken );
        }

        #endregion
    }
}
