/*
 * Records bad calls from two loopback addresses. It checks that counts are kept per address, that
 * recorded addresses are still allowed, and that clearing one address leaves the other in place.
 */
using System.Linq;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using Xunit;

namespace BrideVik.Tests.Core
{
    public class SuspiciousIpAddressCollectionTests
    {
        [Fact]
        public void BadCallsAreCountedPerAddressAndClearedOneByOne()
        {
            var collection = new SuspiciousIpAddressCollection();

            collection.RegisterBadCall("127.0.0.1");
            collection.RegisterBadCall("127.0.0.1");
            collection.RegisterBadCall("127.0.0.2");

            // Count is the number of distinct addresses (two), not the number of bad calls
            // (three).
            Assert.Equal(2, collection.Count);
            Assert.Equal(2, collection.Single(a => a.IpAddress == "127.0.0.1").BadCallsCount);
            // Blocking is switched off in SuspiciousIpAddress.IsBlocked: recorded addresses stay allowed.
            Assert.True(collection.IsIpAddressAllowed("127.0.0.1"));

            collection.ClearIpAddress("127.0.0.1");
            Assert.Equal(new[] { "127.0.0.2" }, collection.Select(a => a.IpAddress));
        }
    }
}
