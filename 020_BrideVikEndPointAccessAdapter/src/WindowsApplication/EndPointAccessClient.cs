using System;
using System.Net.Http.Headers;
using System.Threading;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication
{
    /// <summary>
    /// Provides access to the application using web service requests.
    /// </summary>
    public sealed class EndPointAccessClient : WebServiceClientBase, IEndPointAccess, IWindowsApplicationAdapterInterfaceVersion, IDataTableEndPointAccess
    {
        /// <summary>
        /// Initializes an instance of this type.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <param name="baseAddress">The base address of the service.</param>
        /// <param name="timeoutMilliseconds">Timeout in milliseconds.</param>
        public EndPointAccessClient(CancellationToken cancellationToken, String baseAddress, int timeoutMilliseconds)
            : base(baseAddress, cancellationToken, timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Reads online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>The result of the request.</returns>
        public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
        {
            // Reads go through PutRequest with the request object as payload, the same way as
            // WriteValues. Only the version and name queries use GetRequest, with no payload.
            return PutRequest<EndPointReadValuesRequest, EndPointReadValuesResult>("ReadValues", request);
        }

        /// <summary>
        /// Writes online values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>The result of the operation.</returns>
        public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
        {
            return PutRequest<EndPointWriteValuesRequest, EndPointOperationResult>("WriteValues", request);
        }

        /// <summary>
        /// Reads data table values.
        /// </summary>
        /// <param name="request">A request.</param>
        /// <returns>The result of the request.</returns>
        public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
        {
            return PutRequest<EndPointReadDataTablesRequest, EndPointReadDataTablesResult>("ReadDataTables", request);
        }

        /// <summary>
        /// Gets the interface version of the library inside the application.
        /// </summary>
        /// <returns>The interface version.</returns>
        public string GetInterfaceVersion()
        {
            // TestConnection passes this string to Version.Parse, so it must have the form
            // "major.minor[.build[.revision]]". Any other text makes the connection test fail.
            return GetRequest<string>("GetInterfaceVersion", null);
        }

        /// <summary>
        /// Gets the version of the library inside the application.
        /// </summary>
        /// <returns>The library version.</returns>
        public string GetLibraryVersion()
        {
            return GetRequest<string>("GetLibraryVersion", null);
        }

        /// <summary>
        /// Gets the name of the channel used by the application.
        /// </summary>
        /// <returns>The name.</returns>
        public string GetChannelName()
        {
            return GetRequest<string>("GetChannelName", null);
        }
    }
}
