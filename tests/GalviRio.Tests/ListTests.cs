using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace GalviRio.Tests
{
    public class ListTests
    {
        // Job: a desktop shortcut carries the arguments the shortcut program hands back to the suite.
        [Fact]
        public void DesktopShortcutArgumentsNameHostTopicsAndKind()
        {
            // ShortcutFeatureMethods is internal to the program: it is reached by reflection.
            Type shortcutType = typeof(IPSubnet).Assembly.GetType("GalviRio.CommonClasses.ShortcutFeatureMethods");
            object shortcuts = shortcutType.GetProperty("GetInstance").GetValue(null);
            MethodInfo prepare = shortcutType.GetMethod("PrepareDesktopShortCutArguments");

            Assert.Equal("MID1|\"Office PC\"|viewerTopic|hostTopic|FT", prepare.Invoke(shortcuts, new object[] { "MID1", "Office PC", "viewerTopic", "hostTopic", true, false }));
            Assert.Equal("MID1|0|viewerTopic|hostTopic|RA", prepare.Invoke(shortcuts, new object[] { "MID1", "Büro PC", "viewerTopic", "hostTopic", false, true }));
        }

        // Job: the personal key is stored Base64 (and flagged) when it is not plain ASCII.
        [Fact]
        public void PersonalKeyIsBase64OnlyWhenItHasSpecialCharacters()
        {
            // UnicodeConversionUtility is internal to the program: it is reached by reflection.
            Type utilityType = typeof(IPSubnet).Assembly.GetType("GalviRio.UnicodeConversionUtility");
            object utility = utilityType.GetProperty("GetInstance").GetValue(null);
            MethodInfo convert = utilityType.GetMethod("ConvertToBase64ForPK");

            object[] plain = { "my-Key_42", false };
            Assert.Equal("my-Key_42", convert.Invoke(utility, plain));
            Assert.False((bool)plain[1]);

            object[] cyrillic = { "ключ", false };
            string stored = (string)convert.Invoke(utility, cyrillic);
            Assert.True((bool)cyrillic[1]);
            Assert.Equal("ключ", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(stored)));
        }

        // Job: scheduled access times given in the account's time zone are shown in the device's.
        [Fact]
        public void ScheduleTimeInAccountZoneIsShownInDeviceZone()
        {
            SchedulerMappingElements scheduler = new SchedulerMappingElements();
            TimeZoneInfo device = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2");

            Assert.Equal("06:30", scheduler.GetLocalSchedulerTime("10:00", "+05:30", device));
            Assert.Equal("10:00", scheduler.ConvertLocalTimeToOffset("06:30", "+05:30", device));
            Assert.Equal("10:00", scheduler.GetLocalSchedulerTime("10:00", string.Empty, device));
        }

        // Job: the analytics records kept on disk are read back for sending.
        [Fact]
        public void AnalyticsRecordsAreReadFromTheirFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GalviRioTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "1.txt"), "{\"event\":\"a\"}");
                File.WriteAllText(Path.Combine(folder, "2.txt"), "{\"event\":\"b\"}");

                var records = AnalyticsData.GetInstance.ReadAllTextFiles(folder);

                Assert.Equal(2, records.Count);
                Assert.Contains("{\"event\":\"b\"}", records);
                // Records read are taken off the disk, so none is sent twice.
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }


        // Job: computer names in any language are kept Base64 in the list and shown decoded.
        [Fact]
        public void ComputerNamesWithSpecialCharactersRoundTripThroughBase64()
        {
            Type utilityType = typeof(IPSubnet).Assembly.GetType("GalviRio.UnicodeConversionUtility");
            object utility = utilityType.GetProperty("GetInstance").GetValue(null);
            MethodInfo toBase64 = utilityType.GetMethod("ConvertToBase64");
            MethodInfo fromBase64 = utilityType.GetMethod("ConvertFromBase64");

            string stored = (string)toBase64.Invoke(utility, new object[] { "Büro-PC" });
            Assert.NotEqual("Büro-PC", stored);
            Assert.Equal("Büro-PC", fromBase64.Invoke(utility, new object[] { stored, "1" }));
            Assert.Equal("Office PC", toBase64.Invoke(utility, new object[] { "Office PC" }));
            Assert.Equal("Office PC", fromBase64.Invoke(utility, new object[] { "Office PC", "0" }));
        }

        // Job: no desktop shortcut is offered for a computer name with a character Windows
        // forbids in file names, the backslash among them.
        [Fact]
        public void ComputerNameWithBackslashHasWindowsSpecialCharacter()
        {
            Type utilityType = typeof(IPSubnet).Assembly.GetType("GalviRio.UnicodeConversionUtility");
            object utility = utilityType.GetProperty("GetInstance").GetValue(null);
            MethodInfo isSpecial = utilityType.GetMethod("IsWindowsSpecialChar");

            Assert.True((bool)isSpecial.Invoke(utility, new object[] { "Office\\PC" }));
            Assert.False((bool)isSpecial.Invoke(utility, new object[] { "Office PC" }));
        }

        // Job: host-list messages from the websocket (typed) and from the other program (text)
        // wait in one queue; each wakes the listing thread once.
        [Fact]
        public void HostListQueueKeepsOrderAndWakesOncePerMessage()
        {
            ObriTo.Common.CQJson queue = ObriTo.Common.CQJson.GetInstance;
            queue.ClearJson();
            while (ObriTo.Common.CQJson.semaphore.WaitOne(0)) { }

            queue.EnqueJson(new CQJsonData { jsontype = CQType.IncrementalRefreshForList, jsondata = "{\"a\":1}" });
            queue.EnqueJson("{\"b\":2}");

            Assert.True(ObriTo.Common.CQJson.semaphore.WaitOne(0));
            Assert.True(ObriTo.Common.CQJson.semaphore.WaitOne(0));
            Assert.False(ObriTo.Common.CQJson.semaphore.WaitOne(0));
            CQJsonData first = queue.DequeJson();
            Assert.Equal(CQType.IncrementalRefreshForList, first.jsontype);
            Assert.Equal("{\"a\":1}", first.jsondata);
            string second = queue.DequeJson();
            Assert.Equal("{\"b\":2}", second);
        }


        // Job: an enterprise policy's deployment flags travel as the compact flag12 JSON that the
        // host list's Flag12 is read back from.
        [Fact]
        public void PolicyFlagsMakeTheFlag12JsonTheListReads()
        {
            string flag12 = EnterPrisePolicySettings.GetInstance.CreateAndRetrieveFlag12Json("1", "0", "1", "0", "1");

            Flag12Class read = Newtonsoft.Json.JsonConvert.DeserializeObject<Flag12Class>(flag12);
            Assert.DoesNotContain(" ", flag12);
            Assert.Equal("1", read.bhs);
            Assert.Equal("0", read.rs);
            Assert.Equal("1", read.ft);
            Assert.Equal("0", read.ls);
            Assert.Equal("1", read.bri);
        }
    }
}
