/*
 * Runs the main window's context menu actions and three background waiters for named system events
 * that a service signals. Each waiter blocks on its event. When the event fires, it reads the data
 * the service left, from the INI configuration or the AnalyticsData singleton, and hands it on.
 * The two relay commands cast the menu parameter to an operation enum and open the matching modal
 * dialog or start the matching action, mostly on the first selected tree item. The window's single
 * ContextMenu is shown by a right-click or a row's more button. ContextDict keeps a one-entry
 * record of the host the menu was opened for, so the menu can be closed when that host changes or
 * leaves its group.
 */
using System;
using ObriTo;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using WebSocketSharp;
using System.Security.Cryptography;
using System.Windows.Documents;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Cursors = System.Windows.Input.Cursors;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using System.Windows.Resources;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Web.WebView2.Core;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using GalviRio.CommonClasses;
using GalviRio.PopUpWindows;
using System.ServiceProcess;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Meant to run on its own thread, since WaitOne blocks forever. The inner loop handles one
        /// signal at a time. Any other error in it closes the handle and breaks to the outer loop,
        /// which opens the event again straight away, with no delay or count. Only a failure in the
        /// outer body, such as opening the event, sleeps one second and adds to iCounter. iCounter
        /// is never reset, so five such failures over the thread's whole life end the method.
        /// </summary>
        private void AwaitForAccountStatusChangeEvent()
        {
            var iCounter = 0;

            while (true)
            {
                try
                {
                    // Opens the named event, or creates it unsignalled. In manual-reset mode it
                    // stays signalled until Reset is called, and every thread waiting on it is
                    // released.
                    EventWaitHandle objEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For Account Status Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);

                            // Blocks with no timeout until the service sets the event. The only
                            // ways out are a signal or an exception such as a thread abort.
                            objEventHandle.WaitOne();

                            Log.WriteLogFile("Await For Account Status Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);

                            // A manual-reset event stays set after WaitOne returns. Without this
                            // Reset, the next WaitOne would return at once, and the same JSON
                            // would be processed again in a tight loop.
                            objEventHandle.Reset();

                            // The stored username picks where the account status JSON is read. So
                            // both reads must run after the service has written them, which is why
                            // they follow the wait.
                            string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            string strJasonString = ConfigurationIniFile.GetInstance.Read("UpdateAccountStatusJason", strUsername);

                            Log.WriteLogFile("Account Upgrade Message [" + strJasonString + "]");

                            // The JSON string is passed on as read, even if empty. Any exception
                            // thrown while processing it lands in the inner catch and causes the
                            // handle to be reopened.
                            ProcessUpdateAccountStatus(strJasonString);

                        }
                        catch (ThreadAbortException)
                        {
                            // On thread abort the handle is closed and the method exits. The
                            // runtime raises ThreadAbortException again at the end of the catch in
                            // any case.
                            objEventHandle.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ Await For Account Status Change Event: [" + e.ToString() + "]");
                            // The handle is closed before breaking, because the outer loop creates
                            // a new EventWaitHandle object on its next pass.
                            objEventHandle.Close();
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // The one-second pause stops a failing open from spinning. After the fifth
                    // counted failure (iCounter = 5) the waiter gives up for good.
                    System.Threading.Thread.Sleep(1000);

                    iCounter++;

                    Log.WriteLogFile("E @ (" + iCounter.ToString() + ") at Await For Account Status Change Event: [" + e.ToString() + "]");

                    if (iCounter >= 5)
                        return;
                }
            }
        }

        /// <summary>
        /// Same wait, reset and reopen pattern as the account status waiter, with the same
        /// five-failure limit on the outer loop. The username is read from a different section
        /// here, and an empty backup details string is logged instead of being passed on.
        /// </summary>
        private void AwaitForBackupActivateEvent()
        {
            int iCounter = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);


                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For BackupActivate Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);

                            objEventHandle.WaitOne();

                            Log.WriteLogFile("Wait For BackupActivate Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);

                            objEventHandle.Reset();

                            // The username is looked up under RegSettings, not DesktopIconClick,
                            // so the two waiters can resolve different usernames.
                            string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");

                            string basebackupjsonstring = ConfigurationIniFile.GetInstance.Read("cloud_backup_details", strUsername);

                            Log.WriteLogFile("cloud_backup_details [" + basebackupjsonstring + "]");

                            // Only a non-empty JSON string reaches the notification handler. A
                            // null or empty entry just logs and goes back to waiting.
                            if (!string.IsNullOrEmpty(basebackupjsonstring))
                            {
                                HandleBRIVEDOR360Notification(basebackupjsonstring);
                            }
                            else
                            {
                                Log.WriteLogFile("Received empty cloud_backup_details string from service");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            objEventHandle.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            // The handle is closed before the break, so the outer loop reopens the
                            // event on its next pass without a delay.
                            objEventHandle.Close();
                            Log.WriteLogFile("Exception at AwaitForBackupActivateEvent: [" + e.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // The pause and counter work as in the account status waiter. Five counted
                    // failures end the method.
                    Thread.Sleep(1000);

                    iCounter++;

                    Log.WriteLogFile("Exception while AwaitForBackupActivateEvent event (" + iCounter.ToString() + ") at AwaitForBackupActivateEvent: " + e.ToString());

                    if (iCounter >= 5)
                        return;
                }
            }
        }

        /// <summary>
        /// Waits for the host-removed event, then polls AnalyticsData for the removed-host JSON and
        /// records a remove_computer analytics entry. Unlike the two waiters above, an ordinary
        /// exception in the inner loop is only logged. The same handle is kept and the wait starts
        /// again.
        /// </summary>
        public void AwaitHostRemoveEventFromService()
        {
            int iCounter = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {

                            Log.WriteLogFile("AwaitHostRemoveEventFromService Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);

                            objEventHandle.WaitOne();

                            Log.WriteLogFile("AwaitHostRemoveEventFromService Received : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);

                            // Reset at once, so a second signal that arrives while this pass is
                            // polling is not lost to a stale set state.
                            objEventHandle.Reset();

                            // The details may be filled in slightly after the event fires, so they
                            // are polled. Trace with iAttempts: checks at 0, 1, 2 and 3 with a
                            // one-second sleep after each of the first three. The fourth empty
                            // check breaks, so the longest wait is about three seconds.
                            int iAttempts = 0;
                            while (true)
                            {
                                if (!string.IsNullOrEmpty(AnalyticsData.GetInstance.strRemovedHostDetails))
                                {
                                    // A JSON parse error here throws into the inner catch, which
                                    // logs it and returns to WaitOne, skipping analytics for this
                                    // signal.
                                    MachineRemoved machineRemoved = Newtonsoft.Json.JsonConvert.DeserializeObject<MachineRemoved>(AnalyticsData.GetInstance.strRemovedHostDetails);

                                    // Analytics are recorded only when at least one host entry
                                    // exists. Only the first entry's viewer_type is used, even if
                                    // several hosts are listed.
                                    if (machineRemoved != null && machineRemoved.host_details != null && machineRemoved.host_details.Count > 0)
                                    {
                                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.remove_computer,
                                                                                       null,
                                                                                       "0", "1", "Success", "", "",
                                                                                       machineRemoved.host_details[0].viewer_type);
                                    }
                                    // Breaks as soon as the string is non-empty, whether or not
                                    // analytics were captured.
                                    break;
                                }
                                else
                                {
                                    if (iAttempts >= 3)
                                    {
                                        Log.WriteLogFile("Machine removed string is null from broker, so ignoring analytics data");
                                        break;
                                    }
                                    Thread.Sleep(1000);
                                    iAttempts++;
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // The handle is released and the thread exits on abort. Setting the
                            // local to null has no further effect because the method returns.
                            objEventHandle.Close();
                            objEventHandle = null;
                            return;
                        }
                        catch (Exception e)
                        {
                            // The loop carries on with the same open handle after logging, so one
                            // bad message does not stop later removals from being handled.
                            Log.WriteLogFile("Exception at AwaitHostRemoveEventFromService: [" + e.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Reached only when the outer body fails, such as opening the named event.
                    // After five such failures the waiter stops.
                    Thread.Sleep(1000);

                    iCounter++;

                    Log.WriteLogFile("Exception while AwaitHostRemoveEventFromService  (" + iCounter.ToString() +
                                     ") at AwaitHostRemoveEventFromService: " + e.ToString());

                    if (iCounter >= 5)
                        return;
                }
            }
        }

        /// <summary>
        /// Built lazily on first access and cached in hostOperationCmd, so bindings always get the
        /// same instance. The command parameter must be a ContextMenuMachineOperation, or the cast
        /// in the handler throws and is logged.
        /// </summary>
        public RelayCommand HostOperationCommand
        {
            get
            {
                if (this.hostOperationCmd == null)
                    this.hostOperationCmd = new RelayCommand((param => this.HostContextMenuOperationCommand(param)));
                return this.hostOperationCmd;
            }
        }

        /// <summary>
        /// Cached like HostOperationCommand. The parameter must be a ContextMenuGroupOperation
        /// value.
        /// </summary>
        public RelayCommand GroupOperationCommand
        {
            get
            {
                if (this.groupOperationCmd == null)
                    this.groupOperationCmd = new RelayCommand((param => this.GroupContextMenuOperationCommand(param)));
                return this.groupOperationCmd;
            }
        }

        /// <summary>
        /// Builds one GroupOperations dialog for the chosen operation and shows it modally. Rename
        /// and Delete first pass in the selected group's name. CreateGroup and unknown values go
        /// straight to the dialog, so the dialog is shown in every case that gets past the cast. A
        /// parameter of the wrong type throws on the cast and is only logged.
        /// </summary>
        public void GroupContextMenuOperationCommand(object actionType)
        {
            //Group Specific Operations
            try
            {
                ContextMenuGroupOperation groupCommandType = (ContextMenuGroupOperation)actionType;

                Log.WriteLogFile("%%%% User initiated " + groupCommandType.ToString() + " Group Operation");

                GroupOperations groupObj = new GroupOperations(groupCommandType) { Owner = GetCurrentParrentWindow() };

                switch (groupCommandType)
                {
                    case ContextMenuGroupOperation.RenameGroup:
                        {
                            // This is an empty string unless exactly one item is selected and it
                            // is a group. The dialog receives that empty name as is.
                            string strSelectedGroup = GetSelectedGroupName();

                            groupObj.UpdateRenameGroupDetails(strSelectedGroup);
                        }
                        break;

                    case ContextMenuGroupOperation.DeleteGroup:
                        {
                            string strSelectedGroup = GetSelectedGroupName();

                            groupObj.UpdateDeleteGroupDetails(strSelectedGroup);
                        }
                        break;

                    case ContextMenuGroupOperation.CreateGroup:
                        break;

                    default:
                        {
                            Log.WriteLogFile("None of group selected");
                        }
                        break;
                }

                // Activates the main window before the modal dialog opens, so the dialog's owner
                // is in front when it appears.
                GetInstance.Activate();
                groupObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ContextMenuGroupOperationClick : " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the group name only when the selection count is exactly one and that item has
        /// IsGroup set. Any other count, zero included, goes to the else branch and returns an
        /// empty string.
        /// </summary>
        private string GetSelectedGroupName()
        {
            string strSelectedGroup = string.Empty;

            if (GetSelectedItemsCount() == 1)
            {
                RemoteHostModel selectedRemoteHostItem = GetFirstSelectedItem();

                if (selectedRemoteHostItem.IsGroup == true)
                {
                    strSelectedGroup = selectedRemoteHostItem.CurrentGroupName;
                    Log.WriteLogFile("Selected group name [" + strSelectedGroup + "]");
                }
                else
                {
                    Log.WriteLogFile("Selected Item is not a group [" + selectedRemoteHostItem.HostName + "]");
                }
            }
            else
            {
                Log.WriteLogFile("Selected more than one group");
            }

            return strSelectedGroup;
        }

        /// <summary>
        /// Dispatches a host menu choice. The first selected item is fetched once, up front, and
        /// used by every case except Move, which works on the whole selection, and Comments, which
        /// does not use it. A wrong parameter type, or any exception from a case, is logged and
        /// swallowed.
        /// </summary>
        private void HostContextMenuOperationCommand(object actionType)
        {
            //Host Specific Operations
            try
            {
                ContextMenuMachineOperation commandType = (ContextMenuMachineOperation)actionType;

                Log.WriteLogFile("%%%% User initiated " + commandType.ToString() + " Host Operation");

                RemoteHostModel selectetHostItem = GetFirstSelectedItem();

                switch (commandType)
                {
                    case ContextMenuMachineOperation.DisableNow:

                        // Only shows the confirmation. Its result is not checked here; the
                        // DisableNow operation value is passed in with it.
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name),
                                                                             GalviRio.Properties.strings.String_AreYouSure, RPCMessageBoxOperation.DisableNow);
                        break;

                    case ContextMenuMachineOperation.ClassicViewer:
                        LaunchConnectionToHost(selectetHostItem, false, "", false, true, false);
                        break;

                    case ContextMenuMachineOperation.CommandLineViewer:
                        LaunchCommandLineToHost(selectetHostItem, ResponseFromHostMessageTo.Default);
                        break;

                    case ContextMenuMachineOperation.SetPersonalKey:
                        ShowSetPersonalKeyWindow(selectetHostItem);
                        break;

                    case ContextMenuMachineOperation.ShareComputer:
                        ShowShareComputerWindow(selectetHostItem);
                        break;

                    case ContextMenuMachineOperation.ManageShare:
                        ShowManageShareWindow(selectetHostItem);
                        break;

                    case ContextMenuMachineOperation.EnableBackup:

                        EnableBackupFeatureForThisAccount(selectetHostItem);

                        break;

                    case ContextMenuMachineOperation.Rename:
                        ShowRenameWindow(selectetHostItem);
                        break;

                    case ContextMenuMachineOperation.Move:
                        // The selection is cleared only when the move dialog reports a move. A
                        // cancelled dialog leaves the selection as it was.
                        if (ShowMoveWindow(GetSelectedItems()))
                            DeselectAllHostItems();
                        break;

                    case ContextMenuMachineOperation.Comments:
                        DisplayUserControl(UserControlTypes.Comments, null, true);
                        break;

                    case ContextMenuMachineOperation.CreateRemoteAccessShortcut:
                    case ContextMenuMachineOperation.DeleteRemoteAccessShortcut:
                    case ContextMenuMachineOperation.CreateFileTransferShortcut:
                    case ContextMenuMachineOperation.DeleteFileTransferShortcut:

                        // Shortcut work runs on a separate thread so the menu handler returns at
                        // once. The thread is marked STA because COM and WPF objects need a
                        // single-threaded apartment. commandType and selectetHostItem are captured
                        // by the lambda, which fixes the host the thread acts on.
                        Thread desktopIconOperationThreadRA = new Thread(() =>
                        {
                            ShortcutFeatureMethods.GetInstance.DesktopShortcutOperation(commandType, selectetHostItem);
                        });

                        desktopIconOperationThreadRA.SetApartmentState(ApartmentState.STA);

                        desktopIconOperationThreadRA.Start();
                        break;

                    case ContextMenuMachineOperation.Restart:
                    case ContextMenuMachineOperation.RestartSafe:
                        // Both restart kinds use the same HostOperations window, which is told the
                        // kind through commandType.
                        ShowRestartWindow(commandType, selectetHostItem);
                        break;

                    case ContextMenuMachineOperation.ClearCredentials:

                        // Credentials are cleared and the five-second notification shown only when
                        // the confirmation returns true. Declining does nothing.
                        if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name),
                                                                                 GalviRio.Properties.strings.Strings_DoYouWishToRemoveSavedCred + " " + selectetHostItem.HostName + "?", RPCMessageBoxOperation.ClearCredentialsOfHost))
                        {
                            Log.WriteLogFile("%%%% User clicked on Clear Credentials Yes : " + selectetHostItem.HostName);

                            ClearCredentialsOfHost(selectetHostItem.MachineID, selectetHostItem.HostName);

                            CommonMethods.GetInstance.DisplayNotification(GalviRio.Properties.strings.String_CredentialsRemovedFor + selectetHostItem.HostName + ".", true, 5);
                        }

                        break;

                    case ContextMenuMachineOperation.Remove:
                        ShowRemoveWindow(selectetHostItem);
                        break;

                    default:
                        Log.WriteLogFile("HostContextMenuOperationCommand [" + commandType.ToString() + "]");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HostContextMenuOperationCommand : " + e.ToString());
            }
        }

        /// <summary>
        /// Picks the personal key dialog mode from the user's role and the host's Flag1. Super
        /// admin: Flag1 "1" gives EditPersonalKey, anything else gives SetPersonalKey. User:
        /// IsNewUser true and Flag1 not "1" gives SetPersonalKeyOnlyForUser, otherwise
        /// SetReSetPersonalKey. For example, a user who is not new on a host with Flag1 "0" gets
        /// SetReSetPersonalKey. With neither role the mode stays Default.
        /// </summary>
        public void ShowSetPersonalKeyWindow(RemoteHostModel setPersonalKeyItem)
        {
            try
            {
                ContextMenuMachineOperation personalOperationType = ContextMenuMachineOperation.Default;

                if (this.ObjUt.SuperAdmin)
                {
                    if (setPersonalKeyItem.Flag1 == "1")
                        personalOperationType = ContextMenuMachineOperation.EditPersonalKey;
                    else
                        personalOperationType = ContextMenuMachineOperation.SetPersonalKey;
                }
                else if (ObjUt.User)
                {
                    if ((IsNewUser() == true) && (setPersonalKeyItem.Flag1 != "1"))
                        personalOperationType = ContextMenuMachineOperation.SetPersonalKeyOnlyForUser;
                    else
                        personalOperationType = ContextMenuMachineOperation.SetReSetPersonalKey;
                }

                GalviRio.PopUpWindows.PersonalKey setPersonalKeyObj = new GalviRio.PopUpWindows.PersonalKey(personalOperationType, setPersonalKeyItem);

                Window parentWindow = GetCurrentParrentWindow();
                // The dialog is owned and centred by the parent only when it exists and is
                // visible. Otherwise it gets no owner and centres on the screen.
                if (parentWindow != null && parentWindow.IsVisible)
                {
                    setPersonalKeyObj.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    setPersonalKeyObj.Owner = parentWindow;
                }
                else
                {
                    setPersonalKeyObj.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                setPersonalKeyObj.Activate();
                setPersonalKeyObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowSetPersonalKeyWindow : " + e.ToString());
            }
        }

        private void ShowShareComputerWindow(RemoteHostModel shareComputerItem)
        {
            try
            {
                // The current parent window becomes the owner, so the modal dialog stays above it.
                // The same pattern is used for the other simple dialogs below.
                ShareComputer shareComputerObj = new ShareComputer(shareComputerItem) { Owner = GetCurrentParrentWindow() };

                shareComputerObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowShareComputerWindow : " + e.ToString());
            }
        }

        private void ShowManageShareWindow(RemoteHostModel manageShareItem)
        {
            try
            {
                ManageShareComputer manageShareObj = new ManageShareComputer(manageShareItem) { Owner = GetCurrentParrentWindow() };

                manageShareObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowManageSharWindow : " + e.ToString());
            }
        }

        /// <summary>
        /// Opens the web page to set up backup for a host, after several gates that each return
        /// silently. It stops on a network error, on an account that must be upgraded, or on a host
        /// version that is too old. It also stops unless the stored Backup_Plan_Activated value is
        /// "false", in any case, and the role is SuperAdmin or User. A User whose ecomflag is "S"
        /// gets a message instead of the page.
        /// </summary>
        private void EnableBackupFeatureForThisAccount(RemoteHostModel enableBackupItem)
        {
            try
            {
                if (NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow() == false)
                    return;

                if (IsAccountNeedsToUpgrade(true) == true)
                    return;

                int iHostVersion = enableBackupItem.iHostVersion;

                // Minimum host versions: 7653 for HostOS 1 and 7635 for HostOS 2. For example,
                // HostOS 1 at version 7640 stops here because 7640 < 7653, while HostOS 2 at 7640
                // passes. Any other HostOS value skips the check.
                if (((enableBackupItem.HostOS == 1) && (iHostVersion < 7653)) || ((enableBackupItem.HostOS == 2) && (iHostVersion < 7635)))
                {
                    ClearCursor();
                    return;
                }

                string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                string strBackupPlanActivated = ConfigurationIniFile.GetInstance.Read("Backup_Plan_Activated", strUsername);

                string strAccountEcomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", strUsername);

                if (this.ObjUt.SuperAdmin || ObjUt.User)
                {
                    // ToLower means "False" and "FALSE" also match. Any other value, such as
                    // "true" or an empty string, skips the whole branch, and no page is opened.
                    if (strBackupPlanActivated.ToLower() == "false")
                    {
                        if ((ObjUt.User) && (strAccountEcomFlag == "S"))
                        {
                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name),
                                                                                 string.Format(GalviRio.Properties.strings.Strings_BackupNotEnabled, ProductInfo.Name),
                                                                                 RPCMessageBoxOperation.Default);
                            return;
                        }

                        // Each key and value is URL-encoded on its own and joined with "&". For
                        // example, a host name "My PC" becomes host_desc=My+PC, because
                        // HttpUtility.UrlEncode turns spaces into "+". Flag6 is sent as
                        // identifier.
                        string strBackupSetPageUrl = HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(enableBackupItem.Flag6) + "&" +
                                               HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(enableBackupItem.HostName) + "&" +
                                               HttpUtility.UrlEncode("mid") + "=" + HttpUtility.UrlEncode(enableBackupItem.MachineID) + "&" +
                                               HttpUtility.UrlEncode("ver") + "=" + HttpUtility.UrlEncode(enableBackupItem.Version) + "&" +
                                               HttpUtility.UrlEncode("email") + "=" + HttpUtility.UrlEncode(strUsername);

                        // The query string is appended straight to the backup page URL, with no
                        // separator added here. Starting the URL as a process opens it in the
                        // shell's default handler. The using only disposes the returned Process
                        // object.
                        using (Process myProcess = Process.Start(new ProcessStartInfo(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.BackupPage) + strBackupSetPageUrl)))
                        {
                            Log.WriteLogFile("Opened Backup Url page in Website");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ EBA [" + e.ToString() + "]");
            }
        }
        /// <summary>
        /// Same owner and centring rule as the personal key dialog. Clearing the local after the
        /// modal closes only drops this method's reference.
        /// </summary>
        public void ShowRenameWindow(RemoteHostModel renameComputerItem)
        {
            try
            {
                RenameHost renameHostObj = new RenameHost(renameComputerItem);

                Window parentWindow = GetCurrentParrentWindow();
                if (parentWindow != null && parentWindow.IsVisible)
                {
                    renameHostObj.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    renameHostObj.Owner = parentWindow;
                }
                else
                {
                    renameHostObj.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                renameHostObj.Activate();
                renameHostObj.ShowDialogExtention();
                renameHostObj=null;
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowRenameWindow : " + e.ToString());
            }
        }

        /// <summary>
        /// Sets IsContextMenuOperationOpen for as long as the move dialog is open. The flag is
        /// cleared after the try/catch, so an exception from the dialog still resets it. Returns
        /// the dialog's result, or false if it threw.
        /// </summary>
        private bool ShowMoveWindow(List<RemoteHostModel> selectedHostItemsList)
        {
            bool isMoved = false;

            IsContextMenuOperationOpen = true;

            try
            {
                MoveHost moveComputerObj = new MoveHost(selectedHostItemsList) { Owner = GetCurrentParrentWindow() };

                isMoved = moveComputerObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowMoveWindow : " + e.ToString());
            }

            IsContextMenuOperationOpen = false;

            return isMoved;
        }

        private void ShowRestartWindow(ContextMenuMachineOperation commandType, RemoteHostModel restartComputerItem)
        {
            try
            {
                GalviRio.PopUpWindows.HostOperations restartHostObj = new GalviRio.PopUpWindows.HostOperations(commandType, restartComputerItem) { Owner = GetCurrentParrentWindow() };

                restartHostObj.ShowDialogExtention();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowRestartWindow : " + e.ToString());
            }
        }

        private void ShowRemoveWindow(RemoteHostModel removeComputerItem)
        {
            try
            {
                GalviRio.PopUpWindows.HostOperations removeHostObj = new GalviRio.PopUpWindows.HostOperations(ContextMenuMachineOperation.Remove, removeComputerItem) { Owner = GetCurrentParrentWindow() };

                removeHostObj.ShowDialogExtention();

                // The failure flag is read only after the modal dialog closes, so the error box
                // appears after the remove window is gone.
                if (removeHostObj.IsDeleteFailed == true)
                {
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation,
                                                                                 ProductInfo.Name), GalviRio.Properties.strings.String_UnableToError, RPCMessageBoxOperation.RemoveHostFailed);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowRemoveWindow : " + e.ToString());
            }
        }

        /// <summary>
        /// Shows the FileVault restart notice for the host named in the JSON response. A parse
        /// failure is swallowed and leaves the object null, so nothing is shown. The message box is
        /// shown through Dispatcher.Invoke, which blocks until it is handled on the UI thread. If
        /// there is no current Application or Dispatcher, the ?. calls skip it.
        /// </summary>
        private void ShowFileVaultErrorWindow(string fileVaultErrorResponse)
        {
            try
            {
                FileVaultErrorMacClass hostPropertiesObj = null;
                try
                {
                    hostPropertiesObj = JsonConvert.DeserializeObject<FileVaultErrorMacClass>(fileVaultErrorResponse);
                }
                catch (Exception)
                {}

                if (hostPropertiesObj != null)
                {
                    const string DisplayMsg = "FileVault is turned on for this Mac. To restart the machine, use the 'Restart System With FileVault Password' option on the remote end.";
                    string headerMsg = GalviRio.Properties.strings.String_Restart + " - " + hostPropertiesObj.hostdesc;

                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(headerMsg, DisplayMsg, RPCMessageBoxOperation.Filevault);
                        return;
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowFileVaultErrorWindow : " + e.ToString());
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Records which host and group the window's current ContextMenu belongs to. The close
        /// checks below use it to decide whether to close an open menu. A new ContextMenuInfo key
        /// is made on each call, and any exception is swallowed without logging.
        /// </summary>
        public void UpdateHostContextMenuToDictionary(string machineID, string userTopic, string groupInfo, string resource_SchedulerUid)
        {
            try
            {
                // Clearing the existing data, as we need only one item in this dictionary always
                ContextDict.Clear();

                ContextMenuInfo contextMenuInfo = new ContextMenuInfo();
                contextMenuInfo.MacId = machineID;
                contextMenuInfo.UserTopic = userTopic;

                ContextMenuInfoItem contextMenuInfoItem = new ContextMenuInfoItem();
                contextMenuInfoItem.contextMenu = this.ContextMenu;
                contextMenuInfoItem.GroupInfo = groupInfo;
                contextMenuInfoItem.contextmenuinfo = contextMenuInfo;
                contextMenuInfoItem.Resource_scheduler_uid = resource_SchedulerUid;

                ContextDict.Add(contextMenuInfo, contextMenuInfoItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the open menu when the recorded host matches machineID. For a User, userTopic
        /// must match too, since the same machine can appear once per user. For example, a User
        /// with the menu open on host M1 for topic A gets it closed by a call with M1 and A, but
        /// not by one with M1 and B. With no match, nothing changes.
        /// </summary>
        public void ClosingContextMenuCheck(string machineID, string userTopic)
        {
            try
            {
                ContextMenuInfoItem contextMenuInfoItem = null;
                //check item is there or not from host updating
                foreach (var kvp in ContextDict)
                {
                    if (ObjUt.User)
                    {
                        if (kvp.Key.MacId == machineID && kvp.Key.UserTopic == userTopic)
                        {

                            contextMenuInfoItem = kvp.Value;
                        }

                    }
                    else
                    {
                        if (kvp.Key.MacId == machineID)
                        {

                            contextMenuInfoItem = kvp.Value;
                        }

                    }
                }

                if (contextMenuInfoItem != null)
                {
                    System.Windows.Controls.ContextMenu contextMenu = null;
                    contextMenu = contextMenuInfoItem.contextMenu;
                    if (contextMenu != null && contextMenu.IsOpen)
                    {
                        contextMenu.IsOpen = false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ClosingContextMenuCheck [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Closes the open menu when its recorded host is no longer in the group it was opened
        /// from. Without a scheduler uid it looks up the group by GroupInfo in
        /// RemoteHostObsColData; with one it looks up the group by uid in the scheduler collection.
        /// If the collection is null or no child matches, isItemExists stays false and the menu
        /// closes.
        /// </summary>
        private void ClosingContextMenuCheckWithGroupInfo()
        {
            try
            {
                ContextMenuInfoItem contextMenuInfoItem = null;
                // Only one item will be there in this dictionary, so using loop to find that item
                foreach (var kvp in ContextDict)
                {
                    contextMenuInfoItem = kvp.Value;
                }

                if (contextMenuInfoItem != null && contextMenuInfoItem.contextmenuinfo != null)
                {
                    string groupInfo = contextMenuInfoItem.GroupInfo;
                    string resource_SchedulerUid = contextMenuInfoItem.Resource_scheduler_uid;
                    string machineID = contextMenuInfoItem.contextmenuinfo.MacId;
                    string userTopic = contextMenuInfoItem.contextmenuinfo.UserTopic;

                    bool isItemExists = false;

                    if (string.IsNullOrEmpty(resource_SchedulerUid))
                    {
                        if (RemoteHostObsColData != null)
                        {
                            // Every group with a matching GroupInfo is checked. One matching child
                            // in any of them is enough to keep the menu open.
                            RemoteHostObsColData.Where(x => x.GroupInfo == groupInfo).ToList().ForEach(y =>
                            {
                                if (ObjUt.User)
                                {
                                    // For a User, the child must match both the machine and the
                                    // user name stored as userTopic. Other roles match on the
                                    // machine alone.
                                    if (y.Children.Where(a => a.MachineID == machineID && a.UserName == userTopic).Count() > 0)
                                    {
                                        isItemExists = true;
                                    }
                                }
                                else
                                {
                                    if (y.Children.Where(a => a.MachineID == machineID).Count() > 0)
                                    {
                                        isItemExists = true;
                                    }
                                }
                            });
                        }
                    }
                    else
                    {
                        if (RemoteHostObsColDataScheduler != null)
                        {
                            RemoteHostObsColDataScheduler.Where(x => x.ResourceSchedulerUid == resource_SchedulerUid).ToList().ForEach(y =>
                            {
                                // Scheduler groups are matched on machine ID only, whatever the
                                // role.
                                if (y.Children.Where(a => a.MachineID == machineID).Count() > 0)
                                {
                                    isItemExists = true;
                                }
                            });
                        }
                    }

                    if (!isItemExists)
                    {
                        System.Windows.Controls.ContextMenu contextMenu = null;
                        contextMenu = contextMenuInfoItem.contextMenu;
                        if (contextMenu != null && contextMenu.IsOpen)
                        {
                            contextMenu.IsOpen = false;
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ClosingContextMenuCheckWithGroupInfo [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Handles a drag-and-drop move. It shows the wait cursor on the UI thread, posts the move
        /// request for all machine IDs, and on success announces the move and expands the target
        /// group. ClearCursor runs after the request whether it succeeded or not.
        /// </summary>
        private void MoveComputerDragAndDrop(string targetItemGroupName, List<string> moveHostMachineIDList)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                });


                string responseError = string.Empty;
                MoveHost moveHostObj = new MoveHost();
                if (moveHostObj.MoveOperationPostRequest(targetItemGroupName, moveHostMachineIDList, ref responseError))
                {
                    // The target group is found by GroupName. Its _group_name field supplies the
                    // text shown in the notification.
                    RemoteHostModel groupToExpand = GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupName == targetItemGroupName);

                    string strResponseTypeErrorMsg = GalviRio.Properties.strings.String_ComputerMoved + " " + groupToExpand._group_name;

                    CommonMethods.GetInstance.DisplayNotification(strResponseTypeErrorMsg, true, 5);

                    // The expansion is sent to the UI thread, like the cursor change, and only
                    // when a matching group was found.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (groupToExpand != null)
                            groupToExpand.IsGroupExpanded = true;
                    });
                }

                ClearCursor();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ MoveComputerDragnDrop : " + e.ToString());
            }
        }

        /// <summary>
        /// Runs before the tree's context menu opens. It finds the TreeViewItem under the cursor
        /// and asks ShowContextMenu to set up the menu. If the network or account gates fail, it
        /// returns without handling the event.
        /// </summary>
        private void RemoteHostListTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow() == false)
                    return;

                if (IsAccountNeedsToUpgrade(true) == true)
                    return;

                System.Windows.Controls.TreeView contextTreeView = sender as System.Windows.Controls.TreeView;
                if (contextTreeView != null)
                {
                    double cursorLeft = e.CursorLeft;
                    double cursorTop = e.CursorTop;
                    Point point = new Point(cursorLeft, cursorTop);

                    // InputHitTest returns the innermost element at the point, often part of an
                    // item's template, so FindAncestor walks up to the TreeViewItem that holds it.
                    TreeViewItem treeViewItem = FindAncestor<System.Windows.Controls.TreeViewItem>(contextTreeView.InputHitTest(point) as DependencyObject);
                    // A click on empty space, or a menu that could not be built, marks the event
                    // handled so the default menu does not open, and any menu already showing is
                    // closed.
                    if (treeViewItem == null || (ShowContextMenu(sender, null) == false))
                    {
                        e.Handled = true;
                        CloseContextMenu();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_ContextMenuOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with current itself and returns the first element of
        /// type T. For example, a TextBlock inside a TreeViewItem's template returns that
        /// TreeViewItem. It returns null when no ancestor is a T or when current is null.
        /// </summary>
        static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            };
            return null;
        }

        /// <summary>
        /// Opens the same menu from a row's more button. SelectOnlySingleHostItem first narrows the
        /// selection to the clicked row, so the menu acts on that row and not on an earlier
        /// right-click selection.
        /// </summary>
        private void GridHostMoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow() == false)
                    return;

                if (IsAccountNeedsToUpgrade(true) == true)
                    return;

                //To not to isclick the right click selection item on more button click
                SelectOnlySingleHostItem(sender);


                if (ShowContextMenu(null, sender) == false)
                {
                    e.Handled = true;
                    CloseContextMenu();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostMoreButton_Click : " + ex.ToString());
            }
        }
        /// <summary>
        /// Picks and opens the group or host menu for the current selection and returns whether a
        /// menu was opened. Exactly one caller argument is set: the tree view for a right-click, or
        /// the button for the more button. With zero selected it returns false. Any exception is
        /// logged and also gives false.
        /// </summary>
        private bool ShowContextMenu(object senderRightClick, object senderMoreButton)
        {
            try
            {
                int iCurrentTheme = 0;

                if (GetSelectedItemsCount() == 0)
                {
                    Log.WriteLogFile("Selected hosts count are Zero, so not showing contextmenu");
                    return false;
                }

                RemoteHostModel selectedGroupItem = null;
                if (GetSelectedItemsCount() == 1)
                {
                    // The item is kept only for a single selection. With two or more items it
                    // stays null.
                    selectedGroupItem = GetFirstSelectedItem();
                }

                bool isContextMenuOpened = false;

                // A single selected group gets the group menu. Everything else gets the host menu,
                // including a multi-selection, which passes null.
                if (selectedGroupItem != null && selectedGroupItem.IsGroup == true)
                {
                    isContextMenuOpened = IsContextMenuOpenedForSelectedGroup(selectedGroupItem, iCurrentTheme);
                }
                else
                {
                    isContextMenuOpened = IsContextMenuOpenedForSelectedHostComputer(selectedGroupItem, iCurrentTheme);
                }

                if (isContextMenuOpened == true && this.ContextMenu != null)
                {
                    if (senderRightClick != null)
                        this.ContextMenu.PlacementTarget = senderRightClick as System.Windows.Controls.TreeView;

                    if (senderMoreButton != null)
                    {
                        // The menu is anchored to the tree view holding the button, falling back
                        // to the button itself. With MousePoint placement it appears at the mouse
                        // pointer either way.
                        System.Windows.Controls.TreeView parentTreeView = FindAncestor<System.Windows.Controls.TreeView>(senderMoreButton as DependencyObject);
                        if (parentTreeView != null)
                            this.ContextMenu.PlacementTarget = parentTreeView;
                        else
                            this.ContextMenu.PlacementTarget = senderMoreButton as System.Windows.Controls.Button;
                    }

                    this.ContextMenu.Placement = PlacementMode.MousePoint;
                    this.ContextMenu.IsOpen = true;
                }

                return isContextMenuOpened;
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ShowContextMenu : " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Closes the window's menu and detaches it by setting ContextMenu to null. Until another
        /// menu is assigned, ShowContextMenu's null check skips placement, and the ContextDict
        /// entry still refers to the detached menu.
        /// </summary>
        private void CloseContextMenu()
        {
            try
            {
                if (this.ContextMenu != null)
                {
                    this.ContextMenu.IsOpen = false;
                    this.ContextMenu = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseContextMenu : " + ex.ToString());
            }
        }
        #endregion
    }
}
