/*
 * Builds the scheduler tree: one group node per resource/scheduler pair, each holding its matching
 * hosts after the current search and filter, ordered by group index, with earlier expansion and
 * selection optionally restored. Both public mapping entry points feed MapComputersWithGroup,
 * which runs under a static lock. It indexes groups by the pair key, buckets hosts under those
 * keys, builds non-empty group nodes, then restores state and sorts. The class also converts
 * "HH:mm" times between a UTC offset and a local zone, and finds the machine's zone through the
 * Win32 time-zone call. Plain data classes for expansion and selection snapshots and for
 * removed-host messages follow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalviRio;
using System.Globalization;
using GalviRio.Listing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace GalviRio
{
    public class SchedulerMappingElements
    {
        #region "Using GetTimeZoneInformation to get the current timezone"


        /// <summary>
        /// Mirrors the native time-zone structure field for field. Sequential Unicode layout and
        /// the fixed 32-character name buffers let the marshaller copy it directly from the native
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            /// <summary>
            /// Offset in minutes between the zone and UTC, as filled in by the native call.
            /// </summary>
            public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        /// <summary>
        /// Eight 16-bit fields in native order; the field order must not change or the marshalled
        /// values shift.
        /// </summary>
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }

        /// <summary>
        /// Fills the structure for the zone currently configured on the machine; GetCurrentTimeZone
        /// uses only the two names it returns.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);
        #endregion

        #region "Singleton Pattern"

        /// <summary>
        /// The constructor is public, so `new` creates instances separate from the shared one
        /// returned by GetInstance.
        /// </summary>
        public SchedulerMappingElements() { }

        /// <summary>
        /// Static lock guarding only the first creation of the shared instance.
        /// </summary>
        private static object _lockObjectSchMappingElements = new object();
        private static SchedulerMappingElements instance = null;

        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check stops a
        /// second thread that waited on the lock from creating another instance.
        /// </summary>
        public static SchedulerMappingElements GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectSchMappingElements)
                    {
                        if (instance == null)
                        {
                            instance = new SchedulerMappingElements();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        #region "Data sources and syncing related"

        /// <summary>
        /// Uses the full group list and host list held by the main UI. On any exception it logs and
        /// returns an empty list, so callers get a list rather than an exception.
        /// </summary>
        public List<RemoteHostModel> MapComputersToResourceSchedulerGroup(bool isRetainExpandedGroups = false, bool isRetainSelectedItems = false)
        {
            try
            {
                List<RemoteHostModel> listResult = MapComputersWithGroup(RemotePCMainUI.GetInstance.ResourceSchedulerGroupList, RemotePCMainUI.GetInstance.CompleteHostListScheduler, isRetainExpandedGroups, isRetainSelectedItems);
                return listResult;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E SchedulerMappingElements @ MapComputersToResourceSchedulerGroup : " + ex.ToString());
            }
            return new List<RemoteHostModel>();
        }

        /// <summary>
        /// Static, so all instances share it. Overlapping refreshes therefore run one at a time,
        /// since each one rewrites host CurrentGroupName values and the selection.
        /// </summary>
        private readonly static object _hostsToGroupsSchMappinglockObject = new object();
        /// <summary>
        /// Step order matters: the dictionary decides which keys exist, hosts are bucketed only
        /// under those keys, groups are built only from buckets, and retention runs last, after the
        /// group nodes exist.
        /// </summary>
        private List<RemoteHostModel> MapComputersWithGroup(List<ResourceSchedulerGroup> resourceSchedulerGroups, List<RemoteHostModel> schCompleteList, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            lock (_hostsToGroupsSchMappinglockObject)
            {
                // Read once, so every host in this pass is judged against the same search text and
                // filter.
                var searchFilter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();

                // Building the groupname and object for search
                var resourceSchedulerDic = GetSchedulerResourceGroupDictionary(resourceSchedulerGroups);

                // Mapping the congregated host to groups
                var groupToHosts = MapHostComputersWithSchedulerDetails(resourceSchedulerDic, schCompleteList, searchFilter);

                // Populating and sorting the groups to the list
                var result = AssignComputerstoRespectiveGroups(resourceSchedulerDic, groupToHosts, searchFilter);

                // Add validations to retain scenarios etc
                ProcessSchedulerResult(ref result, isRetainExpandedGroups, isRetainSelectedItems);

                return result;
            }
        }

        /// <summary>
        /// The incremental path uses the lists passed in and never restores expansion or selection,
        /// because both retain flags are passed as false.
        /// </summary>
        public List<RemoteHostModel> MapIncrementalComputersToResourceSchedulerGroup(List<ResourceSchedulerGroup> resourceSchedulerDetailsIncremental, List<RemoteHostModel> schCompleteIncList)
        {
            try
            {
                List<RemoteHostModel> listResult = MapComputersWithGroup(resourceSchedulerDetailsIncremental, schCompleteIncList, false, false);
                return listResult;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E SchedulerMappingElements @ MapIncrementalComputersToResourceSchedulerGroup : " + ex.ToString());
            }
            return new List<RemoteHostModel>();
        }

        /// <summary>
        /// HostListCount is the child count in the form " (n)"; three children give " (3)".
        /// ResourceSchedulerUid joins the two ids with "_", the same form as the dictionary key in
        /// GetSchedulerResourceGroupDictionary.
        /// </summary>
        public RemoteHostModel PopulateGroupFromSchedulerDetails(ResourceSchedulerGroup groupIdItem, ObservableCollection<RemoteHostModel> children)
        {
            RemoteHostModel iGroup = new RemoteHostModel(true)
            {
                GroupName = groupIdItem.groupname,
                Children = children,
                CurrentGroupName = groupIdItem.groupname,
                IsGroup = true,
                groupIndex = groupIdItem.index,
                HostListCount = $" ({children.Count})",

                ResourceUid = groupIdItem.resource_unique_id, // rs
                SchedulerUid = groupIdItem.scheduler_unique_id, // rs
                IsSchedulerItem = true,
                ResourceSchedulerUid = groupIdItem.resource_unique_id + "_" + groupIdItem.scheduler_unique_id,
                ResourceName = groupIdItem.resource_name,
                SchedulerName = groupIdItem.scheduler_name,
                SchedulerTime = groupIdItem.schedulertime // rs
            };

            // Connect-button visibility is computed from the node's scheduler fields, so it must
            // run after the initializer has set them.
            iGroup.ShowSchedulerConnectButton = SchedulerListOperations.GetInstance.GetSchedulerPoolVisiblity(iGroup);
            // The pool count and the enable flag come from the same filtered set of children, so
            // they always agree.
            GetAvailableHostPoolCount(children.ToList(), out string hostListCount, out bool isEnablePool);
            iGroup.PoolHostListCount = hostListCount;
            iGroup.IsPoolConnectEnabled = isEnablePool;

            return iGroup;
        }

        /// <summary>
        /// For example, resource "R1", scheduler "S1", 09:00 and 10:30 give "R1 | S1 | 09:00 -
        /// 10:30".
        /// </summary>
        public string GetSchedulerGroupName(ResourceSchedulerGroup rsItem)
        {
            return rsItem.resource_name + " | " + rsItem.scheduler_name + " | " + rsItem.scheduled_start_time_local + " - " + rsItem.scheduled_end_time_local;
        }

        public string GetSchedulerTime(ResourceSchedulerGroup rsItem)
        {
            return rsItem.scheduled_start_time_local + " - " + rsItem.scheduled_end_time_local;
        }

        #endregion

        #region "Local time conversion"

        /// <summary>
        /// A child counts only if its status is Available and its OS and version pass the scheduler
        /// support check. Five children with two such hosts give "2" and true; none give "0" and
        /// false.
        /// </summary>
        public void GetAvailableHostPoolCount(List<RemoteHostModel> childrens, out string poolHostsCount, out bool isEnablePool)
        {
            var availablePools = childrens.Where(x => x.HostStatus == (int)RemoteHostStatus.Available && RemotePCMainUI.GetInstance.VersionCheckForSchedulerHostSupport(x.HostOS, x.iHostVersion)).ToList();
            poolHostsCount = string.Format("{0}", availablePools.Count);
            isEnablePool = availablePools.Count > 0;
        }

        /// <summary>
        /// Returns the input unchanged when the offset is null or empty, or when conversion throws,
        /// for example on text that is not "HH:mm".
        /// </summary>
        public string GetLocalSchedulerTime(string userSelectedTime, string timeZoneOffSet, TimeZoneInfo localTimeZone)
        {
            string result = userSelectedTime;
            try
            {
                if (!string.IsNullOrEmpty(timeZoneOffSet))
                {
                    result = ConvertOffsetTimeToLocal(userSelectedTime, timeZoneOffSet, localTimeZone);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E SchedulerMappingElements @ GetLocalSchedulerTime : " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Example: "09:30" at "+05:30" is today 09:30+05:30, which is 04:00 UTC. In a UTC+01:00
        /// zone that becomes "05:00". Today's date is used, so today's daylight-saving rule
        /// applies.
        /// </summary>
        public string ConvertOffsetTimeToLocal(string time24hr, string offset, TimeZoneInfo localTimeZone)
        {
            DateTime timeIn24Hr = DateTime.ParseExact(time24hr, "HH:mm", CultureInfo.InvariantCulture);

            // Kind is set to Unspecified because a DateTimeOffset built from a Local-kind DateTime
            // must carry the machine's own offset. Unspecified accepts any offset.
            DateTime dateTime = DateTime.SpecifyKind(DateTime.Today.Add(timeIn24Hr.TimeOfDay), DateTimeKind.Unspecified);
            // A leading '+' is stripped before parsing, while a leading '-' is kept so "-04:00"
            // becomes a negative four-hour span.
            TimeSpan offsetTimeSpan = TimeSpan.Parse(offset.StartsWith("+") ? offset.TrimStart('+') : offset);

            var offsetTime = new DateTimeOffset(dateTime, offsetTimeSpan);
            DateTimeOffset utcTime = offsetTime.ToUniversalTime();// converted  to utc

            //convert utc time to user time zone
            DateTimeOffset targetTime;
            // A null zone, which GetCurrentTimeZone returns after an exception, falls back to the
            // machine's local zone.
            if (localTimeZone != null)
            {
                targetTime = TimeZoneInfo.ConvertTime(utcTime, localTimeZone);
            }
            else
            {
                targetTime = utcTime.ToLocalTime();
            }

            return targetTime.ToString("HH:mm");
        }

        /// <summary>
        /// Inverse of ConvertOffsetTimeToLocal: "05:00" in a UTC+01:00 zone is 04:00 UTC, shown at
        /// "+05:30" as "09:30". The date is today's, built from DateTime.Now.
        /// </summary>
        public string ConvertLocalTimeToOffset(string localTimeStr, string offset, TimeZoneInfo localTimeZone)
        {
            DateTime localTime = DateTime.ParseExact(localTimeStr, "HH:mm", CultureInfo.InvariantCulture);

            // Get the current DateTime in UTC
            DateTimeOffset utcTime = TimeZoneInfo.ConvertTimeToUtc(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, localTime.Hour, localTime.Minute, 0), localTimeZone);

            // Parse the offset
            TimeSpan offsetTimeSpan = TimeSpan.Parse(offset.StartsWith("+") ? offset.TrimStart('+') : offset);

            // Create a DateTimeOffset for the specified offset
            DateTimeOffset offsetTime = new DateTimeOffset(utcTime.Ticks, TimeSpan.Zero).ToOffset(offsetTimeSpan);

            // Return the time in HH:mm format
            return offsetTime.ToString("HH:mm");
        }

        /// <summary>
        /// Takes the first system zone whose standard or daylight name equals the native name. It
        /// falls back to the machine's local zone if none matches, and returns null if anything
        /// throws.
        /// </summary>
        public TimeZoneInfo GetCurrentTimeZone()
        {
            try
            {
                //get the current timezone
                TIME_ZONE_INFORMATION timeZoneInfo;
                GetTimeZoneInformation(out timeZoneInfo);

                // get the corresponding timezone information
                foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
                {
                    if (tz.StandardName == timeZoneInfo.StandardName || tz.DaylightName == timeZoneInfo.DaylightName)
                    {
                        return tz;
                    }
                }
                return TimeZoneInfo.Local;
            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion

        #region "Private"

        private Dictionary<string, ResourceSchedulerGroup> GetSchedulerResourceGroupDictionary(List<ResourceSchedulerGroup> resourceSchedulerGroupList)
        {
            // Pairs are keyed as resource id + "_" + scheduler id. Duplicates keep the last item
            // in list order: two entries with the same pair at positions 1 and 4 leave the one at
            // 4. A null list yields an empty dictionary.
            return resourceSchedulerGroupList?.GroupBy(item => item.resource_unique_id + "_" + item.scheduler_unique_id)
                                              .ToDictionary(
                                                   group => group.Key,
                                                   group => group.Last()
                                               ) ?? new Dictionary<string, ResourceSchedulerGroup>();
        }

        /// <summary>
        /// Hosts whose pair key has no group are skipped. The result holds one list per key that
        /// got at least one host, in the order of the input host list.
        /// </summary>
        private Dictionary<string, List<RemoteHostModel>> MapHostComputersWithSchedulerDetails(Dictionary<string, ResourceSchedulerGroup> resourceSchedulerDic, List<RemoteHostModel> schCompleteList, SearchFilter searchFilter)
        {
            Dictionary<string, List<RemoteHostModel>> groupToSchHosts = new Dictionary<string, List<RemoteHostModel>>();
            if (schCompleteList != null)
            {
                var isSearchEmpty = string.IsNullOrEmpty(searchFilter.search);
                var isFilterEqualsDefault = searchFilter.filter == ComputerFilter.Default;

                // With no search text and the default filter, every keyed host is taken without
                // calling the filter.
                if (isSearchEmpty && isFilterEqualsDefault)
                {
                    foreach (var sH in schCompleteList)
                    {
                        // Creating a unique key combining sH.ResourceUid and sH.SchedulerUid
                        string key = sH.ResourceUid + "_" + sH.SchedulerUid;

                        if (resourceSchedulerDic.TryGetValue(key, out var rSvalue))
                        {
                            sH.CurrentGroupName = rSvalue.groupname;

                            if (!groupToSchHosts.ContainsKey(key))
                            {
                                groupToSchHosts[key] = new List<RemoteHostModel>();
                            }

                            groupToSchHosts[key].Add(sH);
                        }
                    }
                }
                else
                {
                    string txtSearch = searchFilter.search;
                    int fType = (int)searchFilter.filter;
                    foreach (var sH in schCompleteList)
                    {
                        // Creating a unique key combining sH.ResourceUid and sH.SchedulerUid
                        string key = sH.ResourceUid + "_" + sH.SchedulerUid;

                        if (resourceSchedulerDic.TryGetValue(key, out var rSvalue))
                        {
                            // The group name is written before the filter check, so a host that
                            // then fails the filter still has its CurrentGroupName updated.
                            sH.CurrentGroupName = rSvalue.groupname;

                            if (MappingElements.GetInstance.SearchAndTypeFilter(sH, txtSearch, fType))
                            {
                                if (!groupToSchHosts.ContainsKey(key))
                                {
                                    groupToSchHosts[key] = new List<RemoteHostModel>();
                                }

                                groupToSchHosts[key].Add(sH);
                            }
                        }
                    }
                }
            }
            return groupToSchHosts;
        }

        /// <summary>
        /// Walks groups in dictionary order and sorts each group's hosts. A group with no hosts
        /// left after filtering gets no node, so the result never contains empty groups.
        /// </summary>
        private List<RemoteHostModel> AssignComputerstoRespectiveGroups(Dictionary<string, ResourceSchedulerGroup> resourceSchedulerDic, Dictionary<string, List<RemoteHostModel>> groupToHosts, SearchFilter searchFilter)
        {
            List<RemoteHostModel> result = new List<RemoteHostModel>();
            foreach (var rspair in resourceSchedulerDic)
            {
                ObservableCollection<RemoteHostModel> obsHosts = new ObservableCollection<RemoteHostModel>();
                groupToHosts.TryGetValue(rspair.Key, out var groupHosts); // Only Valid Group Matched
                if (groupHosts != null)
                {
                    obsHosts = new ObservableCollection<RemoteHostModel>(MappingElements.GetInstance.GetSortMachincesList(groupHosts));
                }


                if (obsHosts.Any())
                {
                    RemoteHostModel gItem = PopulateGroupFromSchedulerDetails(rspair.Value, obsHosts);
                    result.Add(gItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Retention runs on the unsorted list. The list is then replaced by a copy ordered by
        /// groupIndex, which is why it is passed by ref; OrderBy is stable, so equal indexes keep
        /// dictionary order.
        /// </summary>
        private void ProcessSchedulerResult(ref List<RemoteHostModel> result, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            AddSchedulerRetainValidations(ref result, isRetainExpandedGroups, isRetainSelectedItems);
            result = result.OrderBy(x => x.groupIndex).ToList();
        }

        /// <summary>
        /// Both snapshots are taken from the UI's current state before it is changed here. Tuple
        /// keys compare by value. They are unique because each node came from a distinct dictionary
        /// key built from the same two ids.
        /// </summary>
        private void AddSchedulerRetainValidations(ref List<RemoteHostModel> result, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            HashSet<SchedulerExpandedGroupClass> expandedGroups = FetchExistingExpandedSchedulerGroups(isRetainExpandedGroups);
            HashSet<SchedulerSelectedItemClass> selectedItemsSet = FetchExistingSchedulerSelectedItemsSet(isRetainSelectedItems);

            if(expandedGroups != null || selectedItemsSet != null)
            {
                // Create a dictionary for quick lookup in expandRestorationHash
                var resourceSchedulerIDToGroup = result.ToDictionary(item => new Tuple<string, string>(item.ResourceUid, item.SchedulerUid), item => item);

                if (expandedGroups != null)
                {
                    ExpandSchedulerGroups(expandedGroups, resourceSchedulerIDToGroup);
                }

                if (selectedItemsSet != null)
                {
                    SelectSchedulerItems(selectedItemsSet, resourceSchedulerIDToGroup, result);
                }
            }           
        }

        /// <summary>
        /// Snapshot of the scheduler groups currently shown as expanded. Returns null when
        /// retention is off or the displayed collection is null.
        /// </summary>
        private HashSet<SchedulerExpandedGroupClass> FetchExistingExpandedSchedulerGroups(bool isRetainExpandedGroups)
        {
            if (isRetainExpandedGroups)
            {
                var expandedGroups = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Where(x => x.IsGroupExpanded)
                    .Select(x => new SchedulerExpandedGroupClass
                    {
                        scheduler_uid = x.SchedulerUid,
                        resource_uid = x.ResourceUid
                    });

                if (expandedGroups != null)
                {
                    return new HashSet<SchedulerExpandedGroupClass>(expandedGroups);
                }
            }
            return null;
        }

        private HashSet<SchedulerSelectedItemClass> FetchExistingSchedulerSelectedItemsSet(bool isRetainSelectedItems)
        {
            if (isRetainSelectedItems)
            {
                // Captured before SelectSchedulerItems clears the live selection; without this
                // copy there would be nothing left to restore.
                var selectedItems = RemotePCMainUI.GetInstance.GetSelectedItems()?.Select(x => new SchedulerSelectedItemClass
                {
                    MachineID = x.MachineID,
                    UserTopic = x.UserName,
                    CurrentGroupName = x.CurrentGroupName,
                    group_info = x.GroupInfo,
                    IsGroup = x.IsGroup,
                    scheduler_uid = x.SchedulerUid,
                    resource_uid = x.ResourceUid
                });

                if (selectedItems != null)
                {
                    return new HashSet<SchedulerSelectedItemClass>(selectedItems);
                }

            }
            return null;
        }

        /// <summary>
        /// Expanded ids with no group in the new result are ignored, so a group that has
        /// disappeared is simply not expanded.
        /// </summary>
        private void ExpandSchedulerGroups(HashSet<SchedulerExpandedGroupClass> expandedGroups, Dictionary<Tuple<string, string>, RemoteHostModel> resourceSchedulerIDToGroup)
        {
            foreach (var expandedGroup in expandedGroups)
            {
                Tuple<string, string> combinedKey = new Tuple<string, string>(expandedGroup.resource_uid, expandedGroup.scheduler_uid);
                if (resourceSchedulerIDToGroup.TryGetValue(combinedKey, out RemoteHostModel group))
                {
                    group.IsGroupExpanded = true;
                }
            }
        }

        private void SelectSchedulerItems(HashSet<SchedulerSelectedItemClass> selectedItemsSet, Dictionary<Tuple<string, string>, RemoteHostModel> resourceSchedulerIDToGroup, List<RemoteHostModel> result)
        {
            // The existing selection is cleared first, so only items found in the new result end
            // up selected.
            RemotePCMainUI.GetInstance.RemoveAllselectedHostItemsDuringMapping(true);
            foreach (var selectedItem in selectedItemsSet)
            {
                if (selectedItem.IsGroup)
                {
                    Tuple<string, string> combinedKey = new Tuple<string, string>(selectedItem.resource_uid, selectedItem.scheduler_uid);
                    if (resourceSchedulerIDToGroup.TryGetValue(combinedKey, out RemoteHostModel group))
                    {
                        RemotePCMainUI.GetInstance.AssignToSelectedList(group);
                    }
                }
                else
                {
                    // Each group's own hosts are searched, so a host is found only where the new
                    // result shows it.
                    foreach (var item in result)
                    {
                        RemoteHostModel child = item.Children?.FirstOrDefault(
                                x => x.MachineID == selectedItem.MachineID &&
                                ((!RemotePCMainUI.GetInstance.ObjUt.User) || x.UserName == selectedItem.UserTopic) &&
                                x.ResourceUid == selectedItem.resource_uid && x.SchedulerUid == selectedItem.scheduler_uid);

                        if (child != null)
                        {
                            RemotePCMainUI.GetInstance.AssignToSelectedList(child);
                        }
                    }
                }
            }
            // When the restored selection is exactly one item, its row buttons are populated for
            // that item.
            if (RemotePCMainUI.GetInstance.GetSelectedItemsCount() == 1)
            {
                RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(RemotePCMainUI.GetInstance.GetFirstSelectedItem(), true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of one expanded group's ids. No Equals override exists, so a HashSet of these
    /// compares by reference and keeps entries with equal fields.
    /// </summary>
    public class SchedulerExpandedGroupClass
    {
        public string resource_uid;
        public string scheduler_uid;
    }

    /// <summary>
    /// Snapshot of one selected row. UserTopic holds the row's UserName, and IsGroup decides
    /// whether it is restored by group ids or by host match.
    /// </summary>
    public class SchedulerSelectedItemClass
    {
        public string MachineID;
        public string UserTopic;
        public string CurrentGroupName;
        public string group_info;
        public bool IsGroup;
        public string resource_uid;
        public string scheduler_uid;
    }

    /// <summary>
    /// Inner details of a host-removed message; snake_case property names with no attributes or
    /// logic.
    /// </summary>
    public class HostRemoveDetails
    {
        public string machine_id { get; set; }
        public string machine_owner { get; set; }
        public string viewer_type { get; set; }
        public string viewer_name { get; set; }
        public string viewer_hostdesc { get; set; }
    }
    /// <summary>
    /// Outer host-removed message: a message type string plus one HostRemoveDetails.
    /// </summary>
    public class HostRemovedClass
    {
        public string message_type { get; set; }
        public HostRemoveDetails details { get; set; }
    }
    /// <summary>
    /// One removed host inside a MachineRemoved message, carrying its group, viewer and proxy
    /// fields.
    /// </summary>
    public class RemovedHostDetail
    {
        public string group_info { get; set; }
        public string viewer_type { get; set; }
        public string viewer_hostdesc { get; set; }
        public string viewer_name { get; set; }
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }
    }
    /// <summary>
    /// Message listing several removed hosts together with a type string.
    /// </summary>
    public class MachineRemoved
    {
        public List<RemovedHostDetail> host_details { get; set; }
        public string type { get; set; }
    }
}
