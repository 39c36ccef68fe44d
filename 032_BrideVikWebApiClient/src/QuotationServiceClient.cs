using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using BrideVik.Web.Interfaces;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace BrideVik.Web.ApiClient
{
	/// <summary>
	/// Web service client for the quotation service of the portal web server
	/// </summary>
	public class QuotationServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public QuotationServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"Quotations")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public QuotationServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"Quotations")
		{ }

		/// <summary>
		/// Returns the infos for all quotations which have been created.
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<IEnumerable<QuotationInfo>> GetQuotationInfosAsync(GetQuotationInfosRequest request, CancellationToken cancellationToken)
		{
			// This is a read sent as PUT; the request object carries whatever selects the
			// quotations.
			return PutRequestAsync<GetQuotationInfosRequest,IEnumerable<QuotationInfo>>("GetQuotationInfos", request, cancellationToken);
		}

		/// <summary>
		/// Adds a new quotation
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>The ID of the newly added quotation</returns>
		public Task<int> AddQuotationAsync(AddQuotationRequest request, CancellationToken cancellationToken)
		{
			// Only the ID of the new quotation comes back, not the quotation itself.
			return PostRequestAsync<AddQuotationRequest,int>("AddQuotation",request,cancellationToken);
		}

		/// <summary>
		/// Gets a quotation as a pdf file
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		/// <returns>A memory stream containing the pdf file</returns>
		public async Task<MemoryStream> GetQuotationAsPdfAsync(GetQuotationAsPdfRequest request, CancellationToken cancellationToken)
		{
			// The untyped PutRequestAsync returns the raw response, since the PDF body is read as
			// bytes rather than deserialised.
			var httpResponseMessage = await PutRequestAsync("GetQuotationAsPdf", request, cancellationToken);

			// The whole PDF is read into memory before the stream is built. The returned stream
			// starts at position 0, its length equals the body size, it cannot grow, and the
			// caller owns it and must dispose it.
			return new MemoryStream(await httpResponseMessage.Content.ReadAsByteArrayAsync());
		}
	}
}
