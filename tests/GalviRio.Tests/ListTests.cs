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
    }
}
