using System;
using System.Diagnostics;
using System.Threading;
using CalvaBex.Common;
using GalviRio;
using Xunit;

// The test classes run one after another: run side by side while a test starts helper processes,
// Mono now and then crashes in its class loader and the whole run is lost.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    public class CommandLineTests
    {
        private static RpcAppChatFTUStartParam Param(string remoteVersion)
        {
            return new RpcAppChatFTUStartParam
            {
                Server = "broker.test", UserName = "u", MachineId = "m1", ConnectionId = "c1", Token = "t",
                HostName = "Host", ViewerName = "Viewer", ViewerIP = "127.0.0.1", TokenOwner = "o",
                HostMachineId = "h1", RemoteVersion = remoteVersion, RemoteOS = "Windows"
            };
        }

        [Fact]
        public void ChatServerAddsTheRemoteVersionOnlyForTheCompatibleVersion()
        {
            Assert.Equal("\"action=start_host_machine&serverEndpoint=wss://broker.test/proxy/connect&username=u&machine_id=m1&aesKey=u&token=t&connection_id=c1&socketCount=1&remote_machine_name=Viewer&remote_os=Windows&remote_version=1.0.183.0\"",
                Param("1.0.183.0").GetAppChatCommandSever());
            Assert.DoesNotContain("remote_version", Param("1.0.184.0").GetAppChatCommandSever());
        }

        [Fact]
        public void ChatClientWithoutRemoteVersionStillBuilds()
        {
            Assert.Equal("\"action=connect_to_host_machine&serverEndpoint=wss://broker.test/proxy/connect&username=u&machine_id=m1&aesKey=u&token=t&connection_id=c1&socketCount=1&token_owner=o&remote_machine_name=Host&remote_os=Windows\"",
                Param(null).GetAppChatCommandClient());
        }

        [Fact]
        public void FileTransferServerAndClientCarryTheirFields()
        {
            var p = Param("2.0.0.0");
            string server = p.GetAppFTUCommandSever(), client = p.GetAppFTUCommandClient();
            Assert.StartsWith("\"action=start_host_machine&", server);
            Assert.Contains("&socketCount=2&viewer_ip=127.0.0.1&host_machine_id=h1&remote_version=2.0.0.0&connect_timeout=10000&ppid=", server);
            Assert.EndsWith("&local_machine_name=Host&remote_os=Windows\"", server);
            Assert.StartsWith("\"action=connect_to_host_machine&", client);
            Assert.Contains("&socketCount=2&remote_machine_name=Host&remote_version=2.0.0.0&ppid=", client);
            Assert.EndsWith("&token_owner=o&local_machine_name=Viewer&remote_os=Windows\"", client);
        }

        [Fact]
        public void QuotesInsideValuesAreDroppedSoTheLineStaysOneArgument()
        {
            var p = Param(null);
            p.HostName = "My \"Host\"";
            Assert.Contains("&remote_machine_name=My Host&", p.GetAppFTUCommandClient());
        }
    }

    public class VersionInfoTests
    {
        [Fact]
        public void VersionsCompareByValue()
        {
            Assert.True(new VersionInfo("1.0.183.0") == new VersionInfo(1, 0, 183, 0));
            Assert.True(new VersionInfo("1.2.0.0") != new VersionInfo("1.10.0.0"));
            Assert.True(new VersionInfo("1.10.0.0") > new VersionInfo("1.2.0.0"));
            Assert.False(new VersionInfo("1.0.183.0") == null);
        }

        [Fact]
        public void OnlyFourPartVersionsParse()
        {
            var v = new VersionInfo(0, 0, 0, 0);
            Assert.False(v.fromString("1.2.3"));
            Assert.True(v.fromString("4.3.2.1"));
            Assert.Equal("4.3.2", v.toString('.', 3));
        }
    }

    public class HelperProcessTests
    {
        // Both launchers keep their helpers under the same reference ids.
        class ChatLauncher : RpcAppChatConnect
        {
            public Process Start(string referenceId)
            {
                AddtoActiveProcessList(referenceId, new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
                return GetActiveProcess(referenceId).Instance;
            }
        }

        class FileTransferLauncher : RpcAppFTUConnect
        {
            public int Start(string referenceId)
            {
                AddtoActiveProcessList(referenceId, new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
                return GetActiveProcess(referenceId).Instance.Id;
            }
        }

        [Fact]
        public void FileTransferServerRestartEndsItsOwnServerAndLeavesTheChatOfTheSameMachineRunning()
        {
            FileTransferLauncher fileTransfer = new FileTransferLauncher();
            int server = fileTransfer.Start("m1");
            Process chat = new ChatLauncher().Start("m1");
            try
            {
                fileTransfer.CheckMutexAndSendCloseEvent("m1");

                Assert.Throws<ArgumentException>(() => Process.GetProcessById(server));
                Assert.False(chat.HasExited);
            }
            finally
            {
                try { Process.GetProcessById(server).Kill(); } catch (ArgumentException) { }
                if (!chat.HasExited)
                    chat.Kill();
            }
        }

        [Fact]
        public void ChatCountsAsRunningOnlyWhileItsMutexExists()
        {
            string machineId = "chat-" + Guid.NewGuid();
            RpcAppChatConnect chat = new RpcAppChatConnect();
            using (new Mutex(false, machineId))
                Assert.True(chat.IsAppRunning(machineId));
            Assert.False(chat.IsAppRunning(machineId));
        }
    }
}
