/*
 * Turns the broker's host-list JSON into RemoteHostModel lists for the UI. GetHostDetailsJsonData
 * deserializes the response and checks requested_user against the configured topic; on a mismatch
 * it returns null and may start a one-time WebSocket restart thread.
 * PopulateCompleteHostListFromJson then takes the accepted object, updates each host's status,
 * icon and visibility flags in place, and splits the hosts into regular and schedule lists. Icons
 * come from application resources through a static cache keyed by OS and status name. Most
 * settings are read from the INI configuration through the ConfigurationIniFile singleton.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace GalviRio
{
    public class PopulateListItems
    {
        /// <summary>
        /// Double-checked lock: the outer null test avoids taking the lock once the instance
        /// exists, and the inner test stops two threads that both passed the outer test from each
        /// creating one.
        /// </summary>
        public static PopulateListItems GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectPopulateListItems)
                    {
                        if (instance == null)
                        {
                            instance = new PopulateListItems();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Keyed by strings such as "Windows_Online" or "Mac_Offline_Share". A resource that is not
        /// found is stored as null, so later calls return null without searching again.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> ImageCache = new Dictionary<string, ImageSource>();
        private static object _lockObjectPopulateListItems = new object();
        private static PopulateListItems instance = null;

        /// <summary>
        /// Returns null whenever the caller should not use the data: the JSON is empty or
        /// unparseable, requested_user is empty, or the broker answered for a different user than
        /// the configured topic. A mismatch on either refresh path returns null, and in some cases
        /// it also starts a one-time WebSocket restart thread.
        /// </summary>
        public HostsJsonData GetHostDetailsJsonData(string inputHostListJson, bool isFullrefresh)
        {
            HostsJsonData hostDeatilsObject = null;
            if (!string.IsNullOrEmpty(inputHostListJson))
            {
                try
                {
                    hostDeatilsObject = JsonConvert.DeserializeObject<HostsJsonData>(inputHostListJson);
                }
                catch (Exception e1)
                {
                    Log.WriteLogFile("Exception @ GetHostDetailsJsonData DeserializeObject : " + e1.ToString());
                    return null;
                }
            }

            // This also covers empty input, where nothing was deserialized and the object is still
            // null.
            if (string.IsNullOrEmpty(hostDeatilsObject?.requested_user))
            {
                return null;
            }

            // Used as a key both into the "AT" section, where it gives the topic, and as a section
            // name for per-user flags.
            var configuredUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            if (isFullrefresh)
            {
                try
                {
                    // Only User and SuperAdmin accounts are checked on a full refresh; other
                    // account types skip straight to returning the object.
                    if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                    {
                        var proxyTopic = ConfigurationIniFile.GetInstance.Read(configuredUser, "AT");
                        if (!string.IsNullOrEmpty(proxyTopic) && !string.IsNullOrEmpty(hostDeatilsObject.requested_user))
                        {
                            // Both sides are trimmed, so a value that differs only by surrounding
                            // spaces still matches.
                            if (string.Compare(hostDeatilsObject.requested_user?.Trim(), proxyTopic?.Trim()) != 0)
                            {
                                Log.WriteLogFile("Logged in user and broker response user different " +
                                    "strrequesteduser[" + hostDeatilsObject.requested_user + "] proxyTopic [" + proxyTopic + "]");
                                // Home user and host is ready for ent user to connect. In that case we should not reconnect.
                                if (hostDeatilsObject.host_details.Count >= 1000)
                                {
                                    // With 1000 or more hosts the response is dropped without
                                    // restarting the socket.
                                    return null;
                                }
                                // Restarts the socket on a separate thread, and the reference to
                                // that thread is kept in RestartWebSocketThread.
                                ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.CreateOneTimeWebSocket,
                                                                    ref RemotePCMainUI.GetInstance.objListOfThreads.RestartWebSocketThread);
                                return null;
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    // Any exception is logged and the parsed object is still returned.
                    Log.WriteLogFile("E @ PCHJ - GetHostDetailsJsonData Full Refresh [" + e2.ToString() + "]");
                }
            }
            else
            {
                try
                {
                    // On incremental refresh the account type comes from the per-user INI flags,
                    // not ObjUt, and both must be "1".
                    var userName = ConfigurationIniFile.GetInstance.Read("User", configuredUser);
                    var superAdmin = ConfigurationIniFile.GetInstance.Read("SuperAdmin", configuredUser);
                    if (userName == "1" && superAdmin == "1")
                    {
                        var parent_pt = ConfigurationIniFile.GetInstance.Read("Parent_pt", configuredUser);
                        var proxyTopic = ConfigurationIniFile.GetInstance.Read(configuredUser, "AT");
                        bool isTopicDifferent = false;
                        // A non-empty Parent_pt that differs from requested_user marks the topic
                        // as different, which skips the proxy-topic check below and lets the data
                        // through.
                        if (!string.IsNullOrEmpty(parent_pt) && string.Compare(hostDeatilsObject.requested_user.Trim(), parent_pt.Trim()) != 0)
                        {
                            isTopicDifferent = true;
                        }

                        // Here requested_user is compared untrimmed against the trimmed topic.
                        // Only the first host's Flag9 is tested.
                        if (isTopicDifferent == false && string.Compare(hostDeatilsObject.requested_user, proxyTopic.Trim()) != 0
                            && hostDeatilsObject.host_details[0].Flag9 != "1") //do not check for the shared host users
                        {
                            Log.WriteLogFile("Logged in user and broker response user different - Inc refresh [" +
                                hostDeatilsObject.requested_user + "][" + proxyTopic.Trim() + "]");

                            // A null CompleteHostList makes this lifted comparison false, so no
                            // restart starts; null is still returned below.
                            if (RemotePCMainUI.GetInstance.CompleteHostList?.Count < 1000)
                            {
                                ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.CreateOneTimeWebSocket,
                                                                ref RemotePCMainUI.GetInstance.objListOfThreads.RestartWebSocketThread);
                            }
                            return null;
                        }
                    }
                }
                catch (Exception e3)
                {
                    // Exceptions, including one from indexing an empty host_details, are logged
                    // and the object is returned.
                    Log.WriteLogFile("E @ PCHJ - GetHostDetailsJsonData Incremental Refresh [" + e3.ToString() + "]");
                }
            }
            return hostDeatilsObject;
        }
               
        /// <summary>
        /// Results are written through the ref parameters. completeList and schCompleteList are
        /// assigned only at the end, so an exception before that leaves them as the caller passed
        /// them. isNoSchedulerDetails is only ever set to true here, never cleared.
        /// </summary>
        public void PopulateCompleteHostListFromJson(HostsJsonData hostDeatilsObject, ref List<RemoteHostModel> completeList,
                                                 ref List<RemoteHostModel> schCompleteList, ref List<SchedulerHostDetailJson> scheduleHostdetails,
                                                 bool isFullRefresh, ref bool isNoSchedulerDetails)
        {
            try
            {
                // A null schedule_hostdetails leaves the caller's list as it was and raises the
                // flag instead.
                if (hostDeatilsObject.schedule_hostdetails != null)
                {
                    scheduleHostdetails = hostDeatilsObject.schedule_hostdetails;
                }
                else
                {
                    isNoSchedulerDetails = true;
                }

                if (hostDeatilsObject.host_details.Count > 0)
                {
                    var usernameofDesktopClick = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                
                    // Self-machine handling runs only when the registered user and the user who
                    // opened the app are the same, after trimming both.
                    var isCorrectUser = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings")?.Trim()
                                   == usernameofDesktopClick?.Trim();
                    if (RemotePCMainUI.GetInstance.IsFullSuite() && isCorrectUser)
                    {                        
                        UpdateSelfMachineDetails(hostDeatilsObject.host_details, hostDeatilsObject.requested_user, isFullRefresh);
                    }
                   
                    // This runs before the icon and status passes, so hosts it demotes from status
                    // 2 to 1 get the online icon and no in-session spinner.
                    if (RemotePCMainUI.GetInstance.ObjUt.SubUser)
                    {
                        UpdateInsessionIndicator(hostDeatilsObject.host_details);
                    }

                    // UpdateSelfMachineDetails has already run, so the self machine's adjusted
                    // status decides its icon, and the ShowSelfComputer value it set is what
                    // UpdateOfflineStatus reads.
                    UpdateMachineIconsAndOtherProperties(hostDeatilsObject.host_details);
                    UpdateInSessionStatus(hostDeatilsObject.host_details);
                    UpdateOfflineStatus(hostDeatilsObject.host_details);
                    // Shared-host icons replace the icons set above, so this must come after
                    // UpdateMachineIconsAndOtherProperties.
                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        UpdateShareInfoForNonEntUsers(hostDeatilsObject.host_details);
                    }
                }

                // Distinct uses RemoteHostModel's default equality to drop duplicates.
                List<RemoteHostModel> totalHostlist = hostDeatilsObject.host_details?.Distinct().ToList();

                if (RemotePCMainUI.GetInstance.IsScheduleAccessUser())
                {
                    completeList = totalHostlist.Where(x => x.SHFlag1 != "1").ToList();
                    // SHFlag1 "2" hosts land in both lists. The schedule list holds DeepCopy
                    // results, while completeList keeps the parsed objects updated above.
                    schCompleteList = (totalHostlist.Where(x => x.SHFlag1 == "1" || x.SHFlag1 == "2").ToList()).Select(y => y.DeepCopy()).ToList();                        
                }
                else
                {
                    completeList = totalHostlist;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile($"Exception @ PopulateCompleteHostListFromJson [{e}]");
            }
        }
       

        /// <summary>
        /// Example: a Windows host with status ONLINE looks up the key "Windows_Online".
        /// </summary>
        public ImageSource GetMachineIcon(int machineOS, int hostStatus)
        {
            var imageKey = GetOSNameForImage(machineOS) + "_" + GetHostStatusForImage(hostStatus);
            // The cache is checked first; on a miss the resource is looked up once and its result,
            // even null, is stored.
            if (!ImageCache.TryGetValue(imageKey, out var imageSource))
            {
                imageSource = (ImageSource)System.Windows.Application.Current.TryFindResource(imageKey);
                ImageCache[imageKey] = imageSource;
            }

            return imageSource;
        }


        /// <summary>
        /// Builds the same key as GetMachineIcon plus a "_Share" suffix, for example
        /// "Mac_Offline_Share", and keeps a separate cache entry for it.
        /// </summary>
        public ImageSource GetSharedComputerMachineIcon(int machineOS, int hostStatus)
        {
            // Status 2 falls back to the icon without the share suffix.
            if (hostStatus == 2)
            {
                return GetMachineIcon(machineOS, hostStatus);
            }
            var imageKey = GetOSNameForImage(machineOS) + "_" + GetHostStatusForImage(hostStatus) + "_Share";
            if (!ImageCache.TryGetValue(imageKey, out var imageSource))
            {
                imageSource = (ImageSource)System.Windows.Application.Current.TryFindResource(imageKey);
                ImageCache[imageKey] = imageSource;
            }

            return imageSource;
        }

        /// <summary>
        /// Changes the local machine's entry in place: its status follows whether this machine is
        /// configured, and it sets the visibility flags and connected viewers that depend on it.
        /// </summary>
        private void UpdateSelfMachineDetails(List<RemoteHostModel> hostDetailsList, string requestedUser, bool isFullRefresh)
        {
            var localMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            // Matches on the ID from the "General Settings" section of the INI file.
            var selfComputerDetails = hostDetailsList.FirstOrDefault(x => x.MachineID == localMachineID &&
                                        (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == requestedUser)); //For Device Account only
            // A missing self machine is logged only on full refresh, which keeps incremental
            // updates from repeating the message.
            if (selfComputerDetails == null)
            {
                if (isFullRefresh)
                {
                    Log.WriteLogFile("SelfMachine not found in list");
                }
                return;
            }

            Log.WriteLogFile("SMB: " + selfComputerDetails.HostStatus.ToString());
            // On a configured machine a reported offline status (0) is raised to 1, and 2 is left
            // as is. An unconfigured machine is always forced to 0.
            if (RemotePCMainUI.GetInstance.IsMachineConfigured())
            {
                if (selfComputerDetails.HostStatus == 0)
                {
                    selfComputerDetails.HostStatus = 1;
                }
            }
            else
            {
                selfComputerDetails.HostStatus = 0;
            }
            Log.WriteLogFile("SMA : " + selfComputerDetails.HostStatus.ToString());

            // Status 0 leaves ShowSelfComputer unchanged, and UpdateOfflineStatus later reads that
            // value.
            if (selfComputerDetails.HostStatus != 0)
            {
                selfComputerDetails.ShowSelfComputer = Visibility.Visible;
            }

            // An in-session self machine gets the spinner and has its connected viewers filled,
            // with null as the second argument.
            if (selfComputerDetails.HostStatus == 2)
            {
                selfComputerDetails.ShowInsessionSpinIcon = Visibility.Visible;           
                RemotePCMainUI.GetInstance.PopulateSelfMachineConnectedViewers(selfComputerDetails, null);                               
            }
        }
        
        /// <summary>
        /// Sets every host's icon from its current status, so any status changes must happen before
        /// this runs.
        /// </summary>
        private void UpdateMachineIconsAndOtherProperties(List<RemoteHostModel> hostDetailsList)
        {
            hostDetailsList.ForEach(eachhost =>
            {
                eachhost.MachineIcon = GetMachineIcon(eachhost.HostOS, eachhost.HostStatus);
                // An empty or malformed time becomes default(DateTime).
                eachhost.HostRecentAccessTime = GetDateFormateForHRATime(eachhost.ViewerLastSessionTime);// convert string to date and asssign
            });
        }

        /// <summary>
        /// Handles only status-2 hosts.
        /// </summary>
        private void UpdateInSessionStatus(List<RemoteHostModel> hostDetailsList)
        {
            hostDetailsList.Where(eachhost => eachhost.HostStatus == 2).ToList().ForEach(eachhost =>
            {
                eachhost.ShowInsessionSpinIcon = Visibility.Visible;
                // The End Session button is hidden when the version check passes for the host's
                // version and OS, and shown otherwise.
                eachhost.ShowEndSession = RemotePCMainUI.GetInstance.VersionCheckForHostSupportM2O(eachhost.iHostVersion, eachhost.HostOS)
                                            ? Visibility.Collapsed : Visibility.Visible;
                // Keyed by host name, not machine ID.
                ClearBlockTimeIfAny(eachhost.HostName, eachhost.HostOS);                
            });
        }

        /// <summary>
        /// Wake-on-LAN is offered only for offline hosts that are not the self computer and that
        /// have a WakeOnLan value.
        /// </summary>
        private void UpdateOfflineStatus(List<RemoteHostModel> hostDetailsList)
        {
            hostDetailsList.Where(eachhost => eachhost.HostStatus == 0).ToList().ForEach(eachhost =>
            {
                if (eachhost.ShowSelfComputer == Visibility.Collapsed && !string.IsNullOrEmpty(eachhost.WakeOnLan))
                {
                    eachhost.ShowWakeOnLan = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Runs only for User accounts. proxyTopic is the user's own topic from the "AT" section.
        /// </summary>
        private void UpdateShareInfoForNonEntUsers(List<RemoteHostModel> hostDetailsList)
        {
            try
            {
                var configuredUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var proxyTopic = ConfigurationIniFile.GetInstance.Read(configuredUser, "AT");
                // Hosts owned by the user with Flag9 "1" get the share icon, which replaces the
                // icon set earlier.
                hostDetailsList.Where(x => x.UserName == proxyTopic && x.Flag9 == "1").ToList().ForEach(y =>
                {
                    y.MachineIcon = GetSharedComputerMachineIcon(y.HostOS, y.HostStatus);
                });

                // Every host owned by someone else gets GroupInfo "-3", overwriting whatever the
                // converter read.
                hostDetailsList.Where(x => x.UserName != proxyTopic).ToList().ForEach(y =>
                {
                    y.GroupInfo = "-3";
                });
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ USIFNEU [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Clears a stored ConnectAllowTime for a host. The INI section name is the host name, or
        /// its Base64 form for a non-Windows host whose name has special characters.
        /// </summary>
        public void ClearBlockTimeIfAny(string hostDesc, int machineOS)
        {
            var machine_id = hostDesc;
            if (machineOS != (int)OsBits.WINDOWS && UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc))
            {
                machine_id = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
            }
            // Writes an empty value only when one is stored, so nothing is written otherwise.
            if (!string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("ConnectAllowTime", machine_id)))
            {
                ConfigurationIniFile.GetInstance.Write("ConnectAllowTime", string.Empty, machine_id);
            }
        }

        /// <summary>
        /// If the in-session_indicator setting is "0" for the user who opened the app, in-session
        /// hosts are shown as online and flagged as such.
        /// </summary>
        private void UpdateInsessionIndicator(List<RemoteHostModel> hostDetailsList)
        {
            try
            {
                var userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (ConfigurationIniFile.GetInstance.Read("in-session_indicator", userName) == "0")
                {
                    hostDetailsList.Where(x => x.HostStatus == 2).ToList().ForEach(y =>
                    {
                        // The status change is what removes the spinner and in-session icon in the
                        // later passes.
                        y.HostStatus = 1; y.DisableInsessionIndicator = true;
                    });
                }                
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ UIIndicator [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Converts "yyyy-MM-dd HH:mm:ss" text to the compact "yyyyMMddHHmmss" form. Empty or
        /// unparseable input gives fourteen zeros.
        /// </summary>
        private string GetFormattedDateTime(string dateTimeString)
        {
            if (string.IsNullOrEmpty(dateTimeString?.Trim()))
            {
                return "00000000000000";
            }
            try
            {
                // Define the input format
                string inputFormat = "yyyy-MM-dd HH:mm:ss";

                // Parse the input date and time string
                DateTime parsedDateTime = DateTime.ParseExact(dateTimeString, inputFormat, System.Globalization.CultureInfo.InvariantCulture);

                // Format the parsed date and time to the desired output format
                return $"{parsedDateTime:yyyyMMddHHmmss}";
            }
            catch (Exception)
            { return "00000000000000"; }
        }

        /// <summary>
        /// Parses the same fixed, culture-invariant format and returns default(DateTime) for empty
        /// or invalid text instead of throwing.
        /// </summary>
        private DateTime GetDateFormateForHRATime(string recentAccessTime)
        {
            if (string.IsNullOrEmpty(recentAccessTime?.Trim()))
            {
                return new DateTime();
            }
            try
            {
                // Define the input format
                string inputFormat = "yyyy-MM-dd HH:mm:ss";

                // Parse the input date and time string
                return DateTime.ParseExact(recentAccessTime, inputFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            { return new DateTime(); }
        }

        /// <summary>
        /// Gives the OS part of the icon resource key.
        /// </summary>
        private string GetOSNameForImage(int hostOS)
        {
            var OSName = "";
            switch (hostOS)
            {
                case (int)OsBits.WINDOWS:
                    OSName = "Windows";
                    break;
                case (int)OsBits.MAC:
                    OSName = "Mac";
                    break;
                case (int)OsBits.ANDROID:
                    OSName = "Android";
                    break;
                case (int)OsBits.LINUX:
                    OSName = "Linux";
                    break;
                // Any OS value not listed uses the Windows icon.
                default:
                    OSName = "Windows";
                    break;
            }
            return OSName;
        }

        /// <summary>
        /// Gives the status part of the icon resource key.
        /// </summary>
        private string GetHostStatusForImage(int hostStatus)
        {
            var machineStatus = "";
            switch (hostStatus)
            {
                case (int)MachineStatus.ONLINE:
                    machineStatus = "Online";
                    break;
                case (int)MachineStatus.INSESSION:
                    machineStatus = "Insession";
                    break;
                // Every status other than ONLINE and INSESSION, including unknown values, maps to
                // "Offline".
                default:
                    machineStatus = "Offline";
                    break;
            }
            return machineStatus;
        }

        /// <summary>
        /// Returns a comma-separated margin string chosen by OS. Mac and Linux share a value, and
        /// any unlisted OS gets its own default.
        /// </summary>
        private string GetInsessionMargin(int hostOS)
        {
            string engin;
            switch (hostOS)
            {
                case (int)OsBits.WINDOWS:
                    engin = "34.5,14,0.5,0.5";
                    break;
                case (int)OsBits.MAC:
                    engin = "35,11.5,0,0";
                    break;
                case (int)OsBits.LINUX:
                    engin = "35,11.5,0,0";
                    break;
                case (int)OsBits.ANDROID:
                    engin = "35,12,0,0";
                    break;
                default:
                    engin = "36,11.5,0,0";
                    break;
            }
            return engin;
        }
    }
}
