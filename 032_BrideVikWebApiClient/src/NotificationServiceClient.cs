using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.ApiClient
{
	/// <summary>
	/// Web service client for the notification service of the portal web server
	/// </summary>
	public class NotificationServiceClient : WebServiceClientBase
	{
		/// <summary>
		/// Constructor which takes the name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="alternativeBaseAddress">The name of the alternative base address to be used for the standard connection to the BrideVik back-end web server.
		/// This optional parameter should only be passed when testing with a different test instance than the main instance.</param>
		public NotificationServiceClient(IWebServiceContext webServiceContext,string alternativeBaseAddress = null)
			: base(webServiceContext,alternativeBaseAddress,"Notifications")
		{
		}

		/// <summary>
		/// Constructor which takes an HttpClient for testing purposes.
		/// </summary>
		/// <param name="webServiceContext">Web serivce context with notifier.</param>
		/// <param name="testHttpClient">HttpClient for testing purposes</param>
		public NotificationServiceClient(IWebServiceContext webServiceContext,HttpClient testHttpClient)
			: base(webServiceContext,testHttpClient,"Notifications")
		{ }

		/// <summary>
		/// Sends a notification e.g. to the license administration
		/// </summary>
		/// <param name="request">request object</param>
		/// <param name="cancellationToken">cancellation token for tasks</param>
		public Task<SendNotificationResult> SendNotificationAsync(SendNotificationRequest request, CancellationToken cancellationToken)
		{
			// This is sent with POST, and the server's answer is returned as a
			// SendNotificationResult, which the caller reads for the outcome of the send.
			return PostRequestAsync<SendNotificationRequest,SendNotificationResult>("SendNotification", request, cancellationToken);
		}

	}
}
