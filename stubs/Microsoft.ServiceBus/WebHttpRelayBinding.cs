// Stand-in for Microsoft.ServiceBus.WebHttpRelayBinding: carries the settings the host sets, but there is
// no relay to listen on, so building the endpoint's channel listener (ServiceHost.Open) always refuses.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Microsoft.ServiceBus
{
    public class WebHttpRelayBinding : Binding
    {
        public WebHttpRelaySecurity Security { get; } = new WebHttpRelaySecurity();

        public long MaxReceivedMessageSize { get; set; } = 65536;

        public int MaxBufferSize { get; set; } = 65536;

        public long MaxBufferPoolSize { get; set; } = 524288;

        public XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new XmlDictionaryReaderQuotas();

        public override string Scheme => "https";

        public override BindingElementCollection CreateBindingElements()
        {
            throw new CommunicationException("The Service Bus relay is not available on this server.");
        }
    }

    public class WebHttpRelaySecurity
    {
        public RelayClientAuthenticationType RelayClientAuthenticationType { get; set; } = RelayClientAuthenticationType.RelayAccessToken;
    }

    public enum RelayClientAuthenticationType
    {
        RelayAccessToken,
        None
    }
}
