using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo.RPC_Components
{
    /// <summary>
    /// Builds the computer list from the service's answers: each host_details entry (the
    /// fields ExecuteIncRefreshJson reads) becomes a GroupListDataModel, sorted into the online
    /// (host_status "1"), in-session ("2") and offline lists and the complete list; this
    /// computer (its "ID" in RPCSettings.ini) is marked as the self computer.
    /// </summary>
    public class RPCViewer
    {
        private readonly RemotePCSuit owner;
        private readonly IniFile ini = new IniFile("RPCSettings.ini");

        public RPCViewer(RemotePCSuit owner)
        {
            this.owner = owner;
        }

        // Integrated sound follows the viewer's host-version rule (GalviRio RemotePCMainUI).
        public bool CheckForSoundSupport(int version, int hostOS) { return GalviRio.RemotePCMainUI.CheckForSoundSupport(version, hostOS); }
        // The list offers rename on every host version it shows.
        public bool CheckForRenameSupport(int version, int hostOS) { return true; }

        /// <summary>The end-session button of an in-session row.</summary>
        public Visibility CheckForEndSession(int version, int hostOS) { return Visibility.Visible; }

        /// <summary>
        /// Signs in through the service and fills the lists. 1 = signed in; -1 = no answer
        /// (no internet); -4 = the service refused the user name or password; -10 = the account
        /// is cancelled (status "S"); an SSO account's own codes come from its sign-in
        /// (ServerCommunicator.SSOLogin). A refused sign-in comes out as the WebException, which
        /// the login thread reads. The answer is kept in <paramref name="currentHostList"/>.
        /// </summary>
        public int LoginAndDisplayHostList(string machineId, string userName, string password, ref List<GroupListDataModel> onlineList, ref List<GroupListDataModel> insessionList,
            ref List<GroupListDataModel> offlineList, ref bool isNewAccount, ref string currentHostList, string uName, string uPassword, bool deep, bool sso, ServerCommunicator serverCommunicator)
        {
            string answer = string.Empty;
            ServerCommunicator sc = serverCommunicator ?? new ServerCommunicator(owner);
            if (sso)
            {
                int ssoResult = sc.SSOLogin(machineId, userName, ref answer);
                if (ssoResult != 1)
                    return ssoResult;
            }
            else
                answer = sc.Login(ini.Read("ViewerAT", "AT"), userName, password);
            currentHostList = answer;
            JObject json;
            try
            {
                json = JObject.Parse(answer);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ LoginAndDisplayHostList parse : " + ex.Message);
                return -1;
            }
            if ((int?)json["code"] != 200)
            {
                RPCSuiteLog.WriteLogFile("LoginAndDisplayHostList : " + answer);
                string accountStatus = (string)json.SelectToken("message.account_status");
                return accountStatus == "S" ? -10 : -4;
            }
            // The web API and websocket calls read the account's tokens back: the access token
            // (AT/ViewerAT) and the proxy topic under the user name (AT/<user>).
            JToken message = json["message"];
            if (message != null && message.Type == JTokenType.String && message.ToString().TrimStart().StartsWith("{"))
                message = JToken.Parse(message.ToString());
            // Signed in only at desc "success" with error 0; the two-step accounts pass their
            // verification window first ("0" back in App.sRetun2FA), the trusted-device offer is -6.
            string desc = message != null && message.Type == JTokenType.Object ? ((string)message["desc"] ?? "success").ToLower() : "success";
            if (desc == "display_trusted_device_info")
                return -6;
            // The account asks for two-step set-up on the web: a message, not a code window (-8).
            if (desc == "2fa pref enabled")
                return -8;
            if (desc.StartsWith("2fa"))
            {
                App.sRetun2FA = string.Empty;
                App.oReturn2FA = null;
                // A single sign-on account verifies with the app password its answer carries.
                string twoStepPassword = sso ? (string)message["app_password"] : password;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (desc == "2fa google authenticator")
                        new _2FAGoogleAuthenticator(machineId, userName, twoStepPassword, uName, uPassword).ShowDialog();
                    else
                        new Login2FAuthentication(machineId, userName, twoStepPassword, uName, uPassword, desc, (string)message["maskEmail"], (string)message["maskPhoneNum"], sso).ShowDialog();
                }));
                // The window leaves "0" (verified), the answer it got, or CLOSE_2FA_WIN: anything but
                // "0" is the closed window (-7).
                if (App.sRetun2FA != "0" || App.oReturn2FA == null)
                    return -7;
                message = JObject.FromObject(App.oReturn2FA);
            }
            else if (desc != "success" || (message != null && message.Type == JTokenType.Object && ((int?)message["error"] ?? 0) != 0))
                return -4;
            if (message != null && message.Type == JTokenType.Object)
            {
                if (!string.IsNullOrEmpty((string)message["access_token"]))
                    ini.Write("ViewerAT", (string)message["access_token"], "AT");
                if (!string.IsNullOrEmpty((string)message["proxy_topic"]))
                    ini.Write(userName, (string)message["proxy_topic"], "AT");
            }
            List<GroupListDataModel> complete = new List<GroupListDataModel>();
            bool selfOnline = false, selfInsession = false;
            Dictionary<string, string> changes = new Dictionary<string, string>();
            Fill(answer, ref onlineList, ref insessionList, ref offlineList, ref complete, ref changes, ref selfOnline, ref selfInsession);
            owner.CompleteHostList = complete;
            isNewAccount = complete.Count == 0;
            return 1;
        }

        public void PopulateAndDisplayHostList(string hostListAnswer, ref List<GroupListDataModel> onlineList, ref List<GroupListDataModel> insessionList, ref List<GroupListDataModel> offlineList,
            ref List<GroupListDataModel> completeHostList, string notify, ref bool allMachinesSameName, ref Dictionary<string, string> changes, ref bool selfComputerOnline, ref bool selfComputerInsession)
        {
            Fill(hostListAnswer, ref onlineList, ref insessionList, ref offlineList, ref completeHostList, ref changes, ref selfComputerOnline, ref selfComputerInsession);
            allMachinesSameName = completeHostList.Count > 1 && completeHostList.Select(x => x.MachineName).Distinct().Count() == 1;
        }

        /// <summary>A refresh from the broker; <paramref name="isForSelf"/> when it concerns only this computer.</summary>
        public void AutoRefreshjson(string json, ref List<GroupListDataModel> onlineList, ref List<GroupListDataModel> insessionList, ref List<GroupListDataModel> offlineList,
            ref List<GroupListDataModel> completeHostList, ref bool isForSelf, ref Dictionary<string, string> changes, ref bool selfComputerOnline, ref bool selfComputerInsession)
        {
            Fill(json, ref onlineList, ref insessionList, ref offlineList, ref completeHostList, ref changes, ref selfComputerOnline, ref selfComputerInsession);
            string selfId = ini.Read("ID", "General Settings").Trim();
            isForSelf = completeHostList.Count == 1 && completeHostList[0].MachineID == selfId;
        }

        /// <summary>
        /// Rebuilds the complete list from the saved answer; <paramref name="misMatch"/> when it
        /// differs in number from the list the window holds.
        /// </summary>
        public void PopulateCompleteHostListFromPreviousJson(ref List<GroupListDataModel> completeHostList, string previousAnswer, ref bool misMatch, ref Dictionary<string, string> changes,
            ref bool selfComputerOnline, ref bool selfComputerInsession)
        {
            List<GroupListDataModel> online = new List<GroupListDataModel>(), insession = new List<GroupListDataModel>(), offline = new List<GroupListDataModel>();
            List<GroupListDataModel> rebuilt = new List<GroupListDataModel>();
            int before = completeHostList?.Count ?? 0;
            Fill(previousAnswer, ref online, ref insession, ref offline, ref rebuilt, ref changes, ref selfComputerOnline, ref selfComputerInsession);
            misMatch = rebuilt.Count != before;
            completeHostList = rebuilt;
        }

        private void Fill(string answer, ref List<GroupListDataModel> onlineList, ref List<GroupListDataModel> insessionList, ref List<GroupListDataModel> offlineList,
            ref List<GroupListDataModel> completeHostList, ref Dictionary<string, string> changes, ref bool selfComputerOnline, ref bool selfComputerInsession)
        {
            onlineList = new List<GroupListDataModel>();
            insessionList = new List<GroupListDataModel>();
            offlineList = new List<GroupListDataModel>();
            completeHostList = new List<GroupListDataModel>();
            if (changes == null)
                changes = new Dictionary<string, string>();
            selfComputerOnline = selfComputerInsession = false;
            List<ExecuteIncRefreshJson> hosts = ReadHosts(answer);
            string selfId = ini.Read("ID", "General Settings").Trim();
            Dictionary<string, int> previous = new Dictionary<string, int>();
            foreach (GroupListDataModel old in owner?.CompleteHostList ?? new List<GroupListDataModel>())
                if (old != null && !string.IsNullOrEmpty(old.MachineID))
                    previous[old.MachineID] = old.MachineStatus;

            foreach (ExecuteIncRefreshJson host in hosts)
            {
                GroupListDataModel item = ToModel(host);
                bool self = item.MachineID == selfId;
                item.SelfComputer = self ? Visibility.Visible : Visibility.Collapsed;
                completeHostList.Add(item);
                int oldStatus;
                if (previous.TryGetValue(item.MachineID ?? string.Empty, out oldStatus) && oldStatus != item.MachineStatus && !changes.ContainsKey(item.MachineName ?? string.Empty))
                    changes.Add(item.MachineName ?? string.Empty, item.MachineStatus == 1 ? "online" : item.MachineStatus == 2 ? "in session" : "offline");
                switch (item.MachineStatus)
                {
                    case 1:
                        onlineList.Add(item);
                        if (self) selfComputerOnline = true;
                        break;
                    case 2:
                        insessionList.Add(item);
                        if (self) selfComputerInsession = true;
                        break;
                    default:
                        offlineList.Add(item);
                        break;
                }
            }
        }

        /// <summary>The host_details entries of an answer, at its top or inside its message.</summary>
        public static List<ExecuteIncRefreshJson> ReadHosts(string answer)
        {
            try
            {
                if (string.IsNullOrEmpty(answer))
                    return new List<ExecuteIncRefreshJson>();
                JToken root = JToken.Parse(answer);
                JToken message = root.Type == JTokenType.Object ? root["message"] : null;
                if (message != null && message.Type == JTokenType.String && message.ToString().TrimStart().StartsWith("{"))
                    message = JToken.Parse(message.ToString());
                JToken hosts = (root.Type == JTokenType.Object ? root["host_details"] : null) ?? (message != null && message.Type == JTokenType.Object ? message["host_details"] : null);
                if (hosts == null || hosts.Type != JTokenType.Array)
                    return new List<ExecuteIncRefreshJson>();
                return hosts.ToObject<List<ExecuteIncRefreshJson>>() ?? new List<ExecuteIncRefreshJson>();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RPCViewer ReadHosts : " + ex.Message);
                return new List<ExecuteIncRefreshJson>();
            }
        }

        /// <summary>The row of one host, with the fields the incremental refresh sets.</summary>
        private GroupListDataModel ToModel(ExecuteIncRefreshJson host)
        {
            int status;
            int.TryParse(host.host_status, out status);
            Visibility share = owner.CheckForShareComputer(host.username, host.flag9, host.group_info);
            return new GroupListDataModel
            {
                MachineID = host.machine_id,
                MachineName = host.host_name,
                MachineStatus = status,
                IsOnline = status == 1,
                MachineOS = host.ihost_os,
                HostVersion = host.version,
                iHostVersion = host.iversion,
                UserTopic = host.username,
                Flag5 = host.flag5,
                Flag6 = host.flag6,
                Flag8 = host.flag8,
                Flag9 = host.flag9,
                Flag12 = host.flag12,
                HostOSDetail = host.host_os_version,
                AllowPasswordChange = host.flag1,
                AllowWindowsLogin = host.flag3,
                HostPublicIP = host.flag2,
                MachineEthernetID = host.flag4,
                Comments = host.comments,
                group_info = host.group_info,
                RemotedataStatus = host.remotedata_status,
                HostIPAddress = host.host_ip,
                BlockMessage = host.block,
                HostProxyAddress = host.proxy,
                SupportsIntegratedSound = CheckForSoundSupport(host.iversion, host.ihost_os),
                AllowRename = CheckForRenameSupport(host.iversion, host.ihost_os),
                ShowEndSession = status == 2 ? CheckForEndSession(host.iversion, host.ihost_os) : Visibility.Collapsed,
                GridBgColour = "#FFFFFF",
                // As the incremental refresh sets them: the share label, which the share menu's header reads;
                ShowShareLabel = share,
                // the hidden menu of a computer shared by another user, which puts it in the shared group (-2);
                SharedByHideContextMenu = owner.HideContextMenuForSharedByComputer(host.username, host.flag9),
                // the last session's times, which the computer's details and the Recently Accessed group read.
                HostLastAccessStartTime = owner.GetFormattedDateTime(host.viewer_last_session_time ?? string.Empty),
                HostLastAccessEndTime = owner.GetFormattedDateTime(host.viewer_session_close_time ?? string.Empty),
                HostRecentAccessTime = owner.GetDateFormateForHRATime(host.viewer_last_session_time ?? string.Empty),
                // The icon of its state (1 online, 2 in session, 3 offline), the shared one for a computer shared with the user;
                MachineIcon = share == Visibility.Visible ? owner.GetShareMachineIcon(host.MachineType, status == 1 ? 1 : status == 2 ? 2 : 3) : owner.GetMachineIcon(host.MachineType, status == 1 ? 1 : status == 2 ? 2 : 3),
                // an offline computer with a wake-on-LAN set-up (wol) gets its Wake-On-LAN button (TriggerWOL_Click reads WOLString);
                WOLEnabled = host.host_status == "0" && !string.IsNullOrEmpty(host.wol?.Trim()) ? Visibility.Visible : Visibility.Collapsed,
                WOLString = host.wol ?? string.Empty,
                // the backup state (flag7), "3" showing Manage backup.
                Flag7 = host.flag7 ?? string.Empty,
                ShowManageBackupButton = owner.CheckForBackupButtonVisibilty(host.flag7),
            };
        }
    }
}
