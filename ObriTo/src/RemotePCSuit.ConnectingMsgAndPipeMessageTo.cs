/*
 * Turns connection status updates into the state of the RemotePCSuit instant-connect panel, and
 * forwards outgoing messages. UpdateConnectingMsg first swaps progress wording for a localized
 * text. It then runs two separate checks on the status ID: one for the wait and refusal codes, and
 * one for the remaining codes. Each branch sets which buttons, error texts and inputs are visible,
 * and may clear the typed session data. The whiteboard codes close the viewer toolbar stored in
 * ViewerWhiteboardToolbarThreadDict under Pipe_HostDesc, and open or close an error popup.
 * GetPipeDataMessageTo hands a message to either the ini store plus a named system event, or the
 * instant broker WebSocket.
 */
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using System.Web;
using Microsoft.Web.WebView2.Wpf;
using WebSocketClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;
using FormControl = System.Windows.Forms.Control;
using System.Security.Principal;

namespace ObriTo
{
    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// Changes only window state; each strStatusID/strMsg pair decides which controls show. It
        /// touches WPF controls directly, so it must run on the window's dispatcher thread;
        /// otherwise the first access throws and the outer catch only logs the message. A null
        /// strMsg also ends in that catch at the first Contains call, before any branch runs.
        /// HostDesc is used only for status 1002; the whiteboard branches use the Pipe_HostDesc
        /// field instead.
        /// </summary>
        private void UpdateConnectingMsg(string strStatusID, string strMsg, string HostDesc)
        {
            try
            {
                // Each call starts with the error text hidden; branches that report an error show
                // it again.
                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Visibility = Visibility.Collapsed;
                // This substitution happens before the code checks below, so for a progress
                // message those Contains tests see the localized text, not the original.
                if (strMsg.Contains("Retrying") || strMsg.Contains("Connecting"))
                {
                    strMsg = strings.String_ConnectingInProgress;
                }
                ConnectingMsg.Content = strMsg;

                // Status 1002 is handled twice. This first check looks only at the ID, marks the
                // instance active and keeps HostDesc in strInstantID. The later check also accepts
                // a message containing "1002" and resets the panel.
                if (strStatusID.Equals("1002"))
                {
                    isInstanceActive = true;
                    strInstantID = HostDesc;
                    SessionIdBox.IsEnabled = true;
                }
                // This 1033/1032 chain is separate from the chain that starts at the second 1002
                // test, so one call can run a branch of each. A code may arrive either as the ID
                // or embedded in the message text.
                if (strStatusID.Equals("1033") || strMsg.Contains("1033"))
                {
                    // Long text is cut for the label and kept whole in the tooltip. A 70-character
                    // string shows its first 56 characters plus "...", while one of 57 to 65
                    // characters is shown whole and no tooltip is set here.
                    if (strings.String_WaitRemoteUser.Length > 65)
                    {
                        ConnectingMsg.Content = strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                        ConnectingMsg.ToolTip = (strings.String_WaitRemoteUser);
                    }
                    else
                    {
                        ConnectingMsg.Content = strings.String_WaitRemoteUser;
                    }
                    ViewerUnableToConnect.Text = string.Empty;
                    ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                    RPCSuiteLog.WriteLogFile("Waiting for the remote user to respond to the connection request [1033]");
                }
                else if (strStatusID.Equals("1032") || strMsg.Contains("1032"))
                {
                    try
                    {
                        // Same shortening as for 1033 but with a threshold of 63: a 64-character
                        // string becomes 56 characters plus "...", and one of 63 or fewer is shown
                        // unchanged.
                        if (strings.String_RemoteUserRefusedConn1.Length > 63)
                        {
                            ConnectingMsg.Content = strings.String_RemoteUserRefusedConn1.Substring(0, 56) + "...";
                            ConnectingMsg.ToolTip = (strings.String_RemoteUserRefusedConn1);
                        }
                        else
                        {
                            ConnectingMsg.Content = strings.String_RemoteUserRefusedConn1;
                        }
                        // The refusal hides both progress rings and the cancel button, ending the
                        // visible connect attempt.
                        ProgessRing1.Visibility = Visibility.Collapsed;
                        ProgessRing.Visibility = Visibility.Collapsed;
                        CancelInstantSessionBtn.Visibility = Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        // A new timer is created on each 1032 status. After 10 seconds it calls
                        // CollapeErrorMsg, which is attached only after the session box has been
                        // reset.
                        ErrorTimer = new DispatcherTimer();
                        ErrorTimer.Interval = TimeSpan.FromSeconds(10);
                        // Exceptions while clearing and focusing the session box are swallowed, so
                        // the timer still starts and the refusal is still logged.
                        try
                        {
                            SessionIdBox.Text = string.Empty;
                            SessionIdBox.Focus();
                            Keyboard.Focus(SessionIdBox);
                            SessionIdBox.IsEnabled = true;
                            instantConnectClose.Visibility = Visibility.Visible;
                        }
                        catch (Exception) { }
                        ErrorTimer.Tick += CollapeErrorMsg;
                        ErrorTimer.Start();
                        RPCSuiteLog.WriteLogFile("Partner is denied the connection [1032]");
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1032 error message showing [" + e.ToString());
                    }
                }

                // Every branch of this second chain from here to 1018 shows SessionBtn and
                // instantConnectClose and hides StartConnectStack. The branches differ in the
                // error text they show and in whether the typed session ID and host key are
                // cleared.
                if (strStatusID.Equals("1002") || strMsg.Contains("1002"))
                {
                    ConnectingMsg.Content = string.Empty;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                }
                else if (strStatusID.Equals("1011"))
                {
                    ErrorText.Visibility = Visibility.Collapsed;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1021"))
                {
                    // 1021 always shows the fixed too-many-attempts text, while 1030 below may
                    // show a computed block time.
                    ErrorText.Text = strings.String_TooManyFailedAttemptsMessage;
                    ErrorText.Visibility = Visibility.Visible;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    ViewerUnableToConnect.Text = string.Empty;
                    ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    ConnectingMsg.Content = string.Empty;
                }
                else if (strStatusID.Equals("1030"))
                {
                    // msg string format : block duration
                    try
                    {
                        string errmsg = string.Empty;
                        // strMsg carries the block duration in seconds; when it is empty, the
                        // generic too-many-attempts text is shown instead.
                        if (!string.IsNullOrEmpty(strMsg))
                        {
                            int iBlockDur = 0;
                            try
                            {
                                // For example, "300" becomes 300 and the text from BlockTime(300,
                                // "") is shown. A non-numeric or out-of-range value such as "abc"
                                // makes Convert.ToInt32 throw, and the raw message is shown as is.
                                iBlockDur = Convert.ToInt32(strMsg); // seconds
                                errmsg = BlockTime(iBlockDur, "");
                            }
                            catch (Exception)
                            {
                                errmsg = strMsg;
                            }

                            ErrorText.Text = errmsg;
                        }
                        else
                        {
                            ErrorText.Text = strings.String_TooManyFailedAttemptsMessage;
                        }

                        SessionIdBox.IsEnabled = true;
                        ErrorText.Visibility = Visibility.Visible;
                        SessionBtn.Visibility = Visibility.Visible;
                        instantConnectClose.Visibility = Visibility.Visible;
                        DisableConnect.Visibility = Visibility.Collapsed;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = string.Empty;
                        /*Fresh start after security expirey*/
                        SessionBtn.Visibility = Visibility.Visible;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                        DisableConnect.Visibility = Visibility.Collapsed;
                        SessionIDEditText = "";
                        HostKeyForInstant.Password = "";
                        SessionIDIntellisense.Visibility = Visibility.Collapsed;
                        SessionIdBox.IsEnabled = true;
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1030 GetPipeData : [" + e.ToString() + "]");
                    }

                }
                else if (strStatusID.Equals("1031"))
                {
                    try
                    {
                        ErrorText.Text = strings.String_RemoteConnectionError;
                        ErrorText.Visibility = Visibility.Visible;
                        DisableConnect.Visibility = Visibility.Collapsed;
                        SessionBtn.Visibility = Visibility.Visible;
                        instantConnectClose.Visibility = Visibility.Visible;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                        SessionIDEditText = "";
                        HostKeyForInstant.Password = "";
                        SessionIDIntellisense.Visibility = Visibility.Collapsed;
                        SessionIdBox.IsEnabled = true;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = string.Empty;
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1031 GetPipeData : [" + e.ToString() + "]");
                    }
                }
                else if (strStatusID.Equals("1014"))
                {
                    // 1014 shows strMsg itself as the error, so the sender's text reaches the
                    // user. A message containing "Retrying" or "Connecting" has already been
                    // replaced by the in-progress text at this point.
                    ErrorText.Text = strMsg;
                    ErrorText.Visibility = Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1015"))
                {
                    ErrorText.Text = strings.String_EnterValidKey;
                    ErrorText.Visibility = Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1016") || strStatusID.Equals("1017"))  // 1017 for unable to connect
                {
                    ErrorText.Text = strings.String_UnableToConnectTry;
                    ErrorText.Visibility = Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    // SessionBtn is already visible from above. When the session box is empty the
                    // DisableConnect overlay is collapsed; otherwise it keeps its current state.
                    if (!string.IsNullOrEmpty(SessionIdBox.Text))
                    {
                        SessionBtn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DisableConnect.Visibility = Visibility.Collapsed;
                    }
                }
                else if (strStatusID.Equals("1018"))
                {
                    SessionBtn.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    ErrorText.Text = string.Empty;
                    try
                    {
                        // Dispatcher.Invoke runs the lambda synchronously on the window's thread,
                        // and inline when already on it. This means the toolbar is closed before
                        // the popup call that follows.
                        this.Dispatcher.Invoke(() =>
                        {
                            WhiteBoardToolbar viewerToolbar;
                            // The entry is removed before Close is called. An entry whose stored
                            // toolbar is null stays in the dictionary.
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out viewerToolbar))
                            {
                                if (viewerToolbar != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    viewerToolbar.Close();
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Did not find ViewerWhiteboardToolbar");
                            }
                        });
                    }
                    catch (Exception) { }
                    // Runs after the Invoke, so for 1018 both the toolbar and any whiteboard error
                    // popup for Pipe_HostDesc are closed.
                    CloseWhiteBoardErrorPopup(Pipe_HostDesc);
                }
                else if (strStatusID.Equals("2025"))
                {
                    try
                    {

                        // Closes the viewer toolbar the same way as for 1018. The MethodInvoker
                        // cast gives the anonymous delegate the concrete type that Invoke needs.
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()//invokerequired
                        {
                            WhiteBoardToolbar viewerToolbar;
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out viewerToolbar))
                            {
                                if (viewerToolbar != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    viewerToolbar.Close();
                                }
                            }

                        });

                        // The error popup is shown on a new STA thread, which WPF windows require.
                        // The thread is not joined, so this method returns without waiting for the
                        // popup.
                        Thread t = new Thread(new ThreadStart(() =>
                        {
                            ShowWhiteBoardErrorPopup(Pipe_HostDesc);
                        }));
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                    }
                    catch (Exception ex) { RPCSuiteLog.WriteLogFile("Status 2025 : Exception - " + ex.ToString()); }
                }
                else if (strStatusID.Equals("2027"))
                {
                    try
                    {
                        // Closes the whiteboard error popup first, then any open msgbx on the
                        // window's thread.
                        CloseWhiteBoardErrorPopup(Pipe_HostDesc); ;
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()//invokerequired
                        {
                            if (msgbx != null)
                            {
                                msgbx.Close();
                            }
                        });
                    }
                    catch (Exception ex) { RPCSuiteLog.WriteLogFile("Status 2027 : Exception - " + ex.ToString()); }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at update conn msg: " + ex.Message);
            }

        }

