// Stand-in for Microsoft.ServiceBus.TransportClientEndpointBehavior: holds the token provider of a relay
// endpoint; it adds nothing to the WCF runtime because the relay binding never opens.
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Microsoft.ServiceBus
{
    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        public TokenProvider TokenProvider { get; set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
