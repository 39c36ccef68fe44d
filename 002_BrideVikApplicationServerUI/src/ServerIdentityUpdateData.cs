using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// What the server identity panel and the diagnosis diagram show, read in one go.
    /// </summary>
    public sealed class ServerIdentityUpdateData
    {
        public ServerAddressInfo ServerAddressInfo { get; set; }

        public GatewayOperationMode GatewayOperationMode { get; set; }

        public NetworkAdapterInfo NetworkAdapterInfo { get; set; }

        public string MessagingServiceUrl { get; set; }
    }
}
