/*
 * Closes scheduler-booked sessions whose host is gone from the current scheduler host list, and
 * runs the background loops that react to named events signalled by the service. The close methods
 * each test whether the session's host ID and resource-scheduler ID pair still appears in
 * CompleteHostListScheduler. If it does not, they close the classic viewer, performance engine,
 * file transfer, command line or video chat. IsShowSessionClosedNotification then decides whether
 * the user is told. Each listener loop creates or opens one named manual-reset EventWaitHandle,
 * waits on it and resets it before acting. It retries handle creation up to five times and ends on
 * ThreadAbortException.
 */
using System;
using ObriTo;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Web;
using GalviRio.Properties;
using strings = GalviRio.Properties.strings;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window
    {
        /// <summary>
        /// Handles one active remote session. Only sessions with a non-empty Resource_Scheduler_Id
        /// are scheduler sessions, so all others are left untouched. Any exception is logged and
        /// swallowed, so a caller looping over sessions goes on to the next one.
        /// </summary>
        private void CloseSchedulerConnection(ActiveConnectionDetails sessionItem)
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionItem.Resource_Scheduler_Id))
                {
                    // Both IDs must match one entry. A host still listed but under a different
                    // ResourceSchedulerUid counts as missing. A null list counts as missing too,
                    // so every scheduler session is closed.
                    if (CompleteHostListScheduler == null || !CompleteHostListScheduler.Any(x => x.MachineID == sessionItem.HostMachineId && x.ResourceSchedulerUid == sessionItem.Resource_Scheduler_Id))
                    {
                        Log.WriteLogFile($"{"Host Details not present in Host List"} {sessionItem.HostMachineName} - {sessionItem.HostMachineId}");

                        bool disConnected = false;
                        // The group is looked up before anything is closed. A null result, meaning
                        // the group is no longer known, later makes the notification check return
                        // true.
                        var schedulerData = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(sessionItem.Resource_Scheduler_Id);

                        if (sessionItem.IsPerformanceConnection)
                        {
                            Log.WriteLogFile($"{sessionItem.HostMachineName} - closing performance session");

                            // The performance host connection is cancelled only when the engine
                            // was found running and closed. Otherwise the session is taken as
                            // already gone and no notification follows.
                            if (CloseCodeEngineIfRunning(sessionItem.HostMachineId))
                            {
                                CancelConnectionToPerformanceHost(sessionItem.HostMachineId, sessionItem.UserTopic, sessionItem.IsHostServiceDeepIntegarted);
                                disConnected = true;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile($"{sessionItem.HostMachineName} - closing classic session");

                            // now close connection

                            RemoveCoreViewerDetails(sessionItem.HostMachineId);
                            if (CloseCoreViewerIfRunning(sessionItem.HostMachineId))
                            {
                                ProcessCoreViewerConnectionClosed(sessionItem.HostMachineName);
                                disConnected = true;
                            }
                        }

                        // A notification is considered only when a viewer or engine was actually
                        // closed in this call. After this point the same flag holds the
                        // notification decision instead.
                        if (disConnected)
                        {
                            string scheduledEndTime = ConfigurationIniFile.GetInstance.Read("scheduled_end_time", sessionItem.HostMachineName);
                            disConnected = IsShowSessionClosedNotification("", sessionItem.HostMachineId, schedulerData);

                            if (disConnected)
                            {
                                // The host machine name fills the placeholder in the localized
                                // text.
                                var displayText = string.Format(strings.Remote_Session_Disconnected, sessionItem.HostMachineName);
                                CommonMethods.GetInstance.DisplayNotification(displayText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseSchedulerConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Checks every running process of the given kind against the scheduler host list. The
        /// dictionary maps host machine IDs to the display names used in log lines and notification
        /// text. Iterating a copied key list keeps the loop from enumerating the dictionary
        /// directly while each entry is handled.
        /// </summary>
        private void CloseFTConnectionIfHostDoesntExistsInScheduler(string processName, string moduleType)
        {
            try
            {
                Dictionary<string, string> activeFTDetailsList = GetRunningFileTransferProccess(processName);

                foreach (var sessionItem in activeFTDetailsList.Keys.ToList())
                {
                    CloseSchedulerFTConnection(processName, moduleType, activeFTDetailsList, sessionItem);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseFTConnectionIfHostDoesntExistsInScheduler : " + ex.ToString());
            }
        }

        /// <summary>
        /// moduleType is a suffix appended to each ini key, and the section is the host machine ID.
        /// For example, "_cl" reads "is_scheduler_host_cl", "resource_unique_id_cl" and so on.
        /// Other suffixes read their own key sets.
        /// </summary>
        private void CloseSchedulerFTConnection(string processName, string moduleType, Dictionary<string, string> activeFTDetailsList, string sessionItemHostMachineID)
        {
            string resource_scheduler_unique_id;
            try
            {
                // Only the exact value "1" marks a scheduler-booked host. Any other value,
                // including an empty read, leaves the process running.
                if (ConfigurationIniFile.GetInstance.Read("is_scheduler_host" + moduleType, sessionItemHostMachineID) == "1")
                {
                    string resource_unique_id = ConfigurationIniFile.GetInstance.Read("resource_unique_id" + moduleType, sessionItemHostMachineID);
                    string scheduler_unique_id = ConfigurationIniFile.GetInstance.Read("scheduler_unique_id" + moduleType, sessionItemHostMachineID);
                    // The composite key joins the two ini values with an underscore. For example,
                    // resource "R7" and scheduler "S3" give "R7_S3". The comparison against
                    // ResourceSchedulerUid below only succeeds if the list uses the same form.
                    resource_scheduler_unique_id = resource_unique_id + "_" + scheduler_unique_id;

                    if (CompleteHostListScheduler == null || !CompleteHostListScheduler.Any(x => x.MachineID == sessionItemHostMachineID && x.ResourceSchedulerUid == resource_scheduler_unique_id))
                    {
                        Log.WriteLogFile($"{processName} {"Host Deatils not present in Host List"} {sessionItemHostMachineID}");
                        var schedulerData = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(resource_scheduler_unique_id);
                        Log.WriteLogFile($"{activeFTDetailsList[sessionItemHostMachineID]} - closing ft session");
                        // The process is closed before the notification check. The session ends
                        // even if the lookup or the ini read that follows yields nothing.
                        CloseRunningFT(sessionItemHostMachineID, processName);
                        // The end time stored for this session is compared with the group's
                        // current end time. A changed schedule therefore produces a notification.
                        string scheduledEndTimeStr = ConfigurationIniFile.GetInstance.Read("scheduled_end_time" + moduleType, sessionItemHostMachineID);

                        if (IsShowSessionClosedNotification(scheduledEndTimeStr, sessionItemHostMachineID, schedulerData))
                        {
                            string displayText = string.Empty;
                            // "_cl" picks the command-session text. Every other suffix uses the
                            // file-transfer text, with the host's display name from the dictionary
                            // as the argument.
                            if (moduleType == "_cl")
                            {
                                displayText = string.Format(strings.Cmd_Session_Disconnected, activeFTDetailsList[sessionItemHostMachineID]);
                            }
                            else
                            {
                                displayText = string.Format(strings.File_Transfer_Disconnected, activeFTDetailsList[sessionItemHostMachineID]);
                            }

                            CommonMethods.GetInstance.DisplayNotification(displayText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseSchedulerFTConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether closing a session should be shown to the user. It returns true when the
        /// group is missing, when its scheduled_end_time_local differs from endTime, or when the
        /// schedule or the resource is switched off. Null settings objects skip their check. For
        /// example, endTime "18:00" against a group end of "18:00" with both statuses true returns
        /// false. A group end of "19:00" returns true.
        /// </summary>
        private bool IsShowSessionClosedNotification(string endTime, string sessionItemHostMachineID, ResourceSchedulerGroup rsGroupItem)
        {
            if (rsGroupItem != null)
            {
                string rsEndTime = rsGroupItem.scheduled_end_time_local;
                if (endTime != rsEndTime)
                    return true;
                // A false schedule_status means the schedule itself was disabled, which is
                // reported even when the end time is unchanged.
                if (rsGroupItem.scheduler_settings != null && !rsGroupItem.scheduler_settings.schedule_status)
                    return true;
                if (rsGroupItem.resource_settings != null && !rsGroupItem.resource_settings.resource_status)
                    return true;
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the scheduler check for each open video chat. A null dictionary means there are no
        /// chats, and nothing happens. The keys are copied to a list first, so the dictionary isn't
        /// enumerated directly while each chat is closed.
        /// </summary>
        private void CloseVideoChatIfHostDoesntExistsInScheduler()
        {
            try
            {
                if (videoChatobjectsdict != null)
                {
                    foreach (string item in videoChatobjectsdict.Select(x => x.Key).ToList())
                    {
                        CloseSchedulerVideoChat(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseVideoChatIfHostDoesntExistsInScheduler : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each call is wrapped on its own, so a failure for one chat is logged and the caller's
        /// loop carries on with the rest.
        /// </summary>
        private void CloseSchedulerVideoChat(string item)
        {
            try
            {
                // The indexer throws if the key has already been removed, and the outer catch logs
                // that. An entry that isn't a VideoChat becomes null and is skipped.
                VideoChat objVC = videoChatobjectsdict[item] as VideoChat;
                if (objVC != null)
                {
                    string Resource_Scheduler_Id = string.Empty, HostMachineName = string.Empty, HostMachineId = string.Empty, SchedulerEndTime = string.Empty;
                    // The four values start empty and are filled by the chat object through ref
                    // parameters. An empty Resource_Scheduler_Id afterwards marks a chat that
                    // wasn't booked through the scheduler.
                    objVC.GetSchedulerDetails(ref Resource_Scheduler_Id, ref HostMachineName, ref HostMachineId, ref SchedulerEndTime);
                    if (!string.IsNullOrEmpty(Resource_Scheduler_Id))
                    {
                        if (CompleteHostListScheduler == null || !CompleteHostListScheduler.Any(x => x.MachineID == HostMachineId && x.ResourceSchedulerUid == Resource_Scheduler_Id))
                        {
                            Log.WriteLogFile($"{"Video chat Host Deatils not present in Host List"} {HostMachineName} - {HostMachineId}");
                            ResourceSchedulerGroup schedulerData = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(Resource_Scheduler_Id);
                            Log.WriteLogFile($"{HostMachineName} - closing video chat");
                            // The window is closed on the UI thread, and Invoke blocks until that
                            // finishes. Errors from Close are swallowed so the notification check
                            // still runs. If there is no current Application, nothing is closed,
                            // but the notification is still evaluated.
                            Application.Current?.Dispatcher.Invoke(delegate
                            {
                                try
                                {
                                    objVC.Close();
                                }
                                catch (Exception)
                                {
                                }
                            });

                            if (IsShowSessionClosedNotification(SchedulerEndTime, HostMachineId, schedulerData))
                            {
                                var displayText = string.Format(strings.Video_Chat_Disconnected, HostMachineName);
                                CommonMethods.GetInstance.DisplayNotification(displayText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseSchedulerVideoChat : " + ex.ToString());
            }
        }

        /// <summary>
        /// The offset is stored in a section named after the user recorded under
        /// "DesktopIconClick", so each user keeps a separate value. GetSchedulerUserTimeZoneOffSet
        /// reads it back the same way.
        /// </summary>
        public void UpdateSchedulerUserTimeZoneOffSet(string timeZoneOffSet)
        {
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            ConfigurationIniFile.GetInstance.Write("SchedulerUserTimeZoneOffSet", timeZoneOffSet, username);
        }

        public string GetSchedulerUserTimeZoneOffSet()
        {
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            return ConfigurationIniFile.GetInstance.Read("SchedulerUserTimeZoneOffSet", username);
        }

        /// <summary>
        /// Returns the whole minutes from now until endTimeStr. Both values are taken as "HH:mm"
        /// times of day and shifted to the user's offset. The current time is first read in the
        /// admin time zone and formatted as "HH:mm", so seconds are dropped. Both converted strings
        /// are then parsed onto the same date and subtracted. Any parse or conversion failure
        /// returns 0.
        /// </summary>
        public int GetRemainingSessionTimeInMinutes(string endTimeStr)
        {
            try
            {
                //Get the User TimeZone From UI Preferences
                string UserTimeZoneOffSet = GetSchedulerUserTimeZoneOffSet();
                //Get the Admin TIMEZONE
                System.TimeZoneInfo CurTimezoneInfo = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
                //Get Current time for Current Zone
                DateTime systemTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, CurTimezoneInfo);
                // Invariant culture keeps the "HH:mm" text independent of the machine's regional
                // settings. The offset conversion and the ParseExact calls below rely on that
                // exact form.
                string localTimeStr = systemTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                //Get Current Time Offset From User
                string CurrentOffSetLocalTime = SchedulerMappingElements.GetInstance.ConvertLocalTimeToOffset(localTimeStr, UserTimeZoneOffSet, CurTimezoneInfo);
                //Convert the end time to the user offset
                string ConvertedEndTime = SchedulerMappingElements.GetInstance.ConvertLocalTimeToOffset(endTimeStr, UserTimeZoneOffSet, CurTimezoneInfo);
                Log.WriteLogFile("In Admin User Time Zone - " + CurrentOffSetLocalTime + " - " + ConvertedEndTime);


                //Convert into dateTime
                DateTime startTime = DateTime.ParseExact(CurrentOffSetLocalTime, "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                DateTime endTime = DateTime.ParseExact(ConvertedEndTime, "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                // Both parsed times fall on the same date, so an end time past midnight reads as
                // earlier than now. For example, now "23:50" and end "00:30" return 0, not 40.
                // Equal times also give 0.
                if (startTime <= endTime)
                {
                    //Get the remaining time as number of minutes
                    TimeSpan span = endTime - startTime;
                    // For example, start "14:10" and end "15:00" give a span of 50 minutes, so 50
                    // is returned.
                    return (int)span.TotalMinutes;
                }

            }
            catch (Exception) { }
            return 0;
        }

        //Method for handling event message from service that tells the host was removed
        private void RemoveMailEvent()
        {
            // Counts only failures to create the event handle. Failures inside the wait loop are
            // logged without adding to it. The count is not reset, so five creation failures in
            // total end this listener thread.
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    // Passing a name opens the system-wide event if it already exists, or creates
                    // it. The initial state applies only when the event is newly created. Manual
                    // reset means the event stays signalled until reset.
                    EventWaitHandle objEVENT_REMOVE_HOST_FROM_SERVICE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("RemoveMailEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                            objEVENT_REMOVE_HOST_FROM_SERVICE.WaitOne();
                            Log.WriteLogFile("RemoveMailEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                            // Without this reset the manual-reset event would stay signalled.
                            // WaitOne would then return straight away and the removal would repeat
                            // on every pass.
                            objEVENT_REMOVE_HOST_FROM_SERVICE.Reset();

                            // The removal work runs on its own STA thread, so this loop can record
                            // analytics and go back to waiting without waiting for the host to be
                            // disabled.
                            Thread display = new Thread(() => { RemoveMsgReceivedFromService(); });
                            display.SetApartmentState(ApartmentState.STA);
                            display.Start();

                            // AnalyticsData
                            string hostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                            // The host item is looked up by the description stored in
                            // "RegSettings". The result is recorded as a successful
                            // rename_computer analytics event.
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, GetHosItemWithMachineName(hostDescription, false), "1", "1", "Success");

                            // The pause runs before the next WaitOne. A signal arriving meanwhile
                            // stays set and is handled right after it.
                            Thread.Sleep(1500);
                        }
                        catch (ThreadAbortException)
                        {
                            // On abort the handle is closed and the thread returns, leaving both
                            // loops.
                            objEVENT_REMOVE_HOST_FROM_SERVICE.Close();
                            objEVENT_REMOVE_HOST_FROM_SERVICE = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at RemoveMailEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    // Waits one second before trying to create the handle again, so repeated
                    // failures are spaced out.
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating end session event (" + ErrorCount + ") at RenameMailEvent: " + ex.Message);
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// The host is disabled first, so the preference page reloaded next shows the removed
        /// state.
        /// </summary>
        private void RemoveMsgReceivedFromService()
        {
            DisableHost(DeactivateHostSystem.Remove);
            UpdatePreferenceUIOnRemove();
        }

        private void UpdatePreferenceUIOnRemove()
        {
            Application.Current?.Dispatcher.Invoke(delegate
            {
                try
                {
                    // Only an already loaded Preference page is reloaded. Any other content gives
                    // null from the cast and is left alone, so no second preference view is
                    // created.
                    if (LoadDynamicUserControl != null && LoadDynamicUserControl.Content != null)
                    {
                        // Update Preference only Preference Is Loaded to avoid Duplication in UI
                        Preference preference = LoadDynamicUserControl.Content as Preference;
                        preference?.ReloadPreferenceUI();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdatePreferenceUIOnRemove [" + ex.ToString() + "]");
                }
            });
        }

        /// <summary>
        /// Listens for removal done from the web dashboard. The service leaves a JSON message in
        /// the unicode ini under the current user's section. The removal runs only when the
        /// message's type is "HostRemoved" and its machine_id equals this machine's trimmed ID from
        /// "General Settings". Unlike RemoveMailEvent, no analytics are recorded and there is no
        /// pause between waits.
        /// </summary>
        private void WebDashBoardMachineRemovedFromService()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objEVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WebDashBoardMachineRemovedFromHostEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);
                            objEVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE.WaitOne();
                            Log.WriteLogFile("WebDashBoardMachineRemovedFromHostEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);
                            objEVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE.Reset();
                            // The user section name comes from the "DesktopIconClick" section. An
                            // empty value or a failed read leads to the log line in the else
                            // branch.
                            string HostRemovedBroadCastAllMsg = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("HostRemoved", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            Log.WriteLogFile("HostRemovedBroadCastAllMsg [" + HostRemovedBroadCastAllMsg + "]");
                            if (!string.IsNullOrEmpty(HostRemovedBroadCastAllMsg))
                            {
                                try
                                {
                                    // A JSON parse error is caught here and logged. The outer loop
                                    // keeps waiting for the next signal.
                                    WebDashBoardHostRemovedClass webDashBoardHostRemoved = Newtonsoft.Json.JsonConvert.DeserializeObject<WebDashBoardHostRemovedClass>(HostRemovedBroadCastAllMsg);

                                    if (webDashBoardHostRemoved != null)
                                    {
                                        string current_MachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                                        // Messages about other machines are only logged. For
                                        // example, a machine_id that matches except for
                                        // surrounding spaces works, because only the local ID is
                                        // trimmed.
                                        if (webDashBoardHostRemoved.type == "HostRemoved" && webDashBoardHostRemoved.machine_id == current_MachineID)
                                        {
                                            Log.WriteLogFile("Machine / Host removed, It's removed from web portal dashboard [" + webDashBoardHostRemoved.hostdesc + "]");

                                            Thread display = new Thread(() => { RemoveMsgReceivedFromService(); });
                                            display.SetApartmentState(ApartmentState.STA);
                                            display.Start();
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("Machine / Host removed, It's not a current machine [" + webDashBoardHostRemoved.hostdesc + "][" + webDashBoardHostRemoved.type + "]");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ WebDashBoardMachineRemovedFromHostEvent While Parsing Json [" + ex.ToString() + "]");
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("HostRemovedBroadCastAllMsg string is null in ini");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            objEVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WebDashBoardMachineRemovedFromHostEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating remove host from configured Machine event (" + ErrorCount + ") at WebDashBoardMachineRemovedFromHostEvent: " + ex.Message);
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        #region Many to One Events

        /// <summary>
        /// Calls ShowSelfMachineDetails on this listener thread each time the connected-viewers
        /// event is signalled. Calls for later signals wait until the previous one returns.
        /// </summary>
        private void WaitForMany2OneCountEvent()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objMany2OneCountEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForMany2OneCountEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);
                            objMany2OneCountEvent.WaitOne();
                            Log.WriteLogFile("WaitForMany2OneCountEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);
                            objMany2OneCountEvent.Reset();

                            ShowSelfMachineDetails();
                        }
                        catch (ThreadAbortException)
                        {
                            objMany2OneCountEvent.Close();
                            objMany2OneCountEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForMany2OneCountEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating event (" + ErrorCount + ") at WaitForMany2OneCountEvent: " + ex.ToString());
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        #endregion Many to One Events

        /// <summary>
        /// Only logs and resets the reconnection event. It keeps the wait and retry pattern but
        /// takes no further action on a signal.
        /// </summary>
        private void WaitForReconnectionEvent()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objWbReConnectionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);
                            objWbReConnectionEvent.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);
                            objWbReConnectionEvent.Reset();
                        }
                        catch (ThreadAbortException)
                        {
                            objWbReConnectionEvent.Close();
                            objWbReConnectionEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating event (" + ErrorCount + ") at WaitForReconnectionEvent: " + ex.ToString());
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Sets ReconnectionSuccess when the service reports a successful reconnection.
        /// WaitForReconnectionEndEvent clears it again.
        /// </summary>
        private void WaitForReconnectionSuccessEvent()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objEVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionSuccessEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);
                            objEVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionSuccessEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);
                            objEVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE.Reset();

                            // Set after the reset, so a signal arriving later is handled on the
                            // next pass even while this one is still running.
                            ReconnectionSuccess = true;
                        }
                        catch (ThreadAbortException)
                        {
                            objEVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE.Close();
                            objEVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionSuccessEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating event (" + ErrorCount + ") at WaitForReconnectionSuccessEvent: " + ex.ToString());
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        private void WaitForReconnectionEndEvent()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objWbReConnectionEndEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionEndEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);
                            objWbReConnectionEndEvent.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionEndEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);
                            objWbReConnectionEndEvent.Reset();

                            // The saved whiteboard data is deleted before the flag is cleared. If
                            // File.Delete throws, the exception is logged and ReconnectionSuccess
                            // stays true until the next end signal.
                            string tempFilePath = Path.Combine(GetInstance.GetApplicationConfigurationFilesPath(), "WhiteBoardData.xaml");
                            if (File.Exists(tempFilePath))
                            { File.Delete(tempFilePath); }

                            ReconnectionSuccess = false;
                        }
                        catch (ThreadAbortException)
                        {
                            objWbReConnectionEndEvent.Close();
                            objWbReConnectionEndEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionEndEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while creating event (" + ErrorCount + ") at WaitForReconnectionEndEvent: " + ex.ToString());
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// On each signal it reads the error-report JSON stored under the current user's ini
        /// section and sends it. Sending happens on this thread, so further signals wait until it
        /// ends.
        /// </summary>
        private void WaitForOTPErrorReportEvent()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle objOTPErrorReportEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("OTPErrorReportEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);
                            objOTPErrorReportEvent.WaitOne();
                            Log.WriteLogFile("OTPErrorReportEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);
                            objOTPErrorReportEvent.Reset();

                            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            string errorReport = ConfigurationIniFile.GetInstance.Read("ErrorReport", username);
                            Log.WriteLogFile("ErrorReport [" + errorReport + "]");

                            SendErrorReportWithJsonInput(errorReport);
                        }
                        catch (ThreadAbortException)
                        {
                            objOTPErrorReportEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForOTPErrorReportEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while OTPErrorReportEvent event (" + ErrorCount + ") at WaitForOTPErrorReportEvent: " + ex.Message);
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Deserializes the JSON into OTPErrorReportClass and replaces the empty instance created
        /// first. It then sends the report with the username from "DesktopIconClick". Input that
        /// can't be read, or that produces no object, throws before or at the comments check. The
        /// exception is logged and nothing is sent.
        /// </summary>
        private void SendErrorReportWithJsonInput(string errorReport)
        {
            try
            {
                OTPErrorReportClass Dobjects = new OTPErrorReportClass()
                {
                };
                System.Web.Script.Serialization.JavaScriptSerializer jsonSer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dobjects = jsonSer.Deserialize<OTPErrorReportClass>(errorReport);

                // The using block disposes the helper after SendReport, also when it throws.
                using (SendErrorReportHelper objErrorReport = new SendErrorReportHelper())
                {
                    string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string comments = "Error Report From Web";
                    // A missing or empty comment falls back to the fixed text above.
                    if (!string.IsNullOrEmpty(Dobjects.comments))
                    {
                        comments = Dobjects.comments;
                    }

                    objErrorReport.SendReport(username, "", Dobjects.hostdesc, comments, false, Dobjects.sub_folder_path);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendErrorReportWithJsonInput : " + ex.ToString());
            }
        }

        /// <summary>
        /// After a codec-refresh signal it waits 20 seconds, then rewrites the performance host
        /// proxy settings JSON. The event is reset before the wait. A signal arriving during the
        /// wait stays set and causes one more update right after this one.
        /// </summary>
        private void WaitForPnoJsonUpdateEventFromService()
        {
            int ErrorCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objCODECJSONUPDATE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For PnoJson Update Event From Service - Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);
                            objCODECJSONUPDATE.WaitOne();
                            Log.WriteLogFile("Wait For PnoJson Update Event From Service - Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);
                            objCODECJSONUPDATE.Reset();

                            // The whole 20-second pause runs on this listener thread, so the next
                            // WaitOne is reached only after the update.
                            Thread.Sleep(20 * 1000);
                            PerformanceHostJson.GetInstance.UpdatePerformanceHostProxySettingsJsonFile();
                        }
                        catch (ThreadAbortException)
                        {
                            objCODECJSONUPDATE.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while CodecPnoJsonUpdateEvent event (" + ErrorCount + ") at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as the codec-refresh listener, but on the proxy-latency event it updates
        /// the proxy settings JSON right away, without a delay.
        /// </summary>
        private void WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService()
        {
            int ErrorCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objPnoJSONUPDATE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For PnoJson ProxyLatency Update Event From Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);
                            objPnoJSONUPDATE.WaitOne();
                            Log.WriteLogFile("Wait For PnoJson ProxyLatency Update Event From Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);
                            objPnoJSONUPDATE.Reset();
                            PerformanceHostJson.GetInstance.UpdatePerformanceHostProxySettingsJsonFile();
                        }
                        catch (ThreadAbortException)
                        {
                            objPnoJSONUPDATE.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while CodecPnoJsonProxyLatencyUpdateEvent event (" + ErrorCount + ") at WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService: " + ex.Message);
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// On each signal it pauses two seconds, then starts ShowConfigureGridForEvent through
        /// ThreadFunctions.CreateThread. The thread reference is stored by ref in
        /// objListOfThreads.AwaitForShowConfigureGridthread, so the shared thread list holds the
        /// latest one.
        /// </summary>
        private void AwaitShowConfigureNowButtonEventFromService()
        {
            int ErrorCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle AwaitShowConfigureNowButtonEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile($"Await Show ConfigureNow Button Event From Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);
                            AwaitShowConfigureNowButtonEvent.WaitOne();
                            Log.WriteLogFile($"Await Show ConfigureNow Button Event From Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);
                            AwaitShowConfigureNowButtonEvent.Reset();

                            // The pause runs after the reset. Signals arriving during it stay set
                            // and start another grid thread on the next pass.
                            Thread.Sleep(2000);
                            ThreadFunctions.CreateThread(ShowConfigureGridForEvent, ref GetInstance.objListOfThreads.AwaitForShowConfigureGridthread);
                        }
                        catch (ThreadAbortException)
                        {
                            AwaitShowConfigureNowButtonEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ at Await ShowConfigureNow Button Event From Service: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Do Nothing
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ErrorCount++;

                    Log.WriteLogFile("Exception while Await Show ConfigureNow Button Event From Service event (" + ErrorCount + ") at AwaitForShowConfigureNowButtonEventFromService: [" + ex.ToString() + "]");
                    if (ErrorCount >= 5)
                        break;
                }
            }
        }
    }
}
