using BrideVik.Admin;
using BrideVik.ApplicationServer.Interfaces;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class AdminUtilitiesTests
    {
        [Theory]
        [InlineData("-s", true)]
        [InlineData("/install", true)]
        [InlineData("s", false)]
        public void OnlyDashOrSlashArgumentsAreSwitchCommands(string argument, bool expected)
        {
            Assert.Equal(expected, AdminUtilities.IsSwitchCommand(new[] { argument }));
            Assert.False(AdminUtilities.IsSwitchCommand(new string[0]));
        }

        [Fact]
        public void ServiceAccountNamesAreSplitBuiltAndCompared()
        {
            WindowsServiceLoginUtilitites.GetUserNameParts(@"CONTOSO\operator", out var domain, out var user);
            Assert.Equal("CONTOSO", domain);
            Assert.Equal("operator", user);

            WindowsServiceLoginUtilitites.GetUserNameParts("operator", out domain, out user);
            Assert.Equal(@".\operator", WindowsServiceLoginUtilitites.BuildServiceUserName(domain, user));

            var local = new ServiceAccountSettings { ServiceAccountType = ServiceAccountType.UserOfDomain, Domain = ".", UserName = "Operator" };
            var sameLocal = new ServiceAccountSettings { ServiceAccountType = ServiceAccountType.UserOfDomain, Domain = null, UserName = "operator" };
            var system = new ServiceAccountSettings { ServiceAccountType = ServiceAccountType.LocalSystem };
            Assert.True(WindowsServiceLoginUtilitites.AreAccountsEqual(local, sameLocal));
            Assert.False(WindowsServiceLoginUtilitites.AreAccountsEqual(local, system));
        }

        [Fact]
        public void WrongWindowsCredentialsAreRefused()
        {
            // No Windows logon here (or a wrong password on Windows): the check refuses instead of throwing.
            Assert.False(WindowsServiceLoginUtilitites.IsPasswordOkay(".", "no-such-user", "wrong"));
        }
    }
}
