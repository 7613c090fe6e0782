/*
 * Holds the values for one chat or file transfer session and turns them into the single argument
 * the chat and transfer tools receive. Each Get method joins key=value pairs with & in a fixed
 * base order, adds optional pairs only when their value is present, and passes the result through
 * QuoteArgs.
 */
using GalviRio;
using System.Diagnostics;

namespace CalvaBex.Common
{
    public class RpcAppChatFTUStartParam
    {
        public string ReferenceID { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public string MachineId { get; set; }
        public string ConnectionId { get; set; }


        public string Token { get; set; }
        public string HostName { get; set; }
        public string ViewerName { get; set; }
        public string ViewerIP { get; set; }
        public string TokenOwner { get; set; }
        public string HostMachineId { get; set; }
        public string RemoteVersion { get; set; }
        public string RemoteOS { get; set; }

        /// <summary>
        /// Chat server role: socketCount=1, with the viewer's name sent as remote_machine_name when
        /// one is set.
        /// </summary>
        public string GetAppChatCommandSever()
        {
            string args = "action=start_host_machine&serverEndpoint=wss://" + Server + "/proxy/connect" +
                "&username=" + UserName + "&machine_id=" + MachineId + "&aesKey=" + UserName + "&token=" + Token + "&connection_id=" + ConnectionId + "&socketCount=1";

            if (!string.IsNullOrEmpty(ViewerName))
                args = args + "&remote_machine_name=" + ViewerName;

            if (!string.IsNullOrEmpty(RemoteOS))
                args = args + "&remote_os=" + RemoteOS;

            args = AppendRemoteVersion(args);

            args = QuoteArgs(args);

            return args;
        }


        /// <summary>
        /// Chat client role: the same base as the server string plus token_owner, which is always
        /// present even when empty, and the host's name as remote_machine_name.
        /// </summary>
        public string GetAppChatCommandClient()
        {
            string args = "action=connect_to_host_machine&serverEndpoint=wss://" + Server + "/proxy/connect" +
                "&username=" + UserName + "&machine_id=" + MachineId + "&aesKey=" + UserName + "&token=" + Token + "&connection_id=" + ConnectionId + "&socketCount=1" +
                "&token_owner=" + TokenOwner;

            if (!string.IsNullOrEmpty(HostName))
                args = args + "&remote_machine_name=" + HostName;

            if (!string.IsNullOrEmpty(RemoteOS))
                args = args + "&remote_os=" + RemoteOS;

            args = AppendRemoteVersion(args);

            args = QuoteArgs(args);

            return args;
        }


        /// <summary>
        /// File transfer server role: socketCount=2 and a fixed connect_timeout of 10000.
        /// viewer_ip, host_machine_id and remote_version are always included, and a null one
        /// concatenates as an empty value. Optional pairs use IsNullOrWhiteSpace, so a value made
        /// only of spaces is left out.
        /// </summary>
        public string GetAppFTUCommandSever()
        {
            string args = "action=start_host_machine&serverEndpoint=wss://" + Server + "/proxy/connect" +
                "&username=" + UserName + "&machine_id=" + MachineId + "&aesKey=" + UserName + "&token=" + Token + "&connection_id=" + ConnectionId + "&socketCount=2" +
                "&viewer_ip=" + this.ViewerIP + "&host_machine_id=" + this.HostMachineId + "&remote_version=" + this.RemoteVersion + "&connect_timeout=" + 10000;

            // ppid carries this process's own id, which is the parent of the tool about to be
            // launched; if the id cannot be read, the pair is sent with an empty value.
            args = args + "&ppid=" + GetParentProcessId();

            if (!string.IsNullOrWhiteSpace(HostName))
                args = args + "&local_machine_name=" + HostName;

            if (!string.IsNullOrWhiteSpace(RemoteOS))
                args = args + "&remote_os=" + RemoteOS;

            args = QuoteArgs(args);

            return args;
        }

        /// <summary>
        /// File transfer client role: remote_machine_name and remote_version are always present,
        /// while token_owner and local_machine_name are added only when not blank.
        /// </summary>
        public string GetAppFTUCommandClient()
        {
            string args = "action=connect_to_host_machine&serverEndpoint=wss://" + Server + "/proxy/connect" +
                "&username=" + UserName + "&machine_id=" + MachineId + "&aesKey=" + UserName + "&token=" + Token + "&connection_id=" + ConnectionId + "&socketCount=2" +
                "&remote_machine_name=" + HostName + "&remote_version=" + RemoteVersion;

            args = args + "&ppid=" + GetParentProcessId();

            if (!string.IsNullOrWhiteSpace(TokenOwner))
                args = args + "&token_owner=" + TokenOwner;

            if (!string.IsNullOrWhiteSpace(ViewerName))
                args = args + "&local_machine_name=" + ViewerName;

            if (!string.IsNullOrWhiteSpace(RemoteOS))
                args = args + "&remote_os=" + RemoteOS;

            args = QuoteArgs(args);

            return args;
        }

        /// <summary>
        /// Removes every double quote, then doubles any trailing backslashes before wrapping the
        /// string in quotes, because under Windows command-line parsing a backslash run before the
        /// closing quote would escape it. Example: a\b\ has one trailing backslash, becomes
        /// "a\b\\", and is read back as a\b\.
        /// </summary>
        private static string QuoteArgs(string args)
        {
            args = args.Replace("\"", string.Empty);
            int trailingBackslashes = args.Length - args.TrimEnd('\\').Length;
            return "\"" + args + new string('\\', trailingBackslashes) + "\"";
        }

        private string GetParentProcessId()
        {
            string parentProcessId = string.Empty;

            try
            {
                parentProcessId = Process.GetCurrentProcess().Id.ToString();
            }
            catch (System.Exception ex)
            {
                LogWriter.Error("Exception in getting the current process id: " + ex.Message);
            }

            return parentProcessId;
        }

        private string AppendRemoteVersion(string args)
        {
            if (!string.IsNullOrEmpty(RemoteVersion))
            {
                VersionInfo remVersion = new VersionInfo(RemoteVersion);
                VersionInfo compatVersion = new VersionInfo(1u, 0u, 183u, 0u);
                if (remVersion == compatVersion)
                    args = args + "&remote_version=" + RemoteVersion;
            }

            return args;
        }
    }
}
