/*
 * Holds the fixed label texts for the fields of an error report, plus short value texts such as
 * Yes, No and Logged-In. Being const, each string is copied into the code that uses it at compile
 * time, so a changed text reaches other assemblies only once they are rebuilt.
 */
namespace GalviRio {
    /// <summary>
    /// Only constants are declared, so members are read through the type name and no instance is
    /// needed.
    /// </summary>
    struct ReportFileds {
        public const string ReleaseDate = "RemotePC Release Date";
        public const string OperatingSystem = "Operating System";
        public const string MACID = "MAC-ID";
        public const string Processor = "Processor";
        public const string Hardware = "Hardware";
        public const string SendKeyCombinationsEnabled = "SendKeyCombinationsEnabled";
        public const string NoOfMonitors = "No Of Monitors";
        public const string SystemResolutions = "System Resolutions";
        /// <summary>
        /// The text differs from the member name: output shows Product Version, not
        /// InstalledVersion.
        /// </summary>
        public const string InstalledVersion = "Product Version";
        public const string Username = "Username";
        public const string LoggedInUsername = "Logged-In Username";
        /// <summary>
        /// The text is Usertype, with a lowercase t, unlike the member name UserType.
        /// </summary>
        public const string UserType = "Usertype";
        public const string UserPlanName = "User Plan Name";
        public const string User = "User";
        public const string SubUser = "Sub User";
        public const string SubAdmin = "Sub Admin";
        public const string SuperAdmin = "Super Admin";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string LoggedIn = "Logged-In";
        public const string UserContact = "User Contact";
        public const string PublicIP = "Public IP";
        /// <summary>
        /// Inside this struct the name DateTime means this constant, so System.DateTime must be
        /// written in full here.
        /// </summary>
        public const string DateTime = "Error Report Time";
        public const string ServiceStatus = "RPC Service Status";
        public const string RPCPerformanceServiceStatus = "RPCPerformanceService Status";
        public const string RPCPerformanceViewerConnectedStatus = "RPCPerformanceViewer Connected Status";
        public const string ErrorReportID = "ErrorReport ID";
        public const string HostLocalIP = "Host Local IP";
        /// <summary>
        /// Named Enabled but gives the text Host Configured.
        /// </summary>
        public const string Enabled = "Host Configured";
        public const string Unattended = "Unattended";
        public const string Instant = "Instant";
        public const string InSession = "In Session";
        public const string InstantInSession = "Instant In Session";
        public const string HostDescription = "Host Description";
        public const string Viewername = "Viewername";
        public const string ErrorReportFromWeb = "Error Report From Web";
        public const string ErrorReportFromViewer = "Error Report From Viewer";
        public const string SuggestionOrIssue = "Suggestion/Issue";
        public const string LocalPrinters = "Local Printers";
        public const string RemotePCWin = "RemotePCWin";
        public const string LatestHostList = "Latest Host List";
        /// <summary>
        /// Unlike most labels this text has no spaces and differs from the member name.
        /// </summary>
        public const string IsSendPerformanceErrorReport = "IsSendErrorReportPerformanceViewerSuccess";
        public const string PerformanceErrorReportPath = "Performance Error Report Path";
        public const string LogKey = "Log";
        public const string RemotePCPrinterVersion = "RemotePC Printer Version";
    }
}
