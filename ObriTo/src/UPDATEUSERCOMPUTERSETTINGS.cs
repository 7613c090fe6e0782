/*
 * Holds the first seven setting fields of userComputerSettingsJson plus a type string;
 * in_session_indicator and remote_sound are absent.
 */
namespace ObriTo
{
    public class UPDATEUSERCOMPUTERSETTINGS
    {
        public string concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; }
        public string sys_auth { get; set; }
        public string remote_reboot { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string file_transfer { get; set; }
        public string type { get; set; }
    }
}
