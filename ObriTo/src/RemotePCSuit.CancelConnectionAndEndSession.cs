/*
 * Tears down remote connections from the host list window, ends remote sessions, walks the visual
 * tree and turns on instant-access hosting. CancelOngoingConnection and EndSession share the same
 * cleanup. Each looks up the viewer process in ViewerProcessIdForHostsDictionary, kills it, and
 * drops the host from OnlineHoststryingConnection, clearing updatingConnectionStatus once that
 * dictionary is empty. Each also builds the same EndInsession JSON message and writes it to the
 * ini under the current username before signalling the global RPCEndInSession event.
 * EndSessionButton_Click is the click path into EndSession, after a network check and a short
 * guard against clicks that follow a connect click. instantAccessButton_Click reads instant-access
 * settings from the ini, makes sure a host key exists, stores registration data and updates the
 * status area, or opens an upgrade dialog instead.
 */
using WebSocketClient;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Web;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    /// 

    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Resets a host row whose connection is in progress or active. The row comes from the
        /// DataContext of the event's original source, or from CancelHeldItem when e is null, so
        /// code with no click event passes null. A row showing the close icon takes the full
        /// teardown path and returns early; any other row is just collapsed back to its idle look.
        /// </summary>
        private void CancelOngoingConnection(RoutedEventArgs e, GroupListDataModel CancelHeldItem)
        {
            try
            {
              // Cleared first, so even the early return for a null row leaves bConnectClick false.
              bConnectClick = false;   
              // Only passed by ref into ConvertToBase64 when the hostdesc field is built; its
              // value is not read afterwards in this method.
              bool IsAceesed = false;
              GroupListDataModel HeldItem = null;
              // If OriginalSource is not a FrameworkElement, this line throws a
              // NullReferenceException, which the outer catch absorbs before the list refresh at
              // the end still runs.
              if (e != null)
                  HeldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
              else
              {
                  HeldItem = CancelHeldItem;
              }
              // This return leaves from inside the try, so GroupHostListView.Items.Refresh at the
              // end of the method does not run for a null row.
              if (HeldItem == null)
              {
                  RPCSuiteLog.WriteLogFile("Since HeldItem is null return");
                  return;
              }
              try
              {
                  // Failures here are swallowed so that the rest of the cancellation still runs.
                  RPCSuiteLog.WriteLogFile("@@@@ KillShortcutModule");
                  KillShortcutModule(HeldItem.MachineID);
              }
              catch(Exception){}
              // An exact string comparison against the icon path, so it must match the value that
              // marks a connecting or connected row byte for byte.
              if (HeldItem.ArrowIcon == "/Resources/hostlist_closeicon.png")
              {
                  CancelConnectionPerformanceViewer(HeldItem);
                  collapseAllOnlineList(HeldItem.MachineName);
                  try
                  {
                      // The event name is built from the machine name, for example "PC1" gives
                      // Global\PC1CancelEvent. Opening a named manual-reset event with an existing
                      // name joins that event, and Set leaves it signalled until something resets
                      // it. Creating or opening a Global\ name can throw, which is logged here
                      // without stopping the teardown.
                      string CancelEventName = @"Global\" + HeldItem.MachineName + "CancelEvent";
                       EventWaitHandle CancelEvent = new EventWaitHandle(false, EventResetMode.ManualReset, CancelEventName);
                       CancelEvent.Set();
                  }
                  catch (Exception ex)
                   {
                      RPCSuiteLog.WriteLogFile(" E @ AC [" + ex.ToString() + "]");
                   }
                  // TryGetValue leaves procid at 0 when the host has no entry. 0 then means "no
                  // viewer", and the kill plus end-session broadcast block below is skipped
                  // entirely.
                  int procid = 0;
                  ViewerProcessIdForHostsDictionary.TryGetValue(HeldItem.MachineName, out procid);
                  if (procid != 0)
                  {
                      try
                      {
                          // The entry is removed before the kill, so it is gone even if
                          // KillProcessByID throws. The catch below still removes the host from
                          // OnlineHoststryingConnection.
                          ViewerProcessIdForHostsDictionary.Remove(HeldItem.MachineName);
                          KillProcessByID(procid,false);
                          if (OnlineHoststryingConnection.ContainsKey(HeldItem.MachineName))
                          {
                             OnlineHoststryingConnection.Remove(HeldItem.MachineName);
                             // updatingConnectionStatus drops to false only when the last host
                             // still trying to connect is removed.
                             if (OnlineHoststryingConnection.Count == 0)
                                 updatingConnectionStatus = false;
                          }
                      }
                      catch (Exception)
                      {
                        // Same bookkeeping as the success path, so a viewer that already exited
                        // does not leave the host counted as connecting.
                        if (OnlineHoststryingConnection.ContainsKey(HeldItem.MachineName))
                        {
                            OnlineHoststryingConnection.Remove(HeldItem.MachineName);
                            if (OnlineHoststryingConnection.Count == 0)
                                updatingConnectionStatus = false;
                        }

                        RPCSuiteLog.WriteLogFile("Unexpected Close of Viewer occured");
                      }
                      try
                      {
                          if (HeldItem != null)
                          {
                              HeldItem.ConnectionStatus = string.Empty;
                              HeldItem.ShowArrowIcon = Visibility.Collapsed;
                              HeldItem.ShowArrowIcon = Visibility.Collapsed;
                              HeldItem.ShowAnimation = Visibility.Collapsed;
                              if (!string.IsNullOrEmpty(HeldItem.MachineName))
                              {
                                  string JSonMessage = string.Empty;
                                  try
                                  {
                                      if (!string.IsNullOrEmpty(HeldItem.HostVersion))  
                                      Convert.ToInt32(HeldItem.HostVersion.Replace(".", ""));
                                  }
                                  catch (Exception)
                                  {

                                  }
                                  // Placeholders are filled with String.Replace rather than
                                  // string.Format, so the literal braces of the JSON need no
                                  // escaping. {2} gets UserTopic, {3} MachineID, {0} the base64
                                  // form of MachineName and {1} this computer's name. A null
                                  // replacement value simply removes its placeholder.
                                  JSonMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}"; 
                                    
                                  JSonMessage = JSonMessage.Replace("{2}", HeldItem.UserTopic);
                                  JSonMessage = JSonMessage.Replace("{3}", HeldItem.MachineID);
                                  JSonMessage = JSonMessage.Replace("{0}", Utilities.ConvertToBase64(HeldItem.MachineName,ref IsAceesed));   
                                  JSonMessage = JSonMessage.Replace("{1}", Environment.MachineName);

                                  // The ini.Write arguments are key, value and section, as in the
                                  // other calls in this file. The message is stored under the
                                  // logged-in username in section End Session Broadcast before the
                                  // event is set, so it is already in place when the event is
                                  // signalled.
                                  ini.Write(ini.Read("Username", "DesktopIconClick"), JSonMessage, "End Session Broadcast");
                                  try
                                  {
                                      EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                      EndInSessionEvent.Set();
                                  }
                                  catch (Exception ex)
                                  {
                                      RPCSuiteLog.WriteLogFile(" E @ AC1 [" + ex.ToString() + "]");
                                  }
                                  RPCSuiteLog.WriteLogFile("^^^^End Session event set");

                                  // Hides the end-session and connect controls and clears the
                                  // selection flag once the message has gone out.
                                  HeldItem.ArrowToolTip = "";
                                  HeldItem.ShowEndSession = Visibility.Collapsed;   
                                  HeldItem.IsItemSelected = false;                                                       
                                  HeldItem.ShowConnectButton = Visibility.Collapsed;
                              }
                              else
                              {
                                  RPCSuiteLog.WriteLogFile("End Session was unsuccessful as machine name couldm't be found");
                              }
                          }
                      }
                      catch (Exception ex)
                      {
                        RPCSuiteLog.WriteLogFile("Exception @ Click on arrow button [" + ex.ToString() + "]");                                   
                      }
                   
                  }


                  // Runs whether or not a viewer process was found, returning the row to its idle
                  // look: white background, up-arrow icon, no status text or animation.
                  HeldItem.GridBgColour = "#FFFFFF";
                  HeldItem.ArrowIcon = "/Resources/uparrow.png";
                  HeldItem.ShowArrowIcon = Visibility.Collapsed;
                  HeldItem.ShowConnectionStatus = Visibility.Collapsed;
                  HeldItem.ShowAnimation = Visibility.Collapsed;
                  HeldItem.ConnectionStatus = "";
                  // With the List setting at "0", the state text is reset to the online string and
                  // then hidden.
                  if (ini.Read("List", "General Settings") == "0")
                  {
                      HeldItem.DisplayState = ObriTo.Properties.strings.String_Online;
                      HeldItem.ShowState = Visibility.Collapsed;
                  }
                  // For accounts that are not plain users, the key button is hidden unless
                  // AllowPasswordChange is "1".
                  if (!App.IsUser && HeldItem.AllowPasswordChange != "1")
                  {
                      HeldItem.ShowKeyButton = Visibility.Collapsed;                    
                  }
                  HeldItem.ShowTextBox = Visibility.Visible;
                  HeldItem.ShowAnimation = Visibility.Collapsed;
                  // Deselects the row through SelectGridHostItem so that its selection side
                  // effects are undone as well.
                  if (HeldItem.IsSelected)
                      SelectGridHostItem(HeldItem, false);    
                     


                  // The same machine can appear as a separate object in several groups. This finds
                  // its own group, excluding Recently Accessed, by comparing Groupinfonumber with
                  // group_info converted to Int64. A value that cannot be converted throws into
                  // the outer catch, which skips the remaining group resets.
                  GroupListDataModel RecentGroupObj = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name != ObriTo.Properties.strings.RECENTLY_ACCESSED && x.Groupinfonumber == Convert.ToInt64(HeldItem.group_info));  
    
                  if (RecentGroupObj != null)
                  {
                          // The copy is matched by MachineID and given the same idle reset as
                          // HeldItem.
                          GroupListDataModel grouphost = RecentGroupObj != null ? RecentGroupObj.Children.ToList().FirstOrDefault(x => x.MachineID == HeldItem.MachineID) : null;
                          if (grouphost != null)
                          {
                            grouphost.ConnectionStatus = string.Empty;
                            grouphost.ShowArrowIcon = Visibility.Collapsed;    
                            grouphost.ShowAnimation = Visibility.Collapsed;   
                            grouphost.ArrowToolTip = "";
                            grouphost.ShowEndSession = Visibility.Collapsed;
                            grouphost.ShowConnectButton = Visibility.Collapsed;

                            grouphost.GridBgColour = "#FFFFFF";
                            grouphost.ArrowIcon = "/Resources/uparrow.png";
                            grouphost.ShowConnectionStatus = Visibility.Collapsed;                 
                            if (grouphost.IsSelected)                 
                               SelectGridHostItem(grouphost, false);                
                          }
                  }
                      // The Recently Accessed copy gets the full reset too. Unlike the copy in the
                      // host's own group, it shows the connect button again when selected, and
                      // shows the file-transfer button when IsFTButtonVisible says so.
                      GroupListDataModel RecentlyAccessedGrpObj = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED);
                      if (RecentlyAccessedGrpObj != null)
                      {
                          GroupListDataModel grouphost = RecentlyAccessedGrpObj != null ? RecentlyAccessedGrpObj.Children.ToList().FirstOrDefault(x => x.MachineID == HeldItem.MachineID) : null;
                          if (grouphost != null)
                          {
                              collapseAllOnlineList(grouphost.MachineName);
                              grouphost.GridBgColour = "#FFFFFF";
                              grouphost.ArrowIcon = "/Resources/uparrow.png";
                              grouphost.ShowArrowIcon = Visibility.Collapsed;
                              grouphost.ShowConnectionStatus = Visibility.Collapsed;
                              grouphost.ConnectionStatus = "";
                              grouphost.ShowAnimation = Visibility.Collapsed;
                              if (ini.Read("List", "General Settings") == "0")
                              {
                                  grouphost.DisplayState = ObriTo.Properties.strings.String_Online;
                                  grouphost.ShowState = Visibility.Collapsed;
                              }
                              if (!App.IsUser && grouphost.AllowPasswordChange != "1")
                              {
                                  grouphost.ShowKeyButton = Visibility.Collapsed;
                              }
                              grouphost.ShowTextBox = Visibility.Visible;
                              grouphost.ShowAnimation = Visibility.Collapsed;
                              if (grouphost.IsSelected)
                              {                  
                                  grouphost.ShowConnectButton = Visibility.Visible;
                                  if (IsFTButtonVisible(grouphost))
                                    grouphost.ShowFTButton = Visibility.Visible;
                                  else
                                    grouphost.ShowFTButton = Visibility.Collapsed;
                              }
                          }
                      }
                      // The copy in the ShareComputer group is handled exactly like the Recently
                      // Accessed copy.
                      GroupListDataModel ShareComputerGrpObj = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == ObriTo.Properties.strings.ShareComputer);
                      if (ShareComputerGrpObj != null)
                      {
                          GroupListDataModel grouphost = ShareComputerGrpObj != null ? ShareComputerGrpObj.Children.ToList().FirstOrDefault(x => x.MachineID == HeldItem.MachineID) : null;
                          if (grouphost != null)
                          {
                              collapseAllOnlineList(grouphost.MachineName);
                              grouphost.GridBgColour = "#FFFFFF";
                              grouphost.ArrowIcon = "/Resources/uparrow.png";
                              grouphost.ShowArrowIcon = Visibility.Collapsed;
                              grouphost.ShowConnectionStatus = Visibility.Collapsed;
                              grouphost.ConnectionStatus = "";
                              grouphost.ShowAnimation = Visibility.Collapsed;
                              if (ini.Read("List", "General Settings") == "0")
                              {
                                  grouphost.DisplayState = ObriTo.Properties.strings.String_Online;
                                  grouphost.ShowState = Visibility.Collapsed;
                              }
                              if (!App.IsUser && grouphost.AllowPasswordChange != "1")
                              {
                                  grouphost.ShowKeyButton = Visibility.Collapsed;
                              }
                              grouphost.ShowTextBox = Visibility.Visible;
                              grouphost.ShowAnimation = Visibility.Collapsed;
                              if (grouphost.IsSelected)
                              {
                                  grouphost.ShowConnectButton = Visibility.Visible;
                                  if (IsFTButtonVisible(grouphost))
                                    grouphost.ShowFTButton = Visibility.Visible;
                                  else
                                    grouphost.ShowFTButton = Visibility.Collapsed;
                              }
                          }
                      }
                      // Leaves from inside the try, so the final list refresh is not reached on
                      // this path.
                      return;
              }
              else
              {                      
                      // This path is for a row without the close icon: the expanded row collapses
                      // to height 36 and any host-key error is hidden.
                      collapseAllOnlineList(HeldItem.MachineName);
                      HeldItem.ShowState = Visibility.Collapsed;
                      if (HeldItem.ShowErrorHostKey == Visibility.Visible)
                      {
                          HeldItem.ShowErrorHostKey = Visibility.Collapsed;
                      }                     
                      HeldItem.GridHeight = 36;
                       if (HeldItem.GridHeight == 90 || HeldItem.GridHeight == 140)
                       {                        
                           HeldItem.ShowState = Visibility.Collapsed;
                           HeldItem.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                           HeldItem.ShowArrowIcon = Visibility.Collapsed;
                           HeldItem.GridBgColour = "#FFFFFF";
                           HeldItem.GridHeight = 36;
                           HeldItem.ShowTextBox = Visibility.Collapsed;
                           HeldItem.ShowConnectButton = Visibility.Collapsed;
                           HeldItem.ShowFTButton = Visibility.Collapsed;
                           HeldItem.ShowKeyButton = Visibility.Collapsed;
                           HeldItem.ShowConnectionStatus = Visibility.Collapsed;
                           HeldItem.ShowErrorHostKey = Visibility.Collapsed;
                           HeldItem.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
                           HeldItem.ErrorHostKey = string.Empty;                          
                           
                        }
                       else
                       {
                           // These three transient messages are cleared. Any other non-empty
                           // status is kept and shown with the animation below.
                           if (HeldItem.ConnectionStatus == "Unable to Connect" || HeldItem.ConnectionStatus== "Enter a valid key" || HeldItem.ConnectionStatus == "Cancelling connection...")
                           {
                               HeldItem.ConnectionStatus = "";
                           }
                           HeldItem.GridHeight = 36;
                           HeldItem.GridBgColour = "#ECF6F6";
                           HeldItem.ArrowIcon = "/Resources/uparrow.png";
                           HeldItem.ShowArrowIcon = Visibility.Collapsed;
                         
                           // A status that survives the clearing is shown with its animation while
                           // the input controls stay hidden. With no status, the key text box is
                           // shown again.
                           if (HeldItem.ConnectionStatus != string.Empty && HeldItem.ConnectionStatus != null)
                            {
                                HeldItem.ShowConnectionStatus = Visibility.Visible;
                                HeldItem.ShowTextBox = Visibility.Collapsed;
                                HeldItem.ShowConnectButton = Visibility.Collapsed;
                                HeldItem.ShowFTButton = Visibility.Collapsed;
                                HeldItem.ShowKeyButton = Visibility.Collapsed;
                                HeldItem.ShowAnimation = Visibility.Visible;
                            }
                            else
                            {
                                HeldItem.ShowConnectionStatus = Visibility.Collapsed;                               
                                HeldItem.ShowTextBox = Visibility.Visible;
                                HeldItem.ShowAnimation = Visibility.Collapsed;
                            }       
                       }                                            
                     }
            }
            catch (Exception ex)
            {
                string StrException = ex.Message;
            }

            // Reached only by the collapse path and by the exception path. It makes the list view
            // re-read the changed item properties.
            GroupHostListView.Items.Refresh(); 
        }

        
   


        /// <summary>
        /// Ends the session for the row that owns the clicked button. Nothing happens when no
        /// network is available or when a connect click happened moments before.
        /// </summary>
        private void EndSessionButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (!this.IsNetWorkAvailable()) return;
                GroupListDataModel HeldItem = (sender as FrameworkElement).DataContext as GroupListDataModel;
                string UserName = ini.Read("Username", "DesktopIconClick");
                // The last connect-click time is stored in a section named after the current
                // username.
                string strconnectbuttonclicktime = ini.Read("ConnectButtonClickTime", UserName);
                if (!string.IsNullOrEmpty(strconnectbuttonclicktime))
                {
                    long nconnectclick = Convert.ToInt64(strconnectbuttonclicktime);
                    // The year, month, day, hour, minute and second are concatenated without zero
                    // padding. With minute 14, seconds 10 and 12 give ...1410 and ...1412, a
                    // difference of 2. Seconds 8 and 10 give ...148 and ...1410, a difference of
                    // 1262. A stored value that is not numeric throws into the catch below, so no
                    // session is ended.
                    long nCurrentTime = Convert.ToInt64(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString());
                    long nDiff = nCurrentTime - nconnectclick;

                    RPCSuiteLog.WriteLogFile("^^^^^^^ nDiff Connect Click [" + nDiff.ToString() + "]");
                    // Only differences of 1 or 2 block the end session; a difference of 0 or a
                    // negative one lets it proceed.
                    if (nDiff < 3 && nDiff > 0)
                    {
                        string reason = "Connect Button Click, blocking endsession";
                        RPCSuiteLog.WriteLogFile("EndSession Click [" + reason + "]");
                        return;
                    }
                }

                if (HeldItem != null)
                {
                    RPCSuiteLog.WriteLogFile("Initiate Endsession");
                    EndSession(HeldItem);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("EndSession Click ");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionButton_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Builds and delivers the EndInsession message for heldItem. With bShowMsgbox true, the
        /// user must confirm first, and the viewer process and whiteboard toolbar are also closed.
        /// With it false, the message is sent and the row buttons are reset with no prompt and no
        /// process cleanup.
        /// </summary>
        private void EndSession(GroupListDataModel heldItem, bool bShowMsgbox = true)
        {
             string hostdesc = string.Empty;
            bool bIsAccessed = false;
            try
            {
                // A host with MachineOS 1 gets a base64-encoded machine name in hostdesc; any
                // other host gets the name unchanged.
                if (heldItem.MachineOS == 1)
                {
                    hostdesc = Utilities.ConvertToBase64(heldItem.MachineName,ref bIsAccessed);
                }
                else
                {
                   hostdesc = heldItem.MachineName;                     
                }

               // The decoded name is passed to the confirmation box as its display text.
               string textToShow = Utilities.ConvertFromBase64(heldItem.MachineName,"0");

                if (bShowMsgbox)
                {

                    // If the user declines, nothing is sent and nothing is cleaned up.
                    if (ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_RemoteSessionIsActiveMessage, ObriTo.Common.CommonUtilityFunctions.YesNoQuestion, textToShow) == true)
                {
                        if (!string.IsNullOrEmpty(heldItem.MachineName))
                        {
                            string JSonMessage = string.Empty;
                            try
                            {
                                if (!string.IsNullOrEmpty(heldItem.HostVersion))
                                Convert.ToInt32(heldItem.HostVersion.Replace(".", ""));
                            }
                            catch (Exception)
                            {

                            }
                    
                           // Same placeholder filling as in CancelOngoingConnection, except that
                           // hostdesc here depends on MachineOS.
                           JSonMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";
                           JSonMessage = JSonMessage.Replace("{2}", heldItem.UserTopic);
                           JSonMessage = JSonMessage.Replace("{3}", heldItem.MachineID);
                           JSonMessage = JSonMessage.Replace("{0}", hostdesc);   
                           JSonMessage = JSonMessage.Replace("{1}", Environment.MachineName);
                         
                            ini.Write(ini.Read("Username", "DesktopIconClick"),  JSonMessage, "End Session Broadcast");

                           
                            // A MachineOS 1 host is reached only through the ini message and the
                            // global event. Other hosts are sent the message over a temporary
                            // WebSocket.
                            if (heldItem.MachineOS == 1)
                            {

                                ini.Write(ini.Read("Username", "DesktopIconClick"), JSonMessage, "End Session Broadcast");
                                try
                                {
                                    EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                    EndInSessionEvent.Set();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile(" E @ ES [" + ex.ToString() + "]");
                                }
                            }
                            else
                            {
                                                             
                                
                                try
                                {
                                    // The message is sent only when the temporary client reports a
                                    // connection. The thread pauses one second between sending and
                                    // closing. An unconnected client sends nothing and does not
                                    // trigger the event fallback; only an exception does.
                                    WebSocketClient.RPCWebSocketClient client = ObriTo.Common.CommonUtilityFunctions.CreateTempWebSocket("_endinsession");
                                    if (client != null && client.isConnected)
                                    {
                                        client.SendData(JSonMessage);
                                        Thread.Sleep(1000);
                                        client.CloseConnection();
                                        client = null;
                                    }

                                }
                                catch (Exception)
                                {
                                    // Fallback when the WebSocket path throws: the event is
                                    // signalled so the ini message written above is used instead.
                                    try
                                    {
                                        EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                        EndInSessionEvent.Set();
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile(" E @ ES1 [" + ex.ToString() + "]");
                                    }
                                    RPCSuiteLog.WriteLogFile("End Session event set");
                                }
                            }
                            // Clears the end-session tooltip and controls whether or not the
                            // message went out.
                            heldItem.ArrowToolTip = "";
                            heldItem.ShowEndSession = Visibility.Collapsed;                            
                            heldItem.IsItemSelected = false;
                            heldItem.ShowConnectButton = Visibility.Collapsed;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("End Session was unsuccessful as machine name couldm't be found");
                        }
                        try
                        {
                            // Same viewer cleanup as in CancelOngoingConnection. A missing entry
                            // leaves procid at 0 and skips the kill.
                            collapseAllOnlineList(heldItem.MachineName);
                            int procid = 0;
                            ViewerProcessIdForHostsDictionary.TryGetValue(heldItem.MachineName, out procid);
                            if (procid != 0)
                            {
                                try
                                {
                                    ViewerProcessIdForHostsDictionary.Remove(heldItem.MachineName);                                    
                                    KillProcessByID(procid,false);
                                    if (OnlineHoststryingConnection.ContainsKey(heldItem.MachineName))
                                    {
                                        OnlineHoststryingConnection.Remove(heldItem.MachineName);
                                        if (OnlineHoststryingConnection.Count == 0)
                                            updatingConnectionStatus = false;
                                    }
                                }
                                catch (Exception)
                                {
                                    if (OnlineHoststryingConnection.ContainsKey(heldItem.MachineName))
                                    {
                                        OnlineHoststryingConnection.Remove(heldItem.MachineName);
                                        if (OnlineHoststryingConnection.Count == 0)
                                            updatingConnectionStatus = false;
                                    }

                                    RPCSuiteLog.WriteLogFile("Unexpected Close of Viewer occured");
                                }
                            }                            
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            // The toolbar is looked up by the Pipe_HostDesc field, not by
                            // heldItem. It is removed from the dictionary before it is closed.
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar wb))
                            {
                                if (wb != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    wb.Close();
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        return;

                    }                
                }
                else
                {

                    // Silent path: the same message and delivery, but no confirmation box, viewer
                    // kill or toolbar close.
                    string JSonMessage;
                    if (!string.IsNullOrEmpty(heldItem.MachineName))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(heldItem.HostVersion))
                                Convert.ToInt32(heldItem.HostVersion.Replace(".", ""));
                        }
                        catch (Exception)
                        {

                        }
                        JSonMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";
                        JSonMessage = JSonMessage.Replace("{2}", heldItem.UserTopic);
                        JSonMessage = JSonMessage.Replace("{3}", heldItem.MachineID);
                        JSonMessage = JSonMessage.Replace("{0}", hostdesc);  
                        JSonMessage = JSonMessage.Replace("{1}", Environment.MachineName);

                        ini.Write(ini.Read("Username", "DesktopIconClick"), JSonMessage, "End Session Broadcast");
                        if (heldItem.MachineOS == 1)
                        {                                                    
                            ini.Write(ini.Read("Username", "DesktopIconClick"), JSonMessage, "End Session Broadcast");
                            try                               
                            {
                                EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                EndInSessionEvent.Set();
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile(" E @ ES2 [" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            try
                            {
                                WebSocketClient.RPCWebSocketClient client = ObriTo.Common.CommonUtilityFunctions.CreateTempWebSocket("_endinsession");
                                if (client != null && client.isConnected)
                                {
                                    client.SendData(JSonMessage);
                                    Thread.Sleep(1000);
                                    client.CloseConnection();
                                    client = null;
                                }

                            }
                            catch (Exception)
                            {
                                try
                                {
                                    EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                    EndInSessionEvent.Set();
                                }
                                catch(Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile(" E @ ES3 [" + ex.ToString() + "]");
                                }
                                RPCSuiteLog.WriteLogFile("End Session event set");
                            }
                        }
                        heldItem.ArrowToolTip = "";
                        heldItem.ShowEndSession = Visibility.Collapsed;                       
                        heldItem.IsItemSelected = false;
                        heldItem.ShowConnectButton = Visibility.Collapsed;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                RPCSuiteLog.WriteLogFile("End Session UnauthorizedAccessException Exception: " + ex.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("End Session Exception: " + ex.Message);
                try
                {
                    string textToShow = Utilities.ConvertFromBase64(heldItem.MachineName,"0");
                    // If the user confirms again, a simpler message is sent through the ini and
                    // the event only.
                    if (ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_RemoteSessionIsActiveMessage, ObriTo.Common.CommonUtilityFunctions.YesNoQuestion, textToShow) == true)
                    {
                        // This check reads ContextMenuClickedItem, while the message itself is
                        // built from heldItem.
                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                        {
                            string JSonMessage;
                            bool IsAceesed = false;
                            string hostDesc = Utilities.ConvertToBase64(heldItem.MachineName,ref IsAceesed);
                            try
                            {
                                if (!string.IsNullOrEmpty(heldItem.HostVersion)) 
                                Convert.ToInt32(heldItem.HostVersion.Replace(".", ""));
                            }
                            catch (Exception)
                            {

                            }
                            
                            // Uses string.Format, so the JSON braces are doubled. This message has
                            // no computerName field, always uses the base64 machine name whatever
                            // the MachineOS value, and goes to section Remove Host Broadcast.
                            JSonMessage = string.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"EndInsession\",\"hostdesc\":\"{2}\"}}}}", heldItem.MachineID, heldItem.UserTopic, hostDesc);
                            ini.Write(ini.Read("Username", "DesktopIconClick"), JSonMessage, "Remove Host Broadcast");

                            try
                            {
                                EventWaitHandle EndInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                                EndInSessionEvent.Set();
                            }
                            catch (Exception ex1)
                            {
                                RPCSuiteLog.WriteLogFile(" E @ ES4 ["+ex1.ToString()+"]");
                            }
                            RPCSuiteLog.WriteLogFile("End Session event set");

                            heldItem.ArrowToolTip = "";
                            heldItem.ShowEndSession = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception e2)
                {
                    RPCSuiteLog.WriteLogFile("error: " + e2.ToString());
                    // Shown only when the retry itself throws.
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Unable to End this Session, please try later", ObriTo.Common.CommonUtilityFunctions.OkError);
                }
                
            }
        }


        /// <summary>
        /// Lazily yields every descendant of depObj that is of type T, depth first, each child
        /// before its own descendants. A null depObj yields nothing. Each nested level adds another
        /// iterator, so a very deep tree costs one iterator per level.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // A matching child is yielded and its subtree is still searched, so T elements
                    // nested inside other T elements are returned too.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #region Instant Access Host Related

        /// <summary>
        /// Starts hosting this computer for instant access when the account allows it. When the
        /// account status is "S" or FreeTrailDays is "0", it opens the upgrade dialog instead.
        /// </summary>
        private void instantAccessButton_Click(object sender, RoutedEventArgs e)
        {
            string serviceType = string.Empty;
            serviceType = ini.Read("AccountStatus", "General Settings");

            string FreeTrailDays = string.Empty;
            FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if (serviceType != "S" || string.IsNullOrEmpty(serviceType))
            {
                if (FreeTrailDays != "0")
                {
                    string uName = ini.Read("Username", "RegSettings Instant");
                    string strHostDesc = ini.Read("ScriptHostDesc", "RegSettings Instant");
                    // The saved instant-access settings are reused only when the username and
                    // script host description are both present and differ. Otherwise
                    // SetupInstantAccess1 does the setup.
                    if (uName.Trim() != string.Empty && strHostDesc.Trim() != string.Empty && strHostDesc.Trim() != uName.Trim())
                    {
                        ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
                        m_instUsername = uName;
                        // m_instPassword is filled through the ref parameter from the stored
                        // Password value.
                        DecryptPasswords(ini.Read("Password", "RegSettings Instant"), ref m_instPassword);
                        m_instHostDesc = ini.Read("Host Description", "RegSettings Instant");
                        m_randomGenerator = new Random();                                               
                        // When the stored key decrypts to an empty string, a random key is
                        // generated and saved encrypted to both ini and ConfigIni.
                        m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
                        if (m_instHostkey.ToString().Trim() == string.Empty)
                        {
                            m_randomGenerator = new Random();
                            GetRandForHostKey(ref m_instHostkey);                            
                            string hostKeyEnc = string.Empty;
                            hostKeyEnc = RPCRegitryAPIs.AesHostKeyEncrypt(m_instHostkey);
                            ini.Write("Access Password", hostKeyEnc, "RegSettings Instant");
                            ConfigIni.Write("Access Password", hostKeyEnc, "RegSettings Instant");
                        }                        
                        // Runs whether or not a new key was made, so both stores end up holding
                        // the current key in encrypted form.
                        string hostKeyEnc1 = string.Empty;
                        hostKeyEnc1 = RPCRegitryAPIs.AesHostKeyEncrypt(m_instHostkey);
                        ini.Write("Access Password", hostKeyEnc1, "RegSettings Instant");
                        ConfigIni.Write("Access Password", hostKeyEnc1, "RegSettings Instant");


                        // Shows the session ID and host key in the instant-access panel.
                        sessionIDBox.Text = uName;
                        sessionHostKeyBox.Text = m_instHostkey;
                        isInstanceActive = true;                        
                        // The stored HostId is copied to HostAT and used as the registration
                        // token.
                        string hostToken = ini.Read("HostId", "RegSettings Instant");
                        ini.Write("HostAT", hostToken, "RegSettings Instant");

                        // The codec settings get the host token only when the product name
                        // matches; the performance codec always gets the viewer token from
                        // ViewerAT.
                        if ("RemotePC" == App.ProductName)
                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(hostToken);

                        String strviewerAT = ini.Read("ViewerAT", "AT");

                        PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(strviewerAT);

                        String sSig = ini.Read("Sig", "RegSettings Instant");
                        RPCRegitryAPIs regnAPIs = new RPCRegitryAPIs();
                        regnAPIs.StoreUserData(m_instUsername, m_instPassword, m_instHostDesc, m_instHostkey, hostToken, false, true, strHostDesc, true,false, false, sSig);

                        // ServiceStarted is written before the ServiceType check below, so on this
                        // path that check always sees "1".
                        ini.Write("ServiceStarted", "1", "General Settings");
                        ini.Write("HostPT", uName, "RegSettings Instant");
                        m_instMachineID = m_instUsername;
                        ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                        StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;                        
                        RpcHostStatusColor = RTC;
                        StatusMessageImage.Source = (new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative)));                       
                    }
                    else
                    {
                        SetupInstantAccess1();                        
                    }
                    // A logged-in user hides the sign-up grid. Users and super admins may get the
                    // free-trial grid when ServiceType is 2 or 3 and the service has started;
                    // other accounts have the configure grid hidden.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid3");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                        ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Leaves 34 units at the bottom of the host list while either grid is visible,
                    // and none when both are collapsed.
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                    // Clears any override cursor, and the return keeps the upgrade dialog from
                    // opening.
                    Mouse.OverrideCursor = null;
                    return;
                }
            }
            try
            {
                // The upgrade dialog is modal and opens only when no other popup is open. This
                // window is dimmed to 0.3 opacity while the dialog shows and restored once
                // ShowDialog returns.
                if (!bPopupOpned)
                {
                    UpgradeBox loginbox = new UpgradeBox(this);
                    loginbox.Owner = this;
                    loginbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    loginbox.ShowDialog();
                    loginbox.Opacity = 1;
                    this.Opacity = 1;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion        
    }    
}
