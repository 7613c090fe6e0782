/*
 * Runs background listeners that each open a named system-wide manual-reset event, block until
 * another process signals it, reset it, and then act on values that process left in shared INI
 * files. The reactions write settings back to those files, update controls through the window's
 * dispatcher, send stored broadcast text over the open websockets, post a rename request over HTTP
 * or push proxy latencies into the codec JSON. Slow work is handed to new threads so each listener
 * returns to waiting at once. Every listener ends when its thread is aborted and gives up after
 * five failures to open its event. LoadPoxyDict must fill the shared proxy collections before
 * GetProxyPingValue can find anything.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Listener loop for the "Global\RPC_fileVaultError" event, meant to run on its own thread.
        /// The outer loop creates the handle and retries creation, and the inner loop serves one
        /// signal per pass. Each signal replaces any running error window thread with a new one
        /// that shows the text stored for the current user.
        /// </summary>
        private void WaitForMACFilevaultErrorEvent()
        {
            // Counts failed attempts to open the event. It is never reset, so it counts failures
            // over the listener's whole life, not failures in a row.
            int num = 0;
            while (true)
            {
                try
                {
                    // The "Global\" prefix puts the event in the machine-wide namespace, so a
                    // process in another session can open and signal the same event. With initial
                    // state false the first wait blocks until that process signals it.
                    EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPC_fileVaultError");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForMACFilevaultErrorEvent: Waiting");
                            // Blocks this thread with no timeout, so the loop only moves on when
                            // the event is signalled or the thread is aborted.
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForMACFilevaultErrorEvent Received");
                            // A manual-reset event stays signalled until it is reset. Without this
                            // reset the next WaitOne would return at once, and the loop would spin
                            // and open a new error window on every pass.
                            eventWaitHandle.Reset();
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            string userName = iniFile.Read("Username", "DesktopIconClick");
                            // The error text is stored under the key "fileVaultError" in a section
                            // named after the user read just above, so the writer must use the
                            // same user name as the section.
                            string FileVaultErrorResponse = iniFile.Read("fileVaultError", userName);
                            RPCSuiteLog.WriteLogFile("WaitForMACFilevaultErrorEvent - FileVaultErrorResponse [" + FileVaultErrorResponse + "]");
                            try
                            {
                                // Only one error window thread is kept. A second signal aborts the
                                // first thread before its window closes and starts a new one with
                                // the latest text.
                                if (ShowFileVaultErrorThread != null && ShowFileVaultErrorThread.IsAlive)
                                {
                                    ShowFileVaultErrorThread.Abort();
                                }
                                // FileVaultErrorResponse is a fresh local on every pass, so each
                                // thread captures the text read for its own signal, even if later
                                // signals arrive.
                                ShowFileVaultErrorThread = new Thread((ThreadStart)delegate
                                {
                                    ShowFileVaultError(FileVaultErrorResponse);
                                });
                                // The thread is set to single-threaded apartment before Start,
                                // which WPF needs for any window the thread creates.
                                ShowFileVaultErrorThread.SetApartmentState(ApartmentState.STA);
                                ShowFileVaultErrorThread.Start();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort of this listener thread lands here. The handle is closed
                            // before leaving so the thread holds no reference to the named event.
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A failure while handling one signal is only logged. The loop goes
                            // back to waiting on the same handle, so one bad read or thread start
                            // does not stop the listener.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForMACFilevaultErrorEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // The runtime raises a ThreadAbortException again at the end of the inner
                    // catch block, so this handler also sees the abort and ends the thread instead
                    // of retrying.
                    return;
                }
                catch (Exception ex2)
                {
                    // Only creating the handle can reach this point, because the inner loop
                    // catches everything else. The thread waits one second and then tries to open
                    // the event again.
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while WaitForMACFilevaultErrorEvent  (",
                        num.ToString(),
                        ") at WaitForMACFilevaultErrorEvent: ",
                        ex2.Message
                    }));
                    // Example: if the first five attempts all fail, num goes 1, 2, 3, 4, 5 and the
                    // thread returns after the fifth failure, about five seconds after the first
                    // one.
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same listen, reset and retry pattern as the other listeners, on "Global\RPCAudioEvent".
        /// Each signal re-checks for an audio device and records the result.
        /// </summary>
        private void WaitForAudioEventFromService()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCAudioEvent");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RPCAudioEvent: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("RPCAudioEvent event Received");
                            eventWaitHandle.Reset();
                            // The check runs on this listener thread, so the next wait starts only
                            // after the result has been written.
                            CheckForAudioDevice();
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForAudioEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating Audio event (",
                        num.ToString(),
                        ") at WaitForAudioEventFromService: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes "1" or "0" to the AudioDevice key of the General Settings section, depending on
        /// IsAudioDeviceAvailabe. Readers of that key see the state from the last check only, not a
        /// live value.
        /// </summary>
        public void CheckForAudioDevice()
        {
            if (this.IsAudioDeviceAvailabe())
            {
                this.ini.Write("AudioDevice", "1", "General Settings");
                return;
            }
            this.ini.Write("AudioDevice", "0", "General Settings");
        }

        /// <summary>
        /// Rebuilds the two shared proxy collections from the INI values ProxyFull and ProxyRtt.
        /// Each value is a comma list of "key:value" pairs. Example: ProxyFull
        /// "p1:proxyA,p2:proxyB" and ProxyRtt "proxyA:45" give ProxyFullList {p1→proxyA, p2→proxyB}
        /// and ProxyRtt {proxyA→45}.
        /// </summary>
        public void LoadPoxyDict()
        {
            RPCSuiteLog.WriteLogFile("*****Load proxy dict start ");
            // Both collections are cleared first, so entries removed from the INI file do not
            // survive a reload.
            App.ProxyFullList.Clear();
            App.ProxyRtt.Clear();
            // Split always returns at least one element, so an empty setting yields one empty
            // string, which the IsNullOrEmpty check below skips.
            string[] array = this.ini.Read("ProxyFull", "General Settings").Split(new char[]
            {
                ','
            });
            if (array.Length != 0)
            {
                string[] array2 = array;
                for (int i = 0; i < array2.Length; i++)
                {
                    string text = array2[i];
                    if (!string.IsNullOrEmpty(text))
                    {
                        string[] array3 = text.Split(new char[]
                        {
                            ':'
                        });
                        // Entries without a colon are skipped. For an entry with more than one
                        // colon only the first two fields count: "a:b:c" stores key "a" with value
                        // "b".
                        if (array3.Length > 1)
                        {
                            try
                            {
                                // A key that appears twice ends up with its later value, because
                                // the earlier pair is removed before the new one is added.
                                if (App.ProxyFullList.ContainsKey(array3[0]))
                                {
                                    App.ProxyFullList.Remove(array3[0]);
                                }
                                if (!App.ProxyFullList.ContainsKey(array3[0]))
                                {
                                    App.ProxyFullList.Add(array3[0], array3[1]);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one pair is logged and the loop goes on with the
                                // next pair, so one bad entry does not empty the collection.
                                RPCSuiteLog.WriteLogFile("Exception while adding in to ProxyFullList dict.[" + ex.ToString() + "]");
                            }
                        }
                    }
                }
            }
            // The round-trip values are parsed the same way as the proxy list, with the same
            // skipping and duplicate rules, and are stored as strings.
            string[] array4 = this.ini.Read("ProxyRtt", "General Settings").Split(new char[]
            {
                ','
            });
            string[] array5 = array4;
            for (int i = 0; i < array5.Length; i++)
            {
                string text2 = array5[i];
                if (!string.IsNullOrEmpty(text2))
                {
                    string[] array6 = text2.Split(new char[]
                    {
                        ':'
                    });
                    if (array6.Length > 1)
                    {
                        try
                        {
                            if (App.ProxyRtt.ContainsKey(array6[0]))
                            {
                                App.ProxyRtt.Remove(array6[0]);
                            }
                            if (!App.ProxyRtt.ContainsKey(array6[0]))
                            {
                                App.ProxyRtt.Add(array6[0], array6[1]);
                            }
                        }
                        catch (Exception ex2)
                        {
                            RPCSuiteLog.WriteLogFile("Exception while adding in to ProxyRtt dict.[" + ex2.ToString() + "]");
                        }
                    }
                }
            }
            RPCSuiteLog.WriteLogFile("*****Load proxy dict end ");
        }

        /// <summary>
        /// Looks a name up in two steps: name to proxy through ProxyFullList, then proxy to
        /// round-trip time through ProxyRtt. Both steps use substring matching, not exact keys, and
        /// take the first match in enumeration order. It relies on LoadPoxyDict having filled both
        /// collections.
        /// </summary>
        public string GetProxyPingValue(string strProxyname)
        {
            string pingValue = string.Empty;
            // Example: strProxyname " east " is trimmed to "east", which matches a key such as
            // "us-east". That key's value, say "proxyA", becomes proxyValue. A key that merely
            // contains the name, such as "us-east-2", can match first.
            string proxyValue = App.ProxyFullList.FirstOrDefault(kvp => kvp.Key.Contains(strProxyname.Trim())).Value;
            // With no matching proxy key, the default pair gives a null value, the second lookup
            // is skipped and the method returns an empty string.
            if (!string.IsNullOrEmpty(proxyValue))
            {
                // Continuing the example, a ProxyRtt key "proxyA" whose value is "45" makes the
                // method return "45". When no key contains the proxy value, the default pair's
                // Value is null and null is returned, not an empty string.
                pingValue = App.ProxyRtt.FirstOrDefault(kvp => kvp.Key.Contains(proxyValue.Trim())).Value;
            }
            return pingValue;
        }

        /// <summary>
        /// Stops the automatic host-list refresh by aborting its thread and closing the host-list
        /// websocket. Callers may use it when nothing is running, because each step checks its own
        /// state first.
        /// </summary>
        public void StopNewWesockAutoRefresh()
        {
            try
            {
                // The thread is aborted only while it is alive, so calling this twice, or before
                // the thread exists, does nothing.
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }
                // The connection is closed only when the socket reports it is connected, which
                // avoids closing one that was never opened.
                if (webSockForHostList != null && webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers get no sign that the stop
                // failed.
                RPCSuiteLog.WriteLogFile("Exception @ StopNewWesockAutoRefresh [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Listener on "Global\RPCRemoveMail" that reacts when the host is removed. It clears the
        /// service flags, may drop the saved remember-me state, starts the removal handling on
        /// another thread and sends an email alert naming the removed host.
        /// </summary>
        private void RemoveMailEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoveMail");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoveMailEvent: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoveMailEvent Received");
                            eventWaitHandle.Reset();
                            // ServiceStarted and ServiceType are both set to "0". Other code in
                            // this class, such as the "ip blocked" check in
                            // RenameBriveDor360PostRequest, reads these keys to tell whether the
                            // machine is still set up.
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            // ForceFullRM is a one-shot flag: when it is "1", RememberMe is
                            // cleared and the flag is reset to "0", so a later removal without the
                            // flag keeps the remembered login.
                            if (ini.Read("ForceFullRM", "General Settings") == "1")
                            {
                                ini.Write("RememberMe", "0", "General Settings");
                                ini.Write("ForceFullRM", "0", "General Settings");
                                // The checkboxes belong to the UI thread, so they are changed
                                // through Dispatcher.Invoke. Invoke blocks this listener until
                                // both boxes are cleared.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Remember_CheckBox.IsChecked = new bool?(false);
                                    SSORemember_CheckBox.IsChecked = new bool?(false);
                                }));
                            }
                            RPCSuiteLog.WriteLogFile("Before HandleHostRemovedMsg");
                            // HandleHostRemovedMsg runs on its own thread, so the email alert
                            // below is sent without waiting for it to finish.
                            new Thread(new ThreadStart(HandleHostRemovedMsg)).Start();
                            string Hostdesc = string.Empty;
                            IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                            // The removed host's name comes from HostDesc.ini, read with the
                            // Unicode-aware reader, under key "RemovedHostname" in the section
                            // named after the current user.
                            string usrstringdata = iniFileForUnicode.ReadUnicodeData("RemovedHostname", ini.Read("Username", "DesktopIconClick"));
                            try
                            {
                                // The stored name is expected to be Base64, and the decoded text
                                // is sent in the alert.
                                Hostdesc = Utilities.ConvertFromBase64(usrstringdata, "0");
                                SendRemoveEmailAlertRequest(Hostdesc);
                            }
                            catch (Exception)
                            {
                                // If decoding throws, the stored text is sent exactly as read, so
                                // an alert still goes out.
                                SendRemoveEmailAlertRequest(usrstringdata);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex2)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RenameMailEvent: " + ex2.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex3)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating end session event (",
                        num.ToString(),
                        ") at RenameMailEvent: ",
                        ex3.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Listener on "Global\RPCRenameMail". It reads a rename request saved as JSON, reports the
        /// new name to the server, sends a rename email alert with the old and new names, and may
        /// start a follow-up rename request on another thread.
        /// </summary>
        private void RenameMailEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameMail");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RenameMailEvent: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("RenameMailEvent Received");
                            eventWaitHandle.Reset();
                            IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            string userName = iniFile.Read("Username", "DesktopIconClick");
                            // The JSON is read from key "RenameUpdate" in HostDesc.ini under the
                            // user's section. An empty value skips the server update and the
                            // alert, but not the flag7 check further down.
                            string renameJson = iniFileForUnicode.ReadUnicodeData("RenameUpdate", userName);
                            RPCSuiteLog.WriteLogFile("RenameUpdate Json [" + renameJson + "]");
                            if (!string.IsNullOrEmpty(renameJson))
                            {
                                var serializer = new JavaScriptSerializer();
                                // MaxJsonLength is raised to its largest value so a long payload
                                // is not rejected by the serializer's default size limit.
                                serializer.MaxJsonLength = Int32.MaxValue;

                                RenameClass renameClass = serializer.Deserialize<RenameClass>(renameJson);
                                // HostAT is read from the section named after the user and is
                                // passed to the server call together with the new name.
                                string content = iniFile.Read("HostAT", iniFile.Read("Username", "DesktopIconClick"));
                                int num2 = 0;
                                ServerCommunicator serverCommunicator = new ServerCommunicator();
                                // flag5 in RegSettings chooses how newname is sent. When it is "1"
                                // the value is treated as Base64 and decoded first. Any other
                                // value, empty included, sends it as stored.
                                string isUseNewRenameNUpdateLogic = iniFile.Read("flag5", "RegSettings");
                                string txtserverdata = string.Empty;
                                if (isUseNewRenameNUpdateLogic == "1")
                                {
                                    // If the server returns text in txtserverdata, that text
                                    // replaces newname and is used in the alert. Otherwise the
                                    // name from the JSON is kept. num2 is passed by reference but
                                    // its value is not used afterwards.
                                    serverCommunicator.UpdateHostInfoScript(true, content, Utilities.ConvertFromBase64(renameClass.newname.Trim(), "0"), ref num2, ref txtserverdata);
                                    if (!string.IsNullOrEmpty(txtserverdata))
                                    {
                                        renameClass.newname = txtserverdata;
                                    }
                                }
                                else
                                {
                                    serverCommunicator.UpdateHostInfoScript(true, content, renameClass.newname.Trim(), ref num2, ref txtserverdata);
                                    if (!string.IsNullOrEmpty(txtserverdata))
                                    {
                                        renameClass.newname = txtserverdata;
                                    }
                                }
                                // The old name is taken from hostdesc in the JSON as is. The new
                                // name is the server's reply when there was one, otherwise the
                                // JSON value. On the flag5 path without a reply it is still the
                                // Base64 text, not the decoded name.
                                string RenamedHostStringOldname = renameClass.hostdesc;
                                string RenamedHostStringNewname = renameClass.newname;
                                RPCSuiteLog.WriteLogFile("RenamedHostStringOldname [" + RenamedHostStringOldname + "] RenamedHostStringNewname [" + RenamedHostStringNewname + "]");
                                this.SendRenameEmailAlert(RenamedHostStringOldname, RenamedHostStringNewname);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename json string is null/empty");
                            }
                            try
                            {
                                // flag7 is read from the user's section. Only the exact value "1"
                                // starts the follow-up request.
                                if (iniFile.Read("flag7", userName) == "1")
                                {
                                    RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling TordaNix rename api - 1]");
                                    // CallBriveDor360Rename runs on a separate STA thread. It
                                    // sleeps for 15 seconds first, and this listener returns to
                                    // waiting straight away.
                                    Thread thread = new Thread(new ThreadStart(this.CallBriveDor360Rename));
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling TordaNix rename api]");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure here is logged on its own, so it does not reach the
                                // handler that logs listener errors.
                                RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + ex.ToString() + "]");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex2)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RenameMailEvent: " + ex2.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex3)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating end session event (",
                        num.ToString(),
                        ") at RenameMailEvent: ",
                        ex3.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the form body for the follow-up rename request from values in RPCSettings.ini and
        /// sends it through RenameBriveDor360PostRequest. It runs on the thread started by
        /// RenameMailEvent.
        /// </summary>
        private void CallBriveDor360Rename()
        {
            // The request waits 15 seconds, so the host description read below is whatever
            // RegSettings holds at that later point.
            Thread.Sleep(15000);
            string url = "https://web1.service.example/rpcnew/api/v1/computer/rename";
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string userName = iniFile.Read("Username", "DesktopIconClick");
            string cloudBackupId = iniFile.Read("cloud_backup_id", userName);
            // The proxy topic is read from the AT section under a key equal to the user name. The
            // token is the ViewerAT key of the same section.
            string proxyTopic = iniFile.Read(userName, "AT");
            string Token = iniFile.Read("ViewerAT", "AT");
            // The host description is stored Base64-encoded and is decoded before it becomes the
            // new device name.
            string hostdesc = Utilities.ConvertFromBase64(iniFile.Read("Host Description", "RegSettings"), "0");
            string productVersion = iniFile.Read("ProductVersion", "General Settings");
            string proxyStringUsername = iniFile.Read("ProxyUsername", "LocalProxy");
            string proxyStringPassword = iniFile.Read("ProxyPassword", "LocalProxy");
            // Each field name and value is URL-encoded and the pairs are joined with "&". Example:
            // a host description "My PC" becomes "newdevice_name=My+PC", because
            // HttpUtility.UrlEncode turns a space into "+".
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(Token) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + HttpUtility.UrlEncode("newdevice_name") + "=" + HttpUtility.UrlEncode(hostdesc) + "&" + HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(cloudBackupId.ToString());
            this.RenameBriveDor360PostRequest(url, postData, productVersion, proxyStringUsername, proxyStringPassword);
        }

        /// <summary>
        /// Sends one form-encoded POST and only logs or acts on the reply. It returns nothing, so
        /// the caller cannot tell success from failure. A FORBIDDEN error with the description "ip
        /// blocked" signals a logout event and closes the window, unless the machine is set up as a
        /// service.
        /// </summary>
        private void RenameBriveDor360PostRequest(string url, string postData, string RPCVersion, string PorxyUsername, string ProxyPassword)
        {
            string text = string.Empty;
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so a 3xx reply comes back as a response and is not
            // reported as a success.
            httpWebRequest.AllowAutoRedirect = false;
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Timeout = HTTPTIMEOUT;
            // ReadWriteTimeout limits each read or write on the streams to 30 seconds. Timeout
            // covers GetRequestStream and GetResponse and takes its value from HTTPTIMEOUT.
            httpWebRequest.ReadWriteTimeout = 30000;
            httpWebRequest.Method = "POST";
            // The system default proxy is used with credentials only when both proxy user name and
            // password are set. With either one empty, the request keeps its default proxy
            // settings.
            if (!string.IsNullOrEmpty(PorxyUsername) && !string.IsNullOrEmpty(ProxyPassword))
            {
                httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                httpWebRequest.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
                httpWebRequest.Proxy.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
            }
            // ASCII encoding is enough here because URL-encoded text contains only ASCII
            // characters. ContentLength must equal this byte count, or the request fails when the
            // body is written.
            byte[] bytes = Encoding.ASCII.GetBytes(postData);
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.ContentLength = bytes.Length;
            httpWebRequest.UserAgent = "RemotePC Windows:" + RPCVersion;
            try
            {
                var requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
            }
            catch (Exception ex0)
            {
                RPCSuiteLog.WriteLogFile("exception @ Brivedor360 Rename request : [" + ex0.ToString() + "]");
                // If the body cannot be sent, the method logs the error and returns without trying
                // to read a reply.
                return;
            }
            try
            {
                // GetResponse throws a WebException for error status codes, so only successful or
                // redirect replies reach this block.
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var streamReader = new StreamReader(httpWebResponse.GetResponseStream());
                    var text2 = streamReader.ReadToEnd();
                    RPCSuiteLog.WriteLogFile("result : [" + text2 + "]");
                    var serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;

                    // The body is parsed as a JSON object. If it is not one, the cast yields null
                    // and the TryGetValue below throws, which the outer handler logs.
                    var responseData = serializer.DeserializeObject(text2) as Dictionary<string, object>;
                    object obj = new object();
                    string text3 = string.Empty;
                    string text4 = string.Empty;
                    // Any status other than 200, such as a redirect, ends the method here without
                    // reading any fields.
                    if (httpWebResponse == null || httpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        text = "NO INTERNET";
                        return;
                    }
                    if (responseData.TryGetValue("status", out obj))
                    {
                        string status = obj.ToString();
                        if (responseData.TryGetValue("code", out obj))
                        {
                            text3 = obj.ToString();
                        }
                        // The message is logged only when status is "OK" and code is "200". Any
                        // other combination is dropped without a log entry.
                        if (status == "OK" && text3 == "200" && responseData.TryGetValue("message", out obj))
                        {
                            text4 = obj.ToString();
                            RPCSuiteLog.WriteLogFile("BriveDor360 Rename Result : [" + text4 + "]");
                        }
                    }
                    httpWebResponse.Close();
                    streamReader.Close();
                }
            }
            catch (WebException ex)
            {
                // An error reply can carry a JSON body with a status and a list of errors. When no
                // response was received, for example on a timeout, ex.Response is null and the
                // handler at the end of this block logs the exception.
                try
                {
                    using (var responseStream = ex.Response.GetResponseStream())
                    {
                        using (var streamReader2 = new StreamReader(responseStream))
                        {
                            string errorStatus = string.Empty;
                            string text5 = string.Empty;
                            try
                            {
                                string text6 = streamReader2.ReadToEnd();
                                var javaScriptSerializer2 = new JavaScriptSerializer();
                                javaScriptSerializer2.MaxJsonLength = Int32.MaxValue;

                                var errorData = javaScriptSerializer2.DeserializeObject(text6) as Dictionary<string, object>;
                                object obj2 = new object();
                                // The first error's description is used. With an empty error list,
                                // FirstOrDefault gives null and the description stays null.
                                if (errorData.TryGetValue("status", out obj2))
                                {
                                    errorStatus = obj2.ToString();
                                    Login2FAuthentication.Error firstError = javaScriptSerializer2.Deserialize<Login2FAuthentication.RootObject>(text6).errors.FirstOrDefault();
                                    text5 = firstError?.description;
                                }
                            }
                            catch (Exception ex2)
                            {
                                // A body that is not the expected JSON is logged, and errorStatus
                                // stays empty, so the switch below takes the default branch.
                                RPCSuiteLog.WriteLogFile("Exception at BriveDor360 Rename " + ex2);
                            }
                            // Every status except FORBIDDEN logs the description and returns. Only
                            // FORBIDDEN goes on to the "ip blocked" check after the switch.
                            switch (errorStatus)
                            {
                                case "FORBIDDEN":
                                    break;
                                case "INTERNAL_SERVER_ERROR":
                                case "UNAUTHORIZED":
                                case "BAD_REQUEST":
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + text5);
                                    return;
                                default:
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + text5);
                                    return;
                            }
                            RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + text5);
                            // The description is compared in lower case, so "IP Blocked" and "ip
                            // blocked" both match. With a null description ToLower throws, and the
                            // handler below logs it.
                            if (text5.ToLower() == "ip blocked")
                            {
                                string serviceType = this.ini.Read("ServiceType", "General Settings").Trim();
                                string serviceStarted = this.ini.Read("ServiceStarted", "General Settings").Trim();
                                // ServiceType "2" or "3" with ServiceStarted "1" counts as a
                                // set-up machine, and the block is only logged. Example:
                                // ServiceType "3" and ServiceStarted "1" return here, while
                                // ServiceType "3" with ServiceStarted "0" goes on to log out.
                                if ((serviceType == "2" || serviceType == "3") && serviceStarted == "1")
                                {
                                    RPCSuiteLog.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - SC-RID360");
                                    return;
                                }
                                // The named manual-reset event is created or opened and set, so it
                                // stays signalled for any process that waits on
                                // "Global\Logoutforipblocked" until that process resets it.
                                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");
                                eventWaitHandle.Set();
                                RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ RIDrive360");
                                // Closing the window must happen on the UI thread, so it goes
                                // through Dispatcher.Invoke, which blocks this request thread
                                // until Close has run.
                                this.Dispatcher.Invoke(new Action(() => this.Close()));
                            }
                            return;
                        }
                    }
                }
                catch (Exception ex3)
                {
                    RPCSuiteLog.WriteLogFile("exception @ Brivedor360 Rename : [" + ex3.ToString() + "]");
                }
            }
            catch (Exception ex4)
            {
                // Anything not handled above, such as failing to parse a successful reply, ends
                // here and is only logged.
                RPCSuiteLog.WriteLogFile("exception @ Brivedor360 Rename outer catch : [" + ex4.ToString() + "]");
            }
        }

        /// <summary>
        /// Listener on "Global\RPCEndInSession". Each signal sends the stored end-session broadcast
        /// over the host-list websocket.
        /// </summary>
        private void EndSessionReceiveEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            eventWaitHandle.Reset();
                            // The message text is looked up under a key equal to the current user
                            // name in the "End Session Broadcast" section, so it must have been
                            // written there before the event is signalled.
                            string text = this.ini.Read(this.ini.Read("Username", "DesktopIconClick"), "End Session Broadcast");
                            // When the socket is null the message is dropped and only logged. It
                            // is not kept, so a later connection does not resend it.
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(text);
                                RPCSuiteLog.WriteLogFile("End session success: msg - " + text);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Ensession Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at EndSessionReceiveEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating end session event (",
                        num.ToString(),
                        ") at EndSessionReceiveEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as EndSessionReceiveEvent, on "Global\RPCInstantEndInSession". The message
        /// is read from "End_Instant_Session_Broadcast" and sent over the instant-session
        /// websocket, not the host-list socket.
        /// </summary>
        private void EndInstantSessionReceiveEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCInstantEndInSession");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("InstantEndSession: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("InstantEndSession Received");
                            eventWaitHandle.Reset();
                            string text = this.ini.Read(this.ini.Read("Username", "DesktopIconClick"), "End_Instant_Session_Broadcast");
                            // Only a null socket is checked. A socket that exists but is
                            // disconnected gets the send call, and any error it throws is logged
                            // by the handler below.
                            if (this.webSockForInstant != null)
                            {
                                this.webSockForInstant.SendData(text);
                                RPCSuiteLog.WriteLogFile("End Instant session success: msg - " + text);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("End Instant session Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at EndInstantSessionReceiveEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating end session event (",
                        num.ToString(),
                        ") at EndInstantSessionReceiveEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Listener on "Global\RPCRemoteRebootEvent". Each signal sends the user's "RemoteReboot
        /// Broadcast" text over the host-list websocket, the same way end-session messages are
        /// sent.
        /// </summary>
        private void RemoteRebootReceiveEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoteReboot: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoteReboot Received");
                            eventWaitHandle.Reset();
                            // As with end-session messages, the text is read under the user-name
                            // key when the signal arrives, so the signalling process must store it
                            // first.
                            string text = this.ini.Read(this.ini.Read("Username", "DesktopIconClick"), "RemoteReboot Broadcast");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(text);
                                RPCSuiteLog.WriteLogFile("RemoteReboot send  success: msg - " + text);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("RemoteReboot send Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RemoteRebootEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating end session event (",
                        num.ToString(),
                        ") at RemoteRebootEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Listener on "Global\RPCAllowWindowsLogin". Each signal records that Windows login is
        /// allowed for the current user and then refreshes the allow-login state.
        /// </summary>
        private void EnableWindowsLoginEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCAllowWindowsLogin");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EnableWindowsLogin: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("EnableWindowsLogin Received");
                            eventWaitHandle.Reset();
                            this.ini.Read(this.ini.Read("Username", "DesktopIconClick"), "RemoteReboot Broadcast");
                            string text2 = this.ini.Read("Username", "DesktopIconClick");
                            // The setting is stored in the AWL section under a key equal to the
                            // user name, with "1" for allowed. DisableWindowsLoginEvent writes "0"
                            // to the same key.
                            this.ini.Write(text2, "1", "AWL");
                            // The codec JSON setting is changed only when App.ProductName equals
                            // this one literal name. For other product names only the INI value
                            // changes.
                            if ("RemotePC" == App.ProductName)
                            {
                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                            }
                            // UpdateAllowWindowsLogin is called with false here and in
                            // DisableWindowsLoginEvent. The new state comes from the AWL value
                            // written above, not from this argument.
                            this.UpdateAllowWindowsLogin(false);
                            RPCSuiteLog.WriteLogFile("Enable windows login successful with machine configured");
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at EnableWindowSLoginEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while creating enable windows login event (",
                        num.ToString(),
                        ") at EnableWindowSLoginEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of EnableWindowsLoginEvent on "Global\RPCBlockWindowsLogin". It writes "0"
        /// to the user's AWL key and turns the codec JSON setting off for the one matching product
        /// name.
        /// </summary>
        private void DisableWindowsLoginEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCBlockWindowsLogin");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DisableWindowsLogin: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("DisableWindowsLogin Received");
                            eventWaitHandle.Reset();
                            this.ini.Read(this.ini.Read("Username", "DesktopIconClick"), "RemoteReboot Broadcast");
                            string text2 = this.ini.Read("Username", "DesktopIconClick");
                            // This overwrites whatever the enable listener stored, so the last
                            // signal handled decides the stored value.
                            this.ini.Write(text2, "0", "AWL");
                            if (App.ProductName == "RemotePC")
                            {
                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                            }
                            this.UpdateAllowWindowsLogin(false);
                            RPCSuiteLog.WriteLogFile("Disable windows login successful with machine configured");
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at DisableWindowsLoginEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while disabling windows login event (",
                        num.ToString(),
                        ") at DisableWindowsLoginEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Listener on "Global\RPCProxyLatencyUpdate". Each signal starts PnoUpdateForCodec on a
        /// new STA thread, so the listener can wait again while the update runs.
        /// </summary>
        private void FetchCodecProxyPnoEvent()
        {
            int num = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWaitHandle = null;
                    if (eventWaitHandle == null)
                    {
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCProxyLatencyUpdate");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("FetchCodecProxyPnoEvent: Waiting");
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("FetchCodecProxyPnoEvent Received");
                            eventWaitHandle.Reset();
                            // Signals that arrive close together each start their own thread, and
                            // the thread that finishes last decides what the codec JSON holds.
                            Thread thread = new Thread(new ThreadStart(this.PnoUpdateForCodec));
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                        }
                        catch (ThreadAbortException)
                        {
                            eventWaitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at FetchCodecProxyPnoEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex2)
                {
                    Thread.Sleep(1000);
                    num++;
                    RPCSuiteLog.WriteLogFile(string.Concat(new string[]
                    {
                        "Exception while Fetching Codec Pno value event (",
                        num.ToString(),
                        ") at FetchCodecProxyPnoEvent: ",
                        ex2.Message
                    }));
                    if (num >= 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the "pno" value from RegSettings, a comma list of "url:latency" pairs, into the
        /// nearest-server JSON for the codec. Example: "a:30,b:45" gives
        /// {"nearestServers":{"server-1":{"url":"a","latency":30},"server-2":{"url":"b","latency":45}},"preferredServer":null}.
        /// </summary>
        private void PnoUpdateForCodec()
        {
            string text = this.ini.Read("pno", "RegSettings");
            // An empty value leaves the codec JSON unchanged.
            if (text != string.Empty)
            {
                string[] array = text.Split(new char[]
                {
                    ','
                });
                // Server names are numbered from 1 in list order, so the first pair becomes
                // "server-1".
                int num = 1;
                var jsonObj = new Newtonsoft.Json.Linq.JObject();
                var serverJsonObj = new Newtonsoft.Json.Linq.JObject();
                string[] array2 = array;
                for (int i = 0; i < array2.Length; i++)
                {
                    try
                    {
                        string text2 = array2[i];
                        // Only the first two fields are used, so an address with a port breaks the
                        // pair: "host:443:30" gives url "host" and latency 443.
                        string[] array3 = text2.Split(new char[]
                        {
                            ':'
                        });
                        var fileNameObj = new Newtonsoft.Json.Linq.JObject();
                        fileNameObj["url"] = array3[0];
                        // Convert.ToInt32 accepts only whole numbers. "3.5" or an empty field
                        // throws and ends up in the catch below.
                        fileNameObj["latency"] = Convert.ToInt32(array3[1]);
                        string name = "server-" + num.ToString();
                        serverJsonObj[name] = fileNameObj;
                        num++;
                    }
                    catch (Exception ex)
                    {
                        // One bad entry cancels the whole update. A pair with no colon, such as an
                        // empty item from a trailing comma, or a latency that is not a whole
                        // number, returns before anything is sent to the codec.
                        RPCSuiteLog.WriteLogFile("Exception at PnoUpdateForCodec: " + ex.Message);
                        return;
                    }
                }
                jsonObj["nearestServers"] = serverJsonObj;
                // preferredServer is always written as null, so an update through this method
                // always clears any preferred server.
                jsonObj["preferredServer"] = null;
                // The codec JSON gets the complete object in one call, only after every pair has
                // parsed.
                CodecJson.Instance.UpdateJsonProxySettingNearestServers(jsonObj);
            }
        }
    }
}
