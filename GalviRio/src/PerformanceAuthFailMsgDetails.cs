using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Details of an authentication-failure message from the viewer; the property names are the
    /// JSON keys and must match exactly.
    /// </summary>
    public class PerformanceAuthFailMsgDetails
    {
        public bool isAuthenticated { get; set; }
        public bool isLocked { get; set; }
        /// <summary>
        /// waitTime is an int whose unit is not stated in the code shown.
        /// </summary>
        public int waitTime { get; set; }
        public bool enablePersonalKeyAuth { get; set; }
        public bool enableWindowsAuth { get; set; }
        public string authenticatedType { get; set; }
        public bool fileTransferAuth { get; set; }
        public bool hostLoggedInDifferentAccount { get; set; }
    }

    public class PerformanceSessionIDMsgDetails
    {
        public string sessionId { get; set; }
    }

    /// <summary>
    /// Every field here is a string, including connectionId and hostInitiated, so it deserializes
    /// whatever text the sender uses.
    /// </summary>
    public class PerformanceStartChatClientMsgDetails
    {
        public string machineId { get; set; }
        public string serverUrl { get; set; }
        public string connectionId { get; set; }
        public string hostVersion { get; set; }
        public string hostInitiated { get; set; }
    }

    public class PerformanceRequestPermissionMsgDetails
    {
        public string permissionStatus { get; set; }
    }
}
