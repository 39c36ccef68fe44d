/*
 * Calls the "Invoices" service endpoints through the base class helpers. Listing, state changes,
 * cancellation and PDF retrieval send a JSON request object in a PUT body. The listing
 * deserializes a collection of invoice infos, while the PDF call returns the raw response bytes as
 * an in-memory stream. Only the payment intent status lookup uses a GET with query parameters.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;

using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
    public class InvoiceServiceClient : WebServiceClientBase
    {
        public InvoiceServiceClient( IWebServiceContext webServiceContext, string alternativeBaseAddress = null ) : base( webServiceContext, alternativeBaseAddress, "Invoices" )
        {

        }

        public InvoiceServiceClient( IWebServiceContext webServiceContext, HttpClient testHttpClient ) : base( webServiceContext, testHttpClient, "Invoices" )
        {

        }

        #region GetInvoiceInfosAsync

        public Task<IEnumerable<InvoiceInfo>> GetInvoiceInfosAsync( GetInvoiceInfosRequest request, CancellationToken cancellationToken )
        {
            // Even the listing goes out as a PUT, carrying its parameters in the JSON body.
            return PutRequestAsync<GetInvoiceInfosRequest, IEnumerable<InvoiceInfo>>( "GetInvoiceInfos", request, cancellationToken );
        }

        #endregion

        #region SetInvoiceStateAsync

        public Task SetInvoiceStateAsync( SetInvoiceStateRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "SetInvoiceState", request, cancellationToken );
        }

        #endregion

        #region GetInvoiceAsPdfAsync

        public async Task<MemoryStream> GetInvoiceAsPdfAsync( GetInvoiceAsPdfRequest request, CancellationToken cancellationToken )
        {
            // Uses the untyped PUT overload so the binary PDF body can be read as bytes instead of
            // being deserialized.
            HttpResponseMessage response = await PutRequestAsync( "GetInvoiceAsPdf", request, cancellationToken );

            byte[] fileContent = await response.Content.ReadAsByteArrayAsync();
            MemoryStream data = new MemoryStream( fileContent );

            return data;
        }

        #endregion

        #region CancelInvoiceAsync

        public Task CancelInvoiceAsync( CancelInvoiceRequest request, CancellationToken cancellationToken )
        {
            return PutRequestAsync( "CancelInvoice", request, cancellationToken );
        }

        #endregion

        public Task<string> GetPaymentIntentStatusAsync( string adminUserName, string password, int invoiceId, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ "adminUserName" ] = adminUserName;
            queryString[ "password" ] = password;
            // Invariant formatting keeps the id culture-independent, e.g. 42 becomes "42".
            queryString[ "invoiceId" ] = invoiceId.ToString( CultureInfo.InvariantCulture );

            string query = queryString.ToString();

            // The status is parsed from JSON, so it must arrive as a quoted JSON string.
            return GetRequestAsync<string>( "GetPaymentIntentStatus", query, cancellationToken );
        }
    }
}
