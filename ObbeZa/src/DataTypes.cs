using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>One entry of a folder listing or of a pane's drop-down (drive, folder or file).</summary>
    public class FolderItem : INotifyPropertyChanged
    {
        private string folder;
        private string displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool isFolder { get; set; }
        public string Path { get; set; }
        /// <summary>The name as listed; a rename sets it.</summary>
        public string Folder
        {
            get { return folder; }
            set { folder = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Folder")); }
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayName")); }
        }
        public ImageSource Image { get; set; }
        public string ModifiedDate { get; set; }
        public string Size { get; set; }
        public long SizeInBytes { get; set; }
        /// <summary>Entry type from the host's listing; 4 is a drive.</summary>
        public int nType { get; set; }
        public bool IsEncryptedDrive { get; set; }
    }

    /// <summary>
    /// The viewer's announcement to the host over UDP (LAN discovery), marshalled as the host reads it:
    /// fixed-size ANSI strings and 32-bit ints in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HostDiscovery
    {
        public int m_msgType;
        public int m_ViewerType;
        public int m_port;
        public int m_allowDenySupport;
        public int m_reconnect;
        public int m_WinAutoLogin;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_hostIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_userName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_firstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOsname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOspass;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_LocalIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_EmailID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_proxyTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)] public string m_viewerToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_viewer_u_desc;
    }

    /// <summary>
    /// One host-to-viewer entry as the host sends it: a 4-byte type, the name at offset 4, the size text
    /// at offset 260 and the full path at offset 536 (the offsets Browser.DeSerialize reads).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HtoVStruct
    {
        public int m_type;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 276)] public string lsize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_FullPath;
    }

    /// <summary>The transfer-log record posted for each file (JSON).</summary>
    public class FileDetails
    {
        public string file_name { get; set; }
        public string file_size { get; set; }
        public string transfer_type { get; set; }
        public string viewer_type { get; set; }
        public string host_name { get; set; }
        public string machine_id { get; set; }
        public string transfer_status { get; set; }
        public string viewer_ip { get; set; }
        public string host_ip { get; set; }
        public string viewer_name { get; set; }
        public string transferred_size { get; set; }
    }

    /// <summary>The broker's answer to a connect request (JSON).</summary>
    public class FTBrokerResponse
    {
        public string type { get; set; }
        public string desc { get; set; }
    }

    public delegate void NoArgDelegate();
}
