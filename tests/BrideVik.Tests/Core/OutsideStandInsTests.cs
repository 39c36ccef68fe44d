using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ServiceBus;
using Open.Nat;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class OutsideStandInsTests
    {
        [Fact]
        public async Task UpnpDiscoveryWithoutRouterEndsWithNatDeviceNotFound()
        {
            using (var cts = new CancellationTokenSource(1500))
            {
                await Assert.ThrowsAsync<NatDeviceNotFoundException>(() => new NatDiscoverer().DiscoverDeviceAsync(PortMapper.Upnp, cts));
            }
        }

        [Fact]
        public void RelayEndpointNeverOpens()
        {
            var uri = new Uri("https://127.0.0.1/relay");
            var host = new WebServiceHost(typeof(PingService), uri);
            host.AddServiceEndpoint(typeof(IPingService), new WebHttpRelayBinding(), uri);
            Assert.ThrowsAny<CommunicationException>(() => host.Open());
        }

        [ServiceContract]
        public interface IPingService
        {
            [OperationContract, WebGet]
            bool IsAlive();
        }

        public class PingService : IPingService
        {
            public bool IsAlive() => true;
        }
    }
}
