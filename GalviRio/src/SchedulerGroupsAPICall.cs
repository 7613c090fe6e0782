/*
 * Fetches the user's scheduled-access resources and schedules from the broker and publishes them
 * on RemotePCMainUI. The fetch method makes up to five GET attempts while the user stays logged
 * in. It deserializes the first successful non-empty response and passes it to the processing
 * step. That step replaces the resource and scheduler lists, records the account time-zone offset,
 * converts each schedule's start and end to device-local strings, and then builds the pairing
 * list. The pairing joins each resource to every schedule it references by unique id, producing
 * one numbered ResourceSchedulerGroup per match.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviRio
{
    public class SchedulerGroupsAPICall
    {
        public void GetScheduleAccessGroupListFromBroker(bool isFromInternetFluctuation)
        {
            Log.WriteLogFile("GetScheduleAccessGroupListFromBroker Start");
            // Counts attempts; failing requests repeat with no delay, so five consecutive failures
            // mean tries 0 through 4 and then the loop ends.
            int noOfTries = 0;
            try
            {
                while (noOfTries < 5)
                {
                    // Re-checked on every attempt, so a logout between retries stops further
                    // requests.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                    {
                        Log.WriteLogFile("GetScheduleAccessGroupListFromBroker User is Logged Out");
                        break;
                    }
                    string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string viewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string topic = ConfigurationIniFile.GetInstance.Read(strUsername, "AT");
                    // The proxy topic is read from the AT section under a key equal to the
                    // logged-in username, and the product code suffix is appended last.
                    string postParameter = "token=" + viewerAT + "&proxy_topic=" + topic + "&include_settings=1" + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    bool isSuccess = false;
                    string response = string.Empty;
                    string responseStatus = string.Empty;
                    using (WEBAPI objWINAPICall = new WEBAPI(12000))
                    {
                        isSuccess = objWINAPICall.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ScheduleAccess), postParameter, ref response, ref responseStatus, RemotePCMainUI.SubscribeBy.GroupAPI);
                    }
                    if (isSuccess)
                    {
                        Log.WriteLogFile("Schedule Access Groups Success");
                        // A successful but empty response ends the loop without touching the
                        // existing lists on RemotePCMainUI.
                        if (string.IsNullOrEmpty(response))
                        {
                            break;
                        }
                        SchedulerResourceResponse scheduleAccessGroupsDetailsJsonObject = JsonConvert.DeserializeObject<SchedulerResourceResponse>(response);
                        ProcessScheduleAccessGroupsDetailsJson(scheduleAccessGroupsDetailsJsonObject);
                        // Success always ends the loop, even when the processing step ignores the
                        // response because its status is not "OK".
                        break;
                    }
                    else
                    {
                        Log.WriteLogFile("GetScheduleAccessGroupListFromBroker Failed : " + responseStatus);
                    }
                    noOfTries++;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON deserialization error, abandons all remaining
                // attempts rather than retrying.
                Log.WriteLogFile("Exception @ GetScheduleAccessGroupListFromBroker [" + ex.ToString() + "]");
            }
            Log.WriteLogFile("GetScheduleAccessGroupListFromBroker End");
        }

        private void ProcessScheduleAccessGroupsDetailsJson(SchedulerResourceResponse scheduleAccessGroupsDetailsJsonObject)
        {
            // Requires the status to be exactly "OK"; a null object, another status or a null
            // message leaves every list on RemotePCMainUI unchanged.
            if (scheduleAccessGroupsDetailsJsonObject?.Status == "OK")
            {
                var messageObject = scheduleAccessGroupsDetailsJsonObject.Message;
                if (messageObject != null)
                {
                    // Missing arrays become empty lists, so the loops below and
                    // GetSchedulerResourceGroupList never iterate a null list.
                    RemotePCMainUI.GetInstance.ResourcesDetailsList = messageObject.ResourceList?.ToList() ?? new List<ResourceDetails>();
                    RemotePCMainUI.GetInstance.SchedulerDetailsList = messageObject.SchedulerList?.ToList() ?? new List<SchedulerDetails>();

                    string systemTimeOffSet = string.Empty;
                    // Falls back to an empty string when the time zone or its offset is absent;
                    // that value is still stored and passed to the conversions.
                    if (messageObject.UserTimeZone != null && messageObject.UserTimeZone.offset != null)
                    {
                        systemTimeOffSet = messageObject.UserTimeZone.offset;
                    }
                    RemotePCMainUI.GetInstance.UpdateSchedulerUserTimeZoneOffSet(systemTimeOffSet);

                    TimeZoneInfo deviceTimeZone = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
                    // Mutates the SchedulerDetails objects already stored on RemotePCMainUI, so
                    // the local times are visible through that list too.
                    foreach (var objItem in RemotePCMainUI.GetInstance.SchedulerDetailsList)
                    {
                        objItem.scheduled_start_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(objItem.scheduled_start_time, systemTimeOffSet, deviceTimeZone);
                        objItem.scheduled_end_time_local = SchedulerMappingElements.GetInstance.GetLocalSchedulerTime(objItem.scheduled_end_time, systemTimeOffSet, deviceTimeZone);
                    }

                    // Must run after the local-time loop because each group copies
                    // scheduled_start_time_local and scheduled_end_time_local.
                    RemotePCMainUI.GetInstance.ResourceSchedulerGroupList = GetSchedulerResourceGroupList();
                }
            }
        }
        private List<ResourceSchedulerGroup> GetSchedulerResourceGroupList()
        {
            List<ResourceSchedulerGroup> objResourceSchedulerGroupList = new List<ResourceSchedulerGroup>();
            try
            {
                // ToDictionary throws on a duplicate or null scheduler_unique_id; the catch below
                // then returns an empty list.
                Dictionary<string, SchedulerDetails> schedulerMap = RemotePCMainUI.GetInstance.SchedulerDetailsList?.ToDictionary(item => item.scheduler_unique_id, item => item) ?? new Dictionary<string, SchedulerDetails>();
                int groupCount = 0;
                if (RemotePCMainUI.GetInstance.ResourcesDetailsList != null)
                {
                    foreach (var objResourceDetails in RemotePCMainUI.GetInstance.ResourcesDetailsList)
                    {
                        var scheduleUniqueIds = objResourceDetails.schedule_unique_ids;
                        if (scheduleUniqueIds != null)
                        {
                            foreach (var scheduleUniqueId in scheduleUniqueIds)
                            {
                                // Ids with no matching schedule are skipped silently, and a
                                // repeated id in one resource's list yields a repeated group.
                                if (schedulerMap.TryGetValue(scheduleUniqueId, out var objSchedulerDetails))
                                {
                                    // Pre-increment makes indexes 1-based and continuous across
                                    // resources: resource A with schedules s1 and s2 and resource
                                    // B with s1 get indexes 1, 2 and 3.
                                    ResourceSchedulerGroup objResourceSchedulerGroup = GetSchedulerResourceGroupItem(++groupCount, objResourceDetails, objSchedulerDetails);
                                    objResourceSchedulerGroupList.Add(objResourceSchedulerGroup);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception mid-loop still returns the groups built before it.
                Log.WriteLogFile("Exception @ GetSchedulerResourceGroupList [" + ex.ToString() + "]");
            }
            return objResourceSchedulerGroupList;
        }

        private ResourceSchedulerGroup GetSchedulerResourceGroupItem(int groupIndex, ResourceDetails resourceItem, SchedulerDetails schedulerItem)
        {
            // The settings objects are assigned by reference, so each group shares them with the
            // source resource and schedule. The account-offset times scheduled_start_time and
            // scheduled_end_time are not copied.
            var objResourceSchedulerGroup = new ResourceSchedulerGroup
            {
                resource_unique_id = resourceItem.resource_unique_id,
                resource_name = resourceItem.resource_name,
                resource_settings = resourceItem.resource_settings,

                scheduler_name = schedulerItem.scheduler_name,
                scheduler_unique_id = schedulerItem.scheduler_unique_id,
                start_date = schedulerItem.start_date,
                end_date = schedulerItem.end_date,
                scheduled_start_time_local = schedulerItem.scheduled_start_time_local,
                scheduled_end_time_local = schedulerItem.scheduled_end_time_local,
                scheduler_settings = schedulerItem.scheduler_settings,

                index = groupIndex
            };
            // Computed after the initializer because both helpers read the fully populated group.
            objResourceSchedulerGroup.groupname = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(objResourceSchedulerGroup);
            objResourceSchedulerGroup.schedulertime = SchedulerMappingElements.GetInstance.GetSchedulerTime(objResourceSchedulerGroup);
            return objResourceSchedulerGroup;
        }
    }
}
