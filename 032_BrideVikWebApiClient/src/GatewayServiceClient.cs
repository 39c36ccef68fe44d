/*
 * Wraps the gateway endpoints under the "Gateways" route segment, passing every call through the
 * base class helpers. Lookups keyed by names or a certificate thumbprint go out as GET requests
 * with URL-encoded query strings. Adding, login, logout, removal, identity updates and the relay
 * and license queries send a JSON request object by POST or PUT. Typed results are deserialized
 * from the JSON reply, and calls without a result only confirm a success status. Failures arrive
 * as exceptions with the status code and body text.
 */
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using BrideVik.Web.Interfaces;
using BrideVik.Web.Interfaces.Model;

namespace BrideVik.Web.ApiClient
{
    public class GatewayServiceClient : WebServiceClientBase
    {
        public GatewayServiceClient( IWebServiceContext webServiceContext, string alternativeBaseAddress = null ) : base( webServiceContext, alternativeBaseAddress, "Gateways" )
        {

        }

        public GatewayServiceClient( IWebServiceContext webServiceContext, HttpClient testHttpClient ) : base( webServiceContext, testHttpClient, "Gateways" )
        {

        }

        #region AddGateway

        /// <summary>
        /// A POST whose JSON reply is deserialized into the created Gateway.
        /// </summary>
        public async Task<Gateway> AddGatewayAsync( AddGatewayRequest request, CancellationToken cancellationToken )
        {
            return await PostRequestAsync<AddGatewayRequest, Gateway>( "AddGateway", request, cancellationToken );
        }

        #endregion

        #region Login

        public Task<LoginResponse> LoginAsync( LoginRequest request, CancellationToken cancellationToken )
        {
            // Login sends the request in a PUT body and reads back a LoginResponse from the JSON
            // reply.
            return PutRequestAsync<LoginRequest, LoginResponse>( "Login", request, cancellationToken );
        }

        #endregion

        #region Logout

        public Task LogoutAsync( LogoutRequest request, CancellationToken cancellationToken )
        {
            // The untyped overload is used, so the response is discarded and a non-success status
            // is the only failure signal.
            return PutRequestAsync( "Logout", request, cancellationToken );
        }

        #endregion

        #region RemoveGateway

        public Task RemoveGatewayAsync( RemoveGatewayRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "RemoveGateway", request, cancellationToken );
        }

        #endregion

        #region UpdateIdentityInfo

        public Task UpdateIdentityInfoAsync( UpdateIdentityInfoRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "UpdateIdentityInfo", request, cancellationToken );
        }

        #endregion

        #region GetIdentityInfo

        public Task<GatewayIdentityInfo> GetIdentityInfoAsync( string domainName, string gatewayName, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "domainName" ] = domainName;
            queryString[ "gatewayName" ] = gatewayName;

            string query = queryString.ToString();

            return GetRequestAsync<GatewayIdentityInfo>( "GetIdentityInfo", query, cancellationToken );
        }

        #endregion

        #region GetRelayInfo

        /// <summary>
        /// Although it returns data, this call sends its request object in a PUT body rather than a
        /// query string, and deserializes GatewayRelayInfo from the reply.
        /// </summary>
        public Task<GatewayRelayInfo> GetRelayInfoAsync( GetGatewayRelayInfoRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync<GetGatewayRelayInfoRequest, GatewayRelayInfo>( "GetRelayInfo", request, cancellationToken );
        }

        #endregion

        #region GetLicenseInfo

        /// <summary>
        /// Same pattern as the relay lookup: a PUT with a JSON body, deserialized into
        /// GatewayLicenseInfo.
        /// </summary>
        public Task<GatewayLicenseInfo> GetLicenseInfoAsync( GetGatewayLicenseInfoRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync<GetGatewayLicenseInfoRequest, GatewayLicenseInfo>( "GetLicenseInfo", request, cancellationToken );
        }

        #endregion

        #region IsGatewayNameInUse

        /// <summary>
        /// Returns the server's JSON boolean for the domain and gateway name pair.
        /// </summary>
        public Task<bool> IsGatewayNameInUseAsync( string domainName, string gatewayName, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "domainName" ] = domainName;
            queryString[ "gatewayName" ] = gatewayName;

            string query = queryString.ToString();

            return GetRequestAsync<bool>( "IsGatewayNameInUse", query, cancellationToken );
        }

        #endregion

        #region IsReachable

        /// <summary>
        /// All four values, including the password, are URL-encoded into the query string of a
        /// single GET.
        /// </summary>
        public Task<bool> IsReachableAsync( string account, string gateway, string password, string adminUserName, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "account" ] = account;
            queryString[ "gateway" ] = gateway;
            queryString[ "password" ] = password;
            queryString[ "adminUserName" ] = adminUserName;

            string query = queryString.ToString();

            return GetRequestAsync<bool>( "IsReachable", query, cancellationToken );
        }

        #endregion

        #region GetFullyQualifiedGatewayNameByCertificateThumbprint

        /// <summary>
        /// The reply is parsed as JSON, so the name must come back as a quoted JSON string; a bare
        /// text body would fail to deserialize.
        /// </summary>
        public Task<string> GetFullyQualifiedGatewayNameByCertificateThumbprintAsync( string certificateThumbprint, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "certificateThumbprint" ] = certificateThumbprint;

            string query = queryString.ToString();

            return GetRequestAsync<string>( "GetFullyQualifiedGatewayNameByCertificateThumbprint", query, cancellationToken );
        }

        #endregion
    }
}
