/*
 * Builds the user-facing results of group changes, feedback submission and tab-label clicks for
 * the main window. A group change code read together with names stored in the ini file becomes a
 * toast message. A prepared form body in m_fullData is posted over HTTPS, and the outcome goes
 * back to SentMailResult on the UI thread. Helpers read the tail of log and settings files into
 * strings for a feedback report, with settings text passed through an encryption call. The label
 * handlers switch which grids are visible according to login state in the ini file. The
 * performance label closes, launches or keeps retrying an external viewer process, using a timer,
 * a retry counter and a thread field that live elsewhere in the class.
 */
namespace ObriTo
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Security;
    using System.Net.WebSockets;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceProcess;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ObriTo.Properties;
    using MouseButtons = System.Windows.Forms.MouseButtons;
    using MouseButtonState = System.Windows.Input.MouseButtonState;
    using static Microsoft.Win32.Registry;

    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region Group_Creation_Relating_to_Host_Updation
        /// <summary>
        /// Turns a result code into a toast. The code is "1" for the create-message string, "2" for
        /// rename and "3" for the deleted string. The group names are read from the "Group Name"
        /// ini section, not from the oldGroupName argument, which is overwritten. Those ini keys
        /// are deleted once consumed.
        /// </summary>
        public void ShowGroupCreateToastMessage(string result, string groupName, string oldGroupName)
        {
            // A null or empty result skips everything, including the "New Group" write below.
            if (!string.IsNullOrEmpty(result))
            {
                // The ini reads and message building run on a throwaway background thread. Only
                // the final display is marshalled back to the dispatcher.
                new Thread(() =>
                {
                    string newGroupName = string.Empty;
                    string originalOldGroupName = string.Empty;
                    string originalNewGroupName = string.Empty;
                    string strShowMsg = string.Empty;
                    string ToolTip = string.Empty;
                    // Any code other than "1", "2" or "3" leaves strShowMsg empty, so nothing is
                    // displayed.
                    switch (result)
                    {
                        case "1":
                            // Stored names are URL-encoded in the ini file, so they are decoded
                            // before display.
                            oldGroupName = ini.Read("Old Group Name", "Group Name");
                            oldGroupName = System.Web.HttpUtility.UrlDecode(oldGroupName);
                            // For code "1", both strings are only built inside this test. An empty
                            // stored name therefore shows no toast.
                            if (!string.IsNullOrEmpty(oldGroupName))
                            {
                                originalOldGroupName = oldGroupName;
                                string strCultureInfo = string.Empty;
                                strCultureInfo = ini.Read("CultureInfo", "General Settings");
                                if (!string.IsNullOrEmpty(strCultureInfo))
                                {
                                    // Short names are kept only when a culture is stored and it is
                                    // not en-us, compared without case. For example, "Engineering
                                    // Team" (16 characters) becomes "Enginee..." because the first
                                    // 7 characters are kept. A blank CultureInfo value leaves the
                                    // name whole.
                                    if (strCultureInfo.ToLower() != "en-us")
                                    {
                                        if (oldGroupName.Length > 10)
                                        {
                                            oldGroupName = oldGroupName.Substring(0, 7) + "...";
                                        }
                                    }
                                }
                                // The tooltip uses the untruncated name so the full text is still
                                // reachable when the toast shows a shortened one.
                                ToolTip = strings.Strings_Group + originalOldGroupName + " " + strings.Strings_GroupCreate + ".";
                                strShowMsg = strings.Strings_Group + oldGroupName + " " + strings.Strings_GroupCreate + ".";

                            }
                            // The key is removed after use, so a second call with the same code
                            // finds no name.
                            ini.DeleteKey("Old Group Name", "Group Name");
                            break;

                        // Rename needs both names. The new name is only read once the old one is
                        // found, and it is shortened under the same culture and length rule.
                        case "2":
                            oldGroupName = ini.Read("Old Group Name", "Group Name");
                            oldGroupName = System.Web.HttpUtility.UrlDecode(oldGroupName);
                            if (!string.IsNullOrEmpty(oldGroupName))
                            {
                                originalOldGroupName = oldGroupName;
                                string strCultureInfo = string.Empty;
                                strCultureInfo = ini.Read("CultureInfo", "General Settings");
                                if (!string.IsNullOrEmpty(strCultureInfo))
                                {
                                    if (strCultureInfo.ToLower() != "en-us")
                                    {
                                        if (oldGroupName.Length > 10)
                                        {
                                            oldGroupName = oldGroupName.Substring(0, 7) + "...";
                                        }
                                    }
                                }
                                // The new name is truncated independently: "Quality Assurance"
                                // becomes "Quality...", while a 10-character name stays as it is.
                                newGroupName = ini.Read("New Group Name", "Group Name");
                                newGroupName = System.Web.HttpUtility.UrlDecode(newGroupName);
                                if (!string.IsNullOrEmpty(newGroupName))
                                {
                                    originalNewGroupName = newGroupName;
                                    if (!string.IsNullOrEmpty(strCultureInfo))
                                    {
                                        if (strCultureInfo.ToLower() != "en-us")
                                        {
                                            if (newGroupName.Length > 10)
                                            {
                                                newGroupName = newGroupName.Substring(0, 7) + "...";
                                            }
                                        }
                                    }
                                }
                            }
                            // These two lines sit outside the name checks. A rename toast is
                            // therefore shown even when the stored names are empty, with only the
                            // fixed strings filled in.
                            ToolTip = strings.Strings_Group + originalOldGroupName + strings.Strings_GroupRename + originalNewGroupName + ".";
                            strShowMsg = strings.Strings_Group + oldGroupName + " " + strings.Strings_GroupRename + " " + newGroupName + ".";
                            // Both keys are cleared so that a stale new name cannot pair with a
                            // later rename.
                            ini.DeleteKey("Old Group Name", "Group Name");
                            ini.DeleteKey("New Group Name", "Group Name");
                            break;

                        // Delete follows the same read, decode and truncate path as create. Here,
                        // though, the message is built after the name check, so it is shown even
                        // with an empty name.
                        case "3":
                            oldGroupName = ini.Read("Old Group Name", "Group Name");
                            oldGroupName = System.Web.HttpUtility.UrlDecode(oldGroupName);
                            if (!string.IsNullOrEmpty(oldGroupName))
                            {
                                originalOldGroupName = oldGroupName;
                                string strCultureInfo = string.Empty;
                                strCultureInfo = ini.Read("CultureInfo", "General Settings");
                                if (!string.IsNullOrEmpty(strCultureInfo))
                                {
                                    if (strCultureInfo.ToLower() != "en-us")
                                    {
                                        if (oldGroupName.Length > 10)
                                        {
                                            oldGroupName = oldGroupName.Substring(0, 7) + "...";
                                        }
                                    }
                                }

                            }
                            ToolTip = strings.Strings_Group + originalOldGroupName + strings.String_HasBeenDeleted + ".";
                            strShowMsg = strings.Strings_Group + oldGroupName + strings.String_HasBeenDeleted + ".";
                            ini.DeleteKey("Old Group Name", "Group Name");
                            break;
                    }
                    // Display happens on the UI thread because DisplayFeedbackResult touches
                    // window controls. Invoke blocks this worker until the toast has been handed
                    // over.
                    if (!string.IsNullOrEmpty(strShowMsg))
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                            delegate ()
                            {
                                DisplayFeedbackResult(strShowMsg, false, ToolTip);
                            }));
                    }
                }).Start();
                // Runs on the calling thread right after Start. It is not ordered with the
                // worker's ini reads, but it touches a different section and key.
                ini.Write("New Group", groupName, "General Settings");
            }
        }
        #endregion
        /// <summary>
        /// Posts m_fullData to the notification endpoint and reports success or failure to
        /// SentMailResult through the dispatcher. The whole body runs synchronously, because
        /// nothing inside is awaited.
        /// </summary>
        private async void SendMailThread()
        {

            // The delegate is bound once so that every exit path reports through the same
            // callback.
            OnSentMail onSentMail = SentMailResult;

            // ServicePointManager settings are process-wide. Forcing TLS 1.2 here also affects
            // every other HttpWebRequest the process makes afterwards.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The replacement callback is also process-wide. It accepts a server certificate only
            // when the platform reports no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) =>
            {
                return d == SslPolicyErrors.None;
            };
            try
            {
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create("https://notify.example/cgi-bin/Notify_unicode");
                if (myHttpWebRequest != null)
                {
                    myHttpWebRequest.Method = "POST";
                    // ContentLength equals the string length because ASCII encoding, used below,
                    // produces exactly one byte per character. Non-ASCII characters become single
                    // '?' bytes, so the count still matches.
                    myHttpWebRequest.ContentLength = m_fullData.Length;
                    myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    myHttpWebRequest.UserAgent = AGENT + App.Version;

                    Stream streamToWriteOn = myHttpWebRequest.GetRequestStream();
                    // The body must already be form-urlencoded text. It is sent as ASCII, matching
                    // the content type above.
                    byte[] byteArrayToMail = Encoding.ASCII.GetBytes(m_fullData);
                    streamToWriteOn.Write(byteArrayToMail, 0, byteArrayToMail.Length);
                    streamToWriteOn.Close();
                    // HttpWebRequest.GetResponse throws WebException for error status codes. Those
                    // cases reach the catch block, not the else branch below.
                    using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse())
                    {
                        // Only an exact 200 counts as delivered. Any other status that does not
                        // throw is reported as failure.
                        if (myHttpWebResponse != null && myHttpWebResponse.StatusCode == HttpStatusCode.OK)
                        {
                            string returnCode = myHttpWebResponse.StatusDescription;
                            StreamReader httpWebStreamReader = new StreamReader(myHttpWebResponse.GetResponseStream());
                            string resultMail = httpWebStreamReader.ReadToEnd();
                            myHttpWebResponse.Close();
                            httpWebStreamReader.Close();
                            // The response text is read and closed but not inspected. Success
                            // depends on the status code alone.
                            this.Dispatcher.Invoke(onSentMail, true);
                        }
                        else
                        {
                            this.Dispatcher.Invoke(onSentMail, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, whether name resolution, TLS, timeout or an HTTP error status, is
                // reported as a failed send rather than propagated.
                this.Dispatcher.Invoke(onSentMail, false);
            }
        }
        /// <summary>
        /// Same request and reporting path as SendMailThread, except that SecurityProtocol is not
        /// forced. It uses whatever protocol setting the process currently has.
        /// </summary>
        private void SendMailThread_40()
        {
            // Register the result callback with the UI Thread

            OnSentMail onSentMail = SentMailResult;

            // This also replaces the process-wide certificate callback, with the same no-errors
            // rule.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) =>
            {
                return d == SslPolicyErrors.None;
            };
            try
            {
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create("https://notify.example/cgi-bin/Notify_unicode");
                if (myHttpWebRequest != null)
                {
                    myHttpWebRequest.Method = "POST";
                    myHttpWebRequest.ContentLength = m_fullData.Length;
                    myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    myHttpWebRequest.UserAgent = AGENT + App.Version;

                    Stream streamToWriteOn = myHttpWebRequest.GetRequestStream();
                    byte[] byteArrayToMail = Encoding.ASCII.GetBytes(m_fullData);
                    streamToWriteOn.Write(byteArrayToMail, 0, byteArrayToMail.Length);
                    streamToWriteOn.Close();
                    using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse())
                    {
                        if (myHttpWebResponse != null && myHttpWebResponse.StatusCode == HttpStatusCode.OK)
                        {
                            string returnCode = myHttpWebResponse.StatusDescription;
                            StreamReader httpWebStreamReader = new StreamReader(myHttpWebResponse.GetResponseStream());
                            string resultMail = httpWebStreamReader.ReadToEnd();
                            myHttpWebResponse.Close();
                            httpWebStreamReader.Close();
                            this.Dispatcher.Invoke(onSentMail, true);
                        }
                        else
                        {
                            this.Dispatcher.Invoke(onSentMail, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(onSentMail, false);
            }
        }

        /// <summary>
        /// Reads the tail of a log file under App.dataPath into logsData, starting at a line
        /// boundary. The default window is 20 KB. On any failure, such as a missing file or a
        /// locked path, logsData becomes empty and the error is written to the suite log.
        /// </summary>
        private void FetchSuiteLogs(ref string logsData, string fileName, int readLenInKB = 20)
        {
            String strLogFile = App.dataPath + fileName;
            // The service log and any file whose name contains the viewer text get a 40 KB window
            // instead of the caller's value.
            if (fileName == "RemotePCService.txt" || fileName.Contains("RemotePCViewer"))
            {
                readLenInKB = 40;
            }
            try
            {
                FileStream fs = new FileStream(strLogFile, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                if (fs != null)
                {
                    // FileShare.ReadWrite above allows reading while the logging process still has
                    // the file open for writing.
                    long lLength = fs.Length;
                    long lReadOffset = 0;

                    /* Adjust the fsLen and read Offset accordingly so that the last 20KB(10KB)can be processed 
                       in the logs file which could be adjusted to the below value to increase the size */
                    int readLogLenInKB = readLenInKB * 1024;
                    // Files no larger than the window are read whole from offset 0. For example, a
                    // 10,000-byte file with a 20 KB (20,480-byte) window skips this block.
                    if ((lLength - readLogLenInKB) > 0)
                    {
                        lReadOffset = (int)(lLength - readLogLenInKB);
                        // The seek distance is the same readLenInKB * 1024 bytes. The value from
                        // the line above is replaced by the Seek result below.
                        fs.Seek(-(readLenInKB * 1024), SeekOrigin.End);
                        // Walks backward from the window start, one byte per loop, until it
                        // reaches a carriage return or line feed. ReadByte moves the position
                        // forward, and each Seek(-1) undoes that, so the walk stays on the byte
                        // just tested. The returned text therefore starts on a whole line and can
                        // be slightly longer than the window.
                        char c = Convert.ToChar(fs.ReadByte());
                        while (c != '\n' && c != '\r')
                        {
                            fs.Seek(-1, SeekOrigin.Current);
                            c = Convert.ToChar(fs.ReadByte());
                            fs.Seek(-1, SeekOrigin.Current);
                        }
                        // After the loop the position sits on the line break, so stepping one byte
                        // forward gives the first byte of the next line. For example, with a
                        // 50,000-byte file, the window starts at 29,520. If a break is found at
                        // 29,500, the offset becomes 29,501 and 24,499 bytes are read.
                        lReadOffset = fs.Seek(1, SeekOrigin.Current);
                    }
                    // The buffer covers everything from the chosen offset to the end of the file,
                    // as measured when it was opened.
                    byte[] pBuffer = new byte[lLength - lReadOffset];
                    if (pBuffer != null)
                    {
                        int iBytesToRead = (int)(lLength - lReadOffset);
                        fs.Read(pBuffer, 0, iBytesToRead);
                        // Bytes are decoded as UTF-8. A multi-byte character split at the start is
                        // avoided because reading begins just after a line break.
                        logsData = Encoding.UTF8.GetString(pBuffer);
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                // On failure, callers get an empty string instead of partial text.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching log file for feedback: " + e.Message);
            }

        }

        /// <summary>
        /// Same tail-at-line-boundary read as FetchSuiteLogs, but from the 32-bit system folder and
        /// with a 30 KB default. No file names get a larger window here.
        /// </summary>
        private void FetchSystemServiceLog(ref string logsData, string fileName, int readLenInKB = 30)
        {

            try
            {
                // SpecialFolder.SystemX86 resolves to the 32-bit system directory. The file name
                // is joined with a backslash.
                FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\" + fileName, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                if (fs != null)
                {
                    long lLength = fs.Length;
                    long lReadOffset = 0;

                    /* Adjust the fsLen and read Offset accordingly so that the last 20KB can be processed 
                       in the logs file which could be adjusted to the below value to increase the size */
                    int readLogLenInKB = readLenInKB * 1024;
                    // The size check, backward walk to a line break and final read follow the same
                    // steps and numbers as in FetchSuiteLogs.
                    if ((lLength - readLogLenInKB) > 0)
                    {
                        lReadOffset = (int)(lLength - readLogLenInKB);
                        fs.Seek(-(readLenInKB * 1024), SeekOrigin.End);
                        char c = Convert.ToChar(fs.ReadByte());
                        while (c != '\n' && c != '\r')
                        {
                            fs.Seek(-1, SeekOrigin.Current);
                            c = Convert.ToChar(fs.ReadByte());
                            fs.Seek(-1, SeekOrigin.Current);
                        }
                        lReadOffset = fs.Seek(1, SeekOrigin.Current);
                    }
                    byte[] pBuffer = new byte[lLength - lReadOffset];
                    if (pBuffer != null)
                    {
                        int iBytesToRead = (int)(lLength - lReadOffset);
                        fs.Read(pBuffer, 0, iBytesToRead);
                        logsData = Encoding.UTF8.GetString(pBuffer);
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                // Failure leaves an empty string and a log entry, as with the suite logs.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching system log file for feedback: " + e.Message);
            }
        }

        /// <summary>
        /// Collects settings files from the common application data folders, passes each file's
        /// text through RPCRegitryAPIs.AesHostKeyEncrypt, and labels each result. The output is one
        /// labelled line per file: host, proxy and viewer when the product name matches, and only
        /// the viewer otherwise.
        /// </summary>
        private void FetchCodecJsonFile(ref string logsData, int readLenInKB = 30)
        {
            try
            {
                string Settings_Codecpath = string.Empty;
                string commonAppData = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string rpcCommonDataDir = commonAppData + "\\RemotePC Performance Host\\";
                string Settings_Codecpath_Host = rpcCommonDataDir + "settings.json";
                string ProxySettingPath = rpcCommonDataDir + "proxySettings.json";
                string PVSettings_Codecpath = commonAppData + "\\RemotePC Performance Viewer\\" + "settings.json";

                // Only a matching App.ProductName includes the host and proxy settings. Any other
                // product reports the viewer settings alone.
                if ("RemotePC" == App.ProductName)
                {
                    String data = String.Empty;
                    // ReadEntireFile has no catch of its own. If any one of these files is
                    // missing, the exception lands in the catch below and discards everything
                    // already gathered.
                    data = RPCRegitryAPIs.AesHostKeyEncrypt(ReadEntireFile(readLenInKB, Settings_Codecpath_Host));
                    logsData = "H_settings : " + data + Environment.NewLine;

                    data = string.Empty;
                    data = string.Empty;
                    data = RPCRegitryAPIs.AesHostKeyEncrypt(ReadEntireFile(readLenInKB, ProxySettingPath));
                    logsData = logsData + $"P_Settings : " + data;

                    // The viewer settings come last and are followed by a newline, so the block
                    // ends on a line break.
                    data = RPCRegitryAPIs.AesHostKeyEncrypt(ReadEntireFile(readLenInKB, PVSettings_Codecpath));
                    logsData = logsData + Environment.NewLine + "V_settings : " + data + Environment.NewLine;
                }
                else
                {

                    // The viewer-only branch produces a single labelled line in the same format.
                    string data = RPCRegitryAPIs.AesHostKeyEncrypt(ReadEntireFile(readLenInKB, PVSettings_Codecpath));
                    logsData = "V_settings : " + data + Environment.NewLine;
                }
            }
            catch (Exception e)
            {
                // Any read or encryption failure leaves logsData empty, not partly filled.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching system log file for feedback: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the text of a file, or its last readLenInKB KB starting at a line boundary,
        /// using the same backward walk as the log readers. Unlike them it does not catch errors.
        /// Open, seek and read exceptions go to the caller.
        /// </summary>
        private string ReadEntireFile(int readLenInKB, string Settings_Codecpath)
        {
            string data = string.Empty;
            // The path must already be complete. Nothing is prefixed here.
            FileStream fs = new FileStream(Settings_Codecpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (fs != null)
            {
                long lLength = fs.Length;
                long lReadOffset = 0;
                int readLogLenInKB = readLenInKB * 1024;
                // Despite the method's name, files larger than the window are cut to their tail.
                // For example, with 30 KB (30,720 bytes) and a 40,000-byte file, reading starts at
                // the first line after offset 9,280.
                if ((lLength - readLogLenInKB) > 0)
                {
                    lReadOffset = (int)(lLength - readLogLenInKB);
                    fs.Seek(-(readLenInKB * 1024), SeekOrigin.End);
                    char c = Convert.ToChar(fs.ReadByte());
                    while (c != '\n' && c != '\r')
                    {
                        fs.Seek(-1, SeekOrigin.Current);
                        c = Convert.ToChar(fs.ReadByte());
                        fs.Seek(-1, SeekOrigin.Current);
                    }
                    lReadOffset = fs.Seek(1, SeekOrigin.Current);
                }
                // For small files the offset stays 0, so the whole file is returned.
                byte[] pBuffer = new byte[lLength - lReadOffset];
                if (pBuffer != null)
                {
                    int iBytesToRead = (int)(lLength - lReadOffset);
                    fs.Read(pBuffer, 0, iBytesToRead);
                    data = Encoding.UTF8.GetString(pBuffer);
                }
                fs.Close();
            }
            // An empty string is returned only for an empty file. Failures throw instead.
            return data;
        }

        /// <summary>
        /// A thin wrapper with no catch. A missing or unreadable file throws to the caller instead
        /// of producing an empty string.
        /// </summary>
        private void FetchCodecLogFiles(ref string logsData, string filePath, int readLenInKB = 30)
        {
            logsData = ReadEntireFile(readLenInKB, filePath);
        }
        /// <summary>
        /// Joins the tails of the performance component logs into one report. Each log is wrapped
        /// in start and end banner lines, so a reader can tell where one log stops and the next
        /// begins.
        /// </summary>
        private void FetchCodecLogFile(ref string logsData, int readLenInKB = 30)
        {

            try
            {

                string logData = string.Empty;
                string commonAppData = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string rpcCommonDataDir = commonAppData + "\\RemotePC Performance Host\\Logs\\";
                string Settings_Codecpath_Host = rpcCommonDataDir + "RPCPerformanceService.log";
                string Settings_Codecpath_Installer = rpcCommonDataDir + "PluginInstaller.log";
                string Settings_Codecpath_Update = rpcCommonDataDir + "PerformanceSetup.log";

                string PVSettings_Codecpath = commonAppData + "\\RemotePC Performance Viewer\\Logs\\" + "RPCPerfViewer.log";

                // With a matching product name, four logs are gathered in a fixed order: service,
                // plugin installer, setup and viewer. Otherwise only the viewer log is gathered.
                if ("RemotePC" == App.ProductName)
                {
                    // Each block is banner, newline, file tail, newline, end banner. Later blocks
                    // are preceded by another newline, so banners always start on their own line.
                    logData = "***************** RPCPerformanceService Log Start*****************";
                    logsData = logData + Environment.NewLine + ReadEntireFile(readLenInKB, Settings_Codecpath_Host) + Environment.NewLine;
                    logsData = logsData + "***************** RPCPerformanceService Log End*****************";

                    logData = string.Empty;
                    logData = "***************** PluginInstaller Log Start*****************";
                    logsData = logsData + Environment.NewLine + logData + Environment.NewLine + ReadEntireFile(readLenInKB, Settings_Codecpath_Installer) + Environment.NewLine;
                    logsData = logsData + "***************** PluginInstaller Log End*****************";

                    logData = string.Empty;
                    logData = "***************** PerformanceSetup Log Start*****************";
                    logsData = logsData + Environment.NewLine + logData + Environment.NewLine + ReadEntireFile(readLenInKB, Settings_Codecpath_Update) + Environment.NewLine;
                    logsData = logsData + "***************** PerformanceSetup Log End*****************";

                    logData = string.Empty;
                    logData = "***************** RPCPerfViewer Log Start*****************";
                    logsData = logsData + Environment.NewLine + logData + Environment.NewLine + ReadEntireFile(readLenInKB, PVSettings_Codecpath) + Environment.NewLine;
                    logsData = logsData + "***************** RPCPerfViewer Log End*****************";

                }
                else
                {
                    // The viewer-only branch has the same banner layout as the last block of the
                    // full report.
                    logData = string.Empty;
                    logData = "***************** RPCPerfViewer Log Start*****************";
                    logsData = logData + Environment.NewLine + ReadEntireFile(readLenInKB, PVSettings_Codecpath) + Environment.NewLine;
                    logsData = logsData + "***************** RPCPerfViewer Log End*****************";
                }
            }
            catch (Exception e)
            {
                // A failure on any one file, such as a missing installer log, empties the whole
                // report. The earlier logs are not kept.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching system log file for feedback: " + e.Message);
            }
        }

        #region On LoginLabel_MouseDown
        /// <summary>
        /// Opens the login pane when the user is not already signed in, judged by the "Login" key
        /// under "DesktopIconClick". When signed in, it only closes the user suggestion list.
        /// </summary>
        private void LoginLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CollapseUserIntellisense();
                // Any value other than the exact string "true", including an empty one, counts as
                // signed out.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    // bSSOLogin chooses between the single sign-on grid and the ordinary username
                    // and password grid. Exactly one of them is shown.
                    if (bSSOLogin)
                    {
                        LoginGrid.Visibility = Visibility.Collapsed;
                        SSOLoginGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LoginGrid.Visibility = Visibility.Visible;
                        SSOLoginGrid.Visibility = Visibility.Collapsed;

                    }
                    // Widening the always-on grid to three columns makes room next to the visible
                    // sign-up grid.
                    AlwaysOnRPCGrid.SetValue(Grid.ColumnSpanProperty, 3);
                    SignUpNowGrid.Visibility = Visibility.Visible;


                    // Every other content pane is collapsed so that only the login pane and the
                    // sign-up bar remain.
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                    AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                    ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                    PreferenceGrid.Visibility = Visibility.Collapsed;
                    FeedbackGrid.Visibility = Visibility.Collapsed;
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    // SignUpNowGrid was made visible a few lines above, so this test takes the
                    // else branch. The list then gets a 34-unit bottom margin that keeps it clear
                    // of the sign-up bar.
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                    // Focus goes to the username box, even in single sign-on mode, where its grid
                    // is collapsed.
                    username.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ LoginLabel_MouseDown " + ex.Message);
            }
        }
        #endregion On LoginLabel_MouseDown

        #region InstantLabel_MouseDown
        /// <summary>
        /// Shows the instant access pane and arranges the labels and bars for the current login
        /// state. If the service is started for an instant access type but no session is showing
        /// yet, it starts a session by calling the instant access button handler.
        /// </summary>
        private void InstantLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            // Pending rename entries are discarded whenever the user moves to this tab.
            TobeRenamedList.Clear();
            ComputersLoadGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Visible;
            // The access ID title is shortened only when it is longer than 11 characters. A
            // 12-character title becomes its first 10 characters plus "...", so it ends up 13
            // characters long. Titles of up to 11 characters are left as they are.
            if (AccessIDTitle.Content.ToString().Length > 11)
            {
                AccessIDTitle.Content = AccessIDTitle.Content.ToString().Substring(0, 10) + "...";
            }
            else
            {
                AccessIDTitle.Content = AccessIDTitle.Content ;
            }
            BlankHostScreenLabel.ToolTip = strings.String_InstallMonitorDriverInprogress;
            // The signed-in state hides the login label and the sign-up bar. The signed-out state
            // does the reverse, and it also closes the trusted-device prompt if that prompt is
            // open.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;

                // Only users and super admins can see a trial or configure bar. The bar's type
                // depends on the product name and on the service state below.
                if (App.IsUser || App.IsSuperAdmin)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }

                    // ServiceType "2" or "3" with ServiceStarted "1" replaces the configure bar
                    // with the trial bar variant that has no configure option.
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid17");
                    }

                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {

                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                // The trusted prompt is closed only when visible, so that CollapseTrustedPrompt
                // runs only when it has something to hide.
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    CollapseTrustedPrompt();
                }
            }

            LoginGrid.Visibility = Visibility.Collapsed;
            SSOLoginGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed; ;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            // The margin is reset to zero only when no bottom bar is showing and the list grid is
            // hidden. Otherwise the current margin stays. Any visible bar forces the 34-unit
            // margin.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                if (ListGrid.Visibility != Visibility.Visible)
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            else
            {
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
            }

            // ServiceType "1" or "3" allows instant access. If ServiceStarted is not "1", or the
            // type does not allow it, only the refresh button is offered.
            if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // Both the session ID and the host key must be non-blank for a session to
                    // count as running. A half-filled pair starts a new session.
                    if (!string.IsNullOrEmpty(sessionIDBox.Text.Trim()) && !string.IsNullOrEmpty(sessionHostKeyBox.Text.Trim()))
                    {
                        //Instant Access is already running. 
                    }
                    else
                    {
                        EndSessionBtn.Visibility = Visibility.Visible;
                        RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
                        // Passing null sender and event arguments works only while
                        // instantAccessButton_Click ignores both.
                        instantAccessButton_Click(null, null);
                    }
                }
                else
                {
                    RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                    EndSessionBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                EndSessionBtn.Visibility = Visibility.Collapsed;
            }
            // Keyboard focus goes to whichever of the two buttons the branches above left visible.
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                RefreshInstantAccessBtn.Focus();
            }
            else if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                EndSessionBtn.Focus();
            }
        }
        #endregion InstantLabel_MouseDown

        #region On Click to launch RPC Performance Viewer
        /// <summary>
        /// Handles the performance label. First it decides whether the viewer may be opened. Then
        /// it either shows the upgrade dialog, closes a running viewer, or starts the viewer, first
        /// triggering settings updates when the viewer's settings file is missing. The sender and
        /// event arguments are never read, which is what allows the double-click handler to pass
        /// nulls.
        /// </summary>
        public void RPCPerformanceLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string strUsername = ini.Read("Username", "DesktopIconClick");
            bool ll = false;
            // With a matching product name, access is granted only to sub-admins and sub-users, or
            // when "DisableConfigurePromptWindow" is "1" in the section named after the signed-in
            // user. For any other product, access is always granted.
            if ("RemotePC" == App.ProductName)
            {
                if (App.IsSubAdmin || App.IsSubUser)
                {
                    ll = true;
                }
                else if (ini.Read("DisableConfigurePromptWindow", strUsername) == "1")
                {
                    ll = true;
                }
            }
            else
            {
                ll = true;
            }

            // When access is not granted, the click does nothing at all.
            if (ll)
            {

                string accStatus = string.Empty;
                accStatus = ini.Read("AccountStatus", "General Settings");
                string strFreeTrialDays = string.Empty;
                strFreeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Account status "S", or a free-trial day count of exactly "0" for the signed-in
                // user, blocks launching and offers an upgrade instead.
                if (accStatus == "S" || strFreeTrialDays == "0")
                {
                    this.Cursor = Cursors.Arrow;
                    // bPopupOpned prevents a second modal dialog from stacking on one that is
                    // already open.
                    if (bPopupOpned == false)
                    {
                        UpgradeBox upgradeBox = new UpgradeBox(this)
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        // The main window is dimmed while the modal dialog is open. ShowDialog
                        // blocks until the dialog closes, and then full opacity is restored.
                        this.Opacity = 0.3;
                        upgradeBox.ShowDialog();
                        upgradeBox.Opacity = 1.0;
                        this.Opacity = 1.0;
                    }
                }
                else
                {
                    Stopwatch swTimetaken = new Stopwatch();
                    bool PerfomanceViewerAlive = false;
                    try
                    {
                        // During automatic login, the check for a running viewer is skipped. Any
                        // running instance is then left alone, and a new launch goes ahead.
                        if (!bAutoLogin)
                        {
                            swTimetaken.Start();
                            // CloseMainWindow only asks each viewer to close. Finding any instance
                            // is enough to treat this click as "close", and the time spent is
                            // logged.
                            var processes = Process.GetProcessesByName("RPCPerfViewer");
                            foreach (var process in processes)
                            {
                                process.CloseMainWindow();
                                PerfomanceViewerAlive = true;
                            }
                            swTimetaken.Stop();
                            RPCSuiteLog.WriteLogFile("Time taken : " + swTimetaken.Elapsed + " ,PerfViewerKilled :" + PerfomanceViewerAlive);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // When a viewer was running, the click only closes it. Nothing is launched.
                    if (PerfomanceViewerAlive)
                    {
                        return;
                    }
                    else if (!File.Exists(Settings_PVCodecpath))
                    {
                        // A missing viewer settings file means the settings must be produced
                        // first. The update thread is restarted, and a settings update thread and
                        // the launcher run alongside it.
                        try
                        {
                            // Only one CodecPnoAutoUpdate thread is kept. A live one is aborted
                            // before it is replaced.
                            if (CodecPnoThread != null && CodecPnoThread.IsAlive)
                            {
                                CodecPnoThread.Abort();
                            }

                            CodecPnoThread = new Thread(CodecPnoAutoUpdate);
                            CodecPnoThread.SetApartmentState(ApartmentState.STA);
                            CodecPnoThread.Start();

                            Thread CodecJSONthread = new Thread(UpdateCodecPerformanceForAutoUpdate);
                            CodecJSONthread.SetApartmentState(ApartmentState.STA);
                            CodecJSONthread.Start();

                            Thread lunchjsonviewer = new Thread(LaunchRPCPerfViewerFromButton);
                            lunchjsonviewer.SetApartmentState(ApartmentState.STA);
                            lunchjsonviewer.Start();
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("exception while RPCPerformanceLabel_MouseDown - AutoUpdateCase [" + ex.ToString() + "]");
                        }
                        // Returning here keeps the launch-switch write below from happening in the
                        // missing-settings path.
                        return;
                    }
                    else
                    {
                        // With settings present, the launch switch is set to "1" in the ini file
                        // before the launcher starts.
                        ini.Write("CodecViewerLaunchSwitch", "1", "General Settings");
                        Thread lunchjsonviewer = new Thread(LaunchRPCPerfViewerFromButton);
                        lunchjsonviewer.SetApartmentState(ApartmentState.STA);
                        lunchjsonviewer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Launches the viewer docked to the right edge of this window. If the viewer executable is
        /// not installed yet, it starts a timer that retries through LaunchPerformanceViewer every
        /// 5 seconds. The body runs through Dispatcher.Invoke because it reads window geometry and
        /// creates a DispatcherTimer. The calling thread only waits for that work.
        /// </summary>
        private void LaunchRPCPerfViewerFromButton()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {

                if (File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"))
                {
                    IniFile ini = new IniFile("RPCSettings.ini");
                    _ = ini.Read("Login", "DesktopIconClick") == "true";
                    var top = this.Top;
                    // The viewer is placed 10 units inside this window's right edge, at the same
                    // top. For example, Left 100 and Width 400 give xPos=490.
                    var left = this.Left + this.Width - 10;

                    var cmdLine = "integrationMode=true" + " " + "xPos=" + left.ToString() + " " + "yPos=" + top.ToString();
                    RPCSuiteLog.WriteLogFile("cmdLine [" + cmdLine + "]");
                    // The positions are compared through their text form. When either one is NaN,
                    // nothing is launched, and only a log entry is written.
                    if (left.ToString() != "NaN" && top.ToString() != "NaN")
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RPCPerfViewer exe path [" + App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe]");
                            Process.Start(new ProcessStartInfo(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", cmdLine));
                            RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH set to null ,RPCPerformanceLabel_MouseDown");
                            try
                            {
                                // A successful launch stops any pending retry timer and resets the
                                // retry count, so that LaunchPerformanceViewer does not start a
                                // second viewer.
                                if (PerformanceViewerTimer != null)
                                {
                                    PerformanceViewerTimer.Stop();
                                    PerformanceViewerTimer = null;
                                    RetryCounterForPerformanceViewer = 0;
                                }
                            }
                            catch (Exception er)
                            {
                                RPCSuiteLog.WriteLogFile($"Exception @ while stopping PerformanceViewerTimer [{er.ToString()}]");
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile($"Exception @ RPCPerformanceLabel_MouseDown [{ex.ToString()}]");
                        }
                    }
                    else { RPCSuiteLog.WriteLogFile($"Positions are NAN, so not launching Performance Viewer"); }
                }
                else
                {

                    RPCSuiteLog.WriteLogFile(" Started PerformanceViewerTimer");
                    try
                    {
                        // A timer is created only when none exists, so repeated clicks while the
                        // executable is missing do not stack timers or handlers.
                        if (PerformanceViewerTimer == null)
                        {
                            PerformanceViewerTimer = new DispatcherTimer();
                            // Retries every 5 seconds until the success path above or other class
                            // code stops and clears the timer.
                            PerformanceViewerTimer.Interval = TimeSpan.FromSeconds(5);
                            PerformanceViewerTimer.Tick += LaunchPerformanceViewer;
                            PerformanceViewerTimer.Start();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }));
        }

        /// <summary>
        /// A left-button double click is routed to the single-click handler. Other buttons are
        /// ignored.
        /// </summary>
        private void RPCPerformanceLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click is usually preceded by a MouseDown, so a running viewer may be closed
            // by the first click and reopened by the second.
            if (e.ChangedButton == MouseButton.Left)
            {
                RPCPerformanceLabel_MouseDown(null, null);
            }
        }
        #endregion

    }
}
