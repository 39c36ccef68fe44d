/*
 * Sits between the HTTP plumbing of WebServiceClientBase and the concrete endpoint clients. It
 * declares the read, write, data-table and alive operations they implement and supplies shared
 * helpers. Its two exception factories turn a failed call into an EndPointAccessClientException.
 * One inspects an HTTP response to pick out missing routes and JSON mismatches. The other covers
 * calls with no response and passes already-built exceptions through. Both record the full action
 * URL and the request serialized as JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public abstract class EndPointAccessClientBase : WebServiceClientBase, IEndPointAccess, IDataTableEndPointAccess, IAliveChecker
    {
        #region Init

        public EndPointAccessClientBase(CancellationToken cancellationToken,
            string baseAddress, int timeoutMilliseconds, AuthenticationType authenticationType,
            string userName, string password)
            : base(baseAddress, cancellationToken, timeoutMilliseconds, authenticationType, userName, password)
        {
        }

        #endregion

        #region Abstract Members

        public abstract EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request);

        public abstract EndPointOperationResult WriteValues(EndPointWriteValuesRequest request);

        public abstract EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request);

        public abstract bool IsAlive();

        #endregion
        
        #region Methods

        protected static EndPointOperationResult CreateSucceededResult()
        {
            return new EndPointOperationResult() { IsSucceeded = true };
        }

        /// <summary>
        /// Null or empty text is false. Anything else goes through a case-insensitive invariant
        /// comparison, so TRUE and True count but 1 or yes do not.
        /// </summary>
        protected static bool IsTrue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return string.Compare(value, "true", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        protected static string ObjectToJsonString(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Uses JsonMediaTypeFormatter, the formatter type behind PutAsJsonAsync, so the logged
            // body has the same JSON shape as a sent request. Blocks synchronously on the content
            // read.
            var formatter = new JsonMediaTypeFormatter();
            formatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));

            var httpContent = new ObjectContent(obj.GetType(), obj, formatter);

            var contentText = httpContent.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            return contentText;
        }

        protected EndPointAccessClientException CreatEndPointAccessClientException<T>(string action, HttpMethod method, object requestData, HttpResponseMessage response, Exception ex = null)
        {
            // Without a response, the call falls back to the no-response overload and passes ex as
            // its exception.
            if (response == null)
            {
                return CreatEndPointAccessClientException<T>(action, method, requestData, ex);
            }

            

            // EndPointAccessAdapter exception type
            var errorType = EndPointAccessClientErrorType.GeneralError;

            // HTTP response status code
            var statusCode = response.StatusCode;

            // Exception that should be reported at the end
            var exceptionMessage = ex?.Message ?? "Error";

            // Identify special case 'ActionNotFound' where a custom exception message can be sent back.
            if (!response.IsSuccessStatusCode)
            {
                // Only these three statuses mark a reachable server with an unknown route. Any
                // other failing status stays GeneralError, with the message ex?.Message or Error.
                if (response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.NotImplemented ||
                    response.StatusCode == HttpStatusCode.MethodNotAllowed)
                {
                    errorType = EndPointAccessClientErrorType.ActionNotFound;

                    exceptionMessage = "Server is reachable but action not found." +
                                       " Check if the HTTP servers knows the route." +
                                       $" Check the Action name '{action}'. Also verify if the 'Namespace'" +
                                       " parameter (or URL path) is correct which might be required for the route.";
                }
            }

            // Request payload as JSON text
            var bodyRequestData = ObjectToJsonString(requestData);

            // Response text received from the HTTP server
            var responseText = response.Content?.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            // Special case: Legacy Adapter or .Net HTTP handling:
            // Connection can be established - Request could be sent but because of incompatible
            // Response payload with potentially old server versions etc the de-serialization fails
            if (response.IsSuccessStatusCode)
            {
                // A success status means the response itself arrived, so the body is parsed again
                // as T to find out whether deserialization is what failed. If it parses, the
                // message stays the caught exception's own, as with a count mismatch.
                try
                {
                    GetJsonContent<T>(response);
                }
                catch (Exception responseException)
                {
                    exceptionMessage =
                        "Can't convert response into defined JSON structure. " +
                        $"Check the documentation for allowed JSON response: {responseException.Message}";
                }
            }

            // The status code is kept even on success, so a JSON mismatch is reported as, for
            // example, 200 with GeneralError.
            return new EndPointAccessClientException(errorType, statusCode,
                exceptionMessage,
                BuildFullUrl(this.HttpClient.BaseAddress, action), method, bodyRequestData, responseText);
        }

        protected EndPointAccessClientException CreatEndPointAccessClientException<T>(string action, HttpMethod method, object requestData, Exception e)
        {
            // An exception already built inside a nested try is returned as is. It keeps its
            // original classification instead of being relabelled ServerNotReachable.
            var search = e as EndPointAccessClientException;

            if (search != null)
            {
                return search;
            }

            var exceptionMessage =
                $"It seems like the server is not reachable. {e.Message}";

            // No status code is recorded and the response text is fixed, because no HTTP response
            // exists on this path.
            var bodyRequestData = requestData == null ? "<Empty>" : ObjectToJsonString(requestData);
            // Responses that won't contain an HTTP response message because the server simply could not be reached
            var responseText = "<No response>";

            return new EndPointAccessClientException(EndPointAccessClientErrorType.ServerNotReachable, null, 
                exceptionMessage, BuildFullUrl(this.HttpClient.BaseAddress, action), method, bodyRequestData, responseText);
        }

        protected static string BuildFullUrl(Uri baseAddress, string action)
        {
            // Assemble path
            var baseUrl = baseAddress.ToString().TrimEnd('/') + "/";

            // In case the base address doesn't end with "/" the last part is considered as a file name
            // which we simply skip by adding "/"
            var fullUrl = new Uri(new Uri(baseUrl), action).ToString();

            return fullUrl;
        }

        #endregion
    }
}
