/*
 * Declares the COM interfaces for making Windows shell shortcuts through the Windows Script Host,
 * and the enums, small interfaces and one kernel32 import that the rest of the application shares.
 * A caller asks IWshShell_Class.CreateShortcut for a .lnk path, casts the returned object to
 * IWshShortcut, sets the target, arguments, working directory, icon and window style, and then
 * calls Save to write the file. Both interfaces are IDispatch-only, so each member is reached by
 * its DispId, not by its position in the declaration. Many enums set a first value such as 1000 or
 * 1001 explicitly and let the members after it count up by one.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Local COM definition of the shell shortcut object; TypeIdentifier lets it stand in for the
    /// interop type by GUID so no separate interop assembly has to be deployed. It declares only
    /// some of the object's members, so it is called through IDispatch by the DispIds below.
    /// </summary>
    [ComImport]
    [DefaultMember("FullName")]
    [TypeIdentifier]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        /// <summary>
        /// DispId 0 is the dispatch default value, which matches the DefaultMember attribute on the
        /// interface; the property has only a getter.
        /// </summary>
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1000)]
        string Arguments { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1000)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1000)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1003)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1003)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1005)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// A plain int that is passed to the shortcut object as it is, with no enum around it to
        /// limit the values.
        /// </summary>
        [DispId(1006)]
        int WindowStyle { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1006)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1006)] [param: In] set; }

        [DispId(1007)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1007)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1007)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Nothing is written to disk until Save runs, so property changes made without a later
        /// Save do not reach the .lnk file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        void Save();
    }

    /// <summary>
    /// The Windows Script Host shell (IWshShell3), reached through IDispatch: CreateShortcut gives
    /// the IWshShortcut of a .lnk path.
    /// </summary>
    [ComImport]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShell_Class
    {
        /// <summary>
        /// The result is typed as object and marshalled as IDispatch; to use it as IWshShortcut,
        /// the caller casts it, which goes through COM QueryInterface.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}

namespace GalviRio
{
    /// <summary>
    /// The members count up from 1001, so CloseAllSessions is 1002, WhiteBoard 1004 and Chat 1005;
    /// setting ExitConnection to 1003 only restates the number it would get anyway.
    /// </summary>
    public enum AccessDetailsCommands
    {
        CloseSession = 1001,
        CloseAllSessions,
        ExitConnection = 1003,
        WhiteBoard,
        Chat
    }

    /// <summary>
    /// The values run from 1001 to 1004 (Add 1001, Remove 1002, Close 1003, WhiteboardClose 1004),
    /// so default(AccessViewStatus), which is 0, names no member.
    /// </summary>
    public enum AccessViewStatus
    {
        Add = 1001,
        Remove,
        Close,
        WhiteboardClose
    }

    public enum AuthenticationPopupStatus
    {
        None,
        Success,
        Failed,
        Closed,
        LoadedSavedCred,
        /// <summary>
        /// Nothing was asked: VerifyAuthentication reports it as None.
        /// </summary>
        No = None
    }

    public enum BannerTypes
    {
        NoInternet,
        Free,
        FreeTrial,
        UpGrade,
        ReActivate,
        ConfigureNow,
        SignUpNow,
        TrustedBanner,
        NoBanner
    }

    public enum CQType
    {
        None,
        FullRefreshForList,
        IncrementalRefreshForList,
        RemoveHostMachinesFromList,
        GroupOperationForList,
        SchedulerOperationForList,
        IncrementalSelfOnlineRefreshForList,
        IncrementalSelfOfflineRefreshForList
    }

    /// <summary>
    /// Members Connecting through ConnectionFlowUpdate (1000 to 1015) have the same names and
    /// numbers as in ConnectionProgressStatus, but after that the two split: InvalidToken is 1018
    /// here and 1016 there, so a cast by number from this enum turns InvalidToken into
    /// BrokerNotReady.
    /// </summary>
    public enum CodeEngineConnectionProgressStatus
    {
        Connecting = 1000,
        Authenticating,
        AuthenticationCancelled,
        AuthenticationSuccess,
        ConnectionSuccess,
        WaitingforthePermission,
        PermissionDenied,
        PermissionGranted,
        SetStartTime,
        ConnectionType,
        ChatStarted,
        ChatClosed,
        FTUStarted,
        FTUClosed,
        CodecClosed,
        ConnectionFlowUpdate,
        RDPSwitchSession,
        ProxyServerFail,
        InvalidToken,
        /// <summary>
        /// With this explicit 1023, no member of this enum uses the numbers 1019 to 1022;
        /// HostUnlocked becomes 1025 and ProxyIndex 1032.
        /// </summary>
        LaunchClassicFT = 1023,
        LaunchClassicWhiteBoard,
        HostUnlocked,
        BHS,
        BRI,
        ShowSessionStartNotification,
        ShowSessionEndNotification,
        RTT,
        ReconnectionAttempt,
        ProxyIndex,
        /// <summary>
        /// A number of its own, above every member of this enum and of ConnectionProgressStatus:
        /// the suite sends it only to its own handler (OnPipeMessageReceivedFromPerfViewer), which
        /// has no step for it. Assumed: no source gives it.
        /// </summary>
        ShowPopup = 1100,
        /// <summary>
        /// The suite sends these three to itself (OnPipeMessageReceivedFromPerfViewer, which reads
        /// the number as a ConnectionProgressStatus), so they carry the numbers of the states
        /// handled there: cancelled, waiting for the remote user, refused.
        /// </summary>
        VerificationFailed = AuthenticationCancelled,
        WaitingForHostPermission = WaitingforthePermission,
        UserRejectConnection = PermissionDenied
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no member; the same holds for Module.
    /// </summary>
    internal enum Command
    {
        ProcessID = 1
    }

    /// <summary>
    /// Default is -1, so Offline takes 0 and is what default(ComputerFilter) or an uninitialised
    /// field gives, not Default.
    /// </summary>
    public enum ComputerFilter
    {
        Default = -1,
        Offline,
        Online,
        Insession
    }

    /// <summary>
    /// PersonalKeyAndWindowsLogin is 3, which equals PersonalKey | WindowsLogin, but the enum is
    /// numbered in sequence and has no Flags attribute.
    /// </summary>
    public enum ConnectionAuthentication
    {
        None,
        PersonalKey,
        WindowsLogin,
        PersonalKeyAndWindowsLogin
    }

    /// <summary>
    /// Every member after Connecting takes its number from its position, so inserting a member
    /// moves all the later values; for example, ProxyIndex is 1046 and PerformanceConnected 1048.
    /// </summary>
    public enum ConnectionProgressStatus
    {
        Connecting = 1000,
        Authenticating,
        AuthenticationCancelled,
        AuthenticationSuccess,
        ConnectionSuccess,
        WaitingforthePermission,
        PermissionDenied,
        PermissionGranted,
        SetStartTime,
        ConnectionType,
        ChatStarted,
        ChatClosed,
        FTUStarted,
        FTUClosed,
        CodecClosed,
        ConnectionFlowUpdate,
        InvalidToken,
        HostNotReady,
        BrokerNotReady,
        FTUErrorLogOffState,
        SwitchToRegularAsNoSuchHost,
        PreviousConnectionRequestInProgress,
        PreviousHostConnectionExits,
        HostInConnectionStateAsHostOffine,
        HostConnectionRequestReceived,
        PreviousFTRequestInProgress,
        FTInSession,
        PreviousChatRequestInProgress,
        Codec30TimeOutSwitchToRegular,
        CodecWebsocketNotReadySwitchToRegular,
        CodecInvalidTokenErrorSwitchToRegular,
        SendErrorReportStarted,
        PreviousErrorReportRequestInProgress,
        Codecnoerrorreportstoupload,
        CodecErrorreportsendingfailed,
        Codecpercentage,
        Codecuploadpath,
        FTHostNotReady,
        FTHostDetailsNotAvailable,
        FTAuthCancelled,
        FTHostOffline,
        FTHostAndViewerSame,
        FTHost30secRequestTimeout,
        FTHostWebsocketconnectionNotReady,
        FTHostBrokerNotReady,
        FTHostTokenInvalid,
        ProxyIndex,
        ReconnectionAttempt,
        PerformanceConnected
    }

    public enum ConnectionType
    {
        None,
        RemoteConnection,
        FileTransfer
    }

    public enum ContextMenuGroupOperation
    {
        Default,
        CreateGroup,
        RenameGroup,
        DeleteGroup,
        Separator1
    }

    /// <summary>
    /// Separator entries take numbers like any other member, which puts Rename at 11 and Remove at
    /// 27; reordering the list changes every value after the change.
    /// </summary>
    public enum ContextMenuMachineOperation
    {
        Default,
        DisableNow,
        ClassicViewer,
        CommandLineViewer,
        Separator1,
        SetPersonalKey,
        EditPersonalKey,
        ShareComputer,
        ManageShare,
        EnableBackup,
        Separator2,
        Rename,
        Move,
        Comments,
        Separator3,
        DesktopShortcut,
        CreateRemoteAccessShortcut,
        DeleteRemoteAccessShortcut,
        DesktopShortcutSubSeparator,
        CreateFileTransferShortcut,
        DeleteFileTransferShortcut,
        Separator4,
        Restart,
        RestartSafe,
        Separator5,
        ClearCredentials,
        Separator6,
        Remove,
        SetPersonalKeyOnlyForUser,
        SetReSetPersonalKey
    }

    /// <summary>
    /// The values are not declared in number order, and an implicit value counts on from the member
    /// just above it in the source; for example, WaitingForRemoteUser is 1033 because it follows
    /// IPBlockError (1031) and RefusedConnection (1032).
    /// </summary>
    public enum CoreViewerPipeMsg
    {
        DefaultValue,
        BroadCastMsg = 10,
        AttendedBroadCastMsg,
        FileTransferBroadCastMsg,
        MultiMonitor = 500,
        Connecting = 1001,
        Authenticated = 1002,
        Authenticating = 1004,
        RetryConnection = 1007,
        CancellConnection = 1011,
        UnableToConnectError = 1014,
        EnterValidKeyError,
        UnableToConnectTryAgainError,
        ConnectionFailureError,
        TooManyFailedAttemptsError = 1021,
        BlockTimeError = 1030,
        IPBlockError,
        RefusedConnection,
        WaitingForRemoteUser,
        /// <summary>
        /// Setting this to 1018 makes CoreViewerExited 1019 and ShowWhiteBoardPopup 1020, which
        /// fills the gap below TooManyFailedAttemptsError (1021) without a clash.
        /// </summary>
        CoreViewerClosed = 1018,
        CoreViewerExited,
        ShowWhiteBoardPopup,
        ShowScreenShotNotification = 2003,
        TokenValidationFailedLogout,
        ShowPrintScreenPopup = 2024,
        ShowWhiteBoardErrorPopup,
        CloseWhiteBoardErrorPopup = 2027,
        LaunchClassicChat,
        ShowSessionStartEndNotification,
        /// <summary>
        /// Reconnection is set to 2030 explicitly, so the members after it count on from 2030 and
        /// not from this value, and CoreviewerRestoreState is 2032.
        /// </summary>
        ReConnectAsAdmin = 87983,
        Reconnection = 2030,
        CoreviewerMinimizedState,
        CoreviewerRestoreState,
        BHS = 3001,
        BRI,
        RedirectMic,
        RedirectUSB,
        Rtt,
        LinuxHeadLess
    }

    public enum DeactivateHostSystem
    {
        None,
        DisableNow,
        Remove,
        LogoutApplication,
        ExitFromTray
    }

    /// <summary>
    /// Disabled and Enabled are 0 and 1, and the four user and policy combinations that follow are
    /// 2 to 5.
    /// </summary>
    public enum EnableFileTransferMode
    {
        Disabled,
        Enabled,
        UserEnabledPolicyEnabled,
        UserEnabledPolicyDisabled,
        UserDisabledPolicyEnabled,
        UserDisabledPolicyDisabled
    }

    /// <summary>
    /// These are the Win32 SEM_ bit values, typed uint to match SetErrorMode; they can be combined
    /// with a bitwise OR even though the enum has no Flags attribute.
    /// </summary>
    internal enum ErrorModes : uint
    {
        SYSTEM_DEFAULT,
        SEM_FAILCRITICALERRORS = 1U,
        SEM_NOALIGNMENTFAULTEXCEPT = 4U,
        SEM_NOGPFAULTERRORBOX = 2U,
        SEM_NOOPENFILEERRORBOX = 32768U
    }

    public enum ErrorReportFiledsEnum
    {
        Header,
        ReleaseDate,
        PrinterVersion,
        ServiceStatus,
        SupportEmailID
    }

    public enum ExeNameEnum
    {
        CodecEngine,
        CoreViewer,
        FileTransfer,
        CommandLine,
        DesktopShortcut,
        CodecChat,
        Printer,
        FullUI,
        ViewerUI,
        RegularHostUI,
        ViewerHostKeyPopup
    }

    public enum FolderFileNameEnum
    {
        PerformanceErrorReportZipFile,
        PrinterFolder,
        PerformanceFolder,
        PerformanceRpcAppFolder,
        PerformanceDisplayFolder,
        PerformanceDNDLogFolder
    }

    public enum HeaderNameEnum
    {
        Performance
    }

    public enum HostConfigureError
    {
        None,
        HostDescriptionExists,
        InvalidAppPassword,
        CanceledUser,
        UnAuthorized,
        NoSuchActiveToken,
        InvalidToken
    }

    public interface IContextMenuRegion
    {
        bool IsRegionVisible { get; }
    }

    /// <summary>
    /// Point here is System.Windows.Point from WPF, which uses double coordinates.
    /// </summary>
    public interface IShape
    {
        void Create(Point e);

        void Update(Point e);

        void Finish();

        void Cancel();
    }

    public enum IconNameEnum
    {
        Tray,
        TrayAbout
    }

    public enum IniKeyEnum
    {
        VersionNumberBelowLogo
    }

    internal enum Module
    {
        ViewerKeyPopUp = 1
    }

    public enum MoreOptions
    {
        Default,
        Refresh,
        CreateGroup,
        Collapse,
        Expand
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// SetErrorMode returns the previous mode, so a caller can keep it and restore it later;
        /// since SetLastError is false, Marshal.GetLastWin32Error tells nothing about this call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern ErrorModes SetErrorMode(ErrorModes mode);
    }

    public enum PerformanceHostConnectionState
    {
        Default,
        Connecting,
        Authenticating,
        AuthenticationCancelled,
        AuthenticationSuccess,
        CodecEngineLaunched
    }

    public enum PerformanceHostPreference
    {
        None,
        RemoveWallPaper,
        ShowAccessDetails,
        AllowWindowsLogin,
        RequestPermision,
        RequestPermisionMode,
        RequestDenyAction
    }

    public enum PreConfiguration
    {
        None,
        HostDescription,
        HostKey,
        ConfirmHostKey
    }
}
