/*
 * Builds one shared object holding Windows kernel-object name strings, nearly all in the Global\
 * namespace and stamped with the static PrefixForGlobalEvents. GetInstance creates the instance
 * lazily under a lock. At that moment every field initializer runs and reads the prefix, and one
 * also reads the current user name, so the fields keep the values current at construction. The
 * three GET_ methods instead build their names on each call from a machine value and the prefix as
 * it is at that call.
 */
using System;

namespace GalviRio
{
    internal class PredefinedGlobalEvents
    {
        /// <summary>
        /// The outer null test skips the lock once the instance exists. The inner test runs while
        /// the lock is held, so a second thread that was waiting on the lock does not build another
        /// instance after the first thread finishes.
        /// </summary>
        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                if (instance is null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        if (instance is null)
                        {
                            instance = new PredefinedGlobalEvents();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Reads the prefix on every call, so a prefix change made after GetInstance appears here
        /// but not in the fields. The prefix comes before the machine name: with the default prefix
        /// and machineName PC1 the result is Global\RPCPC1CancelEvent. A null machineName
        /// interpolates as empty, giving Global\RPCCancelEvent.
        /// </summary>
        public string GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP(string machineName) { return $@"Global\{PrefixForGlobalEvents}{machineName}CancelEvent"; }
        /// <summary>
        /// Unlike the cancel name, the machine name comes first and an underscore separates it from
        /// the prefix: machineName PC1 gives Global\PC1_RPCDrawEvent.
        /// </summary>
        public string GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(string machineName) { return $@"Global\{machineName}_{PrefixForGlobalEvents}DrawEvent"; }
        /// <summary>
        /// Same layout as the draw name but keyed by a machine ID: ID 42 gives
        /// Global\42_RPCPrintScreen.
        /// </summary>
        public string GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(string machineID) { return $@"Global\{machineID}_{PrefixForGlobalEvents}PrintScreen"; }

        /// <summary>
        /// Environment.UserName is read once, when the singleton is constructed, and appended with
        /// no separator: user user1 gives Global\RPCOpenuser1.
        /// </summary>
        public string EVENT_OPEN_SUITE = $@"Global\{PrefixForGlobalEvents}Open" + Environment.UserName;
        /// <summary>
        /// These are public settable instance fields, not constants, so assigning one changes the
        /// name seen by every user of the shared instance.
        /// </summary>
        public string EVENT_LOGOUT_FOR_CERT_ERROR = $@"Global\{PrefixForGlobalEvents}LogoutforcertError";
        public string EVENT_LOGOUT_FOR_IP_BLOCKED = $@"Global\{PrefixForGlobalEvents}Logoutforipblocked";
        public string EVENT_REFRESH_ACCESSED_HOST_UI = $@"Global\{PrefixForGlobalEvents}AccessedHostUIEvent";
        public string EVENT_IP_WHITE_LIST = $@"Global\{PrefixForGlobalEvents}IPWhiteListEvent";
        public string EVENT_FT_POLICY_CHANGE = $@"Global\{PrefixForGlobalEvents}FTPolicyChange";
        public string EVENT_CHANGE_DRAK_LIGHT_THEME = $@"Global\{PrefixForGlobalEvents}ChangeTheme";

        public string EVENT_RESTART_FULLSUITE_UI_TO_VIEWERSERVICE = $@"Global\{PrefixForGlobalEvents}RestartUI";
        public string EVENT_RESTART_VIEWERONLY_UI_TO_VIEWERSERVICE = $@"Global\{PrefixForGlobalEvents}RestartViewerUI";
        public string EVENT_RESTART_REGULARHOST_UI_TO_VIEWERSERVICE = $@"Global\{PrefixForGlobalEvents}RestartRegularHostUI";
        public string EVENT_VMD_MODIFIY_TO_VIEWERSERVICE = $@"Global\{PrefixForGlobalEvents}VirtualMonitorDriverModifyEvent";
        public string EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE = $@"Global\{PrefixForGlobalEvents}VirtualMonitorDriverModifiedEvent";

        /// <summary>
        /// Only the text after Global\ and the prefix tells these names apart, so a new entry needs
        /// text no other field uses. Near pairs such as Authenticating and Authenticated, or
        /// Connecting and StartConnecting, are already distinct strings.
        /// </summary>
        public string EVENT_CONNECTING_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}Connecting";
        public string EVENT_AUTHENTICATING_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}Authenticating";
        public string EVENT_AUTHENTICATED_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}Authenticated";
        public string EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}WaitingforthePermission";
        public string EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}WaitingfortheDecline";
        public string EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}AuthenticationCancelled";
        public string EVENT_CLOSE_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}CloseShortut";
        public string EVENT_NO_HOST_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}NoHost";
        public string EVENT_CONNECTION_IN_PROGRESS_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}ConnectionInProgress";
        public string EVENT_FT_BLOCKED_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}FTBlocked";
        public string EVENT_CONNECTION_EXIST_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}Connectionexist";
        public string EVENT_CONCURRENT_DISABLE_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}ConcurrentDisable";
        public string EVENT_OFFLINE_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}OfflineShortcut";
        public string EVENT_POPUP_WINDOWS_HIDE_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}PopupWindowHide";
        public string EVENT_HOST_NOT_IN_LOGGED_IN_ACCOUNT_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}HostNotInLoggedInAccount";
        public string EVENT_START_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}StartShortcut";
        public string EVENT_CONNECTION_DENIED_TO_SHORTCUT = $@"Global\{PrefixForGlobalEvents}ConnectionDenied";
        public string EVENT_START_CONNECTING_FROM_SHORTCUT = $@"Global\{PrefixForGlobalEvents}StartConnecting";
        public string EVENT_CANCEL_CONNECTION_FROM_SHORTCUT = $@"Global\{PrefixForGlobalEvents}CancelConnection";

        public string EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP = $@"Global\{PrefixForGlobalEvents}BlankHostDriverOperationDone";
        /// <summary>
        /// The trailing underscore is part of the stored string: with the default prefix this is
        /// Global\RPCExitCodecAbort_viewer_.
        /// </summary>
        public string EVENT_EXIT_ABORT_TO_CODEC_ENGINE_VIEWER = $@"Global\{PrefixForGlobalEvents}ExitCodecAbort_viewer_";
        public string EVENT_EXIT_ABNORMAL_TO_CODEC_ENGINE_VIEWER = $@"Global\{PrefixForGlobalEvents}ExitCodecAbnormal_viewer_";

        /// <summary>
        /// The only name here without Global\, so under Windows naming it resolves in the creating
        /// session's local namespace. The prefix starts the string, giving RPC-Chat-Close- by
        /// default.
        /// </summary>
        public string EVENT_CLOSE_TO_CODE_CHAT = $@"{PrefixForGlobalEvents}-Chat-Close-";
        public string EVENT_BRING_TO_FRONT_CHAT = $@"Global\{PrefixForGlobalEvents}-Chat-BringToFront-";
        public string EVENT_UPDATE_FLAG12_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}UpdateDeployPackageEvent";
        public string EVENT_RENAME_HOST_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}RenameHost";
        public string EVENT_REMOTE_REBOOT_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}RemoteRebootEvent";
        public string EVENT_REMOVE_HOST_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}RemoveHost";
        public string EVENT_MACHINE_REMOVED_FROM_VIEWER_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}MachineRemovedFromViewer";
        public string EVENT_CHANGE_SELF_PK_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}ChangeSelfPKey";
        public string EVENT_MESSAGETO_HOST_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}MessageToHost";
        public string EVENT_END_INSESSION_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}EndInSession";
        public string EVENT_START1_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}StartEvent1";
        public string EVENT_GROUP_INFO_UPDATE_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}GroupInfoUpdate";
        public string EVENT_CHAT_OPEN_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}ChatOpenFromHost";
        public string EVENT_CLOSE_CONNECTION_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}CloseConnection";
        public string EVENT_ALLOW_WIN_AUTH_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}AllowWindowAuthEventforService";
        public string EVENT_BHS_INSTALL_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}BlankHostScreenInstall";
        public string EVENT_BHS_UNINSTALL_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}BlankHostScreenUninstall";
        public string EVENT_PRINTER_INSTALL_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}PrinterInstall";
        public string EVENT_PRINTER_UNINSTALL_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}PrinterUnInstall";
        public string EVENT_WOL_UPDATE_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}WolUpdate";
        public string EVENT_WOL_VIA_SUITE_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}WOLviasuite";
        public string EVENT_PROXY_CHANGE_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}ProxyChangeMessageToHost";
        public string EVENT_FORCE_RESTART_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}ForceServiceRestart";
        public string EVENT_VIDEO_CHAT_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}VideoChatToHost";
        public string EVENT_INSTANT_END_INSESSION_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}InstantEndInSession";
        public string EVENT_IP_ADDRESS_REFRESH_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}IPAddressRefresh";
        public string EVENT_BRIVEDOR360_TO_SERVICE = $@"Global\{PrefixForGlobalEvents}BriveDor360";
        public string EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}PolicySettingComputer";
        public string EVENT_POLICY_SETTING_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}PolicySetting";
        public string EVENT_DELTE_POLICY_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}DeletePolicy";

        /// <summary>
        /// Unlike every other fixed name, WH_ precedes the prefix, giving
        /// Global\WH_RPCWhiteboardToolEvent by default.
        /// </summary>
        public string EVENT_WHITEBOARD_FROM_SERVICE = $@"Global\WH_{PrefixForGlobalEvents}WhiteboardToolEvent";

        public string EVENT_REMOVE_HOST_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}RemoveMail";
        public string EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}HostDashBoardRemoved";
        public string EVENT_CONNECTED_VIEWERS_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}MultipleConnSend";
        public string EVENT_WB_RECONNECTION_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}WBReconnection";
        public string EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}WBReconnectionSuccess";
        public string EVENT_WB_RECONNECTION_END_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}WBConnectionEnds";
        public string EVENT_ERROR_REPORT_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}ErrorReport";
        public string EVENT_CODEC_REFRESH_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}CodecRefreshFromService";
        public string EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}ProxyLatencyUpdate";
        public string EVENT_SHOW_CONFIGURE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}ShowConfigureEvent";
        public string EVENT_STICKY_NOTE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}LeaveNote";
        public string EVENT_FULL_REFRESH_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}Refresh";
        public string EVENT_INC_REFRESH_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}IncRefreshSuite";
        public string EVENT_MACHINE_REMOVED_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}MachineRemoved";
        public string EVENT_GROUP_UPDATE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}GroupUpdateRefresh";
        /// <summary>
        /// The suffix begins with an underscore, giving Global\RPC_fileVaultError with the default
        /// prefix; the cloud backup name below has the same layout.
        /// </summary>
        public string EVENT_FILE_VAULT_ERROR_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}_fileVaultError";
        public string EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}AllowWindowsLogin";
        public string EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}BlockWindowsLogin";
        public string EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}WebComputerSettingsChanged";
        public string EVENT_ACCOUNT_UPGRADED_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}AccountUpgraded";
        public string EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}AccountStatusChange";
        public string EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}VideoChatFromHost";
        public string EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}SaveWhiteboardImageMobile";
        /// <summary>
        /// Differs from EVENT_ACCOUNT_UPGRADED_FROM_SERVICE only by the final d, so the two are
        /// separate names and must not be swapped.
        /// </summary>
        public string EVENT_ACCOUNT_UPGRADE_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}AccountUpgrade";
        public string EVENT_AUDIO_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}AudioEvent";
        public string EVENT_CANCEL_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}Cancel";
        public string EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}_cloud_backup_details";
        public string EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE = $@"Global\{PrefixForGlobalEvents}HostRemovedAnalytics";

        public string EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER = $@"Global\{PrefixForGlobalEvents}PrinterDriverOperationDone";
        public string EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER = $@"Global\{PrefixForGlobalEvents}BriveDor360Tray";
        public string EVENT_HOST_AUTH_KILL = $@"Global\{PrefixForGlobalEvents}HostAuthKill";
        public string EVENT_HOST_AUTH_START = $@"Global\{PrefixForGlobalEvents}HostAuthStart";

        /// <summary>
        /// Static lock object guarding only the first construction in GetInstance.
        /// </summary>
        private static object _lockPredefinedGlobalEventsObject = new object();
        /// <summary>
        /// Null until the first GetInstance call, then holds the single shared instance; this class
        /// never resets it.
        /// </summary>
        private static PredefinedGlobalEvents instance = null;
        /// <summary>
        /// Public and settable. A new value reaches the fields only if it is assigned before the
        /// first GetInstance call, because their initializers read it once at construction, while
        /// the GET_ methods read it on every call. Setting XYZ first makes
        /// EVENT_CANCEL_FROM_SERVICE Global\XYZCancel.
        /// </summary>
        public static string PrefixForGlobalEvents = "RPC";
    }
}
