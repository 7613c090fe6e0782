/*
 * Keeps the host tree shown in the main window in step with changes to a single machine, without
 * rebuilding the whole tree. ProcessIncrementalHostChange matches an incoming host against
 * CompleteHostList and against the group records in RemoteHostObsColData. It uses the search and
 * filter helpers to decide whether the host and its group stay visible, then inserts, moves or
 * removes tree entries on the WPF dispatcher, refreshes the "-2" recently accessed group and
 * raises a notification. ProcessRemoveHost walks the same collections for a deleted machine. The
 * self-machine methods build an online or offline record for this computer and queue it as JSON
 * through CQJson. All list state lives in the RemotePCMainUI singleton; this class holds only its
 * own instance and lock.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using GalviRio;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using GalviRio.CommonClasses;
using ObriTo.Common;

namespace GalviRio.Listing
{
    /// <summary>
    /// Process-wide singleton reached through GetInstance; it has no list state of its own, so
    /// every method reads and writes the collections owned by RemotePCMainUI.GetInstance.
    /// </summary>
    public class Incremental
    {
        #region Instance

        /// <summary>
        /// Static lock guarding the first creation of the instance below; it is not used anywhere
        /// else in the class.
        /// </summary>
        private static object _lockObjectIncremental = new object();
        private static Incremental instance = null;
        /// <summary>
        /// Lazily creates the single instance with a double check around the lock, so the lock is
        /// only taken while instance is still null.
        /// </summary>
        public static Incremental GetInstance
        {
            get
            {
                // Fast path: once the instance exists, callers get it without taking the lock.
                if (null == instance)
                {
                    lock (_lockObjectIncremental)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the outer check and acquiring the lock; without it
                        // two instances could be built.
                        if (null == instance)
                        {
                            instance = new Incremental();
                        }
                    }
                }

                return instance;
            }
        }
        #endregion

        #region MainMethods

        /// <summary>
        /// Applies one added or changed host to the tree. Order matters: the group model is looked
        /// up first, the existing host is found or added, the group record is updated, the recently
        /// accessed group is refreshed, the UI is updated and the notification is raised last.
        /// Exceptions are logged and swallowed, so a bad record leaves the tree as it was at the
        /// point of failure.
        /// </summary>
        public void ProcessIncrementalHostChange(RemoteHostModel incHostMachine)
        {
            try
            {
                // The incoming GroupInfo must match the TeamId of a known group; hosts whose group
                // is not in GroupsList (or when GroupsList is null) are dropped and no
                // notification is raised.
                GroupModel existingGroupModel = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x =>x.TeamId == incHostMachine.GroupInfo);
                if (null == existingGroupModel)
                {
                    return;
                }
                // The incoming host takes the team name, so later search matching on
                // CurrentGroupName uses the name the group currently has.
                incHostMachine.CurrentGroupName = existingGroupModel.TeamName;
                // oldMachine stays empty for a brand-new host; GetCommand then sees an empty old
                // status, which turns a new online host into an Online notification.
                MachineIncDetails oldMachine = new MachineIncDetails();
                MachineIncDetails newMachine = new MachineIncDetails()
                {
                    MachineName = incHostMachine.HostName,
                    MachineStatus = incHostMachine.HostStatus.ToString()
                };
                // When ObjUt.User is set, a host is identified by MachineID plus UserName;
                // otherwise MachineID alone is the key. The same rule is used for every lookup in
                // this class.
                RemoteHostModel existingHostMachine = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x =>
                    x.MachineID == incHostMachine.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User ||
                                                                x.UserName == incHostMachine.UserName));
                bool shouldExpandGroup = false;
                bool shouldUpdateUIView = false;
                // A host not yet in CompleteHostList is added to it; an existing one keeps its
                // object and later has its fields overwritten from the incoming one.
                if (null == existingHostMachine)
                {
                    // When adding the host has switched the whole list to a regrouped layout, the
                    // tree has already been rebuilt, so only the notification remains to be done.
                    if (AddNewHostMachine(incHostMachine, ref shouldExpandGroup))
                    {
                        UpdateNotificationForIncrementalRefresh(oldMachine, newMachine);
                        return;
                    }
                }
                else
                {
                    oldMachine.MachineName = existingHostMachine.HostName;
                    oldMachine.MachineStatus = existingHostMachine.HostStatus.ToString();

                    // A status change closes any open context menus for this machine, since the
                    // menu entries were built for the old status.
                    if (existingHostMachine.HostStatus != incHostMachine.HostStatus)
                    {
                        // Collections and controls bound to the window must be touched on the UI
                        // thread; Invoke runs the lambda synchronously, and the block is skipped
                        // if there is no current Application.
                        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                        {
                            RemotePCMainUI.GetInstance.ClosingContextMenuCheck(incHostMachine.MachineID, incHostMachine.UserName);
                        });
                    }
                }

                // Finds the group record currently in the tree for the incoming group; null means
                // the group is not displayed yet and UpdateGroupRecords will create it.
                RemoteHostModel existingHostGroupRecord =
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == incHostMachine.GroupInfo);

                // shouldExpandGroup was only set when the host was new; for an existing host it
                // stays false.
                UpdateGroupRecords(incHostMachine, existingHostMachine, existingHostGroupRecord, existingGroupModel,
                    shouldExpandGroup, ref shouldUpdateUIView);
                
                // The group model has been read for the last time here; its team name was copied
                // onto the host earlier.
                existingGroupModel.Dispose();
                existingHostGroupRecord = null;

                // The recently accessed group is refreshed only for hosts that already existed and
                // only when the incoming record carries an access time, that is, a value other
                // than default(DateTime).
                if (null != existingHostMachine)
                {
                    if (incHostMachine.HostRecentAccessTime != default(DateTime))
                    {
                        SearchFilter searchData = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
                        // The recently accessed group is touched only when no search text and no
                        // filter are active.
                        if (string.IsNullOrEmpty(searchData.search) && searchData.filter == ComputerFilter.Default)
                        {
                            UpdateRecentlyAccessedGroupForIncremental(incHostMachine);
                        }
                    }
                }

                // UpdateUIView runs once at the end rather than after each collection change, and
                // only when a group was created, removed or the host changed group.
                if (shouldUpdateUIView)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
                    });
                }
                // Reached for existing hosts and for new hosts whose addition did not regroup the
                // list; for example, a host going from status "1" to "0" produces an Offline
                // notification.
                UpdateNotificationForIncrementalRefresh(oldMachine, newMachine);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here, so a partly applied update is logged
                // and not retried.
                Log.WriteLogFile("E Incremental @ ProcessIncrementalHostChange : " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds the new host to CompleteHostList and returns true only when that addition moved the
        /// list out of the my-computer grouping, after the tree has been rebuilt. shouldExpandGroup
        /// is set from IsEmptyDefaultWithNoGroups before the add, so it reflects the list state
        /// before this host arrived.
        /// </summary>
        private bool AddNewHostMachine(RemoteHostModel incHostMachine, ref bool shouldExpandGroup)
        {
            // check MyComputer
            bool wasMyComputerGroup = false;
            // Captured before the add, because after it the list is never empty.
            bool isFirstMachine = RemotePCMainUI.GetInstance.CompleteHostList == null ||
                                  RemotePCMainUI.GetInstance.CompleteHostList.Count == 0;
            // The my-computer state is only consulted when ObjUt.User is set; otherwise
            // wasMyComputerGroup stays false and the regroup branch below cannot run.
            if (RemotePCMainUI.GetInstance.ObjUt.User)
            {
                wasMyComputerGroup = RemotePCMainUI.GetInstance.IsMyComputerGroup();
            }

            // add machine to list
            shouldExpandGroup = RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups();
            // The Contains check prevents a duplicate entry; if CompleteHostList is null the
            // comparison is not false, so nothing is added.
            if (RemotePCMainUI.GetInstance.CompleteHostList?.Contains(incHostMachine) == false)
            {
                RemotePCMainUI.GetInstance.CompleteHostList.Add(incHostMachine);
            }

            //check if its the first machine/MyComputer
            if (wasMyComputerGroup && !RemotePCMainUI.GetInstance.IsMyComputerGroup())
            {
                // The state before the add was a my-computer group and after it no longer is, so
                // the whole tree is rebuilt instead of being patched.
                ChangeGroupFromMyComputerToMyComputers();
                return true;
            }

            // The first host in an empty list gets the my-computer label as its group name instead
            // of the team name set by the caller.
            if (isFirstMachine)
            {
                incHostMachine.CurrentGroupName = Properties.strings.String_MyComputer;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the entire tree from MappingElements and swaps it in while keeping the scroll
        /// position, used when the grouping mode changes.
        /// </summary>
        private void ChangeGroupFromMyComputerToMyComputers()
        {
            // The two true arguments are passed through to MapComputersToGroups unchanged; the
            // result is wrapped in a new ObservableCollection so the tree gets a fresh collection.
            ObservableCollection<RemoteHostModel> allGroup =
                new ObservableCollection<RemoteHostModel>(MappingElements.GetInstance.MapComputersToGroups(true, true));
            // With a search or filter active, the "-1" group of the rebuilt tree is expanded so
            // matching hosts are visible at once.
            if (RemotePCMainUI.GetInstance.IsFilterOrSearchApplied())
            {
                RemoteHostModel defaultGroup = allGroup.FirstOrDefault(x => x.GroupInfo == "-1");
                if (null != defaultGroup)
                {
                    defaultGroup.IsGroupExpanded = true;
                }
            }

            // The false argument is passed through to RetainScrollViewAndUpdateTreeViewList as is.
            RemotePCMainUI.GetInstance.RetainScrollViewAndUpdateTreeViewList(allGroup, false);
        }

        /// <summary>
        /// Decides whether the host's group stays in the tree. If the group still matches the
        /// search and filter it is patched in place; otherwise the group is removed from the tree,
        /// while an existing host still has its old group updated and its fields refreshed so
        /// CompleteHostList stays current.
        /// </summary>
        private void UpdateGroupRecords(RemoteHostModel incHostMachine, RemoteHostModel existingHostMachine,
            RemoteHostModel existingHostGroupRecord, GroupModel existingGroupModel, bool shouldExpandGroup,
            ref bool shouldUpdateUIView)
        {
            // Set by GetGroupRecordChildrenList when the group record has just been built and is
            // not yet in RemoteHostObsColData.
            bool isCreateGroup = false;

            // existingHostGroupRecord is passed by ref because a new record is created when none
            // was found, and everything below must use that record.
            List<RemoteHostModel> existingGroupRecordChildrensList = GetGroupRecordChildrenList(
                ref existingHostGroupRecord, incHostMachine, existingHostMachine, existingGroupModel, ref isCreateGroup);

            bool isGroupMatched = false;
            bool isHostMatched = false;
            // Both flags are only set to true inside the filter method, so they start false here.
            FilterHostGroupWithSearchAndType(existingHostGroupRecord.CurrentGroupName,
                existingGroupRecordChildrensList, incHostMachine, ref isGroupMatched, ref isHostMatched);

            // When the group matches, UpdateGroupInHostCollection decides whether the UI view is
            // refreshed; otherwise the refresh is always requested.
            if (isGroupMatched)
            {
                shouldUpdateUIView = UpdateGroupInHostCollection(incHostMachine, existingHostMachine,
                    existingHostGroupRecord, isCreateGroup, existingGroupRecordChildrensList, isHostMatched,
                    shouldExpandGroup);
            }
            else
            {
                // A group that no longer matches is removed even when it was just created and
                // never inserted; RemoveGroupFromHostCollection checks membership first.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    RemoveGroupFromHostCollection(existingHostGroupRecord);

                    if (null != existingHostMachine)
                    {
                        // Compared before UpdateAllFlags overwrites GroupInfo, so the old group
                        // can still be found and cleaned up.
                        if (existingHostMachine.GroupInfo != incHostMachine.GroupInfo)
                        {
                            UpdatePreviousGroupOnGroupChange(existingHostMachine);
                        }

                        // The host is updated in CompleteHostList even though it is no longer
                        // shown, and then cleared from selection and hover.
                        UpdateAllFlags(existingHostMachine, incHostMachine);
                        UpdateExistingHostMachine(existingHostMachine);
                    }
                });

                // Always set here, because at least one group left the tree.
                shouldUpdateUIView = true;
            }
        }

        /// <summary>
        /// Patches one group record in place on the UI thread and returns whether a full UI refresh
        /// is needed. Step 1 pulls an existing host out of a previous group and copies the incoming
        /// fields onto it; step 2 inserts, moves or removes it inside this group and inserts the
        /// group into the tree when it was newly created.
        /// </summary>
        private bool UpdateGroupInHostCollection(RemoteHostModel incHostMachine, RemoteHostModel existingHostMachine,
            RemoteHostModel existingHostGroupRecord, bool isCreateGroup,
            List<RemoteHostModel> existingGroupRecordChildrensList, bool isHostMatched, bool shouldExpandGroup)
        {
            bool shouldUpdateUIView = false;
            // Invoke is synchronous, so shouldUpdateUIView written inside the lambda is set by the
            // time it is returned.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                // step 1- preUpdate
                if (null != existingHostMachine)
                {
                    // GroupInfo is still the old value here; UpdateAllFlags below overwrites it,
                    // so the previous group has to be handled first.
                    if (existingHostMachine.GroupInfo != incHostMachine.GroupInfo)
                    {
                        UpdatePreviousGroupOnGroupChange(existingHostMachine);
                        existingHostMachine.IsMouseOver = false;
                        shouldUpdateUIView = true;
                    }

                    // The existing object, not the incoming one, remains the tree item, so its
                    // bindings and selection state carry over.
                    UpdateAllFlags(existingHostMachine, incHostMachine);
                }

                // step 2- update now
                if (isHostMatched)
                {
                    // add or update machine
                    int newIndex = existingGroupRecordChildrensList.IndexOf(incHostMachine); // use new index

                    // newIndex comes from the sorted list built by GetGroupRecordChildrenList,
                    // which contains incHostMachine itself, so it is the position the host should
                    // take.
                    if (null == existingHostMachine)
                    {
                        existingHostGroupRecord.Children.Insert(newIndex, incHostMachine);
                    }
                    else
                    {
                        // The existing object may be missing from this group, for example after a
                        // group change or while it was hidden by a filter; -1 means it is inserted
                        // rather than moved.
                        int oldIndex = existingHostGroupRecord.Children.IndexOf(existingHostMachine);

                        if (oldIndex == -1)
                        {
                            existingHostGroupRecord.Children.Insert(newIndex, existingHostMachine);
                        }
                        else if (oldIndex != newIndex)
                        {
                            // Move keeps the same item object in the collection instead of
                            // removing and re-adding it; for example, a host at position 4 sorted
                            // to position 1 becomes Move(4, 1). The hover flag is cleared because
                            // the row under the cursor has changed.
                            existingHostGroupRecord.Children.Move(oldIndex, newIndex);
                            existingHostMachine.IsMouseOver = false;
                        }


                        // Row buttons are rebuilt only for a hovered host or the single selected
                        // host, passing whether an active connection exists for this machine.
                        if (existingHostMachine.IsMouseOver || (existingHostMachine.IsSelected &&
                                                                RemotePCMainUI.GetInstance.GetSelectedItemsCount() == 1))
                        {
                            bool isActiveConnectionDetailsNotFound = RemotePCMainUI.GetInstance
                                .GetDeatilsFromActiveConnectionListWithMachineID(existingHostMachine.MachineID) ==
                                                                     null;
                            RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(existingHostMachine,
                                isActiveConnectionDetailsNotFound);
                        }
                    }

                    // The count label is recomputed from the live Children after the insert or
                    // move.
                    existingHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(
                        existingHostGroupRecord.Children.ToList());

                    // Set only when the host was new and IsEmptyDefaultWithNoGroups held before it
                    // was added.
                    if (shouldExpandGroup)
                    {
                        existingHostGroupRecord.IsGroupExpanded = true;
                    }

                    if (isCreateGroup) // create new group
                    {
                        // A group created while a search or filter is active is expanded so its
                        // matching host is visible.
                        if (RemotePCMainUI.GetInstance.IsFilterOrSearchApplied())
                        {
                            existingHostGroupRecord.IsGroupExpanded = true;
                        }

                        // The group is placed among the others by its groupIndex; see
                        // GetIndexOfGroupInObsCollection.
                        InsertGroupInHostCollection(existingHostGroupRecord,
                            GetIndexOfGroupInObsCollection(existingHostGroupRecord));
                        shouldUpdateUIView = true;
                    }
                }
                else // if removing existing machine from existing group does not satisfy any criteria
                {
                    // The host no longer matches but its group still does, so only the host leaves
                    // this group; a new host is not added anywhere.
                    if (null != existingHostMachine)
                    {
                        if (existingHostGroupRecord.Children.Contains(existingHostMachine))
                        {
                            existingHostGroupRecord.Children.Remove(existingHostMachine);
                        }

                        // Clears selection and hover on the removed host and closes its context
                        // menus.
                        UpdateExistingHostMachine(existingHostMachine);
                    }

                    // Recomputed after the removal so the label matches the remaining children.
                    existingHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(
                        existingHostGroupRecord.Children.ToList());
                }
            });

            return shouldUpdateUIView;
        }

        /// <summary>
        /// Builds the list of children this group should have after the change, in display order.
        /// When the group is not yet in the tree, a new group record is created holding only the
        /// incoming host and isCreateGroup is set. Otherwise the current children are copied, the
        /// old object replaced by the incoming one and the list re-sorted; the copy is only used
        /// for indices and filtering, so the live Children are not touched here.
        /// </summary>
        private List<RemoteHostModel> GetGroupRecordChildrenList(ref RemoteHostModel existingHostGroupRecord,
            RemoteHostModel incHostMachine,
            RemoteHostModel existingHostMachine, GroupModel existingGroupModel, ref bool isCreateGroup)
        {
            List<RemoteHostModel> existingGroupRecordChildrensList = new List<RemoteHostModel>();
            // No record for this group is in the tree yet, so a new one is built from the group
            // model with an empty children collection.
            if (null == existingHostGroupRecord)
            {
                existingGroupRecordChildrensList.Add(incHostMachine);
                existingHostGroupRecord = MappingElements.GetInstance.PopulateGroupFromGroupID(existingGroupModel,
                    new ObservableCollection<RemoteHostModel>());

                // Only the "-1" group gets this font size.
                if (existingHostGroupRecord.GroupInfo == "-1")
                {
                    existingHostGroupRecord.GroupFontSize = 14;
                }

                // Under ObjUt.User with a my-computer grouping, a new group whose name differs
                // from the host's is relabelled with the my-computer string, both GroupName and
                // CurrentGroupName.
                if (RemotePCMainUI.GetInstance.ObjUt.User &&
                    incHostMachine.CurrentGroupName != existingHostGroupRecord.CurrentGroupName &&
                    RemotePCMainUI.GetInstance.IsMyComputerGroup())
                {
                    existingHostGroupRecord.GroupName = Properties.strings.String_MyComputer;
                    existingHostGroupRecord.CurrentGroupName = Properties.strings.String_MyComputer;
                }

                // Tells the caller that the record still has to be inserted into
                // RemoteHostObsColData.
                isCreateGroup = true;
            }
            else
            {
                // ToList makes a separate list, so the removals and additions below do not change
                // the group on screen.
                existingGroupRecordChildrensList = existingHostGroupRecord.Children.ToList();
                if (null != existingHostMachine && existingGroupRecordChildrensList.Contains(existingHostMachine))
                {
                    existingGroupRecordChildrensList.Remove(existingHostMachine);
                }

                // The incoming object replaces the existing one in the list, so
                // IndexOf(incHostMachine) later yields the sorted position even though the tree
                // holds the existing object.
                if (!(existingGroupRecordChildrensList.Contains(incHostMachine)))
                {
                    existingGroupRecordChildrensList.Add(incHostMachine);
                }

                // Re-sorting with the incoming host's new fields gives the target order used for
                // Insert and Move.
                existingGroupRecordChildrensList =
                    MappingElements.GetInstance.GetSortMachincesListWithSelfComputerCheck(
                        existingGroupRecordChildrensList);
            }

            return existingGroupRecordChildrensList;
        }

        /// <summary>
        /// Removes a host from the group it belonged to before a group change, then keeps that
        /// group with a new count if it still matches the search and filter, or drops it from the
        /// tree if not. Must be called before UpdateAllFlags overwrites the host's GroupInfo.
        /// </summary>
        private void UpdatePreviousGroupOnGroupChange(RemoteHostModel existingHostMachine)
        {
            RemoteHostModel previousGroupRecord = RemotePCMainUI.GetInstance.RemoteHostObsColData
                ?.FirstOrDefault(x => x.GroupInfo == existingHostMachine.GroupInfo);
            if (null != previousGroupRecord)
            {
                if (previousGroupRecord.Children.Contains(existingHostMachine))
                {
                    previousGroupRecord.Children.Remove(existingHostMachine);
                }

                // The children are re-checked after the removal, so a group whose only match was
                // this host disappears.
                if (FilterGroupWithSearchAndType(previousGroupRecord.CurrentGroupName,
                    previousGroupRecord.Children.ToList()))
                {
                    previousGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(
                        previousGroupRecord.Children.ToList());
                }
                else
                {
                    // Also clears the group's selection if it was selected.
                    RemoveGroupFromHostCollection(previousGroupRecord);
                }
            }
        }

        private void HandleShortcutModuleForHost(string machineID, int machineStatus)
        {
            if (machineStatus == 2 || machineStatus == 1)
            {
                ShortcutFeatureMethods.GetInstance.KillShortcutModule(machineID);
            }
            else if (machineStatus == 0)
            {
                ShortcutFeatureMethods.GetInstance.SetEvent(
                    PredefinedGlobalEvents.GetInstance.EVENT_OFFLINE_TO_SHORTCUT, machineID);
            }
        }

        /// <summary>
        /// Removes a group record from the tree and, if it was selected, from the selected list as
        /// well.
        /// </summary>
        private void RemoveGroupFromHostCollection(RemoteHostModel hostGroupRecord)
        {
            // Contains is checked first, so removing a group that was never inserted does nothing.
            if (RemotePCMainUI.GetInstance.RemoteHostObsColData.Contains(hostGroupRecord))
            {
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.Remove(hostGroupRecord);
            }

            // check if it was check==then uncheck before removing from hostList
            if (null != hostGroupRecord && hostGroupRecord.IsSelected)
            {
                RemotePCMainUI.GetInstance.RemoveFromSelectedList(hostGroupRecord, true);
            }
        }

        /// <summary>
        /// Inserts a group record at the given position; a negative index skips the insert.
        /// </summary>
        private void InsertGroupInHostCollection(RemoteHostModel hostGroupRecord, int index)
        {
            if (index >= 0)
            {
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.Insert(index, hostGroupRecord);
            }
        }

        /// <summary>
        /// Computes where a group belongs by sorting its groupIndex together with the groupIndex
        /// values already in the tree. For example, existing values 0, 3 and 7 plus a new 5 sort to
        /// 0, 3, 5, 7, giving position 2. This assumes RemoteHostObsColData is already ordered by
        /// groupIndex; equal values resolve to the first occurrence.
        /// </summary>
        private int GetIndexOfGroupInObsCollection(RemoteHostModel hostGroupRecord)
        {
            List<int> groupIdxList =
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.Select(x => x.groupIndex).ToList();
            if (groupIdxList == null)
            {
                groupIdxList = new List<int>();
            }

            // The new group's own value is added so IndexOf always finds it, and the result is
            // never -1.
            groupIdxList.Add(hostGroupRecord.groupIndex);
            groupIdxList.Sort();
            return groupIdxList.IndexOf(hostGroupRecord.groupIndex);
        }

        /// <summary>
        /// Updates the "-2" recently accessed group for a host whose access time changed, or
        /// creates that group when it is not in the tree.
        /// </summary>
        private void UpdateRecentlyAccessedGroupForIncremental(RemoteHostModel incHostMachine)
        {
            RemoteHostModel recentlyAccessedGroup =
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2");

            if (null != recentlyAccessedGroup)
            {
                UpdateRecentlyAccessedGroupInHostCollection(incHostMachine, recentlyAccessedGroup);
            }
            else
            {
                // When the group is created it is rebuilt through MappingElements, so the incoming
                // host is not inserted separately here.
                CreateNewRecentlyAccessedGroup();
            }
        }

        /// <summary>
        /// Keeps the recently accessed group as the top hosts by HostRecentAccessTime, newest
        /// first, capped at the group display count. The position is worked out on a plain list
        /// copy, then applied to the live Children on the UI thread. Tree entries in this group are
        /// copies, so the host also stays as a separate object in its own group.
        /// </summary>
        private void UpdateRecentlyAccessedGroupInHostCollection(RemoteHostModel incHostMachine,
            RemoteHostModel recentlyAccessedGroup)
        {
            // Maximum number of hosts the recently accessed group shows.
            int iMaxRAGroupCount = MappingElements.GetInstance.GetGroupDisplayCount();
            List<RemoteHostModel> recentHostMachineList = recentlyAccessedGroup.Children.ToList<RemoteHostModel>();
            // Matches by the same MachineID and UserName rule as CompleteHostList.
            RemoteHostModel existingRAHostMachine = recentHostMachineList.FirstOrDefault(
                x => x.MachineID == incHostMachine.MachineID &&
                     (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == incHostMachine.UserName));
            if (null == existingRAHostMachine)
            {
                // The new host is added to the list copy only, to find out where it would rank.
                recentHostMachineList.Add(incHostMachine); // add new item in list
                // sort and cut the list as peer top count for recently group
                List<RemoteHostModel> newRecentHostMachineList = recentHostMachineList
                    .OrderByDescending(x => x.HostRecentAccessTime).Take(iMaxRAGroupCount).ToList();

                // With a cap of 5 and five entries newer than the incoming one, the incoming host
                // falls off after Take and IndexOf returns -1, so nothing is inserted.
                int newIndex = newRecentHostMachineList.IndexOf(incHostMachine); // to get new index

                if (newIndex >= 0) // create new + index found
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // The tree receives the object returned by
                        // DeepCopyForRecentlyAccessedGroup, not incHostMachine, and its row
                        // buttons are collapsed before it is shown.
                        RemoteHostModel copiedMachine = incHostMachine.DeepCopyForRecentlyAccessedGroup();
                        RemotePCMainUI.GetInstance.CollapseButtonsInHostGridRow(copiedMachine);
                        recentlyAccessedGroup.Children.Insert(newIndex, copiedMachine);

                        // After an insert the group may hold one more than the cap; the last,
                        // oldest entry is removed and its selection and hover state are cleared.
                        if (recentlyAccessedGroup.Children.Count > iMaxRAGroupCount)
                        {
                            RemoteHostModel machine =
                                recentlyAccessedGroup.Children[recentlyAccessedGroup.Children.Count - 1];
                            recentlyAccessedGroup.Children.Remove(machine);
                            UpdateExistingHostMachine(machine);
                        }

                        // The label is the live child count in brackets; three children give "
                        // (3)".
                        recentlyAccessedGroup.HostListCount =
                            string.Format(" (" + recentlyAccessedGroup.Children.Count + ")");
                    });
                }
            }
            else
            {
                // The index in the copy equals the index in Children, since the copy was made from
                // Children.
                int oldIndex = recentHostMachineList.IndexOf(existingRAHostMachine); // to get existing index
                recentHostMachineList.Remove(existingRAHostMachine); // remove existing item in list
                recentHostMachineList.Add(incHostMachine); // add new item in list

                // sort and cut the list as peer top count for recently group
                List<RemoteHostModel> newRecentHostMachineList = recentHostMachineList
                    .OrderByDescending(x => x.HostRecentAccessTime).Take(iMaxRAGroupCount).ToList();

                int newIndex = newRecentHostMachineList.IndexOf(incHostMachine); // to get new index

                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    // The entry in this group is a separate object, so the new fields are copied
                    // onto it, then its group name and GroupInfo are set back to the recently
                    // accessed values that UpdateAllFlags overwrote.
                    UpdateAllFlags(existingRAHostMachine, incHostMachine);
                    existingRAHostMachine.CurrentGroupName = Properties.strings.RECENTLY_ACCESSED;
                    existingRAHostMachine.GroupInfo = "-2";

                    // A host that sorts past the cap keeps its old position, because no removal
                    // happens in this branch.
                    if (newIndex >= 0)
                    {
                        if (oldIndex != newIndex)
                        {
                            recentlyAccessedGroup.Children.Move(oldIndex, newIndex);
                            existingRAHostMachine.IsMouseOver = false;
                        }

                        if (existingRAHostMachine.IsMouseOver || (existingRAHostMachine.IsSelected &&
                                                                  RemotePCMainUI.GetInstance.GetSelectedItemsCount() ==
                                                                  1))
                        {
                            bool isActiveConnectionDetailsNotFound = RemotePCMainUI.GetInstance
                                .GetDeatilsFromActiveConnectionListWithMachineID(existingRAHostMachine.MachineID) ==
                                                                     null;
                            RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(existingRAHostMachine,
                                isActiveConnectionDetailsNotFound);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Builds the recently accessed group from MappingElements and inserts it, expanded, at the
        /// top of the tree; nothing happens when no group is returned.
        /// </summary>
        private void CreateNewRecentlyAccessedGroup()
        {
            RemoteHostModel recentlyAccessedGroupRecord = MappingElements.GetInstance.GetRecentAccessGroup();
            if (null != recentlyAccessedGroupRecord)
            {
                recentlyAccessedGroupRecord.IsGroupExpanded = true;

                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    InsertGroupInHostCollection(recentlyAccessedGroupRecord, 0); // inserted at 1st position in list
                });
            }
        }

        /// <summary>
        /// Raises a short desktop notification for an online, offline or rename change. It runs
        /// only when the "Notify" key under "General Settings" reads "1"; errors are logged and not
        /// passed on.
        /// </summary>
        public void UpdateNotificationForIncrementalRefresh(MachineIncDetails oldMachine, MachineIncDetails newMachine)
        {
            try
            {
                // Any value other than exactly "1", including an empty value, disables
                // notifications.
                if (ConfigurationIniFile.GetInstance.Read("Notify", "General Settings") != "1")
                {
                    return;
                }

                // Statuses are compared as strings because MachineIncDetails holds them as text.
                IncNotificationCommand incNotificationActionResult = GetCommand(oldMachine, newMachine);
                if (incNotificationActionResult == IncNotificationCommand.None)
                {
                    return;
                }

                string message = "";
                switch (incNotificationActionResult)
                {
                    case IncNotificationCommand.Online:
                        message = newMachine.MachineName + " " + Properties.strings.String_IsOnline;
                        break;
                    case IncNotificationCommand.Offline:
                        message = newMachine.MachineName + " " + Properties.strings.String_IsOffline;
                        break;
                    case IncNotificationCommand.Renamed:
                        message = Properties.strings.String_Computer + " " + oldMachine.MachineName + " " +
                                  Properties.strings.String_RenameTo + " " + newMachine.MachineName + ".";
                        break;
                }
                // The false and 5 arguments are passed to DisplayNotification as is.
                CommonMethods.GetInstance.DisplayNotification(message, false, 5); // alert it
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E Incremental @ UpdateNotificationForIncRefresh : " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps an old/new status pair to a notification. New "0" with old "1" or "2" is Offline;
        /// new "1" with an empty or "0" old status is Online; new "1" with old "1" and a different
        /// name is Renamed. Every other pair, including any new status "2", yields None.
        /// </summary>
        private IncNotificationCommand GetCommand(MachineIncDetails oldMachine, MachineIncDetails newMachine)
        {
            if (newMachine.MachineStatus == "0")
            {
                if (oldMachine.MachineStatus == "1" || oldMachine.MachineStatus == "2")
                {
                    return IncNotificationCommand.Offline;
                }
            }
            else if (newMachine.MachineStatus == "1")
            {
                // An empty old status comes from a new host, whose oldMachine was never filled in,
                // so a host that first appears online is announced as Online.
                if (string.IsNullOrEmpty(oldMachine.MachineStatus) || oldMachine.MachineStatus == "0")
                {
                    return IncNotificationCommand.Online;
                }

                // A rename is only reported while the host stays at status "1"; a rename that
                // arrives together with a status change is reported as that status change.
                if (oldMachine.MachineStatus == "1" && oldMachine.MachineName != newMachine.MachineName)
                {
                    return IncNotificationCommand.Renamed;
                }
            }

            return IncNotificationCommand.None;
        }

        /// <summary>
        /// Clears selection and hover from a host leaving a group and closes its context menus. A
        /// selected host is also collapsed and taken out of the selected list; a hovered one is
        /// only collapsed.
        /// </summary>
        public void UpdateExistingHostMachine(RemoteHostModel existingHostMachine)
        {
            if (existingHostMachine.IsSelected) // (safer side) if it was check==then uncheck before removing
            {
                existingHostMachine.IsSelected = false;
                existingHostMachine.IsMouseOver = false;
                RemotePCMainUI.GetInstance.CollapseButtonsInHostGridRow(existingHostMachine);
                RemotePCMainUI.GetInstance.RemoveFromSelectedList(existingHostMachine, true);
            }
            else if (existingHostMachine.IsMouseOver)
            {
                existingHostMachine.IsMouseOver = false;
                RemotePCMainUI.GetInstance.CollapseButtonsInHostGridRow(existingHostMachine);
            }

            // If yes, close all the related host buttons' context menu items
            RemotePCMainUI.GetInstance.ClosingContextMenuCheck(existingHostMachine.MachineID,
                existingHostMachine.UserName);
        }

        /// <summary>
        /// Copies the incoming host's fields onto the existing tree object so its bindings update
        /// in place. When the status goes from nonzero to 0, pending messages, the error, the
        /// cancel button and the animation are cleared and the row height is reset.
        /// </summary>
        public void UpdateAllFlags(RemoteHostModel existingHostMachine, RemoteHostModel incHostMachine)
        {
            // Computed before HostStatus is overwritten below, otherwise the old status would be
            // lost.
            bool isSwitchOffline = existingHostMachine.HostStatus != 0 && incHostMachine.HostStatus == 0;
            existingHostMachine.HostName = incHostMachine.HostName;
            existingHostMachine.Version = incHostMachine.Version;
            existingHostMachine.HostOSVersion = incHostMachine.HostOSVersion;
            existingHostMachine.Flag1 = incHostMachine.Flag1;
            existingHostMachine.Comments = incHostMachine.Comments;
            existingHostMachine.Flag3 = incHostMachine.Flag3;
            existingHostMachine.GroupInfo = incHostMachine.GroupInfo;
            existingHostMachine.Flag2 = incHostMachine.Flag2;
            existingHostMachine.Flag4 = incHostMachine.Flag4;
            existingHostMachine.RemotedataStatus = incHostMachine.RemotedataStatus;
            existingHostMachine.Flag10 = incHostMachine.Flag10;
            existingHostMachine.HostOS = incHostMachine.HostOS;
            existingHostMachine.HostIPAddress = incHostMachine.HostIPAddress;
            existingHostMachine.BlockMessage = incHostMachine.BlockMessage;
            existingHostMachine.HostRecentAccessTime = incHostMachine.HostRecentAccessTime;
            existingHostMachine.ViewerLastSessionTime = incHostMachine.ViewerLastSessionTime;
            existingHostMachine.Proxy = incHostMachine.Proxy;
            existingHostMachine.MachineIcon = incHostMachine.MachineIcon;
            existingHostMachine.ShowInsessionSpinIcon = incHostMachine.ShowInsessionSpinIcon;
            existingHostMachine.HostStatus = incHostMachine.HostStatus;
            existingHostMachine.ShowEndSession = incHostMachine.ShowEndSession;
            existingHostMachine.ShowWakeOnLan = incHostMachine.ShowWakeOnLan;
            existingHostMachine.WakeOnLan = incHostMachine.WakeOnLan;
            existingHostMachine.Flag5 = incHostMachine.Flag5;
            existingHostMachine.Flag6 = incHostMachine.Flag6;
            existingHostMachine.Flag7 = incHostMachine.Flag7;
            existingHostMachine.Flag8 = incHostMachine.Flag8;
            existingHostMachine.Flag9 = incHostMachine.Flag9;
            existingHostMachine.Flag12 = incHostMachine.Flag12;
            existingHostMachine.CurrentGroupName = incHostMachine.CurrentGroupName;
            existingHostMachine.ShowSelfComputer = incHostMachine.ShowSelfComputer;
            existingHostMachine.ShowConnectedViewer1 = incHostMachine.ShowConnectedViewer1;
            existingHostMachine.ConnectedViewer1Name = incHostMachine.ConnectedViewer1Name;
            existingHostMachine.ConnectedViewer1MACID = incHostMachine.ConnectedViewer1MACID;
            existingHostMachine.ShowConnectedViewer2 = incHostMachine.ShowConnectedViewer2;
            existingHostMachine.ConnectedViewer2Name = incHostMachine.ConnectedViewer2Name;
            existingHostMachine.ConnectedViewer2MACID = incHostMachine.ConnectedViewer2MACID;
            existingHostMachine.ShowAllConnectedViewers = incHostMachine.ShowAllConnectedViewers;
            existingHostMachine.ConnectedViewersCount = incHostMachine.ConnectedViewersCount;
            // While an error is shown the row keeps its current height, so the incoming height
            // does not shrink a row that displays an error.
            if (existingHostMachine.ShowError != Visibility.Visible)
            {
                existingHostMachine.GridHeight = incHostMachine.GridHeight;
            }
            existingHostMachine.DisableInsessionIndicator = incHostMachine.DisableInsessionIndicator;
            existingHostMachine.SHFlag1 = incHostMachine.SHFlag1;

            // Runs after the copy, so this reset overrides any message or height taken from the
            // incoming record.
            if (isSwitchOffline)
            {
                existingHostMachine.ShowDisplayMessage = Visibility.Collapsed;
                existingHostMachine.DisplayMessage = string.Empty;
                existingHostMachine.ShowCancelButton = Visibility.Collapsed;
                existingHostMachine.GridHeight = 35;
                //Reset error messages
                existingHostMachine.ErrorMessage = string.Empty;
                existingHostMachine.ShowError = Visibility.Collapsed;
                existingHostMachine.ShowCancelButton = Visibility.Collapsed;
                existingHostMachine.ShowAnimation = Visibility.Collapsed;
            }
        }

        #endregion

        #region Util

        /// <summary>
        /// Decides whether a group and the host in it match the current search text and status
        /// filter. If the group name or host name matches the text and the host's status matches
        /// the filter, both flags are set. Otherwise the host flag is left unchanged and the group
        /// flag depends on whether any child matches. The flags are only ever set, so callers must
        /// pass them in as false.
        /// </summary>
        public void FilterHostGroupWithSearchAndType(string groupRecordName, List<RemoteHostModel> groupRecordChildernList,
            RemoteHostModel hostRecord, ref bool isGroupMatched, ref bool isHostMatched)
        {
            SearchFilter data = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            string searchPattern = data.search;
            int filterType = (int)data.filter;

            // An empty search matches everything; otherwise the text is found case-insensitively
            // in either the group name or the host name.
            bool searchBooleanGroup = string.IsNullOrEmpty(searchPattern)
                                      || groupRecordName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) >
                                      -1
                                      || !(hostRecord.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) <
                                           0);

            // Under a filter the host's status must equal the filter's numeric value.
            bool filterBoolean = data.filter == ComputerFilter.Default || hostRecord.HostStatus == filterType;

            // For example, search "lab" on group "Lab PCs" with no filter matches the group and
            // the host even if the host name lacks "lab".
            if (searchBooleanGroup && filterBoolean)
            {
                isGroupMatched = true;
                isHostMatched = true;
                return;
            }

            // When the search text matches the group name only the filter is applied to children,
            // by passing an empty pattern; otherwise each child must match both the text and the
            // filter.
            bool isGroupNameMatched = !string.IsNullOrEmpty(searchPattern) &&
                                      groupRecordName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) > -1;
            // The children list already holds the incoming host with its new fields, so the group
            // matches if any other member still passes.
            isGroupMatched = groupRecordChildernList.Any(x =>
                IsChildrensMatchSearchFilter(x, isGroupNameMatched ? string.Empty : searchPattern, filterType));
        }

        /// <summary>
        /// True when a child's host name contains the pattern, ignoring case, or the pattern is
        /// empty, and its status matches the filter.
        /// </summary>
        private bool IsChildrensMatchSearchFilter(RemoteHostModel childItem, string searchPattern, int filterType)
        {
            bool searchBoolean = string.IsNullOrEmpty(searchPattern) ||
                                 !(childItem.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) < 0);

            // A filterType of -1 accepts every status.
            bool filterBoolean = filterType == -1 || childItem.HostStatus == filterType;

            return searchBoolean && filterBoolean;
        }


        /// <summary>
        /// Decides whether a group with the given children is still shown under the current search
        /// and filter. With no filter, a group whose name matches the search, or any search when
        /// the text is empty, is shown. Otherwise at least one child must satisfy whatever the
        /// group itself did not: the status filter, the search text, or both together.
        /// </summary>
        public bool FilterGroupWithSearchAndType(string groupName, List<RemoteHostModel> groupRecordChildernList)
        {
            SearchFilter data = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            string searchPattern = data.search;
            int filterType = (int)data.filter;
            
            bool isSearchMatchedGroup = string.IsNullOrEmpty(searchPattern) ||
                                 !(groupName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) < 0);

            // Only the Default filter counts as a match at group level; status is checked on the
            // children.
            bool isFilterMatchedGroup = data.filter == ComputerFilter.Default;
            
            if (isSearchMatchedGroup && isFilterMatchedGroup)
            {
                return true;
            }

            // Name matches but a status filter is set: one child with that status is enough.
            if (isSearchMatchedGroup && !isFilterMatchedGroup)
            {
                return groupRecordChildernList.Any(x => x.HostStatus == filterType);
            }

            // No filter but the name does not match the text: one child whose host name contains
            // the text is enough.
            if (isFilterMatchedGroup)
            {
                return groupRecordChildernList.Any(x => x.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // Neither matches at group level: one child must satisfy the status and the text at
            // the same time.
            return groupRecordChildernList.Any(x => (x.HostStatus == filterType && !(x.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) < 0)));
        }

        #endregion

        #region DeleteHostIncremental

        /// <summary>
        /// Removes a deleted machine from CompleteHostList, from its group in the tree and from the
        /// recently accessed group, then refreshes the view. The scheduler list is updated even
        /// when the machine was not found. Exceptions are logged and swallowed.
        /// </summary>
        public void ProcessRemoveHost(string machineID, string userTopic)
        {
            try
            {
                // Same MachineID and UserName matching rule as elsewhere, with userTopic as the
                // user name.
                RemoteHostModel removeHostMachine = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(
                    x => x.MachineID == machineID &&
                         (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == userTopic));

                if (null != removeHostMachine)
                {
                    bool wasMyComputerGroup = false;
                    // Holds the negation of IsMyComputerGroup as it stood before the removal; the
                    // removal itself can change what IsMyComputerGroup returns.
                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        wasMyComputerGroup = !RemotePCMainUI.GetInstance.IsMyComputerGroup();
                    }

                    // Removed from the master list first, so the group checks that follow see the
                    // list without it.
                    RemotePCMainUI.GetInstance.CompleteHostList?.Remove(removeHostMachine);

                    // The host object still carries its GroupInfo, which is how its group record
                    // is found.
                    UpdateRemoveHostGroupInCollection(removeHostMachine, wasMyComputerGroup);
                    UpdateRemoveHostInRecentlyAccessedGroup(machineID, userTopic);

                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        RemotePCMainUI.GetInstance.ClosingContextMenuCheck(machineID, userTopic);
                        RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
                    });

                }

                // Outside the null check, so scheduler entries are cleaned up even for a machine
                // not present in the host list.
                SchedulerIncremental.GetInstance.UpdateSchedulerListForMachineRemove(machineID, userTopic);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E Incremental @ ProcessRemoveHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Updates the tree group that held a removed host: the group is kept with the host taken
        /// out and a new count, or removed from the tree when it no longer matches or is the "-1"
        /// group while IsEmptyDefaultWithNoGroups holds. Under the my-computer grouping, the group
        /// and its children are relabelled with the my-computer string.
        /// </summary>
        private void UpdateRemoveHostGroupInCollection(RemoteHostModel removeHostMachine, bool wasMyComputersGroup)
        {
            RemoteHostModel removeHostGroupRecord =
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x =>
                    x.GroupInfo == removeHostMachine.GroupInfo);

            if (null != removeHostGroupRecord)
            {
                // A copy without the removed host is used to judge whether the group still
                // matches; the live Children are changed later on the UI thread.
                List<RemoteHostModel> groupRecordChildernList = removeHostGroupRecord.Children.ToList();
                if (groupRecordChildernList.Contains(removeHostMachine))
                {
                    groupRecordChildernList.Remove(removeHostMachine);
                }

                // The host leaves the selected list before it leaves the tree.
                if (removeHostMachine.IsSelected)
                {
                    RemotePCMainUI.GetInstance.RemoveFromSelectedList(removeHostMachine, true);
                }

                bool shouldStayInUIView = false;
                string updatedGroupName = string.Empty;
                // Nothing remains in the "-1" group in this state, so the group is dropped.
                if (removeHostGroupRecord.GroupInfo == "-1" && RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups())
                {
                    shouldStayInUIView = false;
                }
                else
                {
                    // The relabel uses the flag captured before the removal together with the
                    // current state.
                    if (wasMyComputersGroup && RemotePCMainUI.GetInstance.IsMyComputerGroup())
                    {
                        updatedGroupName = Properties.strings.String_MyComputer; // "My Computer"
                        removeHostGroupRecord.CurrentGroupName = updatedGroupName;
                        // The relabel is applied to every child, including the host being removed,
                        // because Children is read before that host is removed below.
                        removeHostGroupRecord.Children.ToList().ForEach(x => x.CurrentGroupName = updatedGroupName);
                    }

                    // Uses the new name when the group was relabelled, and the children list
                    // without the removed host.
                    shouldStayInUIView = FilterGroupWithSearchAndType(removeHostGroupRecord.CurrentGroupName,
                        groupRecordChildernList);
                }

                // The group stays: the host is removed from it, the count is refreshed and, after
                // a relabel, GroupName is set as well.
                if (shouldStayInUIView)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemoveHostFromGroupList(removeHostGroupRecord, removeHostMachine);
                        removeHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(
                            removeHostGroupRecord.Children.ToList());
                        if (!string.IsNullOrEmpty(updatedGroupName))
                        {
                            removeHostGroupRecord.GroupName = updatedGroupName;
                        }
                    });
                }
                else
                {
                    // The whole group leaves the tree, clearing its selection if it was selected.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemoveGroupFromHostCollection(removeHostGroupRecord);
                    });
                }
            }
        }

        /// <summary>
        /// Removes a host from a group's Children only when it is present, so repeated calls do
        /// nothing.
        /// </summary>
        private void RemoveHostFromGroupList(RemoteHostModel hostGroupRecord, RemoteHostModel hostMachine)
        {
            if (hostGroupRecord.Children.Contains(hostMachine))
            {
                hostGroupRecord.Children.Remove(hostMachine);
            }
        }

        /// <summary>
        /// Removes a deleted machine from the "-2" recently accessed group and backfills the freed
        /// slot from MappingElements' recent list, or removes the group when that list is empty.
        /// </summary>
        private void UpdateRemoveHostInRecentlyAccessedGroup(string machineID, string userTopic)
        {
            RemoteHostModel recentlyAccessedGroupRecord =
                RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2");
            
            if (null != recentlyAccessedGroupRecord)
            {
                // The group holds copies, so the entry is found by MachineID and UserName rather
                // than by reference.
                RemoteHostModel removeHostMachine = recentlyAccessedGroupRecord.Children.FirstOrDefault(
                    x => x.MachineID == machineID &&
                         (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == userTopic));
                if (null != removeHostMachine)
                {
                    if (removeHostMachine.IsSelected)
                    {
                        RemotePCMainUI.GetInstance.RemoveFromSelectedList(removeHostMachine, true);
                    }

                    // Fetched off the UI thread; it is expected to reflect the list after the
                    // removal from CompleteHostList.
                    List<RemoteHostModel> recentAccessList = MappingElements.GetInstance.GetRecentHostList();
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (recentAccessList.Any()) // recently group with items
                        {
                            RemoveHostFromGroupList(recentlyAccessedGroupRecord, removeHostMachine);
                            // For example, with a fresh list of 5 and 4 children left after the
                            // removal, the fifth entry of the list is appended to fill the group
                            // back up.
                            if (recentAccessList.Count > recentlyAccessedGroupRecord.Children.Count)
                            {
                                // add new ontop of list
                                RemoteHostModel hostMachine = recentAccessList[recentAccessList.Count - 1];
                                recentlyAccessedGroupRecord.Children.Add(hostMachine);
                            }

                            recentlyAccessedGroupRecord.HostListCount =
                                string.Format(" (" + recentlyAccessedGroupRecord.Children.Count + ")");
                        }
                        else // recently group with no items
                        {
                            RemoveGroupFromHostCollection(recentlyAccessedGroupRecord);
                        }
                    });
                }
            }
        }

        #endregion
        #region MyComputerIncremental
        /// <summary>
        /// Shows this computer as online in the list straight away by building its record from the
        /// local configuration and queueing it as JSON under IncrementalSelfOnlineRefreshForList,
        /// instead of waiting for a server update. All host items are deselected first. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public void ShowSelfMachineOnlineQuickly(bool isEnterPriseUser, string selectedGroupName)
        {
            try
            {
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                RemoteHostModel hostMachine = GetSelfHostOnlineDetails(selectedGroupName, isEnterPriseUser);
                if (null != hostMachine)
                {
                    // The record travels as a JSON string, so the object itself is not needed once
                    // it is serialized.
                    String jsonString = JsonConvert.SerializeObject(hostMachine);

                    CQJsonData cqdata = new CQJsonData();
                    cqdata.jsontype = CQType.IncrementalSelfOnlineRefreshForList;
                    cqdata.jsondata = jsonString;
                    // The 0 argument is passed to EnqueJson as is.
                    CQJson.GetInstance.EnqueJson(cqdata, 0);
                    hostMachine.Dispose();
                    hostMachine = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E ShowSelfMachineOnlineQuickly : " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Builds the online record for this computer from configuration values, or returns null
        /// when IsMachineConfigured is false. Recent access time and Flag9 are taken from an
        /// existing list entry so they survive the refresh. GroupInfo is then chosen from the
        /// selected group for enterprise users, falling back to "-1".
        /// </summary>
        private RemoteHostModel GetSelfHostOnlineDetails(string selectedGroupName, bool isEnterPriseUser)
        {
            if (!RemotePCMainUI.GetInstance.IsMachineConfigured())
            {
                Log.WriteLogFile("Self Computer GetSelfHostDetails Not Configured");
                return null;
            }

            // The trimmed user name is also the section name for the plan, flag7 and group_info
            // values read below.
            string proxyUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim();
            var plans = ConfigurationIniFile.GetInstance.Read("plan_desc", proxyUsername);
            var defkey = ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings");

            // For an enterprise plan, an IsDefaultkey of "0" gives "1" and any other value gives
            // "0"; any other plan always gives "1". For example, plan "Enterprise" with
            // IsDefaultkey "1" gives "0".
            string mydefkey = plans.ToLower() == "enterprise" ? (defkey == "0" ? "1" : "0") : "1";

            RemoteHostModel hostMachine = new RemoteHostModel(false)
            {
                HostStatus = 1,
                Version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings"),
                UserName = ConfigurationIniFile.GetInstance.Read(proxyUsername, "AT"),
                HostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings"),
                Flag7 = ConfigurationIniFile.GetInstance.Read("flag7", proxyUsername),
                HostOSVersion = ConfigurationIniFile.GetInstance.Read("OSInfo", "General Settings"),
                Flag1 = mydefkey,
                GroupInfo = ConfigurationIniFile.GetInstance.Read("group_info", proxyUsername),
                MachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings"),
                HostOS = 1,
                MachineIcon = null,
                ShowSelfComputer = Visibility.Visible
            };

            // The existing entry is looked up with the same MachineID and UserName rule used for
            // incremental updates.
            RemoteHostModel existingHost =
                RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x =>
                    x.MachineID == hostMachine.MachineID &&
                    (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == hostMachine.UserName));

            if (null != existingHost)
            {
                hostMachine.HostRecentAccessTime = existingHost.HostRecentAccessTime;
                hostMachine.Flag9 = existingHost.Flag9;
            }

            // The group_info read into the initializer above is always replaced by one of the
            // branches below.
            if (isEnterPriseUser)
            {
                GroupModel groupModel =
                    RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamName == selectedGroupName);
                if (null != groupModel)
                {
                    hostMachine.GroupInfo = groupModel.TeamId;
                }
                else
                {
                    hostMachine.GroupInfo = "-1";
                }
            }
            else
            {
                hostMachine.GroupInfo = "-1"; // default
            }

            Log.WriteLogFile("Self Computer GetSelfHostDetails Online");
            return hostMachine;
        }
        
        /// <summary>
        /// Shows this computer as offline straight away by copying its current list entry, setting
        /// status 0, clearing its connect, session, viewer and message fields, and queueing it as
        /// JSON under IncrementalSelfOfflineRefreshForList. Nothing is queued when the computer is
        /// not in the list.
        /// </summary>
        public void ShowSelfMachineOfflineQuickly()
        {
            try
            {
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                string proxyUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim();
                string proxyTopic = ConfigurationIniFile.GetInstance.Read(proxyUsername, "AT");

                // The user name for matching is read from the "AT" section under the trimmed proxy
                // user name, as in GetSelfHostOnlineDetails.
                RemoteHostModel existingHost =
                    RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x =>
                        x.MachineID == machineID &&
                        (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == proxyTopic));

                if (null != existingHost)
                {
                    // The changes below are made on the object returned by DeepCopy, so the list
                    // entry existingHost is not edited here.
                    RemoteHostModel hostMachine = existingHost.DeepCopy();
                    // Update with the required changes
                    hostMachine.HostStatus = 0;
                    hostMachine.MachineIcon = null;
                    hostMachine.ShowInsessionSpinIcon = Visibility.Collapsed;
                    hostMachine.ShowPerfConnectButton = Visibility.Collapsed;
                    hostMachine.ShowClassicConnectButton = Visibility.Collapsed;
                    hostMachine.ShowSelfComputer = Visibility.Collapsed;
                    // reset other details as well
                    hostMachine.Flag1 = "0";
                    hostMachine.DisplayMessage = "";
                    hostMachine.ShowDisplayMessage = Visibility.Collapsed;
                    hostMachine.Flag7 = "";
                    hostMachine.ShowConnectedViewer1 = Visibility.Collapsed;
                    hostMachine.ConnectedViewer1Name = string.Empty;
                    hostMachine.ConnectedViewer1MACID = string.Empty;
                    hostMachine.ShowConnectedViewer2 = Visibility.Collapsed;
                    hostMachine.ConnectedViewer2Name = string.Empty;
                    hostMachine.ConnectedViewer2MACID = string.Empty;
                    hostMachine.ShowAllConnectedViewers = Visibility.Collapsed;
                    hostMachine.ConnectedViewersCount = string.Empty;
                    hostMachine.GridHeight = 35;
                    // The object is serialized after all the resets, so the queued JSON carries
                    // the offline state.
                    String jsonString = JsonConvert.SerializeObject(hostMachine);
                    
                    CQJsonData cqdata = new CQJsonData();
                    cqdata.jsontype = CQType.IncrementalSelfOfflineRefreshForList;
                    cqdata.jsondata = jsonString;
                    CQJson.GetInstance.EnqueJson(cqdata, 0);
                    // Only the copy is released; existingHost remains in CompleteHostList.
                    hostMachine.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E ShowSelfOfflineMachineQuickly : " + ex.ToString());
            }
        }
        #endregion

    }
}
