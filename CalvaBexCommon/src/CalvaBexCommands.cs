/*
 * Lists the command names as string constants; the value, not the field name, is what is sent and
 * compared, and as const values they are copied into compiled callers.
 */
namespace CalvaBex.Common
{
    public class CalvaBexCommands
    {
        public const string START_HOST = "startHost";
        public const string START_VIEWER = "startViewer";
        public const string HOST_NOT_READY = "hostNotReady";
        public const string START_CHAT_SERVER = "startChatServer";
        public const string START_CHAT_CLIENT = "startChatClient";
        public const string START_FTU_SERVER = "startFTUServer";
        public const string START_FTU_CLIENT = "startFTUClient";
        public const string RESTART_HOST = "restartHost";
        public const string GET_HOST_FEATURES = "getHostFeatures";
        public const string HOST_FEATURES = "hostFeatures";
        public const string AUTHENTICATE_HOST_RESPONSE = "authenticateHostResponse";
        public const string HOST_DETAIL_UPDATE = "hostDetailUpdate";
        public const string CLOSE_FTU_SERVER = "closeFTUServer";
        public const string BROKER_NOT_READY = "brokerNotReady";
        public const string CODEC_VIEWER_EXIT = "codecViewerExit";
        /// <summary>
        /// The value "passSessionId" leaves out the word log that the field name carries.
        /// </summary>
        public const string PASS_LOG_SESSION_ID = "passSessionId";
        public const string REQUEST_PERMISSION_NEEDED = "requestPermissionNeeded";
        public const string FTU_LOGOFF_RESPONSE = "ftuLogOffResponse";
        public const string UPLOAD_HOST_LOG = "uploadHostLog";
        public const string INVALID_TOKEN = "invalidToken";
        public const string CODEC_HOST_EXIT = "codecHostExit";
        /// <summary>
        /// The value spells out FileTransfer in full, unlike the FTU short form in the field name.
        /// </summary>
        public const string HOST_NOT_READY_FTU = "hostNotReadyFileTransfer";
    }
}
