using System.ComponentModel;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// One computer of the host list as the broker sends it (host_details, under the broker's field
    /// names); RemoteHostModel adds the view state. Every setter raises PropertyChanged so the list
    /// redraws the row.
    /// </summary>
    public class HostJsonModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _machineID = string.Empty;
        [JsonProperty("machine_id")]
        public string MachineID
        {
            get { return _machineID; }
            set { _machineID = value; OnPropertyChanged("MachineID"); }
        }

        private string _hostName = string.Empty;
        [JsonProperty("host_name")]
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; OnPropertyChanged("HostName"); }
        }

        private string _groupInfo = string.Empty;
        [JsonProperty("group_info")]
        public string GroupInfo
        {
            get { return _groupInfo; }
            set { _groupInfo = value; OnPropertyChanged("GroupInfo"); }
        }

        private int _hostOS;
        [JsonIgnore]
        public int HostOS
        {
            get { return _hostOS; }
            set { _hostOS = value; OnPropertyChanged("HostOS"); }
        }

        /// <summary>The broker sends host_os as text ("1"); text that is no number reads as 0.</summary>
        [JsonProperty("host_os")]
        private string HostOSText
        {
            get { return HostOS.ToString(); }
            set { int number; int.TryParse(value, out number); HostOS = number; }
        }

        private int _hostStatus;
        [JsonIgnore]
        public int HostStatus
        {
            get { return _hostStatus; }
            set { _hostStatus = value; OnPropertyChanged("HostStatus"); }
        }

        /// <summary>The broker sends host_status as text ("1"); text that is no number reads as 0.</summary>
        [JsonProperty("host_status")]
        private string HostStatusText
        {
            get { return HostStatus.ToString(); }
            set { int number; int.TryParse(value, out number); HostStatus = number; }
        }

        private string _userName = string.Empty;
        [JsonProperty("username")]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }

        private string _version = string.Empty;
        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }

        private string _hostOSVersion = string.Empty;
        [JsonProperty("host_os_version")]
        public string HostOSVersion
        {
            get { return _hostOSVersion; }
            set { _hostOSVersion = value; OnPropertyChanged("HostOSVersion"); }
        }

        private string _comments = string.Empty;
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; OnPropertyChanged("Comments"); }
        }

        private string _proxy = string.Empty;
        public string Proxy
        {
            get { return _proxy; }
            set { _proxy = value; OnPropertyChanged("Proxy"); }
        }

        private string _wakeOnLan = string.Empty;
        [JsonProperty("wol")]
        public string WakeOnLan
        {
            get { return _wakeOnLan; }
            set { _wakeOnLan = value; OnPropertyChanged("WakeOnLan"); }
        }

        private string _blockMessage = string.Empty;
        [JsonProperty("block")]
        public string BlockMessage
        {
            get { return _blockMessage; }
            set { _blockMessage = value; OnPropertyChanged("BlockMessage"); }
        }

        private string _hostIPAddress = string.Empty;
        [JsonProperty("host_ip")]
        public string HostIPAddress
        {
            get { return _hostIPAddress; }
            set { _hostIPAddress = value; OnPropertyChanged("HostIPAddress"); }
        }

        private string _remotedataStatus = string.Empty;
        [JsonProperty("remotedata_status")]
        public string RemotedataStatus
        {
            get { return _remotedataStatus; }
            set { _remotedataStatus = value; OnPropertyChanged("RemotedataStatus"); }
        }

        private string _viewerLastSessionTime = string.Empty;
        [JsonProperty("viewer_last_session_time")]
        public string ViewerLastSessionTime
        {
            get { return _viewerLastSessionTime; }
            set { _viewerLastSessionTime = value; OnPropertyChanged("ViewerLastSessionTime"); }
        }

        private string _machineName = string.Empty;
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; OnPropertyChanged("MachineName"); }
        }

        private string _sHFlag1 = string.Empty;
        public string SHFlag1
        {
            get { return _sHFlag1; }
            set { _sHFlag1 = value; OnPropertyChanged("SHFlag1"); }
        }

        private string _flag1 = string.Empty;
        public string Flag1
        {
            get { return _flag1; }
            set { _flag1 = value; OnPropertyChanged("Flag1"); }
        }

        private string _flag2 = string.Empty;
        public string Flag2
        {
            get { return _flag2; }
            set { _flag2 = value; OnPropertyChanged("Flag2"); }
        }

        private string _flag3 = string.Empty;
        public string Flag3
        {
            get { return _flag3; }
            set { _flag3 = value; OnPropertyChanged("Flag3"); }
        }

        private string _flag4 = string.Empty;
        public string Flag4
        {
            get { return _flag4; }
            set { _flag4 = value; OnPropertyChanged("Flag4"); }
        }

        private string _flag5 = string.Empty;
        public string Flag5
        {
            get { return _flag5; }
            set { _flag5 = value; OnPropertyChanged("Flag5"); }
        }

        private string _flag6 = string.Empty;
        public string Flag6
        {
            get { return _flag6; }
            set { _flag6 = value; OnPropertyChanged("Flag6"); }
        }

        private string _flag7 = string.Empty;
        public string Flag7
        {
            get { return _flag7; }
            set { _flag7 = value; OnPropertyChanged("Flag7"); }
        }

        private string _flag8 = string.Empty;
        public string Flag8
        {
            get { return _flag8; }
            set { _flag8 = value; OnPropertyChanged("Flag8"); }
        }

        private string _flag9 = string.Empty;
        public string Flag9
        {
            get { return _flag9; }
            set { _flag9 = value; OnPropertyChanged("Flag9"); }
        }

        private string _flag10 = string.Empty;
        public string Flag10
        {
            get { return _flag10; }
            set { _flag10 = value; OnPropertyChanged("Flag10"); }
        }

        private string _flag11 = string.Empty;
        public string Flag11
        {
            get { return _flag11; }
            set { _flag11 = value; OnPropertyChanged("Flag11"); }
        }

        private string _flag12 = string.Empty;
        public string Flag12
        {
            get { return _flag12; }
            set { _flag12 = value; OnPropertyChanged("Flag12"); }
        }
    }
}
