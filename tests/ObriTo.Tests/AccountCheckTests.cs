using Xunit;

namespace ObriTo.Tests
{
    // Jobs: the free plan's host limit (ServerCommunicator.HasMaxHostReached, which the auto
    // sign-in and a refused enable ask) and the result of enabling this computer
    // (CheckIfThisHostCanBeEnabled), whose 3 the paid plan's rule takes as an enable.
    public class AccountCheckTests
    {
        private const string Self = "AA11_SELF";

        private static string Hosts(params string[] idAndStatus)
        {
            string list = string.Empty;
            for (int i = 0; i < idAndStatus.Length; i += 2)
                list += (list.Length > 0 ? "," : "") + "{\"machine_id\":\"" + idAndStatus[i] + "\",\"host_status\":\"" + idAndStatus[i + 1] + "\"}";
            return "{\"type\":\"hostlist\",\"requested_user\":\"t\",\"host_details\":[" + list + "]}";
        }

        [Fact]
        public void FreeAccountReachesItsLimitWithItsOtherComputersOnlineOnly()
        {
            string one = "SUCCESS&NUMHOSTSALLOWED=1";
            // Another computer online or in session takes the one computer allowed; this one does not.
            Assert.True(ServerCommunicator.IsMaxHostCountReached("Free User", "1", one, Hosts(Self, "1", "BB22", "1"), Self));
            Assert.True(ServerCommunicator.IsMaxHostCountReached("Free User", "1", one, Hosts("BB22", "2"), Self));
            Assert.False(ServerCommunicator.IsMaxHostCountReached("Free User", "1", one, Hosts(Self, "1", "BB22", "0"), Self));
            Assert.False(ServerCommunicator.IsMaxHostCountReached("Free User", "1", "SUCCESS&NUMHOSTSALLOWED=2", Hosts("BB22", "1"), Self));
            // Only a free account of type 1 is limited.
            Assert.False(ServerCommunicator.IsMaxHostCountReached("Paid User", "1", one, Hosts("BB22", "1", "CC33", "1"), Self));
            Assert.False(ServerCommunicator.IsMaxHostCountReached("Free User", "2", one, Hosts("BB22", "1", "CC33", "1"), Self));
        }

        [Fact]
        public void RefusedOrMissingCountKeepsTheOneComputerLimit()
        {
            Assert.True(ServerCommunicator.IsMaxHostCountReached("Free User", "1", "ERROR=INVALID_TOKEN&NUMHOSTSALLOWED=5", Hosts("BB22", "1"), Self));
            Assert.True(ServerCommunicator.IsMaxHostCountReached("Free User", "1", string.Empty, Hosts("BB22", "1"), Self));
            Assert.False(ServerCommunicator.IsMaxHostCountReached("Free User", "1", "ERROR=NO_HOSTS_FOUND&NUMHOSTSALLOWED=2", Hosts("BB22", "1"), Self));
        }

        private static int Enable(string answer, bool hostLimit, out string token, out string topic)
        {
            string message = string.Empty;
            token = topic = null;
            return ServerCommunicator.ReadEnableAnswer(answer, () => hostLimit, ref message, ref token, ref topic);
        }

        [Fact]
        public void EnableAnswerGivesThreeOnlyForTheHostLimit()
        {
            string token, topic;
            Assert.Equal(1, Enable("{\"status\":\"OK\",\"code\":200,\"message\":\"{\\\"error\\\":0,\\\"access_token\\\":\\\"T1\\\",\\\"proxy_topic\\\":\\\"P1\\\"}\"}", false, out token, out topic));
            Assert.Equal("T1", token);
            Assert.Equal("P1", topic);

            string refused = "{\"status\":\"UNAUTHORIZED\",\"code\":401,\"errors\":[{\"description\":\"Invalid token\"}]}";
            Assert.Equal(0, Enable(refused, false, out token, out topic));
            Assert.Equal(3, Enable(refused, true, out token, out topic));
            Assert.Equal(0, Enable("{\"status\":\"OK\",\"code\":200,\"message\":\"{\\\"error\\\":1,\\\"message\\\":\\\"old version\\\"}\"}", false, out token, out topic));
            Assert.Equal(2, Enable("{\"status\":\"BAD_REQUEST\",\"code\":400,\"errors\":[{\"description\":\"Error: A host with this host_description already exists\"}]}", true, out token, out topic));
            Assert.Equal(7, Enable("{\"status\":\"UNAUTHORIZED\",\"code\":401,\"errors\":[{\"description\":\"Error: Canceled User\"}]}", true, out token, out topic));
            // No answer at all is a failure, whatever the limit.
            Assert.Equal(0, Enable("The operation has timed out", true, out token, out topic));
        }
    }
}
