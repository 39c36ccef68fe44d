using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAdapter
{
    /// <summary>
    /// Provides methods to connect to end point adapters and to check their connections.
    /// </summary>
    public static class ConnectionUtilities
    {

        /// <summary>
        /// Executes a pseudo connection to a device and validates the required authorization levels.
        /// Therefore the connect attempt is combined with a validation of the availability of <see cref="IEndPointAdapterAccessConnectionTest"/>.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="address">The address.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The result.</returns>
        public static ExtendedResult CheckConnection(IEndPointAccessAdapter adapter, string address, IEnumerable<OnlineNamedParameter> parameters)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // Starts as success so an adapter without the test service passes on the connect step
            // alone.
            var result = new EndPointOperationResult { IsSucceeded = true };

            // First validate the connection itself.
            ExtendedResult conRes = TryConnect(adapter, address, parameters, true);
            if (!conRes.IsSucceeded)
            {
                // Returns without calling Disconnect, since the connect step did not succeed.
                return conRes;
            }

            // Now executed additional validation
            var iTest = SharedUtilities.GetServiceOfObjectOrNull<IEndPointAdapterAccessConnectionTest>(adapter);
            if (iTest != null)
            {
                try
                {
                    var testRequest = new EndPointConnectionTestRequest { LanguageId = "en-us" };
                    var testResult = iTest.TestConnection(testRequest);
                    // A null test result counts as a failure, reported with the fixed text "Test
                    // failed".
                    if (testResult == null || !testResult.IsSucceeded)
                    {
                        result = new EndPointOperationResult { IsSucceeded = false, ErrorMessage = testResult?.ResultText ?? "Test failed" };
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the test is turned into a failed result so that Disconnect
                    // below still runs.
                    result = new EndPointOperationResult { IsSucceeded = false, ErrorMessage = ex.Message };
                }
            }

            // Called on both the success and failed-test paths; an exception here is not caught
            // and reaches the caller.
            adapter.Disconnect();

            return new ExtendedResult(result.ErrorMessage, result.IsSucceeded);
        }


        /// <summary>
        /// Tries to connect with a end point adapter.
        /// Publish connection is not used.
        /// </summary>
        /// <param name="adapter">The end point adapter.</param>
        /// <param name="address">The address.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="areParametersEncryted">Whether the parameters are encrypted. If not they remain unchanged. Otherwise they are decrypted.</param>
        /// <returns>The result.</returns>
        public static ExtendedResult TryConnect(IEndPointAccessAdapter adapter, string address, IEnumerable<OnlineNamedParameter> parameters, bool areParametersEncryted)
        {
            if (adapter == null)
            {
                return new ExtendedResult("Adapter not set", false);
            }

            try
            {
                if (areParametersEncryted)
                {
                    // ToArray materialises the decrypted sequence once, so Initialize receives a
                    // fixed array rather than a lazy query.
                    parameters = EndPointAdapterServiceUtilities.Decrypt(parameters).ToArray();
                }

                adapter.Initialize(address, parameters);
                
                var result = adapter.Connect();
                if (!result.IsSucceeded)
                {
                    return new ExtendedResult(result.ErrorMessage, false);
                }

                return ExtendedResult.Success;
            }
            catch (Exception ex)
            {
                // Failures in decryption, Initialize or Connect all come back as a failed result
                // carrying the exception message instead of throwing.
                return new ExtendedResult(ex.Message, false);
            }
        }

    }
}
