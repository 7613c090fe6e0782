/*
 * Records client usage events as individual JSON text files and periodically uploads them in
 * batches. Each Capture method fills an AnalyticsJsonClass with common viewer fields read from the
 * INI configuration plus event-specific host details, then passes it to CreateAnalyticsJson, which
 * writes one timestamped .txt file per event into an Analytics folder under the application
 * configuration path. InitilizeAnalyticsTimer starts a background loop that runs
 * StartAnalyticsDataProcess at once and then every two minutes: it reads and deletes all pending
 * files, slices their contents into groups of at most 200 and posts each group as one JSON array.
 * The shared singleton and its _cts cancellation source connect that loop to Stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static System.Linq.Enumerable;

namespace GalviRio
{
    /// <summary>
    /// Event kinds accepted by CaptureAnalyticsData, whose switch sets type_id from the member name
    /// through ToString, so renaming a member changes the string that is sent. Members with no case
    /// in that switch (none, login_success, file_transfer_bytes and the ft_ members) still produce
    /// a file, but type_id stays null.
    /// </summary>
    public enum AnalitycsEventType
    {
        none,
        login_success,
        connect_after_retry,
        ui_refresh_click,
        connect_round_trip,
        video_chat_click,
        desktop_shortcut_click,
        cmd_connect_after_retry,
        whiteboard_click,
        redirect_mic_click,
        file_transfer_bytes,
        login_api_call,
        group_api_result,
        remote_print_click,
        create_group_api_result,
        rename_computer,
        remove_computer,
        bhs_enable,
        bri_enable,
        usb_redirection_click,
        dnd_h2v_click,
        dnd_v2h_click,
        copypaste_h2v_click,
        copypaste_v2h_click,
        ft_h2v_status,
        ft_v2h_status,
        ft_h2v_files_log,
        ft_v2h_files_log
    }
    public class AnalyticsData
    {
        private static object _lockAnalyticsObject = new object();
        private static AnalyticsData instance = null;
        public string strRemovedHostDetails = string.Empty;

        /// <summary>
        /// Creates the single shared instance lazily with double-checked locking. The outer null
        /// test skips the lock once the instance exists. The inner test stops two threads that both
        /// passed the outer test from each building their own instance.
        /// </summary>
        public static AnalyticsData GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockAnalyticsObject)
                    {
                        if (instance == null)
                        {
                            instance = new AnalyticsData();
                        }
                    }
                }
                return instance;
            }
        }



        /// <summary>
        /// Set by InitilizeAnalyticsTimer and cancelled by Stop. Each call to
        /// InitilizeAnalyticsTimer replaces it, so Stop reaches only the loop that was started
        /// last.
        /// </summary>
        public CancellationTokenSource _cts;
        /// <summary>
        /// Builds one record for EventType and writes it through CreateAnalyticsJson.
        /// strConnectionStatus and strDescription go into every record. strConnectionType and
        /// strConnectedproxy are read only for connect_after_retry, strRtt only for
        /// connect_round_trip and usb_redirection_click, and strViewerType only for
        /// remove_computer.
        /// </summary>
        public void CaptureAnalyticsData(AnalitycsEventType EventType, RemoteHostModel hostItem, string strConnectionType, string strConnectionStatus, string strDescription, string strConnectedproxy = "", string strRtt = "", string strViewerType = "")
        {
            // These fields are shared by every event. pt comes from two chained reads: the value
            // stored for Username under DesktopIconClick becomes the first argument of a second
            // Read in the AT section. rtt starts null, so it is left out of the JSON unless a case
            // below parses a value.
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                is_success = strConnectionStatus,
                desc = strDescription,
                pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                v_type = "Windows",
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings"),
                rtt = null,
            };

            // An event type with no case here keeps only the common fields and a null type_id, and
            // the record is still written after the switch.
            switch (EventType)
            {
                case AnalitycsEventType.connect_after_retry:
                    {
                        // Returns before anything is written when no host is given, because the
                        // proxy lookups and the version below dereference hostItem.
                        if (hostItem == null) return;
                        ajc.type_id = AnalitycsEventType.connect_after_retry.ToString();
                        ajc.conn_type = strConnectionType;
                        ajc.br_s = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                        ajc.h_ver = hostItem.Version;

                        // Proxy choice order: a non-empty strConnectedproxy wins; otherwise the
                        // ConnectedProxy value stored for the host's MachineID; if that is empty,
                        // HostBestProxy1 for the same MachineID. Example: with an empty argument,
                        // an empty ConnectedProxy and HostBestProxy1 set, pr_s takes the
                        // HostBestProxy1 value.
                        if (string.IsNullOrEmpty(strConnectedproxy))
                        {
                            if (!string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("ConnectedProxy", hostItem.MachineID)))
                            {
                                ajc.pr_s = ConfigurationIniFile.GetInstance.Read("ConnectedProxy", hostItem.MachineID);
                            }
                            else
                            {
                                ajc.pr_s = ConfigurationIniFile.GetInstance.Read("HostBestProxy1", hostItem.MachineID);
                            }
                        }
                        else
                        {
                            ajc.pr_s = strConnectedproxy;
                        }
                        // Maps the numeric HostOS to a label. Code 3 and any unlisted code leave
                        // h_type null, and the serializer then omits it.
                        switch (hostItem.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.ui_refresh_click:
                    {
                        ajc.type_id = AnalitycsEventType.ui_refresh_click.ToString();
                    }
                    break;
                case AnalitycsEventType.connect_round_trip:
                    {
                        // The same null-host guard applies here: with no host, no round-trip
                        // record is written at all.
                        if (hostItem == null) return;
                        ajc.type_id = AnalitycsEventType.connect_round_trip.ToString();
                        ajc.h_ver = hostItem.Version;
                        try
                        {
                            // An empty or null strRtt leaves rtt null. A non-numeric or
                            // out-of-range value such as "12ms" makes Convert.ToInt32 throw; the
                            // exception is logged and the record is still written without rtt.
                            if (!String.IsNullOrEmpty(strRtt))
                            {
                                ajc.rtt = Convert.ToInt32(strRtt);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Ex @ while adding rtt value [" + ex.ToString() + "]");
                        }
                        switch (hostItem.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.video_chat_click:
                    {
                        ajc.type_id = AnalitycsEventType.video_chat_click.ToString();
                    }
                    break;
                case AnalitycsEventType.desktop_shortcut_click:
                    {
                        ajc.type_id = AnalitycsEventType.desktop_shortcut_click.ToString();
                    }
                    break;
                case AnalitycsEventType.whiteboard_click:
                    {
                        // The whiteboard and microphone cases also return on a null host before
                        // reading Version and HostOS.
                        if (hostItem == null) return;
                        ajc.type_id = AnalitycsEventType.whiteboard_click.ToString();
                        ajc.h_ver = hostItem.Version;
                        switch (hostItem.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.redirect_mic_click:
                    {
                        if (hostItem == null) return;
                        ajc.type_id = AnalitycsEventType.redirect_mic_click.ToString();
                        ajc.h_ver = hostItem.Version;
                        switch (hostItem.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.usb_redirection_click:
                    {
                        ajc.type_id = AnalitycsEventType.usb_redirection_click.ToString();
                        // Unlike the guarded cases above, a null host does not stop this event.
                        // The ?. operator leaves h_ver null, and the switch below matches no case,
                        // so the record is written with neither host field.
                        ajc.h_ver = hostItem?.Version;
                        try
                        {
                            if (!String.IsNullOrEmpty(strRtt))
                            {
                                ajc.rtt = Convert.ToInt32(strRtt);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Ex @ while adding rtt value [" + ex.ToString() + "]");
                        }
                        // hostItem?.HostOS evaluates to null when there is no host, and null
                        // matches none of the constant cases.
                        switch (hostItem?.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.login_api_call:
                    {
                        ajc.type_id = AnalitycsEventType.login_api_call.ToString();
                    }
                    break;
                case AnalitycsEventType.group_api_result:
                    {
                        ajc.type_id = AnalitycsEventType.group_api_result.ToString();

                    }
                    break;
                case AnalitycsEventType.remote_print_click:
                    {
                        ajc.type_id = AnalitycsEventType.remote_print_click.ToString();

                    }
                    break;
                case AnalitycsEventType.create_group_api_result:
                    {
                        ajc.type_id = AnalitycsEventType.create_group_api_result.ToString();

                    }
                    break;
                case AnalitycsEventType.rename_computer:
                    {
                        // Returns on a null host, so the ?. operators that follow never meet null
                        // in this case.
                        if (hostItem == null) return;
                        ajc.type_id = AnalitycsEventType.rename_computer.ToString();
                        ajc.h_ver = hostItem?.Version;
                        switch (hostItem?.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.remove_computer:
                    {
                        // hostItem is not read here. h_ver is this client's own ProductVersion,
                        // h_type is fixed to Windows, and v_type comes from the strViewerType
                        // code.
                        ajc.type_id = AnalitycsEventType.remove_computer.ToString();
                        ajc.h_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                        ajc.h_type = "Windows";
                        // strViewerType is matched as a string. The empty default, or any unlisted
                        // code such as "3", keeps the v_type of Windows set at construction.
                        switch (strViewerType)
                        {
                            //Windows
                            case "1":
                                ajc.v_type = "Windows";
                                break;

                            //Mac
                            case "2":
                                ajc.v_type = "Mac";
                                break;

                            //Android
                            case "4":
                                ajc.v_type = "Android";
                                break;

                            //Ios
                            case "5":
                                ajc.v_type = "IOS";
                                break;

                            //Linux
                            case "6":
                                ajc.v_type = "Linux";
                                break;

                            //Web
                            case "7":
                                ajc.v_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.bhs_enable:
                    {
                        // Like usb_redirection_click, this case and bri_enable go ahead without a
                        // host and then omit h_ver and h_type.
                        ajc.type_id = AnalitycsEventType.bhs_enable.ToString();
                        ajc.h_ver = hostItem?.Version;
                        switch (hostItem?.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.bri_enable:
                    {
                        ajc.type_id = AnalitycsEventType.bri_enable.ToString();
                        ajc.h_ver = hostItem?.Version;
                        switch (hostItem?.HostOS)
                        {
                            case 3:
                                break;
                            //Windows
                            case 1:
                                ajc.h_type = "Windows";
                                break;

                            //Mac
                            case 2:
                                ajc.h_type = "Mac";
                                break;

                            //Android
                            case 4:
                                ajc.h_type = "Android";
                                break;

                            //Ios
                            case 5:
                                ajc.h_type = "IOS";
                                break;

                            //Linux
                            case 6:
                                ajc.h_type = "Linux";
                                break;

                            //Web
                            case 7:
                                ajc.h_type = "Web";
                                break;
                        }
                    }
                    break;
                case AnalitycsEventType.cmd_connect_after_retry:
                    {
                        ajc.type_id = AnalitycsEventType.cmd_connect_after_retry.ToString();
                    }
                    break;
                case AnalitycsEventType.dnd_h2v_click:
                    {
                        ajc.type_id = AnalitycsEventType.dnd_h2v_click.ToString();
                    }
                    break;
                case AnalitycsEventType.dnd_v2h_click:
                    {
                        ajc.type_id = AnalitycsEventType.dnd_v2h_click.ToString();
                    }
                    break;
                case AnalitycsEventType.copypaste_h2v_click:
                    {
                        ajc.type_id = AnalitycsEventType.copypaste_h2v_click.ToString();
                    }
                    break;
                case AnalitycsEventType.copypaste_v2h_click:
                    {
                        ajc.type_id = AnalitycsEventType.copypaste_v2h_click.ToString();
                    }
                    break;
            }
            CreateAnalyticsJson(ajc);
        }
        /// <summary>
        /// Builds the login result on its own, setting the type_id text directly rather than
        /// through the enum switch. No host or proxy fields are set.
        /// </summary>
        public void CaptureLoginClick(string strLoginStatus, string strDescription)
        {
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                type_id = "login_success",
                is_success = strLoginStatus,
                desc = strDescription,
                pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                v_type = "Windows",
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings")
            };
            CreateAnalyticsJson(ajc);
        }
        /// <summary>
        /// Records a group API failure with count fixed to "1". Its type_id text, group_api_fail,
        /// differs from the group_api_result string produced by CaptureAnalyticsData, so the two
        /// arrive as separate event kinds.
        /// </summary>
        public void CaptureGroupApiCall(string strErrorDescription)
        {
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                type_id = "group_api_fail",
                count = "1",
                desc = strErrorDescription,
                pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                v_type = "Windows",
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings")
            };
            CreateAnalyticsJson(ajc);
        }

        /// <summary>
        /// Builds a connection record outside the enum switch. The whole body sits inside try, so a
        /// null hostItem throws while the initializer reads hostItem.Version; the exception is
        /// logged and no file is written.
        /// </summary>
        public void CaptureConnectClick(RemoteHostModel hostItem, string strConnectionType, string strConnectionStatus, string strConnectedproxy = "")
        {
            try
            {
                AnalyticsJsonClass ajc = new AnalyticsJsonClass()
                {
                    type_id = "connect_after-retry",
                    is_success = strConnectionStatus,
                    conn_type = strConnectionType,
                    pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                    v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings"),
                    br_s = ConfigurationIniFile.GetInstance.Read("WB", "Broker"),
                    h_ver = hostItem.Version
                };
                // Uses the same proxy fallback order as the connect_after_retry case: an explicit
                // argument, then ConnectedProxy, then HostBestProxy1.
                if (string.IsNullOrEmpty(strConnectedproxy))
                {
                    if (!string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("ConnectedProxy", hostItem.MachineID)))
                    {
                        ajc.pr_s = ConfigurationIniFile.GetInstance.Read("ConnectedProxy", hostItem.MachineID);
                    }
                    else
                    {
                        ajc.pr_s = ConfigurationIniFile.GetInstance.Read("HostBestProxy1", hostItem.MachineID);
                    }
                }
                else
                {
                    ajc.pr_s = strConnectedproxy;
                }
                ajc.v_type = "Windows";
                // There is no case for code 3 here either; that code and any unlisted one leave
                // h_type null.
                switch (hostItem.HostOS)
                {
                    case 1:
                        ajc.h_type = "Windows";
                        break;
                    case 2:
                        ajc.h_type = "Mac";
                        break;
                    case 4:
                        ajc.h_type = "Android";
                        break;
                    case 5:
                        ajc.h_type = "IOS";
                        break;
                    case 6:
                        ajc.h_type = "Linux";
                        break;
                    case 7:
                        ajc.h_type = "Web";
                        break;
                }

                CreateAnalyticsJson(ajc);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CaptureConnectClick [" + ex.ToString() + "]");
            }
        }
        public void CaptureUIRefreshClick(string strConnectionStatus)
        {
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                type_id = "ui_refresh_click",
                v_type = "Windows",
                is_success = strConnectionStatus,
                pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings")

            };
            CreateAnalyticsJson(ajc);
        }
        public void CaptureVideoChatClick(string strConnectionStatus)
        {
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                type_id = "video_chat_click",
                is_success = strConnectionStatus,
                pt = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT"),
                v_type = "Windows",
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings")
            };
            CreateAnalyticsJson(ajc);
        }
        /// <summary>
        /// Sets only type_id, v_type and v_ver. Unlike the other builders, it does not read pt.
        /// </summary>
        public void CaptureDesktopShortcutConnectClick()
        {
            AnalyticsJsonClass ajc = new AnalyticsJsonClass()
            {
                type_id = "desktop_shortcut_click",
                v_type = "Windows",
                v_ver = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings")
            };
            CreateAnalyticsJson(ajc);
        }

        /// <summary>
        /// Serializes one record as indented JSON and writes it to its own file. Every Capture path
        /// ends here. Any serialization or I/O error is logged and that record is dropped, so
        /// callers never see an exception.
        /// </summary>
        public void CreateAnalyticsJson(AnalyticsJsonClass ajcObj)
        {
            try
            {
                string json = JsonConvert.SerializeObject(ajcObj, Formatting.Indented);

                // Built by plain concatenation, in the same way as in StartAnalyticsDataProcess,
                // so the writer and the uploader reach the same folder.
                string folderPath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "Analytics";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // The name carries local time down to milliseconds (yyyyMMdd_HHmmss_fff). Two
                // records written in the same millisecond get the same name, and File.WriteAllText
                // replaces the earlier file with the later one.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string fileName = "file_" + timestamp + ".txt";
                File.WriteAllText(Path.Combine(folderPath, fileName), json);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CreateAnlyticsJson [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs one upload pass: it collects and deletes every pending file, then sends the
        /// contents in batches. An empty or missing folder yields an empty list, so no request is
        /// made.
        /// </summary>
        public void StartAnalyticsDataProcess()
        {
            try
            {
                List<string> ReadAnalyticsRecords = ReadAllTextFiles(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "Analytics");
                int batchSize = 200; // 200 records per hit

                ProcessAnalyticsRecordInBatches(ReadAnalyticsRecords, batchSize);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CallAnalyticsApi [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Walks the list in consecutive slices taken with GetRange. Example: with 450 records and
        /// batchSize 200, it sends the slice at index 0 (200 records), then index 200 (200), and
        /// then Math.Min gives 50 for the last slice; it stops at processed = 450. batchSize must
        /// be positive, because with 0 each slice is empty and processed never advances.
        /// CallAnalyticsApi catches its own errors, so a failed batch does not stop the later ones.
        /// </summary>
        public void ProcessAnalyticsRecordInBatches(List<string> AnalyticsRecords, int batchSize)
        {
            try
            {
                int totalReadyForDeletion = AnalyticsRecords.Count;
                int processed = 0;
                while (processed < totalReadyForDeletion)
                {
                    int remainingArtifacts = totalReadyForDeletion - processed;
                    // Determine the size of the current batch
                    int currentBatchSize = Math.Min(batchSize, remainingArtifacts);

                    // Create the current batch
                    List<string> batch = AnalyticsRecords.GetRange(processed, currentBatchSize);

                    // Call the method to process the current batch
                    CallAnalyticsApi(batch);

                    // Update processed count
                    processed += currentBatchSize;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ProcessAnalyticsRecordInBatches [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Sends one batch as a single JSON array. Each record string is already a complete
        /// indented object, so joining them with commas inside brackets gives, for two records, [
        /// {…},{…} ]. The reply comes back through the ref jsonData and is only logged.
        /// </summary>
        public void CallAnalyticsApi(List<string> batch)
        {
            try
            {
                using (WEBAPI request = new WEBAPI(45000))
                {
                    string analyticsUrl = "http://203.0.113.10:8080/analytics/add/windows";
                    string jsonData = @"";
                    string bestProxyUrlResult = string.Empty;
                    // Despite its name, jsonResponse holds the request body being sent, not a
                    // reply.
                    string jsonResponse = $"[ {string.Join(",", batch)} ]";
                    request.ExecutePostURL(analyticsUrl, jsonResponse, ref jsonData, ref bestProxyUrlResult, true, RemotePCMainUI.SubscribeBy.Analytics);
                    Log.WriteLogFile("Analytics api result : [" + jsonData + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CallAnalyticsApi [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Returns the text of every .txt file in folderPath and deletes each file right after
        /// reading it. A file that fails to read is logged and left in place for the next pass. A
        /// missing folder is logged, and an empty list is returned.
        /// </summary>
        public List<string> ReadAllTextFiles(string folderPath)
        {
            List<string> contentsList = new List<string>();

            try
            {
                if (Directory.Exists(folderPath))
                {
                    // Only top-level .txt files are matched. GetFiles returns them in no
                    // guaranteed order, so batches need not follow the order the records were
                    // written.
                    string[] files = Directory.GetFiles(folderPath, "*.txt"); // Change the pattern if needed

                    foreach (string file in files)
                    {
                        try
                        {
                            string content = File.ReadAllText(file);
                            contentsList.Add(content);
                            // If Delete throws here, the content has already been added to the
                            // list and the file stays on disk, so it is read again on the next
                            // pass.
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Error reading file " + file + ": " + ex.ToString());
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Directory does not exist.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Analytics json data read [" + ex.ToString() + "]");
            }

            return contentsList;
        }
        /// <summary>
        /// Starts the upload loop on a thread-pool task and does not await it; errors inside are
        /// handled by the loop's own catch blocks. Each call creates a new source and a new loop,
        /// so two calls leave two loops running.
        /// </summary>
        public void InitilizeAnalyticsTimer()
        {
            try
            {
                _cts = new CancellationTokenSource();
                _ = Task.Run(async () => { await UpdateAnalyticsDataPeriodically(_cts.Token); });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ InitilizeAnalyticsTimer [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs one pass at once and then waits two minutes between passes. Cancellation during the
        /// delay throws TaskCanceledException and breaks the loop. Cancellation during a pass is
        /// noticed at the next while check. StartAnalyticsDataProcess catches its own errors, so an
        /// upload failure never ends the loop.
        /// </summary>
        private async Task UpdateAnalyticsDataPeriodically(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        StartAnalyticsDataProcess();

                        // Delay for a specified amount of time, observe cancellation during the delay
                        await Task.Delay(TimeSpan.FromMinutes(2), token);
                    }
                    catch (TaskCanceledException)
                    {
                        // Task was canceled, exit the loop
                        Log.WriteLogFile("Analytics updates cancelled");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ UpdateAnalyticsDataPeriodically [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Requests cancellation of the loop that InitilizeAnalyticsTimer started; the ?. makes
        /// this do nothing if the timer never started. A pass already running finishes first, and
        /// the delay that follows then throws at once and the loop exits.
        /// </summary>
        public void Stop()
        {
            try
            {
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Stop Analytics Timer [" + ex.ToString() + "]");
            }
        }
    }
}
