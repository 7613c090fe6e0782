using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// One row of the computer list: a group (IsGroup, with its hosts in Children) or a host.
    /// The main window's tree and the dialogs bind to these properties.
    /// </summary>
    public class GroupListDataModel : GroupListData
    {
        string _machineName = string.Empty;
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; NotifyPropertyChanged("MachineName"); }
        }

        string _machineID = string.Empty;
        public string MachineID
        {
            get { return _machineID; }
            set { _machineID = value; NotifyPropertyChanged("MachineID"); }
        }

        string _currentGroupName = string.Empty;
        public string CurrentGroupName
        {
            get { return _currentGroupName; }
            set { _currentGroupName = value; NotifyPropertyChanged("CurrentGroupName"); }
        }

        int _machineOS;
        public int MachineOS
        {
            get { return _machineOS; }
            set { _machineOS = value; NotifyPropertyChanged("MachineOS"); }
        }

        int _machineStatus;
        public int MachineStatus
        {
            get { return _machineStatus; }
            set { _machineStatus = value; NotifyPropertyChanged("MachineStatus"); }
        }

        string _connectionStatus = string.Empty;
        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set { _connectionStatus = value; NotifyPropertyChanged("ConnectionStatus"); }
        }

        string _group_info = string.Empty;
        public string group_info
        {
            get { return _group_info; }
            set { _group_info = value; NotifyPropertyChanged("group_info"); }
        }

        string _userTopic = string.Empty;
        public string UserTopic
        {
            get { return _userTopic; }
            set { _userTopic = value; NotifyPropertyChanged("UserTopic"); }
        }

        string _hostVersion = string.Empty;
        public string HostVersion
        {
            get { return _hostVersion; }
            set { _hostVersion = value; NotifyPropertyChanged("HostVersion"); }
        }

        Visibility _selfComputer = Visibility.Collapsed;
        public Visibility SelfComputer
        {
            get { return _selfComputer; }
            set { _selfComputer = value; NotifyPropertyChanged("SelfComputer"); }
        }

        Visibility _showKeyButton = Visibility.Collapsed;
        public Visibility ShowKeyButton
        {
            get { return _showKeyButton; }
            set { _showKeyButton = value; NotifyPropertyChanged("ShowKeyButton"); }
        }

        Visibility _contextMenuArrowButton = Visibility.Collapsed;
        public Visibility ContextMenuArrowButton
        {
            get { return _contextMenuArrowButton; }
            set { _contextMenuArrowButton = value; NotifyPropertyChanged("ContextMenuArrowButton"); }
        }

        string _errorHostKey = string.Empty;
        public string ErrorHostKey
        {
            get { return _errorHostKey; }
            set { _errorHostKey = value; NotifyPropertyChanged("ErrorHostKey"); }
        }

        Visibility _showFTButton = Visibility.Collapsed;
        public Visibility ShowFTButton
        {
            get { return _showFTButton; }
            set { _showFTButton = value; NotifyPropertyChanged("ShowFTButton"); }
        }

        double _gridHeight;
        public double GridHeight
        {
            get { return _gridHeight; }
            set { _gridHeight = value; NotifyPropertyChanged("GridHeight"); }
        }

        string _hostKey = string.Empty;
        public string HostKey
        {
            get { return _hostKey; }
            set { _hostKey = value; NotifyPropertyChanged("HostKey"); }
        }

        int _index;
        public int index
        {
            get { return _index; }
            set { _index = value; NotifyPropertyChanged("index"); }
        }

        Visibility _showConnectionStatus = Visibility.Collapsed;
        public Visibility ShowConnectionStatus
        {
            get { return _showConnectionStatus; }
            set { _showConnectionStatus = value; NotifyPropertyChanged("ShowConnectionStatus"); }
        }

        string _allowPasswordChange = string.Empty;
        public string AllowPasswordChange
        {
            get { return _allowPasswordChange; }
            set { _allowPasswordChange = value; NotifyPropertyChanged("AllowPasswordChange"); }
        }

        Visibility _showConnectButton = Visibility.Collapsed;
        public Visibility ShowConnectButton
        {
            get { return _showConnectButton; }
            set { _showConnectButton = value; NotifyPropertyChanged("ShowConnectButton"); }
        }

        string _gridBgColour = string.Empty;
        public string GridBgColour
        {
            get { return _gridBgColour; }
            set { _gridBgColour = value; NotifyPropertyChanged("GridBgColour"); }
        }

        bool _isGroup;
        public bool IsGroup
        {
            get { return _isGroup; }
            set { _isGroup = value; NotifyPropertyChanged("IsGroup"); }
        }

        Visibility _showArrowIcon = Visibility.Collapsed;
        public Visibility ShowArrowIcon
        {
            get { return _showArrowIcon; }
            set { _showArrowIcon = value; NotifyPropertyChanged("ShowArrowIcon"); }
        }

        Visibility _showErrorHostKey = Visibility.Collapsed;
        public Visibility ShowErrorHostKey
        {
            get { return _showErrorHostKey; }
            set { _showErrorHostKey = value; NotifyPropertyChanged("ShowErrorHostKey"); }
        }

        Visibility _showAnimation = Visibility.Collapsed;
        public Visibility ShowAnimation
        {
            get { return _showAnimation; }
            set { _showAnimation = value; NotifyPropertyChanged("ShowAnimation"); }
        }

        string _arrowIcon = string.Empty;
        public string ArrowIcon
        {
            get { return _arrowIcon; }
            set { _arrowIcon = value; NotifyPropertyChanged("ArrowIcon"); }
        }

        string _hostOSDetail = string.Empty;
        public string HostOSDetail
        {
            get { return _hostOSDetail; }
            set { _hostOSDetail = value; NotifyPropertyChanged("HostOSDetail"); }
        }

        string _renameError = string.Empty;
        public string RenameError
        {
            get { return _renameError; }
            set { _renameError = value; NotifyPropertyChanged("RenameError"); }
        }

        Thickness _connectMachineNameMargiin;
        public Thickness ConnectMachineNameMargiin
        {
            get { return _connectMachineNameMargiin; }
            set { _connectMachineNameMargiin = value; NotifyPropertyChanged("ConnectMachineNameMargiin"); }
        }

        string _connectionState = string.Empty;
        public string ConnectionState
        {
            get { return _connectionState; }
            set { _connectionState = value; NotifyPropertyChanged("ConnectionState"); }
        }

        Visibility _showTextBox = Visibility.Collapsed;
        public Visibility ShowTextBox
        {
            get { return _showTextBox; }
            set { _showTextBox = value; NotifyPropertyChanged("ShowTextBox"); }
        }

        string _hostOSUser = string.Empty;
        public string HostOSUser
        {
            get { return _hostOSUser; }
            set { _hostOSUser = value; NotifyPropertyChanged("HostOSUser"); }
        }

        string _hostOSPass = string.Empty;
        public string HostOSPass
        {
            get { return _hostOSPass; }
            set { _hostOSPass = value; NotifyPropertyChanged("HostOSPass"); }
        }

        string _flag5 = string.Empty;
        public string Flag5
        {
            get { return _flag5; }
            set { _flag5 = value; NotifyPropertyChanged("Flag5"); }
        }

        double _renameComputerGridHeight;
        public double RenameComputerGridHeight
        {
            get { return _renameComputerGridHeight; }
            set { _renameComputerGridHeight = value; NotifyPropertyChanged("RenameComputerGridHeight"); }
        }

        string _remotedataStatus = string.Empty;
        public string RemotedataStatus
        {
            get { return _remotedataStatus; }
            set { _remotedataStatus = value; NotifyPropertyChanged("RemotedataStatus"); }
        }

        bool _isOnline;
        public bool IsOnline
        {
            get { return _isOnline; }
            set { _isOnline = value; NotifyPropertyChanged("IsOnline"); }
        }

        bool _isItemSelected;
        public bool IsItemSelected
        {
            get { return _isItemSelected; }
            set { _isItemSelected = value; NotifyPropertyChanged("IsItemSelected"); }
        }

        Visibility _showEndSession = Visibility.Collapsed;
        public Visibility ShowEndSession
        {
            get { return _showEndSession; }
            set { _showEndSession = value; NotifyPropertyChanged("ShowEndSession"); }
        }

        int _iHostVersion;
        public int iHostVersion
        {
            get { return _iHostVersion; }
            set { _iHostVersion = value; NotifyPropertyChanged("iHostVersion"); }
        }

        string _flag12 = string.Empty;
        public string Flag12
        {
            get { return _flag12; }
            set { _flag12 = value; NotifyPropertyChanged("Flag12"); }
        }

        string _tbBtnHint = string.Empty;
        public string tbBtnHint
        {
            get { return _tbBtnHint; }
            set { _tbBtnHint = value; NotifyPropertyChanged("tbBtnHint"); }
        }

        string _iPAddress = string.Empty;
        public string IPAddress
        {
            get { return _iPAddress; }
            set { _iPAddress = value; NotifyPropertyChanged("IPAddress"); }
        }

        string _hostIPAddress = string.Empty;
        public string HostIPAddress
        {
            get { return _hostIPAddress; }
            set { _hostIPAddress = value; NotifyPropertyChanged("HostIPAddress"); }
        }

        UnitConnectImage _connectingImage;
        public UnitConnectImage ConnectingImage
        {
            get { return _connectingImage; }
            set { _connectingImage = value; NotifyPropertyChanged("ConnectingImage"); }
        }

        Visibility _showOldEndSession = Visibility.Collapsed;
        public Visibility ShowOldEndSession
        {
            get { return _showOldEndSession; }
            set { _showOldEndSession = value; NotifyPropertyChanged("ShowOldEndSession"); }
        }

        string _displayState = string.Empty;
        public string DisplayState
        {
            get { return _displayState; }
            set { _displayState = value; NotifyPropertyChanged("DisplayState"); }
        }

        string _hostPublicIP = string.Empty;
        public string HostPublicIP
        {
            get { return _hostPublicIP; }
            set { _hostPublicIP = value; NotifyPropertyChanged("HostPublicIP"); }
        }

        string _allowWindowsLogin = string.Empty;
        public string AllowWindowsLogin
        {
            get { return _allowWindowsLogin; }
            set { _allowWindowsLogin = value; NotifyPropertyChanged("AllowWindowsLogin"); }
        }

        Visibility _showSelfKeyButton = Visibility.Collapsed;
        public Visibility ShowSelfKeyButton
        {
            get { return _showSelfKeyButton; }
            set { _showSelfKeyButton = value; NotifyPropertyChanged("ShowSelfKeyButton"); }
        }

        Visibility _showEnableBackupButton = Visibility.Collapsed;
        public Visibility ShowEnableBackupButton
        {
            get { return _showEnableBackupButton; }
            set { _showEnableBackupButton = value; NotifyPropertyChanged("ShowEnableBackupButton"); }
        }

        string _arrowToolTip = string.Empty;
        public string ArrowToolTip
        {
            get { return _arrowToolTip; }
            set { _arrowToolTip = value; NotifyPropertyChanged("ArrowToolTip"); }
        }

        Visibility _renameGrid = Visibility.Collapsed;
        public Visibility RenameGrid
        {
            get { return _renameGrid; }
            set { _renameGrid = value; NotifyPropertyChanged("RenameGrid"); }
        }

        string _blockMessage = string.Empty;
        public string BlockMessage
        {
            get { return _blockMessage; }
            set { _blockMessage = value; NotifyPropertyChanged("BlockMessage"); }
        }

        Visibility _sharedByHideContextMenu = Visibility.Collapsed;
        public Visibility SharedByHideContextMenu
        {
            get { return _sharedByHideContextMenu; }
            set { _sharedByHideContextMenu = value; NotifyPropertyChanged("SharedByHideContextMenu"); }
        }

        Visibility _showShareLabel = Visibility.Collapsed;
        public Visibility ShowShareLabel
        {
            get { return _showShareLabel; }
            set { _showShareLabel = value; NotifyPropertyChanged("ShowShareLabel"); }
        }

        string _machineIcon = string.Empty;
        public string MachineIcon
        {
            get { return _machineIcon; }
            set { _machineIcon = value; NotifyPropertyChanged("MachineIcon"); }
        }

        Visibility _showManageBackupButton = Visibility.Collapsed;
        public Visibility ShowManageBackupButton
        {
            get { return _showManageBackupButton; }
            set { _showManageBackupButton = value; NotifyPropertyChanged("ShowManageBackupButton"); }
        }

        Visibility _showBackupActivatingButton = Visibility.Collapsed;
        public Visibility ShowBackupActivatingButton
        {
            get { return _showBackupActivatingButton; }
            set { _showBackupActivatingButton = value; NotifyPropertyChanged("ShowBackupActivatingButton"); }
        }

        Visibility _showState = Visibility.Collapsed;
        public Visibility ShowState
        {
            get { return _showState; }
            set { _showState = value; NotifyPropertyChanged("ShowState"); }
        }

        string _stateColour = string.Empty;
        public string StateColour
        {
            get { return _stateColour; }
            set { _stateColour = value; NotifyPropertyChanged("StateColour"); }
        }

        string _connectionStatusColor = string.Empty;
        public string ConnectionStatusColor
        {
            get { return _connectionStatusColor; }
            set { _connectionStatusColor = value; NotifyPropertyChanged("ConnectionStatusColor"); }
        }

        Visibility _showContextMenuSettingsLineSeparator = Visibility.Collapsed;
        public Visibility ShowContextMenuSettingsLineSeparator
        {
            get { return _showContextMenuSettingsLineSeparator; }
            set { _showContextMenuSettingsLineSeparator = value; NotifyPropertyChanged("ShowContextMenuSettingsLineSeparator"); }
        }

        string _proxyTopic = string.Empty;
        public string ProxyTopic
        {
            get { return _proxyTopic; }
            set { _proxyTopic = value; NotifyPropertyChanged("ProxyTopic"); }
        }

        string _unitName = string.Empty;
        public string UnitName
        {
            get { return _unitName; }
            set { _unitName = value; NotifyPropertyChanged("UnitName"); }
        }

        string _flag6 = string.Empty;
        public string Flag6
        {
            get { return _flag6; }
            set { _flag6 = value; NotifyPropertyChanged("Flag6"); }
        }

        string _hostLastAccessEndTime = string.Empty;
        public string HostLastAccessEndTime
        {
            get { return _hostLastAccessEndTime; }
            set { _hostLastAccessEndTime = value; NotifyPropertyChanged("HostLastAccessEndTime"); }
        }

        string _wOLString = string.Empty;
        public string WOLString
        {
            get { return _wOLString; }
            set { _wOLString = value; NotifyPropertyChanged("WOLString"); }
        }

        string _comments = string.Empty;
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; NotifyPropertyChanged("Comments"); }
        }

        DateTime _hostRecentAccessTime;
        public DateTime HostRecentAccessTime
        {
            get { return _hostRecentAccessTime; }
            set { _hostRecentAccessTime = value; NotifyPropertyChanged("HostRecentAccessTime"); }
        }

        bool _supportsIntegratedSound;
        public bool SupportsIntegratedSound
        {
            get { return _supportsIntegratedSound; }
            set { _supportsIntegratedSound = value; NotifyPropertyChanged("SupportsIntegratedSound"); }
        }

        string _hostProxyAddress = string.Empty;
        public string HostProxyAddress
        {
            get { return _hostProxyAddress; }
            set { _hostProxyAddress = value; NotifyPropertyChanged("HostProxyAddress"); }
        }

        Thickness _machineNameMargin;
        public Thickness MachineNameMargin
        {
            get { return _machineNameMargin; }
            set { _machineNameMargin = value; NotifyPropertyChanged("MachineNameMargin"); }
        }

        Visibility _showContextMenuSettings = Visibility.Collapsed;
        public Visibility ShowContextMenuSettings
        {
            get { return _showContextMenuSettings; }
            set { _showContextMenuSettings = value; NotifyPropertyChanged("ShowContextMenuSettings"); }
        }

        int _contextMenuSettingsWidth;
        public int ContextMenuSettingsWidth
        {
            get { return _contextMenuSettingsWidth; }
            set { _contextMenuSettingsWidth = value; NotifyPropertyChanged("ContextMenuSettingsWidth"); }
        }

        bool _isLastClickedPerfFT;
        public bool IsLastClickedPerfFT
        {
            get { return _isLastClickedPerfFT; }
            set { _isLastClickedPerfFT = value; NotifyPropertyChanged("IsLastClickedPerfFT"); }
        }

        Visibility _showShareButton = Visibility.Collapsed;
        public Visibility ShowShareButton
        {
            get { return _showShareButton; }
            set { _showShareButton = value; NotifyPropertyChanged("ShowShareButton"); }
        }

        Visibility _showShareManageButton = Visibility.Collapsed;
        public Visibility ShowShareManageButton
        {
            get { return _showShareManageButton; }
            set { _showShareManageButton = value; NotifyPropertyChanged("ShowShareManageButton"); }
        }

        Visibility _showChatButton = Visibility.Collapsed;
        public Visibility ShowChatButton
        {
            get { return _showChatButton; }
            set { _showChatButton = value; NotifyPropertyChanged("ShowChatButton"); }
        }

        string _flag7 = string.Empty;
        public string Flag7
        {
            get { return _flag7; }
            set { _flag7 = value; NotifyPropertyChanged("Flag7"); }
        }

        string _hostName = string.Empty;
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; NotifyPropertyChanged("HostName"); }
        }

        string _machineId = string.Empty;
        public string MachineId
        {
            get { return _machineId; }
            set { _machineId = value; NotifyPropertyChanged("MachineId"); }
        }

        double _selfComputerGridHeight;
        public double SelfComputerGridHeight
        {
            get { return _selfComputerGridHeight; }
            set { _selfComputerGridHeight = value; NotifyPropertyChanged("SelfComputerGridHeight"); }
        }

        bool _clickedOnFT;
        public bool ClickedOnFT
        {
            get { return _clickedOnFT; }
            set { _clickedOnFT = value; NotifyPropertyChanged("ClickedOnFT"); }
        }

        string _flag8 = string.Empty;
        public string Flag8
        {
            get { return _flag8; }
            set { _flag8 = value; NotifyPropertyChanged("Flag8"); }
        }

        bool _closeViewerButtonEnable;
        public bool CloseViewerButtonEnable
        {
            get { return _closeViewerButtonEnable; }
            set { _closeViewerButtonEnable = value; NotifyPropertyChanged("CloseViewerButtonEnable"); }
        }

        int _contextMenuSettingsWidthLineSeparator;
        public int ContextMenuSettingsWidthLineSeparator
        {
            get { return _contextMenuSettingsWidthLineSeparator; }
            set { _contextMenuSettingsWidthLineSeparator = value; NotifyPropertyChanged("ContextMenuSettingsWidthLineSeparator"); }
        }

        string _userName = string.Empty;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; NotifyPropertyChanged("UserName"); }
        }

        string _hDColour = string.Empty;
        public string HDColour
        {
            get { return _hDColour; }
            set { _hDColour = value; NotifyPropertyChanged("HDColour"); }
        }

        bool _allowRename;
        public bool AllowRename
        {
            get { return _allowRename; }
            set { _allowRename = value; NotifyPropertyChanged("AllowRename"); }
        }

        Visibility _viewerComputerPanel1 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel1
        {
            get { return _viewerComputerPanel1; }
            set { _viewerComputerPanel1 = value; NotifyPropertyChanged("ViewerComputerPanel1"); }
        }

        Visibility _viewerComputerPanel2 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel2
        {
            get { return _viewerComputerPanel2; }
            set { _viewerComputerPanel2 = value; NotifyPropertyChanged("ViewerComputerPanel2"); }
        }

        Visibility _viewerComputerPanel3 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel3
        {
            get { return _viewerComputerPanel3; }
            set { _viewerComputerPanel3 = value; NotifyPropertyChanged("ViewerComputerPanel3"); }
        }

        double _selfComputerOuterGridHeight;
        public double SelfComputerOuterGridHeight
        {
            get { return _selfComputerOuterGridHeight; }
            set { _selfComputerOuterGridHeight = value; NotifyPropertyChanged("SelfComputerOuterGridHeight"); }
        }

        string _contextMenuFileTransferShortcutHeader = string.Empty;
        public string ContextMenuFileTransferShortcutHeader
        {
            get { return _contextMenuFileTransferShortcutHeader; }
            set { _contextMenuFileTransferShortcutHeader = value; NotifyPropertyChanged("ContextMenuFileTransferShortcutHeader"); }
        }

        int _contextMenuAssignGroupWidth;
        public int ContextMenuAssignGroupWidth
        {
            get { return _contextMenuAssignGroupWidth; }
            set { _contextMenuAssignGroupWidth = value; NotifyPropertyChanged("ContextMenuAssignGroupWidth"); }
        }

        int _contextMenuRenameWidth;
        public int ContextMenuRenameWidth
        {
            get { return _contextMenuRenameWidth; }
            set { _contextMenuRenameWidth = value; NotifyPropertyChanged("ContextMenuRenameWidth"); }
        }

        int _contextMenuRemoteRebootWidth;
        public int ContextMenuRemoteRebootWidth
        {
            get { return _contextMenuRemoteRebootWidth; }
            set { _contextMenuRemoteRebootWidth = value; NotifyPropertyChanged("ContextMenuRemoteRebootWidth"); }
        }

        string _connectionStatusTP = string.Empty;
        public string ConnectionStatusTP
        {
            get { return _connectionStatusTP; }
            set { _connectionStatusTP = value; NotifyPropertyChanged("ConnectionStatusTP"); }
        }

        List<string> _commussionedMachineIds = new List<string>();
        /// <summary>The machine ids that stand for this host as well (a shortcut may name any of them).</summary>
        public List<string> CommussionedMachineIds
        {
            get { return _commussionedMachineIds; }
            set { _commussionedMachineIds = value; NotifyPropertyChanged("CommussionedMachineIds"); }
        }

        string _flag9 = string.Empty;
        public string Flag9
        {
            get { return _flag9; }
            set { _flag9 = value; NotifyPropertyChanged("Flag9"); }
        }

        string _machineEthernetID = string.Empty;
        public string MachineEthernetID
        {
            get { return _machineEthernetID; }
            set { _machineEthernetID = value; NotifyPropertyChanged("MachineEthernetID"); }
        }

        string _hostLastAccessStartTime = string.Empty;
        public string HostLastAccessStartTime
        {
            get { return _hostLastAccessStartTime; }
            set { _hostLastAccessStartTime = value; NotifyPropertyChanged("HostLastAccessStartTime"); }
        }

        string _viewerMachine1 = string.Empty;
        public string ViewerMachine1
        {
            get { return _viewerMachine1; }
            set { _viewerMachine1 = value; NotifyPropertyChanged("ViewerMachine1"); }
        }

        Visibility _wOLEnabled = Visibility.Collapsed;
        public Visibility WOLEnabled
        {
            get { return _wOLEnabled; }
            set { _wOLEnabled = value; NotifyPropertyChanged("WOLEnabled"); }
        }

        Thickness _connectionStatusMargin;
        public Thickness ConnectionStatusMargin
        {
            get { return _connectionStatusMargin; }
            set { _connectionStatusMargin = value; NotifyPropertyChanged("ConnectionStatusMargin"); }
        }

        string _errorHostKeyTP = string.Empty;
        public string ErrorHostKeyTP
        {
            get { return _errorHostKeyTP; }
            set { _errorHostKeyTP = value; NotifyPropertyChanged("ErrorHostKeyTP"); }
        }

        int _hostKeyValidationWidth;
        public int HostKeyValidationWidth
        {
            get { return _hostKeyValidationWidth; }
            set { _hostKeyValidationWidth = value; NotifyPropertyChanged("HostKeyValidationWidth"); }
        }

        string _contextMenuShortcutHeader = string.Empty;
        public string ContextMenuShortcutHeader
        {
            get { return _contextMenuShortcutHeader; }
            set { _contextMenuShortcutHeader = value; NotifyPropertyChanged("ContextMenuShortcutHeader"); }
        }

        string _contextMenuAccessShortcutHeader = string.Empty;
        public string ContextMenuAccessShortcutHeader
        {
            get { return _contextMenuAccessShortcutHeader; }
            set { _contextMenuAccessShortcutHeader = value; NotifyPropertyChanged("ContextMenuAccessShortcutHeader"); }
        }

        string _contextMenuDeleteAccessShortcutHeader = string.Empty;
        public string ContextMenuDeleteAccessShortcutHeader
        {
            get { return _contextMenuDeleteAccessShortcutHeader; }
            set { _contextMenuDeleteAccessShortcutHeader = value; NotifyPropertyChanged("ContextMenuDeleteAccessShortcutHeader"); }
        }

        string _contextMenuDeleteFileTransferShortcutHeader = string.Empty;
        public string ContextMenuDeleteFileTransferShortcutHeader
        {
            get { return _contextMenuDeleteFileTransferShortcutHeader; }
            set { _contextMenuDeleteFileTransferShortcutHeader = value; NotifyPropertyChanged("ContextMenuDeleteFileTransferShortcutHeader"); }
        }

        Visibility _showContextMenu = Visibility.Collapsed;
        public Visibility ShowContextMenu
        {
            get { return _showContextMenu; }
            set { _showContextMenu = value; NotifyPropertyChanged("ShowContextMenu"); }
        }

        bool _connectButtonEnable;
        public bool ConnectButtonEnable
        {
            get { return _connectButtonEnable; }
            set { _connectButtonEnable = value; NotifyPropertyChanged("ConnectButtonEnable"); }
        }

        Visibility _showContextMenuAssignGroup = Visibility.Collapsed;
        public Visibility ShowContextMenuAssignGroup
        {
            get { return _showContextMenuAssignGroup; }
            set { _showContextMenuAssignGroup = value; NotifyPropertyChanged("ShowContextMenuAssignGroup"); }
        }

        Visibility _showContextMenuRename = Visibility.Collapsed;
        public Visibility ShowContextMenuRename
        {
            get { return _showContextMenuRename; }
            set { _showContextMenuRename = value; NotifyPropertyChanged("ShowContextMenuRename"); }
        }

        Visibility _showContextMenuRemoteReboot = Visibility.Collapsed;
        public Visibility ShowContextMenuRemoteReboot
        {
            get { return _showContextMenuRemoteReboot; }
            set { _showContextMenuRemoteReboot = value; NotifyPropertyChanged("ShowContextMenuRemoteReboot"); }
        }

        Visibility _showContextMenuRemove = Visibility.Collapsed;
        public Visibility ShowContextMenuRemove
        {
            get { return _showContextMenuRemove; }
            set { _showContextMenuRemove = value; NotifyPropertyChanged("ShowContextMenuRemove"); }
        }

        string _machineKey = string.Empty;
        public string MachineKey
        {
            get { return _machineKey; }
            set { _machineKey = value; NotifyPropertyChanged("MachineKey"); }
        }

        Thickness _enableBackupButtonMargin;
        public Thickness EnableBackupButtonMargin
        {
            get { return _enableBackupButtonMargin; }
            set { _enableBackupButtonMargin = value; NotifyPropertyChanged("EnableBackupButtonMargin"); }
        }

        string __groupid = string.Empty;
        public string _groupid
        {
            get { return __groupid; }
            set { __groupid = value; NotifyPropertyChanged("_groupid"); }
        }

        Visibility _showCancelButton = Visibility.Collapsed;
        public Visibility ShowCancelButton
        {
            get { return _showCancelButton; }
            set { _showCancelButton = value; NotifyPropertyChanged("ShowCancelButton"); }
        }

        DateTime _lastConnectedTime;
        public DateTime LastConnectedTime
        {
            get { return _lastConnectedTime; }
            set { _lastConnectedTime = value; NotifyPropertyChanged("LastConnectedTime"); }
        }

        string _viewerMachine2 = string.Empty;
        public string ViewerMachine2
        {
            get { return _viewerMachine2; }
            set { _viewerMachine2 = value; NotifyPropertyChanged("ViewerMachine2"); }
        }

        string _viewerMachine3 = string.Empty;
        public string ViewerMachine3
        {
            get { return _viewerMachine3; }
            set { _viewerMachine3 = value; NotifyPropertyChanged("ViewerMachine3"); }
        }

        string _endSessionIcon = string.Empty;
        public string EndSessionIcon
        {
            get { return _endSessionIcon; }
            set { _endSessionIcon = value; NotifyPropertyChanged("EndSessionIcon"); }
        }

        /// <summary>
        /// The connect button's state as the row shows it.
        /// </summary>
        public Visibility GetShowConnectButton
        {
            get { return ShowConnectButton; }
        }

        /// <summary>The highest index among a group's hosts (0 for none); a host added to the group takes the next one.</summary>
        public int MaxElementCount
        {
            get { return Children == null || Children.Count == 0 ? 0 : Children.Max(x => x.index); }
        }

        /// <summary>Shows a host of this group as offline.</summary>
        public void MakeOffline(GroupListDataModel host)
        {
            if (host == null)
                return;
            host.MachineStatus = (int)MACHINE_STATUS.OFFLINE;
            host.IsOnline = false;
        }

        /// <summary>
        /// A group row shows the self-computer mark when one of its hosts is this computer.
        /// </summary>
        public void CheckSelfMachine()
        {
            if (Children == null)
                return;
            SelfComputer = Children.Any(x => x != null && x.SelfComputer == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True when a classic viewer (RPCCoreViewer) runs for this host.
        /// </summary>
        public bool CheckRegularConnectedORNotExists()
        {
            return IsViewerRunning("RPCCoreViewer.exe");
        }

        /// <summary>
        /// True when a performance viewer (RPCPerfViewer) runs for this host.
        /// </summary>
        public bool CheckPerfConnectedORNotExists()
        {
            return IsViewerRunning("RPCPerfViewer.exe");
        }

        /// <summary>
        /// True when the last performance-viewer session opened for this host was a file transfer
        /// and that viewer still runs.
        /// </summary>
        public bool CheckPerfFTConnectedORNotExists()
        {
            return IsLastClickedPerfFT && CheckPerfConnectedORNotExists();
        }

        /// <summary>
        /// The viewers take the host's machine id base64-encoded on their command line.
        /// </summary>
        private bool IsViewerRunning(string exeName)
        {
            if (string.IsNullOrEmpty(MachineID))
                return false;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE Name = '" + exeName + "'"))
                {
                    foreach (ManagementObject process in searcher.Get())
                    {
                        string cmdLine = Convert.ToString(process["CommandLine"]);
                        foreach (string arg in cmdLine.Split(new[] { ' ', '"' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (Utilities.ConvertFromBase64(arg, "0") == MachineID)
                                return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsViewerRunning " + exeName + ": " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A copy of this host row (its Children list included) placed under the group <paramref name="groupName"/>.
        /// </summary>
        public GroupListDataModel Host_DeepCopy(string groupName)
        {
            GroupListDataModel copy = new GroupListDataModel();
            foreach (var property in typeof(GroupListDataModel).GetProperties().Where(x => x.CanWrite && x.CanRead))
                property.SetValue(copy, property.GetValue(this, null), null);
            copy.CurrentGroupName = groupName;
            copy.Children = new ObservableCollection<GroupListDataModel>((Children ?? new ObservableCollection<GroupListDataModel>()).Select(x => x.Host_DeepCopy(groupName)));
            return copy;
        }

        /// <summary>
        /// A copy of this group row with its own copies of the hosts, so that filtering the copy
        /// leaves the original list whole.
        /// </summary>
        public GroupListDataModel Ent_DeepCopy(string groupName)
        {
            return Host_DeepCopy(groupName);
        }
    }
}
