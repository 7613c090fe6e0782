/*
 * Builds a plain-text diagnostic report for feedback or an error report from ini settings, machine
 * probes, the App role flags and local log files. It then URL-encodes the report, a subject and
 * the user's name into a form-style payload kept in m_fullData. SendFeedbackMail_40 adds many log
 * tails and only stores the payload. SendFeedbackMailE2 writes a shorter report, also handles
 * reports not started by a click, and then runs SendMailThread on the thread pool. Both show a
 * status through DisplayFeedbackResult, wait up to 30 seconds on a named global event, then read
 * and clear SendErrorReportPerformanceViewerPath.
 */
using ObriTo.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Collects the report for the text held in FbMsgText and leaves the encoded payload in
        /// m_fullData; this method does not post it. Every failure ends in the outer catch, which
        /// logs and swallows it, so after an exception m_fullData keeps whatever it held before.
        /// The calling thread is held by Dispatcher.Invoke and, when the performance viewer flag is
        /// set, by a wait of up to 30 seconds.
        /// </summary>
        private void SendFeedbackMail_40(string sfbUsername, string sfbContactNo, string ErrorReportID)
        {
            try
            {
                #region prepare info
                // Each value is appended raw with "\n" separators, so the layout of the report
                // depends entirely on the order of the appends below.
                StringBuilder info = new StringBuilder();
                // A missing or empty ReleaseDate setting falls back to a fixed text.
                string ReleaseDate = ini.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(ReleaseDate))
                {
                    ReleaseDate = "17th May 2018";
                }
                info.Append("RemotePC Release Date: " + ReleaseDate + "\n");

                info.Append("Operating System: ");
                string osVersion = GetOSName();
                // The status is fetched here but only written near the end of the header, and left
                // out when empty.
                string serviceStatusMsg = CheckRPCServiceStatus(true);
                if (string.IsNullOrEmpty(osVersion))
                {
                    // GetCustomOSName is the fallback when GetOSName gives null or an empty
                    // string.
                    osVersion = GetCustomOSName();
                }
                // Only "1" and "0" add a bitness suffix; any other value, including a missing
                // setting, leaves the OS name bare, while the newline is still written.
                string bits = ini.Read("Is64Bit", "General Settings");
                if (bits == "1")
                {
                    info.Append(osVersion + "(64 bit)");
                }
                else if (bits == "0")
                {
                    info.Append(osVersion + "(32 bit)");
                }
                info.Append("\n");

                // The trimmed ID is written only when non-empty, so the line is dropped rather
                // than shown blank.
                string macid = ini.Read("ID", "General Settings").Trim();
                if (!string.IsNullOrEmpty(macid))
                {
                    info.Append("MAC-ID: ");
                    info.Append(macid);
                    info.Append("\n");
                }

                string strprocessorname = GetProcessorDetail();
                // Trim runs before the empty check, so a null from GetProcessorDetail would throw
                // and end the whole report in the outer catch.
                if (!string.IsNullOrEmpty(strprocessorname.Trim()))
                {
                    info.Append("Processor: ");
                    info.Append(strprocessorname);
                    info.Append("\n");
                }

                // The HW and key combination lines are always written, even when the settings are
                // empty.
                string hostHW = ini.Read("HostHW", "Advanced Settings");
                info.Append("HW: ");
                info.Append(hostHW);
                info.Append("\n");

                string keyCombinations = ini.Read("KeyC", "General Settings");
                info.Append("SendKeyCombinationsEnabled: ");
                info.Append(keyCombinations);
                info.Append("\n");

                // Monitor enumeration has its own catch, so a failure here drops only the monitor
                // lines and logs a fixed text, instead of losing the whole report.
                try
                {
                    int resolutionCount = 0;
                    StringBuilder rBuilder = new StringBuilder();
                    // Each monitor adds "width*height;", e.g. screens of 1920x1080 and 1280x1024
                    // give "1920*1080;1280*1024;" and a count of 2.
                    foreach (var monitor in Monitor.AllMonitors)
                    {
                        rBuilder.Append(monitor.Bounds.Width);
                        rBuilder.Append("*");
                        rBuilder.Append(monitor.Bounds.Height);
                        rBuilder.Append(";");
                        resolutionCount++;
                    }
                    info.Append("No Of Monitors: ");
                    info.Append(resolutionCount);
                    info.Append("\n");

                    // With no monitors the count line reads 0 and the resolutions line is skipped.
                    if (resolutionCount > 0)
                    {
                        info.Append("System Resolutions: ");
                        info.Append(rBuilder);
                        info.Append("\n");
                    }

                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");

                }

                // From here most lines start with "\n" instead of ending with one, so each append
                // closes the line before it.
                info.Append("Installed Version : ");
                info.Append(ini.Read("ProductVersion", "General Settings"));

                info.Append("\n");
                info.Append("Username: ");
                info.Append(sfbUsername);

                // Role lines are written only when the desktop login flag is exactly "true"; any
                // other value gives a single not-logged-in line.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    // The comparison ignores case and surrounding spaces, e.g. " User1 " and
                    // "user1" match, and the stored login name is listed only when it differs from
                    // the name given with the feedback.
                    if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                    {
                        info.Append("\n");
                        info.Append("Logged-in Username: ");
                        info.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                    }
                    info.Append("\n");
                    info.Append("User : ");
                    // The four role flags are reported independently, so more than one can read
                    // Yes.
                    if (App.IsUser)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Sub User : ");
                    if (App.IsSubUser)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Sub Admin : ");
                    if (App.IsSubAdmin)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Super Admin : ");
                    if (App.IsSuperAdmin)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                }
                else
                {
                    info.Append("\n");
                    info.Append("Logged-in: No");
                }
                info.Append("\n");
                // The contact value is written as given, even when empty.
                info.Append("User Contact: ");
                info.Append(sfbContactNo);

                info.Append("\n");
                info.Append("Public IP :");
                info.Append(ini.Read("IP", "General Settings"));

                info.Append("\n");
                info.Append("Date-Time: ");
                info.Append(DateTime.Now.ToString());

                // Uses the status fetched at the start of the method.
                if (!string.IsNullOrEmpty(serviceStatusMsg))
                {
                    info.Append("\n");
                    info.Append("Service Status: ");
                    info.Append(serviceStatusMsg);
                }

                info.Append("\n");
                info.Append("RPCPerformanceViewer Connected Status :");
                // Asks the pipe client whether the performance viewer pipe is connected and writes
                // True or False.
                bool isPerfConnected = pipeClient.IsPerfPipeConnected();
                info.Append(isPerfConnected.ToString());

                // The performance service status is queried and written only for this one product
                // name.
                if (App.ProductName == "RemotePC")
                {
                    info.Append("\n");
                    info.Append("RPCPerformanceService Status: ");
                    string PerfServiceStatus = CheckRPCServiceStatus(false);
                    info.Append(PerfServiceStatus);
                }

                // Service details are written only when ServiceStarted is "1" after trimming;
                // otherwise a single disabled line is written.
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // This catch guards only the local IP read and its append.
                    try
                    {
                        var localIP = ini.Read("HostLocalIP", "General Settings");
                        info.Append("\n");
                        info.Append("Host Local IP : ");
                        info.Append(" " + localIP);

                    }
                    catch (Exception)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ reding host local/Public ip");
                    }

                    var serviceType = ini.Read("ServiceType", "General Settings").Trim();
                    var inSession = ini.Read("InSession", "General Settings").Trim();
                    var inInstant = ini.Read("InstantInSession", "General Settings").Trim();

                    info.Append("\n");
                    info.Append("Enabled: Yes - ");
                    // ServiceType picks the description sources: "2" reads the unattended
                    // description, "1" the instant one from the main ini, "3" writes both,
                    // unattended first; any other value leaves only the "Enabled: Yes - " prefix.
                    if (serviceType == "2")
                    {
                        info.Append("Unattended");
                        // The unattended description comes from HostDesc.ini through
                        // IniFileForUnicode, not from ini.
                        IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                        string hostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        info.Append(" " + hostDesc);
                    }
                    else if (serviceType == "1")
                    {
                        info.Append("Instant");
                        string hostDesc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        info.Append(" " + hostDesc);
                    }
                    else if (serviceType == "3")
                    {
                        info.Append("Unattended");
                        IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                        string hostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        info.Append(" " + hostDesc);
                        info.Append(" - Instant");
                        hostDesc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        info.Append(" " + hostDesc);
                    }
                    // Session flags follow the type, so type "3" with both flags set ends in " -
                    // In Session - Instant In Session".
                    if (inSession == "1")
                    {
                        info.Append(" - In Session");
                    }
                    if (inInstant == "1")
                    {
                        info.Append(" - Instant In Session");
                    }
                }
                else
                {
                    info.Append("\n");
                    info.Append("Enabled: No");
                }

                info.Append("\n");
                info.Append("ErrorReport ID : " + ErrorReportID);

                // The cached host list is written only when non-blank, with a blank line before
                // it.
                if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                {
                    info.Append("\n");
                    info.Append("\n");
                    info.Append("Latest Host List: ");
                    info.Append(App.LastReadHostList.Trim());
                    info.Append("\n");
                }

                info.Append("\n");
                info.Append("Suggestion/Issue: ");
                // FbMsgText is the shared field with the user's text; the subject below is also
                // cut from it.
                info.Append(FbMsgText);
                #endregion

                info.Append("\n");
                info.Append("\n************Local Printer details************\n");
                // Printer details from the LP setting are copied raw under their own banner.
                string LocalPrinter = ini.Read("LP", "General Settings");
                info.Append(LocalPrinter);

                info.Append("\n");
                info.Append("\n************Performance logs start************\n");

                #region adding Performance logs in order
                // FetchCodecJsonFile fills codecJson through the ref argument and the value is
                // appended as returned.
                string codecJson = ""; FetchCodecJsonFile(ref codecJson, 30); info.Append(codecJson);
                info.Append("\n");

                // The performance log paths are built under the common application data folder, so
                // they point at machine-wide logs rather than per-user ones.
                string commonAppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                string RPCPerformanceHostLogPath = commonAppdataPath + "\\RemotePC Performance Host\\Logs\\";
                string perflogPath = RPCPerformanceHostLogPath + "RPCPerformanceService.log";
                string perfPluginInstallerLogPath = RPCPerformanceHostLogPath + "PluginInstaller.log";
                string perfSetupLogPath = RPCPerformanceHostLogPath + "PerformanceSetup.log";

                string perfViewerLogPath = commonAppdataPath + "\\RemotePC Performance Viewer\\Logs\\";
                string RPCPerfViewerLog = perfViewerLogPath + "RPCPerfViewer.log";

                // The three performance host logs are read only for this product name; the viewer
                // log below is read for every product.
                if (App.ProductName == "RemotePC")
                {
                    info.Append("\n************RPCPerformanceService start************\n");
                    // A log is read only when its file exists; a missing file still yields its
                    // start and end banners with nothing between them.
                    FileInfo pInfo = new FileInfo(perflogPath);
                    if (pInfo.Exists)
                    {
                        string g1 = "";
                        FetchCodecLogFiles(ref g1, perflogPath, 30);
                        info.Append(g1);
                    }
                    info.Append("\n");
                    info.Append("\n************RPCPerformanceService end************\n");

                    info.Append("\n************PluginInstaller start************\n");
                    FileInfo pluginInstallerInfo = new FileInfo(perfPluginInstallerLogPath);
                    if (pluginInstallerInfo.Exists)
                    {
                        string g2 = "";
                        FetchCodecLogFiles(ref g2, perfPluginInstallerLogPath, 30);
                        info.Append(g2);
                    }
                    info.Append("\n");
                    info.Append("\n************PluginInstaller end************\n");



                    info.Append("\n************PerformanceSetup start************\n");
                    FileInfo perfSetup = new FileInfo(perfSetupLogPath);
                    if (perfSetup.Exists)
                    {
                        string g2 = "";
                        FetchCodecLogFiles(ref g2, perfSetupLogPath, 30);
                        info.Append(g2);
                    }
                    info.Append("\n");
                    info.Append("\n************PerformanceSetup end************\n");
                }

                info.Append("\n************RPCPerfViewerLog start************\n");
                FileInfo RPCPerfViewerInfo = new FileInfo(RPCPerfViewerLog);
                if (RPCPerfViewerInfo.Exists)
                {
                    string g3 = "";
                    FetchCodecLogFiles(ref g3, RPCPerfViewerLog, 30);
                    info.Append(g3);
                }
                info.Append("\n");
                info.Append("\n************RPCPerfViewerLog end************\n");

                info.Append("\n************Performance logs end************\n");
                #endregion

                #region extra logs added

                info.Append("\n************Regular RemotePC logs start************\n");


                info.Append("\n************Service Log Starts************\n");
                // FetchSuiteLogs fills the ref string for the named file; these calls pass 20
                // where the performance logs above pass 30.
                string f = "";
                FetchSuiteLogs(ref f, "RemotePCService.txt", 20);
                info.Append(f);
                info.Append("\n************Service Log Ends************\n");

                // When the service log comes back blank, the same variable is handed to
                // FetchSystemServiceLog, which fills it from the system service copy.
                if (string.IsNullOrEmpty(f.Trim()))
                {
                    info.Append("\n************System Service Log Starts************\n");
                    FetchSystemServiceLog(ref f, "RemotePCService.txt", 30);
                    info.Append(f);
                    info.Append("\n************System Service Log Ends************\n");
                }

                info.Append("\n************Desktop Log Starts************\n");
                string g = "";
                FetchSuiteLogs(ref g, "RemotePCDesktop.txt", 20);
                info.Append(g);
                info.Append("\n************Desktop Log Ends************\n");

                #region Get latest viewer FileName

                // Any file in App.dataPath whose name contains the viewer name matches; ordering
                // by last access time puts the most recently accessed match at index 0.
                string name = "RemotePCViewer";
                // These lines sit outside the inner try, so a missing data folder makes GetFiles
                // throw into the outer catch and ends the report; only the section writing is
                // guarded.
                var iii = new DirectoryInfo(App.dataPath);
                FileInfo[] files = iii.GetFiles("*" + name + "*.*");
                List<FileInfo> mValue = files.OrderByDescending(file => file.LastAccessTime).ToList();
                try
                {
                    // With no match a notice replaces the section, so mValue[0] is only read when
                    // at least one file exists.
                    if (files.Length == 0)
                    {
                        info.Append("\n Couldn't find any viewer logs \n");
                    }
                    else
                    {
                        info.Append("\n************" + mValue[0].Name + " Log Starts************\n");
                        string h3 = "";
                        FetchSuiteLogs(ref h3, mValue[0].Name, 20);
                        info.Append(h3);
                        info.Append("\n************" + mValue[0].Name + " Log Ends************\n");
                    }
                }
                catch (Exception)
                {
                    info.Append("\n Couldn't fetch viewer logs \n");
                }
                #endregion

                info.Append("\n************FT Viewer Log Starts************\n");
                string i = "";
                FetchSuiteLogs(ref i, "RPCFTlogfile.txt", 20);
                info.Append(i);
                info.Append("\n************FT Viewer Log Ends************\n");

                info.Append("\n************FT Host Log Starts************\n");
                string j = "";
                FetchSuiteLogs(ref j, "RPCFTHostlogfile.txt", 20);
                info.Append(j);
                info.Append("\n************FT Host Log Ends************\n");

                info.Append("\n************Downloader Log Starts************\n");
                string l = "";
                FetchSuiteLogs(ref l, "RPCDownloaderLogFile.txt", 20);
                info.Append(l);
                info.Append("\n************Downloader Log Ends************\n");

                info.Append("\n************RPCPing Log Starts************\n");
                string p = "";
                FetchSuiteLogs(ref p, "RPCPing.txt", 20);
                info.Append(p);
                info.Append("\n************RPCPing Log Ends************\n");

                info.Append("\n************Print Trace Starts************\n");
                string q = "";
                FetchSuiteLogs(ref q, "RPCPrintTrace.txt", 20);
                info.Append(q);
                info.Append("\n************Print Trace Log Ends************\n");

                info.Append("\n************Pre-Installer Log Starts************\n");
                string q1 = "";
                FetchSuiteLogs(ref q1, "RPCPreUninstall.log", 20);
                info.Append(q1);
                info.Append("\n************Pre-Installer Log Ends************\n");

                info.Append("\n************Suite Log Starts************\n");
                string r = "";
                // Suite log names carry the current Windows user name, e.g. user "bob" gives
                // "RPCSuite_bob.log" and "RPCSuite_bob_Inc.log".
                string rStartsWith = "RPCSuite_" + Environment.UserName + ".log";
                FetchSuiteLogs(ref r, rStartsWith, 20);
                info.Append(r);
                info.Append("\n************Suite Log Ends************\n");

                info.Append("\n************Suite Inc Log Starts************\n");
                string s1 = "";
                string r1name = "RPCSuite_" + Environment.UserName + "_Inc.log";
                FetchSuiteLogs(ref s1, r1name, 20);
                info.Append(s1);
                info.Append("\n************Suite Inc Log Ends************\n");

                info.Append("\n************RPCSuiteLaunch Starts************\n");
                string t = "";
                FetchSuiteLogs(ref t, "RPCsuiteLaunch.txt", 20);
                info.Append(t);
                info.Append("\n************RPCSuiteLaunch Ends************\n");

                info.Append("\n************RPC_DND_CONSOLE Log Starts************\n");
                string u = string.Empty;
                FetchSuiteLogs(ref u, "RPC_DND_CONSOLE_Logs.txt", 20);
                info.Append(u);
                info.Append("\n************RPC_DND_CONSOLE Log Ends************\n");

                info.Append("\n************RPCHostDnDlogfile Log Starts************\n");
                string u1 = string.Empty;
                FetchSuiteLogs(ref u1, "RPCHostDnDlogfile.txt", 20);
                info.Append(u1);
                info.Append("\n************RPCHostDnDlogfile Log Ends************\n");

                info.Append("\n************RPCViewerDnDlogfile Log Starts************\n");
                string u2 = string.Empty;
                FetchSuiteLogs(ref u2, "RPCViewerDnDlogfile.txt", 20);
                info.Append(u2);
                info.Append("\n************RPCViewerDnDlogfile Log Ends************\n");

                info.Append("\n************RPCDnD Log Starts************\n");
                string u3 = string.Empty;
                FetchSuiteLogs(ref u3, "RPCDnD.log", 20);
                info.Append(u3);
                info.Append("\n************RPCDnD Log Ends************\n");

                info.Append("\n************RPCUtiltiy Log Starts************\n");
                string v = string.Empty;
                FetchSuiteLogs(ref v, "RPCUtility.txt", 20);
                info.Append(v);
                info.Append("\n************RPCUtiltiy Log Ends************\n");

                info.Append("\n************RPCBHS Log Starts************\n");
                string w = string.Empty;
                FetchSuiteLogs(ref w, "RPCBHS.log", 20);
                info.Append(w);
                info.Append("\n************RPCBHS Log Ends************\n");

                info.Append("\n************RPCPowerOptionLog Log Starts************\n");
                string w1 = string.Empty;
                FetchSuiteLogs(ref w1, "RPCPowerOptionLog.log", 20);
                info.Append(w1);
                info.Append("\n************RPCPowerOptionLog Log Ends************\n");

                info.Append("\n************Performance Viewer Error Log Starts************\n");
                info.Append("\n");
                // The flag is written before the wait, so the report shows whether a performance
                // viewer report was expected.
                info.Append("IsSendErrorReportPerformanceViewerSuccess: " + IsSendErrorReportPerformanceViewerSuccess.ToString());
                info.Append("\n");
                try
                {
                    // Dispatcher.Invoke runs the message on the window's thread and blocks until
                    // it is shown; this happens before the wait and before any upload, and a
                    // failure is logged without stopping the report.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        DisplayFeedbackResult(strings.String_ErrorReportSent, false, "");
                    }));
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("E @ DisplayFeedbackResult : " + ex1.ToString());
                }


                // The start and end log entries bracket the wait on the performance viewer.
                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait Start");
                // The wait happens only when the flag is true; otherwise the path below is written
                // straight away.
                if (IsSendErrorReportPerformanceViewerSuccess == true)
                {
                    try
                    {
                        // Opening the named manual-reset event in the Global namespace joins an
                        // existing one if another process created it; WaitOne returns on signal or
                        // after 30000 ms, and its result is ignored, so the report goes on either
                        // way.
                        var waithandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                        waithandle.WaitOne(30000);
                    }
                    catch (Exception ex1)
                    {
                        RPCSuiteLog.WriteLogFile("E @ RPCSendErrorReportPerformanceViewer [" + ex1.ToString() + "]");
                    }
                }
                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait End");

                info.Append("\n");
                // The shared path is written once and then cleared, so a later report does not
                // repeat it.
                info.Append("Error Report Performance Viewer Path: " + SendErrorReportPerformanceViewerPath);
                SendErrorReportPerformanceViewerPath = string.Empty;
                info.Append("\n");
                info.Append("\n************Performance Viewer Error Log Ends************\n");

                info.Append("\n************Regular RemotePC logs end************\n");
                #endregion

                /// send mail
                string fullData = "EMAIL="; fullData += System.Web.HttpUtility.UrlEncode("support@vendor.example"); fullData += "\r\n&";
                // Fields are joined by "\r\n&", and the separator also follows the last field;
                // each value is URL-encoded, so inside CONTENT spaces become "+" and newlines
                // "%0a".
                fullData += "SUBJECT=";
                string strSubject = string.Empty;
                // Messages over 50 characters are cut to the first 50 plus "...", e.g. a
                // 60-character message gives 53 characters after the fixed prefix; the length
                // check comes first, so Substring never reads past the end.
                if (FbMsgText.Length > 50)
                {
                    strSubject = FbMsgText.Substring(0, 50) + "...";
                }
                else
                {
                    strSubject = FbMsgText;
                }
                string subject = "RemotePCWin : " + strSubject;
                fullData += System.Web.HttpUtility.UrlEncode(subject);
                fullData += "\r\n&";
                fullData += "CONTENT=";
                fullData += System.Web.HttpUtility.UrlEncode(info.ToString()); fullData += "\r\n&";
                fullData += "user_email=";
                fullData += System.Web.HttpUtility.UrlEncode(sfbUsername); fullData += "\r\n&";
                // The payload stays in m_fullData for the sender; this method ends here without
                // sending it.
                m_fullData = fullData;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SendFeedbackMail_40 [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Shows a message in GeneralMessage and its border, red for errors and black otherwise,
        /// then arms a 5-second timer whose Tick handler is Timer_GroupMoveMessageTimer. It touches
        /// UI elements directly, which is why the senders reach it through Dispatcher.Invoke; any
        /// exception is swallowed.
        /// </summary>
        private void DisplayFeedbackResult(string _message, bool _isError = true, string strTooltip = "")
        {
            try
            {
                // A message already on screen is cleared and hidden first, and then shown again
                // below with the new text.
                if (GeneralMessage.Visibility == Visibility.Visible)
                {
                    // the message box is already being displayed, so clear it
                    GeneralMessage.Text = string.Empty;
                    GeneralMessage.Visibility = Visibility.Hidden;
                    GeneralMessageBorder.Visibility = Visibility.Hidden;
                }

                // Both branches set the same properties and differ only in the color; the else-if
                // condition is always true when it is reached.
                if (_isError)
                {
                    GeneralMessage.Foreground = Brushes.Red;
                    GeneralMessage.Text = _message;

                    GeneralMessageBorder.Visibility = Visibility.Visible;
                    GeneralMessage.Visibility = Visibility.Visible;
                    GeneralMessage.ToolTip = strTooltip;
                }
                else if (!_isError)
                {
                    GeneralMessage.Text = _message;
                    GeneralMessage.Foreground = Brushes.Black;

                    GeneralMessageBorder.Visibility = Visibility.Visible;
                    GeneralMessage.Visibility = Visibility.Visible;
                    GeneralMessage.ToolTip = strTooltip;
                }

                // The timer is created once and reused; each call sets the interval, enables the
                // timer and attaches the Tick handler.
                if (GroupMoveMessageTimer == null)
                {
                    GroupMoveMessageTimer = new DispatcherTimer();
                }
                GroupMoveMessageTimer.Interval = TimeSpan.FromMilliseconds(5000);
                GroupMoveMessageTimer.IsEnabled = true;
                GroupMoveMessageTimer.Tick += Timer_GroupMoveMessageTimer;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a shorter report than SendFeedbackMail_40, with no log tails, and then sends it.
        /// With IsUserClicked false the username and contact lines are left out, the message and
        /// subject become fixed web-report text, the sender name comes from the login setting, and
        /// no sent message is shown. As async void it catches its own exceptions, and callers can't
        /// await it.
        /// </summary>
        private async void SendFeedbackMailE2(string sfbUsername, string sfbContactNo, string ErrorReportID, string sHostDesc, string sErrorMsg, bool IsUserClicked)
        {
            try
            {
                #region prepare info
                StringBuilder info = new StringBuilder();
                string ReleaseDate = ini.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(ReleaseDate))
                {
                    ReleaseDate = "17th May 2018";
                }
                info.Append("RemotePC Release Date: " + ReleaseDate + "\n");

                info.Append("Operating System: ");
                string osVersion = GetOSName();
                // The header up to the service section follows the same steps and fallbacks as
                // SendFeedbackMail_40.
                string serviceStatusMsg = CheckRPCServiceStatus(true);
                if (string.IsNullOrEmpty(osVersion))
                {
                    osVersion = GetCustomOSName();
                }
                string bits = ini.Read("Is64Bit", "General Settings");
                if (bits == "1")
                {
                    info.Append(osVersion + "(64 bit)");
                }
                else if (bits == "0")
                {
                    info.Append(osVersion + "(32 bit)");
                }
                info.Append("\n");

                string macid = ini.Read("ID", "General Settings").Trim();
                if (!string.IsNullOrEmpty(macid))
                {
                    info.Append("MAC-ID: ");
                    info.Append(macid);
                    info.Append("\n");
                }

                string strprocessorname = GetProcessorDetail();
                if (!string.IsNullOrEmpty(strprocessorname.Trim()))
                {
                    info.Append("Processor: ");
                    info.Append(strprocessorname);
                    info.Append("\n");
                }

                string hostHW = ini.Read("HostHW", "Advanced Settings");
                info.Append("HW: ");
                info.Append(hostHW);
                info.Append("\n");

                string keyCombinations = ini.Read("KeyC", "General Settings");
                info.Append("SendKeyCombinationsEnabled: ");
                info.Append(keyCombinations);
                info.Append("\n");

                try
                {
                    int resolutionCount = 0;
                    StringBuilder rBuilder = new StringBuilder();
                    foreach (var monitor in Monitor.AllMonitors)
                    {
                        rBuilder.Append(monitor.Bounds.Width);
                        rBuilder.Append("*");
                        rBuilder.Append(monitor.Bounds.Height);
                        rBuilder.Append(";");
                        resolutionCount++;
                    }
                    info.Append("No Of Monitors: ");
                    info.Append(resolutionCount);
                    info.Append("\n");

                    if (resolutionCount > 0)
                    {
                        info.Append("System Resolutions: ");
                        info.Append(rBuilder);
                        info.Append("\n");
                    }

                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");

                }

                info.Append("Installed Version : ");
                info.Append(ini.Read("ProductVersion", "General Settings"));

                // The username line is written only for a report the user started.
                if (IsUserClicked)
                {
                    info.Append("\n");
                    info.Append("Username: ");
                    info.Append(sfbUsername);
                }

                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    // This comparison still uses the sfbUsername passed in, before web reports
                    // replace it further down.
                    if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                    {
                        info.Append("\n");
                        info.Append("Logged-in Username: ");
                        info.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                    }
                    info.Append("\n");
                    info.Append("User : ");
                    if (App.IsUser)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Sub User : ");
                    if (App.IsSubUser)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Sub Admin : ");
                    if (App.IsSubAdmin)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                    info.Append("\n");
                    info.Append("Super Admin : ");
                    if (App.IsSuperAdmin)
                    {
                        info.Append("Yes");
                    }
                    else
                    {
                        info.Append("No");
                    }
                }
                else
                {
                    info.Append("\n");
                    info.Append("Logged-in: No");
                }

                // The contact line is likewise written only for a user-started report.
                if (IsUserClicked)
                {
                    info.Append("\n");
                    info.Append("User Contact: ");
                    info.Append(sfbContactNo);
                }

                info.Append("\n");
                info.Append("Public IP :");
                info.Append(ini.Read("IP", "General Settings"));

                info.Append("\n");
                info.Append("Date-Time: ");
                info.Append(DateTime.Now.ToString());

                if (!string.IsNullOrEmpty(serviceStatusMsg))
                {
                    info.Append("\n");
                    info.Append("Service Status: ");
                    info.Append(serviceStatusMsg);
                }

                info.Append("\n");
                info.Append("RPCPerformanceViewer Connected Status :");
                bool isPerfConnected = pipeClient.IsPerfPipeConnected();
                info.Append(isPerfConnected.ToString());

                if (App.ProductName == "RemotePC")
                {
                    info.Append("\n");
                    info.Append("RPCPerformanceService Status: ");
                    string PerfServiceStatus = CheckRPCServiceStatus(false);
                    info.Append(PerfServiceStatus);
                }

                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    try
                    {
                        var localIP = ini.Read("HostLocalIP", "General Settings");
                        info.Append("\n");
                        info.Append("Host Local IP : ");
                        info.Append(" " + localIP);
                    }
                    catch (Exception)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ reding host local/Public ip");
                    }

                    var serviceType = ini.Read("ServiceType", "General Settings").Trim();
                    var inSession = ini.Read("InSession", "General Settings").Trim();
                    var inInstant = ini.Read("InstantInSession", "General Settings").Trim();

                    info.Append("\n");
                    info.Append("Enabled: Yes - ");
                    if (serviceType == "2")
                    {
                        info.Append("Unattended");
                        IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                        string hostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        info.Append(" " + hostDesc);
                    }
                    else if (serviceType == "1")
                    {
                        info.Append("Instant");
                        string hostDesc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        info.Append(" " + hostDesc);
                    }
                    else if (serviceType == "3")
                    {
                        info.Append("Unattended");
                        IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                        string hostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        info.Append(" " + hostDesc);
                        info.Append(" - Instant");
                        hostDesc = ini.Read("Host Description", "RegSettings Instant").Trim();
                        info.Append(" " + hostDesc);
                    }
                    if (inSession == "1")
                    {
                        info.Append(" - In Session");
                    }
                    if (inInstant == "1")
                    {
                        info.Append(" - Instant In Session");
                    }
                }
                else
                {
                    info.Append("\n");
                    info.Append("Enabled: No");
                }

                info.Append("\n");
                // The host description from the caller is always written, after the service
                // section.
                info.Append("Host Description : " + sHostDesc);

                info.Append("\n");
                info.Append("ErrorReport ID : " + ErrorReportID);

                // For web reports the message and sender name are replaced here, after the header
                // above has already used the original sfbUsername.
                if (!IsUserClicked)
                {
                    sErrorMsg = "Error Report From Web";
                    sfbUsername = ini.Read("Username", "DesktopIconClick").ToLower().Trim();
                }

                info.Append("\n");
                info.Append("IsSendErrorReportPerformanceViewerSuccess: " + IsSendErrorReportPerformanceViewerSuccess.ToString());
                info.Append("\n");
                info.Append("Suggestion/Issue: ");
                // The shared FbMsgText is overwritten with this report's message, and the subject
                // below reads it back.
                FbMsgText = sErrorMsg;
                info.Append(sErrorMsg);

                info.Append("\n");
                info.Append("Local Printers : ");
                string LocalPrinter = ini.Read("LP", "General Settings");
                info.Append(LocalPrinter);
                info.Append("\n");
                // The printer version lookup has its own catch, so a failing read drops only that
                // line and logs.
                try
                {
                    string programpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RemotePCPrinter\RemotePCPrinter.exe";
                    if (File.Exists(programpath))
                    {
                        // AssemblyName.GetAssemblyName reads the version from the file's assembly
                        // metadata without loading it; a file that isn't a .NET assembly throws
                        // into the catch. When the file is missing, the label is written with a
                        // blank value.
                        var assemblyName = System.Reflection.AssemblyName.GetAssemblyName(programpath);
                        var serverVersion = assemblyName.Version.ToString();
                        info.Append("RemotePC Printer version : ");
                        info.Append(serverVersion);
                        info.Append("\n");
                    }
                    else
                    {
                        info.Append("RemotePC Printer version : ");
                        info.Append(" ");
                        info.Append("\n");
                    }

                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("E @ Printerversion added case [" + ex1.ToString() + "]");
                }
                #endregion

                // The sent message is shown only for user-started reports and before
                // SendMailThread runs, so it does not reflect the send result; SentMailResult
                // shows the failure case when called with false.
                if (IsUserClicked)
                {
                    try
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            DisplayFeedbackResult(strings.String_ErrorReportSent, false, "");
                        }));
                    }
                    catch (Exception ex1)
                    {
                        RPCSuiteLog.WriteLogFile("E @ DisplayFeedbackResult : " + ex1.ToString());
                    }
                }

                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait Start");
                // Same 30-second wait on the shared named event as in SendFeedbackMail_40, done
                // only when the flag is true.
                if (IsSendErrorReportPerformanceViewerSuccess == true)
                {
                    try
                    {
                        var waithandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                        waithandle.WaitOne(30000);
                    }
                    catch (Exception ex1)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RPCSendErrorReportPerformanceViewer [" + ex1.ToString() + "]");
                    }
                }
                RPCSuiteLog.WriteLogFile("Performance Viewer Log Wait End");
                // This line has no leading newline, so it relies on the printer section above
                // ending with one.
                info.Append("Performance Error Report : " + SendErrorReportPerformanceViewerPath);
                SendErrorReportPerformanceViewerPath = string.Empty;
                info.Append("\n");

                /// send mail
                string fullData = "EMAIL="; fullData += System.Web.HttpUtility.UrlEncode("support@vendor.example"); fullData += "\r\n&";
                fullData += "SUBJECT=";

                string strSubject = string.Empty;
                string subject = string.Empty;
                // User reports take the subject from the truncated message, with the same
                // 50-character cut; web reports use a fixed subject.
                if (IsUserClicked)
                {
                    if (FbMsgText.Length > 50)
                    {
                        strSubject = FbMsgText.Substring(0, 50) + "...";
                    }
                    else
                    {
                        strSubject = FbMsgText;
                    }
                    subject = "RemotePCWin : " + strSubject;
                }
                else
                {
                    subject = "RemotePCWin : Error Report From Web";
                }
                fullData += System.Web.HttpUtility.UrlEncode(subject);
                fullData += "\r\n&";
                fullData += "CONTENT=";
                fullData += System.Web.HttpUtility.UrlEncode(info.ToString()); fullData += "\r\n&";
                fullData += "user_email=";
                // For web reports this is the login name read earlier, not the name that was
                // passed in.
                fullData += System.Web.HttpUtility.UrlEncode(sfbUsername); fullData += "\r\n&";
                m_fullData = fullData;

                // Only SendMailThread moves to a pool thread; everything above, including the
                // wait, ran on the calling thread.
                await Task.Run(() => { SendMailThread(); });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SendFeedbackMail [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Handles a send outcome: false shows the retry error message in red, and true does
        /// nothing. The dispatcher call is made from a new thread, so the caller is not held while
        /// the UI thread shows the message.
        /// </summary>
        public void SentMailResult(bool result)
        {
            if (result == false)
            {
                new Thread(() =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        DisplayFeedbackResult(strings.String_UnableSendErrorReportTry, true, "");
                    }));
                }).Start();
            }
        }
    }
}
