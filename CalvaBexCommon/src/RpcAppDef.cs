/*
 * Holds the process-wide product identity flags and names, and the set of remote session feature
 * switches with their JSON names, defaults, comparison and log text.
 */
using System;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    /// <summary>
    /// Static product identity. IsHost selects the suffix, for example "CalvaBex Performance Host".
    /// </summary>
    public class RpcAppDef
    {
        /// <summary>
        /// Static and settable, so there is one value per process; left at its default of false,
        /// GetProductName ends in "Viewer".
        /// </summary>
        public static bool IsHost;
        public static bool IsUAC_Mode;
        public const string ProductDisplayName = "CalvaBex Performance";
        public const string CodecProductName = "CalvaBexCodec";
        public const string HelpDeskCodecEngineViewerName = "RPCHelpDeskCodecEngineViewer";

        public const string HostText = "Host";
        public const string ViewerText = "Viewer";
        
        public static string GetProductName()
        {
            return (ProductDisplayName + " " + (IsHost ? HostText : ViewerText));
        }
    }


    /// <summary>
    /// Feature switches that Newtonsoft reads from or writes to JSON under the names in the
    /// attributes. On deserialization the constructor runs first, so any switch missing from the
    /// JSON keeps the default set there.
    /// </summary>
    public class RpcAppFeatures
    {
        [JsonProperty("enableRecording")]
        public bool EnableRecording { get; set; }

        [JsonProperty("enableFileTransfer")]
        public bool EnableFileTransfer { get; set; }

        [JsonProperty("enableBHS")]
        public bool EnableBHS { get; set; }

        [JsonProperty("enableChat")]
        public bool EnableChat { get; set; }

        [JsonProperty("enableBlockInput")]
        public bool EnableBlockInput { get; set; }

        [JsonProperty("enableUDP")]
        public bool EnableUDP { get; set; }

        [JsonProperty("enableHideWallPaper")]
        public bool EnableHideWallpaper { get; set; }

        [JsonProperty("enableWhiteboard")]
        public bool EnableWhiteboard { get; set; }

        [JsonProperty("enableTakeScreenshot")]
        public bool EnableTakeScreenshot { get; set; }

        [JsonProperty("enableClipboard")]
        public bool EnableClipboard { get; set; }

        [JsonProperty("enableRestart")]
        public bool EnableRestart { get; set; }

        [JsonProperty("showAccessDetails")]
        public bool ShowAccessDetails { get; set; }

        [JsonProperty("enableWindowsAuthentication")]
        public bool EnableWindowsAuthentication { get; set; }

        /// <summary>
        /// Sets defaults for twelve switches: all on except EnableHideWallpaper and
        /// ShowAccessDetails. EnableWindowsAuthentication is not set here and keeps the bool
        /// default of false.
        /// </summary>
        public RpcAppFeatures()
        {
            this.EnableUDP = true;
            this.EnableRecording = true;
            this.EnableFileTransfer = true;
            this.EnableBHS = true;
            this.EnableChat = true;
            this.EnableBlockInput = true;
            this.EnableHideWallpaper = false;
            this.EnableWhiteboard = true;
            this.EnableTakeScreenshot = true;
            this.EnableClipboard = true;
            this.EnableRestart = true;
            this.ShowAccessDetails = false;
        }

        /// <summary>
        /// Compares twelve switches one by one and returns true only when all of them match; a null
        /// other gives false. This method overloads object.Equals rather than overriding it, so it
        /// is used only when the argument's static type is RpcAppFeatures.
        /// </summary>
        public bool Equals(RpcAppFeatures other)
        {
            if (this == null || other == null)
                return false;

            return EnableRecording == other.EnableRecording &&
                EnableFileTransfer == other.EnableFileTransfer &&
                EnableBHS == other.EnableBHS &&
                EnableChat == other.EnableChat &&
                EnableBlockInput == other.EnableBlockInput &&
                EnableUDP == other.EnableUDP &&
                EnableHideWallpaper == other.EnableHideWallpaper &&
                EnableWhiteboard == other.EnableWhiteboard &&
                EnableTakeScreenshot == other.EnableTakeScreenshot &&
                EnableClipboard == other.EnableClipboard &&
                EnableRestart == other.EnableRestart &&
                ShowAccessDetails == other.ShowAccessDetails;
        }

        /// <summary>
        /// Builds a log line with lowercase true and false. A default instance gives text starting
        /// "UDP: true, Recording: true" and ending ", Restart: true, AccessDetails: false".
        /// </summary>
        public override string ToString()
        {
            var detail = "UDP: " + this.EnableUDP.ToString().ToLower();
            detail += ", Recording: " + this.EnableRecording.ToString().ToLower();
            detail += ", File Transfer: " + this.EnableFileTransfer.ToString().ToLower();
            detail += ", BHS: " + this.EnableBHS.ToString().ToLower();
            detail += ", Chat: " + this.EnableChat.ToString().ToLower();
            detail += ", BlockInput: " + this.EnableBlockInput.ToString().ToLower();
            detail += ", Hide Wallpaper: " + this.EnableHideWallpaper.ToString().ToLower();
            detail += ", Whiteboard: " + this.EnableWhiteboard.ToString().ToLower();
            detail += ", Take Screenshot: " + this.EnableTakeScreenshot.ToString().ToLower();
            detail += ", Clipboard: " + this.EnableClipboard.ToString().ToLower();
            detail += ", Restart: " + this.EnableRestart.ToString().ToLower();
            detail += ", AccessDetails: " + this.ShowAccessDetails.ToString().ToLower();

            return detail;
        }
    }
}
