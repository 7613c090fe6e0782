/*
 * Holds plain settings for a remote host session: the server address and latency, a set of on/off
 * switches for session features, and the identifiers of the deployment, policy, session and
 * connection. Every property has a public getter and setter, and the constructor does nothing, so
 * a new instance holds only default values until a caller fills it in.
 */
namespace GalviRio
{
    public class PerformanceHostDeatils
    {
        public string serverUrl { get; set; }
        public string serverLatency { get; set; }
        public bool enableUDP { get;  set; }
        public int udpSwitchingDelay { get; set; }
        public bool enableFT { get; set; }
        public bool enableBHS { get; set; }
        public bool enableChat { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableRecording{ get; set; }
        public bool enableRestart { get; set; }
        public bool enableRemoteSound { get; set; }
        public bool lockOnSessionEnd { get; set; }
        /// <summary>
        /// useSSL is the only property with an initializer, so it starts true while every other
        /// flag starts false, strings start null and numbers start zero.
        /// </summary>
        public bool useSSL { get; set; } = true;
        public string deploymentId { get; set; }
        public string policyUniqueId { get; set; }
        public string sessionKey { get; set; }
        public long connectionId { get; set; }
        public string hostPublicIp { get; set; }
        public string hostVersion { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
        public PerformanceHostDeatils()
        {

        }
    }
}
