/*
 * Calls the "General" service endpoints through the base class helpers. The three info lookups
 * send the admin name and password as URL-encoded query parameters in a GET and deserialize the
 * JSON reply. The file download and upload instead send a JSON request object by PUT. The download
 * reads the whole response body into memory and hands it back as a stream.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;

using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
    public class GeneralServiceClient : WebServiceClientBase
    {
        public GeneralServiceClient( IWebServiceContext webServiceContext, string alternativeBaseAddress = null ) : base( webServiceContext, alternativeBaseAddress, "General" )
        {

        }

        public GeneralServiceClient( IWebServiceContext webServiceContext, HttpClient testHttpClient ) : base( webServiceContext, testHttpClient, "General" )
        {

        }

        #region GetCurrencyInfosAsync

        public Task<IEnumerable<CurrencyInfo>> GetCurrencyInfosAsync( string adminUserName, string adminUserPassword, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            // nameof yields "adminUserName", so renaming the parameter also renames the key sent
            // to the server.
            queryString[ $"{nameof( adminUserName )}" ] = adminUserName;
            queryString[ $"{nameof( adminUserPassword )}" ] = adminUserPassword;
            string query = queryString.ToString();

            return GetRequestAsync<IEnumerable<CurrencyInfo>>( "GetCurrencyInfos", query, cancellationToken );
        }

        #endregion

        #region GetTaxRuleInfosAsync

        public Task<IEnumerable<TaxRuleInfo>> GetTaxRuleInfosAsync( string adminUserName, string adminUserPassword, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ $"{nameof( adminUserName )}" ] = adminUserName;
            queryString[ $"{nameof( adminUserPassword )}" ] = adminUserPassword;
            string query = queryString.ToString();

            return GetRequestAsync<IEnumerable<TaxRuleInfo>>( "GetTaxRuleInfos", query, cancellationToken );
        }

        #endregion

        #region GetCompanyProfileInfoAsync

        public Task<CompanyProfileInfo> GetCompanyProfileInfoAsync( string adminUserName, string adminUserPassword, CancellationToken cancellationToken )
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString( string.Empty );
            queryString[ $"{nameof( adminUserName )}" ] = adminUserName;
            queryString[ $"{nameof( adminUserPassword )}" ] = adminUserPassword;
            string query = queryString.ToString();

            return GetRequestAsync<CompanyProfileInfo>( "GetCompanyProfileInfo", query, cancellationToken );
        }

        #endregion

        #region DownloadBusinessInformationFileAsync

        /// <summary>
        /// The untyped PUT returns the raw HttpResponseMessage here because the body is file
        /// content, not JSON to deserialize.
        /// </summary>
        public async Task<MemoryStream> DownloadBusinessInformationFileAsync( DownloadBusinessInformationFileRequest request, CancellationToken cancellationToken )
        {
            HttpResponseMessage response = await PutRequestAsync( "DownloadBusinessInformationFile", request, cancellationToken );

            // Reads the full body into memory; the resulting MemoryStream starts at position 0 and
            // is the caller's to dispose.
            byte[] fileContent = await response.Content.ReadAsByteArrayAsync();
            MemoryStream data = new MemoryStream( fileContent );

            return data;
        }

        #endregion

        #region UploadBusinessInformationFileAsync

        public async Task UploadBusinessInformationFileAsync( UploadBusinessInformationFileRequest request, CancellationToken cancellationToken )
        {
            // Success is only the absence of an exception; the returned response is not inspected.
            HttpResponseMessage response = await PutRequestAsync( "UploadBusinessInformationFile", request, cancellationToken );
        }

        #endregion
    }
}
