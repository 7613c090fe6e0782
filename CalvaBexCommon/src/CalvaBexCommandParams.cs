/*
 * Defines the string keys for command parameters: connection settings, feature switches,
 * authentication state and host or viewer identity. The value of each constant, not its field
 * name, is the key that gets written and matched. These are const fields, so compiled callers in
 * other assemblies keep their own copy of each value, and changing one means rebuilding every
 * assembly that uses it.
 */
namespace CalvaBex.Common
{
    public class CalvaBexCommandParams
    {
        public const string USE_SSL = "useSSL";
        public const string SERVER_URL = "serverUrl";
        public const string SERVER_LATENCY = "serverLatency";
        public const string MACHINE_ID = "machineId";
        public const string CONNECTION_ID = "connectionId";
        public const string ENABLE_UDP = "enableUDP";
        /// <summary>
        /// The key here is "enableFT". It is a different string from the "enableFileTransfer" JSON
        /// name on RpcAppFeatures.EnableFileTransfer, so the two must not be swapped when features
        /// are mapped between them.
        /// </summary>
        public const string ENABLE_FILE_TRANSFER = "enableFT";
        public const string ENABLE_BHS = "enableBHS";
        public const string ENABLE_CHAT = "enableChat";
        public const string ENABLE_CLIPBOARD = "enableClipboard";
        public const string ENABLE_BLOCK_INPUT = "enableBlockInput";
        public const string ENABLE_TAKE_SCREENSHOT = "enableTakeScreenshot";
        public const string ENABLE_WHITEBOARD = "enableWhiteboard";
        public const string ENABLE_RECORDING = "enableRecording";
        public const string ENABLE_RESTART = "enableRestart";
        public const string UDP_SWITCHING_DELAY = "udpSwitchingDelay";
        /// <summary>
        /// The value "enableRemoveWallpaper" differs from the "enableHideWallPaper" JSON name on
        /// RpcAppFeatures.EnableHideWallpaper.
        /// </summary>
        public const string ENABLE_REMOVE_WALLPAPER = "enableRemoveWallpaper";
        public const string RESTART_MODE = "restartMode";

        public const string USER_NAME = "userName";
        public const string ENABLE_AUTH = "enableAuth";
        public const string ENABLE_PERSONALKEY_AUTH = "enablePersonalKeyAuth";
        public const string ENABLE_WINDOWS_AUTH = "enableWindowsAuth";
        public const string PERSONAL_KEY = "personalKey";
        public const string PASSWORD = "password";
        public const string IS_AUTHENTICATED = "isAuthenticated";
        public const string NEED_ACCESS_PERMISSION = "needAccessPermission";
        public const string IS_LOCKED = "isLocked";
        public const string WAIT_TIME = "waitTime";
        public const string SESSION_KEY = "sessionKey";
        public const string USER_NAME_WIN = "userNameWin";
        public const string FILE_TRANSFER_AUTH = "fileTransferAuth";
        public const string AUTHENTICATED_TYPE = "authenticatedType";
        public const string VIEWER_IP = "viewerIp";
        public const string VIEWER_LAST_SESSION_TIME = "viewerLastSessionTime";
        public const string ENCRYPT_KEY_SELECT_MODE = "encryptKeySelectMode";
        /// <summary>
        /// The value is "hostpublicIp" with a lowercase p, unlike the camel case of the other keys,
        /// so any code that matches keys exactly must use this spelling.
        /// </summary>
        public const string HOST_PUBLIC_IP = "hostpublicIp";
        public const string VIEWER_VERSION = "viewerVersion";
        public const string HOST_VERSION = "hostVersion";
        public const string HOST_NAME = "hostName";
        public const string VIEWER_NAME = "viewerName";
        public const string SESSION_ID = "sessionId";
        public const string PERMISSION_STATUS = "permissionStatus";
        public const string REMOTE_OS = "remoteOS";
        public const string LOG_PATH = "logPath";
        public const string HOST_INITIATED = "hostInitiated";
        public const string BROWSER_ID = "browserId";
    }
}
