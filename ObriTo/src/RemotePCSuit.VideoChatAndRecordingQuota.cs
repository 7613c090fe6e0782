/*
 * Sends attended-admin credential checks over a broker WebSocket and starts video chats with
 * remote machines, carrying each message either over a socket or through the settings INI plus a
 * named global event. It also keeps the recording quota setting and prunes old recordings to fit
 * that quota, and adds or removes desktop shortcuts for hosts. Most steps read RPCSettings.ini or
 * HostDesc.ini in a section keyed by the login username from the DesktopIconClick section, so that
 * value must be set before these paths run. Named events such as Global\RPCHostValidation,
 * Global\RPCVideoChatToHost and Global\RPCVideoChatFromHost let other processes exchange signals
 * with this window, with the data itself left in INI entries. videoChatobjectsdict holds at most
 * one viewer-side chat window per machine id.
 */
using ObriTo.Common;
using System;
using GalviRio;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Web.Script.Serialization;
using System.Web;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using WebSocketClient;
using System.Timers;
using System.Web.UI;
using System.Net.Sockets;
using System.Management;
using System.ServiceProcess;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using ObriTo.Common;
using System.Windows.Shapes;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
       /// <summary>
       /// Connects to the attended broker, sends adminAuthMsg once, then blocks the calling thread
       /// in a receive loop until the socket closes. The only message type it acts on is
       /// "validatecred": it records a failure text for the host description, clears stored Windows
       /// credentials, and signals a per-host named event so that whatever waits for the answer can
       /// continue.
       /// </summary>
       public void CreateWebSocketForAttendedAdminAuth(string urltype,string macid,string adminAuthMsg)
       {
          

               // The host username is looked up in the section named by macid, and that username
               // then names the sections holding the broker address and access token.
               IniFile ini = new IniFile("RPCSettings.ini");
               string vusername = ini.Read("Username","DesktopIconClick");
               string username = ini.Read("HostUserName", macid);
               string broker = ini.Read("AttendedBroker", username);
               string accesstoken = ini.Read("Access_token", username);
               string script_hostdesc = ini.Read("Script_hostdesc", username);

               // urltype is appended right after the machine_id value with nothing in between, so
               // a non-empty urltype has to bring its own separator, such as a leading "&", to
               // form another query parameter.
               var WebSocketUrl = "wss://" + broker + "/proxy/remotehosts?username="+ username+ "&action=connect" + "&token=" + accesstoken + "&machine_id=" + ini.Read("ID", "General Settings").Trim()+urltype;

               String strProxyIP = string.Empty;
               String strProxyPort = string.Empty;
               String strProxyURL = string.Empty;
               String strProxyUserName = string.Empty;
               String strProxyPassword = string.Empty;
               // Only proxy types "1" and "2" read proxy settings. With any other type, or an
               // empty proxy IP, strProxyURL stays empty while the user name and password are
               // still passed to the client as read.
               String strProxyType = ini.Read("proxytype", "Proxy Settings");
               if ((strProxyType == "1") || (strProxyType == "2"))
               {
                   strProxyIP = ini.Read("proxyip", "Proxy Settings");
                   strProxyPort = ini.Read("proxyport", "Proxy Settings");
                   strProxyUserName = ini.Read("username", "Proxy Settings");
                   strProxyPassword = ini.Read("password", "Proxy Settings");
                   if (!string.IsNullOrEmpty(strProxyIP))
                   {
                       strProxyURL = "http://" + strProxyIP + ":" + strProxyPort;
                   }
               }
               RPCWebSocketClient webSocketbroker = null;
               int wscreationcount = 0;

               // Retries without end. The count is never reset inside the loop, so failures 1 to
               // 20 each wait 500 ms (about 10 s in total), and every failure from the 21st on
               // waits 120000 ms, which is two minutes.
               while (true)
               {
                   RPCSuiteLog.WriteLogFile("Creating WebsockBroker Auto Refresh");
                   // Any client left from a failed attempt is closed if still connected and
                   // dropped before a new one is built, so only one client exists at a time.
                   if (webSocketbroker != null)
                   {
                       if (webSocketbroker.isConnected)
                           webSocketbroker.CloseConnection();
                       webSocketbroker = null;
                   }
                   webSocketbroker = new RPCWebSocketClient(WebSocketUrl, strProxyURL, strProxyUserName, strProxyPassword);
                   if (webSocketbroker.isConnected)
                       break;
                   wscreationcount++;
                   if (wscreationcount < 21)
                       Thread.Sleep(500);
                   else
                   {
                       Thread.Sleep(120000);

                   }
               }
               wscreationcount = 0;
               // The loop above exits only with a connected client, so the auth message is sent
               // exactly once per call, before any reply is read.
               if (webSocketbroker.isConnected)
               {
                   webSocketbroker.SendData(adminAuthMsg);
                   RPCSuiteLog.WriteLogFile("MessageTo success: msg SendAdminAuthBox");

               }

               // Each pass blocks in the receive call. The loop also ends if isConnected turns
               // false without the closed-connection text being returned.
               while (webSocketbroker.isConnected)//If you are already connected to broker
               {
                   string recieveData = webSocketbroker.RecieveDataAsString();
                       RPCSuiteLog.WriteLogFile("AdminAuthBox Response : " + recieveData);
                   // A closed socket shows up as this literal reply text. The auth box window is
                   // closed and its field cleared before the method returns.
                   if (recieveData == "ConnectionClosed")//If socket connection is closed in the middle of  waiting for receive
                   {
                       webSocketbroker = null;
                       authbox.Close();
                       authbox = null;
                       return;
                   }
                    // Host list broadcasts are skipped without parsing, because the same broker
                    // connection also carries them.
                    if (!recieveData.Contains("\"type\":\"host_details\"") && !recieveData.Contains("\"type\":\"incremental_host_details\""))
                    {
                        try
                        {
                            JavaScriptSerializer serializer = new JavaScriptSerializer();

                            // A JSON object deserializes to a dictionary, which is enumerated
                            // below as key/value pairs. A top-level array or null makes the
                            // foreach throw, and that is caught and logged further down.
                            System.Collections.ICollection jc = serializer.DeserializeObject(recieveData) as System.Collections.ICollection;
                            String type = string.Empty, ack = string.Empty, hostdesc = string.Empty,hostip = string.Empty;

                            ini.Read("Username", "DesktopIconClick");
                            // Keys are matched without regard to case, so "Type" and "type" fill
                            // the same variable. A key whose JSON value is null throws on
                            // ToString, and the whole message is dropped to the catch.
                            foreach (KeyValuePair<string, object> keyVal in jc)
                            {

                                if (keyVal.Key.ToLower() == "type")
                                {
                                    type = keyVal.Value.ToString();
                                }
                                else if (keyVal.Key.ToLower() == "ack")
                                {
                                    ack = (keyVal.Value).ToString();
                                }
                                else if (keyVal.Key.ToLower() == "hostdesc")
                                {
                                    hostdesc = (keyVal.Value).ToString();
                                }
                                else if (keyVal.Key.ToLower() == "hostip")
                                {
                                    hostip = (keyVal.Value).ToString();
                                }

                            }

                            if (!string.IsNullOrEmpty(type))
                            {
                                switch (type.ToLower())
                                {

                                    

                                    // A reply of this type reports whether the credentials the
                                    // broker checked were accepted.
                                    case ("validatecred"):

                                        RPCSuiteLog.WriteLogFile("Type " + type + " received from broker");

                                        if (!string.IsNullOrEmpty(ack))
                                        {
                                            
                                            // Ack "0" means rejected. The error text is stored
                                            // under the host description so the auth box for that
                                            // host can show it, and the saved Windows user name
                                            // and password in the section named by hostip are
                                            // blanked so they are not offered again.
                                            if (ack == "0")
                                            {
                                                authboxStatus[hostdesc] = "You must enter valid credentials of an administrator account";
                                                ini.Write("WinUsername", "", hostip);
                                                ini.Write("WinPassword", "", hostip);
                                            }

                                            // Signalled for any non-empty ack, accepted or not.
                                            // The host description in the name keeps each host's
                                            // waiter separate. Because the handle is disposed
                                            // right after Set, only a waiter that already holds an
                                            // open handle to this manual-reset event sees it, and
                                            // that waiter has to reset it itself.
                                            EventWaitHandle eventHide1 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostValidation"+hostdesc);
                                            eventHide1.Set();
                                            eventHide1.Dispose();
                                            RPCSuiteLog.WriteLogFile("Global\\RPCHostValidation set");

                                        }
                                        break;







                                    // Unrecognised types are logged and ignored, and the loop goes
                                    // on waiting.
                                    default:
                                        RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                        break;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                            }


                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call: " + ex.Message);
                        }
                       


                    }
                   
               }
                 
           
       }
        #region Private Methods

        /// <summary>
        /// Marking the event handled stops the context menu from opening on this menu item.
        /// </summary>
        private void optionsToolStripMenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same suppression as for the options item.
        /// </summary>
        private void helpToolStripMenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

      
       
        /// <summary>
        /// Clears the shared flag that other handlers check to tell whether the host list's context
        /// menu is open.
        /// </summary>
        private void GroupHostListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            isContextMenuOpened = false;
        }

        #endregion
          /// <summary>
          /// Requests a video meeting from the web API, opens the viewer's chat window on the host
          /// URL, then sends the guest URL to the selected machine. Nothing happens unless
          /// ExecuteURL reports success and the body contains "OK" somewhere, since a plain
          /// substring test is used. Any exception is logged with its stack trace only.
          /// </summary>
          private void CallVideoChatAPI(GroupListDataModel selectedItem)
        {
            String vusername = ini.Read("Username", "DesktopIconClick");
            String proxy_topic = ini.Read(vusername, "AT");
            String token = ini.Read("ViewerAT", "AT");

            try
            {
                // Builds a form-encoded body of the form token=<viewer token>&proxy_topic=<topic>,
                // reading the token and the topic from the AT section.
                String str = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token).Trim() + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic).Trim();
                string LocalPCSuitURL =  "https://web1.videomeeting.example/rpcnew/api/video/meeting/url";

                String strResult = string.Empty;
                bool bFlag = ExecuteURL(LocalPCSuitURL, ref strResult, str);
                if (bFlag)
                {
                    RPCSuiteLog.WriteLogFile("Chat API Response - Result [" + strResult + "]");
                   
                    
                    if (!string.IsNullOrWhiteSpace(strResult) && strResult.Contains("OK"))
                    {
                        string hosturl = string.Empty;
                        string guesturl = string.Empty;
                        try
                        {
                            // MaxJsonLength is raised to Int32.MaxValue so that a long response is
                            // not rejected by the serializer's default size limit.
                            VideoChatAPIResponse vClass = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<VideoChatAPIResponse>(strResult);
                            hosturl = vClass.message.meetingInfo.host_url;
                            guesturl = vClass.message.meetingInfo.guest_url;
                           
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ CallVideoChatAPI JavaScriptSerializer " + ex.Message);
                        }
                        string key = selectedItem.MachineID;
                        // Keeps at most one chat window per machine. If one exists it is closed
                        // and the loop checks again. The loop can end only once the key is gone,
                        // so closing a VideoChat has to remove its entry through
                        // RemoveideoChatobjectsFromdict, or the loop never exits.
                        while (true)
                        {
                            if (!videoChatobjectsdict.ContainsKey(key))
                            {
                                objvideoChat = new VideoChat(hosturl, selectedItem.MachineID, selectedItem.MachineName, this);
                                videoChatobjectsdict.Add(key, objvideoChat);
                                objvideoChat.Show();
                                // Switching Topmost on and then off brings the new window to the
                                // front without pinning it above other windows.
                                objvideoChat.Topmost = true;
                                objvideoChat.Topmost = false;
                                objvideoChat.Activate();
                                break;
                            }
                            else
                            {
                                objvideoChat = videoChatobjectsdict[key] as VideoChat;
                                objvideoChat.Close();
                            }
                        }
                        RPCSuiteLog.WriteLogFile("VideoChat - VideoChatHostUrl ProcessStart Successful....hostUrl = " + hosturl);
                        // A MESSAGE_TO envelope addressed by machine id and user topic. Its
                        // guest_url and viewername fields are the same ones
                        // WaitForRPCVideoChatFromHostEvent reads from VideoChatHostJson on the
                        // receiving side.
                        string broadCastmessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\""+selectedItem.MachineID+ "\",\"to_username\":\""+selectedItem.UserTopic+"\",\"message_details\":{\"type\":\"VideoMeeting\",\"guest_url\":\"" + guesturl + "\",\"viewername\":\"" + Environment.MachineName + "\"}}";

                        // For service types "2" and "3" with the service running, the service
                        // process delivers the message. In every other case it goes straight out
                        // over this window's socket.
                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {
                            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                String ExeEventName = "Global\\RPCVideoChatToHost";
                                // The message is written to the "MessageTo Broadcast" section,
                                // keyed by the login username, before the event is set, so the
                                // service finds it in place when it wakes.
                                ini.Write(ini.Read("Username", "DesktopIconClick"), broadCastmessage.ToString(),
                                          "MessageTo Broadcast");
                                EventWaitHandle eventHide = new EventWaitHandle(false, EventResetMode.ManualReset, ExeEventName);
                                eventHide.Set();
                                RPCSuiteLog.WriteLogFile("MessageTo Broadcast : " + ExeEventName + " Event Set.");


                            }
                            else
                            {

                                SendHostMessage (broadCastmessage);


                            }
                        }
                        else
                        {

                            SendHostMessage( broadCastmessage);



                        }
                       

                    }
                   

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CallVideoChatAPI "+ex.StackTrace);
            }
        }
        #region videochat
        /// <summary>
        /// Waits for video chat requests from the host and opens a video chat window for each
        /// </summary>
        private void WaitForRPCVideoChatFromHostEvent()
        {
            // Counts failures to create the event handle. It is never reset, so the fifth such
            // failure over the thread's life ends the method.
            int index = 0;
            RPCSuiteLog.WriteLogFile("WaitForRPCVideoChatFromHostEvent Start");
            // Outer loop: each pass makes a fresh handle to the named event. Control returns here
            // after the inner loop gives up on its handle.
            while (true)
            {
                try
                {
                    EventWaitHandle eventVideoChat = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCVideoChatFromHost");
                    bool recreateEvent = false;
                    while (!recreateEvent)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost: Waiting");
                            // Blocks until another process sets the event. The event is
                            // manual-reset, so Reset is needed right after waking, or every later
                            // WaitOne would return at once.
                            eventVideoChat.WaitOne();
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost Received");
                            eventVideoChat.Reset();

                            String vusername = ini.Read("Username", "DesktopIconClick");
                            // The sender leaves the chat details as JSON in the HostChatUrl
                            // section, keyed by the login username, before it sets the event.
                            String dummy = ini.Read(vusername,"HostChatUrl");
                            //Background thread to receive RPCVideoChatFromHost to  VideoChatGuestUrl              

                            JavaScriptSerializer serializer1 = new JavaScriptSerializer();
                            serializer1.MaxJsonLength = int.MaxValue;
                            var vcObject = serializer1.Deserialize<VideoChatHostJson>(dummy);
                            // Each chat runs on its own STA thread because LaunchVideoChatHost
                            // shows a WPF window modally, which needs an STA thread and blocks
                            // until the window closes. This loop can therefore go straight back to
                            // waiting.
                            Thread videoChatthread = new Thread(() => LaunchVideoChatHost(vcObject.guest_url,vcObject.viewername));
                            videoChatthread.SetApartmentState(ApartmentState.STA);
                            videoChatthread.Start();
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl ProcessStart Successful...vcObject.host_url = " + vcObject.guest_url);


                        }
                        catch (ThreadAbortException ex)
                        {
                            RPCSuiteLog.WriteLogFile("ThreadAbortException @ WaitForRPCVideoChatFromHostEvent [" + ex.ToString() + "]");
                            // A thread abort closes the handle and ends the watcher for good.
                            eventVideoChat.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ WaitForRPCVideoChatFromHostEvent: " + ex.ToString());
                            // Any other failure, such as unparsable JSON, leaves the inner loop so
                            // that the outer loop creates a new handle before waiting again.
                            recreateEvent = true;
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ WaitForRPCVideoChatFromHostEvent Outer catch block[" + ex.ToString() + "]");
                    return;
                }
                catch (Exception ex)
                {
                    // Failures here come mainly from creating the event handle. Each one waits a
                    // second before the next try.
                    Thread.Sleep(1000);
                    index++;
                    RPCSuiteLog.WriteLogFile("Exception while creating VideoChatFromHost event (" + index + ") at VideoChatFromHost: " + ex.Message);
                    if (index >= 5)
                        return;
                }
            }
        }

        private void ChatIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hover image. The leave handler below puts back the normal one.
            if (sender is Image)
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/chat-hover@1x.png", UriKind.Relative));
        }

        private void ChatIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Image)
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/chat@1x.png", UriKind.Relative));
        }

        /// <summary>
        /// Sends a message to a host over the host list socket when that field is set, without
        /// checking whether it is connected. Otherwise it opens a temporary socket with the
        /// "_videochat" suffix and sends only if that socket connects. Failures are logged with the
        /// message text but not the exception.
        /// </summary>
        private void SendHostMessage(string broadCastMessage)
        {
            try
            {
                if (webSockForHostList != null)
                {
                        webSockForHostList.SendData(broadCastMessage);
                    RPCSuiteLog.WriteLogFile("VideoChatToHost success: msg - " + broadCastMessage);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("VideoChatToHost Unsuccessful as Socket was null");
                    RPCWebSocketClient webSockForDummy = Common.CommonUtilityFunctions.CreateTempWebSocket("_videochat");
                    if (webSockForDummy != null)
                    {
                        if (webSockForDummy.isConnected)
                        {
                            webSockForDummy.SendData(broadCastMessage);
                            RPCSuiteLog.WriteLogFile("VideoChatToHost success: msg - " + broadCastMessage);
                        }
                    }

                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Sending msg VideoChatToHost : msg - " + broadCastMessage);
            }
        }

        /// <summary>
        /// Shows the chat window for a chat started from the other side; the caller passes the
        /// guest URL as hosturl. The null machine id and the lack of any entry in
        /// videoChatobjectsdict keep these windows apart from the viewer-side ones. ShowDialog
        /// blocks until the window closes, so the thread that runs this ends with the window.
        /// </summary>
        private void LaunchVideoChatHost(string hosturl,string viewername)
        {
            try
            {

                VideoChat videoChatForHost = new VideoChat(hosturl, null, viewername, this)
                {
                    Title = viewername + " - Video Chat"
                };
                videoChatForHost.ShowDialog();

            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception @ LaunchVideoChatHost: " + ex.Message); }
        }

        /// <summary>
        /// Removes a machine's chat window entry. Blank keys and absent keys are ignored, which
        /// makes repeated calls harmless.
        /// </summary>
        public void RemoveideoChatobjectsFromdict(String key)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(key) && videoChatobjectsdict.ContainsKey(key))
                {
                    videoChatobjectsdict.Remove(key);
                }
            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception @ RemoveideoChatobjectsFromdict: " + ex.Message); }

        }
        #endregion videochat
          private void Border_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed inside the border closes the user suggestion list.
            CollapseUserIntellisense();
        }

        private void chkRecording_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void chkRecording_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void chkRecording_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves the auto-record flag as "1" in the login user's section, enables the quota box,
        /// and passes the current quota text, exactly as typed, to the preference JSON.
        /// </summary>
        private void chkRecording_Checked(object sender, RoutedEventArgs e)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            ini.Write("RecordingAutomatically", "1", ini.Read("Username", "DesktopIconClick"));
            RecordingQuotaTB.IsEnabled = true;
            
            PerformanceCodecJson.Instance.UpdateJsonSettingPreferenceSettings(true, RecordingQuotaTB.Text);
        }

        /// <summary>
        /// Mirror of the checked handler: stores "0", disables the quota box, and still passes the
        /// quota text along.
        /// </summary>
        private void chkRecording_Unchecked(object sender, RoutedEventArgs e)
        {
                IniFile ini = new IniFile("RPCSettings.ini");
            ini.Write("RecordingAutomatically", "0", ini.Read("Username", "DesktopIconClick"));
            RecordingQuotaTB.IsEnabled = false;
            PerformanceCodecJson.Instance.UpdateJsonSettingPreferenceSettings(false, RecordingQuotaTB.Text);
        }

        private void chkRecording_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the leave handler has to clear
            // it or the hand cursor would stay everywhere.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void chkRecording_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Checks the quota text, caps it, and saves it without leading zeros to the INI and the
        /// preference JSON. For example, "00250" is saved as "250", and "000" is saved as an empty
        /// string, which CheckRecordingSpaceLimit treats as no limit. Text too large for Int32
        /// throws in Convert.ToInt32, and the empty catch then drops the change unsaved.
        /// </summary>
        private void RecordingQuotaTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string modifytext = string.Empty;
                try
                {
                     modifytext = RecordingQuotaTB.Text.Trim().TrimStart(new char[] {'0'});
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("E @ removing leading zeros");
                }

                // Whitespace-only text returns without saving anything, which leaves the
                // previously stored limit in place.
                if (string.IsNullOrEmpty(RecordingQuotaTB.Text.Trim()) && RecordingQuotaTB.Text.Length > 0)
                {
                    return;
                }
                // Text that IsTextpresentt flags, for example non-digits arriving by paste past
                // the key filters, is not saved.
                if (IsTextpresentt(RecordingQuotaTB.Text))
                {
                    e.Handled = true;
                    return;
                }
                if (!string.IsNullOrEmpty(RecordingQuotaTB.Text.ToString()))
                {
                    // Values over 40000 are capped. Setting Text raises this handler again with
                    // "40000", which saves that value, and this call then saves "40000" as well.
                    // For example, "50000" typed ends up stored as 40000, with the caret placed at
                    // the end.
                    if (Convert.ToInt32(RecordingQuotaTB.Text.ToString()) > 40000)
                    {
                        RecordingQuotaTB.Text = "40000";
                        RecordingQuotaTB.Focus();
                        RecordingQuotaTB.SelectionStart = RecordingQuotaTB.Text.Length;
                        modifytext = "40000";
                       
                        
                    }
                }
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("RecordingLimit", modifytext, ini.Read("Username", "DesktopIconClick"));
                // The auto-record flag passed along is read back from the INI rather than from the
                // checkbox, so it is whatever was last saved.
                PerformanceCodecJson.Instance.UpdateJsonSettingPreferenceSettings(ini.Read("RecordingAutomatically", ini.Read("Username", "DesktopIconClick")) == "1", modifytext);

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Filters keys before they reach the quota box: digits, numpad digits, Backspace, Delete
        /// and the Left and Right arrows get through. Pressing either Ctrl key sets bLeftCntrol,
        /// and this handler does not clear it. While it is set, any key whose enum value is at
        /// least Key.A gets through, which lets Ctrl+A, Ctrl+C and Ctrl+V work. Everything else,
        /// including Tab, is blocked here.
        /// </summary>
        private void RecordingQuotaTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                bLeftCntrol = true;
            }
            if (((e.Key >= Key.D0) && (e.Key <= Key.D9)) || ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) || (e.Key == Key.Back || e.Key == Key.Delete))
            {
                e.Handled = false;
            }
            else if (bLeftCntrol && (e.Key >= Key.A))
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes the recording folder, adds up the .mp4 recordings in it, and deletes the
        /// oldest ones while their total is over the user's quota. Every stage has its own catch,
        /// so a failure only logs and skips that stage.
        /// </summary>
        public void CheckRecordingSpaceLimit()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("before calling Get And Set AutoRecording Path");
                // Runs first so that the RecFilePath read below reflects the current recording
                // location.
                GetAndSetAutoRecordingPath();
                RPCSuiteLog.WriteLogFile("Checking Space for Recording");
                IniFile ini = new IniFile("RPCSettings.ini");
                string _deafultUsername = ini.Read("Username", "DesktopIconClick");
                IniFileForUnicode inidesc = new IniFileForUnicode("HostDesc.ini");
                // Each file's location is built as this path plus the file name, so the stored
                // path must end with a directory separator for the Delete calls to find the files.
                string recfilepath = inidesc.ReadUnicodeData("RecFilePath",_deafultUsername);
                string limit = ini.Read("RecordingLimit", ini.Read("Username", "DesktopIconClick"));
                double allowedlimit = 0;
                try
                {
                    if (!String.IsNullOrEmpty(limit))
                    {
                        // The limit is in megabytes, for example 500 becomes 500 × 1,048,576 =
                        // 524,288,000 bytes. An empty or unreadable limit leaves this at 0, which
                        // means no limit, as in the callers' "0" check.
                        allowedlimit = Convert.ToDouble(limit) * (1048576);
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ CheckRecordingSpaceLimit - converting to bytes [" + ex.ToString() + "]");
                }
                // With no recording path stored, no files are counted or deleted.
                if (!String.IsNullOrEmpty(recfilepath))
                {
                    List<RecordingFilelist> filelist = new List<RecordingFilelist>();
                    Int64 sizeused = 0;
                    string recordingfilenamepattern = "Recording";
                    string performancefilenamepattern = "SessionRecord";

                    DirectoryInfo directoryInfo = new DirectoryInfo(recfilepath);
                    // Two name patterns are searched. A file whose name contains both "Recording"
                    // and "SessionRecord" is found by both searches, but is listed and counted
                    // only once.
                    var dir1 = directoryInfo.GetFileSystemInfos("*" + recordingfilenamepattern + "*");
                    var dir2 = directoryInfo.GetFileSystemInfos("*" + performancefilenamepattern + "*");
                    try
                    {
                        for (int i = 0; i < dir1.Length; i++)
                        {
                            // Directories are left out, and the extension test is case-sensitive,
                            // so a file ending in ".MP4" is neither counted nor deleted.
                            if (dir1[i].GetType() == typeof(System.IO.FileInfo) && dir1[i].Extension == ".mp4")
                            {
                                FileInfo inf = (FileInfo)dir1[i];
                                filelist.Add(new RecordingFilelist() { name = inf.Name, LastWrittenTime = inf.LastWriteTime, location = recfilepath + inf.Name, size = inf.Length });
                                sizeused += inf.Length;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CheckRecordingSpaceLimit - classic for loop [" + ex.ToString() + "]");
                    }
                    try
                    {
                        for (int i = 0; i < dir2.Length; i++)
                        {
                            if (dir2[i].GetType() == typeof(System.IO.FileInfo) && dir2[i].Extension == ".mp4")
                            {
                                FileInfo inf = (FileInfo)dir2[i];
                                if (filelist.Any(f => f.name == inf.Name))
                                    continue;
                                filelist.Add(new RecordingFilelist() { name = inf.Name, LastWrittenTime = inf.LastWriteTime, location = recfilepath + inf.Name, size = inf.Length });
                                sizeused += inf.Length;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CheckRecordingSpaceLimit - performance for loop [" + ex.ToString() + "]");
                    }
                    try
                    {
                        // Sorted oldest first by last write time, so the deletion loop starts with
                        // the oldest recording.
                        var LfilelistinOrder = filelist.OrderBy(o => o.LastWrittenTime).ToList();
                        // For example, with a limit of 500 MB (524,288,000 bytes) and recordings
                        // of 300, 200 and 100 MB, oldest first, the 600 MB total is over the
                        // limit. The 300 MB file is deleted, which leaves 300 MB, and the loop
                        // stops.
                        if (allowedlimit > 0 && sizeused > allowedlimit)
                        {
                            if (filelist.Count() > 0)
                            {

                                
                                int count = LfilelistinOrder.Count();
                                if (count > 0)
                                {
                                    // Once over quota, the oldest files are deleted until the total is
                                    // back under the limit; the newest is kept. A file that fails to
                                    // delete is logged and skipped.
                                    for (int i = 0; i < count - 1 && sizeused > allowedlimit; i++)
                                    {
                                        try
                                        {

                                            if (File.Exists(LfilelistinOrder[i].location))
                                            {
                                                File.Delete(LfilelistinOrder[i].location);
                                            }
                                            // The size comes off the total even when the file was
                                            // already gone. If Delete throws, this line is skipped
                                            // and the total stays unchanged, so a newer file may
                                            // be deleted in its place.
                                            sizeused -= LfilelistinOrder[i].size;
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("E @ Deleting file - CheckRecordingSpaceLimit [" + LfilelistinOrder[i].location + "][" + ex.ToString() + "]");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile(" CheckRecordingSpaceLimit UsedSpace [" + sizeused + "][ MaxLimit [" + allowedlimit + "]");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CheckRecordingSpaceLimit - Inner [" + ex.ToString() + "]");
                    }

                }

            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("E @ CheckRecordingSpaceLimit - outer [" + ex.ToString() + "]"); }

        }
        /// <summary>
        /// Adds up the byte length of every file under folder, recursing into each subfolder, so
        /// the recursion goes as deep as the folders nest. An unreadable folder throws to the
        /// caller.
        /// </summary>
        long folderSize(DirectoryInfo folder)
        {
            long totalSize = 0;

            foreach (FileInfo file in folder.GetFiles())
            {
                totalSize += file.Length;
            }

            foreach (DirectoryInfo subFolder in folder.GetDirectories())
            {
                totalSize += folderSize(subFolder);
            }

            return totalSize;
        }

        /// <summary>
        /// On any tab change, shows "0" in the quota box when no limit is stored or the stored
        /// limit is "0". Setting the text raises the TextChanged handler, which saves the value
        /// again.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string limit = ini.Read("RecordingLimit", ini.Read("Username", "DesktopIconClick"));
                if (string.IsNullOrEmpty(limit) || limit == "0")
                {
                    // Guards against the event firing before the quota box has been assigned.
                    if (RecordingQuotaTB != null)
                        RecordingQuotaTB.Text = "0";
                }
            }
            catch (Exception)
            {
            }
        }

        private void RecordingQuotaTB_KeyDown(object sender, KeyEventArgs e)
        {
            // A second filter on the quota box: anything that is not a number key, Delete,
            // Backspace or Tab is marked handled.
            e.Handled = !IsNumberKey(e.Key) && !IsDelOrBackspaceOrTabKey(e.Key);
        }

        /// <summary>
        /// Adds a File Transfer desktop shortcut for the right-clicked host, asking before it
        /// replaces an existing one. Every successful create records the shortcut in HostDesc.ini
        /// as MachineID=MachineName in the section "ShortCut_" plus the login username. Exceptions
        /// from creating the shortcut are swallowed, and in that case no message is shown.
        /// </summary>
        private void ContextMenuFTShortcut_Click(object sender, RoutedEventArgs e)
        {
            if (ContextMenuClickedItem != null && ContextMenuClickedItem.ContextMenuFileTransferShortcutHeader.Trim() == "Add File Transfer")
            {
                bool No_Duplicate_filename;
                bool No_Duplicate_MachineName;
                string Duplicated_FileName;
                bool already_replaced = false;
                // Fills the two flags and the clashing file name that decide the branches below.
                // The branches act on the values as named.
                CheckAnylnkFileExistedWithSameMacid(ContextMenuClickedItem.MachineID, "FT", out No_Duplicate_filename, out No_Duplicate_MachineName, out Duplicated_FileName);
                if (No_Duplicate_MachineName)
                {
                    // The desktop shortcut name that this action itself gives a machine's File
                    // Transfer link.
                    String Machinename_with_RemoteSupportPostFix = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + ContextMenuClickedItem.MachineName + "_File Transfer.lnk";
                    if (File.Exists(Machinename_with_RemoteSupportPostFix))
                    {
                        already_replaced = true;
                    }
                    if (already_replaced)
                    {

                        ShortcutReplaceWindow shortcutreplace = new ShortcutReplaceWindow(ContextMenuClickedItem.MachineName);

                        shortcutreplace.Owner = this;
                        shortcutreplace.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The owner window is dimmed to 0.3 opacity while the modal replace prompt
                        // is open, and restored to full after it closes.
                        this.Opacity = 0.3;
                        shortcutreplace.ShowDialog();
                        shortcutreplace.Opacity = 1;
                        this.Opacity = 1;
                        // Declining the prompt ends the whole action with no change.
                        if (!shortcutreplace.bReplace)
                        {
                            RPCSuiteLog.WriteLogFile("We have skipped shortcut replacement");
                            return;
                        }
                        try
                        {
                            CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, true);


                            IniFileForUnicode dummyini = new IniFileForUnicode("HostDesc.ini");
                            dummyini.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);

                            DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is replaced", false);
                            return;
                        }
                        catch (Exception ex)
                        {

                        }
                    }


                    // A clash between the shortcut name found and the host's name asks before it
                    // replaces the shortcut under the clashing name. Any other case creates a new
                    // shortcut named after the host.
                    if (Duplicated_FileName.ToString() == ContextMenuClickedItem.MachineName.ToString() || File.Exists(Machinename_with_RemoteSupportPostFix))
                    {
                        RPCSuiteLog.WriteLogFile("Shorcut is replacing");
                        ShortcutReplaceWindow shortcutreplace = new ShortcutReplaceWindow(Duplicated_FileName);
                        shortcutreplace.Owner = this;
                        shortcutreplace.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;

                        shortcutreplace.ShowDialog();
                        shortcutreplace.Opacity = 1;
                        this.Opacity = 1;
                        if (shortcutreplace.bReplace)
                        {



                            try
                            {
                                CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), Duplicated_FileName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, shortcutreplace.bReplace);


                                IniFileForUnicode dummyini = new IniFileForUnicode("HostDesc.ini");
                                dummyini.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);

                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is replaced", false);

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("We have skipped shortcut replacement");
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Existing shortcut name and host description is different, so creating shortcut with hostdescription name");

                            CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, true);


                            IniFileForUnicode dummyini = new IniFileForUnicode("HostDesc.ini");
                            dummyini.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);

                            DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is created", false);

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
                
                // Also runs after the block above whenever that block did not return, so its
                // message can follow one already shown there.
                if (No_Duplicate_filename)
                {
                     DisplayGeneralMessage(" Shortcut is already existed with name " + Duplicated_FileName, false);
                }
                else if (!No_Duplicate_filename && !No_Duplicate_MachineName)
                {
                    try
                    {
                        CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, true);
                        IniFileForUnicode dummyini = new IniFileForUnicode("HostDesc.ini");
                        dummyini.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);

                        DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is created", false);

                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }


        /// <summary>
        /// Deletes every desktop shortcut that points at the right-clicked host as a remote access
        /// ("RA") link for the viewer's current access token, and drops its HostDesc.ini record.
        /// Only links whose target info splits on "|" into the expected fields are matched.
        /// </summary>
        private void ContextMenuDeleteRemoteAccessShortcut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                IniFileForUnicode inidesc = new IniFileForUnicode("HostDesc.ini");
                string Loginuser = ini.Read("Username", "DesktopIconClick");
                String DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                DirectoryInfo dir = new DirectoryInfo(DesktopPath);
                FileInfo[] files = dir.GetFiles("*.lnk");

                foreach (var file in files)
                {
                    string filepath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + file;
                    string destinfo = string.Empty;
                    // Reads the shortcut's target details into destinfo. An empty result means the
                    // link is skipped.
                    GetShortcutInfo(filepath, out destinfo, "");

                    if (!string.IsNullOrEmpty(destinfo))
                    {

                        string[] splitinfo = destinfo.Split(new char[] { '|' });
                        // The current token is read from the AT section under the login username,
                        // so only shortcuts made with this login's token match.
                        string currentat = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");

                        // Six-field info keeps the token at index 2 and the "RA" marker at index
                        // 4. Any other layout expects the marker at index 3. Info with fewer than
                        // four fields throws on that index, and the outer catch then ends the scan
                        // for the rest of the desktop.
                        if (splitinfo.Count() == 6)
                        {
                            if (splitinfo[0] == ContextMenuClickedItem.MachineID && (splitinfo[2] == currentat) && (splitinfo[4] == "RA"))
                            {
                                // The loop carries on after a match, so duplicate shortcuts for
                                // the same host are all removed, and the message is shown once per
                                // deleted file.
                                File.Delete(filepath);
                                inidesc.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + Loginuser);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                            }
                        }
                        else if (splitinfo[0] == ContextMenuClickedItem.MachineID && (splitinfo[2] == currentat) && (splitinfo[3] == "RA"))
                        {
                            File.Delete(filepath);
                            inidesc.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + Loginuser);
                            DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ContextMenuDeleteRemoteAccessShortcut_Click [" + ex.ToString() + "]");
            }
        }

    }
}
