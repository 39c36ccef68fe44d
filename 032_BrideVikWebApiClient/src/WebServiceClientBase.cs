/*
 * Provides the shared HTTP plumbing for every service client: one HttpClient per instance, routes
 * of the form api/{BaseNamespace}/{actionName}, and JSON in both directions via Newtonsoft.Json.
 * GET calls append a caller-built query string, while POST and PUT calls serialize a request
 * object as UTF-8 JSON. On a success status each helper returns either the deserialized result or
 * the raw response; otherwise it reads the error body and throws. Derived classes choose the route
 * segment in their constructor. Dispose cancels outstanding requests and releases the HttpClient,
 * after which the helpers can no longer send requests.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
    public abstract class WebServiceClientBase : IDisposable
    {
        /// <summary>
        /// Read only by the first constructor, so changing this static field affects only clients
        /// created afterwards.
        /// </summary>
        public static string DefaultBaseAddress = "https://service-portal.example/";

        /// <summary>
        /// Set to null by Dispose; every request helper dereferences it, so calls made after
        /// disposal fail.
        /// </summary>
        protected HttpClient HttpClient { get; private set; }
        public IWebServiceContext WebServiceContext { get; private set; }

        public string BaseNamespace { get; private set; }
        /// <summary>
        /// Stays null under the test constructor, which takes its address from the supplied
        /// HttpClient instead.
        /// </summary>
        public string BaseAddress { get; private set; }

        protected WebServiceClientBase( IWebServiceContext webServiceContext, string alternativeBaseAddress, string baseNamespace )
        {
            if ( webServiceContext == null )
            {
                throw new ArgumentNullException( nameof( webServiceContext ) );
            }

            // Both null and an empty string fall back to DefaultBaseAddress; any other value is
            // used unchanged.
            string baseAddress = alternativeBaseAddress;
            if ( string.IsNullOrEmpty( alternativeBaseAddress ) )
            {
                baseAddress = DefaultBaseAddress;
            }

            BaseAddress = baseAddress;
            BaseNamespace = baseNamespace;

            WebServiceContext = webServiceContext;

            // UseDefaultCredentials answers authentication challenges with the current process
            // user's credentials, and UseProxy routes requests through the system proxy.
            HttpClientHandler handler = new HttpClientHandler
            {
                UseProxy = true,
                UseDefaultCredentials = true
            };

            HttpClient = new HttpClient( handler );
            // Relative request paths are resolved against this URI by standard URI rules, so a
            // base path not ending in a slash has its last segment replaced rather than extended.
            HttpClient.BaseAddress = new Uri( baseAddress );
            // Every request made through this client advertises that it accepts JSON.
            HttpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );
        }

        protected WebServiceClientBase( IWebServiceContext webServiceContext, HttpClient testHttpClient, string baseNamespace )
        {
            if ( webServiceContext == null )
            {
                throw new ArgumentNullException( nameof( webServiceContext ) );
            }

            BaseNamespace = baseNamespace;

            WebServiceContext = webServiceContext;

            // The supplied client is used as is, including its BaseAddress; a null client fails on
            // the next line with a NullReferenceException.
            HttpClient = testHttpClient;
            HttpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );
        }

        #region Dispose

        /// <summary>
        /// The class declares no finalizer, so cleanup only happens through this explicit call.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
        }

        protected virtual void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( HttpClient != null )
                {
                    try
                    {
                        // Cancels in-flight requests before disposal; any exception is swallowed
                        // so the disposal step below still runs.
                        HttpClient.CancelPendingRequests();
                    }
                    catch ( Exception )
                    {
                        // ignore
                    }

                    try
                    {
                        HttpClient.Dispose();
                        // Clearing the reference makes a second Dispose skip this block; if
                        // Dispose itself throws, the reference is kept.
                        HttpClient = null;
                    }
                    catch ( Exception )
                    {

                    }
                }
            }
        }

        #endregion

        #region GetRequestAsync

        protected async Task<T> GetRequestAsync<T>( string actionName, string queryString, CancellationToken cancellationToken )
        {
            // For example, BaseNamespace "Gateways", action "IsReachable" and query
            // "account=a&gateway=g" give api/Gateways/IsReachable?account=a&gateway=g; the query
            // must already be URL-encoded.
            string relativePath = $"api/{BaseNamespace}/{actionName}?{queryString}";
            HttpResponseMessage response = await HttpClient.GetAsync( relativePath, cancellationToken );

            // Any 2xx status counts as success, and the body is then parsed as JSON into T.
            if ( response.IsSuccessStatusCode )
            {
                string content = await response.Content.ReadAsStringAsync();
                T resultObject = JsonConvert.DeserializeObject<T>( content );

                return resultObject;
            }

            // The error body is read as text and folded into a general Exception, e.g. "Error
            // Code: NotFound; Message: ..." for a 404.
            string responseMessage = await response.Content.ReadAsStringAsync();
            throw new Exception( $"Error Code: {response.StatusCode}; Message: {responseMessage}" );
        }

        #endregion

        #region PostRequestAsync

        /// <summary>
        /// Returns the response itself on success so callers can read non-JSON content; the caller
        /// then owns it.
        /// </summary>
        protected async Task<HttpResponseMessage> PostRequestAsync<TRequest>( string actionName, TRequest request, CancellationToken cancellationToken ) where TRequest : class
        {
            string relativePath = $"api/{BaseNamespace}/{actionName}";
            StringContent requestContent = new StringContent( JsonConvert.SerializeObject( request ), Encoding.UTF8, "application/json" );
            HttpResponseMessage response = await HttpClient.PostAsync( relativePath, requestContent, cancellationToken );
            
            if ( response.IsSuccessStatusCode )
            {
                return response;
            }

            string responseMessage = await response.Content.ReadAsStringAsync();
            throw new Exception( $"Error Code: {response.StatusCode}; Message: {responseMessage}" );
        }

        /// <summary>
        /// Same route and serialization as the untyped overload, but the success body is
        /// deserialized into TResponse.
        /// </summary>
        protected async Task<TResponse> PostRequestAsync<TRequest, TResponse>( string actionName, TRequest request, CancellationToken cancellationToken )
        {
            string relativePath = $"api/{BaseNamespace}/{actionName}";
            StringContent requestContent = new StringContent( JsonConvert.SerializeObject( request ), Encoding.UTF8, "application/json" );
            HttpResponseMessage response = await HttpClient.PostAsync( relativePath, requestContent, cancellationToken );

            if ( response.IsSuccessStatusCode )
            {
                TResponse resultObject = JsonConvert.DeserializeObject<TResponse>( await response.Content.ReadAsStringAsync() );
                return resultObject;
            }

            string responseMessage = await response.Content.ReadAsStringAsync();
            throw new Exception( $"Error Code: {response.StatusCode}; Message: {responseMessage}" );
        }

        #endregion

        #region PutRequestAsync

        /// <summary>
        /// The request object is serialized to UTF-8 JSON; a null request becomes the JSON literal
        /// null.
        /// </summary>
        protected async Task<HttpResponseMessage> PutRequestAsync<TRequest>( string actionName, TRequest request, CancellationToken cancellationToken ) where TRequest : class
        {
            string relativePath = $"api/{BaseNamespace}/{actionName}";
            StringContent requestContent = new StringContent( JsonConvert.SerializeObject( request ), Encoding.UTF8, "application/json" );

            HttpResponseMessage response = await HttpClient.PutAsync( relativePath, requestContent, cancellationToken );

            if ( response.IsSuccessStatusCode )
            {
                return response;
            }

            string responseMessage = await response.Content.ReadAsStringAsync();
            throw new Exception( $"Error Code: {response.StatusCode}; Message: {responseMessage}" );
        }

        /// <summary>
        /// Serves endpoints that take a body and return data, such as login and the invoice
        /// listing; the success body is deserialized into TResponse.
        /// </summary>
        protected async Task<TResponse> PutRequestAsync<TRequest, TResponse>( string actionName, TRequest request, CancellationToken cancellationToken ) where TRequest : class
        {
            string relativePath = $"api/{BaseNamespace}/{actionName}";
            StringContent requestContent = new StringContent( JsonConvert.SerializeObject( request ), Encoding.UTF8, "application/json" );
            HttpResponseMessage response = await HttpClient.PutAsync( relativePath, requestContent, cancellationToken );

            if ( response.IsSuccessStatusCode )
            {
                TResponse resultObject = JsonConvert.DeserializeObject<TResponse>( await response.Content.ReadAsStringAsync() );
                return resultObject;
            }

            string responseMessage = await response.Content.ReadAsStringAsync();
            throw new Exception( $"Error Code: {response.StatusCode}; Message: {responseMessage}" );
        }

        #endregion
    }
}
