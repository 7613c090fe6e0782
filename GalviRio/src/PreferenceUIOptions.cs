/*
 * Holds a set of public on/off preference switches. No logic ties one field to another, and each
 * field stays false until a caller sets it, so a new instance means every option is off.
 */
namespace GalviRio
{
    public class PreferenceUIOptions
    {
        public bool SystemPowerOptions;
        
        public bool WakeOnLan;
        
        public bool RemoveWallPaper;
        
        public bool MinimizedSystemTray;
        
        public bool ShowWhoIsAccessing;
        
        public bool UseHardwareAcceleration;

        public bool AllowWindowsLogin;
        
        public bool EnableAutoRecording;
        
        public bool BlankHostScreen;
        
        public bool RemotePrint;
        
        public bool ConnectViaActiveSession;
        
        public bool StartWithWindows;

        public bool VirtualDisplay;
    }
}
