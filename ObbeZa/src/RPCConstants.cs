using System;
using System.Linq;

namespace ObbeZa
{
    // The constants the viewer and the host's transfer server share. The host's table is not in this
    // folder; the numbers below are the ones this viewer puts on the wire (the header bytes 2 and 3 of
    // the two renames are taken from the older rename code, which sends them as literals).

    /// <summary>Paths, commands and replies of the file-transfer window.</summary>
    public static class RPCConstants
    {
        /// <summary>Current folder of the remote (right) pane.</summary>
        public static string RightSourcePath = string.Empty;
        /// <summary>Current folder of the local (left) pane.</summary>
        public static string LeftSourcePath = string.Empty;

        /// <summary>
        /// Whether a pane's path is a folder: "", "\" and "Computer" (with or without a closing '\')
        /// stand for the drive list, as the transfer buttons test it.
        /// </summary>
        public static bool IsFolderPath(string path)
        {
            return path != "\\" && path.TrimEnd('\\') != "Computer" && path != "";
        }

        /// <summary>Transfer states reported in the transfer log payload.</summary>
        public const string FT_SUCCESS = "success";
        public const string FT_ABORTED = "aborted";
        public const string FT_UPLOAD = "upload";

        /// <summary>Extensions that are not transferred, each closed by '|'.</summary>
        public const string EXCLUDE_EXTN = ".tmp|.crdownload|.partial|";

        private static readonly Random random = new Random();

        /// <summary>Letters and digits, used to make temporary file names unique.</summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }

        /// <summary>First byte of a rename request.</summary>
        public enum Command
        {
            EMPTYRENAME = 0,
            RENAMETHEFILE = 2,
            RENAME = 3,
        }

        /// <summary>The host's 4-byte answer to a rename.</summary>
        public enum Acknowledgment
        {
            SUCCESS = 1,
            DESTINATIONALREADYCONTAINS = 2,
            WRITEPERMISSIONDENIED = 3,
        }

        /// <summary>Host OS codes as the launcher writes them to [machine id] HostOS.</summary>
        public enum OsType
        {
            Windows = 1,
            MacOs = 2,
            Android = 4,
            Linux = 6,
        }

        public enum MessageType
        {
            SimpleError = 1,
            ViewerDiscovery = 2,
        }

        public enum ViewerType
        {
            FileTransfer = 3,
        }
    }

    /// <summary>Connection types (App.connType) and the older rename replies.</summary>
    public static class Constants
    {
        public const int OLD_CLIENT = 1;
        public const int HTML5_WEBSOCKET = 2;
        public const int OLD_CLIENT_HTTPS = 3;
        public const int HTTPS_HTML5_WEBSOCKET = 4;

        public const string PipeSeperator = "|";

        public const int RENAME_SUCCESS = 1;
        public const int FILE_EXIST = 2;
        public const int FILE_EXIST_NO = 0;
    }

    /// <summary>Header strings of the message boxes.</summary>
    public static class Strings
    {
        public const string ERROR = "Error";
    }

    /// <summary>
    /// Commands and replies of the upload protocol (sent as one byte or as a 4-byte int). The engine's
    /// own logs give the chunk size ("File less than 50KB"), the resume command ("sending 35") and the
    /// UDP switch length ("-50 Len Sent"); the parallel-connection command is the 231 the download and
    /// the reconnection send before the second connection.
    /// </summary>
    public class NegAckResponse
    {
        public const int CHUNK_SIZE = 50 * 1024;
        public const int RPC_FT_CMD_UPLOAD = 21;
        public const int RPC_FT_CMD_UPLOAD_ACK = 22;
        public const int RPC_FT_CMD_UPLOAD_ACK_END = 23;
        public const int RPC_FT_CMD_SKIPITEM = 24;
        public const int RPC_FT_CMD_PATH_SEND_UPLOAD_DATA = -50;
        public const int RPC_FT_CMD_Parallel_Connection = 231;
        public const int RPC_FT_CMD_LOOP_COMPLETE_V2H = 27;
        public const int RPC_FT_CMD_V2H_RESUME_FILE = 35;
        public const int RPC_FT_CMD_V2H_SENDING_STOPPED = -2;
        public const int RPC_FT_CMD_V2H_COMPRESSION_ABORTED = -3;
    }

    public enum Ack
    {
        ACK_END = 0,
        ACK_NEW_FOLDER = 42,
    }

    public enum Nak
    {
        NAK_STOP_TRANSFER = 43,
    }

    /// <summary>The 172 the download sends in the same places (end of connection 1 over UDP, UDP switch).</summary>
    public enum PDU
    {
        PDU_Ready_To_Close_Socket_Con2 = 172,
    }

    public enum ConnectionType
    {
        CON_RDC_RELAY = 2,
        CON_RDC_DIRECT = 4,
    }

    public enum HeaderValues
    {
        EnumOptimizedDelete = 60,
    }

    /// <summary>Button sets of RPCMessageBox (its displayType).</summary>
    public enum AlertbuttonType
    {
        Ok_Only = 1,
        Yes_No = 3,
    }

    public enum ft_type
    {
        ft_upload = 1,
    }
}
