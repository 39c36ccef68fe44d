using System;
using System.Linq;
using System.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.Tests.Core;
using BrideVik.Web.ApiClient;
using PortalStandIn;
using Xunit;

namespace BrideVik.Tests.Service
{
    /// <summary>
    /// The online login of the configuration service against the portal stand-in, which refuses: the
    /// server is never logged in.
    /// </summary>
    [Collection("CoreServices")]
    public class PortalLoginTests
    {
        public PortalLoginTests(CoreServicesFixture fixture)
        {
        }

        [Fact]
        public void OnlineLoginIsRefusedByThePortalStandIn()
        {
            int port = ServiceHttps.Port;
            string oldAddress = WebServiceClientBase.DefaultBaseAddress;
            using (var portal = new RefusingPortal())
            {
                WebServiceClientBase.DefaultBaseAddress = portal.BaseAddress;
                try
                {
                    var configuration = new WcfConfigurationService();
                    Assert.Equal(portal.BaseAddress + "api/", configuration.GetOnlineServiceApiUrl());
                    Assert.False(configuration.IsOnlineServiceApiReachable());

                    configuration.SetOnlineServerLogin("plant.gw1", "secret", false);
                    // The login runs after the listener restart; before it the state is still that of the start without login data.
                    var waiting = new[] { ServerLoginState.NotLoggedIn, ServerLoginState.MissingLoginData, ServerLoginState.LoginInProcess };
                    ServerLoginState state = configuration.GetServerLoginState();
                    for (int i = 0; i < 100 && waiting.Contains(state); i++)
                    {
                        Thread.Sleep(100);
                        state = configuration.GetServerLoginState();
                    }

                    // The portal refuses; only without a default gateway (no internet) does the login stop before asking it.
                    bool online = CoreServices.ConnectivityManager.IsInternetConnected;
                    Assert.Equal(online ? ServerLoginState.LoginServerError : ServerLoginState.NoInternet, state);
                    Assert.Equal(online, portal.Requests.Contains("PUT /api/Gateways/Login"));
                    Assert.Equal(port, configuration.GetPort());
                }
                finally
                {
                    WebServiceClientBase.DefaultBaseAddress = oldAddress;
                }
            }
        }
    }
}
