using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ObriTo;

namespace RemotePCShortcut
{
    /// <summary>
    /// Start of RemotePCShortcut.exe, which a desktop .lnk of the suite runs for one host. It hands
    /// the request to the running suite the way the suite's listener reads it (the ShortCut* keys of
    /// RPCSettings.ini under the [DesktopIconClick] Username section, then the StartConnecting event),
    /// waits for the events the suite sets for that machine id, and exits.
    /// </summary>
    static class Program
    {
        // The suite sets these for the shortcut, each name followed by the machine id. ObriTo names
        // them Global\<name>, GalviRio Global\RPC<name>; NoHost and HostNotInLoggedInAccount carry
        // "RPC" in both. The progress ones are shown and waited past; any other one ends the wait.
        static readonly string[] ProgressEvents = { "Connecting", "Authenticating", "WaitingforthePermission", "PopupWindowHide" };
        static readonly string[] ClosingEvents = { "Authenticated", "CloseShortut", "CodecClosed", "AuthenticationCancelled", "WaitingfortheDecline",
            "OfflineShortcut", "FTBlocked", "ConcurrentDisable", "Connectionexist", "ConnectionInProgress", "ConnectionDenied" };
        static readonly string[] RPCEvents = { "RPCNoHost", "RPCHostNotInLoggedInAccount" };

        [STAThread]
        static int Main(string[] args)
        {
            ShortcutArguments request = ShortcutArguments.Parse(string.Join(" ", args));
            if (request == null)
            {
                WriteLog("RemotePCShortcut: no argument; usage: RemotePCShortcut.exe MachineId|\"HostName\"|ProxyTopic|HostProxyTopic|RA (or |FT)");
                return 1;
            }
            WriteLog("RemotePCShortcut: machine id [" + request.MachineId + "] host [" + request.HostName + "] proxy topic [" + request.ProxyTopic
                + "] host proxy topic [" + request.HostProxyTopic + "] type [" + request.ConnectionType + "]");
            // The suite starts a shortcut connection by machine id only.
            if (string.IsNullOrEmpty(request.MachineId))
            {
                WriteLog("RemotePCShortcut: this shortcut carries no machine id (old host-name form); create it again from the suite");
                return 1;
            }

            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                WriteLog("RemotePCShortcut: settings [" + ini.Jsonpath() + "]");
                // ObriTo listens on Global\StartConnecting, GalviRio on Global\RPCStartConnecting; the
                // one that is open tells which names the replies use.
                string prefix = "";
                EventWaitHandle startConnecting;
                if (!EventWaitHandle.TryOpenExisting("Global\\StartConnecting", out startConnecting))
                {
                    prefix = "RPC";
                    if (!EventWaitHandle.TryOpenExisting("Global\\RPCStartConnecting", out startConnecting))
                    {
                        WriteLog("RemotePCShortcut: the suite is not running (no StartConnecting event)");
                        return 1;
                    }
                }

                // The suite drops a request while it is not logged in. ObriTo's sign-in reads the
                // [ShortCutHost] keys while ShortcutLaunch is 1 and then sets Global\RPCStartShortcut,
                // or RPCHostNotInLoggedInAccount<mid> when the shortcut is of another account.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    if (prefix != "")
                    {
                        WriteLog("RemotePCShortcut: the suite is not logged in; log in and click the shortcut again");
                        return 1;
                    }
                    EventWaitHandle[] signIn = { new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCStartShortcut"),
                        new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostNotInLoggedInAccount" + request.MachineId) };
                    Array.ForEach(signIn, reply => reply.Reset());
                    ini.Write("ShortCutMachineID", request.MachineId, "ShortCutHost");
                    ini.Write("ShortCutProxyTopic", request.ProxyTopic, "ShortCutHost");
                    ini.Write("ShortcutLaunch", "1", "General Settings");
                    WriteLog("RemotePCShortcut: the suite is not logged in; waiting for its sign-in");
                    if (WaitHandle.WaitAny(signIn) != 0)
                    {
                        WriteLog("RemotePCShortcut: RPCHostNotInLoggedInAccount [" + request.MachineId + "]");
                        return 1;
                    }
                    signIn[0].Reset();
                }
                string username = ini.Read("Username", "DesktopIconClick");

                // The suite passes this window's handle to the viewer in place of its own.
                Form window = new Form();
                long handle = window.Handle.ToInt64();

                ini.Write("ShortcutConnectionType", request.ConnectionType, username);
                ini.Write("ShortCutMachineID", request.MachineId, username);
                ini.Write("ShortCutMachineProfile", Environment.UserName, username);
                ini.Write("ShortCutProxyTopic", request.HostProxyTopic, username);
                ini.Write("ShortCutHandle", handle.ToString(), username);

                // The reply events are made and reset before the request goes out, so none is missed
                // and none still set from an earlier click (the suite keeps its handles open) ends the wait.
                List<string> names = new List<string>();
                List<EventWaitHandle> replies = new List<EventWaitHandle>();
                foreach (string name in ProgressEvents)
                    names.Add(prefix + name);
                foreach (string name in ClosingEvents)
                    names.Add(prefix + name);
                names.AddRange(RPCEvents);
                foreach (string name in names)
                    replies.Add(new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + name + request.MachineId));
                replies.ForEach(reply => reply.Reset());

                // Ctrl+C cancels the connection the suite is making for this machine.
                Console.CancelKeyPress += delegate
                {
                    new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + prefix + "CancelConnection" + request.MachineId).Set();
                    WriteLog("RemotePCShortcut: connection cancelled [" + request.MachineId + "]");
                };

                startConnecting.Set();
                WriteLog("RemotePCShortcut: request handed to the suite [Global\\" + prefix + "StartConnecting] user [" + username + "] handle [" + handle + "]");

                while (true)
                {
                    int index = WaitHandle.WaitAny(replies.ToArray());
                    WriteLog("RemotePCShortcut: " + names[index] + " [" + request.MachineId + "]");
                    if (index >= ProgressEvents.Length)
                        break;
                    replies[index].Reset();
                }
                window.Dispose();
                return 0;
            }
            catch (Exception ex)
            {
                WriteLog("E @ RemotePCShortcut [" + ex.GetType().Name + ": " + ex.Message + "]");
                return 1;
            }
        }

        static void WriteLog(string text)
        {
            Console.WriteLine(text);
            RPCSuiteLog.WriteLogFile(text);
        }
    }
}
