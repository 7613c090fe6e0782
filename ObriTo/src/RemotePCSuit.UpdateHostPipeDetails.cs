/*
 * Turns one status report for a host into the visual state of that host's row, and clears stored
 * credentials for a host found by name. UpdateHostPipeDetails switches to the window's dispatcher
 * and checks the host's OS and version to decide whether the row is processed at all. It then
 * records the host in the shared OnlineHoststryingConnection table and runs two chains of
 * status-ID checks on the GroupListDataModel. The first chain sets the status text, a shared block
 * resets the layout, and the second chain applies per-status layout, error text, background
 * threads and window closing, overriding the shared block. GetMachineType maps an OS code string
 * to a small integer. The two Remove...FromPerformanceJson methods find a host by name in the
 * cloned group list and act on the matching session-settings entries through PerformanceCodecJson.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Windows;
using System.Windows.Resources;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using MouseButton = System.Windows.Input.MouseButton;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region Status Handling

        /// <summary>
        /// Applies one status update (statusID, message msg and color name color) to the host row
        /// bk, keyed by hostDesc in the tracking tables. All of the work runs synchronously on the
        /// UI thread, so a background caller waits until the row is updated. Every exception is
        /// logged and not rethrown, so a failure partway through leaves the row partly changed and
        /// the caller is not told.
        /// </summary>
        private void UpdateHostPipeDetails(GroupListDataModel bk, string statusID, string hostDesc, string msg, string color)
        {
            try
            {
                // Dispatcher.Invoke blocks the calling thread until the delegate finishes on the
                // UI thread; this is needed because bk's properties drive bound UI elements. The
                // outer catch sees only failures of Invoke itself, and the inner catch logs
                // failures inside the delegate together with hostDesc.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    try
                    {
                        bool bIsWss = false;

                        int val = 0;

                        try
                        {
                            if (!string.IsNullOrEmpty(bk.HostVersion))
                            {
                                val = Convert.ToInt32(bk.HostVersion.Replace(".", ""));
                            }
                        }
                        catch (Exception) { }


                        // Minimum versions per MachineOS value: Constants.WindowsOS needs 7663,
                        // value 2 needs 7710, Constants.LinuxOS needs 460. The digits are only
                        // joined, so the result depends on how many parts the version has. For
                        // example, "4.6.0" gives 460 and passes for Linux, while "4.5.9" gives 459
                        // and does not.
                        if ((bk.MachineOS == Constants.WindowsOS && val >= 7663) || (bk.MachineOS == 2 && val >= 7710) || (bk.MachineOS == Constants.LinuxOS && val >= 460))
                        {
                            bIsWss = true;
                        }

                        // The row is updated only when MachineStatus is 1 or the version check
                        // passed; otherwise the whole update is skipped and nothing is recorded.
                        // The single | evaluates both operands, which changes nothing here because
                        // both are plain reads.
                        if (bk.MachineStatus == 1 | bIsWss)
                        {
                            bk.ShowState = Visibility.Collapsed;

                            // updatingConnectionStatus is set when at most one host was tracked
                            // before this one is added. It is not cleared here, so a larger table
                            // leaves whatever value it had before.
                            if (RemotePCSuit.OnlineHoststryingConnection.Count <= 1)
                            {
                                updatingConnectionStatus = true;
                            }


                            // Removing an existing entry first keeps Add from failing on a key
                            // that is already present, so a repeated update for the same host
                            // replaces its stored message.
                            if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                            {
                                OnlineHoststryingConnection.Remove(hostDesc);
                            }
                            OnlineHoststryingConnection.Add(hostDesc, msg);
                            RPCSuiteLog.WriteLogFile("General Message updation for (index=0) " + hostDesc + ": " + statusID + ". msg:" + msg);

                            // First chain, which chooses the status text. Every status ID outside
                            // the six listed takes this branch, including IDs that the second
                            // chain handles later, so they show msg with the animation. Only 1032
                            // and 1033 get their own text; 1015, 1021, 1030 and 1031 fall through
                            // to the final else.
                            if (statusID != "1015" && statusID != "1021" && statusID != "1030" && statusID != "1031" && statusID != "1032" && statusID != "1033")
                            {
                                bk.ConnectionStatus = msg;
                                bk.ShowConnectionStatus = Visibility.Visible;
                                bk.ShowAnimation = Visibility.Visible;
                                bk.ErrorHostKey = string.Empty;
                                bk.ShowErrorHostKey = Visibility.Collapsed;

                                bk.GridHeight = 36.0;

                                // The arrow icon is shown and the context-menu arrow hidden only
                                // when there is a message to show.
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    bk.ShowArrowIcon = Visibility.Visible;
                                    bk.ContextMenuArrowButton = Visibility.Collapsed;
                                }
                            }
                            else if (statusID == "1007")
                            {
                                RPCSuiteLog.WriteLogFile("1007 - RK0");
                                // The connecting layout is applied only when neither the regular
                                // nor the performance viewer check returns true; otherwise both
                                // check results are only logged and the row is left as it is.
                                if (!bk.CheckRegularConnectedORNotExists() && !bk.CheckPerfConnectedORNotExists())
                                {
                                    RPCSuiteLog.WriteLogFile("1007 - RK1");
                                    bk.ArrowIcon = "/Resources/hostlist_closeicon.png";
                                    bk.ShowArrowIcon = Visibility.Visible;
                                    bk.ContextMenuArrowButton = Visibility.Collapsed;
                                    bk.CloseViewerButtonEnable = true;
                                    bk.GridBgColour = "#F0F6FA";
                                    bk.GridHeight = 36.0;
                                    bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);
                                    bk.ErrorHostKey = string.Empty;
                                    bk.MachineNameMargin = new Thickness(64.0, -20.0, 0.0, 0.0);
                                    bk.ConnectionStatusColor = Blue;
                                    bk.ShowConnectionStatus = Visibility.Visible;
                                    bk.ConnectionStatus = "Connecting...";
                                    bk.ShowTextBox = Visibility.Collapsed;
                                    HideHostGridItems(bk);
                                    bk.ShowErrorHostKey = Visibility.Collapsed;

                                    // A Linux host below version 460, parsed the same way as
                                    // above, has its FT button hidden. A version that fails to
                                    // parse also counts as 0 and hides it.
                                    if (bk.MachineOS == Constants.LinuxOS)
                                    {
                                        int val2 = 0;

                                        try
                                        {
                                            if (!string.IsNullOrEmpty(bk.HostVersion))
                                            {
                                                val2 = Convert.ToInt32(bk.HostVersion.Replace(".", ""));
                                            }
                                        }
                                        catch (Exception) { }

                                        if (val2 < 460)
                                        {
                                            bk.ShowFTButton = System.Windows.Visibility.Hidden;
                                        }
                                    }

                                    bk.ShowAnimation = Visibility.Visible;
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Classic Coreviewer already running [" + bk.CheckRegularConnectedORNotExists().ToString() + "]");
                                    RPCSuiteLog.WriteLogFile("Performance Coreviewer already running [" + bk.CheckPerfConnectedORNotExists().ToString() + "]");
                                }
                            }
                            else if (statusID == "1033")
                            {
                                // Resource text longer than 65 characters is cut to its first 56
                                // characters plus "...". A 70-character string becomes 59
                                // characters, while strings of up to 65 characters are kept whole.
                                if (ObriTo.Properties.strings.String_WaitRemoteUser.Length > 65)
                                {
                                    bk.ConnectionStatus = ObriTo.Properties.strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                                }
                                else
                                {
                                    bk.ConnectionStatus = ObriTo.Properties.strings.String_WaitRemoteUser;
                                }
                                bk.ConnectionStatusMargin = new Thickness(10.0, 0.0, 0.0, 0.0);
                                bk.ShowConnectionStatus = Visibility.Visible;
                                // For machine names longer than 15 characters, the shorter
                                // String_WaitingForRemote replaces the text chosen above, and the
                                // full wait text moves to the tooltip property ConnectionStatusTP.
                                if (bk.MachineName.Length > 15)
                                {
                                    bk.ConnectionStatus = ObriTo.Properties.strings.String_WaitingForRemote;
                                    bk.ConnectionStatusTP = ObriTo.Properties.strings.String_WaitRemoteUser;
                                }
                                RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");
                            }
                            else if (statusID == "1032")
                            {
                                // Same truncation as for 1033 but with a threshold of 63, so a
                                // 64-character resource string becomes 56 characters plus "...".
                                if (ObriTo.Properties.strings.String_RemoteUserRefusedConn1.Length > 63)
                                {
                                    bk.ConnectionStatus = ObriTo.Properties.strings.String_RemoteUserRefusedConn1.Substring(0, 56) + "...";
                                }
                                else
                                {
                                    bk.ConnectionStatus = ObriTo.Properties.strings.String_RemoteUserRefusedConn1;
                                }
                                bk.ShowConnectionStatus = Visibility.Visible;
                                bk.ConnectionStatusMargin = new Thickness(10.0, 0.0, 0.0, 0.0);
                                // The animation is hidden here, and the shared block below skips
                                // turning it back on for 1032.
                                bk.ShowAnimation = Visibility.Collapsed;
                                RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");

                                try
                                {
                                    // UpdateConnectionStatusThread runs on a new thread, so the UI
                                    // thread is not held while it works. This catch covers only
                                    // creating and starting the thread, not errors raised inside
                                    // it.
                                    var ErrorMessageThread = new Thread(() =>
                                    {
                                        UpdateConnectionStatusThread(bk);
                                    });
                                    ErrorMessageThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ ErrorMessageThread [" + ex.ToString() + "]");
                                }
                            }
                            else
                            {
                                // Only 1015, 1021, 1030 and 1031 reach this else. A
                                // String_UnableConnect message is never shown as status text. The
                                // next check then empties the text for 1015, 1030 and 1031, and
                                // the second chain clears it for 1021 as well.
                                if (msg != ObriTo.Properties.strings.String_UnableConnect)
                                {
                                    bk.ConnectionStatus = msg;
                                }
                                else
                                {
                                    bk.ConnectionStatus = string.Empty;
                                }

                                if (statusID == "1015" || statusID == "1030" || statusID == "1031" || statusID == "1020")
                                {
                                    bk.ConnectionStatus = string.Empty;
                                }
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowAnimation = Visibility.Collapsed;
                            }

                            // Shared layout reset for every processed update. It runs after the
                            // first chain and before the second, so the second chain's values,
                            // such as a 60.0 height or a white background, override these. The
                            // animation is turned back on for every ID except 1032.
                            bk.GridHeight = 36.0;
                            bk.ErrorHostKey = string.Empty;
                            bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);
                            bk.GridBgColour = "#ECF6F6";
                            bk.ShowTextBox = Visibility.Collapsed;
                            HideHostGridItems(bk);
                            bk.ShowKeyButton = Visibility.Collapsed;
                            if (statusID != "1032")
                            {
                                bk.ShowAnimation = Visibility.Visible;
                            }

                            bk.CloseViewerButtonEnable = true;
                            // color is compared with the Red and Blue fields; any other value
                            // keeps the background set just above.
                            if (color == Red)
                            {
                                bk.GridBgColour = "#FEF4F4";
                                bk.ConnectionStatusColor = Red;
                            }
                            else if (color == Blue)
                            {
                                bk.GridBgColour = "#D2E6D8";
                                bk.ConnectionStatusColor = Blue;
                            }

                            // Second chain, which sets the per-status layout. A message of
                            // "Authenticated", status 1002, or a message containing "1002" removes
                            // the host from the tracking table and hides every status visual and
                            // the connect button. With another ID, a null msg throws at Contains
                            // after the shared block has already run, and the update ends in the
                            // catch below.
                            if (msg == "Authenticated" || statusID == "1002" || msg.Contains("1002"))
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }
                                bk.ConnectionStatus = string.Empty;
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.ShowConnectButton = Visibility.Collapsed;
                            }
                            else if (statusID == "1015")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                // For 1015 the row grows to 60.0 with the key text box shown and
                                // the entered key cleared. The key button stays hidden unless
                                // AllowPasswordChange is exactly "1", so a null value also hides
                                // it.
                                bk.ArrowIcon = "/Resources/uparrow.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FEF4F4";
                                bk.GridHeight = 60.0;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowTextBox = Visibility.Visible;

                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.ErrorHostKey = ObriTo.Properties.strings.String_EnterValidKey;
                                bk.HostKey = "";
                                bk.ShowErrorHostKey = Visibility.Visible;

                                // The stored host description and this machine's
                                // performance-settings authentication are removed at once on the
                                // UI thread. When the RememberKey setting is "1", a background
                                // thread also clears the host description XML entry and removes
                                // the authentication again, keeping that work off the UI thread.
                                ObriTo.Common.CommonUtilityFunctions.DeleteHostDesc(bk.MachineName, "");
                                PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(bk.MachineID);
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    new Thread(new ThreadStart(() =>
                                    {
                                        ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                        PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(bk.MachineID);
                                    })).Start();
                                }

                                RPCSuiteLog.WriteLogFile("received Enter a valid key for " + hostDesc);
                            }
                            else if (statusID == "1030")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                // For 1030 the row gets a white background at 60.0 height with the
                                // text box hidden, and the block below supplies the error text.
                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 60.0;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowTextBox = Visibility.Collapsed;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowAnimation = Visibility.Collapsed;

                                // msg is converted to a number for BlockTime. "300" gives num 300,
                                // uses BlockTime(300, "") as the error text and sets
                                // bShowConnectionBlockMsg. An empty msg uses
                                // String_InvalidUserPass and also sets the flag. A non-numeric or
                                // out-of-range msg throws, is shown as it is, and leaves the flag
                                // false.
                                int num = 0;
                                string BlockTimeStr = string.Empty;
                                bool bShowConnectionBlockMsg = false;
                                try
                                {
                                    if (!string.IsNullOrEmpty(msg))
                                    {
                                        num = Convert.ToInt32(msg);
                                        BlockTimeStr = BlockTime(num, "");
                                    }
                                    else
                                    {
                                        BlockTimeStr = ObriTo.Properties.strings.String_InvalidUserPass;
                                    }
                                    bShowConnectionBlockMsg = true;
                                }
                                catch (Exception ex)
                                {
                                    BlockTimeStr = msg;
                                    RPCSuiteLog.WriteLogFile("Exception @  BlockTime - 1[" + ex.ToString() + "]");
                                }

                                bk.ErrorHostKey = BlockTimeStr;
                                bk.ErrorHostKeyTP = BlockTimeStr;
                                bk.HostKeyValidationWidth = 450;
                                bk.HostKey = "";
                                // The inline error shows only when msg was non-empty, even though
                                // an empty msg still produced String_InvalidUserPass for the
                                // dialog below.
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    bk.ShowErrorHostKey = Visibility.Visible;
                                }
                                else
                                {
                                    bk.ShowErrorHostKey = Visibility.Collapsed;
                                }
                                // The row is put back to its online state text and state color,
                                // and the host key and OS user name and password held in the model
                                // are emptied.
                                bk.StateColour = "#35ac19";
                                bk.DisplayState = ObriTo.Properties.strings.String_Online;

                                bk.HostKey = string.Empty;
                                bk.HostOSUser = string.Empty;
                                bk.HostOSPass = string.Empty;

                                App.showErrorMessage = true;

                                // This code already runs on the UI thread, so this Invoke runs the
                                // delegate inline. ShowErrorMessage receives the flag set by the
                                // conversion above and is skipped when there is no text.
                                this.Dispatcher.Invoke(() =>
                                {
                                    if (!string.IsNullOrEmpty(BlockTimeStr))
                                    {
                                        ShowErrorMessage(bk, bShowConnectionBlockMsg, BlockTimeStr);
                                    }
                                });

                                // When SaveWinCred is "1", the host description entry and the
                                // stored authentication are cleared on a background thread, in the
                                // same way RememberKey is handled for 1015.
                                if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                {
                                    new Thread(new ThreadStart(() =>
                                    {
                                        ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                        PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(bk.MachineID);
                                    })).Start();
                                }
                                try
                                {
                                    // The Global\ prefix makes the named event visible across
                                    // sessions, and the name is keyed by MachineID. An existing
                                    // handle from GlobalEvents is reused; otherwise a manual-reset
                                    // event is created or opened under that name. Set leaves it
                                    // signalled until it is reset, which releases any waiter on
                                    // the same name. All errors here are ignored.
                                    var eventName = @"Global\CloseShortut" + bk.MachineID;

                                    EventWaitHandle exitEvent = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle(
                                        eventName);

                                    if (exitEvent == null)
                                    {
                                        exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                                    }

                                    exitEvent.Set();

                                    RPCSuiteLog.WriteLogFile("Shortcut close event set for - " + hostDesc);
                                }
                                catch (Exception) { }

                                RPCSuiteLog.WriteLogFile("received Enter a valid username or pssword for " + hostDesc);

                                ShowUIIfnotNormalState();
                            }
                            else if (statusID == "1031")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 60.0;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);

                                bk.ShowConnectionStatus = Visibility.Collapsed;

                                bk.ShowTextBox = Visibility.Collapsed;
                                bk.ShowAnimation = Visibility.Collapsed;
                                // A maximized window has room for the full
                                // String_RemoteConnectionError at width 450. Otherwise the shorter
                                // String_RemoteConneToComp is shown inline, with the full text as
                                // the tooltip.
                                if (this.WindowState == System.Windows.WindowState.Maximized)
                                {
                                    bk.HostKeyValidationWidth = 450;
                                    bk.ErrorHostKey = ObriTo.Properties.strings.String_RemoteConnectionError;
                                }
                                else
                                {
                                    bk.ErrorHostKey = ObriTo.Properties.strings.String_RemoteConneToComp;
                                    bk.ErrorHostKeyTP = ObriTo.Properties.strings.String_RemoteConnectionError;
                                }
                                bk.HostKey = "";
                                bk.ShowErrorHostKey = Visibility.Visible;
                                bk.StateColour = "#35ac19";
                                bk.DisplayState = ObriTo.Properties.strings.String_Online;
                            }
                            else if (statusID == "1011")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }
                                // For 1011 many properties are assigned twice, and the later
                                // assignments decide the result. The row ends with a white
                                // background, 36.0 height, the dropdown arrow hidden, and both the
                                // status text and the error text cleared and hidden.
                                bk.ArrowIcon = "/Resources/uparrow.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FEF4F4";
                                bk.GridHeight = 36.0;
                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);
                                bk.ShowConnectionStatus = Visibility.Visible;
                                bk.ShowTextBox = Visibility.Collapsed;
                                HideHostGridItems(bk);
                                bk.ShowKeyButton = Visibility.Collapsed;
                                bk.ShowAnimation = Visibility.Collapsed;

                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 36.0;
                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);
                                bk.ShowTextBox = Visibility.Collapsed;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowErrorHostKey = Visibility.Collapsed;
                                bk.ConnectionStatus = "";
                            }
                            else if (statusID == "1014")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                // For 1014 the row grows to 60.0 with the key text box shown and
                                // String_UnableConnect as the inline error, but the entered key is
                                // not cleared.
                                bk.ArrowIcon = "/Resources/uparrow.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FEF4F4";
                                bk.GridHeight = 60.0;
                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowTextBox = Visibility.Visible;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.ShowErrorHostKey = Visibility.Visible;
                                bk.ErrorHostKey = ObriTo.Properties.strings.String_UnableConnect;
                            }
                            else if (statusID == "1016")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }
                                // For 1016 the layout matches 1014, but the error text is
                                // String_UnableToConnectTry and the status text is emptied. The
                                // empty ErrorHostKey set first is replaced at the end.
                                bk.ArrowIcon = "/Resources/uparrow.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FEF4F4";
                                bk.ErrorHostKey = string.Empty;
                                bk.GridHeight = 60.0;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ConnectionStatus = "";
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowTextBox = Visibility.Visible;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.ErrorHostKey = ObriTo.Properties.strings.String_UnableToConnectTry;
                                bk.ShowErrorHostKey = Visibility.Visible;
                            }
                            else if (statusID == "1021")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }
                                // For 1021 the text box stays hidden, the row returns to the
                                // online state, the key is cleared and
                                // String_TooManyFailedAttemptsMessage is shown. With RememberKey
                                // set to "1", stored credentials are cleared in the background,
                                // and failures there are swallowed inside the thread.
                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 60.0;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ShowTextBox = Visibility.Collapsed;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ConnectionStatus = "";
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.StateColour = "#35ac19";
                                bk.DisplayState = ObriTo.Properties.strings.String_Online;
                                bk.HostKey = "";
                                bk.ErrorHostKey = ObriTo.Properties.strings.String_TooManyFailedAttemptsMessage;
                                bk.ShowErrorHostKey = Visibility.Visible;
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    new Thread(new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                            ObriTo.PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(bk.MachineID);
                                        }
                                        catch (Exception) { }
                                    })).Start();
                                }
                            }
                            else if (statusID == "1017")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }
                                // For 1017 the row returns to the online state with
                                // String_ConnFailure as the inline error, and then any auto-login
                                // popup for this host is closed.
                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 60.0;
                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
                                bk.ShowTextBox = Visibility.Collapsed;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ConnectionStatus = "";
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.StateColour = "#35ac19";
                                bk.DisplayState = ObriTo.Properties.strings.String_Online;
                                bk.HostKey = "";
                                bk.ErrorHostKey = ObriTo.Properties.strings.String_ConnFailure;
                                bk.ShowErrorHostKey = Visibility.Visible;



                                try
                                {
                                    WinAutoLoginPopup handle = null;

                                    // TryGetValue leaves handle null when hostDesc has no popup,
                                    // in which case the code only logs.
                                    WinAutoLoginDic.TryGetValue(hostDesc, out handle);

                                    if (handle != null)
                                    {
                                        // The close goes through Application.Current's dispatcher,
                                        // and the null-conditional operators skip it silently when
                                        // there is no application or dispatcher. The dictionary
                                        // entry is removed after Close, so it stays in place if
                                        // Close throws.
                                        System.Windows.Application.Current?.Dispatcher?.Invoke(new System.Action(() =>
                                        {
                                            try
                                            {
                                                handle.Close();

                                                if (WinAutoLoginDic.ContainsKey(hostDesc))
                                                {
                                                    WinAutoLoginDic.Remove(hostDesc);
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }

                                            RPCSuiteLog.WriteLogFile("WinAutoLogin Window Closed");
                                        }));
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                                    }

                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + ex.ToString() + "]");

                                }
                            }
                            else if (statusID == "1018")
                            {
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                // For 1018 the row returns to a compact 36.0 online layout with
                                // every status, error and key visual cleared and hidden.
                                bk.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                bk.ShowArrowIcon = Visibility.Collapsed;
                                bk.GridBgColour = "#FFFFFF";
                                bk.GridHeight = 36.0;
                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);
                                bk.ShowTextBox = Visibility.Collapsed;
                                if (!(bk.AllowPasswordChange == "1"))
                                {
                                    bk.ShowKeyButton = Visibility.Collapsed;
                                }
                                bk.ShowConnectionStatus = Visibility.Collapsed;
                                bk.ShowErrorHostKey = Visibility.Collapsed;
                                bk.ConnectionStatus = "";
                                bk.ShowAnimation = Visibility.Collapsed;
                                bk.ErrorHostKey = "";

                                bk.ErrorHostKey = string.Empty;
                                bk.ConnectMachineNameMargiin = new Thickness(-10.0, -2.0, 0.0, 7.0);

                                bk.StateColour = "#35ac19";
                                bk.DisplayState = ObriTo.Properties.strings.String_Online;

                                // PopuplatHostGrid runs only for the selected row, so updates for
                                // other rows leave the host grid as it is.
                                if (bk.IsSelected)
                                {
                                    PopuplatHostGrid(bk);
                                }
                                try
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    try
                                                    {
                                                        WhiteBoardToolbar temp;

                                                        // These lookups use the Pipe_HostDesc field, not the
                                                        // hostDesc argument, so they act on whatever host
                                                        // that field names at this moment. The toolbar entry
                                                        // is removed before Close, and an entry that holds
                                                        // null is left in the dictionary.
                                                        if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out temp))
                                                        {
                                                            if(temp != null)
                                                            {
                                                                ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                                                temp.Close();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" ViewerWhiteboardToolbar not found");
                                                        }
                                                    }
                                                    catch (Exception) { }

                                                    try
                                                    {
                                                        // The message box is closed and its slot set to null
                                                        // instead of being removed, so the key stays in
                                                        // printscreentypeMessagebox and the null check above
                                                        // skips it next time.
                                                        if(printscreentypeMessagebox.ContainsKey(Pipe_HostDesc) && printscreentypeMessagebox[Pipe_HostDesc] != null)
                                                        {
                                                            printscreentypeMessagebox[Pipe_HostDesc].Close();
                                                            printscreentypeMessagebox[Pipe_HostDesc] = null;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Status 1018 : Closing printscreen box Exception - " + ex.ToString());
                                                    }
                                                }));
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ UpdateOnlineList [" + ex.ToString() + "]");
                                }
                            }

                            // Final rule for every processed update: with no status text the
                            // animation is hidden, whatever the branches above set.
                            if (string.IsNullOrEmpty(bk.ConnectionStatus))
                            {
                                bk.ShowAnimation = Visibility.Collapsed;
                            }
                        }
                    }
                    catch (Exception es)
                    {
                        RPCSuiteLog.WriteLogFile("E@ UpdateHostPipeDetails 1 " + hostDesc + ": " + es.ToString());
                    }
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateHostPipeDetails 2: " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a trimmed OS code to a machine type: "2" gives 1, "4" gives 3, "6" gives 5, and
        /// anything else gives 0. For example, " 4 " trims to "4" and returns 3. A null host_os
        /// throws at Trim, the error is logged, and 0 is returned.
        /// </summary>
        public int GetMachineType(string host_os)
        {
            int result = 0;
            try
            {
                if (host_os.Trim() == "2")
                {
                    result = 1;
                }
                else if (host_os.Trim() == "4")
                {
                    result = 3;
                }
                else if (host_os.Trim() == "6")
                {
                    result = 5;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PopulateAndDisplayHostList_host_os: " + ex.StackTrace.ToString());
            }
            return result;
        }

        /// <summary>
        /// Removes the stored performance-settings authentication for every machine whose name
        /// equals hostDesc. It walks each group's children, and for each match it scans the session
        /// settings list for entries with the same MachineID. Any exception, such as a null
        /// MachineName, stops the whole walk and is logged.
        /// </summary>
        private void RemoveHostKeyFromPerformanceJson(string hostDesc)
        {
            try
            {
                ClonedObsColGrpHostListData.ForEach(x =>
                {
                    // ToList turns Children into a List, so ForEach can be used, and iterates over
                    // that copy.
                    x.Children.ToList().ForEach(y =>
                    {
                        // string.Equals compares ordinally and case-sensitively, so names that
                        // differ only in case do not match.
                        if (y.MachineName.Equals(hostDesc))
                        {
                            // GetSessionSettingsList is called once per matching host. Each
                            // settings entry whose machineID equals the host's MachineID triggers
                            // a removal, so duplicate entries cause repeated calls for the same
                            // machine.
                            GetSessionSettingsList().ForEach(t =>
                            {
                                if(t.machineID != null && t.machineID.Equals(y.MachineID))
                                {
                                    PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(y.MachineID);
                                }
                            });
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemoveHostKeyFromPerformanceJson [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same walk as RemoveHostKeyFromPerformanceJson, but each matching settings entry is
        /// passed to UpdateJsonSettingAuthenticationUserNamePasswordForInvalid, which marks the
        /// user name and password instead of removing the authentication. Errors are logged and
        /// stop the walk.
        /// </summary>
        private void RemoveUserNamePasswordFromPerformanceJson(string hostDesc)
        {
            try
            {
                ClonedObsColGrpHostListData.ForEach(x =>
                {
                    x.Children.ToList().ForEach(y =>
                    {
                        if (y.MachineName.Equals(hostDesc))
                        {
                            GetSessionSettingsList().ForEach(t =>
                            {
                                // The null check on machineID keeps Equals from being called on a
                                // null reference. Because the IDs match, passing t.machineID is
                                // the same as passing y.MachineID.
                                if (t.machineID != null && t.machineID.Equals(y.MachineID))
                                {
                                    PerformanceCodecJson.Instance.UpdateJsonSettingAuthenticationUserNamePasswordForInvalid(t.machineID);
                                }

                            });
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemoveHostKeyFromPerformanceJsonOuter [" + ex.ToString() + "]");
            }
        }

        #endregion
    }
}
