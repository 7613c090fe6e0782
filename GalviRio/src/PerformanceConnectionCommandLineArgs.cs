using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Settings handed to the performance viewer, presumably serialized with Json.NET, so the
    /// property names are the wire keys and must not be renamed.
    /// </summary>
    public class PerformanceConnectionCommandLineArgs
    {
        /// <summary>
        /// The int flags are sent as numbers rather than booleans; the code here sets no meaning
        /// beyond the value passed.
        /// </summary>
        public int enableConsole { get; set; }
        public string appMode { get; set; }
        public string url { get; set; }
        public int useSSL { get; set; }
        public string userName { get; set; }
        public string machineId { get; set; }
        public string machineDesc { get; set; }
        public string token { get; set; }
        public int enableUDP { get; set; }
        public int enableClipboard { get; set; }
        public int udpSwitchingDelay { get; set; }
        public int enableFileTransfer { get; set; }
        public int enableRemotePrint { get; set; }
        public string hostIP { get; set; }
        public string tokenOwner { get; set; }
        public string sessionKey { get; set; }
        public long connectionId { get; set; }
        public string remoteVersion { get; set; }
        public string viewerName { get; set; }
        /// <summary>
        /// Process id of the launching process, passed so the viewer knows which process it belongs
        /// to.
        /// </summary>
        public int parentProcessId { get; set; }
        public long hardwareStatus { get; set; }
        public int enableClassicFT { get; set; }
        public int enableClassicWhiteboard { get; set; }
        public int enableChat { get; set; }
        public int enableWhiteboard { get; set; }
        public int enableRecording { get; set; }
        public int enableBHS { get; set; }
        public int enableTakeScreenshot { get; set; }
        public int enableBlockRemoteInput { get; set; }
        public int enableRestart { get; set; }
        public int inactivityTimeout { get; set; }
        public int enableAutoLogin { get; set; }
        public int enableRemoteSound { get; set; }
        public int enableLockOnSessionEnd { get; set; }
        public int enableAutoRecording { get; set; }
        public int attendedAccess { get; set; }
        public string deploymentId { get; set; }
        public string policyId { get; set; }
        public string recordingPath { get; set; }
        public string encryptKeySelectMode { get; set; }
        /// <summary>
        /// Unlike the other switches, the scheduled-access fields are strings, so their values go
        /// over the wire as text.
        /// </summary>
        public string enableScheduledAccess { get; set; }
        public string enableBHSBRIScheduledAccess { get; set; }
        public string scheduledStartTime { get; set; }
        public string scheduledEndTime { get; set; }
        public string sessionDisconnectOnSheduleEnd { get; set; }
        public string notifyUserBeforeSessionEnd { get; set; }
        /// <summary>
        /// Process id of this UI process, carried separately from parentProcessId.
        /// </summary>
        public int uiProcessId { get; set; }
        public string eventPrefix { get; set; }
        public string proxyIndex { get; set; }
    }
}
