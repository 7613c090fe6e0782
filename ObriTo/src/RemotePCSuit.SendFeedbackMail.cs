/*
 * Builds a plain-text diagnostic report and sends it as a feedback mail. The report covers the
 * machine, the signed-in account, the host service state and the tails of many local log files.
 * The report is then form-encoded with a fixed recipient, a subject and the user's e-mail into
 * m_fullData, and SendMailThread is run on the thread pool. The StringBuilder is filled strictly
 * top to bottom, so the order of the Append calls is the order of sections in the report. Values
 * come from the shared ini settings object, App static members, and helper fetchers that fill
 * strings through ref parameters. Before sending, the result message is shown through the
 * Dispatcher and the method waits up to 30 seconds on a named system-wide event before reading
 * SendErrorReportPerformanceViewerPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        #region CheckUpdates

        /// <summary>
        /// Being async void, nothing can await this method or observe its exceptions, which is why
        /// the whole body sits in one try block. Everything before the await near the end runs
        /// synchronously on the calling thread, including the file reads and the event wait.
        /// </summary>
        private async void SendFeedbackMail(string sfbUsername, string sfbContactNo, string ErrorReportID)
        {
            // Any exception, including one thrown by SendMailThread and rethrown through the
            // await, ends the report and is only written to the suite log.
            try
            {
                StringBuilder strBldr = new StringBuilder();

                #region System & IP Details

                // Release date comes from the General Settings section of the shared ini object.
                string releaseDate = ini.Read("ReleaseDate", "General Settings");
                // Falls back to a fixed default when the setting is missing or empty, so the line
                // never appears blank.
                if (string.IsNullOrEmpty(releaseDate))
                {
                    releaseDate = "17th May 2018";
                }

                strBldr.Append("RemotePC Release Date: " + releaseDate + "\n");

                strBldr.Append("Operating System: ");

                string OsName;
                // GetOSName is tried first; GetCustomOSName is only consulted when it returns null
                // or empty.
                OsName = GetOSName();

                // get service status
                string checkServiceStatus = CheckRPCServiceStatus(true);

                if (string.IsNullOrEmpty(OsName))
                {
                    OsName = GetCustomOSName();
                }

                string Is64Bit = ini.Read("Is64Bit", "General Settings");
                // Is64Bit "1" gives for example "Windows 10(64 bit)" with no space before the
                // bracket, "0" gives "(32 bit)", and any other value, including empty, leaves only
                // the OS name on the line.
                if (Is64Bit == "1")
                {
                    strBldr.Append(OsName + "(64 bit)");
                }
                else if (Is64Bit == "0")
                {
                    strBldr.Append(OsName + "(32 bit)");
                }
                strBldr.Append("\n");

                // The MAC-ID line comes from the ID setting and is omitted entirely when that
                // setting trims to empty.
                string MacAddr = ini.Read("ID", "General Settings").Trim();
                if (!string.IsNullOrEmpty(MacAddr))
                {
                    strBldr.Append("MAC-ID: ");
                    strBldr.Append(MacAddr);
                    strBldr.Append("\n");
                }

                string proc = GetProcessorDetail();
                // The emptiness test uses the trimmed value, but the untrimmed processor string is
                // what gets appended.
                if (!string.IsNullOrEmpty(proc.Trim()))
                {
                    strBldr.Append("Processor: ");
                    strBldr.Append(proc);
                    strBldr.Append("\n");
                }

                // HW and KeyC lines are always written, even when the setting is empty, so the
                // report keeps a fixed set of labels.
                string HW = ini.Read("HostHW", "Advanced Settings");
                strBldr.Append("HW: ");
                strBldr.Append(HW);
                strBldr.Append("\n");

                string KeyC = ini.Read("KeyC", "General Settings");
                strBldr.Append("SendKeyCombinationsEnabled: ");
                strBldr.Append(KeyC);
                strBldr.Append("\n");

                try
                {
                    // Print and append monitor details and resolutions

                    int iMOnitorCnt = 0;
                    StringBuilder sbResolution = new StringBuilder();

                    // Each monitor adds "width*height;" and bumps the count, e.g. two screens of
                    // 1920x1080 and 1280x1024 give "1920*1080;1280*1024;" with a count of 2.
                    foreach (Monitor m in Monitor.AllMonitors)
                    {
                        sbResolution.Append(m.Bounds.Width);
                        sbResolution.Append("*");
                        sbResolution.Append(m.Bounds.Height);
                        sbResolution.Append(";");

                        iMOnitorCnt++;
                    }

                    // The count is written only after enumeration finishes, so if enumeration
                    // throws, neither the count nor the resolution line appears.
                    strBldr.Append("No Of Monitors: ");
                    strBldr.Append(iMOnitorCnt);
                    strBldr.Append("\n");

                    // Append details if at least one monitor is connected
                    if (iMOnitorCnt > 0)
                    {
                        strBldr.Append("System Resolutions: ");
                        strBldr.Append(sbResolution);
                        strBldr.Append("\n");
                    }
                }
                catch (Exception ex)
                {
                    // Monitor failures are logged without the exception text and the report
                    // continues.
                    RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");
                }
                strBldr.Append("Installed Version : ");
                strBldr.Append(ini.Read("ProductVersion", "General Settings"));
                strBldr.Append("\n");

                strBldr.Append("Username: ");
                strBldr.Append(sfbUsername);

                // The comparison is an exact, case-sensitive match on the string "true"; any other
                // value reports "Logged-in: No".
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    // Comparison lowercases and trims both sides, so "User@X " and "user@x" count
                    // as the same account and no extra line is written.
                    if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                    {
                        strBldr.Append("\n");
                        strBldr.Append("Logged-in Username: ");
                        strBldr.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                    }

                    strBldr.Append("\n");
                    strBldr.Append("User : ");
                    // Each role flag is tested against true, so a false value prints "No".
                    if (App.IsUser == true) { strBldr.Append("Yes"); } else { strBldr.Append("No"); }
                    strBldr.Append("\n");
                    strBldr.Append("Sub User : ");
                    if (App.IsSubUser == true) { strBldr.Append("Yes"); } else { strBldr.Append("No"); }
                    strBldr.Append("\n");
                    strBldr.Append("Sub Admin : ");
                    if (App.IsSubAdmin == true) { strBldr.Append("Yes"); } else { strBldr.Append("No"); }
                    strBldr.Append("\n");
                    strBldr.Append("Super Admin : ");
                    if (App.IsSuperAdmin == true) { strBldr.Append("Yes"); } else { strBldr.Append("No"); }
                }
                else
                {
                    strBldr.Append("\n");
                    strBldr.Append("Logged-in: No");
                }

                strBldr.Append("\n");
                strBldr.Append("User Contact: ");
                strBldr.Append(sfbContactNo);

                strBldr.Append("\n");
                strBldr.Append("Public IP :");
                strBldr.Append(ini.Read("IP", "General Settings"));

                strBldr.Append("\n");
                strBldr.Append("Date-Time: ");
                // DateTime.Now gives local time, formatted by the current culture's default
                // pattern, so the layout varies by machine locale.
                strBldr.Append(System.DateTime.Now.ToString());

                // Service status from the earlier call is appended only when it produced text.
                if (!string.IsNullOrEmpty(checkServiceStatus))
                {
                    strBldr.Append("\n");
                    strBldr.Append("Service Status: ");
                    strBldr.Append(checkServiceStatus);
                }

                #endregion


                #region logs to check client issue

                strBldr.Append("\n");
                strBldr.Append("RPCPerformanceViewer Connected Status :");
                // The pipe check result is written as "True" or "False".
                bool pipeConnStatus = pipeClient.IsPerfPipeConnected();
                strBldr.Append(pipeConnStatus.ToString());

                // Performance service status is added only when App.ProductName equals the literal
                // checked here; other product names skip this line.
                if (App.ProductName == "RemotePC")
                {
                    strBldr.Append("\n");
                    strBldr.Append("RPCPerformanceService Status: ");
                    string RPCServiceStatus = CheckRPCServiceStatus(false);
                    strBldr.Append(RPCServiceStatus);
                }

                #endregion

                #region Host LocalIp

                // Host details are written only when ServiceStarted trims to "1"; otherwise the
                // report says "Enabled: No".
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    try
                    {
                        string hostLocalIp = ini.Read("HostLocalIP", "General Settings");

                        strBldr.Append("\n");
                        strBldr.Append("Host Local IP : ");
                        strBldr.Append(" " + hostLocalIp);

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ reding host local/Public ip");
                    }

                    // ServiceType selects the host description: "2" unattended, "1" instant, "3"
                    // both in that order, and any other value leaves the line as just "Enabled:
                    // Yes - ".
                    string hostType = ini.Read("ServiceType", "General Settings").Trim();
                    string InSession = ini.Read("InSession", "General Settings").Trim();
                    string InstantInSession = (ini.Read("InstantInSession", "General Settings").Trim());

                    strBldr.Append("\n");
                    strBldr.Append("Enabled: Yes - ");

                    if (hostType == "2")
                    {
                        strBldr.Append("Unattended");
                        // The unattended description is read from HostDesc.ini through
                        // IniFileForUnicode, while the instant description comes from the shared
                        // ini object.
                        IniFileForUnicode hostDescIni = new IniFileForUnicode("HostDesc.ini");
                        string Loc = hostDescIni.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        strBldr.Append(" " + Loc);
                    }
                    else if (hostType == "1")
                    {
                        strBldr.Append("Instant");
                        string Loc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        strBldr.Append(" " + Loc);
                    }
                    else if (hostType == "3")
                    {
                        strBldr.Append("Unattended");
                        IniFileForUnicode hostDescIni = new IniFileForUnicode("HostDesc.ini");
                        string Loc = hostDescIni.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        strBldr.Append(" " + Loc);
                        strBldr.Append(" - Instant");
                        Loc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        strBldr.Append(" " + Loc);
                    }

                    // The two session flags are independent, so both suffixes can appear on the
                    // same line.
                    if (InSession == "1")
                    {
                        strBldr.Append(" - In Session");
                    }

                    if (InstantInSession == "1")
                    {
                        strBldr.Append(" - Instant In Session");
                    }
                }
                else
                {
                    strBldr.Append("\n");
                    strBldr.Append("Enabled: No");
                }
                #endregion
                // Concatenation turns a null ErrorReportID into an empty value instead of
                // throwing.
                strBldr.Append("\n" + "ErrorReport ID : " + ErrorReportID);
                #region Unattended Network List

                // The host list section is skipped when App.LastReadHostList trims to empty.
                if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                {
                    strBldr.Append("\n");
                    strBldr.Append("\n");
                    strBldr.Append("Latest Host List: ");
                    strBldr.Append(App.LastReadHostList.Trim());
                    strBldr.Append("\n");
                }

                #endregion

                #region Suggestion/Issue

                strBldr.Append("\n");
                strBldr.Append("Suggestion/Issue: ");
                // FbMsgText is the user's message; it is reused below to build the mail subject.
                strBldr.Append(FbMsgText);
                strBldr.Append("\n");
                #endregion

                #region local printer details

                strBldr.Append("\n************Local Printer details************\n");
                // The LP setting is appended as stored, with no formatting.
                string LocalPrinterIni = ini.Read("LP", "General Settings");
                strBldr.Append(LocalPrinterIni);
                strBldr.Append("\n");

                #endregion
               
                #region performance logs

                // performance logs

                strBldr.Append("\n************Performance logs start************\n");

                string SysInfoLog = "";
                // SysInfoLog is filled through the ref parameter; an empty result still leaves the
                // section markers in place.
                FetchCodecJsonFile(ref SysInfoLog, 30);
                strBldr.Append(SysInfoLog);

                strBldr.Append("\n");

                // CommonApplicationData is the machine-wide data folder, so these log paths are
                // the same for every user account.
                string commonAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                var perfHostLogDirPath = commonAppPath + @"\RemotePC Performance Host\Logs\";
                var RPCPerfHostServicelogDirPath = perfHostLogDirPath + "RPCPerformanceService.log";
                var RPCPerfHostInstallerLogPath = perfHostLogDirPath + "PluginInstaller.log";
                var RPCPerfHostIconSetuplogDirPath = perfHostLogDirPath + "PerformanceSetup.log";
                var RPCPerfViewerLogDirPath = commonAppPath + @"\RemotePC Performance Viewer\Logs\" + "RPCPerfViewer.log";

                // The three performance-host log sections are included only for the product name
                // checked here; the viewer log below is always attempted.
                if (App.ProductName == "RemotePC")
                {
                    strBldr.Append("\n************RPCPerformanceService start************\n");
                    // Each log file is checked with FileInfo.Exists first, so a missing file
                    // yields only its start and end markers.
                    FileInfo FileLog = new FileInfo(RPCPerfHostServicelogDirPath);
                    if (FileLog.Exists)
                    {
                        string text = "";
                        FetchCodecLogFiles(ref text, RPCPerfHostServicelogDirPath, 30);
                        strBldr.Append(text);
                    }

                    strBldr.Append("\n");
                    strBldr.Append("\n************RPCPerformanceService end************\n");

                    strBldr.Append("\n************PluginInstaller start************\n");
                    FileInfo FileLog2 = new FileInfo(RPCPerfHostInstallerLogPath);
                    if (FileLog2.Exists)
                    {
                        string text = "";
                        FetchCodecLogFiles(ref text, RPCPerfHostInstallerLogPath, 30);
                        strBldr.Append(text);
                    }

                    strBldr.Append("\n");
                    strBldr.Append("\n************PluginInstaller end************\n");

                    strBldr.Append("\n************PerformanceSetup start************\n");
                    FileInfo FileLog3 = new FileInfo(RPCPerfHostIconSetuplogDirPath);
                    if (FileLog3.Exists)
                    {
                        string text = "";
                        FetchCodecLogFiles(ref text, RPCPerfHostIconSetuplogDirPath, 30);
                        strBldr.Append(text);
                    }

                    strBldr.Append("\n");
                    strBldr.Append("\n************PerformanceSetup start************\n");
                }

                // The viewer log section is written for every product name, unlike the three host
                // logs above.
                strBldr.Append("\n************RPCPerfViewerLog start************\n");

                FileInfo FileLog4 = new FileInfo(RPCPerfViewerLogDirPath);
                if (FileLog4.Exists)
                {
                    string text = "";
                    FetchCodecLogFiles(ref text, RPCPerfViewerLogDirPath, 30);
                    strBldr.Append(text);
                }

                strBldr.Append("\n");
                strBldr.Append("\n************RPCPerfViewerLog end************\n");
                strBldr.Append("\n************Performance logs end************\n");

                #endregion

                #region basic logs

                strBldr.Append("\n************Regular RemotePC logs start************\n");

                strBldr.Append("\n************Service Log Starts************\n");

                string Slog = "";
                // FetchSuiteLogs returns text through the ref argument; the file name is relative,
                // resolved by that helper.
                FetchSuiteLogs(ref Slog, "RemotePCService.txt", 20);
                strBldr.Append(Slog);

                strBldr.Append("\n************Service Log Ends************\n");
                // If the suite copy of the service log is empty or whitespace, a second attempt is
                // made through FetchSystemServiceLog with the same file name.
                if (string.IsNullOrEmpty(Slog.Trim()))
                {
                    strBldr.Append("\n************System Service Log Starts************\n");

                    FetchSystemServiceLog(ref Slog, "RemotePCService.txt", 30);
                    strBldr.Append(Slog);

                    strBldr.Append("\n************System Service Log Ends************\n");

                }

                strBldr.Append("\n************Desktop Log Starts************\n");

                string Dlog = "";
                FetchSuiteLogs(ref Dlog, "RemotePCDesktop.txt", 20);
                strBldr.Append(Dlog);

                strBldr.Append("\n************Desktop Log Ends************\n");

                string LogFile = "RemotePCViewer";

                // All files in App.dataPath whose names contain LogFile are candidates; GetFiles
                // runs outside the try block below.
                DirectoryInfo virtualDesktopFolder = new DirectoryInfo(App.dataPath);
                FileInfo[] Files = virtualDesktopFolder.GetFiles("*" + LogFile + "*.*");
                // Sorting by LastAccessTime descending puts the most recently accessed viewer log
                // first, and only that one file is included.
                List<FileInfo> list1 = Files.OrderByDescending(f => f.LastAccessTime).ToList();

                try
                {
                    // With no matching files, list1 is empty, so this check keeps list1[0] from
                    // being read.
                    if (Files.Length == 0)
                    {
                        strBldr.Append("\n Couldn't find any viewer logs \n");
                    }
                    else
                    {
                        strBldr.Append("\n************" + list1[0].Name + " Log Starts************\n");

                        string VLog = "";
                        FetchSuiteLogs(ref VLog, list1[0].Name, 20);
                        strBldr.Append(VLog);
                        strBldr.Append("\n************" + list1[0].Name + " Log Ends************\n");
                    }
                }
                catch (Exception ex)
                {
                    strBldr.Append("\n Couldn't fetch viewer logs \n");
                }

                strBldr.Append("\n************FT Viewer Log Starts************\n");

                string FTlog = "";
                FetchSuiteLogs(ref FTlog, "RPCFTlogfile.txt", 20);
                strBldr.Append(FTlog);

                strBldr.Append("\n************FT Viewer Log Ends************\n");


                strBldr.Append("\n************FT Host Log Starts************\n");

                string FTHlog = "";
                FetchSuiteLogs(ref FTHlog, "RPCFTHostlogfile.txt", 20);
                strBldr.Append(FTHlog);
                strBldr.Append("\n************FT Host Log Ends************\n");

                strBldr.Append("\n************Downloader Log Starts************\n");

                string Dwnld = "";
                FetchSuiteLogs(ref Dwnld, "RPCDownloaderLogFile.txt", 20);
                strBldr.Append(Dwnld);
                strBldr.Append("\n************Downloader Log Ends************\n");

                strBldr.Append("\n************RPCPing Log Starts************\n");

                string Ping = "";
                FetchSuiteLogs(ref Ping, "RPCPing.txt", 20);
                strBldr.Append(Ping);
                strBldr.Append("\n************RPCPing Log Ends************\n");


                strBldr.Append("\n************Print Trace Starts************\n");

                string Print = "";
                FetchSuiteLogs(ref Print, "RPCPrintTrace.txt", 20);
                strBldr.Append(Print);
                strBldr.Append("\n************Print Trace Log Ends************\n");

                strBldr.Append("\n************Pre-Installer Log Starts************\n");

                string PreUninstall = "";
                FetchSuiteLogs(ref PreUninstall, "RPCPreUninstall.log", 20);
                strBldr.Append(PreUninstall);
                strBldr.Append("\n************Pre-Installer Log Ends************\n");

                strBldr.Append("\n************Suite Log Starts************\n");

                string SLog = "";
                // The suite log name is per Windows user, e.g. user "user1" gives
                // "RPCSuite_user1.log" and, below, "RPCSuite_user1_Inc.log".
                var fileName = "RPCSuite_" + Environment.UserName + ".log";
                FetchSuiteLogs(ref SLog, fileName, 20);
                strBldr.Append(SLog);
                strBldr.Append("\n************Suite Log Ends************\n");

                strBldr.Append("\n************Suite Inc Log Starts************\n");

                string SLogInc = "";
                var fileNameInc = "RPCSuite_" + Environment.UserName + "_Inc.log";
                FetchSuiteLogs(ref SLogInc, fileNameInc, 20);
                strBldr.Append(SLogInc);
                strBldr.Append("\n************Suite Inc Log Ends************\n");

                strBldr.Append("\n************RPCSuiteLaunch Starts************\n");

                string SLogLaunch = "";
                FetchSuiteLogs(ref SLogLaunch, "RPCsuiteLaunch.txt", 20);
                strBldr.Append(SLogLaunch);
                strBldr.Append("\n************RPCSuiteLaunch Ends************\n");

                strBldr.Append("\n************RPC_DND_CONSOLE Log Starts************\n");

                string SLogDND_RPC = "";
                FetchSuiteLogs(ref SLogDND_RPC, "RPC_DND_CONSOLE_Logs.txt", 20);
                strBldr.Append(SLogDND_RPC);
                strBldr.Append("\n************RPC_DND_CONSOLE Log Ends************\n");


                strBldr.Append("\n************RPCHostDnDlogfile Log Starts************\n");

                string SLogRPCHostDnD = "";
                FetchSuiteLogs(ref SLogRPCHostDnD, "RPCHostDnDlogfile.txt", 20);
                strBldr.Append(SLogRPCHostDnD);
                strBldr.Append("\n************RPCHostDnDlogfile Log Ends************\n");


                strBldr.Append("\n************RPCViewerDnDlogfile Log Starts************\n");

                string SLogRPCViewerDnD = "";
                FetchSuiteLogs(ref SLogRPCViewerDnD, "RPCViewerDnDlogfile.txt", 20);
                strBldr.Append(SLogRPCViewerDnD);
                strBldr.Append("\n************RPCViewerDnDlogfile Log Ends************\n");


                strBldr.Append("\n************RPCDnD Log Starts************\n");

                string SLogRPCDnD = "";
                FetchSuiteLogs(ref SLogRPCDnD, "RPCDnD.log", 20);
                strBldr.Append(SLogRPCDnD);
                strBldr.Append("\n************RPCDnD Log Ends************\n");


                strBldr.Append("\n************RPCUtiltiy Log Starts************\n");

                string SLogRPCUtility = "";
                FetchSuiteLogs(ref SLogRPCUtility, "RPCUtility.txt", 20);
                strBldr.Append(SLogRPCUtility);
                strBldr.Append("\n************RPCUtiltiy Log Ends************\n");

                strBldr.Append("\n************RPCBHS Log Starts************\n");

                string BHSLog = "";
                FetchSuiteLogs(ref BHSLog, "RPCBHS.log", 20);
                strBldr.Append(BHSLog);
                strBldr.Append("\n************RPCBHS Log Ends************\n");

                strBldr.Append("\n************RPCPowerOptionLog Log Starts************\n");

                string RPCPowerOptionLog = "";
                FetchSuiteLogs(ref RPCPowerOptionLog, "RPCPowerOptionLog.log", 20);
                strBldr.Append(RPCPowerOptionLog);
                strBldr.Append("\n************RPCPowerOptionLog Log Ends************\n");

                #region performance logs

                // performance viewer error report status

                strBldr.Append("\n************Performance Viewer Error Log Starts************\n");

                strBldr.Append("\n");
                // The flag is recorded as it stands before the wait below, not after it.
                strBldr.Append("IsSendErrorReportPerformanceViewerSuccess: " + IsSendErrorReportPerformanceViewerSuccess.ToString());
                strBldr.Append("\n");

                #region improved response
                try
                {
                    // The sent message is shown before the wait and before SendMailThread runs, so
                    // the user sees it even if the later send fails; Invoke blocks until the
                    // delegate has run on the UI thread.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        DisplayFeedbackResult(ObriTo.Properties.strings.String_ErrorReportSent, false, "");
                    }));
                }
                catch (Exception ex)
                {
                    // Failure to show the result is logged and does not stop the report.
                    RPCSuiteLog.WriteLogFile("E @ DisplayFeedbackResult : " + ex.ToString());
                }
                #endregion

                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait Start");

                // The wait only happens when the flag is true; otherwise the path is read
                // immediately.
                if (IsSendErrorReportPerformanceViewerSuccess)
                {
                    try
                    {
                        // A named Global event with manual reset is opened or created; WaitOne
                        // returns on signal or after 30000 ms, and its result is ignored, so the
                        // report proceeds either way.
                        var sendErrorReportPerformanceViewerWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                        sendErrorReportPerformanceViewerWaitHandle.WaitOne(30000);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RPCSendErrorReportPerformanceViewer [" + ex.ToString() + "]");
                    }
                }

                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait End");

                strBldr.Append("\n");
                strBldr.Append("Error Report Performance Viewer Path: " + SendErrorReportPerformanceViewerPath);
                // The path is cleared after use so a later report does not repeat a value from
                // this one.
                SendErrorReportPerformanceViewerPath = string.Empty;

                strBldr.Append("\n");
                strBldr.Append("\n************Performance Viewer Error Log Ends************\n");

                #endregion

                strBldr.Append("\n************Regular RemotePC logs end************\n");

                #endregion

                #region Mail post data

                // Fields are URL-encoded name=value pairs joined by "\r\n&", with a fixed
                // recipient as the EMAIL field.
                string postData = "EMAIL=";
                postData += HttpUtility.UrlEncode("support@helpdesk.example");
                postData += "\r\n&";
                postData += "SUBJECT=";

                string subjectText = string.Empty;
                // Subjects longer than 50 characters are cut, e.g. an 80-character message becomes
                // its first 50 characters plus "...", 53 in all; exactly 50 characters stay
                // unchanged.
                if (FbMsgText.Length > 50)
                {
                    subjectText = FbMsgText.Substring(0, 50) + "...";
                }
                else
                {
                    subjectText = FbMsgText;
                }

                string subject = "RemotePCWin : " + subjectText;
                postData += HttpUtility.UrlEncode(subject);
                postData += "\r\n&";
                postData += "CONTENT=";
                // The entire report, including all log tails, is URL-encoded into the CONTENT
                // field, so the payload grows with the size of the fetched logs.
                postData += HttpUtility.UrlEncode(strBldr.ToString());
                postData += "\r\n&";
                postData += "user_email=";
                postData += HttpUtility.UrlEncode(sfbUsername);
                postData += "\r\n&";

                // The payload is stored in the m_fullData field; nothing is passed to
                // SendMailThread directly.
                m_fullData = postData;

                #endregion

                // Task.Run moves the send off the calling thread; the await finishes only when
                // SendMailThread returns, and its exceptions reach the catch below.
                await Task.Run(() =>
                {
                    SendMailThread();
                });
            }
            catch (Exception ex)
            {
                // The full exception text is logged, and no message is shown from here.
                RPCSuiteLog.WriteLogFile("Exception @ SendFeedbackMail [" + ex.ToString() + "]");
            }
        }


        #endregion
    }
}
