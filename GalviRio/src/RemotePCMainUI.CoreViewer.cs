/*
 * Builds the command line for the separate CoreViewer process, starts that process and keeps a
 * list of the running viewer sessions. GetCommandLineParameters joins space-separated, mostly
 * Base64-encoded arguments, with GetEncrHostKey choosing how the host key is encoded.
 * LaunchCoreViewer finds the executable through GetCoreViewerLaunchPath and GetRPCCoreviewerPath,
 * and falls back to ImpersonationUtils when a direct start throws. Session entries live in
 * ActiveConnectionDetailsList; the public and wrapper accessors lock
 * _lockActiveSessionDetailsObject, and the RemoveSessionDetailsItems helpers rely on their callers
 * to hold that lock. CoreViewerProcess_Exited turns a process exit into a queued pipe message, and
 * AutoSessionRecording trims old recordings on a worker thread.
 */
using GalviRio.CommonClasses;
using GalviRio.Launch;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window
    {
        /// <summary>
        /// Builds the argument string that LaunchCoreViewer passes to the viewer. Arguments are
        /// read by position, so the order of the Add calls is the format. Optional entries (the OS
        /// version, the Windows user name and password, and the unicode marker) are only appended
        /// when their condition holds, which changes the total count and where the later ones sit.
        /// </summary>
        private string GetCommandLineParameters(string hostMachineID, string hostDesc, string machineOS, string hostVersion, int iHostVersion, string hostOSVersion, string hostUserTopic, string hostKey, string hostWinUserName, string hostWinPassword, string hostIPAddress, bool isSoundSupported, string accessToken, string connectionLanOrTcp, string brokerIP)
        {
            // Stays empty until the join step at the end, so an exception while the list is being
            // built makes the method return an empty string.
            string cmdLine = string.Empty;

            try
            {

                List<string> parametersList = new List<string>();

                // Checked on the plain description before any encoding, and used at the end to
                // decide whether the HOSTDESC_UNICODE marker is appended.
                bool bIsCharSpecial = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc);

                // The key's encoding depends on the host platform and version; see GetEncrHostKey.
                string encrHostKey = GetEncrHostKey(machineOS, iHostVersion, hostKey);
                string encrHostDesc = EncryptCommandLinePara(hostDesc);
                string encrHostDescUnicode = EncryptCommandLinePara(hostDesc);
                parametersList.Add(EncryptCommandLinePara(hostUserTopic));
                parametersList.Add(EncryptCommandLinePara(hostMachineID));
                parametersList.Add(encrHostKey);
                parametersList.Add(encrHostDesc);
                // The two fixed values here sit in positions five and six and are encoded like
                // every other value.
                parametersList.Add(EncryptCommandLinePara("1"));
                parametersList.Add(EncryptCommandLinePara("0"));
                parametersList.Add(EncryptCommandLinePara( brokerIP));
                parametersList.Add(EncryptCommandLinePara(hostIPAddress));
                parametersList.Add(encrHostDescUnicode);

                // The sound flag is "1" only when the host supports sound (see
                // CheckForSoundSupport) and the ReceiveSound setting in General Settings reads
                // exactly "1". A missing setting or any other value gives "0".
                if (isSoundSupported && ConfigurationIniFile.GetInstance.Read("ReceiveSound", "General Settings") == "1")
                {
                    parametersList.Add(EncryptCommandLinePara("1"));
                }
                else
                {
                    parametersList.Add(EncryptCommandLinePara("0"));
                }

                parametersList.Add(EncryptCommandLinePara(hostVersion));

                // Without Windows 7 or above the OS version is left out, so every argument after
                // it moves up one position.
                if (IsWindows7orAbove)
                {
                    parametersList.Add(EncryptCommandLinePara(hostOSVersion));
                }

                parametersList.Add(EncryptCommandLinePara( "1"));
                // The access token and the connection type are appended as given, without the
                // Base64 step that the other values go through.
                parametersList.Add(accessToken);
                parametersList.Add(connectionLanOrTcp);
                // add winUserName and WinPassword
                if (!String.IsNullOrEmpty(hostWinUserName))
                {
                    parametersList.Add(EncryptCommandLinePara(hostWinUserName));
                }
                if (!String.IsNullOrEmpty(hostWinPassword))
                {
                    parametersList.Add(EncryptCommandLinePara(hostWinPassword));
                }
                // A plain, unencoded trailing marker that tells the viewer the host description
                // held special characters.
                if (bIsCharSpecial)
                {
                    parametersList.Add("HOSTDESC_UNICODE");
                }

                // Joins with single spaces. Base64 output contains no spaces, so each encoded
                // value stays one token. The list always holds at least fourteen entries here, so
                // index 0 exists.
                cmdLine = parametersList[0];
                for (int indexParameter = 1; indexParameter < parametersList.Count; indexParameter++)
                {
                    cmdLine += " " + parametersList[indexParameter];
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ GetCommandLineParameters : " + eT.ToString());
            }
            return cmdLine;
        }

        /// <summary>
        /// Decides between "GO_LAN" and "GO_TCP" by comparing the host's public IP with the
        /// viewer's IP from General Settings. The ":UNATTENDED" suffix is always appended.
        /// </summary>
        private string GetConnectionType(string hostPublicIP)
        {
            // TCP is the default, and it is kept whenever either IP is missing, the IPs differ, or
            // an exception occurs.
            string connectionType = "GO_TCP";

            try
            {
                if (!string.IsNullOrEmpty(hostPublicIP))
                {
                    string hostIPAddress = string.Empty;
                    string viewerIPAddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                    // Removes a port suffix: "a.b.c.d:port" becomes "a.b.c.d". Only the text
                    // before the first colon is kept.
                    if (hostPublicIP.Contains(":"))
                    {
                        hostIPAddress = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                    }
                    else
                    {
                        hostIPAddress = hostPublicIP;
                    }

                    if(!string.IsNullOrEmpty(viewerIPAddress) && !string.IsNullOrEmpty(hostIPAddress))
                    {
                        // The match is an exact string comparison, so a leading or trailing space
                        // or a different notation of the same address gives TCP.
                        if (viewerIPAddress == hostIPAddress)
                        {
                            connectionType = "GO_LAN";
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch : LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                    }
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch : LAN Enhancement : Public IP of Host is Empty");
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ GetConnectionType : " + eT.ToString());
            }

            // Added outside the try, so even after an exception the result is "GO_TCP:UNATTENDED".
            connectionType += ":UNATTENDED";

            return connectionType;
        }

        /// <summary>
        /// Both limits are strict: osType 1 with version 725 returns true and 724 returns false.
        /// For osType 2 the cut-off lies between 721 and 722. Any other osType always returns
        /// false.
        /// </summary>
        public static bool CheckForSoundSupport(int version, int osType)
        {
            bool isSupporTail = false;

            if ((osType == 1 && version > 724) || (osType == 2 && version > 721))
            {
                isSupporTail = true;
            }

            return isSupporTail;
        }

        
        /// <summary>
        /// Returns the viewer's process ID, or 0 if both the direct start and the impersonation
        /// start fail. exeName is passed by ref because GetCoreViewerLaunchPath may replace it, and
        /// the fallback needs the name that matches the resolved path.
        /// </summary>
        public int LaunchCoreViewer(string cmdLine)
        {
            int viewerPID = 0;

            string exeName = GetCoreViewerExeName() + ".exe";
            string coreviewerPath = GetCoreViewerLaunchPath(ref exeName);

            Log.WriteLogFile("CoreViewer Launch : exe path : " + coreviewerPath);

            
            try
            {
                // The Process object is disposed as soon as its Id is read. This method keeps no
                // handle, so any exit tracking has to obtain the process again by ID.
                using (System.Diagnostics.Process proc = Process.Start(new ProcessStartInfo(coreviewerPath, cmdLine)))
                {
                    viewerPID = proc.Id;
                    Log.WriteLogFile("CoreViewer Launch : Launched in user mode with pid : " + viewerPID);
                    // Only the length is logged, not the contents, because the command line
                    // carries the encoded key and credentials.
                    Log.WriteLogFile("CoreViewer Launch : Launched cmdLine length : " + cmdLine.Length);
                }
            }
            catch (Exception e)
            {
                try
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception while launching [" + e.ToString() + "], so going with Impersonation method  ");

                    // Fallback for any exception from the direct start. It passes the full command
                    // line with the executable name first, together with the separate name and
                    // path.
                    viewerPID = ImpersonationUtils.LaunchAsCurrentUser((exeName + " " + cmdLine), exeName, coreviewerPath);
                    Log.WriteLogFile("CoreViewer Launch : Launched in user mode after Impersonation : " + viewerPID);
                }
                catch (Exception eEx)
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception while launching with Impersonation method  [" + eEx.ToString() + "]");
                }
            }
            return viewerPID;
        }

      

        /// <summary>
        /// Resolves the full executable path from the directory of the running assembly. When the
        /// per-user CoreviewerClassicMenu setting is "1", it prefers the default exe name, but only
        /// if that file exists. Otherwise it uses the exeName supplied by the caller.
        /// </summary>
        private string GetCoreViewerLaunchPath(ref string exeName)
        {
            string coreviewerPath = string.Empty;
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
            // Keeps everything up to and including the last backslash, so installation paths end
            // with a separator and file names can be appended directly.
            string strinstallPath = assemblyPath.Substring(0, assemblyPath.LastIndexOf('\\') + 1);
            // The user name stored under DesktopIconClick names the INI section that holds
            // per-user settings.
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            if (ConfigurationIniFile.GetInstance.Read("CoreviewerClassicMenu", username) == "1")
            {
                // For default setup
                string defaultExeName = GetCoreViewerExeName() + ".exe";
                string defaultCoreviewerPath = GetRPCCoreviewerPath(defaultExeName, strinstallPath) ;

                if (File.Exists(defaultCoreviewerPath))
                {
                    exeName = defaultExeName;
                    coreviewerPath = defaultCoreviewerPath;
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch Old Menu Item CoreViewer doesn't exist : " + defaultCoreviewerPath);
                    // The default file is missing, so the path is built with the caller's exeName
                    // instead and is not checked for existence.
                    coreviewerPath = GetRPCCoreviewerPath(exeName, strinstallPath);
                }
            }
            else
            {
                coreviewerPath = GetRPCCoreviewerPath(exeName, strinstallPath);
            }
            
            return coreviewerPath;
        }

        /// <summary>
        /// Picks the folder: a Store-app UI uses the application data path. A 64-bit OS uses the
        /// install folder only when the three 64-bit media DLLs are present, and otherwise the
        /// "legacy" subfolder. A 32-bit OS uses the install folder.
        /// </summary>
        private string GetRPCCoreviewerPath(string exeName, string installPath)
        {
            string coreviewerPath = string.Empty;

            if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    if (IsRPCCoreViewer64BitDllsExists(installPath))
                    {
                        coreviewerPath = installPath + exeName;
                    }
                    else
                    {
                        coreviewerPath = installPath + "legacy\\" + exeName;
                    }
                }
                else
                {
                    coreviewerPath = installPath + exeName;
                }
            }
            else
            {
                coreviewerPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath() + exeName;
            }

            return coreviewerPath;

        }

        /// <summary>
        /// Returns true only when all three DLLs exist directly in installPath. installPath must
        /// already end with a separator. Any exception, or one missing file, gives false, which
        /// makes GetRPCCoreviewerPath choose the legacy folder.
        /// </summary>
        public bool IsRPCCoreViewer64BitDllsExists(string installPath)
        {
            bool retVal = false;
            try
            {
                string avCodec59 = installPath + "avcodec-59.dll";
                string avFilter8 = installPath + "avfilter-8.dll";
                string avFormat59 = installPath + "avformat-59.dll";

                Log.WriteLogFile("CoreViewer Launch : avcodec-59.dll path  [" + avCodec59 + "]");
                Log.WriteLogFile("CoreViewer Launch : avfilter-8.dll path  [" + avFilter8 + "]");
                Log.WriteLogFile("CoreViewer Launch : avformat-59.dll path [" + avFormat59 + "]");
                
                bool bIsAvFormat57Exists = false;
                bool bIsAvFilter6Exists = false;
                bool bIsAvCodec59Exists = false;

                if (File.Exists(avCodec59))
                {
                    bIsAvCodec59Exists = true;
                    Log.WriteLogFile("CoreViewer Launch : avcodec-59.dll copied");
                }
                if (File.Exists(avFilter8))
                {
                    bIsAvFilter6Exists = true;
                    Log.WriteLogFile("CoreViewer Launch : avfilter-8.dll copied");
                }
                if (File.Exists(avFormat59))
                {
                    bIsAvFormat57Exists = true;
                    Log.WriteLogFile("CoreViewer Launch : avformat-59.dll copied");
                }

                // All three files are required. With two of the three present, the result is false
                // and the not-ready message is logged.
                if (bIsAvCodec59Exists && bIsAvFilter6Exists && bIsAvFormat57Exists)
                {
                    retVal = true;
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch : 64 bit dlls not ready");
                }
            }
            catch(Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ IsRPCCoreViewer64BitDllsExists : " + eT.ToString());
            }
            
            return retVal;
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder. An 8-byte IntPtr means a 64-bit process, and a
        /// set PROCESSOR_ARCHITEW6432 means a 32-bit process under WOW64; in both cases the x86
        /// folder is read. Otherwise plain ProgramFiles is used. An unset variable yields null.
        /// </summary>
        public string ProgramFilesx86()
        {
            string returnVal = string.Empty;

            try
            {
                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    returnVal = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    return returnVal;
                }

                returnVal = Environment.GetEnvironmentVariable("ProgramFiles");
            }
            catch(Exception)
            {
                Log.WriteLogFile("CoreViewer Launch : Exception @ ProgramFilesx86");
            }

            return returnVal;
        }

        //
        // Summary:
        //     Returns the Process object of CoreViewer using Process id
        //
        // Parameters:
        //   processId:
        //     PID of process to be get
        // Returns:
        //     System.Diagnostics.Process: Process object
        private Process GetCoreViewerProcesssWithID(int processId)
        {
            try
            {
                // Throws when no process has that ID (for example, the viewer has already exited).
                // The catch turns that into a null return, so callers must check for null.
                return Process.GetProcessById(processId);
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ GetCoreViewerProcesssWithID : " + eT.ToString());
            }

            return null;
        }

        //
        // Summary:
        //     CoreViewer's Event handler to notify CoreViewer exit.
        //
        // Parameters:
        //   sender:
        //     process that has exited
        //
        //   e:
        //     event args
        private void CoreViewerProcess_Exited(object sender, EventArgs e)
        {
            // Raised on the thread that reports the process exit, not the UI thread. The using
            // block disposes the Process after the handler runs, so no other code should use this
            // object afterwards.
            try
            {
                using (Process p = sender as Process)
                {
                    if (p != null)
                    {
                        // Reading ExitCode is valid here because the Exited event fires only after
                        // the process has ended.
                        Log.WriteLogFile("CoreViewer process exited: Id : " + p.Id.ToString() + ", Exit Code : " + p.ExitCode.ToString());

                        // The session is looked up by process. If no entry matches, no pipe
                        // message is sent, but the handler is still unsubscribed.
                        ActiveConnectionDetails coreViewerItem = GetDeatilsFrommActiveConnectionListWithProcess(p);

                        if (coreViewerItem != null)
                        {
                            string hostMachineID = UnicodeConversionUtility.GetInstance.ConvertToBase64(coreViewerItem.HostMachineName);
                            // The message has three fields separated by '|': the enum name, the
                            // host machine name in Base64, and a fixed text. The Base64 step keeps
                            // a '|' inside a machine name from splitting the fields.
                            string msg = CoreViewerPipeMsg.CoreViewerExited.ToString() + "|" + hostMachineID + "|Connection Closed";
                            CoreViewerPipeMessageQue.GetInstance.EnqueMessage(msg);

                            Log.WriteLogFile("CoreViewer process exited: 1019 enqued");
                        }

                        // Unsubscribing keeps this object from holding a reference to the handler
                        // after the process is disposed.
                        p.Exited -= CoreViewerProcess_Exited;
                        Log.WriteLogFile("CoreViewer process exited : success");
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ CoreViewerProcess_Exited : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Retrieves CoreViewer's applicable exec name for the current product.
        //
        // Parameters:
        //   isLegacy:
        //     indicates whether the exe name is for legacy CoreViewer or not
        //
        // Returns:
        //     System.String: the exec name for product's CoeViewer
        public string GetCoreViewerExeName(bool isLegacy = false)
        {
            // The base name comes from the product-type mapping and has no extension. Callers add
            // ".exe" themselves.
            string coreViewerExeName = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer);

            if (isLegacy)
            {
                // For example, a mapped name "Viewer" becomes "ViewerL" when isLegacy is true.
                coreViewerExeName = coreViewerExeName + "L";
            }

            return coreViewerExeName;
        }

        //
        // Summary:
        //     Checks for default key and update connection data for given Host.
        //
        // Parameters:
        //   hostItem:
        //     Host details selected from UI list
        private void DefaultKeyCheck(RemoteHostModel hostItem)
        {
            try
            {
                try
                {
                    // Because && binds tighter than ||, this reads as (User and IsNewUser() and
                    // Flag1 "0") or (empty HostKey) or (not User and Flag1 "0"). An empty key
                    // always takes the default, whatever the other values are.
                    if ((ObjUt.User && IsNewUser()) && (hostItem.Flag1 == "0") || (string.IsNullOrEmpty(hostItem.HostKey)) || !ObjUt.User && hostItem.Flag1 == "0")
                    {
                        // The in-memory key is overwritten, and the ispkdefault flag in the host's
                        // INI section records that this happened.
                        hostItem.HostKey = "0000";
                        ConfigurationIniFile.GetInstance.Write("ispkdefault", "true", hostItem.MachineID);
                        Log.WriteLogFile("CoreViewer Launch : Setting default key");
                    }
                    else
                    {
                        // Every other case writes "false", so the flag never keeps an earlier
                        // "true" after a non-default key is used.
                        ConfigurationIniFile.GetInstance.Write("ispkdefault", "false", hostItem.MachineID);
                    }
                }
                catch (Exception eT)
                {
                    Log.WriteLogFile("CoreViewer Launch : E @ DefaultKeyCheck : " + eT.ToString());
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ DefaultKeyCheck : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Writes best proxies in UI classic settings. Proxy setting is used during connection by Coreviewer.
        //
        // Parameters:
        //   hostProxyAddress:
        //     Comma separated list of proxies
        //
        //   machineName:
        //     Name of host machine
        //
        //   machineID:
        //     ID of host machine
        //
        //   base64hostDesc:
        //     Base64 form of host description
        private void WriteBestProxies(string hostProxyAddress, string machineName, string machineID, string base64hostDesc)
        {
            try
            {
                // Split always returns at least one element, even for an empty string, so the
                // Length check passes for any non-null input. A null address throws and is logged
                // by the outer catch.
                string[] proxyAddress = hostProxyAddress.Split(',');
                if (proxyAddress.Length > 0)
                {
                    try
                    {
                        //Writes all proxies present in the string
                        for (int indexProxy = 1; indexProxy <= proxyAddress.Length; indexProxy++)
                        {
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + indexProxy, proxyAddress[(indexProxy - 1)], base64hostDesc);
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + indexProxy, proxyAddress[(indexProxy - 1)], machineID);
                        }
                        
                        // The count is written after the entries. Entries numbered above the new
                        // count, left over from an earlier longer list, are not removed.
                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxyAddress.Length.ToString(), base64hostDesc);
                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxyAddress.Length.ToString(), machineID);
                    }
                    catch (Exception eT)
                    {
                        Log.WriteLogFile("CoreViewer Launch : Exception while writing best proxies in ini file, so we are going to old method. [" + eT.ToString() + "]");

                        // If the numbered writes fail partway, this fallback writes only the first
                        // two proxies, trimmed, under fixed key names. A single-entry list leaves
                        // the second-best value empty.
                        string bestProxy = "";
                        string secondBestProxy = "";
                        bestProxy = proxyAddress[0].Trim();
                        if (proxyAddress.Length > 1)
                        {
                            secondBestProxy = proxyAddress[1].Trim();
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", bestProxy, base64hostDesc);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, base64hostDesc);
                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", bestProxy, machineID);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, machineID);
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ WriteBestProxies : " + eT.ToString());
            }
        }


        //
        // Summary:
        //     Updates host key (password) in encrypted form to pass this as a parameter in command line
        //
        // Parameters:
        //   machineOS:
        //     One character string identifying the Host platform
        //
        //   hostVersion:
        //     Version of Host machine
        //
        // Returns:
        //     System.String: Encrypted password string
        private string GetEncrHostKey(string machineOS, int hostVersion, string hostKey)
        {
            // Chooses the key encoding by host platform and version: newer hosts get
            // UnicodeConversionUtility.EncryptHostKey, and older ones get the plain Base64 form
            // from EncryptCommandLinePara.
            string encHostKey = string.Empty;

            if (string.IsNullOrEmpty(hostKey))
            {
                Log.WriteLogFile("GetEncrHostKey : host key is empty");
                // An empty or null key becomes "0" before encoding, so an argument is still
                // produced for that position.
                hostKey = "0";
            }

            // The thresholds are inclusive: machineOS "1" at 7649 takes the first branch and at
            // 7648 the second. A platform code other than "1", "2" or "6" always takes the Base64
            // branch.
            if ((machineOS == "1" && hostVersion >= 7649) || (machineOS == "2" && hostVersion >= 7634) || (machineOS == "6" && hostVersion >= 440))
            {
                UnicodeConversionUtility.GetInstance.EncryptHostKey(hostKey,ref encHostKey);
            }
            else
            {
                encHostKey = EncryptCommandLinePara(hostKey);
            }

            return encHostKey;
        }

        private string EncryptCommandLinePara(string plainPwd)
        {
            // This is Base64 of the UTF-8 bytes, with no key involved, so it can be reversed by
            // anyone; "abc" becomes "YWJj". Null input throws, which GetCommandLineParameters
            // catches.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPwd), System.Base64FormattingOptions.None);
        }

        public string DecryptCommandLinePara(string encPwd)
        {
            // The inverse of EncryptCommandLinePara. Input that is not valid Base64 throws a
            // FormatException, which is not caught here.
            byte[] decryptedPwdBytes = Convert.FromBase64String(encPwd);

            return Encoding.UTF8.GetString(decryptedPwdBytes);
        }

        //
        // Summary:
        //     Manages auto Recording option. Calls method to manage storage space if size limit is present to maintain storage eco-system of machine.
        //

        public void AutoSessionRecording()
        {
            // Read as a string and then tested against "0". A limit such as "0.0" passes that test
            // and is only found to be zero after parsing, in CheckRecordingSpaceLimit.
            string recordingSizeLimit;

            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string recordingLaunchOption = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", username);

                recordingSizeLimit = ConfigurationIniFile.GetInstance.Read("RecordingLimit", username);

                // A missing limit counts as "0", which means no limit, so no cleanup thread is
                // started.
                if (string.IsNullOrEmpty(recordingSizeLimit))
                {
                    recordingSizeLimit = "0";
                }

                Log.WriteLogFile("RecordingAutomatically [" + recordingLaunchOption + "][ RecordingLmt [" + recordingSizeLimit + "]");

                if (recordingLaunchOption == "1" && recordingSizeLimit != "0")
                {
                    // The trim runs off the calling thread. The thread is not marked as
                    // background, so a cleanup that is still running keeps the process alive until
                    // it finishes.
                    System.Threading.Thread recordingThread = new System.Threading.Thread(delegate ()
                    {
                        CheckRecordingSpaceLimit(recordingSizeLimit);
                    });
                    recordingThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    recordingThread.Start();
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ AutoSessionRecording : " + eT.ToString());
            }
        }

        /// <summary>
        /// Settles the recording folder first, then adds up the .mp4 recordings whose names contain
        /// either pattern, and deletes the oldest ones until the total fits within the limit. A
        /// limit that parses to 0 or fails to parse disables deletion, because the check below
        /// requires a positive byte limit.
        /// </summary>
        private void CheckRecordingSpaceLimit(string recordingSizeLimit)
        {
            try
            {
                Log.WriteLogFile("Get & Set AutoRecording folder path for Classic & Performance");
                // Must run before RecFilePath is read, because it may create the folder and write
                // the default path into that key.
                GetAndSetAutoRecordingPath();

                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string recordingPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", username);
                double recordingLimitSize = 0, recordingLimitInBytes = 0;

                try
                {
                    if (!(string.IsNullOrEmpty(recordingSizeLimit)))
                    {
                        Double.TryParse(recordingSizeLimit, out recordingLimitSize);
                        // The limit is in megabytes: "500" gives 500 × 1,048,576 = 524,288,000
                        // bytes. A failed TryParse leaves both values at 0.
                        recordingLimitInBytes = recordingLimitSize * (1024 * 1024);
                    }
                }
                catch (Exception eT)
                {
                    Log.WriteLogFile("CoreViewer Launch : E @ CheckRecordingSpaceLimit - converting to bytes [" + eT.ToString() + "]");
                }


                if (!string.IsNullOrEmpty(recordingPath))
                {
                    List<RecordingFilelist> recordingFileList = new List<RecordingFilelist>();
                    long totalRecordingSpace = 0;

                    string classicRecordingFileName = "Recording";
                    string performanceRecordingFileName = "SessionRecord";

                    // A folder that does not exist makes the GetFileSystemInfos calls throw, and
                    // the outermost catch logs it.
                    DirectoryInfo recordingDirectory = new DirectoryInfo(recordingPath);

                    // A file whose name holds both "Recording" and "SessionRecord" matches both
                    // patterns, but is listed and counted only once.
                    FileSystemInfo[] classicFileSystemInfo = recordingDirectory.GetFileSystemInfos("*" + classicRecordingFileName + "*");
                    FileSystemInfo[] performanceFileSystemInfo = recordingDirectory.GetFileSystemInfos("*" + performanceRecordingFileName + "*");


                    //Classic
                    try
                    {
                    foreach (FileSystemInfo file in classicFileSystemInfo)
                    {
                        if (file.GetType() == typeof(FileInfo))
                        {
                            // The comparison is case-sensitive, so a file ending in ".MP4" is
                            // neither counted nor deleted.
                            if (file.Extension == ".mp4")
                            {
                                FileInfo recordingFile = (FileInfo)file;
                                // location is the folder path plus the file name with no separator
                                // in between, so RecFilePath must end with a separator, as the
                                // default written by GetAndSetAutoRecordingPath does.
                                recordingFileList.Add(new RecordingFilelist { name = recordingFile.Name, LastWrittenTime = recordingFile.LastWriteTime, location = (recordingPath + recordingFile.Name), size = recordingFile.Length });
                                totalRecordingSpace += recordingFile.Length;
                            }
                        }
                    }
                    }
                    catch(Exception eT)
                    {
                        Log.WriteLogFile("E @ CheckRecordingSpaceLimit - classic for loop [" + eT.ToString() + "]");
                    }


                    //Performance
                    try
                    {
                    foreach (FileSystemInfo file in performanceFileSystemInfo)
                    {
                        if (file.GetType() == typeof(FileInfo))
                        {
                            if (file.Extension == ".mp4")
                            {
                                FileInfo recordingFile = (FileInfo)file;
                                // Name check against files already listed from the classic
                                // pattern.
                                if (recordingFileList.Any(listed => listed.name == recordingFile.Name))
                                    continue;
                                recordingFileList.Add(new RecordingFilelist { name = recordingFile.Name, LastWrittenTime = recordingFile.LastWriteTime, location = (recordingPath + recordingFile.Name), size = recordingFile.Length });
                                totalRecordingSpace += recordingFile.Length;
                            }
                        }
                    }
                    }
                    catch (Exception eT)
                    {
                        Log.WriteLogFile("E @ CheckRecordingSpaceLimit - performance for loop [" + eT.ToString() + "]");
                    }

                    try
                    {
                    // Sorted by last write time so that index 0 is the oldest file.
                    List<RecordingFilelist> recordingFileListSorted = recordingFileList.OrderBy(o => o.LastWrittenTime).ToList();
                    if (recordingLimitInBytes > 0 && totalRecordingSpace > recordingLimitInBytes && recordingFileListSorted.Any())
                    {
                        // Deletes files in oldest-first order until the total is no longer over the
                        // limit: with five files of 300 MB each against a 1000 MB limit, the two
                        // oldest go. The loop stops at Count - 1, so the
                        // newest recording is never removed here.
                        for (int recordingFile = 0; recordingFile < (recordingFileListSorted.Count() - 1) && totalRecordingSpace > recordingLimitInBytes; recordingFile++)
                        {
                            try
                            {
                                if (File.Exists(recordingFileListSorted[recordingFile].location))
                                {
                                    File.Delete(recordingFileListSorted[recordingFile].location);
                                }
                                // The size is subtracted even when the file had already
                                // disappeared. If Delete throws, the subtraction is skipped and
                                // the loop moves on to the next file.
                                totalRecordingSpace -= recordingFileListSorted[recordingFile].size;
                            }
                            catch (Exception eT)
                            {
                                Log.WriteLogFile("E @ Deleting file - CheckRecordingSpaceLimit [" + recordingFileListSorted[recordingFile].location + "][" + eT.ToString() + "]");
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLogFile(" CheckRecordingSpaceLimit UsedSpace [" + totalRecordingSpace + "][ MaxLimit [" + recordingLimitInBytes + "]");
                    }
                    }
                    catch(Exception eT)
                    {
                        Log.WriteLogFile("E @ CheckRecordingSpaceLimit - Inner [" + eT.ToString() + "]");
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ CheckRecordingSpaceLimit : [" + eT.ToString() + "]");
            }
        }

        /// <summary>
        /// Keeps two INI keys in step: a per-profile key built from the Windows account name and
        /// the DesktopIconClick user, and the shared RecFilePath key. The per-profile value wins.
        /// If neither is set, Documents\&lt;ProductInfo.Name&gt;\ is created and written to both
        /// keys. The chosen path is also pushed into the performance viewer's JSON settings.
        /// </summary>
        private void GetAndSetAutoRecordingPath()
        {
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string path = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(Environment.UserName + "_" + username + "_RecFilePath", username);
                Log.WriteLogFile("ProfileRecFilePath - [" + path + "]");
                string recPath = string.Empty;
                // When the per-profile key has a value, it overwrites the shared key.
                if (!string.IsNullOrEmpty(path))
                {
                    recPath = path;
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", recPath, username);
                }
                else
                {
                    recPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", username);
                    // Otherwise a shared value is copied into the per-profile key, so the next run
                    // finds it there.
                    if (!string.IsNullOrEmpty(recPath))
                    {
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + username + "_RecFilePath", recPath, username);
                    }
                }

                if (!string.IsNullOrEmpty(recPath))
                {
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(recPath);
                }
                else
                {
                    try
                    {
                        // The default ends with a backslash, which CheckRecordingSpaceLimit relies
                        // on when it builds file locations.
                        recPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                        System.IO.Directory.CreateDirectory(recPath);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", recPath, username);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + username + "_RecFilePath", recPath, username);
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(recPath);

                    }
                    catch (Exception eT)
                    {
                        Log.WriteLogFile("E @ GetAndSetAutoRecordingPath - Inner : [" + eT.ToString() + "]");
                        // Reached when creating the folder or writing the keys fails. The same
                        // default is written again without creating the folder, so the saved path
                        // may point to a folder that does not exist.
                        recPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", recPath, username);
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + username + "_RecFilePath", recPath, username);
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(recPath);
                    }
                }

                Log.WriteLogFile("SessionRecordingPath - [" + recPath + "]");
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("E @ GetAndSetAutoRecordingPath - Outer : [" + eT.ToString() + "]");
            }
        }

        private void StartBackgroundThreadForLocalProxyCheck()
        {
            try
            {
                // The configured proxy details are fetched off the calling thread. The thread is
                // not marked as background, so it can keep the process alive until the fetch
                // returns.
                Thread t = new Thread(delegate ()
                {
                    CommonMethods.GetInstance.FetchConfiguredProxyDetails();
                });
                t.Start();
                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @  StartBackgroundThreadForLocalProxyCheck [" + ex.ToString() + "]");
            }
        }

    /// <summary>
    /// To get the session details for the given host
    /// </summary>
    /// <param name="hostItem"></param>
    /// <param name="isPerfConnection"></param>
    /// <param name="isConnectionPool"></param>
    /// <param name="viewerProcess"></param>
    /// <returns></returns>
    private ActiveConnectionDetails PopulateSessionDetailsForHost(RemoteHostModel hostItem, bool isPerfConnection, bool isConnectionPool, Process viewerProcess = null)
        {
            //populate ConnectionSession Details
            ActiveConnectionDetails ActiveConnectionInfo = new ActiveConnectionDetails()
            {
                HostMachineName = hostItem.HostName,
                HostMachineId = hostItem.MachineID,
                UserTopic = hostItem.UserName,
                iHostVersion = hostItem.iHostVersion,
                HostOS = hostItem.HostOS,
                Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                IsPerformanceConnection = isPerfConnection,
                IsHostServiceDeepIntegarted = VersionCheckForPerformanceHostDeepIntegration(hostItem),
                IsConnectionPool = isConnectionPool,
                CoreViewerProcess = viewerProcess

            };

            // Only builds the entry. Adding it to ActiveConnectionDetailsList is left to
            // AddDeatilsToActiveConnectionList. The process defaults to null when the viewer has
            // not been started yet.
            return ActiveConnectionInfo;
        }

        //
        // Summary:
        //     Adds the coreviewer session details corresponding to given host in Active Coenction List object.
        //
        // Parameters:
        //   sessionDetails:
        //     Details of coreviewer populated earlier during preparing for connection.
        public void AddDeatilsToActiveConnectionList(ActiveConnectionDetails sessionDetails)
        {
            try
            {
                // Entries with the same machine ID are removed and the new one is added under a
                // single lock, so adding through this method leaves one entry per machine ID.
                // Removed entries keep their Process objects; disposing them is the job of
                // RemoveCoreViewerDetails.
                lock (_lockActiveSessionDetailsObject)
                {
                    RemoveSessionDetailsItemsWithMachineID(sessionDetails.HostMachineId);

                    // The list is created on first use, so the removal above only does something
                    // once the list exists.
                    if (ActiveConnectionDetailsList == null)
                    {
                        ActiveConnectionDetailsList = new List<ActiveConnectionDetails>();
                    }

                    ActiveConnectionDetailsList.Add(sessionDetails);
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ AddDeatilsToActiveConnectionList : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Removes Coreviewer session details in Active Coenction List object corresponding to given host name.
        // Parameters:
        //   hostMachineName:
        //     Name of host machine whose session details are to be removed.
        private void RemoveDeatilsFromActiveConnectionListWithMachineName(string hostMachineName)
        {
            try
            {
                // The lock is taken here because RemoveSessionDetailsItemsWithMachineName does not
                // lock by itself.
                lock (_lockActiveSessionDetailsObject)
                {
                    RemoveSessionDetailsItemsWithMachineName(hostMachineName);
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ RemoveDeatilsFromActiveConnectionListWithMachineName : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Removes Coreviewer session details in Active Coenction List object corresponding to given host machine ID.
        // Parameters:
        //   hostMachineID:
        //     ID of host machine whose session details are to be removed.
        private void RemoveDeatilsFromActiveConnectionListWithMachineID(string hostMachineID)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    RemoveSessionDetailsItemsWithMachineID(hostMachineID);
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ RemoveDeatilsFromActiveConnectionListWithMachineID : " + eT.ToString());
            }
        }

        /// <summary>
        /// Changes every entry for the machine ID in place, under the lock. No entry is created
        /// when none matches, and a null list is skipped through the null-conditional.
        /// </summary>
        public void UpdateTempCredentials(string hostMachineID, string hostKey, string hostOSUser, string hostOSPass)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                   // ToList takes a snapshot of the matches. The updated objects are the same ones
                   // still held in the list.
                   List<ActiveConnectionDetails> itemsToUpdate = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID)?.ToList();

                    if (itemsToUpdate != null)
                    {
                        foreach (ActiveConnectionDetails item in itemsToUpdate)
                        {
                            item.HostKey = hostKey;
                            item.HostOSUser = hostOSUser;
                            item.HostOSPass = hostOSPass;
                        }
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ UpdateTempCredentials : [" + eT.ToString() + "]");
            }
        }

        //
        // Summary:
        //     Removes Coreviewer session details in Active Coenction List object corresponding to given host machine ID.
        //
        // Parameters:
        //   hostMachineID:
        //     ID of host machine whose session details are to be removed.
        private void RemoveSessionDetailsItemsWithMachineID(string hostMachineID)
        {
            try
            {
                // Matches are copied to a separate list first, so removing them does not modify
                // the collection that is being enumerated.
                List<ActiveConnectionDetails> itemsToDelete = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID)?.ToList();

                if (itemsToDelete != null)
                {
                    foreach (ActiveConnectionDetails item in itemsToDelete)
                    {
                        if (ActiveConnectionDetailsList.Contains(item))
                        {
                            ActiveConnectionDetailsList.Remove(item);
                        }
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ RemoveSessionDetailsItemsWithMachineID : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Removes Coreviewer session details in Active Coenction List object corresponding to given host machine name.
        //
        // Parameters:
        //   hostMachineName:
        //     Name of host machine whose session details are to be removed.
        private void RemoveSessionDetailsItemsWithMachineName(string hostMachineName)
        {
            try
            {
                // Same pattern as the machine-ID helper, but matching on HostMachineName. Callers
                // must hold the lock.
                List<ActiveConnectionDetails> itemsToDelete = ActiveConnectionDetailsList?.Where(x => x.HostMachineName == hostMachineName)?.ToList();

                if (itemsToDelete != null)
                {
                    foreach (ActiveConnectionDetails item in itemsToDelete)
                    {
                        if (ActiveConnectionDetailsList.Contains(item))
                        {
                            ActiveConnectionDetailsList.Remove(item);
                        }
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ RemoveSessionDetailsItemsWithMachineName : " + eT.ToString());
            }
        }

        /// <summary>
        /// Three separate try blocks, so a failure to unsubscribe still lets Dispose run, and the
        /// field is cleared in every case. The entry itself stays in the list.
        /// </summary>
        private void DisposeCoreViewerProcess(ActiveConnectionDetails item)
        {
            try
            {
                if (item.CoreViewerProcess != null)
                {
                    try
                    {
                        item.CoreViewerProcess.Exited -= CoreViewerProcess_Exited;
                    }
                    catch (Exception eT)
                    {
                        Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 1 : " + eT.ToString());
                    }

                    try
                    {
                        item.CoreViewerProcess.Dispose();
                    }
                    catch (Exception eT)
                    {
                        Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 2 : " + eT.ToString());
                    }

                    item.CoreViewerProcess = null;
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ DisposeCoreViewerProcess 3 : " + eT.ToString());
            }
        }

        /// <summary>
        /// Despite the name, it only releases the Process objects of the matching entries. The
        /// entries remain in the list, and removing them is left to the RemoveDeatils methods.
        /// </summary>
        public void RemoveCoreViewerDetails(string hostMachineID)
        {
            try
            {
                lock (_lockActiveSessionDetailsObject)
                {
                    List<ActiveConnectionDetails> itemsFromSession = ActiveConnectionDetailsList?.Where(x => x.HostMachineId == hostMachineID)?.ToList();

                    if (itemsFromSession != null)
                    {
                        foreach (ActiveConnectionDetails item in itemsFromSession)
                        {
                            DisposeCoreViewerProcess(item);
                        }
                    }
                }
            }
            catch (Exception eT)
            {
                Log.WriteLogFile("Exception @ RemoveCoreViewerDetails : " + eT.ToString());
            }
        }

        //
        // Summary:
        //     Retrieves all active connection sessions which are managed by Viewer currently i.e. which are currently active.
        //
        // Returns:
        //     System.Collections.Generic.List<ActiveConnectionDetails>: The list of all Host connections for which connection session data is available
        public List<ActiveConnectionDetails> GetAllDeatilsFrommActiveConnectionList()
        {
            lock (_lockActiveSessionDetailsObject)
            {
                // The list is created here as well, so callers always receive a list, possibly
                // empty, and never null.
                if (ActiveConnectionDetailsList == null)
                {
                    ActiveConnectionDetailsList = new List<ActiveConnectionDetails>();
                }

                // Returns a new list that holds the same entry objects. Callers can enumerate it
                // without the lock, but changes to an entry still affect the shared state.
                return ActiveConnectionDetailsList?.Select(x => x)?.ToList();
            }
        }



        //
        // Summary:
        //     Retrieves active connection session for given Host machine ID.
        //
        // Parameters:
        //   HostMacID:
        //     Host machine ID for which session details are to be retrieved
        //
        // Returns:
        //     ActiveConnectionDetails: Connection session details for certain Host machine matching with given machine ID
        public ActiveConnectionDetails GetDeatilsFromActiveConnectionListWithMachineID(string HostMacID)
        {
            lock (_lockActiveSessionDetailsObject)
            {
                // Returns the first match, or null when the list has not been created yet or no
                // entry has that machine ID.
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.HostMachineId == HostMacID);
            }
        }
    }
}
