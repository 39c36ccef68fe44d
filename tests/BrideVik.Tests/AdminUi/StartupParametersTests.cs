using System.Collections.Generic;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.UI;
using BrideVik.ApplicationServer.UI.CommunicationPartners;
using Xunit;

namespace BrideVik.Tests.AdminUi
{
    public class StartupParametersTests
    {
        [Fact]
        public void ServiceLogonEntryStartsTrayIconOnly()
        {
            var parameters = new StartupParameters(new[] { "/nowindow" });

            Assert.True(parameters.NoWindow);
            Assert.False(parameters.IsAppMode);
            Assert.Null(parameters.AdminCommand);
        }

        [Fact]
        public void AdminCommandAndWebServiceUrlAreRead()
        {
            var parameters = new StartupParameters(new[] { "/StartService", "-webserviceurl", "http://127.0.0.1:8080/" });

            Assert.Equal("startservice", parameters.AdminCommand);
            Assert.Equal("http://127.0.0.1:8080/", parameters.WebServiceUrl);
        }

        [Fact]
        public void UnknownSwitchGivesNoAdminCommand()
        {
            Assert.Null(new StartupParameters(new[] { "/deleteeverything" }).AdminCommand);
        }

        [Fact]
        public void DiagnosisFailsWhenOneCheckedPartnerIsDown()
        {
            var states = new CommunicationPartnerStates
            {
                Gateway = new CommunicationPartnerState<bool>(true, null),
                OnlineService = null
            };
            Assert.True(states.IsSucceeded);

            states.EndPoints.Add(new KeyValuePair<ConfigurationEndPoint, CommunicationPartnerState<bool>>(
                new ConfigurationEndPoint { Name = "Plc1" }, new CommunicationPartnerState<bool>(false, "timeout")));
            Assert.False(states.IsSucceeded);
        }
    }
}
