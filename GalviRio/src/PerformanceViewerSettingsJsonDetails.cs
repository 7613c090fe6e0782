/*
 * Plain data classes for viewer-side settings and messages: connection timing and error info, a
 * root settings object with registration, per-machine session credentials, user type, computer
 * settings and preferences, plus flat login and user-type shapes and outgoing message payloads.
 * None has behaviour beyond property initializers.
 */
using System;
using System.Collections.Generic;

namespace GalviRio
{
    public class PerformanceConnectionTimeInfo
    {
        public DateTime StartTime { get; set; }
        public string ProxyPairTime { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class PerformanceViewerSettingsJsonDetails
    {
        /// <summary>
        /// registration is a public field, the only member of this class that isn't a property, and
        /// starts null.
        /// </summary>
        public PerformanceViewerRegistrationDetails registration;
        public bool isRegistrationValid { get; set; }
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }

        /// <summary>
        /// One entry per remote machine, each pairing a machineID with stored authentication;
        /// starts null until assigned.
        /// </summary>
        public List<PerformanceViewerSessionSettingsDetails> sessionSettings { get; set; }
        public PerformanceViewerUserTypeDetails userTypeInfo { get; set; }

        public PerformanceViewerUserComputerSettingsDetails userComputerSettings { get; set; }

        public PerformanceViewerPreferenceSettingsDetails preferenceSettings { get; set; }
    }

    public class PerformanceViewerRegistrationDetails
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token { get; set; }
    }

    public class PerformanceViewerSessionSettingsDetails
    {
        public string machineID { get; set; }
        public PerformanceViewerAuthenticationDetails authentication { get; set; }
    }

    /// <summary>
    /// Stores per-session credentials; personalKey and personalKeyV2 parallel the two key fields
    /// the host settings code writes.
    /// </summary>
    public class PerformanceViewerAuthenticationDetails
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Every string starts empty rather than null on a new instance.
    /// </summary>
    public class PerformanceViewerUserTypeDetails
    {
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
    }
    /// <summary>
    /// All values are strings; only the first four start empty, and the rest start null.
    /// </summary>
    public class PerformanceViewerUserComputerSettingsDetails
    {
        public string file_transfer { get; set; } = string.Empty;
        public string remote_print { get; set; } = string.Empty;
        public string remote_reboot { get; set; } = string.Empty;
        public string sys_auth { get; set; } = string.Empty;
        public string enable_concurrent_remote_sessions { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string in_session_indicator { get; set; }
    }
    public class PerformanceViewerPreferenceSettingsDetails
    {
        public bool enable_recording { get; set; }
        /// <summary>
        /// The size limit is kept as a string that defaults to "0".
        /// </summary>
        public string recording_size_limit { get; set; } = "0";
    }

    /// <summary>
    /// Flat PascalCase form that parallels PerformanceViewerUserTypeDetails and
    /// PerformanceViewerUserComputerSettingsDetails.
    /// </summary>
    public class PerformanceViewerGetUserType
    {
        public string Topic { get; set; }
        public string PlanDesc { get; set; }
        public string UserType { get; set; }
        public string SystemAuth { get; set; }
        public string FileTransfer { get; set; }
        public string ConcurrentSessions { get; set; }
        public string RemoteReboot { get; set; }
        public string RemotePrint { get; set; }
        public string SessionRecording { get; set; }
        public string VideoChat { get; set; }
        public string RemoteSound { get; set; }
        public string InSessionIndicator { get; set; }
    }

    /// <summary>
    /// Login payload; Inacitivity and AutoRecordingSizeLimit line up with inactivityTimeout and
    /// recording_size_limit in the settings object.
    /// </summary>
    public class PerformanceViewerLogin
    {
        public bool Login { get; set; }

        public string MachineID { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string Broker { get; set; }
        public string RecordingFilePath { get; set; }
        public int Inacitivity { get; set; }
        public string Topic { get; set; }
        public string FirstName { get; set; }

        public bool EnableAutoRecording { get; set; }
        public string AutoRecordingSizeLimit { get; set; }
    }

    /// <summary>
    /// Outgoing message envelope: a type string, nested details, and the target machine and user.
    /// </summary>
    public class PerformanceViewerMsgToClass
    {
        public string message_type { get; set; }
        public PerformanceViewerMsgToMessageDetailsClass message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }

    public class PerformanceViewerMsgToMessageDetailsClass
    {
        public string msg { get; set; } = string.Empty;
        public string viewer_username { get; set; } = string.Empty;
        public string viewer_topicid { get; set; } = string.Empty;
    }
    /// <summary>
    /// Connection request details, all strings, including flag-like values and connectionId, which
    /// PerformanceHostDetails holds as Int64.
    /// </summary>
    public class PerformanceViewerMsgToMessageDetails
    {
        public string machineId { get; set; }
        public string userName { get; set; }
        public string viewerVersion { get; set; }
        public string remoteOS { get; set; }
        public string viewerIp { get; set; }
        public string hostName { get; set; }
        public string viewerName { get; set; }
        public string registeredEmailId { get; set; }
        public string fileTransferAuth { get; set; }
        public string enableAuth { get; set; }
        public string personalKey { get; set; }
        public string userNameWin { get; set; }
        public string password { get; set; }
        public string sessionKey { get; set; }
        public string connectionId { get; set; }
        public string enableFT { get; set; }
        public string enableRemotePrint { get; set; }
        public string allowDeny { get; set; }
        public string lut { get; set; }
        public string lst { get; set; }
        public string isReconnection { get; set; }
        public string proxyIndex { get; set; }
        public string vproxy { get; set; }
    }
}
