/*
 * Handles JSON status messages for the main window and turns each into UI or settings changes. A
 * FileVault restart error opens a modal dialog. A machine-removal broadcast drops machines from
 * the lists. Account-detail updates are saved to the ini file. An account-status change picks
 * which banner grid is visible. A group change is applied to the grouped host collection. The
 * methods share the `ini` settings object, the `msgbx` field and the window's grids, and they hand
 * UI work to the window's dispatcher because they may be called from other threads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Properties;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Label = System.Windows.Controls.Label;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Shows a modal restart dialog titled with the host description taken from the JSON. Any
        /// failure, including a parse error, is swallowed, so nothing is shown.
        /// </summary>
        private void ShowFileVaultError(string outString)
        {
            try
            {
                FilevaultMacRoot FMR = JsonConvert.DeserializeObject<FilevaultMacRoot>(outString);
                string ErrorDesc = FMR.desc.ToString();
                ErrorDesc = "FileVault is turned on for this Mac.To restart the machine, use the 'Restart System With FileVault Password' option on the remote end.";
                // `Invoke` is synchronous, so the calling thread waits until the dialog is closed.
                // If there is no current application or dispatcher, the `?.` chain skips the
                // dialog.
                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    // Stores the dialog in the shared `msgbx` field, so a later dialog replaces
                    // this reference.
                    msgbx = new RPCMessageBox(ErrorDesc, 1, ObriTo.Properties.strings.String_Restart + " - " + FMR.hostdesc, "", 0, null, false, false);
                    msgbx.Height = 220; msgbx.Activate(); msgbx.Focus(); msgbx.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    msgbx.Topmost = true; 
                    msgbx.Owner = this;
                    // Dims the owner window to 30% while the modal dialog is open. `ShowDialog`
                    // blocks, so opacity returns to 1 only after the user closes it.
                    this.Opacity = 0.3; Mouse.OverrideCursor = Cursors.Arrow; msgbx.ShowDialog(); this.Opacity = 1;
                }));
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Accepts two JSON shapes: a broadcast that lists several hosts, or a single machine
        /// record. A null or empty string does nothing. This method has no try/catch, so a parse
        /// exception reaches the caller.
        /// </summary>
        private void RemoveMachineFromListForRemoveComputer(string outString)
        {
            if (!string.IsNullOrEmpty(outString))
            {
                MachineRemovedBroadCast MRC = null;
                MRC = JsonConvert.DeserializeObject<MachineRemovedBroadCast>(outString);
                // A broadcast without `host_details` is parsed again as a single-machine record
                // with `machine_id` and `proxy_topic` at the top level.
                if(MRC.host_details !=null)
                {
                    // Each listed host is removed on its own, with its machine id and proxy topic.
                    foreach(MachineRemovedHostDetail MRHD in MRC.host_details)
                    {
                        RemoveFromEntAndClonedList(MRHD.machine_id, MRHD.proxy_topic);
                    }
                }
                else
                {
                    MachineRemovedJson MRJ = null;
                    MRJ = JsonConvert.DeserializeObject<MachineRemovedJson>(outString);
                    if (MRJ != null)
                    {
                        RemoveFromEntAndClonedList(MRJ.machine_id, MRJ.proxy_topic);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the two backup flags from the update message into the ini section named after the
        /// logged-in user.
        /// </summary>
        private void UPDATEIDRIVE360DETAILS(string outString)
        {
            try
            {
                // Reads the user name from the `DesktopIconClick` section, so the flags go under a
                // per-user section rather than a fixed one.
                string UserName = ini.Read("Username", "DesktopIconClick");
                UPDATEIDRIVE360DETAILS updataAccountDetail = JsonConvert.DeserializeObject<UPDATEIDRIVE360DETAILS>(outString);
                // Each flag has its own try block. If one property is missing or null, or the
                // whole object is null, `ToString` throws and only that write is skipped, not the
                // other.
                try
                {
                    string backupPlan = string.Empty;
                    backupPlan = updataAccountDetail.is_backup_plan_activated.ToString();
                    if (!string.IsNullOrEmpty(backupPlan))
                    { ini.Write("Backup_Plan_Activated", backupPlan.ToString(), UserName); }
                }
                catch (Exception)
                { }
                try
                {
                    string backupUserRegister = string.Empty;
                    backupUserRegister = updataAccountDetail.is_backup_user_registered.ToString();
                    if (!string.IsNullOrEmpty(backupUserRegister))
                    { ini.Write("Backup_User_Registered", backupUserRegister.ToString(), UserName); }
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                // Only failures outside the two inner blocks, such as reading the ini or parsing
                // the JSON, are logged.
                RPCSuiteLog.WriteLogFile("E @ UPDATEIDRIVE360DETAILS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Picks which banner grid to show from the account status, the e-commerce flag and the
        /// service settings. Visibility changes are queued on the dispatcher with `BeginInvoke`, so
        /// they run after this method returns.
        /// </summary>
        private void CallUpdateAccountStatus()
        {
            // `GetUserType` runs before any ini value is read here.
            GetUserType();
            RPCSuiteLog.WriteLogFile("Accountstatus changed, calling Getusertype");
            string strCountStatus = string.Empty;
            strCountStatus = ini.Read("AccountStatus", "General Settings");
            var iniusername = ini.Read("Username", "DesktopIconClick");
            string strEcomflag = ini.Read("ecomflag", iniusername);
            string Service_type = ini.Read("ServiceType", "General Settings").Trim();
            string Service_Started = ini.Read("ServiceStarted", "General Settings").Trim();

            // All banner logic runs only when the service type is not "2" and the service-started
            // flag is not "1". Otherwise only nothing here happens.
            if (Service_type != "2" && Service_Started != "1")
            {
                // Case: e-commerce flag "Y" with status "S" (suspended). This shows the upgrade
                // banner with the suspended message and a Reactivate button, then returns.
                if (strEcomflag == "Y" && strCountStatus == "S")
                {

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        UpgradeGrid.Visibility = Visibility.Visible;
                        // Plan type and status are read again from RPCSettings.ini inside the
                        // callback, so they reflect the file when the callback runs, not when it
                        // was queued.
                        IniFile iniCurrentfile = new IniFile("RPCSettings.ini");
                        string strAccountType = iniCurrentfile.Read("PlanType", "General Settings");
                        string strAccountStatus = iniCurrentfile.Read("AccountStatus", "General Settings");

                        if (strAccountType.ToLower() == "paid user" && strAccountStatus.ToLower() == "s")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                        }

                        // Uses the flag and status captured before the callback was queued, not
                        // the values just read from RPCSettings.ini.
                        if (strEcomflag == "Y" && strCountStatus == "S")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                        }
                        else if (strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
                        {
                            if (strCountStatus == "S")
                            {
                                if (strEcomflag == "S" && strCountStatus == "S")
                                {
                                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                    Upgrade.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                    Upgrade.Visibility = Visibility.Visible;
                                    Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                                }
                            }
                        }
                        // Hides the other three banners so that only the upgrade banner stays
                        // visible.
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");

                    }));
                    // Returning here also skips the column-span change at the end of the method.
                    return;
                }


                // Case: flag "FT", "S", "N" or empty, with status "S". A flag of "S" gets message
                // 3 with the button hidden; any other flag in this set gets message 2 with an
                // "Upgrade Now" button.
                if (strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
                {
                    if (strCountStatus == "S")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            UpgradeGrid.Visibility = Visibility.Visible;
                            IniFile iniCurrentfile = new IniFile("RPCSettings.ini");
                            string strAccountType = iniCurrentfile.Read("PlanType", "General Settings");
                            string strAccountStatus = iniCurrentfile.Read("AccountStatus", "General Settings");

                            // Compares against the status read from RPCSettings.ini in the
                            // callback, while the outer check used the `ini` object.
                            if (strEcomflag == "S" && strAccountStatus == "S")
                            {
                                UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                Upgrade.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                Upgrade.Visibility = Visibility.Visible;
                                Upgrade.Content = "Upgrade Now";
                            }
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");
                        }));
                        return;
                    }
                }

                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || (ini.Read("ServiceType", "General Settings").Trim() == "3")) && (ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                    }));
                    RPCSuiteLog.WriteLogFile("Account reactivated, so upgrade banner removed");
                }
                else
                {
                    // For other product names, every banner is hidden.
                    if (App.ProductName == "RemotePC")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            // Only plain users and super admins may see the configure-now banner.
                            // Other roles get all four banners collapsed.
                            if (App.IsUser || App.IsSuperAdmin)
                            {
                                if (ini.Read("ServiceType", "General Settings") != "2" && ini.Read("ServiceType", "General Settings") != "3")
                                {
                                    if (App.ProductName == "RemotePC" && ConfigurePromptGrid.Visibility == System.Windows.Visibility.Collapsed)
                                    {
                                        if (ini.Read("Login", "DesktopIconClick") == "true")
                                        {
                                            // Aborts the auto-refresh thread if it is alive,
                                            // before the configure-now banner may appear.
                                            if (AutoRefreshThread != null)
                                                if (AutoRefreshThread.IsAlive)
                                                    AutoRefreshThread.Abort();
                                            // The configure-now banner appears only when the
                                            // user's `NotNow` entry is "1". Otherwise it keeps its
                                            // current visibility.
                                            if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                                                ConfigureNowGrid.Visibility = Visibility.Visible;
                                        }
                                        RPCSuiteLog.WriteLogFile("Showing configure now grid - CUAS");
                                    }
                                }
                                else { ConfigureNowGrid.Visibility = Visibility.Collapsed; }

                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                FreeTrialGrid.Visibility = Visibility.Collapsed;
                                UpgradeGrid.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                FreeTrialGrid.Visibility = Visibility.Collapsed;
                                UpgradeGrid.Visibility = Visibility.Collapsed;
                            }
                        }));
                        RPCSuiteLog.WriteLogFile("Account reactivated and system not configured, so showing configbanner");
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            UpgradeGrid.Visibility = Visibility.Collapsed;
                        }));
                        RPCSuiteLog.WriteLogFile("Account reactivated and removed all banners");
                    }
                }
                // Runs only if neither suspended branch returned. It makes the always-on grid span
                // two columns.
                Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
            }
        }

        /// <summary>
        /// Applies a group change (RENAME, ADD or DELETE) from JSON to the grouped host collection.
        /// Any other op value is only logged. Exceptions are logged, not thrown.
        /// </summary>
        private void UpdateGroupDetails(string ReceivedJson, bool UTFDecode = false)
        {
            if (!string.IsNullOrEmpty(ReceivedJson))
            {
                try
                {
                    // Parses with `JavaScriptSerializer`, unlike the Newtonsoft parsing used in
                    // the other methods.
                    var serializer = new JavaScriptSerializer();
                    GroupObject GO = new GroupObject();
                    GO = serializer.Deserialize<GroupObject>(ReceivedJson);
                    if (UTFDecode)
                    {
                        // Re-decodes names whose UTF-8 bytes were read in the system default code
                        // page. For example, on a Windows-1252 system "Ã©" becomes bytes C3 A9,
                        // which decode as UTF-8 to "é". The old name is re-decoded only when it is
                        // present.
                        byte[] bytes1 = Encoding.Default.GetBytes(GO.team_name);
                        GO.team_name = Encoding.UTF8.GetString(bytes1);
                        if (!(String.IsNullOrEmpty(GO.team_oldname)))
                        {
                            byte[] bytes2 = Encoding.Default.GetBytes(GO.team_oldname);
                            GO.team_oldname = Encoding.UTF8.GetString(bytes2);
                        }
                    }
                    RPCSuiteLog.WriteLogFile("Recieved Operation [" + GO.op + "]");
                    // Increases every cloned entry's index that is zero or more by one; for
                    // example, indices 0, 1 and 2 become 1, 2 and 3, while negative indices stay
                    // as they are. This step runs before the op is checked, so it happens for
                    // every message that parses.
                    ClonedObsColGrpHostListData.Where(x => x.index >= 0).ToList().ForEach(y => y.index += 1);
                    if (GO.op == "RENAME")
                    {
                        RenameGroupFromObsCollection(GO);
                    }
                    else if (GO?.op == "ADD")
                    {
                        AddNewGroupToObsCollection(GO);
                    }
                    else if (GO.op == "DELETE")
                    {
                        // Delete passes only the team name, so the group is matched by name alone.
                        DeleteGroupFromObsCollection(GO.team_name);
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ UpdateGroupDetails [" + ex.ToString() + "]");
                }
            }
        }
    }
}
