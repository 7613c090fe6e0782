using System;
using System.Threading;
using CalvaBex.Common;

namespace CalvaBex.Common.Example
{
    /// <summary>
    /// Usage: CalvaBexCommon.Example [machineId] [remoteVersion]
    /// Prints the command lines the chat and file transfer helpers would be started with, whether
    /// the helpers are installed, and sends the two status notices through CalvaBexNotifier.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var param = new RpcAppChatFTUStartParam
            {
                ReferenceID = "ref-1",
                Server = "broker.example.com",
                UserName = "user@example.com",
                MachineId = args.Length > 0 ? args[0] : "machine-1",
                ConnectionId = "connection-1",
                Token = "token",
                HostName = "Host PC",
                ViewerName = "Viewer PC",
                ViewerIP = "127.0.0.1",
                TokenOwner = "owner@example.com",
                HostMachineId = "host-1",
                RemoteVersion = args.Length > 1 ? args[1] : "1.0.183.0",
                RemoteOS = "Windows"
            };
            Console.WriteLine("Chat server:   Chat.exe " + param.GetAppChatCommandSever());
            Console.WriteLine("Chat client:   Chat.exe " + param.GetAppChatCommandClient());
            Console.WriteLine("File transfer server: TransferServer.exe " + param.GetAppFTUCommandSever());
            Console.WriteLine("File transfer client: TransferClient.exe " + param.GetAppFTUCommandClient());
            Console.WriteLine("File transfer server installed in Tools: " + new RpcAppFTUConnect().IsFTUServerExists());

            // The notifier's global events: a notice set here reaches every process that started it.
            CalvaBexNotifier.Instance.OnRegistrationStatusUpdate += () => Console.WriteLine("Registration status update received");
            CalvaBexNotifier.Instance.OnFeatureStatusUpdate += () => Console.WriteLine("Feature status update received");
            if (!CalvaBexNotifier.Instance.Start())
            {
                Console.WriteLine("Notifier not started: its global events need a logged-on Windows user");
                return;
            }
            CalvaBexNotifier.Instance.NotifyRegistrationStatusUpdate();
            CalvaBexNotifier.Instance.NotifyFeatureStatusUpdate();
            Thread.Sleep(2000);
            CalvaBexNotifier.Instance.Stop();
        }
    }
}
