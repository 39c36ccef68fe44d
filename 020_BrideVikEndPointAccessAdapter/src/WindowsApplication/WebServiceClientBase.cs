/*
 * Sends JSON requests to a web service on behalf of derived clients. GetRequest and PutRequest
 * block on the asynchronous HttpClient calls and hand the response to ReadContent. On a failed
 * status, ReadContent throws HttpRequestException with the status and body text; otherwise it
 * reads the body as the wanted type. One HttpClient serves every request until Dispose; it holds
 * the base address and timeout, and every request uses the cancellation token given to the
 * constructor.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// JSON requests to the library's web service; a failed status throws with the status and
    /// the response text.
    /// </summary>
    public abstract class WebServiceClientBase : IDisposable
    {
        private readonly HttpClient m_HttpClient;
        private readonly CancellationToken m_CancellationToken;

        protected WebServiceClientBase(string baseAddress, CancellationToken cancellationToken, int timeoutMilliseconds)
        {
            m_CancellationToken = cancellationToken;
            // A trailing slash is forced onto the base address so relative action names are
            // appended below its last segment instead of replacing it; without the slash, action
            // "Values" would overwrite a final "api" segment.
            m_HttpClient = new HttpClient
            {
                BaseAddress = new Uri(baseAddress.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds)
            };
            m_HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        protected T GetRequest<T>(string actionName, string queryString)
        {
            // A null or empty query gives the bare action name with no dangling '?'; ("Item",
            // "id=3") gives "Item?id=3".
            var requestUri = string.IsNullOrEmpty(queryString) ? actionName : actionName + "?" + queryString;
            var response = m_HttpClient.GetAsync(requestUri, m_CancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
            return ReadContent<T>(response);
        }

        protected TResponse PutRequest<TRequest, TResponse>(string actionName, TRequest request)
        {
            var response = m_HttpClient.PutAsJsonAsync(actionName, request, m_CancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
            return ReadContent<TResponse>(response);
        }

        public void Dispose()
        {
            m_HttpClient.Dispose();
        }

        private static T ReadContent<T>(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var text = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                throw new HttpRequestException("Error Code: " + response.StatusCode + "; Message: " + text);
            }

            return response.Content.ReadAsAsync<T>().ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
