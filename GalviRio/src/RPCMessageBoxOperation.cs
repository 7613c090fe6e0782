/*
 * Identifies which message box or prompt is being handled, covering errors, confirmations and
 * cannot-connect cases.
 */
namespace GalviRio {
    public enum RPCMessageBoxOperation {
        /// <summary>
        /// Only Default is set; the rest count up by one, so CannotConnectSchVideoChat is 25 and
        /// inserting a member renumbers every later one.
        /// </summary>
        Default = 0,
        WhiteboardError,
        EndsessionConfirmationPopup,
        ClearCredentialsOfHost,
        ClearCredentialsOfAllHosts,
        DisableNow,
        TrayExit,
        Filevault,
        CancelledAccount,
        RemoveHostFailed,
        RemovePersonalKey,
        DesktopShortcutReplace,
        WOLSelectMediator,
        Shortcut,
        LogOutInvalidToken,
        PasswordChanged,
        FileTransferError,
        ChatError,
        CannotConnectNotAvailable,
        CannotConnectIdleTimeOut,
        CannotConnectOldSchHost,
        VirtualDisplay2Monitors,
        SchedulerConnectionFailed,
        CannotConnectSchFileTransfer,
        CannotConnectSchCommandLine,
        CannotConnectSchVideoChat
    }

}
