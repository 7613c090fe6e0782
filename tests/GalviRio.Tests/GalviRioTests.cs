using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GalviRio;
using GalviRio.Listing;
using Newtonsoft.Json;
using Xunit;

namespace GalviRio.Tests
{
    public class GalviRioTests
    {
        // Job: the account's IP allow-list decides whether this computer's public IP may stay logged in.
        [Fact]
        public void IPSubnetContainsOnlyAddressesOfItsBlock()
        {
            IPSubnet subnet = new IPSubnet("192.168.10.0/23");
            Assert.True(subnet.Contains("192.168.11.200"));
            Assert.False(subnet.Contains("192.168.12.1"));
            Assert.False(subnet.Contains("2001:db8::1"));
        }

        // Job: a Performance connection shows the host's permission answer and a cancelled
        // re-authentication on the host's row: the suite hands these codes to its own handler,
        // which reads them as ConnectionProgressStatus.
        [Fact]
        public void PerformanceAuthenticationCodesReachTheStatesTheRowHandles()
        {
            Assert.Equal(ConnectionProgressStatus.WaitingforthePermission, (ConnectionProgressStatus)(int)CodeEngineConnectionProgressStatus.WaitingForHostPermission);
            Assert.Equal(ConnectionProgressStatus.PermissionDenied, (ConnectionProgressStatus)(int)CodeEngineConnectionProgressStatus.UserRejectConnection);
            Assert.Equal(ConnectionProgressStatus.AuthenticationCancelled, (ConnectionProgressStatus)(int)CodeEngineConnectionProgressStatus.VerificationFailed);
        }

        // Job: closing the suite's Performance viewer sends the viewer its exit code over the
        // deep-integration pipe: 1018, the code ObriTo's pipe sends for the same exit.
        [Fact]
        public void PerformanceViewerExitSendsTheViewersExitCode()
        {
            Assert.Equal(1018, (int)RemotePCPerformanceCommand.ExitApplication);
        }

