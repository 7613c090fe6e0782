namespace GalviRio {
    /// <summary>
    /// LaunchClassicFT is implicitly 2.
    /// </summary>
    public enum RemotePCPerfSwitchCmd {
        LaunchClassicCoreViewer = 1,
        LaunchClassicFT,
    }

    /// <summary>
    /// Starts at 1017, so ExitApp is 1018 and CancelFTConnection is 1025; adding members in the
    /// middle shifts these codes.
    /// </summary>
    public enum RemotePCPerformanceCommand {
        ConnectToHost = 1017,
        ExitApp,
        ConnectToChat,
        ConnectToFTU,
        Restart,
        RestartSafeMode,
        CancelConnection,
        SendErrorReport,
        CancelFTConnection,
        // RPCPerformancePipe sends the exit under this name; the viewer's exit code is ExitApp (1018).
        ExitApplication = ExitApp
    }

    /// <summary>
    /// Starting at 2001 keeps these above the command range beginning at 1017.
    /// </summary>
    public enum RemotePCPerformanceGeneralCommands {    // always greater than 2000
        SessionId = 2001,
        WindowsLogin,
        UserWebSettingChange,
        UACModeSendAdminStatus,
        CloseAllAppBeforeExit
    }
}
