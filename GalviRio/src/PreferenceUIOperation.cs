/*
 * Identifies a preference option, from Default at 0 to ConnectionRequestPermission at 20.
 */
namespace GalviRio {
    public enum PreferenceUIOperation {
        /// <summary>
        /// Later members take implicit values one apart, so adding one mid-list shifts every number
        /// after it.
        /// </summary>
        Default = 0,
        RemoveWallPaper,
        DisableAeroTheme,
        DisableFontSmothing,
        MinimizedSystemTray,
        ShowDesktopNotification,
        ShowWhoIsAccessing,
        SendKeyCombinations,
        EnableLAN,
        EnableUDP,
        EnableH265,
        SyncRemoteCursor,
        EnableClassicMenu,
        UseHardwareAcceleration,
        ConnectToRDP,
        AllowWindowsLogin,
        StartRPCWithWindows,
        EnableAutoRecording,
        EnableSystemTheme,
        CompactView,
        ConnectionRequestPermission
    }

}
