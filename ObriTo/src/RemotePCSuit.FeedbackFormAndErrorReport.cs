/*
 * Handles the feedback and error-report part of the main window, plus a few helpers that report
 * the service state, the OS name and the processor name. The feedback form's focus handlers manage
 * placeholder text and helper labels. The send button validates the input, checks the network and
 * calls SendErrorReport. SendErrorReport builds a report ID from a day stamp, the setup type and a
 * random suffix, then starts background threads to mail the feedback and upload the log folder.
 * The property setters raise change notifications so bound controls stay in sync with the fields.
 */
namespace ObriTo
{
    using System;
    using GalviRio;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Threading;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls.Primitives;
    using System.Text.RegularExpressions;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using System.ServiceProcess;
    using System.Security;
    using Microsoft.Win32.SafeHandles;
    using Microsoft.Win32;
    using System.Web.Script.Serialization;
    using System.Xml.Serialization;
    using System.Management;
    using System.Windows.Media.TextFormatting;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Mail;
    using System.IO.Compression;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    using System.Web;
    using Newtonsoft.Json;


    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the Wake-on-LAN dialog, but only when the stored service type is "2" or "3" and
        /// the service-started flag is "1"; every other combination shows the same configure-LAN
        /// error box. While the modal dialog is open, the window is dimmed to 30% opacity.
        /// </summary>
        private void ConfigureForWOL_Click(object sender, RoutedEventArgs e)
        {
            var servicetype = ini.Read("ServiceType", "General Settings").Trim();
            if (servicetype == "2" || servicetype == "3")
            {
                var status = ini.Read("ServiceStarted", "General Settings").Trim();
                if (status == "1")
                {
                    WakeOnLAN changeData = new WakeOnLAN();

                    if( null != changeData)
                    {
                        changeData.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        changeData.Owner = this;
                        changeData.Margin = this.Margin;
                        changeData.ShowInTaskbar = false;
                    }

                    this.Opacity = 0.3;
                    // A true dialog result sets ignoreUncheck; cancelling leaves it as it was.
                    if (changeData.ShowDialog().Value)
                        ignoreUncheck = true;
                    this.Opacity = 1;
                    // The WOLMID and WOL entries are read from the section named by the stored
                    // username. The button says "configure" only when both entries are empty, and
                    // "edit" when either one has a value.
                    if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim()) && string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
                        ConfigureForWOL.Content = ObriTo.Properties.strings.String170;
                    else
                        ConfigureForWOL.Content = ObriTo.Properties.strings.String_Edit;
                }
                else
                    Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureLAN, Common.CommonUtilityFunctions.OkError, "", 0, false, false);
            }
            else
                Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureLAN, Common.CommonUtilityFunctions.OkError, "", 0, false, false);

        }


        /// <summary>
        /// Bound to the feedback form's email field. The setter raises PropertyChanged so the
        /// binding updates on every assignment, even when the value is the same.
        /// </summary>
        public string FbUsernameText
        {
            get
            {
                return _fbUsernameText;
            }
            set
            {
                _fbUsernameText = value;
                OnPropertyChanged("FbUsernameText");
            }
        }

        /// <summary>
        /// Bound to the contact-number field; it notifies the same way as FbUsernameText.
        /// </summary>
        public string FbContactNoText
        {
            get
            {
                return _fbContactNoText;
            }
            set
            {
                _fbContactNoText = value;
                OnPropertyChanged("FbContactNoText");
            }
        }


        /// <summary>
        /// Bound to the message field. SendErrorReport clears it and then refills it with the
        /// message being sent.
        /// </summary>
        public string FbMsgText
        {
            get
            {
                return _fbMsgText;
            }
            set
            {
                _fbMsgText = value;
                OnPropertyChanged("FbMsgText");
            }
        }

        /// <summary>
        /// Holds the folder for saved recordings and raises a change notification on each set.
        /// </summary>
        public string SaveRecordingFilesPath
        {
            get
            {
                return _SaveRecordingFilesPath;
            }
            set
            {
                _SaveRecordingFilesPath = value;
                OnPropertyChanged("SaveRecordingFilesPath");
            }
        }

        /// <summary>
        /// Only this class can set it; from outside it is read-only.
        /// </summary>
        public bool IsComputerRemoved { get; private set; }

        /// <summary>
        /// Checked after a feedback send to decide whether to show the configure prompt grid again.
        /// </summary>
        public bool IsConfigurePromptGridVisible { get; private set; }


        #region Sending Feedback

        /// <summary>
        /// Typing in the email box clears the last validation message, so a stale error does not
        /// stay next to corrected input.
        /// </summary>
        private void fbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            ErrorLabel.Text = "";
        }

        /// <summary>
        /// The helper labels (fbUsername1, fbContactNo1, fbMsg1) are shown while their field has
        /// focus and hidden again here when focus leaves.
        /// </summary>
        private void fbUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            fbUsername1.Visibility = System.Windows.Visibility.Hidden;
        }

        private void fbContactNo_LostFocus(object sender, RoutedEventArgs e)
        {
            fbContactNo1.Visibility = System.Windows.Visibility.Hidden;
        }

        private void fbMsg_LostFocus(object sender, RoutedEventArgs e)
        {
            fbMsg1.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The Tag acts as placeholder text. The focused field's Tag is cleared, and each other
        /// field that is still empty gets its placeholder string back.
        /// </summary>
        private void fbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            fbUsername.Tag = string.Empty;
            fbUsername1.Visibility = System.Windows.Visibility.Visible;

            if (fbContactNo.Text == "")
            {
                fbContactNo.Tag = ObriTo.Properties.strings.String_ContactNumber;
            }
            if (fbMsg.Text == "")
            {
                fbMsg.Tag = ObriTo.Properties.strings.String_Message;
            }
        }

        /// <summary>
        /// Same pattern as the email field: clear this field's placeholder and restore the
        /// placeholders of the empty email and message fields.
        /// </summary>
        private void fbContactNo_GotFocus(object sender, RoutedEventArgs e)
        {
            fbContactNo.Tag = string.Empty;
            fbContactNo1.Visibility = System.Windows.Visibility.Visible;

            if (fbUsername.Text == "")
            {
                fbUsername.Tag = ObriTo.Properties.strings.String_EmailAddress;
            }
            if (fbMsg.Text == "")
            {
                fbMsg.Tag = ObriTo.Properties.strings.String_Message;
            }
        }

        /// <summary>
        /// Unlike the other two GotFocus handlers, this one shows its helper label after restoring
        /// the placeholders rather than before; the visible result is the same.
        /// </summary>
        private void fbMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            fbMsg.Tag = string.Empty;

            if (fbContactNo.Text == "")
            {
                fbContactNo.Tag = ObriTo.Properties.strings.String_ContactNumber;
            }
            if (fbUsername.Text == "")
            {
                fbUsername.Tag = ObriTo.Properties.strings.String_EmailAddress;
            }
            fbMsg1.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Validation runs in a fixed order and stops at the first failure: empty email, email
        /// pattern, empty message, then IsEmailAddress. Each failure focuses the offending field,
        /// clears its placeholder and shows a specific message.
        /// </summary>
        private void fbSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(fbUsername.Text))
            {
                fbUsername.Focus();
                fbUsername.Tag = string.Empty;
                ErrorLabel.Text = ObriTo.Properties.strings.String_EnterEmailAddress;
                return;
            }
            else
            {
                string strRegex = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
                // The text is trimmed only for this check, so leading or trailing spaces pass
                // here. The untrimmed text is what IsEmailAddress receives and what gets sent.
                if (!re.IsMatch(fbUsername.Text.Trim()))
                {
                    fbUsername.Focus();
                    fbUsername.Tag = string.Empty;
                    ErrorLabel.Text = ObriTo.Properties.strings.String_EnterValidEmailAddress;
                    return;
                }
            }

            if (string.IsNullOrEmpty(fbMsg.Text))
            {
                ErrorLabel.Text = ObriTo.Properties.strings.String_MessageFieldCannotEmpty;
                fbMsg.Focus();
                fbMsg.Tag = string.Empty;
                return;
            }

            if (!IsEmailAddress(fbUsername.Text))
            {
                fbUsername.Focus();
                fbUsername.Tag = string.Empty;
                ErrorLabel.Text = ObriTo.Properties.strings.String_IncorrectEmailAddress;
                return;
            }

            // The wait cursor is set before the network check, so the early return below must
            // reset it to the arrow; otherwise the cursor would stay busy.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            RPCSuiteLog.WriteLogFile("Start SendFeedbackMail");
            string sfbUsername = fbUsername.Text;
            string sfbContactNo = fbContactNo.Text;
            string sErrorMsg = fbMsg.Text;
            if (!IsNetWorkAvailable())
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            // The host description is passed empty because, when the user clicks send,
            // SendErrorReport reads it from HostDesc.ini itself.
            SendErrorReport(sfbUsername, sfbContactNo, "", sErrorMsg, true);

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            RPCSuiteLog.WriteLogFile("Start GeneralRefreshForXaml");
            // This refresh runs right after SendErrorReport returns, not after the mail is sent,
            // because the sending happens on background threads.
            GeneralRefreshForXaml(false);
            GroupHostListView.Items.Refresh();
            if (IsConfigurePromptGridVisible)
                ShowConfigurePromptGrid();
            RPCSuiteLog.WriteLogFile("End GeneralRefreshForXaml");
        }

        #region Send Error Report

        /// <summary>
        /// bUserClicked separates a send from the form, which reads the host description from
        /// HostDesc.ini, from a report raised by other code, which supplies hostdesc directly. The
        /// method returns as soon as the threads start; it does not wait for the mail or the upload
        /// to finish.
        /// </summary>
        private void SendErrorReport(string sfbUsername, string sfbContactNo, string hostdesc, string sErrorMsg, bool bUserClicked)
        {

            RPCSuiteLog.WriteLogFile("Start SendErrorReport");
            if (bUserClicked)
            {
                FbMsgText = string.Empty;
                IniFileForUnicode inifile = new IniFileForUnicode("HostDesc.ini");
                hostdesc = inifile.ReadUnicodeData("Host Description", "RegSettings").Trim();
            }

            // The performance-viewer report runs synchronously on the calling thread before the
            // report ID is built, and its success flag is stored in a field.
            IsSendErrorReportPerformanceViewerSuccess = this.SendErrorReportPerformanceViewer();

            string ErrorReportID = string.Empty;
            string sdate = string.Empty;
            string setuptype = string.Empty;
            string unquieid = string.Empty;
            try
            {
                sdate = GetTodaysDate();
                setuptype = GetSetupType();
                // Example: setup type "ViewerOnly" with suffix "k3x9a0b2qz" gives
                // "ViewerOnly_k3x9a0b2qz". The full ID is the eight-digit day stamp, a slash, then
                // this value.
                unquieid = setuptype + "_" + Get10DigitRandomString();

                ErrorReportID = sdate + "/" + unquieid;
                RPCSuiteLog.WriteLogFile("ErrorReportID : " + ErrorReportID);
            }
            catch(Exception ex)
            {
                // If building the ID throws, the values assigned before the failure are kept and
                // the rest stay empty. The mail and upload threads below still start with those
                // partial values.
                RPCSuiteLog.WriteLogFile("E @ GetUnquieID : " + ex.ToString());
            }

            FbMsgText = sErrorMsg;

            // A stored Fbfailed value of "1" selects SendFeedbackMail, which receives only the
            // email, contact and ID. Any other value selects SendFeedbackMailE2, which also
            // receives the host description, the message and the user-clicked flag.
            if (ini.Read("Fbfailed", "General Settings") == "1")
            {

                // The lambda captures the local ID and field values. They are not reassigned after
                // this point, so the thread sees the values computed above.
                Thread FeedbackSendingThreads = new Thread(() =>
                {
                    this.SendFeedbackMail(sfbUsername, sfbContactNo, ErrorReportID);
                });
                FeedbackSendingThreads.SetApartmentState(ApartmentState.STA);
                FeedbackSendingThreads.Start();
            }
            else
            {
                try
                {
                    Thread FeedbackSendingThreads = new Thread(() =>
                    {
                        this.SendFeedbackMailE2(sfbUsername, sfbContactNo, ErrorReportID,hostdesc,sErrorMsg, bUserClicked);
                    });
                    FeedbackSendingThreads.SetApartmentState(ApartmentState.STA);
                    FeedbackSendingThreads.Start();
                }
                catch(Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ SendFeedbackMailThread [" + ex.ToString() + "]");
                }
                
            }
            RPCSuiteLog.WriteLogFile("End SendFeedbackMail");

            // The log upload runs on its own STA thread, independent of the mail thread. The two
            // may finish in either order.
            try
            {
                Thread UploadLogsThreads = new Thread(() =>
                {
                    this.UploadLogstoDrive( unquieid, sdate, setuptype );
                });
                UploadLogsThreads.SetApartmentState(ApartmentState.STA);
                UploadLogsThreads.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UploadLogstoDriveThread [" + ex.ToString() + "]");
            }
            RPCSuiteLog.WriteLogFile("End SendErrorReport");
        }

        /// <summary>
        /// Builds the path of the log folder under the common application-data folder, with a
        /// trailing backslash, and zips and uploads it only when the folder exists. The unique ID
        /// and day stamp are passed on so the upload can be matched with the report ID.
        /// </summary>
        private void UploadLogstoDrive(string UniqueID, string sdate, string setuptype)
        {
            string specialfolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string logfolder = GetLogFolderName(setuptype);
            // If GetLogFolderName returns an empty name, this path is the common application-data
            // folder followed by two backslashes, which is never an empty string.
            string logfolderpath = specialfolder + @"\" + logfolder + @"\";
            if (!string.IsNullOrEmpty(logfolderpath) && Directory.Exists(logfolderpath))
            {
                AWSUploadLogs aWSUploadLogs = new AWSUploadLogs();
                aWSUploadLogs.UploadZipLogsToDrive( UniqueID, logfolderpath, sdate, string.Empty );
            }
        }

        /// <summary>
        /// Returns "FullSuite" only when App.ProductName exactly equals the full product name; any
        /// other value, including null, gives "ViewerOnly".
        /// </summary>
        private string GetSetupType()
        {
            if (App.ProductName == "RemotePC")
                return "FullSuite";
            return "ViewerOnly";
        }

        /// <summary>
        /// Maps a setup type to a log folder name. "RegularHost" and "EntHost" share the host
        /// folder, and any unlisted type returns an empty string.
        /// </summary>
        private string GetLogFolderName(string setuptype)
        {
            string logfolder = string.Empty;
            try
            {
                switch (setuptype)
                {
                    case "FullSuite":
                        logfolder = "RemotePC";
                        break;
                    case "ViewerOnly":
                        logfolder = "RemotePC Viewer";
                        break;
                    case "RegularHost":
                    case "EntHost":
                        logfolder = "RemotePC Host";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetLogFolderName : " + ex.ToString());
            }
            return logfolder;
        }

        /// <summary>
        /// Draws 10 characters, each picked uniformly from 36: the 26 lowercase letters and the 10
        /// digits.
        /// </summary>
        private string Get10DigitRandomString()
        {
            string result = string.Empty;
            try
            {
                // A new Random is seeded from the system clock on each call, so two calls made
                // very close together can return the same string.
                Random rnd = new Random();
                string range = "abcdefghijklmnopqrstuvwxyz" + "0123456789";
                result = new string(Enumerable.Range(0, 10).Select(x => range[rnd.Next(0, range.Length)]).ToArray());
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Get10DigitRandomString : " + ex.ToString());
            }
            return result;
        }

        private string GetTodaysDate()
        {
            string dateofday = string.Empty;
            try
            {
                DateTime now = DateTime.Now;
                // Builds day, month and four-digit year, each zero-padded, with no separators,
                // always eight digits long. It uses local time, so the stamp follows the machine's
                // time zone.
                dateofday = now.ToString("dd") + now.ToString("MM") + now.ToString("yyyy");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetTodaysDate : " + ex.ToString());
            }
            return dateofday;
        }

        #endregion

        /// <summary>
        /// Returns a short text for the state of one of two Windows services: the regular one by
        /// default, or the performance one when Regular is false. Continue-pending and
        /// pause-pending both fall into "Status Changing".
        /// </summary>
        private string CheckRPCServiceStatus( bool Regular = true )
        {
            string SStatus = string.Empty;
            try
            {
                if ( Regular )
                {
                    ServiceController ScObj = new ServiceController("RPCService");
                    // Reading Status throws when the service is not installed. For the regular
                    // service that exception reaches the outer catch, which returns "Not
                    // Configured".
                    switch (ScObj.Status)
                    {
                        case ServiceControllerStatus.Running:
                            SStatus = "Running";
                            break;
                        case ServiceControllerStatus.Stopped:
                            SStatus = "Stopped";
                            break;
                        case ServiceControllerStatus.Paused:
                            SStatus = "Paused";
                            break;
                        case ServiceControllerStatus.StopPending:
                            SStatus = "Stopping";
                            break;
                        case ServiceControllerStatus.StartPending:
                            SStatus = "Starting";
                            break;
                        default:
                            SStatus = "Status Changing";
                            break;
                    }
                }
                else
                {
                    try
                    {
                        ServiceController ScObj = new ServiceController("RPCPerformanceService");
                        switch (ScObj.Status)
                        {
                            case ServiceControllerStatus.Running:
                                SStatus = "Running";
                                break;
                            case ServiceControllerStatus.Stopped:
                                SStatus = "Stopped";
                                break;
                            case ServiceControllerStatus.Paused:
                                SStatus = "Paused";
                                break;
                            case ServiceControllerStatus.StopPending:
                                SStatus = "Stopping";
                                break;
                            case ServiceControllerStatus.StartPending:
                                SStatus = "Starting";
                                break;
                            default:
                                SStatus = "Status Changing";
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        // The performance service's failure is caught here instead, so that branch
                        // returns an empty string rather than "Not Configured".
                        RPCSuiteLog.WriteLogFile("Exception while fetching RPCPerformanceService status: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception fetching Service status: " + ex.Message);
                return "Not Configured";
            }

            return SStatus;
        }

        /// <summary>
        /// Starts from the framework's full OS version text and replaces it with a friendly name
        /// for major versions 3, 4, 5, 6 and 10. Any other major version, and unlisted minors such
        /// as 5.3 or 6.4, keep the original text.
        /// </summary>
        private string GetCustomOSName()
        {
            string _getOSName = Environment.OSVersion.ToString();
            try 
            {
                switch(Environment.OSVersion.Version.Major)
                {
                    case 3:
                        _getOSName = "Windows NT 3.51";
                        break;
                    case 4:
                        _getOSName = "Windows NT 4.0";
                        break;
                    case 5:
                        // Minor 0 is Windows 2000 and minor 1 is XP. Minor 2 picks between a
                        // server name and a client name; the client name is also the fallback if
                        // the check throws.
                        if (Environment.OSVersion.Version.Minor == 0)
                        {
                            _getOSName = "Windows 2000";
                        }
                        else if (Environment.OSVersion.Version.Minor == 1)
                        {
                            _getOSName = "Windows XP";
                        }
                        else if (Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                    if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                        _getOSName = "Windows Server 2003";
                                    else
                                        _getOSName = "Windows XP";
                            }
                            catch (Exception)
                            {
                                _getOSName = "Windows XP";
                            }
                        }
                        break;
                    // Minors 0 to 3 each pair a server name with a client name (Vista, 7, 8, 8.1).
                    // The client name is used whenever the check does not select the server name,
                    // or when it throws.
                    case 6:
                        if (Environment.OSVersion.Version.Minor == 0)
                        {
                            try
                            {
                                    if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                        _getOSName = "Windows Server 2008";
                                    else
                                        _getOSName = "Windows Vista";
                            }
                            catch (Exception)
                            {
                                _getOSName = "Windows Vista";
                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 1)
                        {
                            try
                            {
                                    if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                        _getOSName = "Windows Server 2008 R2";
                                    else
                                        _getOSName = "Windows 7";
                            }
                            catch (Exception)
                            {
                                _getOSName = "Windows 7";
                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                    if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                        _getOSName = "Windows Server 2012";
                                    else
                                        _getOSName = "Windows 8";
                            }
                            catch (Exception)
                            {
                                _getOSName = "Windows 8";
                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 3)
                        {
                            try
                            {
                                if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                    _getOSName = "Windows Server 2012 R2";
                                else
                                    _getOSName = "Windows 8.1";
                            }
                            catch (Exception)
                            {
                                _getOSName = "Windows 8.1";
                            }
                        }
                        break;
                    // Any system that reports major version 10 gets one of these two names,
                    // whatever its build number.
                    case 10:
                        try
                        {
                            if (Environment.OSVersion.Platform.ToString().Equals('3'))
                                _getOSName = "Windows Server 2016";
                            else
                                _getOSName = "Windows 10";
                        }
                        catch (Exception)
                        {
                            _getOSName = "Windows 10";
                        }
                        break;
                }
            }
            catch (Exception)
            {
                _getOSName = Environment.OSVersion.ToString();
            }
            return _getOSName;
        }

        /// <summary>
        /// Queries WMI in root\CIMV2 on the local machine for the Name of each Win32_Processor
        /// entry. The format string produces the path \\localhost\root\CIMV2.
        /// </summary>
        private string GetProcessorDetail()
        {
            string result = string.Empty;
            try
            {
                string hostName = "localhost";
                ManagementScope s = new ManagementScope(String.Format("\\\\{0}\\root\\CIMV2", hostName), null);
                s.Connect();
                ObjectQuery query = new ObjectQuery("SELECT Name FROM Win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(s, query);
                foreach (System.Management.ManagementObject share in searcher.Get())
                {
                    // The first name is stored as-is, and each later name is added on a new line.
                    // For example, a machine with two processor sockets returns two lines.
                    if (string.IsNullOrEmpty(result.Trim()))
                        result = share["Name"].ToString();
                    else
                        result = result + Environment.NewLine + share["Name"].ToString();
                }
            }
            catch (Exception e)
            {
                // On any failure the error is logged and the names collected so far are returned,
                // which is an empty string if none were read.
                RPCSuiteLog.WriteLogFile(String.Format("Exception {0} Trace {1}", e.Message, e.StackTrace));
            }
            return result;
        }

        #endregion


    }
}
