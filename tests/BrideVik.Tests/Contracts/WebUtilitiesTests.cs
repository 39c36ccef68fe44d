/*
 * Checks how WebUtilities splits a server name into domain and gateway, maps languages, and
 * rejects null.
 */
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
            // A trailing dot still fills the domain and an empty gateway name but returns false,
            // while a leading dot or no dot leaves both outputs null.
            Assert.Equal(expected, WebUtilities.GetServerNameParts(serverName, out var domainName, out var gatewayName));
            Assert.Equal(domain, domainName);
            Assert.Equal(gateway, gatewayName);
        }

        [Fact]
        public void GetWebLanguage_FallsBackToEnglishForOtherLanguages()
        {
            // An unsupported language id, here "fr", maps to English.
            Assert.Equal(WebLanguage.English, WebUtilities.GetWebLanguage("fr"));
        }

        [Fact]
        public void GetServerNameParts_NullName_Throws()
        {
            // Null is rejected with ArgumentNullException rather than returning false.
            Assert.Throws<ArgumentNullException>(() => WebUtilities.GetServerNameParts(null, out _, out _));
        }
    }
}
