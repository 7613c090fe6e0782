/*
 * Plain data classes with lowercase and snake_case property names: a short text message with the
 * sender's machine ID and user name, and a session description holding the server, feature
 * toggles, policy IDs and connection identifiers.
 */
using System;

namespace GalviRio
{
    public class PerformanceHostWebsocketJson
    {
        public string msg { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
    }

    public class PerformanceHostDetails
    {
        public string serverUrl { get; set; }
        public string serverLatency { get; set; }
        public bool enableUDP { get; set; }
        public int udpSwitchingDelay { get; set; }
        public bool enableFT { get; set; }
        public bool enableBHS { get; set; }
        public bool enableChat { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableWhiteboard { get; set; }
        /// <summary>
        /// useSSL starts true on a new object; enableRemoteSound and lockOnSessionEnd start false
        /// explicitly.
        /// </summary>
        public bool useSSL { get; set; } = true;
        public bool enableRecording { get; set; }
        public bool enableRestart { get; set; }
        public bool enableRemoteSound { get; set; } = false;
        public bool lockOnSessionEnd { get; set; } = false;
        public string deploymentId { get; set; }
        public string policyUniqueId { get; set; }
        public string sessionKey { get; set; }
        /// <summary>
        /// connectionId is a 64-bit integer, while the other identifiers here are strings.
        /// </summary>
        public Int64 connectionId { get; set; }
        public string hostPublicIp { get; set; }
        public string hostVersion { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
        public string proxyIndex { get; set; }
    }
}
