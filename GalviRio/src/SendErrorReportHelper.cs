/*
 * Gathers diagnostics for an error report and delivers them in two ways: a short summary posted as
 * a form to a web endpoint, and a fuller text written to a report file that is zipped with local
 * logs and uploaded on a separate thread. SendReport drives the flow. GetErrorReportId first sets
 * the folder-path and ID fields, and then the two body builders fill sbLogData and sbNewLogData
 * through AppendToLogForMailBody and AppendToLog. Both builders and the ID fields live on the
 * instance and are read later by GetMailData, UploadLogstoE2Drive and the broadcast builder, so
 * they must be set before those run. Other helpers copy individual product log files into the full
 * report, or build JSON messages of type ErrorReport for connected hosts that carry the same
 * folder path.
 */
using System;
using System.IO;
using GalviRio.CommonClasses;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using System.Windows;
using System.Web;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace GalviRio
{
    /// <summary>
    /// Holds per-report state in instance fields. Each SendReport call replaces both text buffers
    /// and resets the ID fields on this instance, and the upload thread reads those fields when it
    /// runs, so a report's data is whatever the fields held at that moment.
    /// </summary>
    public class SendErrorReportHelper : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool); no other member reads it, and the class releases nothing else
        /// on disposal.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Short mail summary, filled only by AppendToLogForMailBody and sent as the CONTENT field
        /// by GetMailData. It is null until SendReport creates it, so an append before that throws
        /// inside the helper's try and is only logged.
        /// </summary>
        private StringBuilder sbLogData;
        /// <summary>
        /// Full diagnostic text, filled by AppendToLog and the Fetch methods. UploadLogstoE2Drive
        /// hands it to the upload object as the report file's content. SendReport creates a fresh
        /// instance on every call.
        /// </summary>
        private StringBuilder sbNewLogData;
        /// <summary>
        /// Holds a single backslash and is used as the path separator in every string-built path
        /// below.
        /// </summary>
        private string DoubleSlash = @"\";
        private string LogFolderName = @"Logs";
        /// <summary>
        /// Filled by InitializePerformanceLogsPath from the main UI's application data folder. Both
        /// the performance paths and the viewer-log search in FetchCalvaBexViewerLogData start from
        /// it.
        /// </summary>
        private string ProgramDataPath = string.Empty;
        private string PerformanceHostFolderName = @"RemotePC Performance Host";
        private string PerformanceViewerFolderName = @"RemotePC Performance Viewer";
        private string RPCPerformanceServiceLogName = "RPCPerformanceService.log";
        private string PluginInstallerLogName = "PluginInstaller.log";
        private string PerformanceSetupLogName = "PerformanceSetup.log";
        private string RPCPerfViewerLogName = "RPCPerfViewer.log";
        private string PerformanceSettingJsonName = "settings.json";
        private string PerformanceProxySettingJsonName = "proxySettings.json";
        /// <summary>
        /// These derived paths hold nothing useful until InitializePerformanceLogsPath fills them
        /// from ProgramDataPath. The performance Fetch methods and the JSON readers use them as
        /// they are, so the initializer must run before any of those.
        /// </summary>
        private string PerfHostLogPath = string.Empty;
        private string PerfServiceLogPath = string.Empty;
        private string PluginInstallerPath = string.Empty;
        private string PerformanceSetupPath = string.Empty;
        private string PerfViewerLogPath = string.Empty;
        private string PerfHostPath = string.Empty;
        private string PerfHostSettingJsonPath = string.Empty;
        private string PerfHostProxySettingJsonPath = string.Empty;
        private string PerfViewerPath = string.Empty;
        private string PerfViewerSettingJsonPath = string.Empty;
        /// <summary>
        /// Each product log file name is appended to this prefix with no separator in between, so a
        /// non-empty value has to end with a backslash for the paths to be valid.
        /// </summary>
        private string CalvaBexProductFolderPath = string.Empty;
        private string CalvaBexServiceLogName = "CalvaBexService.txt";
        private string CalvaBexDesktopLogName = "CalvaBexDesktop.txt";
        /// <summary>
        /// Has no extension because it is used as a wildcard fragment, "*CalvaBexViewer*.*", when
        /// searching for viewer log files.
        /// </summary>
        private string CalvaBexViewerLogName = "CalvaBexViewer";
        private string ObbeZaLogName = "RPCFTlogfile.txt";
        private string RPCFTHostLogName = "RPCFTHostlogfile.txt";
        private string RPCDownloaderLogFileLogName = "RPCDownloaderLogFile.txt";
        private string RPCPingLogName = "RPCPing.txt";
        private string RPCPrintTraceLogName = "RPCPrintTrace.txt";
        private string RPCPreUninstallLogName = "RPCPreUninstall.log";
        /// <summary>
        /// Prefix combined with the current Windows user name and a suffix to form the per-user
        /// suite log names.
        /// </summary>
        private string RPCSuite_ = "RPCSuite_";
        private string RPCSuiteLaunchLogName = "RPCsuiteLaunch.txt";
        private string RPCDnDLogName = "RPCDnD.log";
        private string RPCViewerDnDLogName = "RPCViewerDnDlogfile.txt";
        private string RPCHostDnDLogName = "RPCHostDnDlogfile.txt";
        private string RPCDNDConsoleLogName = "RPC_DND_CONSOLE_Logs.txt";
        private string RPCUtilityLogName = "RPCUtility.txt";
        private string RPCBHSLogName = "RPCBHS.log";
        private string RPCPowerOptionLogName = "RPCPowerOptionLog.log";

        #region "Send Error Report"

        /// <summary>
        /// The five fields below are written only in GetErrorReportId. The mail body, the upload
        /// thread and the broadcast builder read them later, so they always describe the most
        /// recent SendReport call.
        /// </summary>
        string ErrorReportID = string.Empty;
        /// <summary>
        /// Despite its name, this ends up holding the report's folder path, such as
        /// 05032025/AB12CD34EF, and not just a date. The upload and the broadcast messages both use
        /// it as that path.
        /// </summary>
        string Date = string.Empty;
        string ErrorReportSetupType = string.Empty;
        string UniqueID = string.Empty;
        string SubFolderPath = string.Empty;

        /// <summary>
        /// Runs only if Dispose was not called, since Dispose suppresses finalization. It does
        /// nothing beyond setting the disposed flag.
        /// </summary>
        ~SendErrorReportHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposing argument makes no difference here. Both the explicit path and the
        /// finalizer path only set disposedValue, and a repeated call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running a second Dispose(false) after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it and it returns to them at the
        /// first await. Everything up to the mail post runs synchronously on the caller's thread,
        /// and that includes building both texts, which read configuration and files. sErrorMsg
        /// must not be null, because its Length is read to shorten the subject. An exception thrown
        /// outside the inner try goes to the synchronization context, not to the caller.
        /// </summary>
        public async void SendReport(string sfbUsername, string sfbContactNo, string hostdesc, string sErrorMsg, bool isUserClicked, string subFolderPath)
        {
            Log.WriteLogFile("Start SendErrorReport");

            // New buffers on every call ensure that a second report on the same instance does not
            // carry text over from the first.
            sbLogData = new StringBuilder();
            sbNewLogData = new StringBuilder();
            // The hostdesc argument is always replaced by the value stored in the configuration,
            // so whatever the caller passes is ignored.
            hostdesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();

            // subFolderPath is passed by ref so a newly generated random folder name reaches
            // GetReportInformation on the next lines. ErrorReportID must also be set here first,
            // because both body builders append it near their end.
            GetErrorReportId(isUserClicked, ref subFolderPath);
            // Must follow GetErrorReportId, because the summary's last lines include
            // ErrorReportID. It must also come before GetMailData, which URL-encodes whatever
            // sbLogData holds at that point.
            GetreportInformationForMailBody(sfbUsername, sErrorMsg);
            // Fills sbNewLogData, which the upload thread later writes into the report file.
            // sbLogData, filled just above, holds only the shorter summary that goes into the
            // mail.
            GetReportInformation(sfbUsername, sfbContactNo, hostdesc, sErrorMsg, isUserClicked, subFolderPath);

            if (sErrorMsg.Length > 50)
            {
                // Keeps the first 47 characters and adds "..." so the subject line is at most 50
                // characters. A 60-character message becomes 47 characters plus "...". Messages of
                // 50 characters or fewer pass through unchanged. The mail body was built before
                // this line, so it still holds the full message.
                sErrorMsg = sErrorMsg.Substring(0, 47) + "...";
            }

            // The subject is the mapped header label, then " : ", then the possibly shortened
            // message. For a 60-character message, that is the label, the separator, 47 characters
            // and "...".
            var feedBackHeader = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.Header) + " : " + sErrorMsg;
            // GetMailData reads sbLogData, so the mail carries the summary exactly as built above.
            // A failure inside it is logged and yields a partly built or empty form string.
            string mailData = GetMailData(sfbUsername, feedBackHeader);

            bool isSendMailAPISucess = false;
            // The mail post runs on a pool thread so the UI thread is not blocked for the request
            // timeout. isSendMailAPISucess is set but never read after this point.
            await Task.Run(() => { isSendMailAPISucess = SendMail(mailData, isUserClicked); });

            // The upload runs on its own STA thread and is not awaited. Completion is signalled
            // and "End SendErrorReport" is logged while the zip and upload may still be running.
            Thread ThreadSendErrorReport = new Thread(UploadLogstoE2Drive);
            // A thread created this way is a foreground thread, so the process stays alive until
            // the zip and upload finish, even if the UI closes first.
            ThreadSendErrorReport.SetApartmentState(ApartmentState.STA);
            ThreadSendErrorReport.Start();

            // Invoke runs synchronously on the UI thread. The null-conditional skips it when there
            // is no WPF Application, for example during shutdown.
            Application.Current?.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    // Both the dynamic control host and its content are checked before the cast.
                    // The `as` cast below gives null when another control is now showing, so the
                    // return only fires while the report form is still on screen.
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl != null
                    && RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        SendErrorReport oSendErrorReport = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as SendErrorReport;
                        if (oSendErrorReport != null && oSendErrorReport != null)
                        {
                            oSendErrorReport.ReturnFromSendErrorReport();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while returning from the form is logged and does not stop the
                    // method, so the end marker is still written.
                    Log.WriteLogFile("E @ SendReport [" + ex.ToString() + "]");
                }
            }));

            Log.WriteLogFile("End SendErrorReport");
        }

        /// <summary>
        /// Sets ErrorReportSetupType, Date, UniqueID, ErrorReportID and SubFolderPath from three
        /// cases: a user click, a caller-supplied path, or neither. subFolderPath is passed by ref,
        /// so the caller's variable receives the random name in the first and third cases. If
        /// anything throws, the catch logs the ErrorReportID as it stood and not the exception, and
        /// fields assigned before the failure keep their new values.
        /// </summary>
        private void GetErrorReportId(bool isUserClicked, ref string subFolderPath)
        {
            try
            {
                // Base setup type from the product mapping. GetLogFolderName later turns it into
                // the local data folder name for the upload.
                ErrorReportSetupType = SetupProductTypeMapping.GetInstance.ErrorReportSetupType;

                // Store installs get a "StoreApp" prefix, so a mapped type of "Viewer" becomes
                // "StoreAppViewer". The upload then takes the package-folder branch instead of
                // GetLogFolderName.
                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    ErrorReportSetupType = "StoreApp" + ErrorReportSetupType;
                }

                // Date starts as ddMMyyyy, for example 05032025. Below it becomes either that plus
                // "/" plus a 10-character folder name, or the caller's subFolderPath taken as
                // given.
                Date = DateTime.Now.ToString("dd") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yyyy");

                // A user-initiated report always gets a new random folder, even when the caller
                // supplied one.
                if (isUserClicked)
                {
                    // The random folder name becomes both the last path segment of Date and the
                    // value handed back through the ref parameter.
                    subFolderPath = CommonMethods.GetInstance.Get10DigitRandomString();

                    UniqueID = ErrorReportSetupType;
                    Date = Date + "/" + subFolderPath;
                }
                else if (!string.IsNullOrEmpty(subFolderPath))
                {
                    // This reads the host description without trimming, unlike SendReport, so
                    // surrounding spaces in the configuration appear in the ID. Description
                    // "Office PC" with type "FullSuite" gives UniqueID "FullSuite_Host_Office PC".
                    string hostconfigname = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    UniqueID = ErrorReportSetupType + "_Host_" + hostconfigname;
                    Date = subFolderPath;
                }
                else
                {
                    // The same result as a user click. The only difference is that a report that
                    // was not user-initiated reaches here only when no path was supplied.
                    subFolderPath = CommonMethods.GetInstance.Get10DigitRandomString();

                    UniqueID = ErrorReportSetupType;
                    Date = Date + "/" + subFolderPath;
                }
                // Example: 05032025/AB12CD34EF/FullSuite. On a host answering a request, the ID
                // takes the form <given path>/<setup type>_Host_<description>.
                ErrorReportID = Date + "/" + UniqueID;
                // SubFolderPath is the random name in the first and third cases, and the caller's
                // full path in the second. The upload thread passes it on unchanged.
                SubFolderPath = subFolderPath;
                Log.WriteLogFile("ErrorReportID : " + ErrorReportID);
            }
            catch (Exception e) { Log.WriteLogFile("Ex @  GetErrorReportId : " + ErrorReportID); }
        }

        /// <summary>
        /// Builds the mail summary in a fixed order: release date, OS, product version, login
        /// details, report ID and the full message. A failure anywhere is swallowed with no log
        /// entry, leaving the summary with whatever lines were already appended.
        /// </summary>
        private void GetreportInformationForMailBody(string sfbUsername, string sErrorMsg)
        {
            try
            {
                // This local Date hides the field of the same name, so the folder path stored in
                // the field is not touched here.
                var Date = ConfigurationIniFile.GetInstance.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(Date))
                {
                    // Release date used when the configuration has none.
                    Date = "01/07/2025";
                }
                var strReleaseDate = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ReleaseDate);
                // With no configured value this writes "<release-date label> : 01/07/2025"
                // followed by a newline.
                AppendToLogForMailBody(strReleaseDate, Date, true);

                // Uses the same OS text as the full report, including the bitness suffix that
                // GetOSName adds.
                string RPCLOSName = GetOSName();
                AppendToLogForMailBody("Operating System", RPCLOSName, true);

                // Public version string. The internal version is added only for a non-zero product
                // type, giving "<public> (<internal>)".
                string RPCBuild = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", "General Settings");
                // For a non-zero product type, the internal version is appended in brackets after
                // the public one.
                if (ProductInfo.ProductType != 0)
                {
                    RPCBuild = RPCBuild + " (" + ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings") + ")";
                }
                AppendToLogForMailBody("Product Version", RPCBuild, true);
                // Only the exact lower-case string "true" counts as logged in. "True" or an empty
                // value takes the else branch and writes "Logged-In : No".
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    // The logged-in account is listed only when it differs from the name typed
                    // into the form, compared case-insensitively and without surrounding spaces.
                    if (ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                    {
                        AppendToLogForMailBody("Logged-In Username", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim(), true);
                    }
                    try
                    {
                        // The plan name is read from a configuration section named after the
                        // lower-cased, trimmed login name.
                        string usernamekey = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim();
                        var planName = ConfigurationIniFile.GetInstance.Read("plan_name", usernamekey);

                        if (!string.IsNullOrWhiteSpace(planName))
                        {
                            // Capitalises only the first letter: "PREMIUM" becomes "Premium". The
                            // surrounding catch swallows any failure, so a bad plan entry only
                            // drops this line.
                            AppendToLogForMailBody("User Plan Name", char.ToUpper(planName[0]) + planName.Substring(1).ToLower(), true);
                        }
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    // When no login is recorded, the summary has no plan line and no username
                    // line, only this flag.
                    AppendToLogForMailBody("Logged-In", "No", true);
                }
                // The full, untrimmed message goes into the body. Only the subject line is
                // shortened later in SendReport.
                AppendToLogForMailBody("ErrorReport ID", ErrorReportID, true);
                AppendToLogForMailBody("Suggestion/Issue", sErrorMsg, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the full diagnostic text in sbNewLogData. It covers the system, the product, the
        /// user, the host and the printers. The mail summary is built separately in sbLogData.
        /// </summary>
        private void GetReportInformation(string sfbUsername, string sfbContactNo, string hostdesc, string sErrorMsg, bool bUserClicked, string SubFolderPath)
        {
            // Appends lines in this order: release date, OS, MAC-ID, processor, hardware,
            // monitors, version, user details, public IP, time, service state, host or viewer
            // name, username, contact, printers, last connection, host list, ID and message. A
            // failure outside the inner try is logged and ends the list at that point.
            try
            {
                // A local copy shadows the Date field here too, so the report folder path is not
                // changed.
                var Date = ConfigurationIniFile.GetInstance.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(Date))
                {
                    Date = "01/07/2025";
                }
                var strReleaseDate = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ReleaseDate);
                AppendToLog(strReleaseDate, Date, true);

                string RPCLOSName = GetOSName();
                AppendToLog("Operating System", RPCLOSName, true);

                // Added only when the trimmed value is non-empty, so a blank ID leaves no "MAC-ID
                // : " line.
                string strmacId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                if (!string.IsNullOrEmpty(strmacId))
                {
                    AppendToLog("MAC-ID", strmacId, true);
                }

                // Blank or whitespace-only processor text is skipped. Otherwise the original,
                // untrimmed text is appended.
                string ProcessorCount = CommonMethods.GetInstance.GetProcessorDetail();
                if (!string.IsNullOrEmpty(ProcessorCount.Trim()))
                {
                    AppendToLog("Processor", ProcessorCount, true);
                }

                string HostHW = ConfigurationIniFile.GetInstance.Read("HostHW", "Advanced Settings");
                if (!string.IsNullOrEmpty(HostHW))
                {
                    AppendToLog("Hardware", HostHW, true);
                }

                // Adds the monitor count and, when there is at least one monitor, the resolution
                // list.
                GetMonitorInformation();

                string RPCBuild = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", "General Settings");
                if (ProductInfo.ProductType != 0)
                {
                    RPCBuild = RPCBuild + " (" + ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings") + ")";
                }
                AppendToLog("Product Version", RPCBuild, true);

                // Adds the login, plan and user-type lines that GetUserInfo derives from the
                // configuration and the main UI's user flags.
                GetUserInfo(sfbUsername);
                AppendToLog("Public IP", ConfigurationIniFile.GetInstance.Read("IP", "General Settings"), true);
                // DateTime.Now.ToString() uses the current culture's short date and long time
                // pattern, so the format depends on the machine's regional settings.
                AppendToLog("Error Report Time", DateTime.Now.ToString(), true);
                // The service status and the host-configured state only apply on installs that can
                // act as a host.
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    GetServiceStatus();
                    GetIfServiceStarted();
                }

                // A configured machine reports the trimmed host description passed from
                // SendReport. Otherwise the Windows machine name is listed as the viewer name.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    AppendToLog("Host Description", hostdesc, true);
                }
                else
                {
                    AppendToLog("Viewername", Environment.MachineName, true);
                }
                AppendToLog("Username", sfbUsername, true);
                // The contact number appears only for user-initiated reports that supplied one.
                // Automatic reports never include it.
                if (bUserClicked && !string.IsNullOrEmpty(sfbContactNo))
                {
                    AppendToLog("User Contact", sfbContactNo, true);
                }

                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    try
                    {
                        // The candidate paths are checked in list order, the 64-bit Program Files
                        // location first.
                        List<string> printeranyOneFolderFlePath = new List<string>
                                {
                                     Environment.GetEnvironmentVariable("ProgramW6432") + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PrinterFolder) +"\\" + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Printer)+".exe",
                                     Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PrinterFolder) +"\\" + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Printer)+".exe"
                                };
                        // Takes the first printer executable that exists, checking the 64-bit
                        // Program Files folder before the x86 one. If neither exists, the result
                        // is null and the File.Exists check on the next line is false.
                        string finalprinteranyOneFolderFlePath = printeranyOneFolderFlePath.FirstOrDefault(System.IO.File.Exists);
                        var strPrinterVersion = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.PrinterVersion);
                        if (System.IO.File.Exists(finalprinteranyOneFolderFlePath))
                        {
                            // Reads the assembly version without loading the assembly into this
                            // process.
                            string PrinterVersionNumber = AssemblyName.GetAssemblyName(finalprinteranyOneFolderFlePath).Version.ToString();
                            AppendToLog(strPrinterVersion, PrinterVersionNumber, true);
                        }
                        else
                        {
                            AppendToLog(strPrinterVersion, "Printer is not Installed", true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Ex @ Fetch Printer Version : " + ex.ToString());
                    }
                    // WriteLocalPrinters is called before "LP" is read, presumably so the value
                    // read is current.
                    RemotePCMainUI.GetInstance.WriteLocalPrinters();
                    // The stored local printer list is appended even when empty, which gives
                    // "Local Printers : " with no value.
                    string PrinterName = ConfigurationIniFile.GetInstance.Read("LP", "General Settings");
                    AppendToLog("Local Printers", PrinterName, true);
                }

                // The section name is the login name as stored, without the lower-casing used for
                // the plan lookup.
                string lastConnData = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("LatestConnection", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (!string.IsNullOrEmpty(lastConnData))
                {
                    // The raw last-connection record is appended with no "key : " prefix.
                    sbNewLogData.Append(lastConnData + "\n");
                }

                // The last host list is included only when the configuration marks "Fbfailed" as
                // "1".
                if (ConfigurationIniFile.GetInstance.Read("Fbfailed", "General Settings") == "1")
                {
                    if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                        AppendToLog("Latest Host List", App.LastReadHostList.Trim(), true);
                }
                // ID and message come last, the same as in the mail summary, so both texts end the
                // same way.
                AppendToLog("ErrorReport ID", ErrorReportID, true);
                AppendToLog("Suggestion/Issue", sErrorMsg, true);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @  " + e.ToString());
            }
        }

        /// <summary>
        /// Reports how the host service is set up. Only a ServiceStarted value of "1" counts as
        /// started. For example, started with ServiceType "2", InSession "1" and description
        /// "Office" gives "Host Configured : Yes - Unattended Office - In Session". Not started
        /// gives "Host Configured : No".
        /// </summary>
        private void GetIfServiceStarted()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    // The host's local IP is listed whenever the service is marked started,
                    // whatever the service type.
                    string hostlocalIP = ConfigurationIniFile.GetInstance.Read("HostLocalIP", "General Settings");
                    AppendToLog("Host Local IP", hostlocalIP, true);

                    string ServiceTypePersonalComp = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim();
                    // ServiceType "2" is unattended and reads the Unicode configuration. "1" is
                    // instant and reads the plain configuration under "RegSettings Instant". Any
                    // other value adds no "Host Configured" line.
                    if (ServiceTypePersonalComp == "2")
                    {
                        // The unattended branch reads the session flag under "InSession". The
                        // instant branch below reads "InstantInSession" instead.
                        string inSession = ConfigurationIniFile.GetInstance.Read("InSession", "General Settings").Trim();
                        string strHostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        if (inSession == "1")
                        {
                            AppendToLog("Host Configured", "Yes - Unattended " + strHostDescription + " - In Session", true);
                        }
                        else
                        {
                            AppendToLog("Host Configured", "Yes - Unattended " + strHostDescription, true);
                        }
                    }
                    else if (ServiceTypePersonalComp == "1")
                    {
                        string inSession = ConfigurationIniFile.GetInstance.Read("InstantInSession", "General Settings").Trim();
                        // The instant host description comes from the plain configuration's
                        // "RegSettings Instant" section, not from the Unicode reader used for
                        // unattended hosts.
                        string strHostDescription = ConfigurationIniFile.GetInstance.Read("Host Description", "RegSettings Instant").Trim();
                        if (inSession == "1")
                        {
                            AppendToLog("Host Configured", "Yes - Instant " + strHostDescription + " - Instant In Session", true);
                        }
                        else
                        {
                            AppendToLog("Host Configured", "Yes - Instant " + strHostDescription, true);
                        }
                    }
                }
                else
                {
                    AppendToLog("Host Configured", "No", true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetIfServiceStarted " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds the service status under the label from the product mapping. An empty status adds
        /// nothing, and any failure is only logged.
        /// </summary>
        private void GetServiceStatus()
        {
            try
            {
                string ServiceStatus = CommonMethods.GetInstance.CheckRPCServiceStatus();
                if (!string.IsNullOrEmpty(ServiceStatus))
                {
                    var strServicestatus = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ServiceStatus);
                    AppendToLog(strServicestatus, ServiceStatus, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetServiceStatus " + ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors the mail summary's login and plan lines in the full report and adds a Usertype
        /// line. The "Logged-In Username" line is added only when the login name differs from the
        /// name in the form, compared case-insensitively and trimmed.
        /// </summary>
        private void GetUserInfo(string userName)
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim() != userName.ToLower().Trim())
                    {
                        AppendToLog("Logged-In Username", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim(), true);
                    }

                    try
                    {
                        string usernameVal = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim();
                        var planName = ConfigurationIniFile.GetInstance.Read("plan_name", usernameVal);

                        if (!string.IsNullOrWhiteSpace(planName))
                        {
                            // Capitalises only the first letter, so "PREMIUM" becomes "Premium".
                            // The inner catch hides any failure here and leaves out only this
                            // line.
                            AppendToLog("User Plan Name", char.ToUpper(planName[0]) + planName.Substring(1).ToLower(), true);
                        }
                    }
                    catch (Exception)
                    { }
                    // The flags are checked in this fixed order and the first true one wins, so a
                    // user with both SuperAdmin and User set is listed as "Super Admin". When no
                    // flag is set, no Usertype line is written.
                    if (RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                    {
                        AppendToLog("Usertype", "Super Admin", true);
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        AppendToLog("Usertype", "User", true);
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubAdmin)
                    {
                        AppendToLog("Usertype", "Sub Admin", true);
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubUser)
                    {
                        AppendToLog("Usertype", "Sub User", true);
                    }
                }
                else
                {
                    AppendToLog("Logged-In", "No", true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetUserInfo " + ex.ToString());
            }
        }

        /// <summary>
        /// Counts monitors and joins their bound sizes as width*height pairs separated by ';'. The
        /// count line is always written, even as "No Of Monitors : 0".
        /// </summary>
        private void GetMonitorInformation()
        {
            try
            {
                int i = 0;
                StringBuilder sb = new StringBuilder();
                // Builds a string such as "1920*1080;2560*1440" for two monitors. The trailing ';'
                // is trimmed below.
                foreach (var monitor in Monitor.AllMonitors)
                {
                    sb.Append(monitor.Bounds.Width);
                    sb.Append("*");
                    sb.Append(monitor.Bounds.Height);
                    sb.Append(";");
                    i++;
                }
                AppendToLog("No Of Monitors", i.ToString(), true);
                // The resolution line is left out when no monitors were enumerated, so the report
                // has no empty "System Resolutions" entry.
                if (i > 0)
                {
                    AppendToLog("System Resolutions", sb.ToString().TrimEnd(';'), true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetMonitorInformation " + ex.ToString());
            }
        }

        /// <summary>
        /// Takes the OS name from the primary lookup and falls back to the custom lookup only when
        /// the first returns null or empty. The bitness suffix is then added according to the
        /// configuration.
        /// </summary>
        private string GetOSName()
        {
            string winVerStr = CommonMethods.GetInstance.GetOSName();
            if (string.IsNullOrEmpty(winVerStr))
            {
                winVerStr = CommonMethods.GetInstance.GetCustomOSName();
            }
            string is64bit = ConfigurationIniFile.GetInstance.Read("Is64Bit", "General Settings");
            // Only "1" or "0" adds the bitness suffix. Any other value leaves the OS name as it
            // is.
            if (is64bit == "1")
            {
                // The suffix is attached with no space, so "Windows 10" becomes "Windows 10(64
                // bit)".
                winVerStr = winVerStr + "(64 bit)";
            }
            else if (is64bit == "0")
            {
                winVerStr = winVerStr + "(32 bit)";
            }
            return winVerStr;
        }

        /// <summary>
        /// Blocks the calling thread until the named event is set or 30 000 ms pass, so calling it
        /// on the UI thread would freeze the UI for up to 30 seconds. Any failure opening the event
        /// is logged, and the method returns either way.
        /// </summary>
        private void GetPerformanceSendErrorReportPath()
        {
            Log.WriteLogFile("Performance Viewer Log Wait Start");
            try
            {
                // Opens or creates a machine-wide named event that some other process sets. Waits
                // up to 30 seconds, and a timeout is not treated as an error.
                EventWaitHandle performanceViewerEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + "RPCSendErrorReportPerformanceViewer");
                // A manual-reset event stays signalled once set until something resets it, so
                // later waits on the same name return at once. The "Global\" prefix puts the name
                // in the machine-wide namespace shared across sessions.
                bool isPerformanceViewerLogWritten = performanceViewerEvent.WaitOne(30000);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ GetPerformanceSendErrorReportPathEvent [" + ex.ToString() + "]");
            }
            Log.WriteLogFile("Performance Viewer Log Wait End");
        }

        /// <summary>
        /// Builds every performance path from the main UI's application data folder. For example, a
        /// data folder "&lt;data&gt;" gives "&lt;data&gt;\&lt;host
        /// folder&gt;\Logs\RPCPerformanceService.log" for the service log and
        /// "&lt;data&gt;\&lt;host folder&gt;\settings.json" for the host settings. Any failure is
        /// logged, and the paths not yet assigned keep their old values.
        /// </summary>
        private void InitializePerformanceLogsPath()
        {
            try
            {
                ProgramDataPath = RemotePCMainUI.GetInstance.strApplicationDataFolderPath;
                PerfHostLogPath = ProgramDataPath + DoubleSlash + PerformanceHostFolderName + DoubleSlash + LogFolderName + DoubleSlash;
                PerfServiceLogPath = PerfHostLogPath + RPCPerformanceServiceLogName;
                PluginInstallerPath = PerfHostLogPath + PluginInstallerLogName;
                PerformanceSetupPath = PerfHostLogPath + PerformanceSetupLogName;
                PerfViewerLogPath = ProgramDataPath + DoubleSlash + PerformanceViewerFolderName + DoubleSlash + LogFolderName + DoubleSlash + RPCPerfViewerLogName;
                PerfHostPath = ProgramDataPath + DoubleSlash + PerformanceHostFolderName + DoubleSlash;
                PerfHostSettingJsonPath = PerfHostPath + PerformanceSettingJsonName;
                PerfHostProxySettingJsonPath = PerfHostPath + PerformanceProxySettingJsonName;
                PerfViewerPath = ProgramDataPath + DoubleSlash + PerformanceViewerFolderName + DoubleSlash;
                PerfViewerSettingJsonPath = PerfViewerPath + PerformanceSettingJsonName;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ InitializePerformanceLogsPath " + ex.ToString());
            }
        }

        /// <summary>
        /// Appends log sections to the full report in a fixed order. The performance settings JSON
        /// comes first for every setup type, the four performance logs follow only on a full suite,
        /// and then come the product logs, each between start and end banners. Most Fetch methods
        /// have no try of their own, so an exception from one skips every later section, and the
        /// catch here logs it.
        /// </summary>
        private void GetAllLogsData()
        {
            try
            {
                #region "PerformaceLogs"
                Log.WriteLogFile("Fetach Perfomance Logs Start");
                // An empty key makes AppendToLog write the banner alone plus an extra blank line,
                // which separates sections.
                AppendToLog("", "************Performance logs start************", true);

                //Performance Service
                FetchPerformaceJsonFilesData(30);
                if (RemotePCMainUI.GetInstance.IsFullSuite())
                {
                    FetchPerformanceServiceLogData();
                    FetchPluginInstallerLogData();
                    FetchPerformanceSetupLogData();
                    FetchPerformancePerfViewerLogData();
                }
               
                AppendToLog("", "************Performance logs ends************", true);
                Log.WriteLogFile("Fetach Perfomance Logs Ends");
                #endregion

                #region "CalvaBexLogs"
                Log.WriteLogFile("Fetach CalvaBex Logs Start");
                AppendToLog("", "************CalvaBex logs start************", true);

                //CalvaBexService
                FetchRPCServiceLogData();
                //CalvaBexDesktop
                FetchRPCDesktopLogData();
                //CalvaBexViewer
                FetchCalvaBexViewerLogData();
                //File Transfer Viewer
                FetchFTViewerLogData();
                //File Transfer Host
                FetchFTHostLogData();
                //Downloader
                FetchDownloaderLogData();
                //RPC Ping
                FetchRPCPingLogData();
                //Print Trace Log
                FetchRPCPrintTraceLogData();
                //Pre Uninstall Log
                FetchRPCPreUninstallLogData();
                //Suite Log
                FetchRPCSuiteLogData();
                //Suite Inc Log
                FetchRPCSuiteIncLogData();
                //Suite Launch Log
                FetchRPCSuiteLaunchLogData();
                //Host DnD Log
                FetchRPCDNDLogsData();
                //RPCUtiltiyLogsData           
                FetchRPCUtiltiyLogsData();
                //RPCBHSLogsData                        
                FetcRPCBHSLogsData();
                //RPC Power Option Log                    
                FetchRPCPowerOptionLogData();
                AppendToLog("", "************CalvaBex logs end************", true);
                Log.WriteLogFile("Fetach CalvaBex Logs Ends");
                #endregion
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetAllLogsData " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the performance service log through its own ReadFilesParallel instance, disposed
        /// straight after the read. The result is written under the key "Log".
        /// </summary>
        private void FetchPerformanceServiceLogData()
        {
            AppendToLog("", "************RPCPerformanceService log start************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(PerfServiceLogPath, 30);
            }
            // A blank read is replaced inside AppendToLog, so a missing or empty file shows as
            // "Log :  No Log", with two spaces.
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCPerformanceService log end************", true);
        }
        private void FetchPluginInstallerLogData()
        {
            AppendToLog("", "************PluginInstaller log start************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(PluginInstallerPath, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************PluginInstaller log end************", true);
        }
        private void FetchPerformanceSetupLogData()
        {
            AppendToLog("", "************PerformanceSetup log start************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(PerformanceSetupPath, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************PerformanceSetup log end************", true);
        }
        private void FetchPerformancePerfViewerLogData()
        {
            AppendToLog("", "************RPCPerfViewerLog log start************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(PerfViewerLogPath, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCPerfViewerLog log end************", true);
        }

        /// <summary>
        /// Reads the three settings files in parallel on pool tasks and waits for all of them
        /// before appending. Every append therefore happens on the calling thread, and the shared
        /// StringBuilder is never written from two threads at once. If any read throws, none of the
        /// three values and no End banner are written, but the Start banner remains.
        /// </summary>
        private void FetchPerformaceJsonFilesData(int readLenInKB = 30)
        {
            try
            {
                AppendToLog("", "************PerformaceJsonFileData Start************", true);

                // StartNew with a Func<string> returns Task<string>, so the casts to Task<string>
                // below are valid. WaitAll rethrows any read failure as an AggregateException,
                // which the catch then logs.
                var tasks = new Task[]
                {
                   Task.Factory.StartNew(() =>GetPerformanceHostSettingsJsonData(PerfHostSettingJsonPath)),
                   Task.Factory.StartNew(() =>GetPerformanceHostProxySettingsJsonData(PerfHostProxySettingJsonPath)),
                   Task.Factory.StartNew(() =>GetPerformanceViewerSettingsJsonData(PerfViewerSettingJsonPath))
                };
                Task.WaitAll(tasks);
                // Results are taken by array index, so the order of the tasks above must stay host
                // settings, proxy settings, viewer settings.
                string hostSettingsJsonData = ((Task<string>)tasks[0]).Result;
                string proxySettingsJsonData = ((Task<string>)tasks[1]).Result;
                string viewerSettingsJsonData = ((Task<string>)tasks[2]).Result;
                // The settings content is passed through AesHostKeyEncrypt before it is written
                // into the report.
                AppendToLog("HostSettingsJsonData", CommonMethods.AesHostKeyEncrypt(hostSettingsJsonData), true);
                AppendToLog("ProxySettingsJsonData", CommonMethods.AesHostKeyEncrypt(proxySettingsJsonData), true);
                AppendToLog("ViewerSettingsJsonData", CommonMethods.AesHostKeyEncrypt(viewerSettingsJsonData), true);
                AppendToLog("", "************PerformaceJsonFileData End************", true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Ex @ FetchPerformaceJsonFilesData: {ex.Message}");
            }
        }

        /// <summary>
        /// This reader and the two below differ only in the path the caller passes in. Each one
        /// creates, uses and disposes its own ReadFilesParallel, so the parallel tasks share no
        /// reader.
        /// </summary>
        private string GetPerformanceHostSettingsJsonData(string logpath)
        {
            string hostSettingsJsonData = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                hostSettingsJsonData = objreadfiles.ReadLogFile(logpath, 30);
            }
            return hostSettingsJsonData;
        }
        private string GetPerformanceHostProxySettingsJsonData(string logpath)
        {
            string proxySettingsJsonData = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                proxySettingsJsonData = objreadfiles.ReadLogFile(logpath, 30);
            }
            return proxySettingsJsonData;
        }
        private string GetPerformanceViewerSettingsJsonData(string logpath)
        {
            string viewerSettingsJsonData = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                viewerSettingsJsonData = objreadfiles.ReadLogFile(logpath, 30);
            }
            return viewerSettingsJsonData;
        }

        /// <summary>
        /// Like the other single-file Fetch methods, this appends a start banner, the file read
        /// with argument 30 under the "Log" key, and an end banner. A read failure propagates to
        /// the caller.
        /// </summary>
        private void FetchRPCPowerOptionLogData()
        {
            AppendToLog("", "************RPCPowerOptionLog Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCPowerOptionLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCPowerOptionLog Log Ends************", true);
        }

        private void FetcRPCBHSLogsData()
        {
            AppendToLog("", "************RPCBHS Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCBHSLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCBHS Log Ends************", true);
        }

        private void FetchRPCUtiltiyLogsData()
        {
            AppendToLog("", "************RPCUtiltiy Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCUtilityLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCUtiltiy Log Ends************", true);
        }

        /// <summary>
        /// Reads four drag-and-drop logs in sequence: console, host, viewer and general. Each gets
        /// its own banners and its own reader instance. An exception from any read skips the rest
        /// of the four and propagates to GetAllLogsData.
        /// </summary>
        private void FetchRPCDNDLogsData()
        {
            AppendToLog("", "************RPC_DND_CONSOLE Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCDNDConsoleLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPC_DND_CONSOLE Log Ends************", true);

            AppendToLog("", "************RPCHostDnDlogfile Log Starts************", true);
            logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCHostDnDLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCHostDnDlogfile Log Ends************", true);

            AppendToLog("", "************RPCViewerDnDlogfile Log Starts************", true);
            logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCViewerDnDLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCViewerDnDlogfile Log Ends************", true);

            AppendToLog("", "************RPCDnD Log Starts************", true);
            logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCDnDLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCDnD Log Ends************", true);
        }

        /// <summary>
        /// The suite launch log is a fixed file name, unlike the two per-user suite logs read just
        /// before it.
        /// </summary>
        private void FetchRPCSuiteLaunchLogData()
        {
            AppendToLog("", "************RPCSuiteLaunch Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCSuiteLaunchLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCSuiteLaunch Ends************", true);
        }

        private void FetchRPCSuiteIncLogData()
        {
            AppendToLog("", "************Suite Inc Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                // The per-user suite logs are named RPCSuite_<Windows user>.log and
                // RPCSuite_<Windows user>_Inc.log.
                logdata = logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCSuite_ + Environment.UserName + "_Inc.log", 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Suite Inc Log Ends************", true);
        }

        /// <summary>
        /// Environment.UserName is the account running this process, so the suite log of a
        /// different signed-in user is not read here.
        /// </summary>
        private void FetchRPCSuiteLogData()
        {
            AppendToLog("", "************Suite Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCSuite_ + Environment.UserName + ".log", 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Suite Log Ends************", true);
        }

        /// <summary>
        /// The banner text says "Pre-Installer", but the file read is the pre-uninstall log.
        /// </summary>
        private void FetchRPCPreUninstallLogData()
        {
            AppendToLog("", "************Pre-Installer Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCPreUninstallLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Pre-Installer Log Ends************", true);
        }

        private void FetchRPCPrintTraceLogData()
        {
            AppendToLog("", "************Print Trace Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCPrintTraceLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Print Trace Log Ends************", true);
        }

        private void FetchRPCPingLogData()
        {
            AppendToLog("", "************RPCPing Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCPingLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPCPing Log Ends************", true);
        }

        private void FetchDownloaderLogData()
        {
            AppendToLog("", "************Downloader Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCDownloaderLogFileLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Downloader Log Ends************", true);
        }

        private void FetchFTHostLogData()
        {
            AppendToLog("", "************FT Host Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + RPCFTHostLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************FT Host Log Ends************", true);
        }

        private void FetchFTViewerLogData()
        {
            AppendToLog("", "************FT Viewer Log Starts************", true);
            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + ObbeZaLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************FT Viewer Log Ends************", true);
        }

        /// <summary>
        /// Picks one viewer log by searching ProgramDataPath. The newest by last access time goes
        /// into the report between banners that carry its actual file name.
        /// </summary>
        private void FetchCalvaBexViewerLogData()
        {
            #region "Viewer Log fetch"
            // These calls sit outside the try, so a missing ProgramDataPath throws to the caller,
            // where GetAllLogsData catches it. When that happens, every log after the viewer logs
            // is skipped.
            DirectoryInfo info = new DirectoryInfo(ProgramDataPath);
            // Matches any file in ProgramDataPath whose name contains "CalvaBexViewer". It picks
            // the one accessed most recently and reads up to 40 rather than 30.
            FileInfo[] fi = info.GetFiles(("*" + CalvaBexViewerLogName + "*.*"));
            // Sorting is done before the try, and the sorted list, not the raw array, is indexed
            // below, so the file read is always the most recently accessed match.
            var calvaBexViewerLogFileInfoList = fi.OrderByDescending(f => f.LastAccessTime).ToList();

            try
            {
                // When no file matches, one explanatory line is appended in place of the banners
                // and log.
                if (fi.Length == 0)
                {
                    AppendToLog("", " Couldn't find any viewer logs ", true);
                }
                else
                {
                    AppendToLog("", "************" + calvaBexViewerLogFileInfoList[0].Name + " Log Starts************", true);
                    string logdata = string.Empty;
                    using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
                    {
                        logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + calvaBexViewerLogFileInfoList[0].Name, 40);
                    }

                    AppendToLog("Log", logdata, true);
                    AppendToLog("", "************" + calvaBexViewerLogFileInfoList[0].Name + " Log Ends************", true);
                }
            }
            catch (Exception)
            {
                AppendToLog("", " Couldn't fetch viewer logs ", true);
            }
            #endregion
        }

        private void FetchRPCDesktopLogData()
        {
            AppendToLog("", "************Desktop Log Starts************", true);

            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + CalvaBexDesktopLogName, 30);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************Desktop Log Ends************", true);
        }

        /// <summary>
        /// Reads the service log with argument 40, more than most logs. When that read is blank
        /// after trimming, a second section is added for the copy under the 32-bit system folder.
        /// </summary>
        private void FetchRPCServiceLogData()
        {
            AppendToLog("", "************RPC Service Log Starts************", true);

            string logdata = string.Empty;
            using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
            {
                logdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + CalvaBexServiceLogName, 40);
            }
            AppendToLog("Log", logdata, true);
            AppendToLog("", "************RPC Service Log Ends************", true);


            // The system-folder copy of the service log is read only when the product-folder read
            // returned nothing.
            if (string.IsNullOrEmpty(logdata.Trim()))
            {
                string syslogdata = string.Empty;

                // SpecialFolder.SystemX86 is the SysWOW64 folder on 64-bit Windows and System32 on
                // 32-bit Windows.
                string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + DoubleSlash + CalvaBexServiceLogName;
                AppendToLog("", "************System Service Log Starts************", true);
                using (ReadFilesParallel objreadfiles = new ReadFilesParallel())
                {
                    syslogdata = objreadfiles.ReadLogFile(CalvaBexProductFolderPath + systemPath, 40);
                }
                AppendToLog("Log", syslogdata, true);
                AppendToLog("", "************System Service Log Ends************", true);
            }
        }
        #region Error Report Helper Methods

        /// <summary>
        /// Builds a form-style body of URL-encoded fields: EMAIL, SUBJECT, CONTENT and user_email.
        /// CONTENT is the mail summary in sbLogData.
        /// </summary>
        private string GetMailData(string sfbUsername, string feedBackHeader)
        {
            // Each value is URL-encoded and followed by "\r\n&", including the last one, so the
            // string ends with "\r\n&". HttpUtility.UrlEncode turns spaces into '+' and ':' into
            // "%3a", so the subject "Header : Crash" is sent as "Header+%3a+Crash". On an
            // exception, the fields built so far are returned.
            string sbData = string.Empty;
            try
            {
                //Email_To
                sbData = "EMAIL=";
                sbData += HttpUtility.UrlEncode(SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.SupportEmailID));
                sbData += "\r\n&";
                //subject
                sbData += "SUBJECT=";
                sbData += HttpUtility.UrlEncode(feedBackHeader);
                sbData += "\r\n&";
                //message
                sbData += "CONTENT=";
                sbData += HttpUtility.UrlEncode(sbLogData.ToString());
                sbData += "\r\n&";
                sbData += "user_email=";
                sbData += HttpUtility.UrlEncode(sfbUsername);
                sbData += "\r\n&";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetMailData " + ex.ToString());
            }
            return sbData;
        }
        /// <summary>
        /// Writes "key : value" into the mail summary. A "Log" key with a blank value becomes " No
        /// Log". An empty key writes the bare value followed by an extra blank line, which gives
        /// section banners spacing.
        /// </summary>
        private void AppendToLogForMailBody(string key, string value, bool appendnewLine = true)
        {
            try
            {
                // The key test ignores case, so "log" and "LOG" also get the " No Log"
                // substitution for a null, empty or whitespace-only value.
                if (key.Equals("Log", StringComparison.OrdinalIgnoreCase))
                {
                    value = string.IsNullOrWhiteSpace(value) ? " No Log" : value;
                }

                // A non-blank key becomes "key : ". A blank key is left as it is, so banners
                // appear alone. A null key makes the Equals call above throw, and the catch logs
                // it with nothing appended.
                key = string.IsNullOrWhiteSpace(key) ? key : key + " : ";

                if (appendnewLine)
                {
                    // A null value concatenates as empty, so ("Product Version", null) writes
                    // "Product Version : " followed by a newline.
                    sbLogData.Append(key + value + "\n");
                }
                else
                {
                    sbLogData.Append(key + value);
                }

                // This tests the key after the change above. Only keys that were blank to begin
                // with get the extra blank line, because any real key now ends with " : ".
                if (string.IsNullOrWhiteSpace(key))
                {
                    sbLogData.Append("\n");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AppendToLogs " + ex.ToString());
            }
        }

        /// <summary>
        /// Works like AppendToLogForMailBody, but writes into the full report sbNewLogData.
        /// </summary>
        private void AppendToLog(string key, string value, bool appendnewLine = true)
        {
            try
            {
                // The rules are the same as for the mail summary. Key "" with a banner writes the
                // banner, a newline and a blank line, and key "Log" with an empty value writes
                // "Log :  No Log".
                if (key.Equals("Log", StringComparison.OrdinalIgnoreCase))
                {
                    value = string.IsNullOrWhiteSpace(value) ? " No Log" : value;
                }

                key = string.IsNullOrWhiteSpace(key) ? key : key + " : ";

                if (appendnewLine)
                {
                    sbNewLogData.Append(key + value + "\n");
                }
                else
                {
                    sbNewLogData.Append(key + value);
                }

                if (string.IsNullOrWhiteSpace(key))
                {
                    sbNewLogData.Append("\n");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AppendToLogs " + ex.ToString());
            }
        }

        /// <summary>
        /// Posts the form string to the mapped send-error-report URL and returns the post's result.
        /// When an exception is thrown, the result stays false and no notification is shown, even
        /// for a user-initiated report. SendReport runs this on a pool thread, so the notification
        /// calls happen off the UI thread.
        /// </summary>
        private bool SendMail(string mailData, bool isUserClicked)
        {
            bool bProceedWithNextStep = false;
            string response = string.Empty;
            string sErrMsg = string.Empty;

            try
            {
                string Url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SendErrorReport);
                // The WEBAPI argument 12000 is passed as a constructor setting, presumably a
                // timeout in milliseconds. A user is notified of success or failure only when the
                // report was user-initiated.
                using (WEBAPI objApiCall = new WEBAPI(12000))
                {
                    // The response text is logged whether the post succeeded or not. The
                    // notification then depends only on the boolean result.
                    bProceedWithNextStep = objApiCall.ExecutePostURL(Url, mailData, ref response, ref sErrMsg, false, RemotePCMainUI.SubscribeBy.SendErrorReport);
                    Log.WriteLogFile("Send Error Report Response : " + response);
                    if (isUserClicked)
                    {
                        if (bProceedWithNextStep)
                        {
                            CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_ErrorReportSent, false, 5);
                        }
                        else
                        {
                            CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_UnableSendErrorReportTry, false, 5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ SendMail [" + ex.ToString() + "]");
            }

            return bProceedWithNextStep;
        }

        /// <summary>
        /// Shows a result text on the report form, clears the contact and message boxes, focuses
        /// the contact box and clears any cursor override. Invoke runs this synchronously on the UI
        /// thread, and nothing happens when the current content is not the report form.
        /// </summary>
        private void DisplaySendMailResult(string result)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke((Action)(() =>
                {
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        object oContent = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content;
                        if (oContent is SendErrorReport)
                        {
                            (oContent as SendErrorReport).txtError.Text = result;
                            (oContent as SendErrorReport).txtContactNumber.Text = string.Empty;
                            (oContent as SendErrorReport).txtFBMessage.Text = string.Empty;
                            (oContent as SendErrorReport).txtContactNumber.Focus();
                            System.Windows.Input.Keyboard.Focus((oContent as SendErrorReport).txtContactNumber);
                            // Setting OverrideCursor to null removes any application-wide cursor
                            // override, such as a wait cursor. This happens only when the form is
                            // showing.
                            System.Windows.Input.Mouse.OverrideCursor = null;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ DisplaySendMailResult [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on the thread SendReport starts and reads the ID fields and sbNewLogData as they
        /// are when it runs. It finds the local data folder and, if that folder exists, creates the
        /// report file, uploads it zipped with that folder's logs and deletes it again. Any failure
        /// is logged and ends the upload.
        /// </summary>
        private void UploadLogstoE2Drive()
        {
            try
            {
                _ = string.Empty;
                string CommonFolderName = string.Empty;

                string tappLocalFolderPath = string.Empty;
                // to upload the logs to storage drive
                if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    string rpcUserDataFolderPath = RemotePCMainUI.GetInstance.strApplicationDataFolderPath;
                    CommonFolderName = GetLogFolderName(ErrorReportSetupType);
                    // For a regular install the folder is the application data folder plus the
                    // name GetLogFolderName maps from the setup type, ending with a backslash.
                    tappLocalFolderPath = rpcUserDataFolderPath + @"\" + CommonFolderName + @"\";
                }
                else
                {
                    CommonFolderName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");

                    // Available package folder names
                    var packageFolders = new[] { "SelmeRiaCorp.CalvaBex_2387a1vc3cyww", "SelmeRiaCorp.CalvaBex_dv814fccbkvne" };
                    // Store installs use the first package folder that exists. If none exists, the
                    // path stays empty and nothing is uploaded.
                    foreach (var packageFolder in packageFolders)
                    {
                        string storeAppFolder = System.IO.Path.Combine(CommonFolderName, packageFolder);
                        if (Directory.Exists(storeAppFolder))
                        {
                            tappLocalFolderPath = storeAppFolder + @"\";
                            break;
                        }
                    }
                }

                // Nothing is uploaded when no folder was found or the folder does not exist on
                // disk. That case leaves no log entry.
                if (!string.IsNullOrEmpty(tappLocalFolderPath) && Directory.Exists(tappLocalFolderPath))
                {
                    using (AWSUploadLogs obj = new AWSUploadLogs())
                    {
                        // The report file is created, zipped with the logs, uploaded and then
                        // deleted, in that order, all within one upload object.
                        obj.CreateErrorReportFile(sbNewLogData.ToString());
                        // Passes UniqueID, the local folder, the folder path held in Date and
                        // SubFolderPath. GetErrorReportId sets all of these before SendReport
                        // starts this thread.
                        obj.UploadZipLogsToDrive(UniqueID, tappLocalFolderPath, Date, SubFolderPath);
                        // If the upload throws, this delete is skipped. The using block still
                        // disposes the upload object, and the catch logs the exception.
                        obj.DeleteErrorReportFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ UploadLogstoDrive [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Maps the setup type to its local data folder name. Unlisted types, including the
        /// "StoreApp"-prefixed ones, return an empty string.
        /// </summary>
        private string GetLogFolderName(string setuptype)
        {
            string LogFolderUploadName = string.Empty;
            try
            {
                switch (setuptype)
                {
                    case ("FullSuite"):
                        LogFolderUploadName = "RemotePC";
                        break;
                    case ("Viewer"):
                    // Only the bare string "StoreApp" matches here. Prefixed values such as
                    // "StoreAppViewer" match no case and return an empty name.
                    case ("StoreApp"):
                        LogFolderUploadName = "RemotePC Viewer";
                        break;
                    case ("EntHost"):
                    case ("RegularHost"):
                        LogFolderUploadName = "RemotePC Host";
                        break;
                    case ("RDFullSuite"):
                        LogFolderUploadName = "RemoteDesktop Client";
                        break;
                    case ("RDViewer"):
                        LogFolderUploadName = "RemoteDesktop Viewer";
                        break;
                    case ("RDRegularHost"):
                        LogFolderUploadName = "RemoteDesktop Host";
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetLogFolderName : " + ex.ToString());
            }
            return LogFolderUploadName;
        }

        /// <summary>
        /// Returns true only when at least one message was built and handed to the broadcast. An
        /// exception, or having no eligible hosts, returns false.
        /// </summary>
        private bool SendBroadCastMessageForErrorReport()
        {
            try
            {
                List<string> sBrodCastMessages = GetBroadcastMsgForSendErrorReport();

                if (sBrodCastMessages.Count > 0)
                {
                    // Send Error Report Broadcast Message
                    RemotePCMainUI.GetInstance.SendBroadCastMessage(sBrodCastMessages);
                    Log.WriteLogFile("Send Error Report : Error Report Brodcast Message Sent from Suite : ");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Send Error Report : E @ SendBroadCastMessageForErrorReport : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns one serialized JSON message for each active, non-performance connection whose
        /// host passes the version check. A null connection list gives an empty result. Any
        /// exception is swallowed with no log entry, and the messages built so far are returned.
        /// </summary>
        private List<string> GetBroadcastMsgForSendErrorReport()
        {
            List<string> sBrodCastMessages = new List<string>();

            try
            {
                List<ActiveConnectionDetails> nActiveConnectionDetailList = RemotePCMainUI.GetInstance.GetAllDeatilsFrommActiveConnectionList();

                if (nActiveConnectionDetailList != null)
                {

                    foreach (ActiveConnectionDetails ActiveConObjectValues in nActiveConnectionDetailList)
                    {

                        // Only non-performance connections pass, and only to hosts that
                        // VersionCheckForHostSendErrorReport accepts. The message's
                        // sub_folder_path carries Date so the host files its report in the same
                        // folder as this one.
                        if (!ActiveConObjectValues.IsPerformanceConnection &&
                               VersionCheckForHostSendErrorReport(ActiveConObjectValues.HostOS, ActiveConObjectValues.iHostVersion))
                        {
                            string userNameKey = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            string orgPwdKey = ConfigurationIniFile.GetInstance.Read(userNameKey, "AT");

                            OTPErrorReportClassMsgToClass objrpcMessageErrorReport = new OTPErrorReportClassMsgToClass();
                            OTPErrorReportMessageDetails messageErrorReportDetail = new OTPErrorReportMessageDetails();

                            // Each message is addressed to one host machine and user topic. Its
                            // details carry the report type, the host's machine name and this
                            // report's folder path.
                            objrpcMessageErrorReport.message_type = "MESSAGE_TO";
                            objrpcMessageErrorReport.to_machine_id = ActiveConObjectValues.HostMachineId;
                            objrpcMessageErrorReport.to_username = ActiveConObjectValues.UserTopic;
                            messageErrorReportDetail.type = "ErrorReport";
                            messageErrorReportDetail.hostdesc = ActiveConObjectValues.HostMachineName;
                            messageErrorReportDetail.sub_folder_path = Date;
                            objrpcMessageErrorReport.message_details = messageErrorReportDetail;

                            // Serialized with Newtonsoft's JsonConvert, so the JSON field names
                            // follow the message classes' members and any attributes on them.
                            string jsonMsg = JsonConvert.SerializeObject(objrpcMessageErrorReport);
                            sBrodCastMessages.Add(jsonMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return sBrodCastMessages;
        }

        /// <summary>
        /// Accepts only host OS 1 at version 7689 or above. Every other OS value returns false.
        /// </summary>
        private bool VersionCheckForHostSendErrorReport(int HostMachineOS, int HostVersionNumber)
        {
            // For example, OS 1 at version 7689 or 8000 returns true, OS 1 at 7688 returns false,
            // and OS 2 at any version returns false.
            if (HostMachineOS == 1)
            {
                if (HostVersionNumber >= 7689)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #endregion
    }
}
