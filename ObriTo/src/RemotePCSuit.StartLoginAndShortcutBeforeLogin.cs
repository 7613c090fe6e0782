/*
 * Handles the window's login action and the replay of desktop shortcut clicks made before login.
 * StartLogin runs on the window's thread. It resets login-related controls and checks the username
 * and password fields, then starts several helper threads. It copies the entered credentials and
 * hands them to StartLoginThread on a background thread, which it keeps in loginthread so a second
 * click while that thread is alive does nothing. ShortcutClickBeforeLoginVerifyThread sleeps and
 * marshals work to the dispatcher, so it runs off the UI thread. It polls the ini file and the
 * host collections until login has filled them, launches a connection for each saved shortcut
 * file, shows toasts for shortcuts left under other proxy topics, and then deletes the shortcut
 * data.
 */
#region NameSpaces

using Microsoft.Win32;
using System.Windows.Interop;
using Newtonsoft.Json;
using System;
using ObriTo.RPC_Components;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;
using System.Data;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime;
using ObriTo.Common;
using System.Timers;

#endregion

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads and writes WPF controls directly, so it must be called on the thread that owns
        /// this window. It returns early, without starting a login, when a required field is empty
        /// or a login thread is still alive.
        /// </summary>
        public void StartLogin()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("****Login : controls visibilty manipulation start");
                // The wait cursor and the disabled login button are shown before any other work.
                // Each early return below puts the cursor back to the arrow.
                Mouse.OverrideCursor = Cursors.Wait;
                SSOLoginButton.Visibility = Visibility.Hidden;
                SSODisableLoginButton.Visibility = Visibility.Visible;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                // Clears the search text and the no-host flag, and marks the session as a fresh
                // login before any host data arrives.
                Searchtext = string.Empty;
                App.isFreshLogin = true;
                NoHostForUser = false;
                // HeadersTrim runs on its own STA thread and is not joined, so it may still be
                // running while the rest of the login proceeds.
                Thread oTLD = new Thread(new ThreadStart(HeadersTrim));
                oTLD.SetApartmentState(ApartmentState.STA);
                oTLD.Start();
                CertificateErrorMessage.Visibility = Visibility.Hidden;
                LocalProxyErrorMessage.Visibility = Visibility.Hidden;
                SetupUAccessForNoHost.Visibility = Visibility.Hidden;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Hidden;
                UsernameIntellisense.Visibility = Visibility.Hidden;
                LoggedInGrid.Visibility = Visibility.Hidden;
                // bSSOLogin decides which login grid stays visible. The same flag also decides,
                // below, which fields are validated.
                if (bSSOLogin)
                {
                    LoginGrid.Visibility = Visibility.Hidden;
                    SSOLoginGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    LoginGrid.Visibility = Visibility.Visible;
                    SSOLoginGrid.Visibility = Visibility.Hidden;
                }
                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                ConfigureNowGrid.Visibility = Visibility.Hidden;
                // The sign-up grid is shown only when the trusted window grid is Collapsed. If
                // that grid is Hidden or Visible, the sign-up grid keeps its current state.
                if (                Trustedwindow_Grid.Visibility == Visibility.Collapsed)
                {
                    SignUpNowGrid.Visibility = Visibility.Visible;
                }
                // Drops the cached host list and the set of hosts being connected, so data from a
                // previous session is not reused after this login.
                App.LastReadHostList = string.Empty;
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;
                // The viewer is created on the first login only and reused by later logins.
                if (m_rpcViewer == null)
                {
                    m_rpcViewer = new RPCViewer(this);
                }
                if (!bSSOLogin)
                {
                    if (username.Text != username.Text.Trim())
                    {
                        username.Text=username.Text.Trim();
                    }
                    if (username.Text.Trim().Length == 0)
                    {
                        // On an empty username the field gets focus, the error text is shown, and
                        // loginClicked is cleared so the user can click again.
                        username.Focus();
                        LoginErrorText.Text = ObriTo.Properties.strings.String_EnterEmail1;
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;
                    }
                    else if (password.Password.Length == 0 && !bSSOLogin )
                    {
                        // The password is checked only after the username passes. Its length is
                        // tested without trimming, so a password made only of spaces is accepted.
                        password.Focus();
                        LoginErrorText.Text = ObriTo.Properties.strings.String_EnterPassword;
                        LoginErrorText.Visibility = Visibility.Visible;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;
                    }
                }
                else
                {
                    // SSO logins require only the SSO username. No password is checked on this
                    // path.
                    if (ssousername.Text != ssousername.Text.Trim())
                    {
                        ssousername.Text = ssousername.Text.Trim();
                    }
                    if (ssousername.Text.Trim().Length == 0)
                    {
                        ssousername.Focus();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterEmail1;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;
                    }
                }
                RPCSuiteLog.WriteLogFile("****Login : controls visibilty manipulation end");
                // These helper threads start only after validation has passed. Like HeadersTrim,
                // they are not joined before the login thread starts.
                Thread oTLE = new Thread(new ThreadStart(PopulateSystemMACID));
                oTLE.SetApartmentState(ApartmentState.STA);
                oTLE.Start();
                Thread oTLF = new Thread(new ThreadStart(LoadPoxyDict));
                oTLF.SetApartmentState(ApartmentState.STA);
                oTLF.Start();
                string u_name = string.Empty;
                string u_password = string.Empty;
                // Proxy credentials are read only for proxy type "1" or "2". Any other value,
                // including a missing entry, leaves both strings empty for StartLoginThread.
                string strProxyType = ini.Read("proxytype", "Proxy Settings");

                if (strProxyType == "1" || strProxyType == "2")
                {
                    u_name = ini.Read("username", "Proxy Settings");
                    u_password = ini.Read("password", "Proxy Settings");
                }

                // The password box value is stored on App even on the SSO path.
                App.m_LoginPassword = password.Password;

                // Control values are copied into locals here because the login thread cannot read
                // WPF controls itself.
                string un = username.Text;
                string pwd = password.Password;
                string sso = ssousername.Text;
                ServerCommunicator serverComponent = new ServerCommunicator();
                try
                {
                    // The IP-block logout watcher is restarted on every attempt: a live watcher is
                    // aborted and a new one started. A failure here is logged and does not stop
                    // the login.
                    if (LogoutIPBlockEventThread != null && LogoutIPBlockEventThread.IsAlive)
                    {
                        LogoutIPBlockEventThread.Abort();
                    }
                    LogoutIPBlockEventThread = new Thread(new ThreadStart(WaitForIPBlockedLogoutEvent));
                    LogoutIPBlockEventThread.SetApartmentState(ApartmentState.STA);
                    LogoutIPBlockEventThread.Start();                    
                }
                catch(Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("SLT - WaitForIPBlockedLogoutEvent [" + ex.ToString() + "]");
                }  
                // By this point the helper threads and the watcher have already been restarted. A
                // still-running login thread only makes this call restore the cursor and return,
                // and the disabled button stays shown.
                if (loginthread != null && loginthread.IsAlive)
                {
                    RPCSuiteLog.WriteLogFile("StartLogin in progres");
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return;
                }
                // With no network, the method returns silently after restoring the login button
                // and clearing loginClicked.
                if (!IsNetWorkAvailable())
                {
                    // The login button is restored here with Collapsed rather than Hidden, so the
                    // disabled button no longer takes up layout space.
                    SSOLoginButton.Visibility = Visibility.Visible;
                    SSODisableLoginButton.Visibility = Visibility.Collapsed;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    loginClicked = false;
                    return;
                }

                // The lambda captures the copied locals and the per-call ServerCommunicator.
                // Storing the thread in loginthread is what lets the check above detect a login
                // already in progress.
                loginthread = new Thread(() =>
                {
                    StartLoginThread(un, pwd, sso  , u_name, u_password, serverComponent);
                });
                loginthread.SetApartmentState(ApartmentState.STA);
                loginthread.Start();

            }
            catch (Exception ex)
            {
                // Any exception is logged and only the cursor is restored. The button swap and the
                // field state stay as they were when the exception occurred.
                RPCSuiteLog.WriteLogFile("Exception @ StartLoginNew  [" + ex.ToString() + "]");
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            try
            {
                // This is reached only when the method did not return early from inside the try
                // block.
                GC.Collect();
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("E@ GC collect");
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Does nothing unless the DesktopIconClick section's Login value is "true" and the General
        /// Settings section's ShortcutConnection value is "1". Each exception is caught and logged
        /// at one of three nesting levels, so nothing propagates to the caller.
        /// </summary>
        public void ShortcutClickBeforeLoginVerifyThread()
        {
            try
            {
                string strShortCutFolderPath = string.Empty;
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    #region Local Variables

                    string strUserProxyTopic = string.Empty;
                    string strApplicationHandle = string.Empty;
                    #endregion

                    try
                    {                        
                        string strLastLoggedInUser = string.Empty;
                        int iLoopCounter = 0;
                        // strApplicationHandle is still an empty string when it is later passed to
                        // LaunchFT and LaunchRAfromCore. If there is no current Application, this
                        // invoke is skipped.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            strApplicationHandle = string.Empty;
                        }));

                        if (ini.Read("ShortcutConnection", "General Settings") == "1")
                        {
                            while (true)
                            {
                                // Each pass reads the last username from the DesktopIconClick
                                // section and looks it up as a key in the "AT" section. The loop
                                // sleeps 2 s between tries and gives up after 30 misses, about 60
                                // s, without touching any shortcut data.
                                strLastLoggedInUser = ini.Read("Username", "DesktopIconClick");
                                strUserProxyTopic = ini.Read(strLastLoggedInUser, "AT");//User proxy topic                                
                                if (!string.IsNullOrEmpty(strUserProxyTopic))
                                    break;
                                else
                                {
                                    if (iLoopCounter >= 30)
                                    {
                                        RPCSuiteLog.WriteLogFile("User proxy topic is null, so existing SCBL thread");
                                        return;
                                    }
                                    else
                                    {
                                        Thread.Sleep(2000);
                                        iLoopCounter++;
                                    }
                                }
                            }

                            // The shortcut folder is named by the Base64 of the topic's UTF-8
                            // bytes. For example, a topic "abc" gives the folder "YWJj" under the
                            // shared ShortcutFolderName directory.
                            string strShortCutEncodedProxyTopic = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserProxyTopic));
                            strShortCutFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + App.ShortcutFolderName + "\\" + strShortCutEncodedProxyTopic + "\\";

                            int i = 0;
                            int j = 0;
                            // This loop waits for login to fill the host collections. An empty
                            // CompleteHostList is retried every 2 s, up to 100 logged retries,
                            // roughly 200 s. A non-empty CompleteHostList with an empty cloned
                            // list waits 2 s up to six times, about 12 s. Every exit falls through
                            // to the cleanup below, which deletes the folder even if nothing was
                            // launched.
                            while (true)
                            {
                                if (CompleteHostList.Count > 0)
                                {
                                    if (ClonedObsColGrpHostListData.Count > 0)
                                    {
                                        if (Directory.Exists(strShortCutFolderPath))
                                        {
                                            foreach (string str1 in Directory.GetFiles(strShortCutFolderPath))
                                            {
                                                FileInfo inf = new FileInfo(str1);
                                                string fi = inf.Name;
                                                int extensionIndex = fi.LastIndexOf('.');
                                                string file = fi.Substring(0, extensionIndex);
                                                string strHostDescription = string.Empty;
                                                string strConnectionMethod = string.Empty;
                                                string strShortCutMachineID = string.Empty;
                                                string strShortCutProfile = string.Empty;
                                                string strShortCutProxyTopic = string.Empty;

                                                // Each line is split on '|': field 0 is the machine
                                                // id, 1 the host description, 3 the proxy topic, 4
                                                // the connection method and 5 the Windows profile.
                                                // When a file has several lines, the last line's
                                                // values are the ones used.
                                                foreach (var v in File.ReadAllLines(str1))
                                                {
                                                    var s = v.Split('|');
                                                    strHostDescription = s[1];
                                                    strConnectionMethod = s[4].Trim();
                                                    strShortCutMachineID = s[0];
                                                    strShortCutProfile = s[5].Trim();
                                                    strShortCutProxyTopic = s[3].Trim();
                                                }
                                                RPCSuiteLog.WriteLogFile("ShortCutMachineProfile [" + strShortCutProfile + " ] Current profile [" + WindowsIdentity.GetCurrent().Name + "] ");
                                                // A shortcut saved under another profile is logged
                                                // and skipped.
                                                if (strShortCutProfile != WindowsIdentity.GetCurrent().Name)
                                                {
                                                    // The skip decision compares the full
                                                    // WindowsIdentity name, but this log message prints
                                                    // Environment.UserName, which is the bare user name.
                                                    RPCSuiteLog.WriteLogFile("Hostdescription [" + strHostDescription + " ] Shortcut profile [" + strShortCutProfile + "] and current profiles[" + Environment.UserName + "] are different so ignoring connection.");
                                                    continue;
                                                }
                                                // Only the exact method "FT" starts file transfer.
                                                // Any other value, including an empty one, opens the
                                                // core viewer.
                                                if (strConnectionMethod == "FT")
                                                {
                                                    // Sub-users and sub-admins must match the shortcut
                                                    // to a host in the group lists and pass the
                                                    // file-transfer permission check. Other users get
                                                    // file transfer launched directly by machine id.
                                                    if (App.IsSubUser || App.IsSubAdmin)
                                                    {
                                                        #region Local Variables
                                                        GroupListDataModel ShortCutHeldItem;
                                                        ShortCutHeldItem = null;
                                                        #endregion

                                                        // A match needs an equal host name, a non-empty
                                                        // equal machine id and a non-empty equal proxy
                                                        // topic. ForEach does not stop early, so when
                                                        // several hosts match, the last one in list order is
                                                        // kept.
                                                        Ent_ObsColGrpHostListData.ToList().ForEach(obj =>       // Searching Ent_ObsColGrpHostListData Collection
                                                        {
                                                            if (obj.HostName == strHostDescription && !string.IsNullOrEmpty(strShortCutMachineID) && obj.MachineId == strShortCutMachineID && !string.IsNullOrEmpty(strShortCutProxyTopic) && obj.ProxyTopic == strShortCutProxyTopic)
                                                            {
                                                                ShortCutHeldItem = obj;
                                                            }
                                                            else if (obj.HostName == strHostDescription && !string.IsNullOrEmpty(strShortCutMachineID) && obj.MachineId == strShortCutMachineID && !string.IsNullOrEmpty(obj.ProxyTopic) && obj.ProxyTopic == strShortCutProxyTopic)
                                                            {
                                                                ShortCutHeldItem = obj;
                                                            }
                                                        });

                                                        // The cloned list is searched only when the
                                                        // enterprise list gave no match.
                                                        if (ShortCutHeldItem == null)// If Data Not Found In 'Ent_ObsColGrpHostListData
                                                        {
                                                            ClonedObsColGrpHostListData.ToList().ForEach(obj =>            // Searching ClonedObsColGrpHostListData Collection
                                                            {
                                                                if (obj.HostName == strHostDescription && !string.IsNullOrEmpty(strShortCutMachineID) && obj.MachineId == strShortCutMachineID && !string.IsNullOrEmpty(strShortCutProxyTopic) && obj.ProxyTopic == strShortCutProxyTopic)
                                                                {
                                                                    ShortCutHeldItem = obj;
                                                                }
                                                                else if (obj.HostName == strHostDescription && !string.IsNullOrEmpty(strShortCutMachineID) && obj.MachineId == strShortCutMachineID && !string.IsNullOrEmpty(obj.ProxyTopic) && obj.ProxyTopic == strShortCutProxyTopic)
                                                                {
                                                                    ShortCutHeldItem = obj;
                                                                }
                                                            });
                                                        }

                                                        // When neither list matches, nothing is launched and
                                                        // no message is shown for this shortcut.
                                                        if (ShortCutHeldItem != null)
                                                        {
                                                            // Hosts with file transfer disabled get an error box
                                                            // owned by this window instead of a launch.
                                                            if (!IsFTEnabledForHost(ShortCutHeldItem))
                                                            {
                                                                string strMessage = "File transfer feature is disabled. Contact admin for assistance.";
                                                                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, strMessage, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                                                            }
                                                            else
                                                            {
                                                                RPCSuiteLog.WriteLogFile("FT launching from shortcut");
                                                                // Each launch gets its own STA thread, so several
                                                                // shortcuts can open at once and this loop does not
                                                                // wait for any of them.
                                                                Thread t = new Thread(new ThreadStart(() =>
                                                                {
                                                                    LaunchFT(strShortCutMachineID, strApplicationHandle);
                                                                }));
                                                                t.SetApartmentState(ApartmentState.STA);
                                                                t.Start();
                                                            }                                                                
                                                        }
                                                    }
                                                    else
                                                    {
                                                        RPCSuiteLog.WriteLogFile("FT launching from shortcut");
                                                        Thread t = new Thread(new ThreadStart(() =>
                                                        {
                                                            LaunchFT(strShortCutMachineID);
                                                        }));
                                                        t.SetApartmentState(ApartmentState.STA);
                                                        t.Start();
                                                    }
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("Coreviewer launching from shortcut");
                                                    Thread t = new Thread(new ThreadStart(() =>
                                                    {
                                                        // The core viewer receives the proxy topic read from
                                                        // the shortcut file, not the logged-in user's topic.
                                                        LaunchRAfromCore(strShortCutMachineID, strApplicationHandle, strShortCutProxyTopic);
                                                    }));
                                                    t.SetApartmentState(ApartmentState.STA);
                                                    t.Start();
                                                }
                                            }
                                        }
                                        // The files are processed in a single pass once both lists
                                        // are non-empty. There is no retry for shortcuts that
                                        // found no host.
                                        break;
                                    }
                                    Thread.Sleep(2000);
                                    if (j < 5)
                                    {
                                        j += 1;
                                        continue;
                                    }
                                    RPCSuiteLog.WriteLogFile("User Computer count zero");
                                    break;
                                }
                                Thread.Sleep(2000);
                                if (i < 100)
                                {
                                    i += 1;
                                    RPCSuiteLog.WriteLogFile("Complete list count zero [" + i + "]");
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("User Computer count zero");
                                    break;
                                }
                            }

                            // Started Foldercheck and shortcut file for not loggedin machine
#region MyRegion
                            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + App.ShortcutFolderName + "\\ShortcutClicks.txt";
                            // ShortcutClicks.txt lists Base64 folder names separated by '|',
                            // possibly spread over several lines. Each folder whose decoded topic
                            // differs from the current user's topic belongs to another account.
                            // For each line in its files with at least five fields, a toast names
                            // the host, and then the folder is removed.
                            try
                            {
                                if (File.Exists(FilePath))
                                {
                                    foreach (var FolderNameString in File.ReadAllLines(FilePath))
                                    {
                                        RPCSuiteLog.WriteLogFile("Shortcut Clicks Filename line [" + FolderNameString + "]");
                                        if (!string.IsNullOrEmpty(FolderNameString))
                                        {
                                            var s = FolderNameString.Split('|');
                                            if (s.Count() > 0)
                                            {
                                                foreach (var FolderName in s)
                                                {
                                                    if (!string.IsNullOrEmpty(FolderName))
                                                    {
                                                        // An entry that is not valid Base64 throws here. The
                                                        // catch below then logs it, and the remaining
                                                        // entries are not processed.
                                                        byte[] data = Convert.FromBase64String(FolderName);
                                                        // The current user's own folder is skipped here. It
                                                        // is deleted separately after this block.
                                                        if (Encoding.UTF8.GetString(data) != strUserProxyTopic)
                                                        {
                                                            string strShortCutFolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + App.ShortcutFolderName + "\\" + FolderName + "\\";
                                                            if (Directory.Exists(strShortCutFolderName))
                                                            {
                                                                foreach (string str in Directory.GetFiles(strShortCutFolderName))
                                                                {
                                                                    FileInfo inf = new FileInfo(str);
                                                                    string fi = inf.Name;
                                                                    string strHostDescription = string.Empty;
                                                                    string strConnectionMethod = string.Empty;
                                                                    foreach (var v in File.ReadAllLines(str))
                                                                    {
                                                                        RPCSuiteLog.WriteLogFile("not loggedin proxy topic shortcut file [" + str + "][" + v + "]");
                                                                        var s6 = v.Split('|');
                                                                        if (s6.Count() > 4)
                                                                        {
                                                                            strHostDescription = s6[1];
                                                                            // Invoke blocks this worker thread until the UI
                                                                            // thread has shown the toast. Each qualifying line
                                                                            // gets its own toast.
                                                                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                                                               {
                                                                                   ShowNoProxyToast(strHostDescription);
                                                                               }));
                                                                        }
                                                                        else
                                                                        {
                                                                            RPCSuiteLog.WriteLogFile("Hostdescription not existed[" + str + "]");
                                                                        }
                                                                    }
                                                                }
                                                                // The folder is deleted recursively after all its
                                                                // files have been read, whether or not any toast was
                                                                // shown.
                                                                Directory.Delete(strShortCutFolderName, true);
                                                            }
                                                            else
                                                            {
                                                                RPCSuiteLog.WriteLogFile("Folder not existed [" + strShortCutFolderName + "]");
                                                            }
                                                        }
                                                        
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ SCBLVT [" + ex.ToString() + "]");
                            }
                            // End 
                            try
                            {
                                // The current user's shortcut folder and the click list are
                                // deleted whether the launches happened or the waits timed out, so
                                // the same shortcut files are not replayed on a later run.
                                if (!string.IsNullOrEmpty(strShortCutFolderPath) && Directory.Exists(strShortCutFolderPath))
                                {
                                    Directory.Delete(strShortCutFolderPath, true);
                                }
                                if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                                {
                                    File.Delete(FilePath);
                                }
                            }
                            catch(Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ while deleteing [" + strShortCutFolderPath + "] [" + ex.ToString() + "]");
                            }
#endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catches failures from the polling, the launching and the file
                        // parsing above, including a line with too few '|' fields.
                        RPCSuiteLog.WriteLogFile("E @ SCBLVT [" + ex.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SCBLVT [" + ex.ToString() + "]");
            }
        }
    }
}
