/*
 * Plain data classes that Newtonsoft.Json maps to and from a settings document; the root holds
 * registration details, a feature set and access control settings as nested objects, plus three
 * flags of its own.
 */
using Newtonsoft.Json;

namespace ObriTo
{
    public class SettingsJsonData
    {
        /// <summary>
        /// A public field rather than a property; Json.NET still reads and writes it, because it
        /// serializes public fields by default.
        /// </summary>
        [JsonProperty(PropertyName = "registration")]
        public Registration registration;

        /// <summary>
        /// With no JsonProperty attribute, the JSON key is the member name exactly as written.
        /// </summary>
        public bool isRegistrationValid { get; set; }

        public bool configuredAsHost { get; set; }

        public bool enableHost { get; set; }

        [JsonProperty(PropertyName = "features")]
        public Features features { get; set; }

        [JsonProperty(PropertyName = "accessControlSettings")]
        public AccessControlSettings accessControlSettings { get; set; }

    }

    public class Registration
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token {get; set;}
    }

    public class Features
    {
        public bool enableRecording { get; set; }
        public bool enableBHS { get; set; }
        public bool enableChat { get; set; }
        public bool enableUDP { get; set; }
        public bool enableHideWallPaper { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableRestart { get; set; }
        /// <summary>
        /// If a JSON document omits this key, deserialization leaves the initializer's true in
        /// place, while the unmarked bools fall back to false.
        /// </summary>
        public bool enableFileTransfer { get; set; } = true;
        public bool showAccessDetails { get; set; }
        public bool enableBlockInput { get; set; } = true;
        public bool enable_RemoteSound { get; set; } = true;
        public bool Idle_timeout_status { get; set; }
        /// <summary>
        /// Stays 0 when the key is absent from the JSON.
        /// </summary>
        public int Idle_timeout_minute { get; set; }
        public bool Lock_on_session_end { get; set; }
        public string policy_unique_id { get; set; }
        public string deployement_id { get; set; }
    }

    /// <summary>
    /// Read from the accessControlSettings key of the root object.
    /// </summary>
    public class AccessControlSettings
    {
        public bool enablePersonalKeyAuthentication { get; set; }
        public bool enableWindowsAuthentication { get; set; }
        public string  personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public bool requestPermission { get; set; }
        public int requestExpiryMode { get; set; }
    }
}
