/*
 * Applies incremental scheduler-view changes (hosts added, a host changed, a host removed) to two
 * shared collections on RemotePCMainUI: the flat CompleteHostListScheduler of host records and
 * RemoteHostObsColDataScheduler, whose items are group records keyed by ResourceUid/SchedulerUid
 * with hosts in Children. Additions replace matching flat records, map the hosts into
 * resource/scheduler groups and swap those group records into the collection. A host change finds
 * every matching flat record, builds the sorted child list its group would have, runs
 * search/filter matching, and then repositions the host, creates the group, or drops it. Removals
 * delete flat records, then trim or drop their groups. Edits to the observable collections are
 * marshalled through Dispatcher.Invoke, while lookups on the flat list run on the calling thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalviRio.Listing;
using GalviRio.CommonClasses;

namespace GalviRio
{
    /// <summary>
    /// Has no instance fields: all data it reads and changes lives on RemotePCMainUI and the other
    /// singletons, so the single instance only groups the operations.
    /// </summary>
    public class SchedulerIncremental
    {
        // Singleton pattern - thread safety implementation by double-checked locking.
        #region New.DesignPattern.GetInstance.DoubleCheckedLocking
        private static object _lockObjectSchedulerIncremental = new object();
        /// <summary>
        /// Created on first access through GetInstance and shared by all callers afterwards.
        /// </summary>
        private static SchedulerIncremental instance = null;
        public static SchedulerIncremental GetInstance
        {
            get
            {
                // The outer check skips the lock once the instance exists.
                if (instance == null)
                {
                    lock (_lockObjectSchedulerIncremental)
                    {
                        // Re-checked inside the lock so that two threads that both saw null before
                        // locking cannot each construct an instance.
                        if (instance == null)
                        {
                            instance = new SchedulerIncremental();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Receives a batch of new hosts plus their scheduler details; GetSchedulerCompleteHost
        /// combines the two into the records that are stored and later mapped into groups.
        /// </summary>
        public void UpdateListForMachinesAddedIncrementalRefreshScheduler(List<RemoteHostModel> schIncList, List<SchedulerHostDetailJson> schHostDetails)
        {
            var scheduleMappedCompletedItem = RemotePCMainUI.GetInstance.GetSchedulerCompleteHost(schIncList, schHostDetails);
            // Created lazily so that the AddRange below always has a target.
            if (RemotePCMainUI.GetInstance.CompleteHostListScheduler == null)
            {
                RemotePCMainUI.GetInstance.CompleteHostListScheduler = new List<RemoteHostModel>();
            }

            // Remove-then-add gives replace semantics, so re-sending a host does not duplicate it.
            foreach (RemoteHostModel newIncitem in scheduleMappedCompletedItem)
            {
                // Records match on MachineID and ResourceSchedulerUid, and on UserName only when
                // ObjUt.User is true. For example, with User false, an old record for machine M in
                // scheduler R is replaced by a new one for M in R even if the user names differ.
                // Only the first match is removed for each new item.
                var existingItem = RemotePCMainUI.GetInstance.CompleteHostListScheduler?
                    .FirstOrDefault(x => x.MachineID == newIncitem.MachineID &&
                                         (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == newIncitem.UserName) &&
                                         x.ResourceSchedulerUid == newIncitem.ResourceSchedulerUid);

                if (existingItem != null)
                {
                    RemotePCMainUI.GetInstance.CompleteHostListScheduler.Remove(existingItem);
                }
            }
            RemotePCMainUI.GetInstance.CompleteHostListScheduler.AddRange(scheduleMappedCompletedItem);

            // Collects the group definitions that this batch touches, one entry per
            // resource/scheduler pair.
            var existingSchGroupList = new List<ResourceSchedulerGroup>();
            foreach (SchedulerHostDetailJson schIncItem in schHostDetails)
            {
                ResourceSchedulerGroup existingGroupRS = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.FirstOrDefault(
                    x => x.resource_unique_id == schIncItem.resource_uid && x.scheduler_unique_id == schIncItem.scheduler_uid);

                // True only when the group exists and has already been collected. Example: two
                // details both carrying resource R1 and scheduler S1 add the R1/S1 group once, on
                // the first pass, and the second pass skips it. Details whose pair has no group in
                // ResourceSchedulerGroupList are skipped entirely.
                bool schItemExists = (existingGroupRS != null) && (existingSchGroupList?.FirstOrDefault(
                    x => x.resource_unique_id == schIncItem.resource_uid && x.scheduler_unique_id == schIncItem.scheduler_uid) != null);
                if (schItemExists == false && existingGroupRS != null && existingSchGroupList != null)
                {
                    existingSchGroupList.Add(existingGroupRS);
                }
            }
            // Returns group records (items carrying ResourceUid, SchedulerUid, GroupName and
            // Children) built for only the collected groups.
            List<RemoteHostModel> scheduleMappedItems = SchedulerMappingElements.GetInstance.MapIncrementalComputersToResourceSchedulerGroup(existingSchGroupList, scheduleMappedCompletedItem);

            // The observable collection is bound to the UI, so it is changed on the dispatcher
            // thread.
            Application.Current?.Dispatcher.Invoke(delegate
            {
                // Captured before any insert: true when the collection is null or empty, i.e. the
                // scheduler view had no groups yet.
                var isFirstInsert = !(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0);
                foreach (RemoteHostModel schMappedIncItem in scheduleMappedItems)
                {
                    // An existing group record with the same ResourceUid and SchedulerUid is
                    // replaced. Its IsGroupExpanded value is carried over so the user's expand
                    // state survives. The new record is appended at the end, not at the old
                    // position.
                    RemoteHostModel existingItem = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?
                        .FirstOrDefault(x => (x.ResourceUid == schMappedIncItem.ResourceUid && x.SchedulerUid == schMappedIncItem.SchedulerUid));
                    if (existingItem != null)
                    {
                        schMappedIncItem.IsGroupExpanded = existingItem.IsGroupExpanded;
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Remove(existingItem);
                        Log.WriteLogFile("existingItem Removed : " + existingItem.GroupName + ", : " + existingItem.IsGroupExpanded.ToString());
                    }
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Add(schMappedIncItem);
                    Log.WriteLogFile("newItem Added : " + schMappedIncItem.GroupName + ", : "+ schMappedIncItem.Children.Count().ToString());
                }

                // first expansion of group (as there will be only on group while adding a host in a scheduler)
                if (isFirstInsert)
                {
                    // Only the first item is expanded, and only when the view started empty.
                    RemoteHostModel existingItem = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.FirstOrDefault();
                    if (existingItem != null)
                    {
                        existingItem.IsGroupExpanded = true;
                    }
                }

                // Runs after all inserts so the view and the more-options state reflect the final
                // collection.
                RemotePCMainUI.GetInstance.UpdateUIView();
                RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
            });
        }

        /// <summary>
        /// Handles one changed host. Every flat record with the same MachineID (and UserName when
        /// ObjUt.User) may sit in a different resource/scheduler group, so each one goes through
        /// UpdateSchedulerGroupRecord. After that come the UI refresh, the shortcut-module kill and
        /// the notification. Any exception is logged and swallowed, which also skips every later
        /// step.
        /// </summary>
        public void ProcessIncrementalSchedulerHostChange(RemoteHostModel incHostMachine)
        {
            /* Following are the possibilities for machine host incremental update machine
             * Case        CurrentObs 	/ UpdateObs (if found)
             * 1		        Present		    Not Present		Remove from Present, Update UI
             * 2		        Present		    Host Present	Update Host Details, Update UI
             * 3		        Not Present	    Not Present		No Modifications
             * 4		        Not Present	    Host Present	Add to Present, Update UI
             */
            try
            {
                // The ?? fallback guarantees a non-null list, so a missing flat list lands in the
                // case 3 branch instead of throwing.
                List<RemoteHostModel> existingSchHostMachineList = RemotePCMainUI.GetInstance.CompleteHostListScheduler?
                    .Where(x => x.MachineID == incHostMachine.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == incHostMachine.UserName))
                    .ToList() ?? new List<RemoteHostModel>();

                if (existingSchHostMachineList.Any())
                {
                    foreach (RemoteHostModel existingSchHostMachine in existingSchHostMachineList)
                    {
                        if (existingSchHostMachine != null)
                        {
                            UpdateSchedulerGroupRecord(incHostMachine, existingSchHostMachine);
                        }
                    }
                }
                else
                {
                    // Case 3
                    Log.WriteLogFile("Incremental UpdateListForGeneralIncrementalRefreshScheduler Host Item doesn't exists : " + incHostMachine.HostName);
                }

                // The refresh runs in every case, including case 3.
                Application.Current?.Dispatcher.Invoke(delegate
                {
                    RemotePCMainUI.GetInstance.UpdateUIView();
                    RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
                });

                // to update the shortcut modules UI 
                ShortcutFeatureMethods.GetInstance.KillShortcutModule(incHostMachine.MachineID);

                // to show notification window
                UpdateNotificationForIncrementalRefresh(incHostMachine, existingSchHostMachineList);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(string.Format("E Incremental @ UpdateListForGeneralIncrementalRefreshScheduler : {0}", ex));
            }
        }

        /// <summary>
        /// Each existing record gets its own result from incHostMachine.DeepCopy(). That result,
        /// not incHostMachine, is what the sorting, matching and flag updates below use.
        /// </summary>
        private void UpdateSchedulerGroupRecord(RemoteHostModel incHostMachine, RemoteHostModel existingSchHostMachine)
        {
            RemoteHostModel incSchHostMachine = incHostMachine.DeepCopy();

            // A status change triggers ClosingContextMenuCheck for the machine on the UI thread.
            if (existingSchHostMachine.HostStatus != incSchHostMachine.HostStatus)
            {
                Application.Current?.Dispatcher.Invoke(delegate
                {
                    RemotePCMainUI.GetInstance.ClosingContextMenuCheck(incSchHostMachine.MachineID, incSchHostMachine.UserName);
                });
            }

            // The group definition is looked up by the existing record's ResourceUid/SchedulerUid.
            // Without one, nothing more happens for this record.
            ResourceSchedulerGroup existingGroupRS = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.FirstOrDefault(
                        x => x.resource_unique_id == existingSchHostMachine.ResourceUid && x.scheduler_unique_id == existingSchHostMachine.SchedulerUid);
            if (existingGroupRS != null)
            {
                incSchHostMachine.CurrentGroupName = existingGroupRS.groupname;

                // Null when the group is not currently shown. The ref call below then replaces it
                // with a newly populated group record.
                RemoteHostModel existingHostGroupRecord = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.FirstOrDefault(x => x.ResourceUid == existingSchHostMachine.ResourceUid && x.SchedulerUid == existingSchHostMachine.SchedulerUid);

                bool createGroup = false;
                // createGroup comes back true only when the group record had to be created.
                List<RemoteHostModel> existingGroupRecordChildrensList = GetGroupRecordChildrenList(ref existingHostGroupRecord, incSchHostMachine, existingSchHostMachine, existingGroupRS, out createGroup);

                bool isGroupMatched = false, isHostMatched = false;
                // isGroupMatched decides whether the group stays visible at all; isHostMatched
                // decides whether this host stays inside it. Reading CurrentGroupName relies on
                // the call above having replaced a null record.
                Incremental.GetInstance.FilterHostGroupWithSearchAndType(existingHostGroupRecord.CurrentGroupName, existingGroupRecordChildrensList, incSchHostMachine, ref isGroupMatched, ref isHostMatched);

                if (isGroupMatched)
                {
                    // Case 2, 4
                    UpdateGroupInSchHostCollection(incSchHostMachine, existingSchHostMachine, existingHostGroupRecord, createGroup, existingGroupRecordChildrensList, isHostMatched);
                }
                else
                {
                    // Case 1
                    Application.Current?.Dispatcher.Invoke(delegate
                    {
                        // Case 1: the whole group leaves the collection. The existing flat record
                        // still receives the new flags from the copy.
                        RemoveGroupFromSchHostCollection(existingHostGroupRecord);

                        Incremental.GetInstance.UpdateAllFlags(existingSchHostMachine, incSchHostMachine);
                        Incremental.GetInstance.UpdateExistingHostMachine(existingSchHostMachine);
                    });
                }
            }
        }

        /// <summary>
        /// Runs entirely on the UI thread. UpdateAllFlags is called with the existing record first
        /// and the incoming copy second. The existing record object, not the copy, is what gets
        /// placed in or moved within Children.
        /// </summary>
        private void UpdateGroupInSchHostCollection(RemoteHostModel incSchHostMachine, RemoteHostModel existingSchHostMachine, RemoteHostModel existingHostGroupRecord, bool createGroup, List<RemoteHostModel> existingGroupRecordChildrensList, bool isHostMatched)
        {
            Application.Current?.Dispatcher.Invoke(delegate
            {
                Incremental.GetInstance.UpdateAllFlags(existingSchHostMachine, incSchHostMachine);

                if (isHostMatched)
                {
                    // The candidate list was built without the existing record but with the copy,
                    // then sorted, so this index is where the host belongs after the change.
                    // Example: Children [A, B, C], B now sorts last, candidate [A, C, B'] gives
                    // index 2; B sits at 1, so Move(1, 2) produces [A, C, B].
                    int insertHostIndex = existingGroupRecordChildrensList.IndexOf(incSchHostMachine);

                    int currIndex = existingHostGroupRecord.Children.IndexOf(existingSchHostMachine);
                    // -1 means the host was not shown in the group, so it is inserted at its
                    // sorted position.
                    if (currIndex == -1)
                    {
                        existingHostGroupRecord.Children.Insert(insertHostIndex, existingSchHostMachine);
                    }
                    else if (currIndex != insertHostIndex) // equals means no change in the order
                    {
                        existingHostGroupRecord.Children.Move(currIndex, insertHostIndex);
                        existingSchHostMachine.IsMouseOver = false; // to update the checkbox and more options in the UI
                    }


                    // Because a move clears IsMouseOver, after a move only the single-selection
                    // case repopulates the row buttons.
                    if (existingSchHostMachine.IsMouseOver || (existingSchHostMachine.IsSelected && RemotePCMainUI.GetInstance.GetSelectedItemsCount() == 1))
                    {
                        bool isActiveConnNull = (RemotePCMainUI.GetInstance.GetDeatilsFromActiveConnectionListWithMachineID(existingSchHostMachine.MachineID) == null);
                        RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(existingSchHostMachine, isActiveConnNull);
                    }

                    // Counts are recomputed from the real Children after the insert or move, not
                    // from the candidate list.
                    existingHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(existingHostGroupRecord.Children.ToList());
                    SchedulerMappingElements.GetInstance.GetAvailableHostPoolCount(existingHostGroupRecord.Children.ToList(), out string PoolHostListCount, out bool IsPoolConnectEnabled);
                    existingHostGroupRecord.PoolHostListCount = PoolHostListCount;
                    existingHostGroupRecord.IsPoolConnectEnabled = IsPoolConnectEnabled;


                    // A newly created group record is expanded when a filter or search is active,
                    // then placed according to groupIndex.
                    if (createGroup)
                    {
                        if (RemotePCMainUI.GetInstance.IsFilterOrSearchApplied())
                        {
                            // expand group (as filter/search is applied)
                            existingHostGroupRecord.IsGroupExpanded = true;
                        }

                        InsertGroupInSchHostCollection(existingHostGroupRecord, GetIndexOfGroupInSchObsCollection(existingHostGroupRecord));
                    }

                }
                else
                {
                    // The host no longer matches, but the group still does, so only the host
                    // leaves Children and the counts are recomputed from what remains.
                    if (existingHostGroupRecord.Children.Contains(existingSchHostMachine))
                    {
                        // to remove from group col
                        existingHostGroupRecord.Children.Remove(existingSchHostMachine);
                    }

                   
                    Incremental.GetInstance.UpdateExistingHostMachine(existingSchHostMachine);


                    existingHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(existingHostGroupRecord.Children.ToList());
                    SchedulerMappingElements.GetInstance.GetAvailableHostPoolCount(existingHostGroupRecord.Children.ToList(), out string PoolHostListCount, out bool IsPoolConnectEnabled);
                    existingHostGroupRecord.PoolHostListCount = PoolHostListCount;
                    existingHostGroupRecord.IsPoolConnectEnabled = IsPoolConnectEnabled;
                }
            });
        }

        /// <summary>
        /// Builds the child list the group would have after the change without touching the group's
        /// Children. When no group record exists, it creates one with empty Children and sets
        /// createGroup. The returned list then holds just the copy, which needs no sorting.
        /// </summary>
        private List<RemoteHostModel> GetGroupRecordChildrenList(ref RemoteHostModel existingHostGroupRecord, RemoteHostModel incSchHostMachine, RemoteHostModel existingSchHostMachine, ResourceSchedulerGroup existingGroupRS, out bool createGroup)
        {
            createGroup = false;
            List<RemoteHostModel> existingGroupRecordChildrensList = new List<RemoteHostModel>();
            if (existingHostGroupRecord == null)
            {
                // group not present
                existingGroupRecordChildrensList.Add(incSchHostMachine);

                existingHostGroupRecord = SchedulerMappingElements.GetInstance.PopulateGroupFromSchedulerDetails(existingGroupRS, new ObservableCollection<RemoteHostModel>());
                createGroup = true;
            }
            else
            {
                // ToList copies the children so the edits and the sort below leave the bound
                // collection untouched.
                existingGroupRecordChildrensList = existingHostGroupRecord.Children.ToList();

                // The old record is swapped for the copy so that sorting uses the new host values.
                if ((existingSchHostMachine != null) && existingGroupRecordChildrensList.Contains(existingSchHostMachine))
                {
                    existingGroupRecordChildrensList.Remove(existingSchHostMachine);
                }
                if (existingGroupRecordChildrensList.Contains(incSchHostMachine) == false)
                {
                    existingGroupRecordChildrensList.Add(incSchHostMachine);
                }

                existingGroupRecordChildrensList = MappingElements.GetInstance.GetSortMachincesList(existingGroupRecordChildrensList);
            }

            return existingGroupRecordChildrensList;
        }

        /// <summary>
        /// Callers invoke this on the UI thread. A selected group is also taken out of the
        /// selection list so it does not stay selected after it disappears.
        /// </summary>
        private void RemoveGroupFromSchHostCollection(RemoteHostModel hostGroupRecord)
        {
            if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler.Contains(hostGroupRecord)) // to remove from group col
            {
                RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Remove(hostGroupRecord);
            }

            if (hostGroupRecord != null && hostGroupRecord.IsSelected)
            {
                RemotePCMainUI.GetInstance.RemoveFromSelectedList(hostGroupRecord, true);
            }
        }

        /// <summary>
        /// A negative index is ignored. GetIndexOfGroupInSchObsCollection returns a non-negative
        /// one, because the value it looks up has just been added.
        /// </summary>
        private void InsertGroupInSchHostCollection(RemoteHostModel hostGroupRecord, int index)
        {
            if (index >= 0)
            {
                RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Insert(index, hostGroupRecord);
            }
        }

        /// <summary>
        /// Computes where to insert a group so the collection stays in groupIndex order, assuming
        /// it already is.
        /// </summary>
        private int GetIndexOfGroupInSchObsCollection(RemoteHostModel hostGroupRecord)
        {
            // to temporarily addAndGetIndex group to get index
            List<int> SchGroupList = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Select(x => x.groupIndex).ToList();
            // Example: existing groupIndex values [0, 2, 5] plus new 3 sort to [0, 2, 3, 5],
            // giving index 2. With duplicates IndexOf returns the first occurrence, so [1, 3, 3]
            // plus 3 gives 1, placing the new group before equal ones.
            SchGroupList.Add(hostGroupRecord.groupIndex);
            SchGroupList.Sort();

            int schGroupIndex = SchGroupList.IndexOf(hostGroupRecord.groupIndex);
            return schGroupIndex;
        }

        /// <summary>
        /// Notifies only when SHFlag1 is "1". The new values come from incHostMachine. The previous
        /// values come from the first matched flat record, or stay as a default MachineIncDetails
        /// when no record matched.
        /// </summary>
        private void UpdateNotificationForIncrementalRefresh(RemoteHostModel incHostMachine, List<RemoteHostModel> existingSchHostMachineList)
        {
            if (incHostMachine.SHFlag1 == "1")
            {
                MachineIncDetails CurrentRowParams = new MachineIncDetails();

                MachineIncDetails machineDetParams = new MachineIncDetails()
                {
                    MachineName = incHostMachine.HostName,
                    MachineStatus = incHostMachine.HostStatus.ToString()
                };
                if (existingSchHostMachineList.Count > 0)
                {
                    RemoteHostModel existingHostMachine = existingSchHostMachineList.FirstOrDefault();
                    if (existingHostMachine != null)
                    {
                        CurrentRowParams.MachineName = existingHostMachine.HostName;
                        CurrentRowParams.MachineStatus = existingHostMachine.HostStatus.ToString();
                    }
                }

                Incremental.GetInstance.UpdateNotificationForIncrementalRefresh(CurrentRowParams, machineDetParams);
            }
        }

        /// <summary>
        /// Removes every flat record for the machine (and user when ObjUt.User) and trims or drops
        /// each affected group. It then refreshes the UI, closes any context menu for the machine,
        /// and starts connection verification. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdateSchedulerListForMachineRemove(string machineID, string userTopic)
        {
            try
            {
                List<RemoteHostModel> existingHostMachineList = RemotePCMainUI.GetInstance.CompleteHostListScheduler?
                    .Where(x => x.MachineID == machineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == userTopic))
                    .ToList() ?? new List<RemoteHostModel>();

                // The loop walks a separate filtered list, so removing from
                // CompleteHostListScheduler inside it does not alter the sequence being
                // enumerated.
                existingHostMachineList.ForEach(removeHostMachine =>
                {
                    if (removeHostMachine != null)
                    {
                        RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Remove(removeHostMachine);

                        UpdateRemoveGroupSchedulerList(removeHostMachine);
                    }
                });

                Application.Current?.Dispatcher.Invoke(delegate
                {
                    RemotePCMainUI.GetInstance.UpdateUIView();
                    RemotePCMainUI.GetInstance.ClosingContextMenuCheck(machineID, userTopic);
                    RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
                });

                // Verification runs on its own thread so this call does not wait for it.
                // SetApartmentState has to be called before Start for the STA setting to apply.
                System.Threading.Thread objVerifyMachine = new System.Threading.Thread(() => RemotePCMainUI.GetInstance.VerifyRunningSchedulerConnections());
                objVerifyMachine.SetApartmentState(System.Threading.ApartmentState.STA);
                objVerifyMachine.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(string.Format("E Incremental @ UpdateSchedulerListForMachineRemove : {0}", ex));
            }
        }

        /// <summary>
        /// Works out the remaining children on a copy and asks FilterGroupWithSearchAndType whether
        /// the group still matches with them. If it does, only the host leaves Children and the
        /// counts are recomputed; otherwise the whole group is removed.
        /// </summary>
        private void UpdateRemoveGroupSchedulerList(RemoteHostModel removeHostMachine)
        {
            RemoteHostModel removeHostGroupRecord = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?
                .FirstOrDefault(x => x.ResourceUid == removeHostMachine.ResourceUid && x.SchedulerUid == removeHostMachine.SchedulerUid);

            if (removeHostGroupRecord != null)
            {
                List<RemoteHostModel> groupRecordChildrenList = removeHostGroupRecord.Children.ToList();
                if (groupRecordChildrenList.Contains(removeHostMachine))
                {
                    groupRecordChildrenList.Remove(removeHostMachine);
                }

                // The selection list is updated on the calling thread, before and outside the
                // dispatcher calls below.
                if (removeHostMachine.IsSelected)
                {
                    RemotePCMainUI.GetInstance.RemoveFromSelectedList(removeHostMachine, true);
                }

                if (Listing.Incremental.GetInstance.FilterGroupWithSearchAndType(removeHostGroupRecord.CurrentGroupName, groupRecordChildrenList))
                {
                    Application.Current?.Dispatcher.Invoke(delegate
                    {
                        if (removeHostGroupRecord.Children.Contains(removeHostMachine))
                        {
                            removeHostGroupRecord.Children.Remove(removeHostMachine);
                        }
                        // The counts come from the copied list, which matches Children once the
                        // host has been removed.
                        removeHostGroupRecord.HostListCount = MappingElements.GetInstance.GetGroupHostCount(groupRecordChildrenList);
                        SchedulerMappingElements.GetInstance.GetAvailableHostPoolCount(groupRecordChildrenList, out string PoolHostListCount, out bool IsPoolConnectEnabled);
                        removeHostGroupRecord.PoolHostListCount = PoolHostListCount;
                        removeHostGroupRecord.IsPoolConnectEnabled = IsPoolConnectEnabled;
                    });
                }
                else
                {
                    Application.Current?.Dispatcher.Invoke(delegate
                    {
                        RemoveGroupFromSchHostCollection(removeHostGroupRecord);
                    });
                }
            }
        }
    }
}
