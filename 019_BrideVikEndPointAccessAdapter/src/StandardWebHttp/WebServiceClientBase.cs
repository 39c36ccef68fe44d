/*
 * Owns one HttpClient set up for JSON, no caching and optional Basic authentication. It exposes
 * blocking GET, PUT and POST helpers that subclasses call with action names relative to the base
 * address. Every request runs under a lock shared with Dispose and takes a fresh token linking the
 * caller's cancellation token with a timeout. Calls are therefore serialized per instance, and
 * disposal waits for a running request. Static helpers read JSON or text from responses, throwing
 * on failing statuses, and convert passwords to and from SecureString.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public abstract class WebServiceClientBase : IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards HttpClient and m_CombinedTokenSource. The request methods and Dispose all lock
        /// it, so a request never sees the client disposed mid-call.
        /// </summary>
        private object m_DisposeLock = new object();
        private readonly CancellationToken m_CancellationToken;
        private readonly int m_TimeoutMilliseconds;
        /// <summary>
        /// Token source of the latest request; GetCombinedToken replaces it on each call and
        /// Dispose disposes it.
        /// </summary>
        private CancellationTokenSource m_CombinedTokenSource;
        
        #endregion

        #region Init

        protected WebServiceClientBase(
            string baseAddress,
            CancellationToken cancellationToken,
            int timeoutMilliseconds,
            AuthenticationType authenticationType,
            string userName,
            string password)
        {
            this.BaseAddress = baseAddress;
            m_CancellationToken = cancellationToken;
            m_TimeoutMilliseconds = timeoutMilliseconds;

            HttpClient = new HttpClient();
            // Same limit as the CancelAfter in GetCombinedToken. HttpClient rejects a zero or
            // negative timeout other than -1 ms, so timeoutMilliseconds must be positive, or -1
            // for no limit.
            HttpClient.Timeout = new TimeSpan(0, 0, 0, 0, timeoutMilliseconds);

            // No cache
            HttpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {NoCache = true, NoStore = true};

            this.AuthenticationType = authenticationType;
            this.UserName = userName;
            // Kept only as a SecureString. A null, empty or whitespace-only password leaves
            // Password null, which ApplyCustomAuthentication treats as no password.
            this.Password = string.IsNullOrEmpty(password) ? null : ToSecureString(password);

            // baseAddress must be an absolute URI; a relative or null value throws here.
            HttpClient.BaseAddress = new Uri(baseAddress);

            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (authenticationType == AuthenticationType.Basic)
            {
                var authText = UserName;

                if (!string.IsNullOrEmpty(password))
                {
                    // Example: user u and password p give u:p, which is Base64 encoded into the
                    // header. With no password only the user name is encoded, without a colon. The
                    // plain password argument is used, so a whitespace-only password still appears
                    // here.
                    authText = $"{authText}:{password}";
                }

                byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(authText);

                HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            }
        }

        #endregion

        #region Prperties

        public HttpClient HttpClient { get; private set; }
        public string BaseAddress { get; }
        public AuthenticationType AuthenticationType { get; }
        public string UserName { get; }
        public SecureString Password { get; }

        #endregion

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Waits for any request holding the lock, then disposes the token source and the
                // client, swallowing errors from cancelling or disposing. HttpClient is null
                // afterwards, so no request method may be called after Dispose.
                lock (m_DisposeLock)
                {
                    m_CombinedTokenSource?.Dispose();
                    m_CombinedTokenSource = null;

                    if (HttpClient != null)
                    {
                        try
                        {
                            HttpClient.CancelPendingRequests();
                            HttpClient.Dispose();
                            HttpClient = null;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                }
            }
        }

        #endregion

        #region HTTP

        /// <summary>
        /// Does a Get Request
        /// </summary>
        /// <param name="actionName">actionName</param>
        /// <param name="queryString">queryString</param>
        /// <returns></returns>
        protected HttpResponseMessage GetRequest(string actionName, string queryString)
        {
            // Blocks the calling thread on the async call. The lock allows one request at a time
            // per instance, so GetCombinedToken can replace the shared token source without
            // another request using it.
            lock (m_DisposeLock)
            {
                string requestUri;

                // Example: action IsAlive with query a=1 requests IsAlive?a=1. A null or empty
                // query sends just the action name, which is resolved against
                // HttpClient.BaseAddress.
                if (string.IsNullOrEmpty(queryString))
                {
                    requestUri = $"{actionName}";
                }
                else
                {
                    requestUri = $"{actionName}?{queryString}";
                }

                return HttpClient.GetAsync(requestUri, GetCombinedToken()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Does a Put Request
        /// </summary>
        /// <param name="actionName">actionName</param>
        /// <param name="request">Content</param>
        /// <returns></returns>
        public HttpResponseMessage PutRequest<TRequest>(string actionName, TRequest request)
            where TRequest : class
        {
            lock (m_DisposeLock)
            {
                string requestUri = $"{actionName}";

                // Serializes the request through the JSON formatter and sends it to the action
                // route, under the same lock and token rules as GetRequest.
                return HttpClient.PutAsJsonAsync(requestUri, request, GetCombinedToken()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Does a Post or Put Request
        /// </summary>
        /// <param name="actionName">actionName</param>
        /// <param name="jObject">Content</param>
        /// <returns></returns>
        public HttpResponseMessage SetReqest(string actionName, JObject jObject, HttpMethod method)
        {
            lock (m_DisposeLock)
            {
                var requestMessage = $"{actionName}";

                // Sends the JObject text as UTF-8 application/json. Only POST and PUT are
                // accepted; any other method throws NotSupportedException after the content is
                // built.
                var content = new StringContent(jObject.ToString(), System.Text.Encoding.UTF8, "application/json");

                if (method == HttpMethod.Post)
                {
                    return HttpClient.PostAsync(requestMessage, content, GetCombinedToken()).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                if (method == HttpMethod.Put)
                {
                    return HttpClient.PutAsync(requestMessage, content, GetCombinedToken()).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                throw new NotSupportedException();
            }
        }

        public static T GetJsonContent<T>(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                // ReadAsAsync chooses a formatter from the response content type, so the server
                // must answer with a JSON media type for T to deserialize.
                return response.Content.ReadAsAsync<T>().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else
            {
                var exceptionMessage = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Example message: Error Code: NotFound; Message: followed by the body text.
                throw new Exception("Error Code: " + response.StatusCode.ToString() + "; Message: " + exceptionMessage);
            }
            
        }

        public static string GetJsonContentAsString(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                // Returns the body verbatim without JSON decoding, so a JSON string arrives with
                // its quotes.
                return response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            else
            {
                var exceptionMessage = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                throw new Exception("Error Code: " + response.StatusCode.ToString() + "; Message: " + exceptionMessage);
            }
        }

        #endregion

        #region ToStatics

        public static SecureString ToSecureString(string source)
        {
            // Whitespace-only input gives null, just like null or empty input.
            if (string.IsNullOrWhiteSpace(source))
            {
                return null;
            }

            var result = new SecureString();
            foreach (char c in source.ToCharArray())
            {
                result.AppendChar(c);
            }

            return result;
        }

        public static string FromSecureString(SecureString secstrPassword)
        {
            var unmanagedString = IntPtr.Zero;
            try
            {
                // Copies the secret into unmanaged memory to rebuild a managed string.
                // secstrPassword must not be null, which is why ApplyCustomAuthentication checks
                // Password first.
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(secstrPassword);

                return System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Zeroes and frees the unmanaged copy even when the conversion throws.
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        #endregion

        #region Methods

        private CancellationToken GetCombinedToken()
        {
            // Requests run one at a time under the lock, so the previous request is finished here.
            m_CombinedTokenSource?.Dispose();

            // Each request gets a new source linked to the caller's token and cancelled after the
            // timeout, so either the owner's cancellation or the elapsed time aborts the call.
            // Example: a 5000 ms timeout cancels a request still running 5 s after this source was
            // created.
            var test = CancellationTokenSource.CreateLinkedTokenSource(m_CancellationToken);
            test.CancelAfter(m_TimeoutMilliseconds);
            m_CombinedTokenSource = test;

            return test.Token;
        }

        #endregion
    }
}
