/*
 * View-model for one row of a WPF host list, which is either a single remote host or, when built
 * with bGroup true, a group header holding child rows in Children. The backed properties store
 * their field and then raise OnPropertyChanged with their own name, which comes from HostJsonModel
 * along with Version and GroupInfo. Bound elements therefore refresh only when a property is
 * written through its setter. Most display flags are Visibility values that start Collapsed, so a
 * row shows nothing optional until a caller turns it on. The two copy methods use MemberwiseClone,
 * so each copy shares its reference members, such as Children and MachineIcon, with the original.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// Holds per-row UI state on top of the host data in HostJsonModel; auto-properties such as
    /// HostKey and groupIndex raise no change notification, so bindings to them do not update after
    /// the first read.
    /// </summary>
    public class RemoteHostModel : HostJsonModel, IDisposable
    {
        /// <summary>
        /// Value GridHeight returns until a caller assigns one.
        /// </summary>
        double _gridHeight = 35;
        /// <summary>
        /// Every Visibility flag below starts Collapsed, so each icon, button or message appears
        /// only after code sets its property to Visible.
        /// </summary>
        Visibility _showInsessionSpinIcon = Visibility.Collapsed;
        Visibility _showSelfComputer = Visibility.Collapsed;
        Visibility _showConnectedViewer1 = Visibility.Collapsed;
        /// <summary>
        /// Viewer names and ids start as empty strings rather than null, so bound text shows blank
        /// until a viewer is assigned.
        /// </summary>
        string _connectedViewer1Name = String.Empty;
        string _connectedViewer1MACID = String.Empty;

        Visibility _showConnectedViewer2 = Visibility.Collapsed;
        string _connectedViewer2Name = String.Empty;
        string _connectedViewer2MACID = String.Empty;
        
        Visibility _showAllConnectedViewers = Visibility.Collapsed;
        /// <summary>
        /// Held as a string, so the caller formats the count text before assigning it.
        /// </summary>
        string _connectedViewersCount = String.Empty;

        Visibility _showClassicConnectButton = Visibility.Collapsed;
        Visibility _showPerfConnectButton = Visibility.Collapsed;
        Visibility _showConnectSeperator = Visibility.Collapsed;
        Visibility _showFTButton = Visibility.Collapsed;
        Visibility _showChatButton = Visibility.Collapsed;
        Visibility _showPersonalButton = Visibility.Collapsed;
        Visibility _showEndSession = Visibility.Collapsed;
        Visibility _showAnimation = Visibility.Collapsed;
        Visibility _showDisplayMessage = Visibility.Collapsed;
        string _displayMessage = String.Empty;

        Visibility _showContextMenuMoreButton = Visibility.Collapsed;
        Visibility _showCancelButton = Visibility.Collapsed;
        Visibility _showWakeOnLan = Visibility.Collapsed;

        Visibility _showError = Visibility.Collapsed;
        String _errorMessage = "";
        /// <summary>
        /// Public field, null for non-group rows; assigning it directly instead of through Children
        /// skips the change notification.
        /// </summary>
        public ObservableCollection<RemoteHostModel> _children = null;
        
        ImageSource _machineIcon;
        bool _isGroup = false;
        public string _group_name = null;
        /// <summary>
        /// The starting text already holds a leading space and parentheses, so callers assign the
        /// whole formatted suffix rather than a bare number.
        /// </summary>
        string _hostListCount = " (0)"; //Used to show group hosts count
        bool _isGroupExpanded;
        double _groupFontSize = 13;
        bool _isSelected = false;
        Visibility _showSchedulerConnectButton = Visibility.Collapsed;
        bool _isPoolConnectEnabled = false;
        /// <summary>
        /// Unlike _hostListCount, this starts as a bare "0" with no space or parentheses.
        /// </summary>
        string _poolHostListCount = "0"; //Used to show pool resources count
        /// <summary>
        /// These three fields are public; writing them directly bypasses ResourceName,
        /// SchedulerName and SchedulerTime and raises no notification.
        /// </summary>
        public string _resourceName = null;
        public string _schedulerName = null;
        public string _schedulerTime = null;
        #region IDisposable Support
        /// <summary>
        /// Set once by Dispose(bool); it is copied by MemberwiseClone, so a copy of a disposed row
        /// also reads as disposed.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only flips disposedValue on the first call and releases nothing; later calls, with
        /// either argument, do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose() was never called, because Dispose() suppresses finalization.
        /// </summary>
        ~RemoteHostModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// With the default false, the row is a host and Children stays null; with true it becomes
        /// a group with an empty child collection ready for hosts.
        /// </summary>
        public RemoteHostModel(bool bGroup = false)
        {
            if (bGroup)
            {
                IsGroup = true;
                // Assigned through the property so a bound tree sees the new collection.
                Children = new ObservableCollection<RemoteHostModel>();
            }
        }

        /// <summary>
        /// Replacing the collection raises a notification, but adding or removing items is reported
        /// only by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<RemoteHostModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged("Children");

            }
        }


        public double GridHeight
        {
            get
            {
                return _gridHeight;
            }
            set
            {
                _gridHeight = value;
                OnPropertyChanged("GridHeight");
            }
        }

		/// <summary>
		/// Holds whatever ImageSource the caller assigns; copies made by the copy methods share the
		/// same instance.
		/// </summary>
		public ImageSource MachineIcon
        {
            get
            {
                return _machineIcon;
            }
            set
            {
                _machineIcon = value;
                OnPropertyChanged("MachineIcon");
            }
        }

        public Visibility ShowInsessionSpinIcon
        {
            get
            {
                return _showInsessionSpinIcon;
            }
            set
            {
                _showInsessionSpinIcon = value;
                OnPropertyChanged("ShowInsessionSpinIcon");
            }
        }
		public Visibility ShowSelfComputer
        {
            get
            {
                return _showSelfComputer;
            }
            set
            {
                _showSelfComputer = value;
                OnPropertyChanged("ShowSelfComputer");
            }
        }
        public Visibility ShowConnectedViewer1
        {
            get
            {
                return _showConnectedViewer1;
            }
            set
            {
                _showConnectedViewer1 = value;
                OnPropertyChanged("ShowConnectedViewer1");
            }
        }

        public string ConnectedViewer1Name
        {
            get
            {
                return _connectedViewer1Name;
            }
            set
            {
                _connectedViewer1Name = value;
                OnPropertyChanged("ConnectedViewer1Name");
            }
        }

        public string ConnectedViewer1MACID
        {
            get
            {
                return _connectedViewer1MACID;
            }
            set
            {
                _connectedViewer1MACID = value;
                OnPropertyChanged("ConnectedViewer1MACID");
            }
        }


        public Visibility ShowConnectedViewer2
        {
            get
            {
                return _showConnectedViewer2;
            }
            set
            {
                _showConnectedViewer2 = value;
                OnPropertyChanged("ShowConnectedViewer2");
            }
        }

        public string ConnectedViewer2Name
        {
            get
            {
                return _connectedViewer2Name;
            }
            set
            {
                _connectedViewer2Name = value;
                OnPropertyChanged("ConnectedViewer2Name");
            }
        }

        public string ConnectedViewer2MACID
        {
            get
            {
                return _connectedViewer2MACID;
            }
            set
            {
                _connectedViewer2MACID = value;
                OnPropertyChanged("ConnectedViewer2MACID");
            }
        }


        public Visibility ShowAllConnectedViewers
        {
            get
            {
                return _showAllConnectedViewers;
            }
            set
            {
                _showAllConnectedViewers = value;
                OnPropertyChanged("ShowAllConnectedViewers");
            }
        }

        public string ConnectedViewersCount
        {
            get
            {
                return _connectedViewersCount;
            }
            set
            {
                _connectedViewersCount = value;
                OnPropertyChanged("ConnectedViewersCount");
            }
        }

        public Visibility ShowClassicConnectButton
        {
            get
            {
                return _showClassicConnectButton;
            }
            set
            {
                _showClassicConnectButton = value;
                OnPropertyChanged("ShowClassicConnectButton");
            }
        }

        /// <summary>
        /// Shown only when the main UI has dual connect buttons enabled.
        /// </summary>
        public Visibility ShowPerfConnectButton
        {
            get
            {
                // When IsDualConnectButton is false the getter returns Collapsed whatever was
                // stored; the stored value is kept and is returned again once the flag is true and
                // the property is read again.
                if (RemotePCMainUI.GetInstance.IsDualConnectButton == false)
                    return Visibility.Collapsed;
                return _showPerfConnectButton;
            }
            set
            {
                // Stored even while dual buttons are off, so the last assigned state survives.
                _showPerfConnectButton = value;                
                OnPropertyChanged("ShowPerfConnectButton");
            }
        }
        public Visibility ShowConnectSeperator
        {
            get
            {
                return _showConnectSeperator;
            }
            set
            {
                _showConnectSeperator = value;
                OnPropertyChanged("ShowConnectSeperator");
            }
        }

        public Visibility ShowFTButton
        {
            get
            {
                return _showFTButton;
            }
            set
            {
                _showFTButton = value;
                OnPropertyChanged("ShowFTButton");
            }
        }

        public Visibility ShowChatButton
        {
            get
            {
                return _showChatButton;
            }
            set
            {
                _showChatButton = value;
                OnPropertyChanged("ShowChatButton");
            }
        }

        public Visibility ShowPersonalButton
        {
            get
            {
                return _showPersonalButton;
            }
            set
            {
                _showPersonalButton = value;
                OnPropertyChanged("ShowPersonalButton");
            }
        }

        public Visibility ShowEndSession
        {
            get
            {
                return _showEndSession;
            }
            set
            {
                _showEndSession = value;
                OnPropertyChanged("ShowEndSession");
            }
        }

        public Visibility ShowAnimation
        {
            get
            {
                return _showAnimation;
            }
            set
            {
                _showAnimation = value;
                OnPropertyChanged("ShowAnimation");
            }
        }

        public Visibility ShowDisplayMessage
        {
            get
            {
                return _showDisplayMessage;
            }
            set
            {
                _showDisplayMessage = value;
                OnPropertyChanged("ShowDisplayMessage");
            }
        }

        public String DisplayMessage
        {
            get
            {
                return _displayMessage;
            }
            set
            {
                _displayMessage = value;
                OnPropertyChanged("DisplayMessage");
            }
        }

        public Visibility ShowContextMenuMoreButton
        {
            get
            {
                return _showContextMenuMoreButton;
            }
            set
            {
                _showContextMenuMoreButton = value;
                OnPropertyChanged("ShowContextMenuMoreButton");
            }
        }

        public Visibility ShowCancelButton
        {
            get
            {
                return _showCancelButton;
            }
            set
            {
                _showCancelButton = value;
                OnPropertyChanged("ShowCancelButton");
            }
        }

        public Visibility ShowWakeOnLan
        {
            get
            {
                return _showWakeOnLan;
            }
            set
            {
                _showWakeOnLan = value;
                OnPropertyChanged("ShowWakeOnLan");
            }
        }

        public Visibility ShowError
        {
            get
            {
                return _showError;
            }
            set
            {
                _showError = value;
                OnPropertyChanged("ShowError");
            }
        }

        public String ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Set to true by the constructor for group rows; setting it later does not create
        /// Children.
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return _isGroup;
            }
            set
            {
                _isGroup = value;
                OnPropertyChanged("IsGroup");
            }
        }
        public string GroupName
        {
            get
            {
                return _group_name;
            }
            set
            {
                _group_name = value;
                OnPropertyChanged("GroupName");
            }
        }
        public string HostListCount
        {
            get
            {
                return _hostListCount;
            }
            set
            {
                _hostListCount = value;
                OnPropertyChanged("HostListCount");
            }
        }

        /// <summary>
        /// Plain toggle of the group's expanded state, notified so a bound expander follows it.
        /// </summary>
        public bool IsGroupExpanded
        {
            get
            {
                return _isGroupExpanded;
            }
            set
            {
                _isGroupExpanded = value;
                OnPropertyChanged("IsGroupExpanded");
            }
        }
        public double GroupFontSize
        {
            get
            {
                return _groupFontSize;
            }
            set
            {
                _groupFontSize = value;
                OnPropertyChanged("GroupFontSize");
            }
        }
        /// <summary>
        /// Plain auto-property with no notification; its meaning is set by whatever code assigns
        /// it.
        /// </summary>
        public int groupIndex { get; set; }

        /// <summary>
        /// Determine the current remote host model is selected or not
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// HostKey that is used to invoke the remote host process
        /// </summary>
        public string HostKey { get; set; }

        /// <summary>
        /// Credentials are kept as plain strings in memory and copied as-is by MemberwiseClone.
        /// </summary>
        public string HostOSUser { get; set; }

        public string HostOSPass { get; set; }
        
        /// <summary>
        /// Not notified; DeepCopyForRecentlyAccessedGroup resets it on the copy.
        /// </summary>
        public bool IsMouseOver { get; set; }
        public bool DisableInsessionIndicator { get; set; }
        /// <summary>
        /// Read by callers to know which group a row is listed under; the recently accessed copy
        /// overwrites it.
        /// </summary>
        public String CurrentGroupName { get; set; }

        /// <summary>
        /// Turns the inherited dotted Version into an integer by deleting the dots and parsing the
        /// rest; for example "7.6.12" becomes "7612" and then 7612.
        /// </summary>
        public int iHostVersion
        {
            get
            {
                int i;
                // TryParse leaves i at 0 when the text is not a whole number or is too large for
                // an int, so such versions read as 0; a null Version throws on Replace before
                // parsing.
                int.TryParse(Version.Replace(".", ""), out i);
                return i;
            }
        }
        /// <summary>
        /// Plain timestamp with no notification.
        /// </summary>
        public DateTime HostRecentAccessTime { get; set; }

        /// <summary>
        /// represent this host belongs to pool uid 
        /// </summary>
        public string ResourceUid { get; set; }
        /// <summary>
        /// The three scheduler fields are plain auto-properties with no change notification.
        /// </summary>
        public string SchedulerUid { get; set; }
        public bool IsSchedulerItem { get; set; }
        public String ResourceSchedulerUid { get; set; }
        /// <summary>
        /// Visibility of the scheduler connect button, Collapsed until set.
        /// </summary>
        public Visibility ShowSchedulerConnectButton
        {
            get
            {
                return _showSchedulerConnectButton;
            }
            set
            {
                _showSchedulerConnectButton = value;
                OnPropertyChanged("ShowSchedulerConnectButton");
            }
        }
        /// <summary>
        /// Starts false; bound controls follow it through the notification.
        /// </summary>
        public bool IsPoolConnectEnabled
        {
            get
            {
                return _isPoolConnectEnabled;
            }
            set
            {
                _isPoolConnectEnabled = value;
                OnPropertyChanged("IsPoolConnectEnabled");
            }
        }
        /// <summary>
        /// Count text for pool resources, assigned already formatted by the caller.
        /// </summary>
        public string PoolHostListCount
        {
            get
            {
                return _poolHostListCount;
            }
            set
            {
                _poolHostListCount = value;
                OnPropertyChanged("PoolHostListCount");
            }
        }
        public String ResourceName
        {
            get
            {
                return _resourceName;
            }
            set
            {
                _resourceName = value;
                OnPropertyChanged("ResourceName");
            }
        }
        public String SchedulerName
        {
            get
            {
                return _schedulerName;
            }
            set
            {
                _schedulerName = value;
                OnPropertyChanged("SchedulerName");
            }
        }
        public String SchedulerTime
        {
            get
            {
                return _schedulerTime;
            }
            set
            {
                _schedulerTime = value;
                OnPropertyChanged("SchedulerTime");
            }
        }
        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the result shares Children, MachineIcon
        /// and other reference members with this row; only the fields set below differ.
        /// </summary>
        public RemoteHostModel DeepCopyForRecentlyAccessedGroup()
        {
            RemoteHostModel obj = (RemoteHostModel)this.MemberwiseClone();            
            // Uses the localized name from the string resources so the copy is labelled under the
            // recently accessed group.
            obj.CurrentGroupName = GalviRio.Properties.strings.RECENTLY_ACCESSED;
            // Writes the inherited GroupInfo as the literal "-2"; the original row's GroupInfo is
            // untouched.
            obj.GroupInfo = "-2";
            // Clears selection through the setter, so the copy raises a notification; IsMouseOver
            // on the next line is a plain property and does not.
            obj.IsSelected = false;
            obj.IsMouseOver = false;
            return obj;
        }

        /// <summary>
        /// A field-by-field clone with no other changes, so the copy keeps the same selection,
        /// group name and shared Children collection as this row.
        /// </summary>
        public RemoteHostModel DeepCopy()
        {
            return (RemoteHostModel)this.MemberwiseClone();
        }
    }
}