        // Job: Wake-on-LAN sends the magic packet: six 0xFF bytes, then the MAC sixteen times.
        [Fact]
        public void WakeOnLanMagicPacketRepeatsTheMacSixteenTimes()
        {
            // CWolClient is internal to the program: it is reached by reflection.
            Type wolClientType = typeof(IPSubnet).Assembly.GetType("GalviRio.CommonClasses.CWolClient");
            object client = Activator.CreateInstance(wolClientType, "001A2B3C4D5E");
            wolClientType.GetMethod("prepareMagicPacket").Invoke(client, null);
            byte[] packet = (byte[])wolClientType.GetField("m_magicP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);

            string expected = "FFFFFFFFFFFF" + string.Concat(Enumerable.Repeat("001A2B3C4D5E", 16));
            Assert.Equal(expected, BitConverter.ToString(packet).Replace("-", ""));
        }

        // Job: schedule access is loaded from the scheduler API's answer.
        [Fact]
        public void ScheduleAccessAnswerIsRead()
        {
            string json = "{\"status\":\"OK\",\"code\":200,\"message\":{\"resource_list\":[{\"resource_unique_id\":\"r1\",\"resource_name\":\"Lab\",\"schedule_unique_ids\":[\"s1\"],\"resource_settings\":{\"connection_pool\":true}}],"
                + "\"scheduler_list\":[{\"scheduler_unique_id\":\"s1\",\"scheduled_start_time\":\"2024-05-01 09:00:00\"}],\"usertimezone\":{\"offset\":\"+05:30\"}}}";

            SchedulerResourceResponse response = JsonConvert.DeserializeObject<SchedulerResourceResponse>(json);

            Assert.Equal("OK", response.Status);
            Assert.Equal("Lab", response.Message.ResourceList[0].resource_name);
            Assert.True(response.Message.ResourceList[0].resource_settings.connection_pool);
            Assert.Equal("s1", response.Message.SchedulerList[0].scheduler_unique_id);
            Assert.Equal("+05:30", response.Message.UserTimeZone.offset);
        }

        // Job: a group push (create, rename, delete a group) is read from the websocket message.
        [Fact]
        public void GroupPushIsRead()
        {
            string json = "{\"op\":\"RENAME\",\"team_id\":\"42\",\"team_name\":\"Servers\",\"team_oldname\":\"Old\",\"team_user\":\"u\",\"team_computer\":\"3\",\"type\":\"update_group_details\"}";

            GroupUpdateInfo info = JsonConvert.DeserializeObject<GroupUpdateInfo>(json);

            Assert.Equal("RENAME", info.Operation);
            Assert.Equal("42", info.TeamId);
            Assert.Equal("Servers", info.TeamName);
            Assert.Equal("Old", info.OldTeamName);
        }

        // Job: an error report carries the tail of each log file, starting on a whole line.
        [Fact]
        public void ErrorReportReadsTheTailOfALogFromALineStart()
        {
            string path = Path.Combine(Path.GetTempPath(), "GalviRioTests_" + Guid.NewGuid().ToString("N") + ".log");
            StringBuilder log = new StringBuilder();
            for (int i = 0; i < 200; i++)
            {
                log.Append("line " + i.ToString("D3") + " of the log with some text\n");
            }
            File.WriteAllText(path, log.ToString());
            try
            {
                string tail;
                using (ReadFilesParallel reader = new ReadFilesParallel())
                {
                    tail = reader.ReadLogFile(path, 1);
                }

                string[] lines = tail.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.InRange(tail.Length, 1024, 1024 + 40);
                Assert.All(lines, line => Assert.Matches("^line [0-9]{3} of the log with some text$", line));
                Assert.Equal("line 199 of the log with some text", lines.Last());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The tail starts on the line after the break even when the break is the very byte the
        // read starts at.
        [Fact]
        public void ErrorReportTailKeepsTheWholeFirstLineWhenTheCutFallsOnALineBreak()
        {
            string path = Path.Combine(Path.GetTempPath(), "GalviRioTests_" + Guid.NewGuid().ToString("N") + ".log");
            // 64 lines of 32 bytes and a last line of 31 bytes without a break: the byte 1024 from
            // the end is the break that ends line 32.
            StringBuilder log = new StringBuilder();
            for (int i = 0; i < 64; i++)
            {
                log.Append("line " + i.ToString("D2") + " .......................\n");
            }
            log.Append("line 64 .......................");
            File.WriteAllText(path, log.ToString());
            try
            {
                string tail;
                using (ReadFilesParallel reader = new ReadFilesParallel())
                {
                    tail = reader.ReadLogFile(path, 1);
                }

                Assert.StartsWith("line 33 ", tail);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Job: an error report uploads the log folder of the installed setup, the ProgramData
        // folder where that setup keeps its settings and logs.
        [Fact]
        public void ErrorReportUploadsTheDataFolderOfTheSetup()
        {
            MethodInfo getLogFolderName = typeof(SendErrorReportHelper).GetMethod("GetLogFolderName", BindingFlags.NonPublic | BindingFlags.Instance);
            using (SendErrorReportHelper helper = new SendErrorReportHelper())
            {
                Assert.Equal("RemotePC", getLogFolderName.Invoke(helper, new object[] { "FullSuite" }));
                Assert.Equal("RemotePC Viewer", getLogFolderName.Invoke(helper, new object[] { "Viewer" }));
                Assert.Equal("RemotePC Host", getLogFolderName.Invoke(helper, new object[] { "RegularHost" }));
            }
        }

        // Job: the performance host's settings file that the suite reads and writes back keeps
        // file transfer, block input and remote sound on where it leaves them out, as ObriTo's
        // SettingsData reads the same file.
        [Fact]
        public void PerformanceHostSettingsLeftOutKeepFileTransferBlockInputAndSoundOn()
        {
            PerformanceHostSettingsJsonDetails settings = JsonConvert.DeserializeObject<PerformanceHostSettingsJsonDetails>("{\"features\":{\"enableChat\":true}}");
            Assert.True(settings.features.enableFileTransfer);
            Assert.True(settings.features.enableBlockInput);
            Assert.True(settings.features.enable_RemoteSound);
            Assert.False(settings.features.enableRecording);
        }
    }
}
