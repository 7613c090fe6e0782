using System;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace ObriTo.Tests
{
    // Job: the broker's host-list refresh message becomes host entries (ExecuteIncRefreshJson).
    public class HostListJsonTests
    {
        [Fact]
        public void RefreshMessageGivesDecodedNamesOsCodesAndDefaultGroup()
        {
            string encodedName = Convert.ToBase64String(Encoding.UTF8.GetBytes("Büro"));
            string json = "{\"type\":\"hostlist\",\"requested_user\":\"a@b.example\",\"host_details\":["
                + "{\"host_name\":\"" + encodedName + "\",\"flag5\":\"1\",\"host_status\":\"1\",\"host_os\":\"6\"},"
                + "{\"host_name\":\"Office\",\"flag5\":\"0\",\"host_os\":\"9\",\"group_info\":\"12\"}]}";

            ExecuteIncRefreshJsonData data = JsonConvert.DeserializeObject<ExecuteIncRefreshJsonData>(json);

            Assert.Equal(2, data.host_details.Count);
            Assert.Equal("Büro", data.host_details[0].host_name);
            Assert.Equal(6, data.host_details[0].ihost_os);
            Assert.Equal("-1", data.host_details[0].group_info);
            Assert.Equal("Office", data.host_details[1].host_name);
            Assert.Equal(1, data.host_details[1].ihost_os);
            Assert.Equal("12", data.host_details[1].group_info);
        }
    }
}
