using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace GalviRio
{
    /// <summary>A connection the suite has open to a host (one per viewer session).</summary>
    public class ActiveConnectionDetails
    {
        public string HostMachineId { get; set; } = string.Empty;
        public string HostMachineName { get; set; } = string.Empty;
        public string Resource_Scheduler_Id { get; set; } = string.Empty;
        public Process CoreViewerProcess { get; set; }
        public bool IsPerformanceConnection { get; set; }
        public bool IsConnectionPool { get; set; }
        public string UserTopic { get; set; } = string.Empty;
        public int iHostVersion { get; set; }
        public int HostOS { get; set; }
        public bool IsHostServiceDeepIntegarted { get; set; }
        public string HostKey { get; set; } = string.Empty;
        public string HostOSUser { get; set; } = string.Empty;
        public string HostOSPass { get; set; } = string.Empty;
    }

    /// <summary>What the user typed in the host authentication popup.</summary>
    public class AuthenticationCredentials
    {
        public string HostPersonalKeyEntered { get; set; } = string.Empty;
        public string HostProfileUsernameEntered { get; set; } = string.Empty;
        public string HostProfilePasswordEntered { get; set; } = string.Empty;
        public bool IsHostAuthenticationRemembered { get; set; }
    }

    /// <summary>A request sent to a host to learn its state before connecting.</summary>
    public class GetHostStateDetails
    {
        public string HostMachineId { get; set; } = string.Empty;
        public string HostMachineName { get; set; } = string.Empty;
        public string Resource_Scheduler_Id { get; set; } = string.Empty;
        public ResponseFromHostMessageTo Operation { get; set; }
        public string UserTopic { get; set; } = string.Empty;
        public bool IsPerformanceConnection { get; set; }
        public bool IsConnectionPool { get; set; }
        public string WinAuthUserName { get; set; } = string.Empty;
        public string WinAuthPassword { get; set; } = string.Empty;
        public string PersonalKey { get; set; } = string.Empty;
    }

    /// <summary>A timer started for a request to a host, to give up when the host does not answer.</summary>
    public class HostConnectionTimer
    {
        public string HostMachineID { get; set; } = string.Empty;
        public ResponseFromHostMessageTo Operation { get; set; }
    }

    /// <summary>One group of the account (groups API and group pushes).</summary>
    public class GroupModel : IDisposable
    {
        [Newtonsoft.Json.JsonProperty("team_id")]
        public string TeamId { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty("team_name")]
        public string TeamName { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty("team_user")]
        public string TeamUser { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty("team_computer")]
        public string TeamComputer { get; set; } = string.Empty;
        /// <summary>Place of the group in the list; the built-in groups have a negative index.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Index { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>Answer of the groups API.</summary>
    public class GroupsJsonData
    {
        public string status { get; set; }
        public int code { get; set; }
        public List<GroupModel> message { get; set; }
    }

    /// <summary>A viewer connected to this computer.</summary>
    public class ConnectedViewerInfoClass
    {
        public string viewerMachineID { get; set; } = string.Empty;
        public string viewerName { get; set; } = string.Empty;
    }

    /// <summary>
    /// A websocket message queued for the listing thread (CQJson). A plain text message converts to
    /// and from it, for the programs that queue text only.
    /// </summary>
    public class CQJsonData
    {
        public CQType jsontype { get; set; }
        public string jsondata { get; set; } = string.Empty;

        public static implicit operator CQJsonData(string json)
        {
            return new CQJsonData { jsontype = CQType.None, jsondata = json };
        }

        public static implicit operator string(CQJsonData data)
        {
            return data?.jsondata;
        }
    }

    /// <summary>The host list as the broker sends it.</summary>
    public class HostsJsonData
    {
        public List<RemoteHostModel> host_details { get; set; } = new List<RemoteHostModel>();
        public string requested_user { get; set; } = string.Empty;
        public List<SchedulerHostDetailJson> schedule_hostdetails { get; set; } = new List<SchedulerHostDetailJson>();
    }

    /// <summary>A scheduled-access host of the host list.</summary>
    public class SchedulerHostDetailJson
    {
        public string scheduler_uid { get; set; } = string.Empty;
        public string resource_uid { get; set; } = string.Empty;
        public string machine_id { get; set; } = string.Empty;
    }

    /// <summary>Answer of the login API (message part).</summary>
    public class LoginAPIMessageClass
    {
        public string desc { get; set; } = string.Empty;
        public string username { get; set; } = string.Empty;
        public int error { get; set; }
        public string broker_server { get; set; } = string.Empty;
        public string app_password { get; set; } = string.Empty;
        public string maskEmail { get; set; } = string.Empty;
        public string maskPhoneNum { get; set; } = string.Empty;
        public string plan_type { get; set; } = string.Empty;
        public string account_status { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string access_token { get; set; } = string.Empty;
        public string hosts_allowed { get; set; } = string.Empty;
        public string trust_token { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string proxy_topic { get; set; } = string.Empty;
        public string ecomFlag { get; set; } = string.Empty;
        public string parent_user_creation_date { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
        public string comp_pref { get; set; } = string.Empty;
    }

    /// <summary>Answer of the login API.</summary>
    public class LoginAPIResultClass
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

    /// <summary>A host reached by attended access (one-time access code).</summary>
    public class AttendedAccessHostDetail
    {
        public string machine_id { get; set; } = string.Empty;
        public string version { get; set; } = string.Empty;
        public string host_name { get; set; } = string.Empty;
        public string host_ip { get; set; } = string.Empty;
        public string host_os_version { get; set; } = string.Empty;
        public string proxy { get; set; } = string.Empty;
        public string host_os { get; set; } = string.Empty;
        public string username { get; set; } = string.Empty;
        public string host_status { get; set; } = string.Empty;
        public string flag5 { get; set; } = string.Empty;
        public string flag3 { get; set; } = string.Empty;
        public string flag2 { get; set; } = string.Empty;
    }

    /// <summary>Answer of the attended-access session id lookup.</summary>
    public class AttendedSessionIDDetails
    {
        public List<AttendedAccessHostDetail> host_details { get; set; } = new List<AttendedAccessHostDetail>();
        public string requested_user { get; set; } = string.Empty;
    }

    /// <summary>Answer of the attended-access API.</summary>
    public class AttendedAccessAPIResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public AttendedAccessAPIMessage message { get; set; }
    }

    public class AttendedAccessAPIMessage
    {
        public string access_token { get; set; }
        public string broker_server { get; set; }
        public string host_desc { get; set; }
    }

    /// <summary>Computer settings a policy sets on a performance host.</summary>
    public class PerformanceHostComputerSettings
    {
        public bool blank_host_screen_insession { get; set; }
        public bool remote_sound { get; set; }
        public bool idle_timeout_status { get; set; }
        public int idle_timeout_minutes { get; set; }
        public bool lock_host_screen_onsession_end { get; set; }
        public bool file_transfer { get; set; }
        public bool block_remote_input { get; set; }
        public string Policy_unique_id { get; set; } = string.Empty;
        public string deployement_id { get; set; } = string.Empty;
    }

    /// <summary>Login state of the performance host (written to its settings file).</summary>
    public class PerformanceHostLogin
    {
        public bool Login { get; set; }
        public bool HostConfigured { get; set; }
        public string MachineID { get; set; } = string.Empty;
        public string EmailAddress { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Broker { get; set; } = string.Empty;
        public bool EnablePersonalKey { get; set; }
        public bool EnableWindowsAuth { get; set; }
        public bool RemoveWallpaper { get; set; }
        public bool showAccessDetails { get; set; }
        public string Token { get; set; } = string.Empty;
        public string PersonalKey { get; set; } = string.Empty;
    }

    /// <summary>Configuration state of the performance host.</summary>
    public class PerformanceHostConfigure
    {
        public bool HostConfigured { get; set; }
        public bool EnablePersonalKey { get; set; }
        public string PersonalKey { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
    }

    /// <summary>Rights of the account type on the performance host.</summary>
    public class PerformanceHostUserType
    {
        public bool EnableFileTransfer { get; set; }
        public bool EnableRestart { get; set; }
    }

    public class PerformanceHostProxyServer
    {
        public string url { get; set; } = string.Empty;
        public int latency { get; set; }
    }

    public class PerformanceHostProxyServerDetails
    {
        public Dictionary<string, PerformanceHostProxyServer> nearestServers { get; set; } = new Dictionary<string, PerformanceHostProxyServer>();
        public PerformanceHostProxyServer preferredServer { get; set; }
    }

    public class PerformanceHostRegistrationDetails
    {
        public string machineID { get; set; } = string.Empty;
        public string token { get; set; } = string.Empty;
        public string emailAddress { get; set; } = string.Empty;
        public string brokerServer { get; set; } = string.Empty;
        public string userName { get; set; } = string.Empty;
    }

    public class PerformanceHostFeaturesDetails
    {
        public bool showAccessDetails { get; set; }
        public bool enableHideWallPaper { get; set; }
        // As in ObriTo's SettingsData for the same file: file transfer, block input and remote
        // sound are on unless the file or a policy turns them off.
        public bool enableFileTransfer { get; set; } = true;
        public bool enableRecording { get; set; }
        public bool enableChat { get; set; }
        public bool enableUDP { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableRestart { get; set; }
        public bool enableBHS { get; set; }
        public bool enable_RemoteSound { get; set; } = true;
        public bool Idle_timeout_status { get; set; }
        public int Idle_timeout_minute { get; set; }
        public bool Lock_on_session_end { get; set; }
        public bool enableBlockInput { get; set; } = true;
        public string policy_unique_id { get; set; } = string.Empty;
        public string deployement_id { get; set; } = string.Empty;
    }

    public class PerformanceHostAccessControlSettingsDetails
    {
        public bool enableWindowsAuthentication { get; set; }
        public bool requestPermission { get; set; }
        public int requestExpiryMode { get; set; }
        public bool enablePersonalKeyAuthentication { get; set; }
        public string personalKey { get; set; } = string.Empty;
        public string personalKeyV2 { get; set; } = string.Empty;
    }

    /// <summary>The performance host's settings file.</summary>
    public class PerformanceHostSettingsJsonDetails
    {
        public bool configuredAsHost { get; set; }
        public bool enableHost { get; set; }
        public bool isRegistrationValid { get; set; }
        public PerformanceHostRegistrationDetails registration { get; set; } = new PerformanceHostRegistrationDetails();
        public PerformanceHostFeaturesDetails features { get; set; } = new PerformanceHostFeaturesDetails();
        public PerformanceHostAccessControlSettingsDetails accessControlSettings { get; set; } = new PerformanceHostAccessControlSettingsDetails();
    }

    /// <summary>Tells a host that the viewer logged in or out (websocket message).</summary>
    public class HostLoggInStateMessageTo
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public HostLoggInStateMessageToDetails message_details { get; set; }
    }

    public class HostLoggInStateMessageToDetails
    {
        public string type { get; set; }
        public string operation { get; set; }
        public string connection_type { get; set; }
        public string scheduler_uid { get; set; }
    }

    /// <summary>A host's answer to HostLoggInStateMessageTo.</summary>
    public class HostLoggedInResultDetails
    {
        public string state { get; set; } = string.Empty;
        public string connection_type { get; set; } = string.Empty;
        public string operation { get; set; } = string.Empty;
        public string from_machine_id { get; set; } = string.Empty;
        public string idle_time { get; set; } = string.Empty;
    }

    /// <summary>Answer of the host configuration API (message part).</summary>
    public class HostConfigureMessage
    {
        public string host_description { get; set; }
        public int error { get; set; }
        public string access_token { get; set; }
        public string proxy_topic { get; set; }
        public string message { get; set; }
    }

    public class HostConfigureJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

    /// <summary>The saved user names and session ids of the login window.</summary>
    public class UserLoggedDetailsJson
    {
        public UserNamesDetails Usernames { get; set; } = new UserNamesDetails();
        public SessionIDsDetails SessionIDs { get; set; } = new SessionIDsDetails();
    }

    public class UserNamesDetails
    {
        public List<string> UserNameList { get; set; } = new List<string>();
        public string CurrentUserName { get; set; } = string.Empty;
    }

    public class SessionIDsDetails
    {
        public List<string> SessionIDList { get; set; } = new List<string>();
    }

    /// <summary>The older XML form of the saved user names and session ids (StoredValues.xml).</summary>
    [XmlRoot("Data")]
    public class Data
    {
        public string[] SessionIDs { get; set; } = new string[0];
        public string[] Usernames { get; set; } = new string[0];
    }

    /// <summary>Account status push (websocket).</summary>
    public class UPDATEACCOUNTSTATUSINFO
    {
        public string account_type { get; set; }
        public string op { get; set; }
        public string type { get; set; }
    }

    /// <summary>Details of a chat started with a host.</summary>
    public class ChatDetails
    {
        public string best_proxy { get; set; }
        public string machine_id { get; set; }
        public string connection_id { get; set; }
        public string remote_machine_name { get; set; }
        public string remote_os { get; set; }
    }

    public class ChatMessageTO
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public ChatDataMessageToDetails message_details { get; set; }
    }

    public class ChatDataMessageToDetails
    {
        public string type { get; set; }
        public string chat_details { get; set; }
    }

    /// <summary>Answer of the host description check.</summary>
    public class AntiXSSHostDesc
    {
        public int code { get; set; }
        public AntiXSSHostDescMessage message { get; set; }
    }

    public class AntiXSSHostDescMessage
    {
        public string host_description { get; set; }
        public string message { get; set; }
    }

    /// <summary>Remove-host messages (websocket).</summary>
    public class RemoveHostMessageDetails
    {
        public string type { get; set; }
        public string machine_id { get; set; }
        public string hostdesc { get; set; }
        public string viewer_type { get; set; }
        public string viewer_name { get; set; }
        public string viewer_hostdesc { get; set; }
    }

    public class RemoveHostBrodcastMsg
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public RemoveHostMessageDetails message_details { get; set; }
    }

    public class RemoveHostHostDetailsAll
    {
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }
        public string group_info { get; set; }
        public string viewer_type { get; set; }
        public string viewer_name { get; set; }
        public string viewer_hostdesc { get; set; }
    }

    public class RemoveHostMessageDetailsAll
    {
        public string type { get; set; }
        public List<RemoveHostHostDetailsAll> host_details { get; set; } = new List<RemoveHostHostDetailsAll>();
    }

    public class RemoveHostBrodcastAllMsg
    {
        public string message_type { get; set; }
        public RemoveHostMessageDetailsAll message_details { get; set; }
    }

    public class RemoveHostMsgTypeDetails
    {
        public string machine_id { get; set; }
        public string machine_owner { get; set; }
        public string viewer_type { get; set; }
        public string viewer_name { get; set; }
        public string viewer_hostdesc { get; set; }
    }

    public class RemoveHostMsgType
    {
        public string message_type { get; set; }
        public RemoveHostMsgTypeDetails details { get; set; }
    }

    /// <summary>Answer of the remove-host API.</summary>
    public class RemoveHostJSPClass
    {
        public int code { get; set; }
        public RemoveHostJSPMessage message { get; set; }
        public int errorsCount { get; set; }
        public List<ErrorJsonItem> errors { get; set; }
    }

    public class RemoveHostJSPMessage
    {
        public string desc { get; set; }
    }

    public class MachineRemovedClass
    {
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }
    }

    public class WebDashBoardHostRemovedClass
    {
        public string type { get; set; }
        public string hostdesc { get; set; }
        public string machine_id { get; set; }
    }

    /// <summary>Answer of the video chat API.</summary>
    public class VideoChatAPIResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public VideoChatAPIMessage message { get; set; }
    }

    public class VideoChatAPIMessage
    {
        public VideoChatMeetingInfo meetingInfo { get; set; }
    }

    public class VideoChatMeetingInfo
    {
        public string guest_url { get; set; }
        public string host_url { get; set; }
    }

    public class VideoChatHostJson
    {
        public string guest_url { get; set; }
        public string viewername { get; set; }
    }

    /// <summary>Answer of the free-trial days API.</summary>
    public class FreeTraiAPIlResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public FreeTrialAPIMessage message { get; set; }
    }

    public class FreeTrialAPIMessage
    {
        public string trialDaysLeft { get; set; }
        public string subscription_type { get; set; }
    }

    /// <summary>Answer of the move API; message is JSON text of a MoveComputerMessageClass.</summary>
    public class MoveComputerClass
    {
        public string message { get; set; }
    }

    public class MoveComputerMessageClass
    {
        public string machine_desc { get; set; }
    }

    public class RenameSelfHostBrodcastMsg
    {
        public string message_type { get; set; }
        public RenameSelfHostDetails details { get; set; }
    }

    public class RenameSelfHostDetails
    {
        public string host_name { get; set; }
        public string flag5 { get; set; }
    }

    public class ErrorJson
    {
        public List<ErrorJsonItem> errors { get; set; }
    }

    public class ErrorJsonItem
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class ErrorResponse
    {
        public List<Dictionary<string, string>> errors { get; set; }
    }

    public class WebExceptionResponse
    {
        public List<ErrorJsonItem> errors { get; set; }
    }

    public class TWOFAResult
    {
        public string status { get; set; }
        public string message { get; set; }
    }

    public class GroupELementInfoClass
    {
        public string status { get; set; }
        public int code { get; set; }
    }

    public class FileVaultErrorMacClass
    {
        public string hostdesc { get; set; }
    }

    /// <summary>Name of the Windows edition (from WMI).</summary>
    public class OSInfo
    {
        public string fullName { get; set; } = string.Empty;
    }

    /// <summary>Names of keys the account's details are kept under in RPCSettings.ini.</summary>
    public static class CommonRWUtilInfo
    {
        public const string FreeTrailDays = "FreeTrailDays";
    }
}
