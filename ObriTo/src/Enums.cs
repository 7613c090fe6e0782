namespace ObriTo
{
    // Values fixed by the code that compares them with the host list's integers: MachineOS is
    // 1 Windows, 2 Mac, 6 Linux (ExecuteIncRefreshJson.ihost_os); MachineStatus is 0 offline,
    // 1 online, 2 in session; MachineType (for icons) is 0 Windows, 1 Mac, 3 Android, 5 Linux.

    public enum GUZOSTYPE { Windows = 1, Mac = 2, Linux = 6 }

    public enum OS { win = 1, mac = 2, pi = 4, lin = 6 }

    public enum HostOs { OsMac = 1, Android = 3, OsLinux = 5 }

    /// <summary>Host status as GetMachineIcon takes it: 3 offline, 2 in a connection session.</summary>
    public enum HostState { Online = 1, InConnectionSession = 2, Offline = 3 }

    public enum MACHINE_STATUS { OFFLINE = 0, ONLINE = 1, SELFINSESSION = 2 }

    /// <summary>
    /// The connect button is hidden for m2o_online (offline); file transfer is offered for
    /// o2o_offline (online) and o2m_offline (in session).
    /// </summary>
    public enum MachineStatus { m2o_online = 0, Off = 0, o2o_offline = 1, o2m_offline = 2, Insession = 2 }

    /// <summary>Item order of WOLCombo in WakeOnLAN.xaml.</summary>
    public enum WOL { NoPreferenceWOL = 0, LocalWOL = 1, PublicWOL = 2 }

    /// <summary>RPCMessageBox display types: 1 OK, 3 Yes/No.</summary>
    public enum MsgButton { YesNo = 3 }

    public enum ENUM_BTNS { BTNS_YESNO = 3 }

    /// <summary>
    /// Passed as the AlwaysONAccess argument of ShowMsgBox: 1 runs OverRide_AlwayaON_Disable_Method,
    /// 2 Logout_AlwaysON_Disable_Method, 3 AlwaysON_Disable_Method when the user answers Yes.
    /// </summary>
    public enum ENUM_ICON { ICON_WARNING = 1, ICON_QUESTION = 2, ICON_ERROR = 3 }

    public enum DialogBoxType { OKBox = 1 }

    public static class RPCMessageBoxButton
    {
        public const int RPCOK = 1;
    }

    /// <summary>The tray state NotifyIcon.UpdateNotifyIcon shows.</summary>
    public enum RPCCommunicationCodes { RPC_IS_OFFLINE = 0, RPC_IS_ONLINE = 1, RPC_IS_INSESSION = 2 }

    public enum InstantSesssionState { LoadingBtn, RefreshBtn, CloseSession }

    /// <summary>The statuses the suite reports to the desktop shortcut program.</summary>
    public enum ShortCutProgressStatus
    {
        NoHost, CloseShortut, Connectionexist, ConcurrentDisable, FTBlocked, OfflineShortcut, Connecting, Authenticating,
        Authenticated, WaitingforthePermission, WaitingfortheDecline, AuthenticationCancelled, ConnectionInProgress,
        PopupWindowHide, HostNotInLoggedInAccount, ConnectionDenied
    }

    public enum RemoteViewConnectionStatus
    {
        Default, Connecting, Authenticating, AuthenticationCancelled, WaitingForPermission, Declined, Connected,
        FTUStarted, FTUClosed, ClassicConnection
    }

    public enum DevicePage2Status { Online = 1 }

    public enum UnitInfoBackgroundColor { Default }

    public enum ConnectingImageState { Default }

    public delegate void NoArgDelegate();

    public delegate void OnSentMail(bool result);

    /// <summary>The state a connection's progress sets on the window bound to a host (file-transfer page).</summary>
    public class CodecProgressHandler
    {
        public UnitInfoBackgroundColor BGColor { get; private set; }
        public ConnectingImageState ConnectingImageState { get; private set; }
        public bool WindowVisiblity { get; private set; }
        public string WindowBoundPropertyID { get; private set; }

        public CodecProgressHandler SetBGColor(UnitInfoBackgroundColor color) { BGColor = color; return this; }
        public CodecProgressHandler SetConnectingImageState(ConnectingImageState state) { ConnectingImageState = state; return this; }
        public CodecProgressHandler SetWindowVisiblity(bool visible) { WindowVisiblity = visible; return this; }
        public CodecProgressHandler SetWindowBoundPropertyID(string machineId) { WindowBoundPropertyID = machineId; return this; }
        public CodecProgressEventArgs ToEventArgs() { return new CodecProgressEventArgs(this); }
    }

    public class CodecProgressEventArgs : System.EventArgs
    {
        public CodecProgressEventArgs(CodecProgressHandler progress) { Progress = progress; }
        public CodecProgressHandler Progress { get; private set; }
    }

    /// <summary>Hands progress events to the windows that subscribe to EventPublished.</summary>
    public static class EventDispatcher
    {
        public static event System.EventHandler<System.EventArgs> EventPublished;

        public static void PublishEvent(System.EventArgs args)
        {
            EventPublished?.Invoke(null, args);
        }
    }
}
