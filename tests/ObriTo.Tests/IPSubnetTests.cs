using System;
using ObriTo;
using Xunit;

namespace ObriTo.Tests
{
    // Job: log out when this computer's IP is blocked by the account's IP rules (IPSubnet.Contains).
    public class IPSubnetTests
    {
        [Fact]
        public void AddressInsideTheRangeMatchesAndOutsideDoesNot()
        {
            IPSubnet subnet = new IPSubnet("192.168.1.0/24");
            Assert.True(subnet.Contains("192.168.1.77"));
            Assert.False(subnet.Contains("192.168.2.1"));
        }

        [Fact]
        public void PrefixNotOnAByteBoundaryIsHonoured()
        {
            IPSubnet subnet = new IPSubnet("10.0.0.0/12");
            Assert.True(subnet.Contains("10.15.255.255"));
            Assert.False(subnet.Contains("10.16.0.0"));
        }

        [Fact]
        public void IPv6AddressIsNeverInAnIPv4Range()
        {
            Assert.False(new IPSubnet("0.0.0.0/0").Contains("::1"));
        }

        [Fact]
        public void RangeWithoutPrefixIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new IPSubnet("192.168.1.0"));
        }
    }
}
