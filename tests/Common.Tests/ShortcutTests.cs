using RemotePCShortcut;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// RemotePCShortcut.exe's reading of the argument that the suite's desktop .lnk files carry.
    /// </summary>
    public class ShortcutTests
    {
        [Fact]
        public void RemoteSessionLinkGivesEveryField()
        {
            // As ShortcutFeatureMethods.PrepareDesktopShortCutArguments writes it.
            ShortcutArguments request = ShortcutArguments.Parse("M-1001|\"Office PC\"|user-topic|host-topic|RA");

            Assert.Equal("M-1001", request.MachineId);
            Assert.Equal("Office PC", request.HostName);
            Assert.Equal("user-topic", request.ProxyTopic);
            Assert.Equal("host-topic", request.HostProxyTopic);
            Assert.Equal("RA", request.ConnectionType);
        }

        [Fact]
        public void OldHostNameLinkHasNoMachineId()
        {
            ShortcutArguments request = ShortcutArguments.Parse("Office PC");

            Assert.Equal("Office PC", request.HostName);
            Assert.Equal(string.Empty, request.MachineId);
            Assert.Equal("RA", request.ConnectionType);
        }

        [Fact]
        public void EmptyArgumentGivesNoRequest()
        {
            Assert.Null(ShortcutArguments.Parse(" "));
        }
    }
}
