using System;
using System.Net;
using System.Net.Http;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    /// <summary>
    /// A failed request to the web end point, with what was sent and what came back, so the
    /// message reported to the runtime tells where it failed.
    /// </summary>
    public sealed class EndPointAccessClientException : Exception
    {
        public EndPointAccessClientException(EndPointAccessClientErrorType errorType, HttpStatusCode? statusCode, string message,
            string url, HttpMethod method, string requestBody, string responseText)
            : base(message)
        {
            ErrorType = errorType;
            StatusCode = statusCode;
            Url = url;
            Method = method;
            RequestBody = requestBody;
            ResponseText = responseText;
        }

        public EndPointAccessClientErrorType ErrorType { get; }
        public HttpStatusCode? StatusCode { get; }
        public string Url { get; }
        public HttpMethod Method { get; }
        public string RequestBody { get; }
        public string ResponseText { get; }

        /// <summary>
        /// The message with error type, method, URL and status code, e.g.
        /// "ActionNotFound: PUT http://host/ReadValues (NotFound): Server is reachable but ...".
        /// </summary>
        public string GetFullMessage()
        {
            var status = StatusCode.HasValue ? " (" + StatusCode.Value + ")" : "";
            return $"{ErrorType}: {Method} {Url}{status}: {Message}";
        }
    }
}
