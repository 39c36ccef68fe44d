/*
 * Checks how StartupParameters reads command-line switches. Switches are given with "/" or "-". A
 * known admin command is stored lowercased and without its prefix, the URL switch takes the next
 * argument as its value, and an unknown switch yields no admin command.
 */
using BrideVik.ApplicationServer.UI;
using Xunit;

namespace BrideVik.Tests.AdminUi
{
    public class StartupParametersTests
    {
        [Fact]
        public void StartParametersAreRead()
        {
            var parameters = new StartupParameters(new[] { "/StartService", "-webserviceurl", "http://127.0.0.1:8080/" });
            Assert.Equal("startservice", parameters.AdminCommand);
            Assert.Equal("http://127.0.0.1:8080/", parameters.WebServiceUrl);

            // The service logon entry starts the tray icon only; an unknown switch gives no admin command.
            parameters = new StartupParameters(new[] { "/nowindow" });
            Assert.True(parameters.NoWindow);
            Assert.False(parameters.IsAppMode);
            Assert.Null(parameters.AdminCommand);
            Assert.Null(new StartupParameters(new[] { "/deleteeverything" }).AdminCommand);
        }
    }
}
