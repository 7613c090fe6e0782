using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using GalviRio;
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

        // Job: closing the suite's Performance viewer sends the viewer its exit code over the
        // deep-integration pipe: 1018, the code ObriTo's pipe sends for the same exit.
        [Fact]
        public async Task PerformanceViewerExitSendsTheViewersExitCodeOverThePipe()
        {
            string pipeName = "GalviRioTests_" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream viewer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                Task connected = viewer.WaitForConnectionAsync();
                client.Connect(5000);
                await connected;
                // The pipe's own connect tells the window (WPF) it is up: the test hands the pipe
                // its connected client instead.
                RPCPerformancePipe pipe = new RPCPerformancePipe();
                typeof(RPCPerformancePipe).GetField("Client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pipe, client);

                pipe.ExitApplication();

                Assert.Equal("1018", new StreamReader(viewer).ReadLine());
                Assert.False(pipe.IsPerfPipeConnected());
            }
        }

        // Job: closing the Performance viewer's pipe closes the stream, not only the reference.
        [Fact]
        public async Task PerformanceViewerPipeCloseClosesTheStream()
        {
            string pipeName = "GalviRioTests_" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream viewer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                Task connected = viewer.WaitForConnectionAsync();
                client.Connect(5000);
                await connected;
                RPCPerformancePipe pipe = new RPCPerformancePipe();
                typeof(RPCPerformancePipe).GetField("Client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pipe, client);

                pipe.ClosePipe();

                Assert.False(client.IsConnected);
            }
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

        // A twelve-character MAC with a non-hex digit is refused with the failure code, not thrown.
        [Fact]
        public void WakeOnLanRefusesANonHexMacWithTheFailureCode()
        {
            Assembly galviRio = typeof(IPSubnet).Assembly;
            object client = Activator.CreateInstance(galviRio.GetType("GalviRio.CommonClasses.CWolClient"), "001A2B3C4D5G");
            object[] args = { Activator.CreateInstance(galviRio.GetType("GalviRio.CommonClasses.CBroadCastData"), 9, true, "127.0.0.1") };
            Assert.Equal((int)enumWOLRetVal.FAILURE, client.GetType().GetMethod("BroadcastMagicPacket").Invoke(client, args));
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

        // Job: the suite writes the user type into the performance host's settings file and keeps
        // file transfer, block input and remote sound on where the file leaves them out, as
        // ObriTo's SettingsData reads the same file.
        [Fact]
        public void PerformanceHostSettingsWrittenBackKeepBlockInputAndSoundOnWhereLeftOut()
        {
            // GetInstance and the constructor take the folder and the install mode from the
            // window (WPF): the test gives the instance its own folder and turns the writes on.
            string folder = Path.Combine(Path.GetTempPath(), "GalviRioTests_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string file = folder + "settings.json";
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "{\"features\":{\"enableChat\":true}}");
            FieldInfo isUpdateJsonFile = typeof(PerformanceHostJson).GetField("IsUpdateJsonFile", BindingFlags.NonPublic | BindingFlags.Static);
            PerformanceHostJson hostJson = (PerformanceHostJson)FormatterServices.GetUninitializedObject(typeof(PerformanceHostJson));
            typeof(PerformanceHostJson).GetField("PerformanceHostSettingsJsonDirectory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hostJson, folder);
            typeof(PerformanceHostJson).GetField("PerformanceHostSettingsJsonFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hostJson, file);
            isUpdateJsonFile.SetValue(null, true);
            try
            {
                hostJson.UpdateJsonSettingUserType(new PerformanceHostUserType { EnableFileTransfer = true, EnableRestart = false });

                string written = File.ReadAllText(file);
                PerformanceHostFeaturesDetails features = JsonConvert.DeserializeObject<PerformanceHostSettingsJsonDetails>(written).features;
                Assert.Contains("\"enableBlockInput\":true", written);
                Assert.Contains("\"enable_RemoteSound\":true", written);
                Assert.True(features.enableFileTransfer);
                Assert.True(features.enableChat);
                Assert.False(features.enableRecording);
            }
            finally
            {
                isUpdateJsonFile.SetValue(null, false);
                Directory.Delete(folder, true);
            }
        }

        // Job: removing a computer's stored credentials from the viewer's settings file; a file
        // that cannot be parsed is left as it is, not overwritten with nothing.
        [Fact]
        public void PerformanceViewerCredentialRemovalLeavesAnUnreadableSettingsFileAlone()
        {
            string file = Path.Combine(Path.GetTempPath(), "GalviRioTests_" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, "{\"sessionSettings\":[");
            FieldInfo isUpdateJsonFile = typeof(PerformanceViewerJson).GetField("IsUpdateJsonFile", BindingFlags.NonPublic | BindingFlags.Static);
            PerformanceViewerJson viewerJson = (PerformanceViewerJson)FormatterServices.GetUninitializedObject(typeof(PerformanceViewerJson));
            typeof(PerformanceViewerJson).GetField("PerformanceViewerSettingsJsonDirectory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewerJson, Path.GetTempPath());
            typeof(PerformanceViewerJson).GetField("PerformanceViewerSettingsJsonFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewerJson, file);
            isUpdateJsonFile.SetValue(null, true);
            try
            {
                viewerJson.RemoveJsonSettingAuthentication("machine1");

                Assert.Equal("{\"sessionSettings\":[", File.ReadAllText(file));
            }
            finally
            {
                isUpdateJsonFile.SetValue(null, false);
                File.Delete(file);
            }
        }
    }
}
