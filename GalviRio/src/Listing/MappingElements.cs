/*
 * Builds the grouped host tree for the remote PC list from data held by the RemotePCMainUI
 * singleton. MapComputersToGroups runs the whole pass under one lock: it reads the current search
 * text and status filter, buckets CompleteHostList hosts by group id, turns each GroupsList entry
 * into a group node with sorted children, then post-processes the list. Post-processing drops or
 * restyles the special groups with ids "-1" and "-3", adds a recently accessed group with id "-2"
 * only in the unfiltered view, restores expanded groups and the selection from the UI's current
 * state, and sorts by groupIndex. Host models are edited in place (CurrentGroupName, child order,
 * IsGroupExpanded), so the ordering of these steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalviRio;

namespace GalviRio.Listing
{
    public class MappingElements
    {
        /// <summary>
        /// Retrieves the singleton instance of the MappingElements class. Implements thread-safe singleton pattern with double-checked locking.
        /// </summary>
        /// <value>The singleton instance of MappingElements, creating a new instance if none exists, ensuring only one instance exists across the application.</value>
        public static MappingElements GetInstance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each creating an instance.
                if (instance == null)
                {
                    lock (_lockObjectMappingElements)
                    {
                        if (instance == null)
                        {
                            instance = new MappingElements();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Separate from the singleton lock; it serializes whole mapping passes so two rebuilds
        /// never interleave their in-place edits of the shared host models.
        /// </summary>
        private static readonly object _hostsToGroupsMappinglockObject = new object();
        private static object _lockObjectMappingElements = new object();
        private static MappingElements instance = null;

        /// <summary>
        /// Retrieves all the host computers from complete host list and assigns them to their respective groups, returning a collection of RemoteHostModel representing the complete group.
        /// </summary>
        /// <param name="RetainExpandedGroups">Boolean value indicating whether to retain the expanded groups.</param>
        /// <param name="RetainSelectedItems">Boolean value indicating whether to retain the selected items.</param>
        /// <returns>A List of RemoteHostModel representing the complete mapping of host computers into respective groups.</returns>
        public List<RemoteHostModel> MapComputersToGroups(bool RetainExpandedGroups = false,bool RetainSelectedItems = false)
        {
            try
            {
                lock(_hostsToGroupsMappinglockObject)
                {
                    // The filter is read once and handed to every step, so bucketing, group
                    // selection and the recent-group decision all see the same search text and
                    // filter.
                    SearchFilter searchFilter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
                    Dictionary<string, List<RemoteHostModel>> groupToHosts = MapHostComputersWithGroupInfo(searchFilter);
                    List<RemoteHostModel> result = AssignComputerstoRespectiveGroups(groupToHosts,searchFilter);
                    // Passed by ref because the validation steps replace the list with new
                    // filtered or sorted lists, and the caller must get the final one.
                    ApplyValidations(ref result, searchFilter, RetainExpandedGroups,RetainSelectedItems);
                    return result;
                }
            }
            catch (Exception ep)
            {
                // Any exception in the pass is logged with its stack trace and turned into an
                // empty list, so the caller shows no groups instead of failing.
                Log.WriteLogFile("E MappingElements @ MapComputersToGroups : " + ep.ToString());
                return new List<RemoteHostModel>();
            }
        }

        /// <summary>
        /// HostListCount is the child count in parentheses, e.g. three children give " (3)", and
        /// groupIndex is copied from the group so the final sort follows it.
        /// </summary>
        public RemoteHostModel PopulateGroupFromGroupID(GroupModel groupIdItem, ObservableCollection<RemoteHostModel> children)
        {
            return new RemoteHostModel(true)
            {
                Children = children,
                GroupName = groupIdItem.TeamName,
                CurrentGroupName = groupIdItem.TeamName,
                GroupInfo = groupIdItem.TeamId,
                IsGroup = true,
                groupIndex = groupIdItem.Index,
                HostListCount = string.Format(" ({0})", children.Count)
            };
        }

        /// <summary>
        /// For a non-User account, a group holding the self computer gets String_ComputerInGroup
        /// appended right after the count, with no closing parenthesis in the format, e.g. " (4"
        /// followed by the resource text; otherwise it is " (4)".
        /// </summary>
        public string GetGroupHostCount(List<RemoteHostModel> childrens)
        {
            if (!RemotePCMainUI.GetInstance.ObjUt.User)
            {
                if (childrens.Any(host => host.ShowSelfComputer == System.Windows.Visibility.Visible))
                {
                    return string.Format(" ({0}{1}", childrens.Count, GalviRio.Properties.strings.String_ComputerInGroup);
                }
            }

            return string.Format(" ({0})", childrens.Count);
        }
        /// <summary>
        /// A host passes when the pattern is empty or appears case-insensitively in its
        /// CurrentGroupName or HostName; then, if filterType is not negative, its HostStatus must
        /// also equal filterType. For example, the pattern "lab" passes every host in a group named
        /// "Lab PCs". With a non-empty pattern, both names must be non-null or IndexOf throws.
        /// </summary>
        public bool SearchAndTypeFilter(RemoteHostModel host,string searchPattern, int filterType )
        {
            bool result = false;
            result = string.IsNullOrEmpty(searchPattern) ? true :  host.CurrentGroupName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) >= 0 || !(host.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) < 0);
            if (filterType >= 0 && result)
                result = host.HostStatus == filterType;
            return result;
        }

        /// <summary>
        /// Hosts are bucketed by HostStatus, buckets are taken highest status first, and each
        /// bucket is sorted by HostName. For example, statuses 2, 0, 2 give both status-2 hosts
        /// alphabetically, then the status-0 host. The input list is not reordered.
        /// </summary>
        public List<RemoteHostModel> GetSortMachincesList(List<RemoteHostModel> hostMachinesList)
        {
            List<RemoteHostModel> sortedHostList = new List<RemoteHostModel>();
            sortedHostList.AddRange(hostMachinesList.GroupBy(x => x.HostStatus)
                .OrderByDescending(g => g.Key)
                .SelectMany(g => g.OrderBy(x => x.HostName))
                .ToList());
            return sortedHostList;
        }

        /// <summary>
        /// Same ordering as GetSortMachincesList, except the first self computer found is moved to
        /// index 0.
        /// </summary>
        public List<RemoteHostModel> GetSortMachincesListWithSelfComputerCheck(List<RemoteHostModel> hostMachinesList)
        {
            List<RemoteHostModel> sortedHostList = GetSortMachincesList(hostMachinesList);
            var selfComputer = sortedHostList.FirstOrDefault(x => x.ShowSelfComputer == System.Windows.Visibility.Visible);
            if (selfComputer != null)
            {
                // Remove followed by Insert moves the self computer to the front and leaves the
                // rest in their sorted order.
                if (sortedHostList.Contains(selfComputer))
                    sortedHostList.Remove(selfComputer);
                if (!sortedHostList.Contains(selfComputer))
                    sortedHostList.Insert(0, selfComputer);
            }
            return sortedHostList;
        }

        /// <summary>
        /// Maps host computers to their respective groups based on the provided group information. It retrieves the complete host list and the groups list, creates a dictionary mapping group ids to group names, and then adds each host computer to the host list of its group. The resulting Dictionary contains the host computers mapped to their respective group information.
        /// </summary>
        /// <returns>The resulting Dictionary contains the host computers mapped to their respective group information.</returns>
        private Dictionary<string, List<RemoteHostModel>> MapHostComputersWithGroupInfo(SearchFilter searchFilter)
        {
            Dictionary<string, List<RemoteHostModel>> groupToHosts = new Dictionary<string, List<RemoteHostModel>>();
            if (RemotePCMainUI.GetInstance.CompleteHostList == null)
                return groupToHosts;

            // Duplicate TeamId entries collapse to one key, and the last entry's name wins. A null
            // GroupsList gives an empty map, so no host is assigned to any group.
            Dictionary<string, string> groupIdToName = RemotePCMainUI.GetInstance.GroupsList?.GroupBy(item => item.TeamId)
                                                                                             .ToDictionary(group => group.Key, group => group.Last().TeamName) ?? new Dictionary<string, string>();

            // The "-1" label is replaced before hosts copy it into CurrentGroupName, so a search
            // matches the name the User actually sees.
            if (RemotePCMainUI.GetInstance.ObjUt.User && groupIdToName.ContainsKey("-1"))
                groupIdToName["-1"] = RemotePCMainUI.GetInstance.IsMyComputerGroup() ? GalviRio.Properties.strings.String_MyComputer : GalviRio.Properties.strings.String_MyComputers;

            // In the unfiltered view, the fast path below skips SearchAndTypeFilter and keeps
            // every host that belongs to a known group.
            bool isDefaultFilter = string.IsNullOrEmpty(searchFilter.search) && searchFilter.filter == ComputerFilter.Default;

            if (isDefaultFilter)
            {
                foreach (RemoteHostModel hostItem in RemotePCMainUI.GetInstance.CompleteHostList)
                {
                    string hostGroupId = hostItem.GroupInfo;
                    // Hosts whose GroupInfo is not a known group id are left out and keep their
                    // previous CurrentGroupName. A null GroupInfo makes TryGetValue throw, which
                    // MapComputersToGroups turns into an empty list.
                    if (groupIdToName.TryGetValue(hostGroupId, out string groupName))
                    {
                        hostItem.CurrentGroupName = groupName;
                        if (!groupToHosts.ContainsKey(hostGroupId))
                            groupToHosts[hostGroupId] = new List<RemoteHostModel>();

                        groupToHosts[hostGroupId].Add(hostItem);
                    }
                }
                return groupToHosts;
            }
            string searchPattern = searchFilter.search;
            // The enum's numeric value is compared directly with HostStatus, and a negative value
            // turns off the status check in SearchAndTypeFilter.
            int filterType = (int)searchFilter.filter;
            foreach (RemoteHostModel hostItem in RemotePCMainUI.GetInstance.CompleteHostList)
            {
                string hostGroupId = hostItem.GroupInfo;
                if (groupIdToName.TryGetValue(hostGroupId, out string groupName))
                {
                    // The name is resolved before filtering so the group-name match in
                    // SearchAndTypeFilter uses it; it is also set on hosts that then fail the
                    // filter.
                    hostItem.CurrentGroupName = groupName;
                    if (SearchAndTypeFilter(hostItem, searchPattern, filterType))
                    {
                        if (!groupToHosts.ContainsKey(hostGroupId))
                            groupToHosts[hostGroupId] = new List<RemoteHostModel>();

                        groupToHosts[hostGroupId].Add(hostItem);
                    }
                }
            }
            return groupToHosts;
        }


        /// <summary>
        /// Converts a Dictionary containing host computers with their respective group information into a List of RemoteHostModel representing the groups, each holding its host computers.
        /// </summary>
        /// <param name="groupToHosts">The Dictionary mapping group info to the host computers of that group.</param>
        /// <returns>A List of RemoteHostModel representing the groups with their host computers.</returns>
        private List<RemoteHostModel> AssignComputerstoRespectiveGroups(Dictionary<string, List<RemoteHostModel>> groupToHosts, SearchFilter searchFilter)
        {
            List<RemoteHostModel> result = new List<RemoteHostModel>();
            // A null GroupsList yields no groups even when hosts were bucketed. Output follows
            // GroupsList order, one node per entry, so a TeamId listed twice gives two nodes.
            if (RemotePCMainUI.GetInstance.GroupsList == null)
                return result;

            bool isDefaultFilter = searchFilter.filter == ComputerFilter.Default;

            // The unfiltered view keeps every group, including empty ones with count " (0)".
            if (isDefaultFilter && string.IsNullOrEmpty(searchFilter.search))
            {
                foreach (GroupModel groupIdItem in RemotePCMainUI.GetInstance.GroupsList)
                {
                    ObservableCollection<RemoteHostModel> filteredHosts = new ObservableCollection<RemoteHostModel>();
                    if (groupToHosts.TryGetValue(groupIdItem.TeamId, out List<RemoteHostModel> hostsList))
                        filteredHosts = new ObservableCollection<RemoteHostModel>(GetSortMachincesList(hostsList));

                    result.Add(PopulateGroupFromGroupID(groupIdItem, filteredHosts));
                }
            }
            else if (isDefaultFilter && !string.IsNullOrEmpty(searchFilter.search))
            {
                foreach (GroupModel groupIdItem in RemotePCMainUI.GetInstance.GroupsList)
                {
                    ObservableCollection<RemoteHostModel> filteredHosts = new ObservableCollection<RemoteHostModel>();
                    if (groupToHosts.TryGetValue(groupIdItem.TeamId, out List<RemoteHostModel> hostsList))
                        filteredHosts = new ObservableCollection<RemoteHostModel>(GetSortMachincesList(hostsList));

                    // With a search and the Default filter, a group is kept if it has matching
                    // hosts or if its TeamName contains the search text. For example, an empty
                    // group named "Accounting" still appears, with " (0)", for the search "acct".
                    // A null TeamName would throw here.
                    if (filteredHosts.Any() || groupIdItem.TeamName.IndexOf(searchFilter.search, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        result.Add(PopulateGroupFromGroupID(groupIdItem, filteredHosts));
                }
            }
            else
            {
                foreach (GroupModel groupIdItem in RemotePCMainUI.GetInstance.GroupsList)
                {
                    ObservableCollection<RemoteHostModel> filteredHosts = new ObservableCollection<RemoteHostModel>();
                    if (groupToHosts.TryGetValue(groupIdItem.TeamId, out List<RemoteHostModel> hostsList))
                        filteredHosts = new ObservableCollection<RemoteHostModel>(GetSortMachincesList(hostsList));

                    // With any non-Default filter, only groups left with at least one matching
                    // host are kept.
                    if (filteredHosts.Any())
                        result.Add(PopulateGroupFromGroupID(groupIdItem, filteredHosts));
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the Validations in the Overall Group List.
        /// </summary>
        private void ApplyValidations(ref List<RemoteHostModel> result, SearchFilter searchFilter, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            // A SubUser who is not a GroupUser sees no empty groups at all.
            if (RemotePCMainUI.GetInstance.ObjUt.SubUser && !RemotePCMainUI.GetInstance.ObjUt.GroupUser)
                result = result.Where(x => x.Children.Any()).ToList();


            // The recent group is added only in the unfiltered view, and before AddValidations, so
            // the special-group checks run on the full list.
            if (string.IsNullOrEmpty(searchFilter.search) && searchFilter.filter == ComputerFilter.Default)
                AddRecentAccessGroup(ref result);

            AddValidations(ref result);
            AddRetainValidations(ref result, isRetainExpandedGroups,isRetainSelectedItems);
            // OrderBy is stable, so groups with equal groupIndex keep their GroupsList order; the
            // recent group's index of -2 puts it ahead of any group with a higher index.
            result = result.OrderBy(x => x.groupIndex).ToList();
        }

        /// <summary>
        /// Adds Validation criteria to the Overall host mapping list.
        /// </summary>
        /// <param name="result">List of Group Items having hosted Os Computers and User Having Access.</param>
        private void AddValidations(ref List<RemoteHostModel> result)
        {
            // Runs first, while the "-1" group is still present, so the self computer is moved to
            // the top even in a group that ValidateDefaultGroup later removes.
            UpdateSelfComputerGroupCount(ref result);
            ValidateDefaultGroup(ref result);
            if (RemotePCMainUI.GetInstance.ObjUt.User)
            {
                ValidateMyComputersGroupName(ref result);
                ValidateSharedWithMeGroup(ref result);
            }
        }

        /// <summary>
        /// Updates the group host count with self-hosted Computer.
        /// </summary>
        /// <param name="result">List of Group Items having hosted Os Computers and User Having Access.</param>
        public void UpdateSelfComputerGroupCount(ref List<RemoteHostModel> result)
        {
            // The self computer is looked up in the unfiltered CompleteHostList, and its group
            // node is then found by GroupInfo in the current result.
            string selfComputerGroupInfo = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.ShowSelfComputer == System.Windows.Visibility.Visible)?.GroupInfo;
            var selfComputerGroup = result.FirstOrDefault(x => x.GroupInfo == selfComputerGroupInfo);
            // BringSelfComputerToTop is evaluated before the User check, so for a User the self
            // computer still moves to the top but the count text stays plain. It returns false
            // when a search has filtered the self computer out, and the count is then left
            // unchanged.
            if (selfComputerGroup != null && BringSelfComputerToTop(selfComputerGroup) && !RemotePCMainUI.GetInstance.ObjUt.User)
                selfComputerGroup.HostListCount = string.Format(" ({0}{1}", selfComputerGroup.Children.Count, GalviRio.Properties.strings.String_ComputerInGroup);
        }

        /// <summary>
        /// Checks if self-hosted computer is present inside the particular group. if Yes, brings the computer to the top of the group.
        /// </summary>
        /// <param name="hostGroupRecord">Group Items containing the computers.</param>
        public bool BringSelfComputerToTop(RemoteHostModel hostGroupRecord)
        {
            // Only the first child flagged as the self computer is moved. Remove and Insert on the
            // ObservableCollection each raise a change notification.
            var selfComputer = hostGroupRecord.Children.FirstOrDefault(x => x.ShowSelfComputer == System.Windows.Visibility.Visible);
            if (selfComputer != null)
            {
                if (hostGroupRecord.Children.Contains(selfComputer))
                    hostGroupRecord.Children.Remove(selfComputer);
                if (!hostGroupRecord.Children.Contains(selfComputer))
                    hostGroupRecord.Children.Insert(0, selfComputer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates and updates the My Computers default Group for Users
        /// </summary>
        /// <param name="result">List of Group Items having hosted Os Computers and User Having Access.</param>
        private void ValidateMyComputersGroupName(ref List<RemoteHostModel> result)
        {
            // Only the first "-1" node is renamed. The singular label is used when
            // IsMyComputerGroup is true, and the plural otherwise.
            var defaultGroup = result.Where(x => x.GroupInfo == "-1").FirstOrDefault();
            if (defaultGroup != null)
            {
                string myComputerGroupName = RemotePCMainUI.GetInstance.IsMyComputerGroup() ? GalviRio.Properties.strings.String_MyComputer : GalviRio.Properties.strings.String_MyComputers;
                defaultGroup.CurrentGroupName = myComputerGroupName;
                defaultGroup.GroupName = myComputerGroupName;
                // The children are copied to a list first because ObservableCollection has no
                // ForEach. Each child's CurrentGroupName is updated so it matches the renamed
                // group.
                defaultGroup.Children.ToList().ForEach(x => { x.CurrentGroupName = myComputerGroupName; });
            }

        }

        /// <summary>
        /// Validates and Updates the DEFAULT group for user and subuser cases.
        /// </summary>
        /// <param name="result">List of Group Items having hosted Os Computers and User Having Access.</param>
        private void ValidateDefaultGroup(ref List<RemoteHostModel> result)
        {
            var defaultGroup = result.Where(x => x.GroupInfo == "-1").FirstOrDefault();
            if (defaultGroup != null)
            {
                // The "-1" group is removed for a GroupUser, or when IsEmptyDefaultWithNoGroups is
                // true. Otherwise it stays and is drawn at font size 14.
                if (RemotePCMainUI.GetInstance.ObjUt.GroupUser || RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups())
                {
                    result.Remove(defaultGroup);
                }
                else
                    defaultGroup.GroupFontSize = 14;
            }
        }

        /// <summary>
        /// Validates and Updates the Shared with me group for Subuser case.
        /// </summary>
        /// <param name="result">List of Group Items having hosted Os Computers and User Having Access.</param>
        private void ValidateSharedWithMeGroup(ref List<RemoteHostModel> result)
        {
            // Called only for a User. An empty "-3" group is removed, and a non-empty one is drawn
            // at font size 14.
            var sharedGroup = result.Where(x => x.GroupInfo == "-3").FirstOrDefault();
            if (sharedGroup != null)
            {
                if (!sharedGroup.Children.Any())
                    result.Remove(sharedGroup);
                else
                    sharedGroup.GroupFontSize = 14;
            }
        }

        private void AddRetainValidations(ref List<RemoteHostModel> result, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            // Both sets are null when neither retain flag is set, and then this pass skips the
            // lookup and the selection changes.
            HashSet<string> expandedGroups = FetchExistingExpandedGroups(isRetainExpandedGroups);
            HashSet<SelectedItemClass> selectedItemsSet = FetchExistingSelectedItemsSet(isRetainSelectedItems);

            if (expandedGroups != null || selectedItemsSet != null)
            {
                // Duplicate group ids collapse to one entry, and the first group node wins.
                Dictionary<string, RemoteHostModel> groupinfonumberToGroup = result.GroupBy(g => g.GroupInfo).ToDictionary(g => g.Key, g => g.First());
                if (expandedGroups != null && expandedGroups.Count > 0)
                    ExpandGroups(expandedGroups, groupinfonumberToGroup);
                if (selectedItemsSet != null && selectedItemsSet.Count > 0)
                    SelectItems(selectedItemsSet, groupinfonumberToGroup, result);
            }
        }

        private HashSet<string> FetchExistingExpandedGroups(bool isRetainExpandedGroups)
        {
            if (isRetainExpandedGroups)
            {
                // Reads the ids of groups marked expanded in the currently shown
                // RemoteHostObsColData. Building the HashSet enumerates them at once and removes
                // duplicate ids.
                var tempExpandedGroups = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Where(x => x.IsGroupExpanded).Select(x => x.GroupInfo);
                if (tempExpandedGroups != null)
                    return new HashSet<string>(tempExpandedGroups);
            }
            return null;
        }

        private HashSet<SelectedItemClass> FetchExistingSelectedItemsSet(bool isRetainSelectedItems)
        {
            if (isRetainSelectedItems)
            {
                // Copies the key fields of each currently selected item, with UserName stored as
                // UserTopic, into new objects. These snapshots no longer depend on the old
                // selection.
                var tempSelectedItemsSet = RemotePCMainUI.GetInstance.GetSelectedItems()?.Select(x => new SelectedItemClass()
                {
                    MachineID = x.MachineID,
                    UserTopic = x.UserName,
                    CurrentGroupName = x.CurrentGroupName,
                    group_info = x.GroupInfo,
                    IsGroup = x.IsGroup
                });
                if (tempSelectedItemsSet != null)
                    return new HashSet<SelectedItemClass>(tempSelectedItemsSet);
            }
            return null;
        }

        private void ExpandGroups(HashSet<string> expandedGroups, Dictionary<string, RemoteHostModel> groupInfoToGroup)
        {
            // Expanded ids that no longer match any group in the new result are ignored.
            foreach (string groupNumber in expandedGroups)
            {
                if (groupInfoToGroup.TryGetValue(groupNumber, out RemoteHostModel group))
                    group.IsGroupExpanded = true;
            }
        }

        private void SelectItems(HashSet<SelectedItemClass> selectedItemsSet, Dictionary<string, RemoteHostModel> groupinfonumberToGroup, List<RemoteHostModel> result)
        {
            // The old selection is cleared first, so only items that still exist in the new tree
            // end up selected.
            RemotePCMainUI.GetInstance.RemoveAllselectedHostItemsDuringMapping(false);
            foreach (SelectedItemClass selectedItem in selectedItemsSet)
            {
                // A selected group is found again by its group id in the new result; if the group
                // was filtered out, it stays unselected.
                if (selectedItem.IsGroup)
                {
                    if (groupinfonumberToGroup.TryGetValue(selectedItem.group_info, out RemoteHostModel group))
                        RemotePCMainUI.GetInstance.AssignToSelectedList(group);
                }
                else
                {
                    RemoteHostModel selectedHostElement = null;
                    // An item selected inside the recently accessed group is looked up among that
                    // group's deep-copied children, not in CompleteHostList, so the copy is
                    // reselected. If no recent group exists in this pass, for example during a
                    // search, the item is not reselected.
                    if (selectedItem.CurrentGroupName == GalviRio.Properties.strings.RECENTLY_ACCESSED)
                    {
                        var recentGroup = result.FirstOrDefault(x => x.CurrentGroupName == GalviRio.Properties.strings.RECENTLY_ACCESSED);
                        if (recentGroup != null)
                            selectedHostElement = recentGroup.Children.FirstOrDefault(x => x.MachineID == selectedItem.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == selectedItem.UserTopic));
                    }
                    else
                        selectedHostElement = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == selectedItem.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == selectedItem.UserTopic));

                    if (selectedHostElement != null)
                        RemotePCMainUI.GetInstance.AssignToSelectedList(selectedHostElement);
                }
            }

            // When exactly one item ends up selected, that row's action buttons are filled in.
            if (RemotePCMainUI.GetInstance.GetSelectedItemsCount() == 1)
                RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(RemotePCMainUI.GetInstance.GetFirstSelectedItem(), true);
        }

        private void AddRecentAccessGroup(ref List<RemoteHostModel> result)
        {
            RemoteHostModel recentGroup = GetRecentAccessGroup();
            // GetRecentAccessGroup returns null when no host has an access time, so an empty
            // recent group is never shown.
            if (recentGroup != null)
                result.Add(recentGroup);
        }

        public RemoteHostModel GetRecentAccessGroup()
        {
            List<RemoteHostModel> recentlyAccessedHosts = GetRecentHostList();
            if (recentlyAccessedHosts.Count > 0)
            {
                // The group has the fixed id "-2" and index -2, and its children are the copies
                // built by GetRecentHostList rather than the hosts in the regular groups.
                return new RemoteHostModel(true)
                {
                    GroupName = GalviRio.Properties.strings.RECENTLY_ACCESSED,
                    CurrentGroupName = GalviRio.Properties.strings.RECENTLY_ACCESSED,
                    groupIndex = -2,
                    GroupInfo = "-2",
                    Children = new ObservableCollection<RemoteHostModel>(recentlyAccessedHosts),
                    IsGroup = true,
                    HostListCount = string.Format(" ({0})", recentlyAccessedHosts.Count)
                };
            }
            return null;
        }

        public List<RemoteHostModel> GetRecentHostList()
        {
            List<RemoteHostModel> sortedHostList = new List<RemoteHostModel>();
            try
            {
                // Keeps hosts that have an access time, newest first, and takes the display cap
                // before applying Distinct, so duplicates can leave fewer entries than the cap.
                var completeHostList = RemotePCMainUI.GetInstance.CompleteHostList?.Where(x => x != null && x.HostRecentAccessTime != default(DateTime)).OrderByDescending(x => x.HostRecentAccessTime).Take(GetGroupDisplayCount()).Distinct().ToList();
                if (completeHostList == null)
                    completeHostList = new List<RemoteHostModel>();

                foreach (RemoteHostModel hostElement in completeHostList)
                {
                    // For a GroupUser, "-1" hosts are skipped after the cap is taken. In compact
                    // mode, two "-1" hosts among the newest five leave only three entries.
                    if (RemotePCMainUI.GetInstance.ObjUt.GroupUser && hostElement.GroupInfo == "-1")
                        continue;

                    try
                    {
                        // Each entry is a deep copy with its grid-row buttons collapsed, so
                        // changes to the recent row do not reach the host shown in its own group.
                        RemoteHostModel recentElement = hostElement.DeepCopyForRecentlyAccessedGroup();
                        RemotePCMainUI.GetInstance.CollapseButtonsInHostGridRow(recentElement);
                        sortedHostList.Add(recentElement);
                    }
                    catch (Exception ep)
                    {
                        // A failed copy skips only that host, and the rest of the list is still
                        // built.
                        Log.WriteLogFile(string.Format("Error in Deep copy , Error : {0}", ep));
                    }
                }
            }
            catch (Exception ep)
            {
                // An outer failure returns the copies built so far instead of throwing.
                Log.WriteLogFile(string.Format("Error in Creating deepcopy of recently accessed list, Error : {0}", ep));
            }
            return sortedHostList;
        }

        public int GetGroupDisplayCount()
        {
            // Caps the recent list at 5 hosts in the compact UI and 10 otherwise.
            if (RemotePCMainUI.GetInstance.isCompactUI)
                return 5;
            return 10;
        }
    }
}
