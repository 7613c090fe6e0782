using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Common.Tests
{
    // MyFirstService.exe run as mono runs a service (mono-service: Program.Main -> ServiceBase.Run -> Service1).
    // Its log is %ProgramData%\<exe folder>\ViewerServiceLog.txt; under Mono the folder name split on '\' is empty.
    public class ServiceTests
    {
        static readonly string Log = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\\\ViewerServiceLog.txt";

        static string RunService()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string lockFile = Path.Combine(Path.GetTempPath(), "MyFirstService-" + Guid.NewGuid() + ".lock");
            var service = Process.Start(new ProcessStartInfo("mono-service",
                "--debug -l:" + lockFile + " -d:" + dir + " -n:Service1 " + Path.Combine(dir, "MyFirstService.exe")) { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 200 && !(File.Exists(Log) && File.ReadAllText(Log).Contains("--> Service is started")); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                // mono-service heeds SIGTERM only once OnStart has returned: send it until the service ends.
                for (int i = 0; i < 20 && !service.HasExited; i++)
                {
                    Process.Start("kill", service.Id.ToString()).WaitForExit();
                    service.WaitForExit(500);
                }
                File.Delete(lockFile);
            }
            return File.ReadAllText(Log);
        }

        [Fact]
        public void Start_WritesServiceIsStartedToItsLog()
        {
            File.Delete(Log);

            string text = RunService();

            Assert.Contains("--> Service is started", text);
            Assert.Contains("--> Service is stopped", text);
            File.Delete(Log);
        }

        [Fact]
        public void LogOver1MB_KeepsItsLast512KB()
        {
            byte[] old = new byte[1024 * 1024 + 100];
            for (int i = 0; i < old.Length; i++) old[i] = (byte)('a' + i % 26);
            File.WriteAllBytes(Log, old);

            string text = RunService();

            Assert.StartsWith(Encoding.ASCII.GetString(old, old.Length - 512 * 1024, 512 * 1024), text);
            Assert.Contains("--> Service is started", text);
            Assert.True(text.Length < 512 * 1024 + 4096);
            File.Delete(Log);
        }
    }
}
