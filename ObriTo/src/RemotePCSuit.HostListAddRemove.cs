/*
 * Keeps the host window's machine lists in step with changes pushed from elsewhere. A background
 * loop waits on a named global event for a policy deletion. When the deleted policy matches the
 * stored one, the loop clears that user's policy keys in the settings INI file and signals a
 * deployment update. The other methods take one updated host and move it through three structures
 * in order: the flat CompleteHostList, the cloned group tree ClonedObsColGrpHostListData, and the
 * displayed tree Ent_ObsColGrpHostListData, including its Recently Accessed group. Throughout, a
 * host is identified by MachineID plus UserTopic when App.IsUser is set, and by MachineID alone
 * otherwise.
 */
using System;
using GalviRio;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region WaitForDeletePolicyEvent

        /// <summary>
        /// Runs until the thread is aborted or the outer block fails five times. The inner loop
        /// blocks on the event, then handles one deletion signal per wake-up. An exception during
        /// one signal is logged, and the loop goes back to waiting with the same handle. The outer
        /// loop only runs again when creating the handle or a step outside the inner try fails.
        /// </summary>
        private void WaitForDeletePolicyEvent()
        {
            // Counts outer failures. Each failure sleeps one second first, so w goes 1, 2, 3, 4
            // and the loop retries; at w = 5 the test w < 5 fails and the method ends.
            int w = 0;
            do
            {
                try
                {

                    // The name starts with "Global\\", so the event lives in the Windows global
                    // namespace and can be signalled from another session or process. It starts
                    // unsignalled and only resets by hand.
                    EventWaitHandle eWaitHandle = new EventWaitHandle(false,
                        EventResetMode.ManualReset, "Global\\RPCDeletePolicy");

                    do
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent: Waiting");
                            // Blocks this thread with no timeout until another party sets the
                            // named event.
                            eWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent Received");
                            // A manual-reset event stays signalled after WaitOne returns. Without
                            // this Reset, the next WaitOne would return at once and the same
                            // deletion would be handled again in a tight loop.
                            eWaitHandle.Reset();

                            IniFile ini = new IniFile("RPCSettings.ini");
                            string policy_username = string.Empty;
                            string DeletePolicy = string.Empty;
                            int ecounter = 0;

                            // Another party may signal before it writes the policy, so this polls.
                            // Each pass re-reads the user name from the DesktopIconClick section,
                            // then the DeletePolicy key in that user's section. Trace for a value
                            // that never appears: empty, sleep, ecounter 0→1; empty, sleep, 1→2;
                            // empty, sleep, 2→3; empty, sleep, 3 ≥ 3 logs and leaves. That is four
                            // reads and about four seconds, and DeletePolicy is still empty
                            // afterwards.
                            do
                            {
                                policy_username = ini.Read("Username", "DesktopIconClick");
                                DeletePolicy = ini.Read("DeletePolicy", policy_username);

                                if (!string.IsNullOrEmpty(DeletePolicy))
                                    break;
                                else
                                    Thread.Sleep(1000);

                                if (ecounter >= 3)
                                {
                                    RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent - DeletePolicy value came null from service");
                                    break;
                                }
                                ecounter += 1;
                            } while (true);

                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent - DeletePolicy [" + DeletePolicy + "]");

                            // The policy is acted on only when it deserializes to an object whose
                            // type is "DELETE_POLICY_SETTINGS" and whose policy_id equals the
                            // policy_unique_id stored for the same user. Any other policy id is
                            // logged above and then ignored.
                            DELETEPOLICYSETTINGS settings = JsonConvert.DeserializeObject<DELETEPOLICYSETTINGS>(DeletePolicy);
                            if (settings != null)
                            {
                                string policy_unique_id = ini?.Read("policy_unique_id", policy_username);

                                if (settings.type == "DELETE_POLICY_SETTINGS" && settings.policy_id == policy_unique_id)
                                {
                                    // Marks the user as having no policy and blanks each
                                    // policy-driven key in that user's section. MinimizeTray in
                                    // General Settings is set to "0" before ShowTrayORHide runs.
                                    ini.Write("policy_unique_id", "nopolicy", policy_username);
                                    ini.Write("bhs_deploy_insession", "", policy_username);
                                    ini.Write("bhs_deployment", "", policy_username);
                                    ini.Write("Idle_timeout_status", "", policy_username);
                                    ini.Write("idle_timeout_minutes", "", policy_username);
                                    ini.Write("rs_deployment", "", policy_username);
                                    ini.Write("hideTray", "", policy_username);
                                    ini.Write("MinimizeTray", "0", "General Settings");
                                    ShowTrayORHide();
                                    ini.Write("file_transfer", "", policy_username);
                                    ini.Write("lock_on_session_end", "", policy_username);
                                    ini.Write("block_remote_input", "", policy_username);

                                    // The flag12 value is fetched once, stored under the user's
                                    // section, and the same string is what gets sent over the
                                    // socket below.
                                    ini.Write("flag12_set ", "1", policy_username);
                                    string flag12_value = FetchFlag12JsonValue(true);
                                    ini.Write("flag12_value ", flag12_value, policy_username);
                                    try {
                                        // service is running for service start case
                                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                                            ini.Read("ServiceType", "General Settings").Trim() == "3")
                                        {
                                            if (ini.Read ("ServiceStarted","General Settings").Trim() == "1") {
                                                // Opens or creates the same named manual-reset event
                                                // and sets it. Set leaves it signalled until whoever
                                                // waits on it resets it.
                                                EventWaitHandle eWaitHandle1 = new EventWaitHandle (false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                                eWaitHandle1.Set ();
                                            } else {
                                                // service is not started case
                                                if (webSockForHostList != null)
                                                    webSockForHostList.SendData (flag12_value);
                                                else
                                                    RPCSuiteLog.WriteLogFile ("Unable to send flga12 msg, Socket was null - WDP catch");
                                                EventWaitHandle eWaitHandle2 = new EventWaitHandle (false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                                eWaitHandle2.Set ();
                                            }
                                        } else {
                                            // sf / personal case
                                            if (webSockForHostList != null)
                                                webSockForHostList.SendData (flag12_value);
                                            else
                                                RPCSuiteLog.WriteLogFile ("Unable to send flga12 msg, Socket was null - WDP catch");
                                            EventWaitHandle eWaitHandle3 = new EventWaitHandle (false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                            eWaitHandle3.Set ();
                                        }
                                    } catch (Exception ex) {
                                        // A failure while signalling is logged here, so the
                                        // computer-settings update below still runs.
                                        RPCSuiteLog.WriteLogFile ("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString () + "]");
                                    }
                                    // UpdateComputerSettings runs on its own
                                    // single-threaded-apartment thread, so this loop returns to
                                    // WaitOne without waiting for it to finish. Its arguments are
                                    // passed through unchanged.
                                    Thread thn = new Thread(() => {
                                        CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, false, true, "", "");
                                    });
                                    thn.SetApartmentState(ApartmentState.STA);
                                    thn.Start();
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            eWaitHandle.Close();
                            eWaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged, and the loop keeps the handle and waits
                            // for the next signal.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForDeletePolicyEvent: " + ex.Message);
                        }
                    } while (true);
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Reached when the event cannot be created, or when a failure escapes the
                    // inner loop. It waits a second before the next attempt.
                    Thread.Sleep(1000);
                    w += 1;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForDeletePolicyEvent  (" + w + ") at WaitForDeletePolicyEvent: " + ex.Message);
                    if (w < 5) continue;
                    else break;
                }


            } while (true);
        }
        #endregion


        #region Ent Host List Update Add and Remove Methods

        /// <summary>
        /// Merges one updated host into all the lists. It first replaces the host in
        /// CompleteHostList and finds its old instance in the non-Recently-Accessed groups of the
        /// cloned tree. Then it moves the host between groups in the cloned and Ent trees, keeping
        /// selection and hover buttons. Next it re-places the host's Recently Accessed entry at its
        /// position in the recent list and drops groups that became empty. Last, it swaps the
        /// cloned tree's Recently Accessed group for a fresh one. The group steps are skipped when
        /// the host's group cannot be resolved, but the final swap always runs for a named host.
        /// </summary>
        private void UpdateEntAndClonedList(GroupListDataModel HostMachine)
        {
            try
            {
                if (HostMachine != null && !string.IsNullOrEmpty(HostMachine.MachineName))
                {
                    // The copy is taken before any later step changes HostMachine's IsSelected or
                    // CurrentGroupName. It is only used to repopulate the grid when the host's
                    // Recently Accessed entry was the selection.
                    var RAHostMachine_deepCopy = HostMachine.Host_DeepCopy(ObriTo.Properties.strings.RECENTLY_ACCESSED);

                    AddAndRemoveHostFromCompleteList(HostMachine);

                    //proper display status of committed machines
                    var RemoveHost = GetHostToBeRemoved(ClonedObsColGrpHostListData, HostMachine.MachineID, HostMachine.UserTopic);

                    string Groupinfonumber = string.Empty, Groupname = string.Empty;
                    bool IsGroupDefault = false;

                    GetHostGroupDetails(HostMachine.group_info, out Groupname, out Groupinfonumber, out IsGroupDefault);

                    if (RemoveHost != null)
                    {
                        try
                        {
                            // ClosingContextMenuCheck is only called when the machine status
                            // actually changed between the old instance and the new one.
                            if (RemoveHost.MachineStatus != HostMachine.MachineStatus)
                                ClosingContextMenuCheck(HostMachine.MachineID, HostMachine.UserTopic);
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ ContextDict - UpdateEntAndClonedList [" + ex.ToString() + "]");
                        }
                        //Retain the Selection
                        if (RemoveHost.IsSelected)
                        {
                            HostMachine.IsSelected = true;
                            if (GetNumberOfEntItemsSelected() == 1)
                                PopuplatHostGrid(HostMachine);
                        }
                    }

                    //Host is with Default group or group otherthan Recently Accessed
                    if (!String.IsNullOrEmpty(Groupinfonumber))
                    {
                        // Both indexes stay 0 when the cloned tree is empty. They are compared
                        // later to decide whether hover buttons carry over.
                        int old_index = 0, new_index = 0;

                        if (ClonedObsColGrpHostListData.Count > 0)
                        {
                            if (RemoveHost != null)
                            {
                                old_index = GetIndexOfHostItem(RemoveHost.MachineID, RemoveHost.UserTopic, RemoveHost.CurrentGroupName);
                                // Removes the old instance from whichever cloned group holds it.
                                // Removing it from the default group can also rename that group by
                                // the remaining count.
                                ClonedObsColGrpHostListData.Where(x => x.Children.Contains(RemoveHost)).ToList().ForEach(y => RemoveHostFromChildrens(y, RemoveHost));
                            }
                            // Group numbers are parsed as integers, so a non-numeric team_id makes
                            // Int32.Parse throw. The outer catch logs that, and the remaining
                            // steps are skipped. The default group is -1 and the shared group is
                            // -2.
                            ClonedObsColGrpHostListData.Where(x => x.index == Int32.Parse(Groupinfonumber)).ToList().ForEach(y => AddHostToChildrens(y, HostMachine, IsGroupDefault, Groupname));
                            new_index = GetIndexOfHostItem(HostMachine.MachineID, HostMachine.UserTopic, HostMachine.CurrentGroupName);
                        }
                        else if (CompleteHostList.Count > 0)
                        {
                            ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);
                            ClonedObsColGrpHostListData.Where(x => x.group_info == "-1" || string.IsNullOrEmpty(x.group_info)).ToList().ForEach(x => x.IsExpanded = true);
                            QueryGroupsAndMachinces(false, false, false);
                            return;
                        }

                        //Removing Viewall - start
                        if (RemoveHost != null)
                        {
                            
                            //Update Ent
                            Ent_ObsColGrpHostListData.Where(x => x.Children.Contains(RemoveHost)).ToList().ForEach(y => RemoveHostFromChildrens(y, RemoveHost));

                            // When the host kept its position, the hover buttons visible on the
                            // old row are turned on for the new row, so the row under the mouse
                            // does not lose them.
                            if (old_index == new_index)
                            {
                                //Grid Item MouseHover Visibility
                                RetainGridMouseOverItems(ref HostMachine, RemoveHost);
                            }
                        }

                        //Adding Viewall - start
                        if (IsHostMatchWithEntCollection(HostMachine.MachineName, HostMachine.CurrentGroupName, HostMachine.MachineStatus))
                        {
                            // When the target group is missing from Ent, a copy of the cloned
                            // group is made with no children, expanded, and inserted where it
                            // keeps Ent ordered by index. For example, Ent indexes [-1, 3, 7] plus
                            // a new group 5 sort to [-1, 3, 5, 7]; IndexOf gives 2, so the group
                            // is inserted at 2. This position is only right if Ent is already
                            // sorted by index.
                            if (Ent_ObsColGrpHostListData.Where(x => x.index == Int32.Parse(Groupinfonumber)).ToList().Count == 0)
                            {
                                GroupListDataModel grouptobeadded = null;
                                ClonedObsColGrpHostListData.Where(x => x.index == Int32.Parse(Groupinfonumber))
                                    .ToList().ForEach(y => { grouptobeadded = y.Ent_DeepCopy(y.CurrentGroupName); });

                                if (grouptobeadded != null)
                                {
                                    grouptobeadded.Children = new ObservableCollection<GroupListDataModel>();
                                    grouptobeadded.IsExpanded = true;
                                    List<int> indexList = Ent_ObsColGrpHostListData.Select(x => x.index).ToList();
                                    indexList.Add(grouptobeadded.index);
                                    indexList.Sort();
                                    int gIndex = indexList.IndexOf(grouptobeadded.index);
                                    Ent_ObsColGrpHostListData.Insert(gIndex, grouptobeadded);
                                }
                            }
                            //Update Ent
                            Ent_ObsColGrpHostListData.Where(x => x.index == Int32.Parse(Groupinfonumber))
                                         .ToList().ForEach(y => AddHostToChildrens(y, HostMachine, IsGroupDefault, Groupname));
                        }

                        //Empty Grp Remove
                        if (RemoveHost != null)
                        {
                            GroupListDataModel RemoveGroup = null;
                            Ent_ObsColGrpHostListData.Where(x => x.index == Int32.Parse(string.IsNullOrEmpty(RemoveHost.group_info) ? "-1" : RemoveHost.group_info)).ToList()
                                .ForEach(y => { if (y.Children.Count == 0 && y.index > 0) RemoveGroup = y; });

                            if (RemoveGroup != null)
                            {
                                Ent_ObsColGrpHostListData.Remove(RemoveGroup);
                            }
                        }


                        //Removing Group case
                        GroupListDataModel RARemoveHost = null;
                        if (App.IsUser)
                            Ent_ObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                               .ForEach(x => { x.Children.Where(y => y.MachineID == HostMachine.MachineID && y.UserTopic == HostMachine.UserTopic).ToList().ForEach(z => RARemoveHost = z); });
                        else
                            Ent_ObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                               .ForEach(x => { x.Children.Where(y => y.MachineID == HostMachine.MachineID).ToList().ForEach(z => RARemoveHost = z); });

                        if (RARemoveHost != null)
                        {
                            //Update Ent
                            Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y => RemoveHostFromChildrens(y, RARemoveHost));

                            //Retain the Selection
                            if (RARemoveHost.IsSelected)
                            {
                                // The grid is repopulated from the Recently Accessed copy only
                                // when nothing in the cloned tree is selected. If the group entry
                                // was selected, it was already handled above.
                                RAHostMachine_deepCopy.IsSelected = true;
                                if (GetNumberOfEntItemsSelected() == 0)
                                    PopuplatHostGrid(RAHostMachine_deepCopy);
                            }
                        }

                        //Add and Remove RA
                        List<GroupListDataModel> rHostListData = GetRecentHostListDeepCopy();

                        int RAindex = -1;
                        //Get the placement of host in RA group to be placed at the same place
                        if (App.IsUser)
                        {
                            List<Tuple<string, string>> rahostMachineGuidIDList = rHostListData.Select(x => new Tuple<string, string>(x.MachineID, x.UserTopic)).ToList();
                            RAindex = rahostMachineGuidIDList.IndexOf(new Tuple<string, string>(HostMachine.MachineID, HostMachine.UserTopic));
                        }
                        else
                        {
                            List<string> rahostMachineGuidIDList = rHostListData.Select(x => x.MachineID).ToList();
                            RAindex = rahostMachineGuidIDList.IndexOf(HostMachine.MachineID);
                        }

                        //Update Ent
                        if (RAindex >= 0)
                            Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                                .ForEach(y => AddHostToRAChildrens(y, rHostListData[RAindex], RAindex));

                        // Removes the Ent Recently Accessed group once it has no children, so no
                        // empty heading is shown.
                        GroupListDataModel RAEmptyRemoveHost = null;
                        Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                            .ForEach(y => { if (y.Children.Count == 0) RAEmptyRemoveHost = y; });

                        //Remove if empty
                        if (RAEmptyRemoveHost != null)
                        {
                            Ent_ObsColGrpHostListData.Remove(RAEmptyRemoveHost);
                        }
                       
                        // The search filter is reapplied to Ent only while every overlay panel is
                        // collapsed, which means the host list is the visible view.
                        if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && ConfigurePromptGrid.Visibility == Visibility.Collapsed)
                        {
                            //Remove Search Filter
                            string searchText = RemotePCSuit.Searchtext;
                            UpdateEmptyAndGroupList(Ent_ObsColGrpHostListData, searchText);
                        }
                    }

                    #region Update Cloned List for RecentlyAccessed

                    // Replaces the cloned tree's Recently Accessed group with the one from
                    // GetRecentAccessGroup, appending it at the end. If no such group exists,
                    // RemoveRAFromList stays a new object that Contains does not find, so nothing
                    // is removed. If GetRecentAccessGroup returns null, the cloned group is left
                    // untouched.
                    GroupListDataModel rtempGroupObject = GetRecentAccessGroup();
                    if (rtempGroupObject != null)
                    {
                        GroupListDataModel RemoveRAFromList = new GroupListDataModel();
                        ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED)
                            .ToList().ForEach(x => RemoveRAFromList = x);

                        if (ClonedObsColGrpHostListData.Contains(RemoveRAFromList))
                        {
                            ClonedObsColGrpHostListData.Remove(RemoveRAFromList);
                        }

                        if (!ClonedObsColGrpHostListData.Contains(rtempGroupObject))
                        {
                            ClonedObsColGrpHostListData.Add(rtempGroupObject);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateEntAndClonedList : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only turns visibilities on and never hides anything, so a button the new row already
        /// shows stays shown. The connect button is read through GetShowConnectButton but written
        /// through ShowConnectButton.
        /// </summary>
        private void RetainGridMouseOverItems(ref GroupListDataModel HostMachine, GroupListDataModel RemoveHost)
        {
            try
            {
                if (RemoveHost.GetShowConnectButton == Visibility.Visible)
                    HostMachine.ShowConnectButton = Visibility.Visible;
                if (RemoveHost.ShowFTButton == Visibility.Visible)
                    HostMachine.ShowFTButton = Visibility.Visible;
                if (RemoveHost.ShowOldEndSession == Visibility.Visible)
                    HostMachine.ShowOldEndSession = Visibility.Visible;
                if (RemoveHost.ContextMenuArrowButton == Visibility.Visible)
                    HostMachine.ContextMenuArrowButton = Visibility.Visible;
                if (RemoveHost.ShowKeyButton == Visibility.Visible)
                    HostMachine.ShowKeyButton = Visibility.Visible;
                if (RemoveHost.ShowSelfKeyButton == Visibility.Visible)
                    HostMachine.ShowSelfKeyButton = Visibility.Visible;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RetainGridMouseOverItems : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes a host from the Recently Accessed groups of both trees. The work runs
        /// synchronously on the application dispatcher thread and does nothing when
        /// Application.Current is null. Snapshots taken with ToList let groups and children be
        /// removed while the ForEach loops run.
        /// </summary>
        private void RemoveFromEntAndClonedList(string MachineID, string UserTopic)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(delegate
                {

                    //Ent Remove
                    GroupListDataModel RemoveHost = null;
                    // The Ent lookup uses the mode's identity rule; the last matching entry wins.
                    if (App.IsUser)
                        Ent_ObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                            .ForEach(x => { x.Children.Where(y => y.MachineID == MachineID && y.UserTopic == UserTopic).ToList().ForEach(z => RemoveHost = z); });
                    else
                        Ent_ObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                            .ForEach(x => { x.Children.Where(y => y.MachineID == MachineID).ToList().ForEach(z => RemoveHost = z); });

                    if (RemoveHost != null)
                    {
                        //Update Ent
                        Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y => RemoveHostFromChildrens(y, RemoveHost));

                        //Retain the Selection
                        if (RemoveHost.IsSelected)
                        {
                            // If the removed Recently Accessed entry was selected, the selection
                            // moves to the same host in the cloned default groups (group_info "-1"
                            // or empty). This lookup matches MachineID and UserTopic in both
                            // modes. The grid is populated for the first match while nothing else
                            // is selected.
                            ClonedObsColGrpHostListData.Where(x => x.group_info == "-1" || string.IsNullOrEmpty(x.group_info)).ToList().ForEach(y =>
                            {
                                y.Children.Where(z => z.MachineID == MachineID && z.UserTopic == UserTopic).ToList().ForEach(r =>
                                {
                                    r.IsSelected = true;
                                    if (GetNumberOfEntItemsSelected() == 0)
                                        PopuplatHostGrid(r);
                                });
                            });
                        }

                        if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && ConfigurePromptGrid.Visibility == Visibility.Collapsed)
                        {
                            //Remove Search Filter
                            string searchText = RemotePCSuit.Searchtext;
                            UpdateEmptyAndGroupList(Ent_ObsColGrpHostListData, searchText);
                        }
                    }

                    //Cloned Remove
                    GroupListDataModel RARemoveHost = null;
                    if (App.IsUser)
                        ClonedObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                            .ForEach(x => { x.Children.Where(y => y.MachineID == MachineID && y.UserTopic == UserTopic).ToList().ForEach(z => RARemoveHost = z); });
                    else
                        ClonedObsColGrpHostListData.Where(a => a.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                            .ForEach(x => { x.Children.Where(y => y.MachineID == MachineID).ToList().ForEach(z => RARemoveHost = z); });

                    // When the cloned Recently Accessed entry is found, it is removed from the
                    // first Recently Accessed group, and that group is dropped if it became empty.
                    if (RARemoveHost != null)
                    {
                        GroupListDataModel testHost = new GroupListDataModel();
                        testHost = ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().FirstOrDefault();
                        testHost.Children.Remove(RARemoveHost);
                        if (testHost.Children.Count == 0)
                        {
                            ClonedObsColGrpHostListData.Remove(testHost);
                        }
                    }
                    else
                    {
                        // method to be called when machine goes offline for Viewall case
                        //Expander Remove for My Computers Group and Recently Accessed
                        ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().
                            ForEach(y =>
                            {
                                GroupListDataModel RemoveHostFromList = null;
                                y.Children.Where(z => z.MachineID == MachineID).ToList().ForEach(r => { RemoveHostFromList = r; });
                                if (RemoveHostFromList != null)
                                {
                                    y.Children.Remove(RemoveHostFromList);
                                    if (y.Children.Count == 0) ClonedObsColGrpHostListData.Remove(y);
                                }
                            });
                    }
                });
            }
            catch (Exception ex)
            {
                // After logging a failure, the bound list view is refreshed, and any error from
                // that refresh is ignored.
                RPCSuiteLog.WriteLogFile("Exception @ RemoveFromEntAndClonedList : " + ex.ToString());
                try
                {
                    GroupHostListView.Items.Refresh();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Turns a host's group_info into a group number, a display name and a default flag. Null,
        /// empty or "-1" gives ("-1", default, no name). "-2" gives the shared-computer group. Any
        /// other value is lowercased and matched against lstGroupNameID team_id, so a team_id
        /// holding capitals never matches; for example "42" matching team 42 returns "42" and that
        /// team's name. With no match, the number stays empty, which callers treat as an unresolved
        /// group.
        /// </summary>
        private void GetHostGroupDetails(string group_info, out string Groupname, out string Groupinfonumber, out bool IsGroupDefault)
        {
            Groupinfonumber = string.Empty;
            Groupname = string.Empty;
            IsGroupDefault = false;
            try
            {
                if (string.IsNullOrEmpty(group_info) || group_info == "-1")
                {
                    Groupinfonumber = "-1";
                    IsGroupDefault = true;
                    Groupname = string.Empty;
                }
                else if (group_info == "-2")
                {
                    Groupinfonumber = "-2";
                    IsGroupDefault = false;
                    Groupname = Properties.strings.ShareComputer;
                }
                else
                {
                    GroupNameID MatchGroupName = null;
                    lstGroupNameID.Where(x => x.team_id == group_info.ToLower()).ToList().ForEach(y => { MatchGroupName = y; });
                    if (MatchGroupName != null)
                    {
                        Groupinfonumber = MatchGroupName.team_id;
                        IsGroupDefault = false;
                        Groupname = MatchGroupName.team_name;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetHostGroupDetails : " + ex.ToString());
            }
        }

        /// <summary>
        /// Searches every group except Recently Accessed and returns the last child matching the
        /// mode's identity rule. It returns null when nothing matches or when the search throws.
        /// </summary>
        private GroupListDataModel GetHostToBeRemoved(List<GroupListDataModel> ObsColGrpHostListData, string MachineID, string UserTopic)
        {
            GroupListDataModel RemoveHost = null;
            try
            {
                if (App.IsUser)
                {
                    ObsColGrpHostListData.Where(a => a.CurrentGroupName != ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                    .ForEach(x => { x.Children.ToList().Where(y => y.MachineID == MachineID && y.UserTopic == UserTopic).ToList().ForEach(z => RemoveHost = z);});
                }
                else
                {
                    ObsColGrpHostListData.Where(a => a.CurrentGroupName != ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList()
                    .ForEach(x => {x.Children.ToList().Where(y => y.MachineID == MachineID).ToList().ForEach(z => RemoveHost = z);});
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetHostToBeRemoved : " + ex.ToString());
            }
            return RemoveHost;
        }

        /// <summary>
        /// Adds the host in sorted position if absent, then renames both the host and the group. A
        /// default group is named from its child count after the insertion; any other group takes
        /// team_name. For example, without group access, a default group going from 1 to 2 hosts
        /// switches from String_MyComputer to String_MyComputers.
        /// </summary>
        private void AddHostToChildrens(GroupListDataModel y, GroupListDataModel AddHost, bool IsGroupDefault, string team_name)
        {
            try
            {
                if (!y.Children.Contains(AddHost))
                {
                    //Update sorted list
                    AddItemToChildernsObservableCollection(y, AddHost);
                }

                //Default case
                string RecentHostGroupName = string.Empty;
                if (IsGroupDefault)
                {
                    RecentHostGroupName = GetDefaultGroupName(y.Children.Count);
                }
                else
                {
                    // Non Default case
                    RecentHostGroupName = team_name;
                }

                AddHost.CurrentGroupName = RecentHostGroupName;
                y.CurrentGroupName = RecentHostGroupName;
                y.group_name = RecentHostGroupName;
                y.CheckSelfMachine();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AddHostToChildrens : " + ex.ToString());
            }
        }

        /// <summary>
        /// Recently Accessed keeps recency order, so the host goes at RAIndex instead of a sorted
        /// spot. The count label is written as, for example, " (3)" for three children.
        /// </summary>
        private void AddHostToRAChildrens(GroupListDataModel y, GroupListDataModel AddHost, int RAIndex)
        {
            try
            {
                if (!y.Children.Contains(AddHost))
                {
                    y.Children.Insert(RAIndex, AddHost);
                }

                //Default case
                string RecentHostGroupName = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                AddHost.CurrentGroupName = RecentHostGroupName;
                y.CurrentGroupName = RecentHostGroupName;
                y.group_name = RecentHostGroupName;
                y.HostListCount = " (" + y.Children.Count + ")";
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AddHostToRAChildrens : " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds the sorted spot by sorting a copy that includes the new host and reading its
        /// position. For example, children [A, C] plus B sort to [A, B, C], so B goes in at index
        /// 1. This only keeps the order if the existing children already follow SortMachincesList's
        /// order. The host is inserted only when absent.
        /// </summary>
        private void AddItemToChildernsObservableCollection(GroupListDataModel y, GroupListDataModel AddHost)
        {
            try
            {
                List<GroupListDataModel> sortedList = y.Children.ToList();
                sortedList.Add(AddHost);
                sortedList = SortMachincesList(sortedList);
                int index = sortedList.IndexOf(AddHost);

                if (!y.Children.Contains(AddHost))
                {
                    y.Children.Insert(index, AddHost);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AddItemToChildernsObservableCollection : " + ex.ToString());
            }
        }

        /// <summary>
        /// With group access the default group is always DEFAULT. Otherwise the name depends on
        /// count: 1 gives String_MyComputer, more gives String_MyComputers, and 0 or a negative
        /// count gives an empty string.
        /// </summary>
        private string GetDefaultGroupName(int count = 0)
        {
            string defaultGroupName = string.Empty;
            try
            {
                if (CanAccessGroups())
                {
                    defaultGroupName = Properties.strings.DEFAULT;
                }
                else if (count == 1)
                {
                    defaultGroupName = Properties.strings.String_MyComputer;
                }
                else if (count > 1)
                {
                    defaultGroupName = Properties.strings.String_MyComputers;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetDefaultGroupName : " + ex.ToString());
            }
            return defaultGroupName;
        }

        /// <summary>
        /// After removal, only the default group (index -1) without group access is renamed, using
        /// the remaining count; an emptied default group gets an empty name. CheckSelfMachine runs
        /// on the group whether or not the host was present.
        /// </summary>
        private void RemoveHostFromChildrens(GroupListDataModel y, GroupListDataModel RemoveHost)
        {
            try
            {
                if (y.Children.Contains(RemoveHost))
                {
                    y.Children.Remove(RemoveHost);
                }

                int count = y.Children.Count();
                if (y.index == -1 && !CanAccessGroups())
                {
                    string defaultGroupName = string.Empty;
                    if (count == 1)
                    {
                        defaultGroupName = Properties.strings.String_MyComputer;
                    }
                    else if (count > 1)
                    {
                        defaultGroupName = Properties.strings.String_MyComputers;
                    }
                    y.CurrentGroupName = defaultGroupName;
                    y.group_name = defaultGroupName;
                }
                y.CheckSelfMachine();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RemoveHostFromChildrens : " + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the host's previous entry in CompleteHostList with the new object and carries
        /// its selection over. For group users, the host is added only when group_info exactly
        /// equals a team_id in lstGroupNameID, without the lowercasing used by GetHostGroupDetails.
        /// A host that fails this check is still removed from the list.
        /// </summary>
        private void AddAndRemoveHostFromCompleteList(GroupListDataModel HostMachine)
        {
            try
            {
                if (!string.IsNullOrEmpty(HostMachine.MachineName))
                {
                    GroupListDataModel RemoveHostFromList = null;
                    bool isSelected = false;
                    //Update Complete List
                    if (App.IsUser)
                    {
                        // If several entries match the mode's identity rule, only the last one is
                        // replaced; earlier duplicates stay in the list.
                        CompleteHostList.Where(x => x.MachineID == HostMachine.MachineID && x.UserTopic == HostMachine.UserTopic).ToList().ForEach(y => { RemoveHostFromList = y; });
                    }
                    else
                    {
                        CompleteHostList.Where(x => x.MachineID == HostMachine.MachineID).ToList().ForEach(y => { RemoveHostFromList = y; });
                    }

                    if (RemoveHostFromList != null)
                    {
                        isSelected = RemoveHostFromList.IsSelected;

                        if (CompleteHostList.Contains(RemoveHostFromList))
                        {
                            CompleteHostList.Remove(RemoveHostFromList);
                        }
                    }

                    //Retain the Selection
                    if (isSelected) HostMachine.IsSelected = true;

                    if (App.IsGroupUser)
                    {
                        /*Only the computers which are in the lstgroupnameid should be added*/
                        if (lstGroupNameID.Any(x => x.team_id == HostMachine.group_info))
                        {
                            if (!CompleteHostList.Contains(HostMachine))
                            {
                                CompleteHostList.Add(HostMachine);
                            }
                        }
                    }
                    else
                    {
                        if (!CompleteHostList.Contains(HostMachine))
                        {
                            CompleteHostList.Add(HostMachine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AddAndRemoveHostFromCompleteList : " + ex.ToString());
            }
        }

        /// <summary>
        /// Counts selected children across every group in the cloned tree. A host selected in both
        /// its group and Recently Accessed is counted twice. If counting throws, the partial count
        /// so far is returned.
        /// </summary>
        private int GetNumberOfEntItemsSelected()
        {
            int nitems = 0;
            try
            {
                ClonedObsColGrpHostListData.ForEach(x => { x.Children.Where(y => y.IsSelected).ToList().ForEach(z => { nitems += 1; }); });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetNumberOfEntItemsSelected : " + ex.ToString());
            }
            return nitems;
        }
        #endregion
    }
}
