/*
 * Fetches this machine's enterprise policy from a web API and copies its settings into per-profile
 * keys of the INI configuration. It also applies policy updates and deletions that another process
 * pushes through named events plus INI keys. Every path ends in SavePolicySettings or
 * RemovePolicySettings, which write the keys, call GetFlag12JsonValue to read those same keys back
 * into a HOST_DETAILS_UPDATE JSON message, and then signal EVENT_UPDATE_FLAG12_TO_SERVICE. The
 * profile section name is the Username value in the DesktopIconClick section, re-read on each
 * call. The three Await methods block in endless loops, so each needs a thread of its own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// Singleton with no instance fields, so every member works through the shared INI file and
    /// named events rather than object state.
    /// </summary>
    public class EnterPrisePolicySettings
    {

        #region initialisation

        /// <summary>
        /// Guards the first creation of instance in GetInstance; it is static, so it exists before
        /// any instance does.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Stays null until the first GetInstance access creates the object.
        /// </summary>
        private static EnterPrisePolicySettings instance = null;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an object.
        /// </summary>
        private EnterPrisePolicySettings()
        {
        }

        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once the instance exists.
        /// The second test inside the lock stops two threads that both saw null from each creating
        /// an object.
        /// </summary>
        public static EnterPrisePolicySettings GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new EnterPrisePolicySettings();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Pulls the current policy for this machine over HTTP and stores it. Every exception ends
        /// in a catch as a log line, so the caller gets neither a result nor an error back. Success
        /// shows only as changed INI keys and the flag12 event raised by SavePolicySettings.
        /// </summary>
        public void GetPolicyInformation()
        {
            try
            {
                // Viewer-only installs skip everything, including the trigger-time write below.
                if (RemotePCMainUI.GetInstance.IsViewerOnly())
                    return;

                // Blocks the calling thread for 8 seconds before anything else, so a call on the
                // UI thread would freeze it that long.
                Thread.Sleep(8000);
                // The trigger time is recorded before the request, so it is written even when the
                // call then fails.
                RemotePCMainUI.GetInstance.WriteCurrentTriggerTime("PolicyTriggerTime");
                string strSystemMACID = String.Empty;
                // strProfile is the INI section that holds this user's policy keys. The helpers
                // repeat the same Username lookup, so they all write to this section as long as
                // that value does not change between calls.
                string strProfile = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The General Settings ID is appended to the URL as it stands, without encoding.
                // The event handlers match the same ID, trimmed, against pushed computer lists.
                strSystemMACID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

                string sAccessToken = string.Empty;
                string sProxyTopic = string.Empty;
                string sURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetPolicyInfo) + strSystemMACID;
                bool bResult = false;
                string sApiResult = string.Empty;
                string sWebException = string.Empty;

                // The token source depends on configuration state. A configured machine uses the
                // HostAT/HostPT pair from the profile section. Otherwise the proxy topic is read
                // from the AT section under a key named by the profile itself, and the token comes
                // from ViewerAT.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    sAccessToken = ConfigurationIniFile.GetInstance.Read("HostAT", strProfile);
                    sProxyTopic = ConfigurationIniFile.GetInstance.Read("HostPT", strProfile);
                }
                else
                {
                    sProxyTopic = ConfigurationIniFile.GetInstance.Read(strProfile, "AT");
                    sAccessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                }

                // Both values are URL-encoded, but the text returned by AppendProductCode is
                // appended as is. The request is a GET, so the token travels in the query string:
                // base URL + ID + "?token=...&proxy_topic=..." followed by that text.
                string strPostData = "token=" + HttpUtility.UrlEncode(sAccessToken) + "&proxy_topic=" + HttpUtility.UrlEncode(sProxyTopic) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                sURL = sURL + "?" + strPostData;

                // The WEBAPI object is disposed right after its single call. ExecuteGetUrl reports
                // success as its return value and fills sApiResult and sWebException through ref.
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    bResult = objWebAPI.ExecuteGetUrl(sURL, "", ref sApiResult, ref sWebException, RemotePCMainUI.SubscribeBy.Deafult);
                }
                // On success with a body, the body is parsed; on success with an empty body,
                // nothing happens. On failure with an empty body and an error text, the error is
                // logged and checked for the "not assigned" cases. When both are empty, it is only
                // logged. A failure with a non-empty body passes sWebException on, which
                // ParsePolicyWebException ignores when it is blank.
                if (bResult)
                {
                    if (!string.IsNullOrEmpty(sApiResult))
                    {
                        Log.WriteLogFile("PolicyApiResult [" + sApiResult.ToString() + "]");
                        // Malformed JSON throws here, before the inner try, so the outer catch
                        // logs it as "E @ GetPolicyInformation". A body of literal null gives a
                        // null rpClass; the rpClass.message access then lands in the inner catch.
                        RootPolicy rpClass = JsonConvert.DeserializeObject<RootPolicy>(sApiResult);
                        try
                        {
                            if (rpClass.message != null)
                            {
                                string policy_unique_id = string.Empty;
                                if (rpClass.message.policyInfo != null)
                                {
                                    // The five writes run in order, so an exception partway
                                    // through leaves the later keys unwritten, for example
                                    // ToString on a null policy_name or policy_unique_id. The
                                    // empty catch keeps such a failure from stopping the
                                    // policySettings save below. Only the three date and
                                    // description strings have a ?? fallback.
                                    try
                                    {
                                        ConfigurationIniFile.GetInstance.Write("policy_created_date", rpClass.message.policyInfo.created_date ?? string.Empty, strProfile);
                                        ConfigurationIniFile.GetInstance.Write("policy_modified_date", rpClass.message.policyInfo.modified_date ?? string.Empty, strProfile);
                                        ConfigurationIniFile.GetInstance.Write("policy_description", rpClass.message.policyInfo.policy_description ?? string.Empty, strProfile);
                                        ConfigurationIniFile.GetInstance.Write("policy_name", rpClass.message.policyInfo.policy_name.ToString(), strProfile);
                                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", rpClass.message.policyInfo.policy_unique_id.ToString(), strProfile);
                                        policy_unique_id = rpClass.message.policyInfo.policy_unique_id.ToString();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                // When the info writes succeed, policy_unique_id is already stored
                                // before SavePolicySettings runs. GetFlag12JsonValue inside it
                                // reads that key to choose between the policy and non-policy
                                // codes, so this order matters.
                                if (rpClass.message.policySettings != null)
                                {
                                    SavePolicySettings(rpClass);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ Deserialize message [" + e.ToString() + "]");
                        }
                    }
                }
                else if (string.IsNullOrEmpty(sApiResult) && !string.IsNullOrEmpty(sWebException))
                {
                    Log.WriteLogFile("Policy API call failed with error [" + sWebException + "]");
                    ParsePolicyWebException(sWebException);
                }
                else if (string.IsNullOrEmpty(sApiResult) && string.IsNullOrEmpty(sWebException))
                {
                    Log.WriteLogFile("Policy API call failed with error [" + sWebException + "]");
                }
                else
                {
                    ParsePolicyWebException(sWebException);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetPolicyInformation [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Null, empty or whitespace input does nothing, and only two substrings trigger cleanup.
        /// Contains is case-sensitive here, so differently cased text such as "Policy Not Assigned"
        /// is only logged, like any other error text.
        /// </summary>
        public void ParsePolicyWebException(string strWebException)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strWebException))
                {
                    if (strWebException.Contains("policy not assigned") || strWebException.Contains("policy details not found"))
                    {
                        Log.WriteLogFile("Policy not assigned to this computer, so removing the policy settings from ini file");
                        RemovePolicySettings();
                    }
                    else
                    {
                        Log.WriteLogFile("Policy API call failed with error [" + strWebException + "]");
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ParsePolicyWebException [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Writes each policy switch into the profile section as "1" or "0", then publishes flag12.
        /// It reads only the boolean flags and idle_timeout_minutes; Policy_unique_id and
        /// deployement_id are ignored, so callers store policy_unique_id themselves beforehand.
        /// rpClass.message.policySettings must be non-null. With no try here, exceptions reach the
        /// caller's catch, and any keys written before the throw stay written.
        /// </summary>
        private void SavePolicySettings(RootPolicy rpClass)
        {

            string SECTION_PROFILE = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            // With blank host screen on, the service is asked to install the display driver only
            // when InstallDisplayDriver is "0" or empty; any other value, such as "1", skips the
            // request, but both bhs keys are still set. With it off, no uninstall is requested
            // here; only the keys change to "0".
            if (rpClass.message.policySettings.blank_host_screen_insession)
            {
                string installConsoleStatus = ConfigurationIniFile.GetInstance.Read("InstallDisplayDriver", "General Settings");
                if (installConsoleStatus == "0" || string.IsNullOrEmpty(installConsoleStatus))
                {
                    EventsToService.GetInstance.NotifyBHSInstallUninstallToService(true);
                    Log.WriteLogFile("RPCBlankHostScreenInstall event set to service to install bhs driver");
                }
                ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "1", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("bhs_deployment", "1", SECTION_PROFILE);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "0", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("bhs_deployment", "0", SECTION_PROFILE);
            }
            // idle_timeout_minutes is written in both branches, so the stored minutes follow the
            // policy even when the timeout is off. GetFlag12JsonValue parses them only when
            // Idle_timeout_status is "1".
            if (rpClass.message.policySettings.idle_timeout_status)
            {
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", "1", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", rpClass.message.policySettings.idle_timeout_minutes.ToString(), SECTION_PROFILE);

            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", "0", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", rpClass.message.policySettings.idle_timeout_minutes.ToString(), SECTION_PROFILE);
            }
            if (rpClass.message.policySettings.remote_sound)
            {
                ConfigurationIniFile.GetInstance.Write("rs_deployment", "1", SECTION_PROFILE);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("rs_deployment", "0", SECTION_PROFILE);
            }
            // hide_tray also sets MinimizeTray in the shared General Settings section. Tray
            // toggling goes through Dispatcher.Invoke, which blocks until the UI thread has run
            // it, and is skipped when Application.Current is null.
            if (rpClass.message.policySettings.hide_tray)
            {
                Log.WriteLogFile("hide tray is true from policy, so hiding the tray");
                ConfigurationIniFile.GetInstance.Write("hideTray", "1", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "1", "General Settings");
                // bool.ToString returns "True" or "False" and is never empty, so this test passes
                // whenever hide_tray is true.
                if (!string.IsNullOrEmpty(rpClass.message.policySettings.hide_tray.ToString()))
                {
                    Application.Current?.Dispatcher.Invoke((Action)delegate
                    {
                        RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                    });
                    Log.WriteLogFile("Hide tray received from policy computer settings");
                }
            }
            else
            {
                // hideTray is cleared to an empty string rather than "0", matching what
                // RemovePolicySettings writes.
                ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");
                Application.Current?.Dispatcher.Invoke((Action)delegate
                {
                    RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                });
            }
            if (!rpClass.message.policySettings.file_transfer)
            {
                ConfigurationIniFile.GetInstance.Write("file_transfer", "0", SECTION_PROFILE);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("file_transfer", "1", SECTION_PROFILE);
            }

            if (rpClass.message.policySettings.lock_host_screen_onsession_end)
            {
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "1", SECTION_PROFILE);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "0", SECTION_PROFILE);
            }
            if (rpClass.message.policySettings.block_remote_input)
            {
                ConfigurationIniFile.GetInstance.Write("block_remote_input", "1", SECTION_PROFILE);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("block_remote_input", "0", SECTION_PROFILE);
            }
            // The key names "flag12_set " and "flag12_value " end in a space; anything that reads
            // them must use exactly the same strings.
            ConfigurationIniFile.GetInstance.Write("flag12_set ", "1", SECTION_PROFILE);
            // This must come after the writes above, because GetFlag12JsonValue builds its message
            // only from the INI keys and never sees rpClass.
            string s12Json = GetFlag12JsonValue();
            ConfigurationIniFile.GetInstance.Write("flag12_value ", s12Json, SECTION_PROFILE);
            // Opens or creates the named manual-reset event shared with the other process and sets
            // it. It stays signalled until the waiting side resets it, so flag12_value has to be
            // written before the Set, as it is here.
            EventWaitHandle m_objUpdateFlag12Event = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
            m_objUpdateFlag12Event.Set();
            Log.WriteLogFile("SPS event set : " + PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
        }

        /// <summary>
        /// Rebuilds the flag12 message from the stored INI keys. Under a policy (policy_unique_id
        /// set and not "nopolicy"), "1" maps to "3" and "0" to "2"; otherwise "1" stays "1" and "0"
        /// stays "0"; any other value gives "". The five codes become a compact Flag12JsonClass
        /// string, embedded as a string inside a HOST_DETAILS_UPDATE object. Returns that outer
        /// JSON, or "" if something throws before it is serialized.
        /// </summary>
        public string GetFlag12JsonValue(bool bDeletePolicy = false)
        {
            string strResult = string.Empty;
            try
            {
                string bhsValue = string.Empty;
                string rsValue = string.Empty;
                string ftValue = string.Empty;
                string lsValue = string.Empty;
                string briValue = string.Empty;
                string remote_policy_id = string.Empty;
                string currentUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                remote_policy_id = ConfigurationIniFile.GetInstance.Read("policy_unique_id", currentUser);
                bool blankHostScreen = false;
                bool remoteSoundScreen = false;
                bool idle_timeout_status = false;
                int idle_timeout_for_minutes = 0;
                bool lock_host_screen_onsession_end = false;
                bool file_transfer = false;
                bool block_remote_input = false;
                Log.WriteLogFile("FetchFlag12JsonValue - policy_unique_id [" + remote_policy_id + "]");
                // Example under a policy: bhs_deploy_insession "1", rs_deployment "0",
                // file_transfer "1" and the other two keys empty give bhs "3", rs "2", ft "3", ls
                // "" and bri "". The matching booleans go into the settings object sent at the
                // end.
                if (!string.IsNullOrEmpty(remote_policy_id) && remote_policy_id != "nopolicy")
                {
                    //under policy
                    if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", currentUser) == "1")
                    {
                        bhsValue = "3";
                        blankHostScreen = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", currentUser) == "0")
                    {
                        bhsValue = "2";
                        blankHostScreen = false;
                    }
                    else
                    {
                        bhsValue = "";
                        blankHostScreen = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("rs_deployment", currentUser) == "1")
                    {
                        rsValue = "3";
                        remoteSoundScreen = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("rs_deployment", currentUser) == "0")
                    {
                        rsValue = "2";
                        remoteSoundScreen = false;
                    }
                    else
                    {
                        rsValue = "";
                        remoteSoundScreen = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("file_transfer", currentUser) == "1")
                    {
                        ftValue = "3";
                        file_transfer = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("file_transfer", currentUser) == "0")
                    {
                        ftValue = "2";
                        file_transfer = false;
                    }
                    else
                    {
                        ftValue = "";
                        file_transfer = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", currentUser) == "1")
                    {
                        lsValue = "3";
                        lock_host_screen_onsession_end = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", currentUser) == "0")
                    {
                        lsValue = "2";
                        lock_host_screen_onsession_end = false;
                    }
                    else
                    {
                        lsValue = "";
                        lock_host_screen_onsession_end = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("block_remote_input", currentUser) == "1")
                    {
                        briValue = "3";
                        block_remote_input = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("block_remote_input", currentUser) == "0")
                    {
                        briValue = "2";
                        block_remote_input = false;
                    }
                    else
                    {
                        briValue = "";
                        block_remote_input = false;
                    }
                }
                else
                {
                    if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", currentUser) == "1")
                    {
                        bhsValue = "1";
                        blankHostScreen = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", currentUser) == "0")
                    {
                        bhsValue = "0";
                        blankHostScreen = false;
                    }
                    else
                    {
                        bhsValue = "";
                        blankHostScreen = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("rs_deployment", currentUser) == "1")
                    {
                        rsValue = "1";
                        remoteSoundScreen = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("rs_deployment", currentUser) == "0")
                    {
                        rsValue = "0";
                        remoteSoundScreen = false;
                    }
                    else
                    {
                        rsValue = "";
                        // Unlike the other four switches, a missing rs_deployment outside a policy
                        // leaves remoteSoundScreen true, while rsValue is still "".
                        remoteSoundScreen = true;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("file_transfer", currentUser) == "1")
                    {
                        ftValue = "1";
                        file_transfer = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("file_transfer", currentUser) == "0")
                    {
                        ftValue = "0";
                        file_transfer = false;
                    }
                    else
                    {
                        ftValue = "";
                        file_transfer = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", currentUser) == "1")
                    {
                        lsValue = "1";
                        lock_host_screen_onsession_end = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", currentUser) == "0")
                    {
                        lsValue = "0";
                        lock_host_screen_onsession_end = false;
                    }
                    else
                    {
                        lsValue = "";
                        lock_host_screen_onsession_end = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("block_remote_input", currentUser) == "1")
                    {
                        briValue = "1";
                        block_remote_input = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("block_remote_input", currentUser) == "0")
                    {
                        briValue = "0";
                        block_remote_input = false;
                    }
                    else
                    {
                        briValue = "";
                        block_remote_input = false;
                    }
                }
                // The inner string is built even when it is discarded below. It holds the keys rs,
                // ls, bri, bhs and ft with the codes chosen above.
                string flag12JsonString = CreateAndRetrieveFlag12Json(bhsValue, rsValue, ftValue, lsValue, briValue);
                Flag12updateclass flag12UpdateClass = new Flag12updateclass();
                Flag12msgdetails flag12Msgdetails = new Flag12msgdetails();
                flag12UpdateClass.message_type = "HOST_DETAILS_UPDATE";
                // When all five codes are empty, bDeletePolicy is forced true, so flag12 goes out
                // as "". That is the same result RemovePolicySettings asks for by passing true.
                // For example, a profile with none of the switch keys stored sends an empty
                // flag12.
                if (bhsValue == "" && rsValue == "" && ftValue == "" && lsValue == "" && briValue == "")
                {
                    bDeletePolicy = true;
                    Log.WriteLogFile("Since all values are null, making flag12 value null");
                }
                if (!bDeletePolicy)
                {
                    flag12Msgdetails.flag12 = flag12JsonString;
                }
                else
                {
                    flag12Msgdetails.flag12 = "";
                }
                flag12UpdateClass.details = flag12Msgdetails;
                // strResult is set here, before the idle and settings steps, so a later exception
                // still returns the message but skips the settings update thread.
                strResult = JsonConvert.SerializeObject(flag12UpdateClass);
                Log.WriteLogFile("Flag12 JsonString [" + strResult + "]");
                if (ConfigurationIniFile.GetInstance.Read("Idle_timeout_status", currentUser) == "1")
                {
                    idle_timeout_status = true;
                }
                else
                {
                    idle_timeout_status = false;
                }
                if (idle_timeout_status)
                {
                    // Runs only when Idle_timeout_status is "1". A non-numeric
                    // idle_timeout_minutes makes Convert.ToInt32 throw, which the catch logs as
                    // E@FF12; no settings thread is started then.
                    idle_timeout_for_minutes = Convert.ToInt32(ConfigurationIniFile.GetInstance.Read("idle_timeout_minutes", currentUser));
                }
                // file_transfer is recomputed here and overrides the value mapped above: anything
                // except "0", an empty key included, counts as true. RemovePolicySettings writes
                // "1", which also gives true.
                if (ConfigurationIniFile.GetInstance.Read("file_transfer", currentUser) == "0")
                {
                    file_transfer = false;
                }
                else
                {
                    file_transfer = true;
                }
                // Unlike the flag12 codes, this object carries plain booleans and minutes.
                // deployement_id is set to empty here.
                PerformanceHostComputerSettings performanceHostComputerSettings = new PerformanceHostComputerSettings();
                performanceHostComputerSettings.blank_host_screen_insession = blankHostScreen;
                performanceHostComputerSettings.remote_sound = remoteSoundScreen;
                performanceHostComputerSettings.idle_timeout_status = idle_timeout_status;
                performanceHostComputerSettings.idle_timeout_minutes = idle_timeout_for_minutes;
                performanceHostComputerSettings.lock_host_screen_onsession_end = lock_host_screen_onsession_end;
                performanceHostComputerSettings.file_transfer = file_transfer;
                performanceHostComputerSettings.block_remote_input = block_remote_input;
                performanceHostComputerSettings.Policy_unique_id = remote_policy_id;
                performanceHostComputerSettings.deployement_id = string.Empty;

                // Hands the settings to RemotePCMainUI.UpdatePerformanceHostJsonComputerSetting
                // through ThreadFunctions.CreateObjectParameterThread, passing the
                // PolicyComputerSettingsUpdateThread slot by ref. This also runs on the removal
                // path, so a removed policy still sends updated settings.
                ThreadFunctions.CreateObjectParameterThread(RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonComputerSetting, ref RemotePCMainUI.GetInstance.objListOfThreads.PolicyComputerSettingsUpdateThread, performanceHostComputerSettings);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E@FF12 [" + e.ToString() + "]");
            }
            return strResult;
        }

        /// <summary>
        /// Serializes the five codes with Formatting.None, giving a single-line string to nest
        /// inside the outer message. On an error it logs and returns "", which the caller embeds as
        /// it is.
        /// </summary>
        public string CreateAndRetrieveFlag12Json(string bhs_deployement, string rs_deployement, string ft_deployement, string ls_deployement, string bri_deployement)
        {
            string str = string.Empty;
            try
            {
                Flag12JsonClass flag12 = new Flag12JsonClass();
                flag12.bhs = bhs_deployement;
                flag12.rs = rs_deployement;
                flag12.ft = ft_deployement;
                flag12.ls = ls_deployement;
                flag12.bri = bri_deployement;
                str = JsonConvert.SerializeObject(flag12, Formatting.None);
                Log.WriteLogFile("Flag12 JsonString after serialize [" + str + "]");
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E@CRF12 [" + e.ToString() + "]");
            }
            return str;
        }

        /// <summary>
        /// Endless listener for EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE that runs
        /// HandleComputerPolicySettingUpdate on this thread for each signal. Errors while waiting
        /// or handling are logged by the inner catch and waiting resumes. The outer catch only sees
        /// failures to create the handle; it stops after the fifth, each followed by a 1-second
        /// sleep. A ThreadAbortException closes the handle and leaves.
        /// </summary>
        public void AwaitPolicySettingUpdateForComputerEvent()
        {
            int icount = 0;
            while (true)
            {
                try
                {
                        EventWaitHandle objFromServiceComputerSettingsEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                                objFromServiceComputerSettingsEvent.WaitOne();
                                Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                                // The event is manual-reset, so without this Reset WaitOne would
                                // return at once and the handler would run over and over.
                                // Resetting before the handler means a Set that arrives during
                                // handling stays signalled and is picked up by the next WaitOne.
                                objFromServiceComputerSettingsEvent.Reset();
                                HandleComputerPolicySettingUpdate();
                            }
                            catch (ThreadAbortException)
                            {
                                objFromServiceComputerSettingsEvent.Close();
                                objFromServiceComputerSettingsEvent = null;
                                return;
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile("Exception at AwaitPolicySettingUpdateForComputerEvent: [" + e.ToString() + "]");
                            }
                        }
                }

                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    icount++;
                    Log.WriteLogFile("Exception while AwaitPolicySettingUpdateForComputerEvent  (" + icount + ") at AwaitPolicySettingUpdateForComputerEvent: " + e.ToString());
                    if (icount < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles one pushed change to computer assignments. The payload comes from the
        /// PolicySettingComputer key, in the section named by the Username value held in strMacId.
        /// The key is read up to four times, with a 1-second sleep after each empty read (icount 0
        /// to 3), then used whatever it holds. A null deserialization result skips the rest. A null
        /// assigned_computers or unassigned_computers list makes FirstOrDefault throw, which is
        /// logged as E @ HPSU.
        /// </summary>
        public void HandleComputerPolicySettingUpdate()
        {
            try
            {
                int icount = 0;
                string strMacId, strPolicySettingComputer;
                while (true)
                {
                    strMacId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    strPolicySettingComputer = ConfigurationIniFile.GetInstance.Read("PolicySettingComputer", strMacId);
                    if (!string.IsNullOrEmpty(strPolicySettingComputer))
                        break;

                    Thread.Sleep(1000);
                    if (icount >= 3)
                    {
                        Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent - PolicySettingComputer value came null from service");
                        break;
                    }

                    icount++;
                }

                Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent - PolicySettingComputer [" + strPolicySettingComputer + "]");
                UPDATEPOLICYSETTINGCOMPUTERS objPOLICYSPSCOMP = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGCOMPUTERS>(strPolicySettingComputer);
                if (objPOLICYSPSCOMP != null)
                {
                    System.Collections.Generic.List<string> arrAssignedComputers = objPOLICYSPSCOMP.assigned_computers;
                    System.Collections.Generic.List<string> arrUnAssignedComputers = objPOLICYSPSCOMP.unassigned_computers;
                    // The local ID is trimmed, but list entries are compared with exact,
                    // case-sensitive equality, so an entry with extra spaces or different case
                    // does not match.
                    string SystemMACID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    string strAssigend = string.Empty;
                    strAssigend = arrAssignedComputers.FirstOrDefault((string s) => s == SystemMACID);
                    string strUnAssigend = string.Empty;
                    strUnAssigend = arrUnAssignedComputers.FirstOrDefault((string s) => s == SystemMACID);

                    // For an assigned machine, the pushed policy_id is stored first so that
                    // GetFlag12JsonValue, run inside SavePolicySettings, uses the policy codes
                    // when that id is non-empty and not "nopolicy". The settings are copied into a
                    // RootPolicy to reuse the web-reply save path. policyInfo stays empty, so no
                    // name or date keys are written.
                    if (!string.IsNullOrEmpty(strAssigend))
                    {
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", objPOLICYSPSCOMP.policy_id, strMacId);
                        if (objPOLICYSPSCOMP.settings != null)
                        {
                            RootPolicy rpClass = new RootPolicy();
                            rpClass.message = new PolicyMessage();
                            rpClass.message.policyInfo = new PolicyInfo();
                            rpClass.message.policySettings = new PolicySettings();
                            rpClass.message.policySettings.blank_host_screen_insession = objPOLICYSPSCOMP.settings.blank_host_screen_insession;
                            rpClass.message.policySettings.idle_timeout_status = objPOLICYSPSCOMP.settings.idle_timeout_status;
                            rpClass.message.policySettings.idle_timeout_minutes = objPOLICYSPSCOMP.settings.idle_timeout_minutes;
                            rpClass.message.policySettings.remote_sound = objPOLICYSPSCOMP.settings.remote_sound;
                            rpClass.message.policySettings.hide_tray = objPOLICYSPSCOMP.settings.hide_tray;
                            rpClass.message.policySettings.file_transfer = objPOLICYSPSCOMP.settings.file_transfer;
                            rpClass.message.policySettings.lock_host_screen_onsession_end = objPOLICYSPSCOMP.settings.lock_host_screen_onsession_end;
                            rpClass.message.policySettings.block_remote_input = objPOLICYSPSCOMP.settings.block_remote_input;
                            rpClass.message.policySettings.Policy_unique_id = objPOLICYSPSCOMP.policy_id;
                            SavePolicySettings(rpClass);
                        }
                    }
                    // This test runs independently of the assigned case. An ID found in both lists
                    // is first saved and then removed, so removal wins.
                    if (!string.IsNullOrEmpty(strUnAssigend))
                    {
                        RemovePolicySettings();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HPSU [" + e.ToString() + "]");
            }

        }

        /// <summary>
        /// Returns the profile to the no-policy state. It clears policy_unique_id and the switch
        /// keys, sets MinimizeTray to "0" and file_transfer to "1", refreshes the tray icon, and
        /// then publishes an empty flag12, the way SavePolicySettings publishes a full one.
        /// policy_name, policy_description and the date keys are left in place. Exceptions are
        /// logged here and do not reach the caller.
        /// </summary>
        private void RemovePolicySettings()
        {
            try
            {
                string SECTION_PROFILE = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("policy_unique_id", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");
                Application.Current?.Dispatcher.Invoke((Action)delegate
                {
                    RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                });
                Log.WriteLogFile("Hide tray received from policy computer settings");
                ConfigurationIniFile.GetInstance.Write("file_transfer", "1", SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("block_remote_input", string.Empty, SECTION_PROFILE);
                ConfigurationIniFile.GetInstance.Write("flag12_set ", "1", SECTION_PROFILE);
                // Passing true forces an empty flag12. Trace: policy_unique_id is now empty, so
                // the non-policy mapping runs. Only file_transfer is "1", giving ft "1" and "" for
                // the rest, yet flag12 comes out "" because of the flag. Idle_timeout_status is
                // empty, so the minutes are never parsed and cannot throw.
                string s12Json = GetFlag12JsonValue(true);
                ConfigurationIniFile.GetInstance.Write("flag12_value ", s12Json, SECTION_PROFILE);
                EventWaitHandle m_objUpdateFlag12Event = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
                m_objUpdateFlag12Event.Set();
                Log.WriteLogFile("RPS event set : " + PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ RemovePolicySettings [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Same listener pattern as AwaitPolicySettingUpdateForComputerEvent, here for
        /// EVENT_POLICY_SETTING_FROM_SERVICE and HandlePolicySettingUpdate. Errors are logged by
        /// message only, without the stack trace.
        /// </summary>
        public void AwaitPolicySettingUpdateEvent()
        {
            int icount = 0;
            while (true)
            {
                try
                {
                        EventWaitHandle objFromServiceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("AwaitPolicySettingUpdateEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                                objFromServiceEvent.WaitOne();
                                Log.WriteLogFile("AwaitPolicySettingUpdateEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                                objFromServiceEvent.Reset();
                                HandlePolicySettingUpdate();
                            }
                            catch (ThreadAbortException)
                            {
                                objFromServiceEvent.Close();
                                objFromServiceEvent = null;
                                return;
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile("Exception at AwaitPolicySettingUpdateEvent: " + e.Message);
                            }
                        }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    icount++;
                    Log.WriteLogFile("Exception while AwaitPolicySettingUpdateEvent  (" + icount + ") at AwaitPolicySettingUpdateEvent: " + e.Message);
                    if (icount < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Like HandleComputerPolicySettingUpdate, but reads the PolicySetting key and looks only
        /// at assigned_computers. A machine missing from the list is left unchanged, since nothing
        /// here removes a policy. It uses the same four-read wait, and a null list likewise throws
        /// into the catch.
        /// </summary>
        public void HandlePolicySettingUpdate()
        {
            try
            {
                int icount = 0;
                string strMacId, strPolicySetting;
                while (true)
                {
                    strMacId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    strPolicySetting = ConfigurationIniFile.GetInstance.Read("PolicySetting", strMacId);
                    if (!string.IsNullOrEmpty(strPolicySetting))
                        break;

                    Thread.Sleep(1000);
                    if (icount >= 3)
                    {
                        Log.WriteLogFile("AwaitPolicySettingUpdateEvent - PolicySettingComputerResponse value null from service");
                        break;
                    }

                    icount++;
                }

                Log.WriteLogFile("AwaitPolicySettingUpdateEvent - PolicySetting [" + strPolicySetting + "]");
                UPDATEPOLICYSETTINGS objPOLICYSPS = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGS>(strPolicySetting);
                if (objPOLICYSPS != null)
                {
                    System.Collections.Generic.List<string> arrAssignedComputers = objPOLICYSPS.assigned_computers;
                    string SystemMACID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    string strAssigend = string.Empty;
                    strAssigend = arrAssignedComputers.FirstOrDefault((string s) => s == SystemMACID);
                    if (!string.IsNullOrEmpty(strAssigend))
                    {
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", objPOLICYSPS.policy_id, strMacId);
                        if (objPOLICYSPS.settings != null)
                        {
                            RootPolicy rpClass = new RootPolicy();
                            rpClass.message = new PolicyMessage();
                            rpClass.message.policyInfo = new PolicyInfo();
                            rpClass.message.policySettings = new PolicySettings();
                            rpClass.message.policySettings.blank_host_screen_insession = objPOLICYSPS.settings.blank_host_screen_insession;
                            rpClass.message.policySettings.idle_timeout_status = objPOLICYSPS.settings.idle_timeout_status;
                            rpClass.message.policySettings.idle_timeout_minutes = objPOLICYSPS.settings.idle_timeout_minutes;
                            rpClass.message.policySettings.remote_sound = objPOLICYSPS.settings.remote_sound;
                            rpClass.message.policySettings.hide_tray = objPOLICYSPS.settings.hide_tray;
                            rpClass.message.policySettings.file_transfer = objPOLICYSPS.settings.file_transfer;
                            rpClass.message.policySettings.lock_host_screen_onsession_end = objPOLICYSPS.settings.lock_host_screen_onsession_end;
                            rpClass.message.policySettings.block_remote_input = objPOLICYSPS.settings.block_remote_input;
                            rpClass.message.policySettings.Policy_unique_id = objPOLICYSPS.policy_id;
                            SavePolicySettings(rpClass);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ PSU [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Listener for EVENT_DELTE_POLICY_FROM_SERVICE that calls HandlePolicyDelete, with the
        /// same reset order, five-failure retry and abort handling as the other two Await methods.
        /// </summary>
        public void AwaitPolicyDeleteEvent()
        {
            int icount = 0;
            while (true)
            {
                try
                {
                        EventWaitHandle objPolicyDeleteFromServiceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("AwaitPolicyDeleteEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                                objPolicyDeleteFromServiceEvent.WaitOne();
                                Log.WriteLogFile("AwaitPolicyDeleteEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                                objPolicyDeleteFromServiceEvent.Reset();
                                HandlePolicyDelete();
                            }
                            catch (ThreadAbortException)
                            {
                                objPolicyDeleteFromServiceEvent.Close();
                                objPolicyDeleteFromServiceEvent = null;
                                return;
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile("Exception at AwaitPolicyDeleteEvent: " + e.Message);
                            }
                        }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    icount++;
                    Log.WriteLogFile("Exception while AwaitPolicyDeleteEvent  (" + icount + ") at AwaitPolicyDeleteEvent: " + e.Message);
                    if (icount < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the DeletePolicy key with the same four-read wait. Settings are removed only when
        /// type is exactly "DELETE_POLICY_SETTINGS" and policy_id equals the stored
        /// policy_unique_id. A delete naming any other id leaves the INI unchanged.
        /// </summary>
        public void HandlePolicyDelete()
        {
            try
            {
                int icount = 0;
                string strMacId, strPolicyDeleteResponse;
                while (true)
                {
                    strMacId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    strPolicyDeleteResponse = ConfigurationIniFile.GetInstance.Read("DeletePolicy", strMacId);
                    if (!string.IsNullOrEmpty(strPolicyDeleteResponse))
                        break;

                    Thread.Sleep(1000);
                    if (icount >= 3)
                    {
                        Log.WriteLogFile("AwaitPolicyDeleteEvent - DeletePolicy value came null from service");
                        break;
                    }

                    icount++;
                }

                Log.WriteLogFile("AwaitPolicyDeleteEvent - DeletePolicy [" + strPolicyDeleteResponse + "]");
                DELETEPOLICYSETTINGS objDeletePolicy = JsonConvert.DeserializeObject<DELETEPOLICYSETTINGS>(strPolicyDeleteResponse);
                if (objDeletePolicy != null)
                {
                    string policy_unique_id = ConfigurationIniFile.GetInstance.Read("policy_unique_id", strMacId);
                    if (objDeletePolicy.type == "DELETE_POLICY_SETTINGS" && objDeletePolicy.policy_id == policy_unique_id)
                    {
                        RemovePolicySettings();
                        Log.WriteLogFile("AwaitPolicyDeleteEvent - Removed Policy settings");
                    }

                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HPD [" + e.ToString() + "]");
            }
        }
    }

    /// <summary>
    /// The message part of the policy API reply. Either property can be null, and
    /// GetPolicyInformation checks both before use.
    /// </summary>
    public class PolicyMessage
    {
        public PolicyInfo policyInfo
        {
            get;
            set;
        }
        public PolicySettings policySettings
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Serialized by CreateAndRetrieveFlag12Json into the inner flag12 string, with the property
    /// names as the JSON keys. Each value is "", "0" or "1" without a policy, and "2" or "3" under
    /// one.
    /// </summary>
    public class Flag12JsonClass
    {
        public string rs
        {
            get;
            set;
        }
        public string ls
        {
            get;
            set;
        }
        public string bri
        {
            get;
            set;
        }
        public string bhs
        {
            get;
            set;
        }
        public string ft
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Outer message built by GetFlag12JsonValue, which sets message_type to HOST_DETAILS_UPDATE.
    /// Newtonsoft serializes these public fields just as it does properties.
    /// </summary>
    public class Flag12updateclass
    {
        public string message_type;
        public Flag12msgdetails details;
    }
    /// <summary>
    /// flag12 carries the compact Flag12JsonClass text as a string value, so a receiver has to
    /// parse it a second time. An empty string means no flag values.
    /// </summary>
    public class Flag12msgdetails
    {
        public string flag12;
    }
    /// <summary>
    /// Policy metadata from the web reply. GetPolicyInformation copies each field into a policy_*
    /// key of the same name; the dates and description fall back to "" when null, but the name and
    /// unique id do not.
    /// </summary>
    public class PolicyInfo
    {
        public string policy_unique_id
        {
            get;
            set;
        }
        public string policy_name
        {
            get;
            set;
        }
        public string policy_description
        {
            get;
            set;
        }
        public string created_date
        {
            get;
            set;
        }
        public string modified_date
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Filled either from the web reply's policySettings or field by field from a pushed payload.
    /// Boolean fields missing from the JSON stay false, which SavePolicySettings writes as "0".
    /// SavePolicySettings does not read Policy_unique_id or deployement_id.
    /// </summary>
    public class PolicySettings
    {
        public bool blank_host_screen_insession
        {
            get;
            set;
        }
        public bool idle_timeout_status
        {
            get;
            set;
        }
        public int idle_timeout_minutes
        {
            get;
            set;
        }
        public bool remote_sound
        {
            get;
            set;
        }
        public bool hide_tray
        {
            get;
            set;
        }
        public bool lock_host_screen_onsession_end
        {
            get;
            set;
        }
        public bool block_remote_input
        {
            get;
            set;
        }
        public bool file_transfer
        {
            get;
            set;
        }
        public string Policy_unique_id
        {
            get;
            set;
        }
        public string deployement_id
        {
            get;
            set;
        }

    }
    /// <summary>
    /// Top-level shape of the policy API reply. GetPolicyInformation reads only message from it.
    /// </summary>
    public class RootPolicy
    {
        public string status
        {
            get;
            set;
        }
        public int code
        {
            get;
            set;
        }
        public PolicyMessage message
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Payload taken from the PolicySettingComputer key. The two lists hold machine IDs that are
    /// compared with the trimmed General Settings ID. settings is copied field by field into
    /// PolicySettings, and HandleComputerPolicySettingUpdate does not check type.
    /// </summary>
    public class UPDATEPOLICYSETTINGCOMPUTERS
    {
        public System.Collections.Generic.List<string> assigned_computers
        {
            get;
            set;
        }
        public System.Collections.Generic.List<string> unassigned_computers
        {
            get;
            set;
        }
        public DeployementSettings settings
        {
            get;
            set;
        }
        public string policy_id
        {
            get;
            set;
        }
        public string type
        {
            get;
            set;
        }
    }
}
