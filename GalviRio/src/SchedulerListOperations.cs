/*
 * Applies resource and schedule change messages, delivered as JSON, to the shared lists held by
 * RemotePCMainUI, and keeps the scheduler tree view and connection settings in step with them.
 * UpdateSchedulerEventData reads the op field and sends the same payload to an add, update or
 * delete handler. Those handlers edit ResourcesDetailsList, SchedulerDetailsList and
 * ResourceSchedulerGroupList, where each group entry joins one resource to one schedule and caches
 * names, local times and both settings objects. Handlers that change what is shown edit
 * RemoteHostModel records through the WPF dispatcher, and the delete handlers end by starting a
 * background STA thread that re-checks running scheduler connections. The public getters at the
 * end look up a group entry by resource and schedule id and turn its settings into a
 * connect-button visibility, access decisions and string arguments for the codec.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    #region ResourceScheduler CRUD Operation

    /// <summary>
    /// Apart from the singleton fields it keeps no state of its own; all data lives in
    /// RemotePCMainUI, so every handler reads and writes those shared lists directly.
    /// </summary>
    public class SchedulerListOperations
    {
        /// <summary>
        /// Singleton pattern - Thread safe
        /// </summary>
        private static object _lockObjectSchedulerOperations = new object();
        /// <summary>
        /// Created lazily on the first GetInstance read; the shown code never sets it back to null,
        /// so later reads reuse it.
        /// </summary>
        private static SchedulerListOperations instance = null;
        public static SchedulerListOperations GetInstance
        {
            get
            {
                // The outer null check skips the lock once the instance exists; the inner check,
                // made under the lock, stops a thread that waited for the lock from creating a
                // second instance after another thread has already made one.
                if (instance == null)
                {
                    lock (_lockObjectSchedulerOperations)
                    {
                        if (instance == null)
                        {
                            instance = new SchedulerListOperations();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// CRUD operations for resource and schedulers
        /// </summary>
        public void UpdateSchedulerEventData(string jsonData)
        {
            // Any exception from parsing or from a handler is caught and logged here, so a bad
            // message never reaches the caller.
            try
            {
                // Captured before any handler runs and handed to ApplySchedulerUserChanges at the
                // end, so that call receives the access state as it was before this message.
                bool isScheduleAccessEnabled = RemotePCMainUI.GetInstance.IsScheduleAccessForUserEnabled();
                var item = JsonConvert.DeserializeObject<SchedulerEvent>(jsonData);
                // The op match ignores case, so "Add_Resource" and "ADD_RESOURCE" both select the
                // add_resource branch; a message without op makes ToLower throw, and the catch
                // logs it.
                var operation = item.op.ToLower();
                switch (operation)
                {
                    case "add_resource":
                        // The same JSON is parsed again as a typed object in each branch, so one
                        // message carries both the op field and the fields of the operation at its
                        // top level.
                        var resourceAdd = JsonConvert.DeserializeObject<ResourceCUD>(jsonData);
                        AddResourceDetails(resourceAdd, jsonData);
                        Log.WriteLogFile("ADD_RESOURCE");
                        break;

                    case "update_resource":
                        var resourceUpdate = JsonConvert.DeserializeObject<ResourceCUD>(jsonData);
                        UpdateResourceDetails(resourceUpdate, jsonData);
                        Log.WriteLogFile("UPDATE_RESOURCE");
                        break;

                    case "delete_resource":
                        var resourceDelete = JsonConvert.DeserializeObject<ResourceCUD>(jsonData);
                        DeleteResourceDetails(resourceDelete.resource_unique_id);
                        Log.WriteLogFile("DELETE_RESOURCE");
                        break;

                    case "add_schedule":
                        var scheduleAdd = JsonConvert.DeserializeObject<SchedulerCUD>(jsonData);
                        // The embedded resource is merged or added first so that
                        // AddSchedulerDetails can find the parent resource by id; without it, a
                        // schedule for an unknown resource is stored but gets no group entry.
                        UpdateResourceDetailsFromScheduler(scheduleAdd.resource_info);
                        AddSchedulerDetails(scheduleAdd, jsonData);
                        Log.WriteLogFile("ADD_SCHEDULE");
                        break;

                    case "update_schedule":
                        var scheduleUpdate = JsonConvert.DeserializeObject<SchedulerCUD>(jsonData);
                        UpdateResourceDetailsFromScheduler(scheduleUpdate.resource_info);
                        // Same resource-first order as add_schedule, because an update for an
                        // unknown schedule falls back to AddSchedulerDetails, which needs the
                        // parent resource.
                        UpdateSchedulerDetails(scheduleUpdate, jsonData);
                        Log.WriteLogFile("UPDATE_SCHEDULE");
                        break;

                    case "delete_schedule":
                        var scheduleDelete = JsonConvert.DeserializeObject<SchedulerCUD>(jsonData);
                        // A delete reads only the id from the message; all linked entries are
                        // found through the stored lists.
                        DeleteSchedulerDetails(scheduleDelete.scheduler_unique_id);
                        Log.WriteLogFile("DELETE_SCHEDULE");
                        break;

                    default:
                        // Unknown ops are logged and otherwise ignored, and
                        // ApplySchedulerUserChanges still runs below.
                        Log.WriteLogFile($"SchedulerEventData - Default case : [{item.ToString()}]");
                        break;
                }
                // Runs after every op, handled or unknown, but is skipped when an exception was
                // thrown above.
                RemotePCMainUI.GetInstance.ApplySchedulerUserChanges(isScheduleAccessEnabled);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Ex @ UpdateSchedulerEventData [{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Add Resource settings
        /// </summary>
        private void AddResourceDetails(ResourceCUD resourceOpItem, string resourceSettingsJson)
        {
            // Resource settings are read from the top level of the same JSON message, not from a
            // nested object.
            var resourceSettingsDetails = JsonConvert.DeserializeObject<ResourceSettings>(resourceSettingsJson);
            ResourceDetails resource_details = new ResourceDetails()
            {
                resource_unique_id = resourceOpItem.resource_unique_id,
                resource_name = resourceOpItem.resource_name,
                schedule_unique_ids = new List<string>(),
                resource_settings = resourceSettingsDetails
            };

            // The list may not exist before the first resource arrives, so it is created on
            // demand.
            if (RemotePCMainUI.GetInstance.ResourcesDetailsList == null)
            {
                RemotePCMainUI.GetInstance.ResourcesDetailsList = new List<ResourceDetails>();
            }
            var resourceItem = RemotePCMainUI.GetInstance.ResourcesDetailsList.FirstOrDefault(x => x.resource_unique_id == resourceOpItem.resource_unique_id);
            // A second add for an id that is already stored is ignored and leaves the stored name
            // and settings unchanged; only update_resource changes them.
            if (resourceItem == null)
            {
                RemotePCMainUI.GetInstance.ResourcesDetailsList.Add(resource_details);
            }
        }

        /// <summary>
        /// Update schedular group entries on resource update
        /// </summary>
        private void UpdateResourceDetails(ResourceCUD resourceOpItem, string resourceSettingsJson)
        {
            string resource_unique_id = resourceOpItem.resource_unique_id;
            string resource_name = resourceOpItem.resource_name;
            ResourceSettings resourceSettingsDetails = JsonConvert.DeserializeObject<ResourceSettings>(resourceSettingsJson);
            bool isResourceNameSame = false;
            var filter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            // True when the search text is non-empty or the filter is not ComputerFilter.Default;
            // for example, search "" with Default gives false, and search "lab" with Default gives
            // true.
            bool isSearchFilterApplied = !(string.IsNullOrEmpty(filter.search) && filter.filter == ComputerFilter.Default);

            var resourcesColl = RemotePCMainUI.GetInstance.ResourcesDetailsList;
            ResourceDetails resourceItem = resourcesColl?.FirstOrDefault(x => x.resource_unique_id == resource_unique_id);
            // An update for an id that is not stored is dropped; unlike the schedule path, it does
            // not add the resource.
            if (resourceItem != null)
            {
                // Compared before the name is overwritten, so the flag tells the group step
                // whether the display name changed.
                isResourceNameSame = resourceItem.resource_name == resource_name;
                resourceItem.resource_name = resource_name;
                resourceItem.resource_settings = resourceSettingsDetails;

                UpdateSchedularGroupOnResourceUpdate(resourceItem, resourceSettingsDetails, isResourceNameSame, isSearchFilterApplied);
            }
        }

        private void UpdateResourceDetailsFromScheduler(ResourceInfoScheduler resource_info)
        {
            try
            {
                // A schedule message without resource_info leaves the resource list as it is.
                if (resource_info != null)
                {
                    // The deserialized resource object itself is used: it gets the settings
                    // attached here and, when the id is new, is stored directly in
                    // ResourcesDetailsList.
                    ResourceDetails resourceOpItem = resource_info.scheduleResourceInfo;
                    resourceOpItem.resource_settings = resource_info.scheduleResourceSettings;

                    string resource_unique_id = resourceOpItem.resource_unique_id;
                    string resource_name = resourceOpItem.resource_name;
                    var filter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
                    bool isSearchFilterApplied = !(string.IsNullOrEmpty(filter.search) && filter.filter == ComputerFilter.Default);

                    var resourcesColl = RemotePCMainUI.GetInstance.ResourcesDetailsList;
                    ResourceDetails resourceItem = resourcesColl?.FirstOrDefault(x => x.resource_unique_id == resource_unique_id);
                    if (resourceItem != null)
                    {
                        bool isResourceNameSame = resourceItem.resource_name == resource_name;
                        resourceItem.resource_name = resource_name;
                        resourceItem.resource_settings = resourceOpItem.resource_settings;

                        // Passes the settings just attached to the message object, which are now
                        // also the stored resource's settings.
                        UpdateSchedularGroupOnResourceUpdate(resourceItem, resourceOpItem.resource_settings, isResourceNameSame, isSearchFilterApplied);
                    }
                    else
                    {
                        if (RemotePCMainUI.GetInstance.ResourcesDetailsList == null)
                        {
                            RemotePCMainUI.GetInstance.ResourcesDetailsList = new List<ResourceDetails>();
                        }
                        // A fresh empty id list is set so that later schedule links for this
                        // resource start from empty, whatever the message carried.
                        resourceOpItem.schedule_unique_ids = new List<string>();
                        RemotePCMainUI.GetInstance.ResourcesDetailsList.Add(resourceOpItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ UpdateResourceDetailsFromcheduler [{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Update Schedular Group on Resource Scheduler update
        /// </summary>
        private void UpdateSchedularGroupOnResourceUpdate(ResourceDetails resourceOpItem, ResourceSettings resourceSettingsDetails, bool isResourceNameSame, bool isSearchFilterApplied)
        {
            // Every group entry for this resource is refreshed, one for each linked schedule;
            // ToList takes a snapshot of the matches.
            var resourceSchGroupColl = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Where(x => x.resource_unique_id == resourceOpItem.resource_unique_id).ToList();
            if (resourceSchGroupColl == null)
            {
                resourceSchGroupColl = new List<ResourceSchedulerGroup>();
            }
            foreach (var rsItem in resourceSchGroupColl)
            {
                // Name and settings are always copied into the group entry, so later lookups
                // through GetResourceSchedulerGroupItem see the new values.
                rsItem.resource_name = resourceOpItem.resource_name;
                rsItem.resource_settings = resourceSettingsDetails;

                // These are the hosts in the complete list that sit under this resource and
                // schedule pair; they get the new group name when it is recomputed.
                var listRHM = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Where(x => x.ResourceUid == resourceOpItem.resource_unique_id && x.SchedulerUid == rsItem.scheduler_unique_id).ToList();
                if (listRHM == null)
                {
                    listRHM = new List<RemoteHostModel>();
                }
                // This is the record shown in the scheduler view for the same pair, if any; its
                // properties are changed on the UI thread through the dispatcher.
                var existingGroupRecord = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.FirstOrDefault(x => x.ResourceUid == rsItem.resource_unique_id && x.SchedulerUid == rsItem.scheduler_unique_id);

                // With no filter active, a changed name is applied in place: group name and time
                // are recomputed and pushed to the hosts and the shown record. With a filter
                // active, the whole view is rebuilt after the loop instead.
                if (!isSearchFilterApplied && !isResourceNameSame)
                {
                    rsItem.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(rsItem);
                    rsItem.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(rsItem);
                    listRHM.ForEach(host => { host.CurrentGroupName = rsItem.groupname; });
                    if (existingGroupRecord != null)
                    {
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            existingGroupRecord.GroupName = rsItem.groupname;
                            existingGroupRecord.ResourceName = rsItem.resource_name;
                        });
                    }
                }
                // Button visibility is refreshed even when the name is unchanged, because a
                // settings change can switch connection_pool; it reads the group entry updated at
                // the top of the loop, so those assignments must come first.
                if (existingGroupRecord != null)
                {
                    Application.Current?.Dispatcher?.Invoke(
                        () =>
                        {
                            existingGroupRecord.ShowSchedulerConnectButton = GetSchedulerPoolVisiblity(existingGroupRecord);
                        });
                }
            }
            // Display updated data if search filter or edit is on
            if (isSearchFilterApplied && !isResourceNameSame)
            {
                // Builds a fresh collection from MapComputersToResourceSchedulerGroup and hands it
                // to RetainSchedulerScrollViewAndUpdateTreeViewList; this runs only when the name
                // changed, so a settings-only update under a filter refreshes just the buttons
                // above.
                var resGrpColl = new ObservableCollection<RemoteHostModel>(SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(true, true));
                RemotePCMainUI.GetInstance.RetainSchedulerScrollViewAndUpdateTreeViewList(resGrpColl, false);
            }
        }

        /// <summary>
        /// Delete Resource with Linked Schdulers and Schedular group entries
        /// </summary>
        private void DeleteResourceDetails(string resourceUniqueId)
        {
            // Removes, in order, the resource, its linked schedules, its group entries, its hosts
            // in the complete list and its shown records.
            var resourcesColl = RemotePCMainUI.GetInstance.ResourcesDetailsList;
            ResourceDetails resourceItem = resourcesColl?.FirstOrDefault(x => x.resource_unique_id == resourceUniqueId);
            if (resourceItem != null)
            {
                RemotePCMainUI.GetInstance.ResourcesDetailsList?.Remove(resourceItem);

                // Schedules listed on the resource are removed from SchedulerDetailsList; ids with
                // no stored schedule are skipped.
                var resourceSchList = resourceItem.schedule_unique_ids;
                if (resourceSchList != null)
                {
                    foreach (var scheduleId in resourceSchList)
                    {
                        var scheduleItem = RemotePCMainUI.GetInstance.SchedulerDetailsList?.FirstOrDefault(x => x.scheduler_unique_id == scheduleId);
                        if (scheduleItem != null)
                        {
                            RemotePCMainUI.GetInstance.SchedulerDetailsList?.Remove(scheduleItem);
                        }
                    }
                }
            }
            // This and the following clean-up steps run even when the resource was not stored, so
            // leftover group entries and hosts for the id are still removed. ToList snapshots the
            // matches, so removing from the source list inside the loop does not break the
            // enumeration.
            var relatedSchedulerGroups = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Where(x => x.resource_unique_id == resourceUniqueId).ToList();
            if (relatedSchedulerGroups == null)
            {
                relatedSchedulerGroups = new List<ResourceSchedulerGroup>();
            }
            foreach (var rsItem in relatedSchedulerGroups)
            {
                RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Remove(rsItem);
            }

            var relatedHostList = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Where(x => x.ResourceUid == resourceUniqueId).ToList();
            if (relatedHostList == null)
            {
                relatedHostList = new List<RemoteHostModel>();
            }
            foreach (var rhm in relatedHostList)
            {
                RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Remove(rhm);
                // A removed host that was selected is also taken out of the selection.
                if (rhm.IsSelected)
                {
                    RemotePCMainUI.GetInstance.RemoveFromSelectedList(rhm, true);
                }
            }

            // Matches are collected on the calling thread; removal from the shown collection and
            // UpdateUIView then run synchronously on the UI thread via Dispatcher.Invoke.
            var remoteHostObsColDataSch = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Where(x => x.ResourceUid == resourceUniqueId).ToList();
            Application.Current?.Dispatcher.Invoke(() =>
            {
                foreach (var rsGroupItem in remoteHostObsColDataSch)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Remove(rsGroupItem);
                    if (rsGroupItem.IsSelected)
                    {
                        RemotePCMainUI.GetInstance.RemoveFromSelectedList(rsGroupItem, true);
                    }
                }
                RemotePCMainUI.GetInstance.UpdateUIView();
            });
            // The connection check runs on a new thread that nothing waits for; SetApartmentState
            // is called before Start because the apartment state can only be set before a thread
            // starts.
            var thread = new Thread(() =>
            {
                RemotePCMainUI.GetInstance.VerifyRunningSchedulerConnections();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Add Schedular settings
        /// </summary>
        private void AddSchedulerDetails(SchedulerCUD schedulerOpItem, string schedulerSettingsJson)
        {
            // Only ids, name and dates are copied from the message here; the local times and
            // settings are filled in below.
            SchedulerDetails schedule_details = new SchedulerDetails()
            {
                scheduler_unique_id = schedulerOpItem.scheduler_unique_id,
                scheduler_name = schedulerOpItem.scheduler_name,
                start_date = schedulerOpItem.start_date,
                end_date = schedulerOpItem.end_date,
            };

            // Start and end times from the message are converted using the scheduler user's time
            // zone offset and this machine's time zone, and only the converted local values are
            // stored.
            var targetSchedTZOffSet = RemotePCMainUI.GetInstance.GetSchedulerUserTimeZoneOffSet();
            var localTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
            schedule_details.scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_start_time, targetSchedTZOffSet, localTimeZone);
            schedule_details.scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_end_time, targetSchedTZOffSet, localTimeZone);

            var schedulerSettingsDetails = JsonConvert.DeserializeObject<SchedulerSettings>(schedulerSettingsJson);
            schedule_details.scheduler_settings = schedulerSettingsDetails;

            // A missing list is created; otherwise an existing entry with the same id is replaced,
            // so a repeated or late add leaves one entry per id.
            if (RemotePCMainUI.GetInstance.SchedulerDetailsList == null)
            {
                RemotePCMainUI.GetInstance.SchedulerDetailsList = new List<SchedulerDetails>();
            }
            else
            {
                // Handle already existing scheduler due to delay in pubnub message (RDP-4889)
                SchedulerDetails existScheduler = RemotePCMainUI.GetInstance.SchedulerDetailsList.FirstOrDefault(x => x.scheduler_unique_id == schedule_details.scheduler_unique_id);
                if (existScheduler != null)
                {
                    RemotePCMainUI.GetInstance.SchedulerDetailsList.Remove(existScheduler);
                }
            }
            RemotePCMainUI.GetInstance.SchedulerDetailsList.Add(schedule_details);

            var resourcesColl = RemotePCMainUI.GetInstance.ResourcesDetailsList;
            // If the parent resource is not stored, the schedule stays in SchedulerDetailsList but
            // gets no link and no group entry.
            ResourceDetails parentRDItem = resourcesColl?.FirstOrDefault(x => x.resource_unique_id == schedulerOpItem.resource_unique_id);
            if (parentRDItem != null)
            {
                if (parentRDItem.schedule_unique_ids == null)
                {
                    parentRDItem.schedule_unique_ids = new List<string>();
                }

                // The Contains check keeps each schedule id once in the resource's list when the
                // same add arrives twice.
                if (!parentRDItem.schedule_unique_ids.Contains(schedule_details.scheduler_unique_id))
                {
                    parentRDItem.schedule_unique_ids.Add(schedule_details.scheduler_unique_id);
                }
                // Create resource_scheduler_group
                ResourceSchedulerGroup rs_group = new ResourceSchedulerGroup()
                {
                    resource_unique_id = parentRDItem.resource_unique_id,
                    resource_name = parentRDItem.resource_name,
                    resource_settings = parentRDItem.resource_settings,
                    scheduler_name = schedule_details.scheduler_name,
                    scheduler_unique_id = schedule_details.scheduler_unique_id,
                    start_date = schedule_details.start_date,
                    end_date = schedule_details.end_date,
                    scheduled_start_time_local = schedule_details.scheduled_start_time_local,
                    scheduled_end_time_local = schedule_details.scheduled_end_time_local,
                    scheduler_settings = schedule_details.scheduler_settings
                };
                // Group name and time are computed from the filled entry, so these calls must come
                // after the object initializer above.
                rs_group.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(rs_group);
                rs_group.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(rs_group);
                if (RemotePCMainUI.GetInstance.ResourceSchedulerGroupList == null)
                {
                    RemotePCMainUI.GetInstance.ResourceSchedulerGroupList = new List<ResourceSchedulerGroup>();
                }
                // Handle scheduler update after delete event is followed by add scheduler event
                var existingGroupItem = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList.FirstOrDefault(x => x.scheduler_unique_id == schedule_details.scheduler_unique_id && x.resource_unique_id == parentRDItem.resource_unique_id);
                // Keeps one group entry per resource and schedule pair; for example, a second add
                // for resource r1 and schedule s7 replaces the first entry instead of adding
                // another.
                if (existingGroupItem != null)
                {
                    RemotePCMainUI.GetInstance.ResourceSchedulerGroupList.Remove(existingGroupItem);
                }
                RemotePCMainUI.GetInstance.ResourceSchedulerGroupList.Add(rs_group);
            }
        }

        /// <summary>
        /// Update Schedular Group on Schedular update
        /// </summary>
        private void UpdateSchedulerDetails(SchedulerCUD schedulerOpItem, string schedulerSettingsJson)
        {
            string scheduler_unique_id = schedulerOpItem.scheduler_unique_id;
            var schedulerSettingsDetails = JsonConvert.DeserializeObject<SchedulerSettings>(schedulerSettingsJson);
            bool isSchedulerNameSame = false;
            var filter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();
            bool isSearchFilterApplied = !(string.IsNullOrEmpty(filter.search) && filter.filter == ComputerFilter.Default);

            var schedulerDetails = RemotePCMainUI.GetInstance.SchedulerDetailsList;
            SchedulerDetails schedule_details = schedulerDetails?.FirstOrDefault(x => x.scheduler_unique_id == scheduler_unique_id);
            if (schedule_details != null)
            {
                // True only when start time, end time and name all match the message; a change to
                // settings alone keeps it true, so group names are not recomputed for that case.
                isSchedulerNameSame = (schedule_details.scheduled_start_time == schedulerOpItem.scheduled_start_time && schedule_details.scheduled_end_time == schedulerOpItem.scheduled_end_time && schedule_details.scheduler_name == schedulerOpItem.scheduler_name);

                var targetSchedTZOffSet = RemotePCMainUI.GetInstance.GetSchedulerUserTimeZoneOffSet();
                var localTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
                // The stored schedule is updated in place, with times converted to local time the
                // same way as in AddSchedulerDetails.
                schedule_details.scheduler_name = schedulerOpItem.scheduler_name;
                schedule_details.start_date = schedulerOpItem.start_date;
                schedule_details.end_date = schedulerOpItem.end_date;
                schedule_details.scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_start_time, targetSchedTZOffSet, localTimeZone);
                schedule_details.scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_end_time, targetSchedTZOffSet, localTimeZone);
                schedule_details.scheduler_settings = schedulerSettingsDetails;

                UpdateSchedularGroupOnSchedulerUpdate(schedulerOpItem, schedulerSettingsDetails, isSchedulerNameSame, isSearchFilterApplied);
            }
            else
            {
                // Case: If edit comes, but corresponding add scheduler never contributed
                AddSchedulerDetails(schedulerOpItem, schedulerSettingsJson);
            }
        }

        /// <summary>
        /// Update Schedular Group on Schedular update
        /// </summary>
        private void UpdateSchedularGroupOnSchedulerUpdate(SchedulerCUD schedulerOpItem, SchedulerSettings schedulerSettingsDetails, bool isSchedulerNameSame, bool isSearchFilterApplied)
        {
            // Groups are matched by schedule id only, so every resource linked to this schedule
            // has its group entry updated.
            var resourceSchGroupColl = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Where(x => x.scheduler_unique_id == schedulerOpItem.scheduler_unique_id).ToList();
            if (resourceSchGroupColl == null)
            {
                resourceSchGroupColl = new List<ResourceSchedulerGroup>();
            }

            // The offset and local zone are read once and reused for every group in the loop.
            var schTZOffSet = RemotePCMainUI.GetInstance.GetSchedulerUserTimeZoneOffSet();
            var localTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
            foreach (var rsItem in resourceSchGroupColl)
            {
                rsItem.scheduler_name = schedulerOpItem.scheduler_name;
                rsItem.start_date = schedulerOpItem.start_date;
                rsItem.end_date = schedulerOpItem.end_date;
                // Local times are rewritten for every group even when the flag says nothing
                // changed; only the derived group name and time depend on the flag.
                rsItem.scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_start_time, schTZOffSet, localTimeZone);
                rsItem.scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(schedulerOpItem.scheduled_end_time, schTZOffSet, localTimeZone);
                rsItem.scheduler_settings = schedulerSettingsDetails;

                var listRHM = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Where(x => x.ResourceUid == rsItem.resource_unique_id && x.SchedulerUid == schedulerOpItem.scheduler_unique_id).ToList();
                if (listRHM == null)
                {
                    listRHM = new List<RemoteHostModel>();
                }
                var existingGroupRecord = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.FirstOrDefault(x => x.ResourceUid == rsItem.resource_unique_id && x.SchedulerUid == rsItem.scheduler_unique_id);

                // Same rule as the resource path: views with no filter are patched in place, and
                // filtered views are rebuilt after the loop.
                if (!isSearchFilterApplied && !isSchedulerNameSame)
                {
                    rsItem.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(rsItem);
                    rsItem.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(rsItem);
                    listRHM.ForEach(host => { host.CurrentGroupName = rsItem.groupname; });
                    if (existingGroupRecord != null)
                    {
                        // Unlike the resource path, SchedulerTime is also pushed to the shown
                        // record, since the start or end time may have changed.
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            existingGroupRecord.GroupName = rsItem.groupname;
                            existingGroupRecord.SchedulerName = rsItem.scheduler_name;
                            existingGroupRecord.SchedulerTime = rsItem.schedulertime;
                        });
                    }
                }
                // The scheduler settings in the group were replaced above, so this recomputes
                // visibility from the new schedule_connection_pool value.
                if (existingGroupRecord != null)
                {
                    Application.Current?.Dispatcher?.Invoke(
                        () =>
                        {
                            existingGroupRecord.ShowSchedulerConnectButton = GetSchedulerPoolVisiblity(existingGroupRecord);
                        });
                }
            }
            // Display updated data if search filter or edit is on
            if (isSearchFilterApplied && !isSchedulerNameSame)
            {
                var resGrpColl = new ObservableCollection<RemoteHostModel>(SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(true, true));
                RemotePCMainUI.GetInstance.RetainSchedulerScrollViewAndUpdateTreeViewList(resGrpColl, false);
            }
        }

        /// <summary>
        /// Delete Schedular with Linked Schedular group entries
        /// </summary>
        private void DeleteSchedulerDetails(string scheduler_unique_id)
        {
            // Removes the schedule and unlinks its id from every resource that lists it; the
            // clean-up steps below run whether or not the schedule was stored.
            var schedulerColl = RemotePCMainUI.GetInstance.SchedulerDetailsList;
            SchedulerDetails schedulerItem = schedulerColl?.FirstOrDefault(x => x.scheduler_unique_id == scheduler_unique_id);
            if (schedulerItem != null)
            {
                RemotePCMainUI.GetInstance.SchedulerDetailsList?.Remove(schedulerItem);
                if (RemotePCMainUI.GetInstance.ResourcesDetailsList != null)
                {
                    foreach (var resGroup in RemotePCMainUI.GetInstance.ResourcesDetailsList)
                    {
                        if (resGroup.schedule_unique_ids != null && resGroup.schedule_unique_ids.Contains(scheduler_unique_id))
                        {
                            resGroup.schedule_unique_ids.Remove(scheduler_unique_id);
                        }
                    }
                }
            }

            var relatedSchedulerGroups = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Where(x => x.scheduler_unique_id == scheduler_unique_id).ToList();
            if (relatedSchedulerGroups == null)
            {
                relatedSchedulerGroups = new List<ResourceSchedulerGroup>();
            }
            foreach (var item in relatedSchedulerGroups)
            {
                RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.Remove(item);
            }

            // Hosts under this schedule are removed for every resource, because the filter uses
            // SchedulerUid only, and selected ones are deselected.
            var relatedHostList = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Where(x => x.SchedulerUid == scheduler_unique_id).ToList();
            if (relatedHostList == null)
            {
                relatedHostList = new List<RemoteHostModel>();
            }
            foreach (var rhm in relatedHostList)
            {
                RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Remove(rhm);
                if (rhm.IsSelected)
                {
                    RemotePCMainUI.GetInstance.RemoveFromSelectedList(rhm, true);
                }
            }

            var remoteHostObsColDataSch = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Where(x => x.SchedulerUid == scheduler_unique_id).ToList();
            // Removal from the shown collection and UpdateUIView finish synchronously on the
            // dispatcher before the connection-check thread starts below.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                foreach (var rsGroupItem in remoteHostObsColDataSch)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Remove(rsGroupItem);
                    if (rsGroupItem.IsSelected)
                    {
                        RemotePCMainUI.GetInstance.RemoveFromSelectedList(rsGroupItem, true);
                    }
                }
                RemotePCMainUI.GetInstance.UpdateUIView();
            });
            // This is the same background check as after a resource delete; it is started and not
            // awaited.
            var thread = new Thread(() =>
            {
                RemotePCMainUI.GetInstance.VerifyRunningSchedulerConnections();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Return Visible connect buttion based on resource group settings
        /// </summary>
        public Visibility GetSchedulerPoolVisiblity(RemoteHostModel groupItem)
        {
            // Returns Visible only when both the resource's connection_pool and the schedule's
            // schedule_connection_pool are true; a missing group entry, a null settings object or
            // a false flag gives Collapsed. For example, true with null gives Collapsed.
            ResourceSchedulerGroup matchingItem = GetResourceSchedulerGroupItem(groupItem.ResourceUid, groupItem.SchedulerUid);
            if (matchingItem != null)
            {
                if (matchingItem.resource_settings?.connection_pool ?? false)
                {
                    if (matchingItem.scheduler_settings?.schedule_connection_pool ?? false)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Connect allow loggedin user
        /// </summary>
        public bool AllowAccessLoggedInUser(RemoteHostModel hostItem)
        {
            // Denies only when the resource has exclusive_access true and the schedule has
            // concurent_access exactly false; a null scheduler_settings makes that comparison
            // false, so access is allowed. For example, exclusive true with concurrent true gives
            // true, and exclusive true with concurrent false gives false.
            ResourceSchedulerGroup matchingItem = GetResourceSchedulerGroupItem(hostItem.ResourceUid, hostItem.SchedulerUid);
            if (matchingItem != null)
            {
                if (matchingItem.resource_settings?.exclusive_access ?? false)
                {
                    if (matchingItem.scheduler_settings?.concurent_access == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Connect allow loggedin user and TIMEOUT
        /// </summary>
        public bool GetAllowAccessLoggedInUserTimeout(RemoteHostModel hostItem, ref int timeOut)
        {
            // Starts as allowed and leaves timeOut at the caller's value unless the exclusive,
            // non-concurrent case applies.
            bool isAllowedToConnect = true;
            ResourceSchedulerGroup matchingItem = GetResourceSchedulerGroupItem(hostItem.ResourceUid, hostItem.SchedulerUid);
            if (matchingItem != null)
            {
                if (matchingItem.resource_settings?.exclusive_access ?? false)
                {
                    if (matchingItem.scheduler_settings?.concurent_access == false)
                    {
                        // In that case allow_access_loggedin_user decides: true keeps access
                        // allowed and sets timeOut from allow_access_loggedin_user_timeout_minutes
                        // (for example 15), and false denies. Settings are non-null here, because
                        // the ?. comparison above is false for null.
                        if (matchingItem.scheduler_settings?.allow_access_loggedin_user ?? false)
                        {
                            timeOut = matchingItem.scheduler_settings.allow_access_loggedin_user_timeout_minutes;
                        }
                        else
                        {
                            isAllowedToConnect = false;
                        }
                    }
                }
            }

            return isAllowedToConnect;
        }

        /// <summary>
        /// Connect logout ondisconnect
        /// </summary>
        public void GetSchedulerDetailsForCodecMsgTo(RemoteHostModel codecHostItem, ref string schedulerLogoutUserOnDisconnectTimeout, ref string schedulerLockScreenUserLogoutTimeout)
        {
            // Both outputs default to "-1" and keep it unless the exclusive, non-concurrent case
            // applies and the matching flag is on.
            schedulerLogoutUserOnDisconnectTimeout = "-1";
            schedulerLockScreenUserLogoutTimeout = "-1";
            ResourceSchedulerGroup matchingItem = GetResourceSchedulerGroupItem(codecHostItem.ResourceUid, codecHostItem.SchedulerUid);
            if (matchingItem != null)
            {
                if (matchingItem.resource_settings?.exclusive_access ?? false)
                {
                    if (matchingItem.scheduler_settings?.concurent_access == false)
                    {
                        // scheduler_settings is non-null here, since a null value would have made
                        // the ?. comparison above false. For example, logout_user_ondisconnect
                        // true with 10 minutes gives "10", while lock_screen_user_logout false
                        // leaves "-1".
                        if (matchingItem.scheduler_settings.logout_user_ondisconnect)
                        {
                            schedulerLogoutUserOnDisconnectTimeout = matchingItem.scheduler_settings.logout_user_ondisconnect_timeout_minutes.ToString();
                        }
                        if (matchingItem.scheduler_settings.lock_screen_user_logout)
                        {
                            schedulerLockScreenUserLogoutTimeout = matchingItem.scheduler_settings.lock_screen_user_logout_timeout_minutes.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update enableschedulerbhsbri parameter
        /// </summary>
        public void GetSchedulerDetailsForCodecCmdArgs(RemoteHostModel codecHostItem, string policyUniqueId, ref string enableSchedulerBHSBRI, ref string schedulerStartTime, ref string schedulerEndTime, ref string sessionDisconnectOnSchedulerEnd, ref string notifyUserBeforeSchedulerSessionEnd)
        {
            // These three outputs are reset on every call, while schedulerStartTime and
            // schedulerEndTime keep the caller's values when no group entry matches.
            enableSchedulerBHSBRI = "-1";
            sessionDisconnectOnSchedulerEnd = "0";
            notifyUserBeforeSchedulerSessionEnd = "0";

            ResourceSchedulerGroup matchingItem = GetResourceSchedulerGroupItem(codecHostItem.ResourceUid, codecHostItem.SchedulerUid);
            if (matchingItem != null)
            {
                schedulerStartTime = matchingItem.scheduled_start_time_local;
                schedulerEndTime = matchingItem.scheduled_end_time_local;

                // The BHSBRI flag is set only when no policy id is given; with a policy id it
                // stays "-1". Otherwise, in the exclusive, non-concurrent case, it becomes "1" or
                // "0" from bhs_bri_insession.
                if (string.IsNullOrEmpty(policyUniqueId))
                {
                    if (matchingItem.resource_settings?.exclusive_access ?? false)
                    {
                        if (matchingItem.scheduler_settings?.concurent_access == false)
                        {
                            enableSchedulerBHSBRI = matchingItem.scheduler_settings.bhs_bri_insession ? "1" : "0";
                        }
                    }
                }

                // Enforce for schedule time
                if (matchingItem.scheduler_settings != null)
                {
                    // Any matched group that has scheduler settings turns on disconnect at
                    // schedule end, whatever the exclusive access and policy id; the notify value
                    // is the minute count as a string, so 5 gives "5".
                    sessionDisconnectOnSchedulerEnd = "1";
                    notifyUserBeforeSchedulerSessionEnd = matchingItem.scheduler_settings.notify_user_before_session_end_minutes.ToString();
                }
            }
        }

        /// <summary>
        /// Get resource_scheduler_group item for particular Resource and Scheduler UIDs
        /// </summary>
        public ResourceSchedulerGroup GetResourceSchedulerGroupItem(string resource_unique_id, string scheduler_unique_id)
        {
            // Needs an exact match on both ids; returns null when the list is missing or no entry
            // has the pair, and the first entry if several do.
            var resourceSchList = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList;
            return resourceSchList?.FirstOrDefault(x => x.resource_unique_id == resource_unique_id && x.scheduler_unique_id == scheduler_unique_id);
        }

        /// <summary>
        /// Get resource_scheduler_group item for ResourceSchedulerGroup UIDs
        /// Used while resource update case
        /// </summary>
        public ResourceSchedulerGroup GetResourceSchedulerGroupItem(string resource_scheduler_unique_id)
        {
            var resourceSchList = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList;
            // Matches a combined key built from the resource id, an underscore and the schedule
            // id; for example, resource "r1" and schedule "s7" match "r1_s7". The key is rebuilt
            // for each entry on every call.
            return resourceSchList?.FirstOrDefault(x => x.resource_unique_id+"_"+x.scheduler_unique_id == resource_scheduler_unique_id);
        }

    }

    #endregion
}
