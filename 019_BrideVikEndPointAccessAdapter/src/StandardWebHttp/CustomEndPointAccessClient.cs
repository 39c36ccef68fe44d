/*
 * Talks to a custom HTTP endpoint. Each read or write request goes out as a JSON PUT to a route
 * named after the operation, and the alive check is a GET. Every operation first runs
 * ApplyCustomAuthentication, which under Custom authentication rewrites the request into a variant
 * that carries the user and password in the body. Basic authentication needs no such step, because
 * WebServiceClientBase already puts it in the HttpClient headers. Responses are read as JSON and
 * checked against the request. Every failure leaves as an EndPointAccessClientException built by
 * the base class, and exceptions built inside pass through the outer catch unchanged.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    /// <summary>
    /// Holds no fields of its own; connection, authentication and HttpClient state all live in
    /// EndPointAccessClientBase and WebServiceClientBase.
    /// </summary>
    public sealed class CustomEndPointAccessClient : EndPointAccessClientBase
    {
        #region Init

        /// <summary>
        /// customEndPointConfiguration must not be null, since its properties are read as arguments
        /// to the base constructor before this body runs.
        /// </summary>
        public CustomEndPointAccessClient(System.Threading.CancellationToken cancellationToken, string baseAddress, int timeoutMilliseconds,
            CustomEndPointConfiguration customEndPointConfiguration) : base(cancellationToken, 
            baseAddress, timeoutMilliseconds, customEndPointConfiguration.AuthenticationType,
            customEndPointConfiguration.UserName, customEndPointConfiguration.Password)
        {
        }

        #endregion

        #region IEndPointAccess Member

        /// <summary>
        /// PUT request to get the values from the server
        /// </summary>
        /// <param name="request">Request</param>
        /// <returns>Values</returns>
        public override EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            // Modify the request in case Custom User Data is needed
            request = ApplyCustomAuthentication(request);

            // The inner try wraps failures in reading the response together with that response.
            // The outer catch takes transport failures and also receives the exceptions thrown
            // inside. Those are already EndPointAccessClientException, so the base overload
            // returns them unchanged.
            try
            { 
                // Sends the request as a JSON PUT to the ReadValues route relative to the base
                // address, and blocks until a response arrives or the combined cancellation and
                // timeout token fires.
                var resultMessage = PutRequest("ReadValues", request);

                // Result returned from web server
                if (!resultMessage.IsSuccessStatusCode)
                {
                    // A failing status goes through the overload that inspects the response, so
                    // 404, 405 and 501 come out as ActionNotFound.
                    throw CreatEndPointAccessClientException<EndPointReadValuesResult>("ReadValues", HttpMethod.Put, request, resultMessage);
                }

                try
                {
                    var result = new EndPointReadValuesResult();

                    result.Values = GetJsonContent<DataPointValueResult[]>(resultMessage);
                    // The server must return one value per requested data point; a null array on
                    // either side counts as zero. Example: 3 data points and 2 values throw below.
                    // The inner catch wraps this as a GeneralError carrying the count text,
                    // because the body itself still parses as the expected array.
                    var pointCount = request.DataPoints?.Length ?? 0;
                    var valueCount = result.Values?.Length ?? 0;

                    if (pointCount != valueCount)
                    {
                        throw new NotSupportedException($"Wrong number of received values: DataPointsCount={request.DataPoints?.Length}, ValuesCount={result.Values?.Length ?? 0}");
                    }

                    result.Result = CreateSucceededResult();

                    return result;
                }
                catch (Exception responseException)
                {
                    throw CreatEndPointAccessClientException<DataPointValueResult[]>("ReadValues", HttpMethod.Put, request, resultMessage, responseException);
                }
            }
            catch (Exception e)
            {
                throw CreatEndPointAccessClientException<DataPointValueResult[]>("ReadValues", HttpMethod.Put, request, e);
            }
        }

        /// <summary>
        /// PUT request to write the values of the data points
        /// </summary>
        /// <param name="request">Request</param>
        /// <returns>Result of the write operation</returns>
        public override EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            // Modify the request in case Custom User Data is needed
            request = ApplyCustomAuthentication(request);

            try
            {
                var resultMessage = PutRequest("WriteValues", request);

                // Result returned from web server
                if (!resultMessage.IsSuccessStatusCode)
                {
                    throw CreatEndPointAccessClientException<EndPointReadValuesResult>("WriteValues", HttpMethod.Put, request, resultMessage);
                }

                try
                {
                    var valueString = GetJsonContentAsString(resultMessage);

                    var operationResult = new EndPointOperationResult();

                    // The raw body text must equal true in any letter case. A body of false, an
                    // empty body, or true wrapped in quotes or whitespace gives a failed result
                    // instead of an exception.
                    if (!IsTrue(valueString))
                    {
                        operationResult.IsSucceeded = false;
                        operationResult.ErrorMessage = "Write failed";
                    }
                    else
                    {
                        operationResult.IsSucceeded = true;
                    }

                    return operationResult;
                }
                catch (Exception e)
                {
                    throw CreatEndPointAccessClientException<string>("WriteValues", HttpMethod.Put, request, resultMessage, e);
                }
            }
            catch (Exception e)
            {
                throw CreatEndPointAccessClientException<string>("WriteValues", HttpMethod.Put, request, e);
            }
        }

        #endregion

        #region IDataTableEndPointAccess Member

        /// <summary>
        /// PUT request to get the dataTables values from the server
        /// </summary>
        /// <param name="request">Request</param>
        /// <returns>Structured values</returns>
        public override EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            // Modify the request in case Custom User Data is needed
            request = ApplyCustomAuthentication(request);

            try
            {
                var resultMessage = PutRequest("ReadDataTables", request);
                
                // Result returned from web server
                if (!resultMessage.IsSuccessStatusCode)
                {
                    throw CreatEndPointAccessClientException<EndPointReadDataTablesResult>("ReadDataTables", HttpMethod.Put, request, resultMessage);
                }

                try
                {
                    var result = new EndPointReadDataTablesResult();

                    // Collection of EndPointDataTableValueResult
                    result.Values = GetJsonContent<EndPointDataTableValueResult[]>(resultMessage);
                    // Same rule as ReadValues: one table result per requested data point, with a
                    // null array counting as zero.
                    var pointCount = request.DataPoints?.Length ?? 0;
                    var valueCount = result.Values?.Length ?? 0;

                    if (pointCount != valueCount)
                    {
                        throw new NotSupportedException($"Wrong number of received values: DataPointsCount={request.DataPoints?.Length}, ValuesCount={result.Values?.Length ?? 0}");
                    }

                    result.Result = CreateSucceededResult();

                    return result;
                }
                catch (Exception responseException)
                {
                    throw CreatEndPointAccessClientException<EndPointDataTableValueResult[]>("ReadDataTables", HttpMethod.Put, request, resultMessage, responseException);
                }
            }
            catch (Exception e)
            {
                throw CreatEndPointAccessClientException<EndPointDataTableValueResult[]>("ReadDataTables", HttpMethod.Put, request, e);
            }
        }

        #endregion

        #region IAliveChecker Member

        /// <summary>
        /// GET request to check whether the server is alive
        /// </summary>
        public override bool IsAlive()
        {
            try
            {
                // With no query string, the GET goes to the bare IsAlive route and carries no
                // body.
                var resultMessage = GetRequest("IsAlive", null);

                // Result returned from web server
                if (!resultMessage.IsSuccessStatusCode)
                {
                    throw CreatEndPointAccessClientException<EndPointReadDataTablesResult>("IsAlive", HttpMethod.Get, null, resultMessage);
                }

                try
                {
                    // Returns true only when the body reads true, and false for any other
                    // successful body. A failing status or transport error throws instead of
                    // returning false.
                    return IsTrue(GetJsonContentAsString(resultMessage));
                }
                catch (Exception e)
                {
                    throw CreatEndPointAccessClientException<EndPointReadValuesResult>("IsAlive", HttpMethod.Get, null, resultMessage, e);
                }
            }
            catch (Exception e)
            {
                // requestData is null here, so the reported request body is <Empty>.
                throw CreatEndPointAccessClientException<EndPointReadDataTablesResult>("IsAlive", HttpMethod.Get, null, e);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Modifies the request in case Custom User Data is set
        /// </summary>
        /// <typeparam name="T">Type of request</typeparam>
        /// <param name="request">Request</param>
        /// <returns>Modified Request</returns>
        private T ApplyCustomAuthentication<T>(T request)
        {
            // Modify the request in case Custom User Data is needed
            if (AuthenticationType == AuthenticationType.Custom)
            {
                // Serialize request
                var jsonRequest = JsonConvert.SerializeObject(request);

                // Under Custom authentication the request is round-tripped through JSON into the
                // matching Authenticated request type. This copies every serialized property into
                // a new object that implements IAuthentificationData. Other authentication types
                // get the caller's object back untouched.
                IAuthentificationData dataWithAuthentication = null;

                // Deserialize request to a type which contains the authentication
                if (request is EndPointReadValuesRequest)
                {
                    dataWithAuthentication = JsonConvert.DeserializeObject<AuthenticatedEndPointReadValuesRequest>(jsonRequest);
                }
                else if (request is EndPointWriteValuesRequest)
                {
                    dataWithAuthentication = JsonConvert.DeserializeObject<AuthenticatedEndPointWriteValuesRequest>(jsonRequest);
                }
                else if (request is EndPointReadDataTablesRequest)
                {
                    dataWithAuthentication = JsonConvert.DeserializeObject<AuthenticatedEndPointReadDataTablesRequest>(jsonRequest);
                }
                else
                {
                    // Only the three request types are handled. The calls to this method sit
                    // before the try blocks, so this exception, like any JSON failure here,
                    // reaches the caller unwrapped and before any HTTP call.
                    throw new NotSupportedException("Unknown request type");
                }

                // Set the username and password of the EndPoint
                dataWithAuthentication.EndPointUser = UserName;

                // Password is null when the configured password was null, empty or whitespace
                // only; EndPointPassword is then left unset.
                if (Password != null)
                {
                    dataWithAuthentication.EndPointPassword = FromSecureString(Password);
                }

                // The cast succeeds only if the authenticated type is assignable to T. The result
                // is a new instance, so the caller's original request object is not modified.
                return (T)dataWithAuthentication;
            }
            else
            {
                return request;
            }
        }

        #endregion
    }
}
