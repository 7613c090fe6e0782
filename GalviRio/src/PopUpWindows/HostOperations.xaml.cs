/*
 * Shows a confirmation dialog for restarting or removing a remote host and, once the user
 * confirms, runs the operation on a background STA thread. The constructor picks the texts from
 * the operation type. The OK handler disables both buttons, shows a wait cursor and starts one of
 * two paths. The restart path builds one JSON reboot message and either hands it to the local
 * service or sends it from the suite. The remove path first deletes the host through a web request
 * with retries, then sends three messages and updates local state; each worker then clears the
 * cursor, sets DialogResult to true and closes the window through the dispatcher.
 */
using Newtonsoft.Json;
using GalviRio.Listing;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using media = System.Windows.Media;
using System.Windows.Interop;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for HostOperations.xaml
    /// </summary>
    public partial class HostOperations : Window
    {
        /// <summary>
        /// Host the dialog acts on; set by the constructor and passed to the worker thread that the
        /// OK handler starts.
        /// </summary>
        private RemoteHostModel HostItem;
        /// <summary>
        /// Chosen operation; it decides the dialog texts in the constructor, the path the OK
        /// handler takes and the restart type code in RestartHostOperation.
        /// </summary>
        private ContextMenuMachineOperation OperationType;

        /// <summary>
        /// Set by RemoveHostComputer when the delete request fails for a reason other than a
        /// missing token. The window closes with DialogResult true either way, so after a remove
        /// this field is the only sign of failure.
        /// </summary>
        public bool IsDeleteFailed = false;

        #region Public methods..
        /// <summary>
        /// Constructor for the restart or remove window..
        /// </summary>
        public HostOperations(ContextMenuMachineOperation hostOperationType, RemoteHostModel operationHostItem)
        {
            try
            {
                // Switches the whole process, not only this window, to software rendering before
                // the XAML is loaded.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                this.OperationType = hostOperationType;
                this.HostItem = operationHostItem;
                //Choose window
                switch (hostOperationType)
                {
                    // Restart and safe-mode restart share the same texts; they differ only in the
                    // rtype code sent later.
                    case ContextMenuMachineOperation.Restart:
                    case ContextMenuMachineOperation.RestartSafe:
                        btnHostOperationOK.Content = strings.String_Restart;
                        txtHostOperationTitle.Text = strings.String_RestartComputer;
                        NormalMsg.Text = strings.String_DoYouWishToRestart;
                        BoldMsg.Text = operationHostItem.HostName.Trim() + ("?");
                        NormalMsg2.Text = strings.String_YourComputerWillGoOfflineBriefly;
                        // Length is counted after the '?' is added. For example, a 25-character
                        // host name gives 26 characters, so the tooltip keeps the full text and
                        // the label shows the first 20 characters plus "...?".
                        if (BoldMsg.Text.Count() > 22)
                        {
                            BoldMsg.ToolTip = BoldMsg.Text;
                            BoldMsg.Text = BoldMsg.Text.Substring(0, 20) + "...?";
                        }
                        break;
                    // The remove texts are not shortened, whatever the length of the host name.
                    case ContextMenuMachineOperation.Remove:
                        Log.WriteLogFile("HostOperations : Remove window opened : " + HostItem.HostName);
                        btnHostOperationOK.Content = strings.String_Remove;
                        txtHostOperationTitle.Text = strings.Remove_Comp;
                        NormalMsg.Text = strings.String_DoYouWishToRemoveComputer;
                        BoldMsg.Text = operationHostItem.HostName.Trim() + "?";
                        // Cancel gets focus and becomes the default button, so pressing Enter
                        // dismisses the dialog instead of removing the host.
                        btnHostOperationCancel.Focus();
                        btnHostOperationCancel.IsDefault = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // A null operationHostItem throws on HostName and lands here; the dialog still
                // opens with whatever texts were set before the throw.
                Log.WriteLogFile("HostOperations : E @ HostOperations : " + ex.ToString());
            }
        }
        #endregion

        #region Event Handlers..

        /// <summary>
        /// Setting DialogResult to false closes a window shown with ShowDialog; if the window was
        /// shown any other way, WPF throws and the catch logs it.
        /// </summary>
        private void HostOperationClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("HostOperations : E @ HostOperationCloseClose_Click : " + ex.ToString());
            }
        }

        private void HostOperationButtonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OperationType was fixed by the constructor, so this handler always runs the same
                // path the texts describe.
                switch (OperationType)
                {
                    case ContextMenuMachineOperation.Restart:
                    case ContextMenuMachineOperation.RestartSafe:
                        // The wait cursor and the disabled buttons stop a second click while the
                        // worker runs; the worker clears the cursor before it closes the window.
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        btnHostOperationOK.IsEnabled = false;
                        btnHostOperationCancel.IsEnabled = false;
                        // The work runs off the UI thread so the dialog stays responsive during
                        // network calls; SetApartmentState must be called before Start.
                        Thread thrd = new Thread(() => RestartHostOperation(HostItem));
                        thrd.SetApartmentState(ApartmentState.STA);
                        thrd.Start();
                        break;
                    case ContextMenuMachineOperation.Remove:
                        // Only the remove path checks for a null host; when it is null nothing
                        // starts and the dialog stays open with its buttons enabled.
                        if (HostItem != null)
                        {
                            Log.WriteLogFile("HostOperations : Cliked on OK in Remove window : " + HostItem.HostName);
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                            btnHostOperationOK.IsEnabled = false;
                            btnHostOperationCancel.IsEnabled = false;
                            Thread thrd2 = new Thread(() => RemoveHostOperation(HostItem));
                            thrd2.SetApartmentState(ApartmentState.STA);
                            thrd2.Start();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("HostOperations : E @ HostOperationButtonOK_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread: maps the operation to a restart type, sends the reboot
        /// message, then closes the dialog.
        /// </summary>
        private void RestartHostOperation(RemoteHostModel restartComputerHostItem)
        {
            try
            {
                // Restart gives "1" and RestartSafe gives "2"; any other operation leaves the
                // value empty.
                string strRestartType = string.Empty;

                switch (OperationType)
                {
                    case ContextMenuMachineOperation.Restart:
                        strRestartType = "1";
                        break;
                    case ContextMenuMachineOperation.RestartSafe:
                        strRestartType = "2";
                        break;
                    default:
                        break;
                }

                RestartHostComputer(restartComputerHostItem, strRestartType);

                // The window belongs to the UI thread, so closing it from this worker has to go
                // through the dispatcher, and Invoke waits until the close has run. If
                // Application.Current is null, nothing is closed.
                Application.Current?.Dispatcher.Invoke(new Action(delegate ()
                {
                    Mouse.OverrideCursor = null;
                    this.DialogResult = true;
                    this.Close();
                }));
            }
            catch(Exception ex)
            { Log.WriteLogFile("HostOperations : E @ RestartHostOperation : " + ex.ToString()); }
        }

        /// <summary>
        /// Sends the reboot request by one of two routes; a failure here is only logged, and the
        /// dialog still closes afterwards.
        /// </summary>
        private void RestartHostComputer(RemoteHostModel restartComputerHostItem, string restartType)
        {
            try
            {
                Log.WriteLogFile("HostOperations : Host Restart");
                // An empty message means the builder threw; in that case nothing is sent.
                string restartMsg = GetBroadcastMsgForRestartMachine(restartComputerHostItem, restartType);
                if (!string.IsNullOrEmpty(restartMsg))
                {
                    // The local service sends the message only when the suite websocket is off,
                    // the machine is configured and HostOS is 1 or 2; in every other case the
                    // suite sends it itself.
                    if (!RemotePCMainUI.GetInstance.IsEnableSuiteWebsocket && RemotePCMainUI.GetInstance.IsMachineConfigured() && (restartComputerHostItem.HostOS == 1 || restartComputerHostItem.HostOS == 2))
                    {
                        EventsToService.GetInstance.NotifyRestartHostUpdateToService(restartMsg);
                        Log.WriteLogFile("HostOperations : Host Restart Brodcast Message Sent to Service : " + restartComputerHostItem.HostName);
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.SendBroadCastMessage(restartMsg);
                        Log.WriteLogFile("HostOperations : Host Restart Brodcast Message Sent from Suite : " + restartComputerHostItem.HostName);
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("HostOperations : E @ RestartHostComputer : " + ex.ToString()); }
        }

        private string GetBroadcastMsgForRestartMachine(RemoteHostModel restartComputerHostItem, string restartType)
        {
            string broadcastMsg = string.Empty;
            try
            {
                // Reads the stored user name, then looks up the AT entry under that name; that
                // value goes out as viewer_pt.
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var viewerAt = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string hostDesc = restartComputerHostItem.HostName;
                // For HostOS 1 below version 7663 the host name is sent Base64-encoded, but only
                // when ConvertToBase64 reports success through r; otherwise the plain name is
                // sent.
                if (restartComputerHostItem.HostOS == 1 && restartComputerHostItem.iHostVersion < 7663)
                {
                    bool r = false;
                    string res = ExtensionClass.ConvertToBase64(hostDesc, ref r);
                    if (r)
                    {
                        hostDesc = res;
                    }
                }
                // The message targets one host by machine id and owner user name, and carries the
                // RemoteReboot type, the host description, the restart type and the viewer value.
                broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + restartComputerHostItem.MachineID + "\",\"to_username\":\"" + restartComputerHostItem.UserName + "\",message_details:{\"type\":\"RemoteReboot\",\"hostdesc\":\"" + hostDesc + "\",\"rtype\":\"" + restartType + "\",\"viewer_pt\":\"" + viewerAt + "\"}}";
            }
            catch(Exception ex) { Log.WriteLogFile("HostOperations : E @ GetBroadcastMsgForRenameMachine : " + ex.ToString()); }
            // Returns an empty string if any step above threw, which makes RestartHostComputer
            // skip sending.
            return broadcastMsg;
        }

        /// <summary>
        /// Worker-thread body for the remove path: it optionally unshares the host, then performs
        /// the full removal, then closes the dialog.
        /// </summary>
        private void RemoveHostOperation(RemoteHostModel removeComputerHostItem)
        {
            try
            {
                // Unsharing is tried only when ObjUt.User is true, and it always runs before the
                // delete request.
                if(RemotePCMainUI.GetInstance.ObjUt.User)
                {
                        UnShareComputerIfShared(removeComputerHostItem);
                }

                RemoveHostComputer(removeComputerHostItem);

                // This runs even when the delete failed, so the window closes with DialogResult
                // true in both cases.
                Application.Current?.Dispatcher.Invoke(new Action(delegate ()
                {
                    Mouse.OverrideCursor = null;
                    this.DialogResult = true;
                    this.Close();
                }));
            }
            catch (Exception ex)
            { Log.WriteLogFile("HostOperations : E @ RemoveHostOperation : " + ex.ToString()); }
        }

        /// <summary>
        /// Unshares the computer if it is shared.
        /// </summary>
        /// <param name="removeComputerHostItem"></param>
        private void UnShareComputerIfShared(RemoteHostModel removeComputerHostItem)
        {
            try
            {
                    // Only a Flag9 value of "1" leads to UnShareAllComputer for this host; any
                    // other value, including null, skips it.
                    if (removeComputerHostItem.Flag9 == "1")
                    {
                        ManageShareComputer shareComputer = new ManageShareComputer();
                        shareComputer.UnShareAllComputer(removeComputerHostItem);
                    }
                
            }
            catch(Exception ex) { Log.WriteLogFile("HostOperations : E @ UnShareComputerIfShared " + ex.ToString()); }
        }
        /// <summary>
        /// Deletes the host on the server. Only on success does it start clearing last-access info,
        /// send the removal messages and update local state; on failure it only sets
        /// IsDeleteFailed. It runs on whatever thread calls it, which here is the worker started
        /// from the OK handler.
        /// </summary>
        public void RemoveHostComputer(RemoteHostModel removeComputerHostItem)
        {
            try
            {
                Log.WriteLogFile("HostOperations : Host Remove : " + removeComputerHostItem.HostName);
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var viewerAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
                var proxyTopic = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT"); ;
                string strError = string.Empty;
                // DeleteHostInfoJsp retries internally, so this call can block for more than ten
                // seconds before it returns false.
                if (DeleteHostInfoJsp(removeComputerHostItem.HostName, proxyTopic, viewerAT, ref strError))
                {
                    // This runs on its own thread and is never joined, so its result does not
                    // affect the rest of the removal.
                    Thread removeHostInfoThr = new Thread(() => RemoveLastAccessInfo(removeComputerHostItem.MachineID));
                    removeHostInfoThr.SetApartmentState(ApartmentState.STA);
                    removeHostInfoThr.Start();

                    string removeHostBrodcastMsgType = GetRemoveHostMessageType(removeComputerHostItem);
                    string broadcastMsg = GetBroadcastMsgForRemoveMachine(removeComputerHostItem);
                    string allHostBroadcastMsg = GetBroadcastAllMsgForRemoveMachine(removeComputerHostItem);
                    // All three messages must be non-empty. If any builder failed, nothing is
                    // sent, and the self-disable, incremental update, email and notification steps
                    // are skipped too.
                    if (!string.IsNullOrEmpty(broadcastMsg) && !string.IsNullOrEmpty(allHostBroadcastMsg) && !string.IsNullOrEmpty(removeHostBrodcastMsgType))
                    {
                        // Unlike the restart path, the service route here does not check HostOS.
                        if (!RemotePCMainUI.GetInstance.IsEnableSuiteWebsocket && RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyRemoveHostUpdateToService(broadcastMsg, removeHostBrodcastMsgType);
                            EventsToService.GetInstance.NotifyRemoveHostBroadCastUpdateToService(allHostBroadcastMsg);
                            Log.WriteLogFile("HostOperations : Host Remove Brodcast Message Sent to Service : "+ removeComputerHostItem.HostName);
                        }
                        else
                        {
                            // The suite sends the REMOVE_HOST message and the targeted HostRemoved
                            // message together as one list, then the broadcast to all hosts.
                            RemotePCMainUI.GetInstance.SendBroadCastMessage(new List<string> { removeHostBrodcastMsgType, broadcastMsg });
                            RemotePCMainUI.GetInstance.SendBroadCastMessage(allHostBroadcastMsg);
                            Log.WriteLogFile("HostOperations : Host Remove Brodcast Message Sent from Suite : " + removeComputerHostItem.HostName);
                        }

                        // A ShowSelfComputer of 0 together with a configured machine leads to
                        // DisableHost with the Remove reason.
                        if (removeComputerHostItem.ShowSelfComputer == 0 && RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.Remove);
                            Log.WriteLogFile("HostOperations : Self Machine Remove Done : " + removeComputerHostItem.HostName);
                        }

                        Incremental.GetInstance.ProcessRemoveHost(removeComputerHostItem.MachineID, removeComputerHostItem.UserName);

                        // IsCanSendEmailAlertForRemoveHost is the only gate for the removal email.
                        if (IsCanSendEmailAlertForRemoveHost(removeComputerHostItem))
                        {
                            CommonMethods.GetInstance.RemoveComputerEmailAlert(removeComputerHostItem.HostName);
                        }

                        // The notification appears only when the delete and all three message
                        // builders succeeded.
                        CommonMethods.GetInstance.DisplayNotification(strings.String_Computer + " " + removeComputerHostItem.HostName + strings.String_HasBeenRemoved, true);                        
                    }
                }
                else
                {
                    // A missing token has already logged the user out inside DeleteHostInfoJsp, so
                    // it is not reported as a failed delete; any other failure sets
                    // IsDeleteFailed.
                    if (strError == strings.Strings_NoTokenFound)
                    {
                        IsDeleteFailed = false;
                    }
                    else
                    {
                        IsDeleteFailed = true;
                    }
                }
            }
            catch(Exception ex) { Log.WriteLogFile("HostOperations : E @ RemoveHostComputer : " + ex.ToString()); }
        }

        /// <summary>
        /// Posts a form-encoded delete request and returns true when the server confirms the delete
        /// or says the host does not exist. It makes up to three attempts, the first try plus two
        /// retries 5 seconds apart; an exception ends the loop without a retry.
        /// </summary>
        public bool DeleteHostInfoJsp(string hostDesc, string accessToken, string proxyTopic, ref string strError)
        {
            bool bRet = false;
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // Each key and value is URL-encoded, and the product-code suffix from
                    // AppendProductCode is appended as it is.
                    string url = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(accessToken) + "&"
                    + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(proxyTopic) + "&"
                    + System.Web.HttpUtility.UrlEncode("host_desc") + "=" + System.Web.HttpUtility.UrlEncode(hostDesc) + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    // Only host_desc is logged, so the token is not written to the log.
                    Log.WriteLogFile("HostOperations : Delete Host computer PostData [host_desc=" + System.Web.HttpUtility.UrlEncode(hostDesc) + "]");

                    bool bStatus = false;
                    string response = string.Empty;
                    string requestURL = string.Empty;
                    using (WEBAPI objApi = new WEBAPI(30000))
                    {
                        bStatus = objApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RemoveHost), url, ref response, ref requestURL,true,RemotePCMainUI.SubscribeBy.DeleteHost);
                    }

                    if (bStatus)
                    {
                        Log.WriteLogFile("HostOperations : DeleteHostInfoJsp : " + response);
                        if (!string.IsNullOrEmpty(response))
                        {
                            RemoveHostJSPClass deleteHostInfo = null;
                            try
                            {
                                // A body that is not valid JSON leaves deleteHostInfo null, which
                                // counts as a failed attempt and is retried.
                                deleteHostInfo = JsonConvert.DeserializeObject<RemoveHostJSPClass>(response);
                            }
                            catch (Exception) { }

                            if (deleteHostInfo != null)
                            {
                                // Code 200 counts only with this exact success description; any
                                // other 200 body is retried.
                                if (deleteHostInfo.code == 200)
                                {
                                    if (deleteHostInfo.message.desc == "Success: Host Deleted")
                                    {
                                        bRet = true;
                                    }
                                }
                                else if (deleteHostInfo.code == 400)
                                {
                                    // A 400 response with exactly one error carrying this text is
                                    // also treated as success, so deleting a host the server no
                                    // longer knows still completes.
                                    if (deleteHostInfo.errorsCount == 1 && deleteHostInfo.errors[0].description == "Error: No such combination of username and/or host_description exists")
                                    {
                                        bRet = true;
                                    }
                                }                                
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("HostOperations : DeleteHostInfoJsp Failed : " + requestURL);
                        // When the failure text contains the no-token string, the method returns
                        // false at once without retrying, resets the cursor on the UI thread and
                        // logs the user out.
                        if (requestURL.Contains(strings.Strings_NoTokenFound))
                        {
                            strError = strings.Strings_NoTokenFound;
                            Application.Current?.Dispatcher.Invoke(new Action(delegate ()
                            {
                                Mouse.OverrideCursor = null;
                            }));
                            RemotePCMainUI.GetInstance.LogoutApplicationIncaseOfInvalidTokenValidation(false);
                            return false;
                        }
                    }

                    if (!bRet)
                    {
                        // Trace: failed attempts with iRetryCount 0 and 1 sleep 5 seconds and loop
                        // again; a failed attempt at 2 logs and falls through to the break.
                        if (iRetryCount < 2)
                        {
                            iRetryCount++;
                            Thread.Sleep(5000);
                            continue;
                        }
                        else
                        {
                            Log.WriteLogFile("HostOperations : DeleteHostInfoJsp result empty [" + response + "] so delete host failed");
                        }
                    }
                }
                catch (Exception ex) { Log.WriteLogFile("HostOperations : E @ DeleteHostInfoJsp : " + ex.ToString()); }
                // Reached after a success, after the last failed attempt or after an exception.
                break;
            }

            return bRet;
        }

        /// <summary>
        /// Posts the user name and machine id so the last-access data for the removed host is
        /// cleared; the result is only logged and never reported back.
        /// </summary>
        private void RemoveLastAccessInfo(string machineID)
        {
            try
            {
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string url1 = "username=" + HttpUtility.UrlEncode(username)
                            + "&" + "machine_id=" + HttpUtility.UrlEncode(machineID) + SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("HostOperations : Remove Last Access Info PostData [" + url1 + "]");

                bool bStatus = false;
                string response = string.Empty;
                string requestURL = string.Empty;

                using (WEBAPI objApi = new WEBAPI(30000))
                {
                    bStatus = objApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RemoveHostLastAccessInfo), url1, ref response, ref requestURL);
                }

                if (bStatus)
                {
                    Log.WriteLogFile("HostOperations : RemoveLastAccessInfo : " + bStatus);
                }
                else
                {
                    Log.WriteLogFile("HostOperations : RemoveLastAccessInfo Failed : " + requestURL);
                }
            }
            catch (Exception ex) { Log.WriteLogFile("HostOperations : E @ RemoveLastAccessInfo : " + ex.ToString()); }
        }

        /// <summary>
        /// Builds the REMOVE_HOST message. Unlike the other builders it has no outer try, so a
        /// failing config read or serialization propagates to RemoveHostComputer's catch and stops
        /// all sending.
        /// </summary>
        private string GetRemoveHostMessageType(RemoteHostModel removeComputerHostItem)
        {
            string brodCastMgs = string.Empty;
            var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var viewerAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
            string viewerhostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

            RemoveHostMsgType removeHostMsgType = new RemoveHostMsgType();
            RemoveHostMsgTypeDetails removeHostMsgTypeDetails = new RemoveHostMsgTypeDetails();

            removeHostMsgType.message_type = "REMOVE_HOST";

            removeHostMsgTypeDetails.machine_id = removeComputerHostItem.MachineID;
            removeHostMsgTypeDetails.machine_owner = removeComputerHostItem.UserName;
            removeHostMsgTypeDetails.viewer_type = "1";
            // A failure in either small try leaves viewer_name or viewer_hostdesc unset, while the
            // rest of the message is still built.
            try
            {
                removeHostMsgTypeDetails.viewer_name = Environment.MachineName;
            }
            catch (Exception) { }
            try
            {
                // The viewer description is always Base64-encoded here, whatever the host's OS.
                removeHostMsgTypeDetails.viewer_hostdesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(viewerhostDesc);
            }
            catch (Exception) { }

            removeHostMsgType.details = removeHostMsgTypeDetails;

            brodCastMgs = JsonConvert.SerializeObject(removeHostMsgType);

            return brodCastMgs;
        }

        /// <summary>
        /// Builds the MESSAGE_TO message of type HostRemoved, addressed to the removed host by
        /// machine id and owner user name.
        /// </summary>
        private string GetBroadcastMsgForRemoveMachine(RemoteHostModel removeComputerHostItem)
        {
            string brodCastMgs = string.Empty;
            try
            {
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var viewerAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string hostDesc = removeComputerHostItem.HostName;
                string viewerhostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                string viewerName = string.Empty;
                // Only for HostOS 1 are both the host and viewer descriptions Base64-encoded; if
                // either conversion throws, that value stays plain text.
                if (removeComputerHostItem.HostOS == 1)
                {
                    try
                    {
                        hostDesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                    }
                    catch (Exception) { }
                    try
                    {
                        viewerhostDesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(viewerhostDesc);
                    }
                    catch (Exception) { }
                }
                try
                {
                    viewerName = Environment.MachineName;
                }
                catch (Exception) { }

                RemoveHostBrodcastMsg removeHostBrodcastMsg = new RemoveHostBrodcastMsg();
                RemoveHostMessageDetails removeHostMessageDetails = new RemoveHostMessageDetails();

                removeHostBrodcastMsg.message_type = "MESSAGE_TO";
                removeHostBrodcastMsg.to_machine_id = removeComputerHostItem.MachineID;
                removeHostBrodcastMsg.to_username = removeComputerHostItem.UserName;

                removeHostMessageDetails.type = "HostRemoved";
                removeHostMessageDetails.machine_id = removeComputerHostItem.MachineID;
                removeHostMessageDetails.hostdesc = hostDesc;
                removeHostMessageDetails.viewer_type = "1";
                removeHostMessageDetails.viewer_name = viewerName;
                removeHostMessageDetails.viewer_hostdesc = viewerhostDesc;

                removeHostBrodcastMsg.message_details = removeHostMessageDetails;

                brodCastMgs = JsonConvert.SerializeObject(removeHostBrodcastMsg);
            }
            catch (Exception ex) { Log.WriteLogFile("HostOperations : E @ GetBroadcastMsgForRemoveMachine : " + ex.ToString()); }
            return brodCastMgs;
        }

        /// <summary>
        /// Builds the MESSAGE_BROADCAST message of type MachineRemoved, which carries a
        /// host_details list with exactly one entry.
        /// </summary>
        private string GetBroadcastAllMsgForRemoveMachine(RemoteHostModel removeComputerHostItem)
        {
            string brodCastMgs = string.Empty;
            try
            {
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var viewerAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string viewerhostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

                RemoveHostBrodcastAllMsg removeHostBrodcastAllMsg = new RemoveHostBrodcastAllMsg();
                RemoveHostMessageDetailsAll removeHostMessageDetailsAll = new RemoveHostMessageDetailsAll();
                RemoveHostHostDetailsAll removeHostHostDetailsAll = new RemoveHostHostDetailsAll();

                removeHostBrodcastAllMsg.message_type = "MESSAGE_BROADCAST";

                removeHostHostDetailsAll.machine_id = removeComputerHostItem.MachineID;
                // proxy_topic is filled with the host's UserName.
                removeHostHostDetailsAll.proxy_topic = removeComputerHostItem.UserName;
                // A GroupInfo of "-2" is replaced by what GetOrginalGroupInfoFromRA returns for
                // this host; any other value is sent as it is.
                removeHostHostDetailsAll.group_info = removeComputerHostItem.GroupInfo != "-2" ?
                                                        removeComputerHostItem.GroupInfo : RemotePCMainUI.GetInstance.GetOrginalGroupInfoFromRA(removeComputerHostItem);
                removeHostHostDetailsAll.viewer_type = "1";
                try
                {
                    removeHostHostDetailsAll.viewer_name = Environment.MachineName;
                }
                catch (Exception) { }
                try
                {
                    removeHostHostDetailsAll.viewer_hostdesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(viewerhostDesc);
                }
                catch (Exception) { }

                List<RemoveHostHostDetailsAll> listRemoveHostDetailsAll = new List<RemoveHostHostDetailsAll>();
                listRemoveHostDetailsAll.Add(removeHostHostDetailsAll);

                removeHostMessageDetailsAll.host_details = listRemoveHostDetailsAll;
                removeHostMessageDetailsAll.type = "MachineRemoved";

                removeHostBrodcastAllMsg.message_details = removeHostMessageDetailsAll;

                brodCastMgs = JsonConvert.SerializeObject(removeHostBrodcastAllMsg);
            }
            catch (Exception ex) { Log.WriteLogFile("HostOperations : E @ GetBroadcastMsgForRemoveMachine : " + ex.ToString()); }
            return brodCastMgs;
        }

        /// <summary>
        /// Returns true only when ShowSelfComputer is non-zero and HostStatus is 0. For example,
        /// ShowSelfComputer 1 with HostStatus 0 sends the alert, while HostStatus 1 does not.
        /// </summary>
        private bool IsCanSendEmailAlertForRemoveHost(RemoteHostModel removeComputerHostItem)
        {
            bool bCanSend = false;
            if (removeComputerHostItem.ShowSelfComputer != 0 && removeComputerHostItem.HostStatus == 0)
            {
                bCanSend = true;
            }

            return bCanSend;
        }

        #endregion
    }
}
