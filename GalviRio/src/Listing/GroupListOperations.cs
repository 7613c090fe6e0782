/*
 * Applies group add, rename and delete messages, which arrive as JSON, to two shared lists held by
 * RemotePCMainUI: GroupsList, holding the group models, and RemoteHostObsColData, holding the rows
 * of the host tree. UpdateGroupDetails parses a message, optionally re-decodes the names, and
 * routes it by operation. Each handler changes GroupsList first and then the host rows, and it
 * makes the host-row edits on the dispatcher thread. Added and renamed groups are placed just
 * after the entries with a negative index, such as the Default row with id "-1", which a delete
 * can drop again. After a handled message, the main view, the upper grid options and any open
 * ConfigureAlwaysON combo box are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalviRio.Listing
{
    public class GroupListOperations : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls return at once. Nothing else is released,
        /// so disposing only marks the object.
        /// </summary>
        private bool _disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }
        ~GroupListOperations()
        {
            // The finalizer passes false, which Dispose(bool) handles the same way as true.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guards the lazy creation of the shared instance below.
        /// </summary>
        private static object _lockObjectGroupOperations = new object();

        private static GroupListOperations instance = null;
        /// <summary>
        /// Uses a double-checked lock. The unlocked null test skips locking once the instance
        /// exists, and the second test inside the lock stops two threads that both saw null from
        /// creating two instances.
        /// </summary>
        public static GroupListOperations GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectGroupOperations)
                    {
                        if (instance == null)
                        {
                            instance = new GroupListOperations();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// This is the entry point for one group message. Null or empty JSON, and JSON that
        /// deserializes to null, return without any UI refresh. Operation is matched
        /// case-sensitively against ADD, RENAME and DELETE; any other value changes no list but
        /// still runs the UI refresh. Every exception, including one from malformed JSON, is logged
        /// and swallowed, so callers never see a failure.
        /// </summary>
        public void UpdateGroupDetails(string groupInfoJson, bool utfDecode = false)
        {

            try
            {
                if (string.IsNullOrEmpty(groupInfoJson))
                {
                    return;
                }

                GroupUpdateInfo groupUpdateInfo = JsonConvert.DeserializeObject<GroupUpdateInfo>(groupInfoJson);

                if (groupUpdateInfo == null) return;
                // Decoding happens before the switch so that every handler sees the corrected
                // names.
                if (utfDecode) DecodeUtf8(groupUpdateInfo);
                Log.WriteLogFile("Received Operation [" + groupUpdateInfo.Operation + "]");

                switch (groupUpdateInfo.Operation)
                {
                    case "ADD":
                        AddGroupToList(groupUpdateInfo);
                        break;
                    case "RENAME":
                        RenameGroupInList(groupUpdateInfo);
                        break;
                    case "DELETE":
                        DeleteGroupFromList(groupUpdateInfo);
                        break;
                }

                // Update UI elements
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    RemotePCMainUI.GetInstance.UpdateUIView();
                    RemotePCMainUI.GetInstance.ucUpperGrid.UpdateMoreOptions();
                });
                // Dispatcher.Invoke above is synchronous, so the combo box refresh starts only
                // after the view updates have finished.
                RefreshGroupComboBox();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(String.Format("E GroupOperations @ UpdateGroupDetails : {0}", ex));
            }
        }


        /// <summary>
        /// Acts only when the content of LoadDynamicUserControl is a ConfigureAlwaysON control; the
        /// pattern match yields false for null or any other type. The work runs on the UI thread
        /// and logs its own errors, so nothing from it reaches UpdateGroupDetails.
        /// </summary>
        public void RefreshGroupComboBox()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                try
                {
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl?.Content is ConfigureAlwaysON ucConfigureAlwaysONInstance)
                    {
                        ucConfigureAlwaysONInstance.RefreshGroupComboBox();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"Error in RefreshGroupComboBox: {ex}");
                }
            });
        }

        /// <summary>
        /// TeamName always goes through DecodeString, while OldTeamName does only when it is
        /// non-empty. A null TeamName makes GetBytes throw; that is logged here, OldTeamName stays
        /// as received, and the caller goes on with the undecoded message.
        /// </summary>
        private void DecodeUtf8(GroupUpdateInfo groupUpdateInfo)
        {
            try
            {
                groupUpdateInfo.TeamName = DecodeString(groupUpdateInfo.TeamName);

                if (!string.IsNullOrEmpty(groupUpdateInfo.OldTeamName))
                {
                    groupUpdateInfo.OldTeamName = DecodeString(groupUpdateInfo.OldTeamName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(String.Format("E GroupOperations @ DecodeUtf8 : {0}", ex));
            }
        }

        /// <summary>
        /// Turns the string back into bytes with Encoding.Default and reads those bytes again as
        /// UTF-8. This repairs text whose UTF-8 bytes had been decoded with the default encoding.
        /// </summary>
        private string DecodeString(string input)
        {
            byte[] inputArrays = System.Text.Encoding.Default.GetBytes(input);
            return System.Text.Encoding.UTF8.GetString(inputArrays);
        }

        /// <summary>
        /// Counts the host rows with a negative groupIndex; the Default row gets -1 in
        /// AddGroupToHostCollection. That count is the first row position after those rows, so with
        /// only the Default row present the result is 1.
        /// </summary>
        private int GetTopIndex()
        {
            return RemotePCMainUI.GetInstance.RemoteHostObsColData
                    .Where(x => x.groupIndex < 0).Count();
        }

        /// <summary>
        /// Gives the group Index 0 and shifts every non-negative Index up by one before inserting,
        /// so the group becomes first among the regular groups. The group must not already be in
        /// GroupsList, or it would be shifted too, which is why renames remove it first. Example:
        /// indices -1, 0, 1 become -1, 1, 2, and the group is inserted at position 1 with Index 0.
        /// </summary>
        private void UpdateGroupOnTop(GroupModel groupToUpdate)
        {
            groupToUpdate.Index = 0;
            foreach (var group in RemotePCMainUI.GetInstance.GroupsList.Where(x => x.Index >= 0).ToList())
            {
                group.Index += 1;
            }
            // The count of pinned entries is the first slot after them; with none the group goes
            // first.
            int topIndex = RemotePCMainUI.GetInstance.GroupsList.Where(x => x.Index < 0).Count();
            if (topIndex >= 0 && topIndex <= RemotePCMainUI.GetInstance.GroupsList.Count)
            {
                RemotePCMainUI.GetInstance.GroupsList.Insert(topIndex, groupToUpdate);
            }
            else
            {
                RemotePCMainUI.GetInstance.GroupsList.Add(groupToUpdate);
            }
        }

        /// <summary>
        /// addDefaultGroup is worked out before the new group reaches GroupsList, so it reflects
        /// the lists as they stood before this ADD. Sub users return without any change, and group
        /// users never get the Default row. Host rows are added only when AddGroupToGroupsList
        /// reports a new TeamId.
        /// </summary>
        private void AddGroupToList(GroupUpdateInfo groupUpdateInfo)
        {
            try
            {
                bool addDefaultGroup = RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups() && !RemotePCMainUI.GetInstance.ObjUt.GroupUser;

                if (RemotePCMainUI.GetInstance.ObjUt.SubUser) return;

                if (AddGroupToGroupsList(groupUpdateInfo))
                {
                    AddGroupToHostCollection(groupUpdateInfo, addDefaultGroup);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(String.Format("E GroupOperations @ AddNewGroupToObsCollection : {0}", ex));
            }
        }

        /// <summary>
        /// Returns false and changes nothing when GroupsList is null or already holds the TeamId,
        /// so a repeated ADD is ignored. Otherwise the group is placed at the top through
        /// UpdateGroupOnTop.
        /// </summary>
        private bool AddGroupToGroupsList(GroupUpdateInfo groupUpdateInfo)
        {
            using (GroupModel newGroup = new GroupModel())
            {
                newGroup.TeamId = groupUpdateInfo.TeamId;
                newGroup.TeamName = groupUpdateInfo.TeamName;
                newGroup.TeamUser = groupUpdateInfo.TeamUser;
                newGroup.TeamComputer = groupUpdateInfo.TeamComputer;

                if (RemotePCMainUI.GetInstance.GroupsList != null && RemotePCMainUI.GetInstance.GroupsList.FirstOrDefault(x => x.TeamId == newGroup.TeamId) == null)
                {
                    UpdateGroupOnTop(newGroup);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Host rows are added only under the Default filter; any other filter leaves the tree
        /// untouched. The group row is built only when the search is empty or the team name
        /// contains it, ignoring case. The Default row also needs addDefaultGroup and a match on
        /// the localized Default label. The models are built on the calling thread and inserted on
        /// the dispatcher.
        /// </summary>
        private void AddGroupToHostCollection(GroupUpdateInfo groupUpdateInfo, bool addDefaultGroup)
        {
            SearchFilter filter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            if (filter.filter == ComputerFilter.Default)
            {
                string search = filter.search;
                bool hasSearchTextMatch = string.IsNullOrEmpty(search) || groupUpdateInfo.TeamName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;

                bool hasSearchDefaultTextMatch = addDefaultGroup && (string.IsNullOrEmpty(search) || GalviRio.Properties.strings.DEFAULT.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);

                RemoteHostModel newHostGroup = null;
                RemoteHostModel defaultHostGroup = null;

                if (hasSearchTextMatch)
                {
                    newHostGroup = ConstructGroupModel(groupUpdateInfo);
                }
                if (hasSearchDefaultTextMatch)
                {
                    defaultHostGroup = ConstructGroupModel(new GroupUpdateInfo
                    {
                        TeamName = GalviRio.Properties.strings.DEFAULT,
                        TeamId = "-1",
                    });
                    // groupIndex -1 pins the Default row so that GetTopIndex counts it. GroupInfo
                    // "-1" is how ValidateCompleteHostList finds the row later.
                    defaultHostGroup.groupIndex = -1;
                    defaultHostGroup.GroupFontSize = 14;
                }

                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (defaultHostGroup != null)
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData?.Insert(0, defaultHostGroup); //Add Default Group at top
                    }
                    if (newHostGroup != null)
                    {
                        // Default is inserted first, so GetTopIndex already counts it. Example:
                        // with an empty tree and no search, Default goes to 0, GetTopIndex returns
                        // 1 and the new group goes to 1.
                        RemotePCMainUI.GetInstance.RemoteHostObsColData?.Insert(GetTopIndex(), newHostGroup);
                        // The flag is consumed once. The group is scrolled to and selected, then
                        // the flag is cleared, so a later ADD is not selected unless the flag is
                        // set again.
                        if (RemotePCMainUI.GetInstance.isCreatedByCurrentMachine)
                        {
                            RemotePCMainUI.GetInstance.ScrollToAndSelectGroup(newHostGroup, RemotePCMainUI.GetInstance.isCreatedByCurrentMachine);
                            RemotePCMainUI.GetInstance.isCreatedByCurrentMachine = false;
                        }
                        _ = RemotePCMainUI.GetInstance.RemoteHostListTreeView;
                        RemotePCMainUI.GetInstance.IsVirtualizingEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Builds a group header row. Both name fields get TeamName, GroupInfo holds the TeamId
        /// used by later lookups, and groupIndex 0 keeps the row out of GetTopIndex's count. When a
        /// filter or search is active, the row starts expanded.
        /// </summary>
        private RemoteHostModel ConstructGroupModel(GroupUpdateInfo groupUpdateInfo)
        {
            RemoteHostModel newHostGroup = new RemoteHostModel(true)
            {
                GroupName = groupUpdateInfo.TeamName,
                CurrentGroupName = groupUpdateInfo.TeamName,
                GroupInfo = groupUpdateInfo.TeamId,
                groupIndex = 0
            };
            if (RemotePCMainUI.GetInstance.IsFilterOrSearchApplied())
            {
                newHostGroup.IsGroupExpanded = true;
            }
            return newHostGroup;
        }


        /// <summary>
        /// GroupsList is updated first in both branches. With no search and the Default filter, the
        /// existing row is edited and moved in place; otherwise the whole tree is rebuilt.
        /// </summary>
        private void RenameGroupInList(GroupUpdateInfo groupUpdateInfo)
        {
            UpdateGroupInGroupsList(groupUpdateInfo);

            SearchFilter filter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            if (string.IsNullOrEmpty(filter.search) && filter.filter == ComputerFilter.Default)
            {
                UpdateGroupInHostCollection(groupUpdateInfo);
            }
            else
            {
                RefreshHostCollection(groupUpdateInfo);
            }
        }

        /// <summary>
        /// An unknown TeamId changes nothing. The group is removed before UpdateGroupOnTop, so it
        /// is neither shifted with the others nor listed twice.
        /// </summary>
        private void UpdateGroupInGroupsList(GroupUpdateInfo groupUpdateInfo)
        {
            GroupModel groupToUpdate = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamId == groupUpdateInfo.TeamId);

            if (groupToUpdate != null)
            {
                groupToUpdate.TeamName = groupUpdateInfo.TeamName;
                groupToUpdate.TeamUser = groupUpdateInfo.TeamUser;
                groupToUpdate.TeamComputer = groupUpdateInfo.TeamComputer;
                RemotePCMainUI.GetInstance.GroupsList.Remove(groupToUpdate);
                UpdateGroupOnTop(groupToUpdate);
            }
        }

        /// <summary>
        /// CurrentGroupName is set on the calling thread, while the bound GroupName, the children's
        /// CurrentGroupName and the row move run on the dispatcher. The row moves to GetTopIndex,
        /// just after the pinned rows. Example: with Default at 0 and the group at 4, the group
        /// moves to 1.
        /// </summary>
        private void UpdateGroupInHostCollection(GroupUpdateInfo groupUpdateInfo)
        {
            RemoteHostModel existingHostGroup = RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == groupUpdateInfo.TeamId);
            if (existingHostGroup != null)
            {
                existingHostGroup.CurrentGroupName = groupUpdateInfo.TeamName;
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    existingHostGroup.GroupName = groupUpdateInfo.TeamName;

                    //children update
                    existingHostGroup.Children.ToList().ForEach(host => host.CurrentGroupName = groupUpdateInfo.TeamName);

                    int targetIndex = RemotePCMainUI.GetInstance.RemoteHostObsColData.IndexOf(existingHostGroup);
                    if (targetIndex >= 0)
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData?.Move(targetIndex, GetTopIndex());
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the tree from MapComputersToGroups(true, true) into a new collection. It moves
        /// the renamed group to just after the rows with a negative groupIndex and hands the result
        /// to RetainScrollViewAndUpdateTreeViewList. If the group is absent from the rebuilt list,
        /// the collection is passed on without a move.
        /// </summary>
        private void RefreshHostCollection(GroupUpdateInfo groupUpdateInfo)
        {
            var sortedCollection = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(
                MappingElements.GetInstance.MapComputersToGroups(true, true));
            RemoteHostModel groupToMove = sortedCollection.FirstOrDefault(x => x.GroupInfo == groupUpdateInfo.TeamId);
            if (groupToMove != null)
            {
                int fromIndex = sortedCollection.IndexOf(groupToMove);
                if (fromIndex >= 0)
                {
                    int toIndex = sortedCollection.Where(x => x.groupIndex < 0).Count();
                    sortedCollection.Move(fromIndex, toIndex);
                }
            }
            RemotePCMainUI.GetInstance.RetainScrollViewAndUpdateTreeViewList(sortedCollection, false);
        }

        /// <summary>
        /// GroupsList is cleaned first. The host row is looked up on the calling thread and removed
        /// on the dispatcher, and ValidateCompleteHostList runs there even when no row was found.
        /// </summary>
        private void DeleteGroupFromList(GroupUpdateInfo groupUpdateInfo)
        {
            RemoveGroupFromGroupsList(groupUpdateInfo.TeamId);

            RemoteHostModel deleteHostGroup = RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == groupUpdateInfo.TeamId);
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                if (deleteHostGroup != null)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.Remove(deleteHostGroup);
                }
                ValidateCompleteHostList();
            });
        }

        /// <summary>
        /// Removes the first GroupModel with the TeamId. A missing id or a null list leaves
        /// everything as it was.
        /// </summary>
        private void RemoveGroupFromGroupsList(string teamId)
        {
            GroupModel groupToDelete = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamId == teamId);
            if (groupToDelete != null)
            {
                if (RemotePCMainUI.GetInstance.GroupsList?.Contains(groupToDelete) ?? false)
                {
                    RemotePCMainUI.GetInstance.GroupsList.Remove(groupToDelete);
                }
            }
        }

        /// <summary>
        /// When IsEmptyDefaultWithNoGroups reports true, the row with GroupInfo "-1" is removed. If
        /// that row was selected, it is also taken out of the selection through
        /// RemoveFromSelectedList. This runs inside DeleteGroupFromList's dispatcher call.
        /// </summary>
        private void ValidateCompleteHostList()
        {
            if (RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups())
            {
                var defaultGroup = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Where(x => x.GroupInfo == "-1").FirstOrDefault();
                if (defaultGroup != null)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.Remove(defaultGroup);
                    if (defaultGroup.IsSelected)
                    {
                        RemotePCMainUI.GetInstance.RemoveFromSelectedList(defaultGroup, true);
                    }
                }
            }
        }
    }
}