        /// <summary>
        /// Routes an outgoing message by statusID. "10" goes through the ini store and a named
        /// event, and "11" goes through the instant broker WebSocket. Any other value is only
        /// logged by the final line.
        /// </summary>
        public void GetPipeDataMessageTo(String statusID, String CoreviewerPipeMessage)
        {
            if (statusID == "10")
            {
                // The message is written before the event is set, so it is already stored when
                // anything waiting on the event wakes.
                ini.Write(ini.Read("Username", "DesktopIconClick"), CoreviewerPipeMessage, "MessageTo Broadcast");
                RPCSuiteLog.WriteLogFile("GetPipeDataMessageTo : [" + CoreviewerPipeMessage + "]");

                try
                {
                    // Opens or creates a manual-reset event in the Global kernel namespace, which
                    // makes it visible across sessions; once Set, it stays signalled until some
                    // code resets it. Creating a Global object can fail, for example for lack of
                    // rights, and that failure is only logged.
                    EventWaitHandle waitmsgto = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCMessageToHost");
                    waitmsgto.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ GetPipeDataMessageTo [" + ex.ToString() + "]");
                }
            }
            else if (statusID == "11" && webSockForInstant != null)
            {

                // When statusID is "11" but webSockForInstant is null, neither branch runs. When
                // the socket exists but is not connected, the message is dropped and only logged.
                if (webSockForInstant.isConnected)
                {
                    webSockForInstant.SendData(CoreviewerPipeMessage); // send msg text to instant host | host -> broker -> veiwer

                    RPCSuiteLog.WriteLogFile("Instant Message to : - " + CoreviewerPipeMessage);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Instant broker connection is closed");
                }
            }
            // Logged on every call, even when nothing was stored or sent.
            RPCSuiteLog.WriteLogFile("MessageTo sent event set");
        }

        /// <summary>
        /// Unlike the 2025 popup thread, this joins the new STA thread, so the caller blocks until
        /// whichMethod returns. Called from the UI thread, the window stops responding for that
        /// time.
        /// </summary>
        protected void Start_STA_Thread(System.Threading.ThreadStart whichMethod)
        {
            System.Threading.Thread the_thread;
            the_thread = new System.Threading.Thread(whichMethod);
            the_thread.SetApartmentState(System.Threading.ApartmentState.STA);
            the_thread.Start();

            the_thread.Join();
        }

        /// <summary>
        /// Whiteboard Toolbar;
        /// </summary>
        public WhiteBoardToolbar ViewerWhiteboardToolbar;
    }
}
