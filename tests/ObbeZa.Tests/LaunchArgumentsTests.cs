using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObbeZa;
using Xunit;

namespace ObbeZa.Tests
{
    public class LaunchArgumentsTests
    {
        private static string Enc(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        // The argument list as GalviRio's GetFTCommandLineParameters builds it for a non-LAN classic transfer.
        private static string[] SuiteArgs(params string[] extra)
        {
            return new[] { Enc("10.1.2.3"), Enc("0"), Enc("0"), Enc("4"), Enc("user@example.com"), Enc("MID-42"),
                Enc("Desk PC"), "hostkeytoken", Enc("7.6.50"), Enc("broker.example.com"), Enc("Desk PC"), "AT-token" }
                .Concat(extra).ToArray();
        }

        [Fact]
        public void The_suite_launch_arguments_are_read_by_position()
        {
            LaunchArguments a = LaunchArguments.Parse(SuiteArgs(Enc("DOMAIN\\bob"), Enc("p w")));

            Assert.Equal("10.1.2.3", a.HostIP);
            Assert.Equal(4, a.ConnType);
            Assert.Equal("user@example.com", a.UserName);
            Assert.Equal("MID-42", a.HostMachineID);
            Assert.Equal("Desk PC", a.HostDescription);
            Assert.Equal("7.6.50", a.HostVersion);
            Assert.Equal("broker.example.com", a.Broker);
            Assert.Equal("Desk PC", a.ProxyTopic);
            Assert.Equal("AT-token", a.AccessToken);
            Assert.Equal("DOMAIN\\bob", a.HostOSUser);
            Assert.Equal("p w", a.HostOSPass);
        }

        [Fact]
        public void Without_the_optional_credentials_they_stay_empty_and_a_short_or_garbled_list_is_refused()
        {
            LaunchArguments a = LaunchArguments.Parse(SuiteArgs());
            Assert.Equal(string.Empty, a.HostOSUser);
            Assert.Equal(string.Empty, a.HostOSPass);

            Assert.Null(LaunchArguments.Parse(SuiteArgs().Take(11).ToArray()));
            string[] garbled = SuiteArgs();
            garbled[3] = "not*base64";
            Assert.Null(LaunchArguments.Parse(garbled));
        }

        [Fact]
        public void Host_OS_and_Unicode_name_are_read_where_each_launcher_writes_them()
        {
            // GalviRio: HostOS under the name and the machine id, UnicodeHD only under the Base64 name.
            string[] args = SuiteArgs();
            args[6] = Enc("Büro PC");
            LaunchArguments a = LaunchArguments.Parse(args);
            string b64 = Enc("Büro PC");
            var ini = new Dictionary<string, string> { { b64 + "/HostOS", "2" }, { "MID-42/HostOS", "2" }, { b64 + "/UnicodeHD", "1" } };
            a.ReadHostSettings((key, section) => ini.TryGetValue(section + "/" + key, out string v) ? v : "");
            Assert.Equal("2", a.HostOS);
            Assert.True(a.UnicodeHostName);

            // ObriTo's Flag5 branch: HostOS only under the name (a plain name stays as it is), UnicodeHD under the id.
            a = LaunchArguments.Parse(SuiteArgs());
            ini = new Dictionary<string, string> { { "Desk PC/HostOS", "6" }, { "MID-42/UnicodeHD", "1" } };
            a.ReadHostSettings((key, section) => ini.TryGetValue(section + "/" + key, out string v) ? v : "");
            Assert.Equal("6", a.HostOS);
            Assert.True(a.UnicodeHostName);
        }
    }
}
