using System;
using BrideVik.Web.Interfaces;
using Xunit;

namespace BrideVik.Tests.Contracts
{
    public class WebUtilitiesTests
    {
        [Theory]
        [InlineData("acme.press7", true, "acme", "press7")]
        [InlineData("acme.", false, "acme", "")]
        [InlineData(".press7", false, null, null)]
        [InlineData("acme", false, null, null)]
        public void GetServerNameParts_SplitsDomainAndGatewayAtTheFirstDot(string serverName, bool expected, string domain, string gateway)
        {
            Assert.Equal(expected, WebUtilities.GetServerNameParts(serverName, out var domainName, out var gatewayName));
            Assert.Equal(domain, domainName);
            Assert.Equal(gateway, gatewayName);
        }

        [Fact]
        public void GetServerNameParts_NullName_Throws()
        {
            Assert.Throws<ArgumentNullException>(() => WebUtilities.GetServerNameParts(null, out _, out _));
        }

        [Fact]
        public void OfflineLicenseKey_IsOnlyAcceptedForTheMachineItWasMadeFor()
        {
            var info = new GatewayLicenseInfo { LicenseId = 42, LicenseName = "Standard" };
            var key = WebUtilities.GetGatewayLicenseInfoAsBase64Encrypted(info, "MACHINE-A");

            Assert.Equal(42, WebUtilities.GetGatewayLicenseInfoFromBase64Encrypted(key, "MACHINE-A").LicenseId);
            Assert.Null(WebUtilities.GetGatewayLicenseInfoFromBase64Encrypted(key, "MACHINE-B"));
            Assert.Null(WebUtilities.GetGatewayLicenseInfoFromBase64Encrypted("not a key", "MACHINE-A"));
        }

        [Fact]
        public void HardwareLicenseKey_WithoutValidSignature_IsRefused()
        {
            var key = "<HardwareLicenseInfo />";

            Assert.Null(WebUtilities.GetHardwareLicenseInfoOrNullByLicenseKey(key, null));
            Assert.Null(WebUtilities.GetHardwareLicenseInfoOrNullByLicenseKey(key, Convert.ToBase64String(new byte[256])));
        }

        [Fact]
        public void DelimitStrings_PartsWithSeparatorAndEscapeCharacters_ComeBackUnchanged()
        {
            var parts = new[] { "a,b", "c|d", "", "e" };

            var joined = DelimitStringsUtilities.Join(parts, ',', '|');

            Assert.Equal(parts, DelimitStringsUtilities.Split(joined, ',', '|'));
            Assert.Null(DelimitStringsUtilities.Split(null, ',', '|'));
        }
    }
}
