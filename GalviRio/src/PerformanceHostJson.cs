/*
 * Keeps a settings JSON file and a proxy-server JSON file in an application data subfolder in step
 * with login, configuration, preference and policy changes, and runs a client that reads text
 * lines from a local named pipe. PerformanceHostJson is a lazily created singleton; its
 * constructor fixes the file paths, then creates or repairs the settings file and writes the proxy
 * list. Each settings update method follows one path: take the update lock, read and deserialize
 * the file, patch some fields, and serialize the whole object back, but only when the static
 * IsUpdateJsonFile flag was set at first access. RPCAcessDetailsNotificationPipe owns one
 * NamedPipeClientStream at a time, connects on a background thread and passes each received line
 * to the main UI object, retrying only for one pipe name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows;

namespace GalviRio
{
    public class PerformanceHostJson
    {
        /// <summary>
        /// Folder under the application data path that holds both JSON files; it is set once in the
        /// constructor and ends in a backslash, so file names are appended directly.
        /// </summary>
        private string PerformanceHostSettingsJsonDirectory = string.Empty;
        private string PerformanceHostSettingsJsonFile = string.Empty;
        private string PerformanceHostProxySettingsJsonFile = string.Empty;

        /// <summary>
        /// Guards the one-time creation of instance in GetInstance.
        /// </summary>
        private static object _lockObjectPerformanceHost = new object();
        private static PerformanceHostJson instance = null;

        /// <summary>
        /// Serializes reads and writes of settings.json across threads; it is static, so every
        /// thread sharing the singleton uses the same lock.
        /// </summary>
        private static object lockCreateReadPerformanceHostSettingsJsonFile = new object();
        /// <summary>
        /// Taken only around writing proxySettings.json, so it never contends with settings.json
        /// access.
        /// </summary>
        private static object lockCreateReadPerformanceHostProxySettingsJsonFile = new object();

        /// <summary>
        /// Held for a whole read-modify-write cycle in each settings update method, so two updates
        /// can't read the same old content and then overwrite each other's changes. Locks nest in
        /// one order only: this lock first, then the settings file lock inside
        /// UpdateSettingsJsonFile.
        /// </summary>
        private static object lockMethodUpdateFunction = new object();

        /// <summary>
        /// Decided once, when the singleton is first built, from the host mode and product type.
        /// When it is false, file creation and every update method return without touching disk.
        /// </summary>
        private static bool IsUpdateJsonFile = false;

        /// <summary>
        /// Double-checked lazy creation: the outer null test skips the lock after the first call,
        /// and the inner one stops two threads that both saw null from building two instances. If
        /// flag evaluation or the constructor throws, the error is logged and null is returned, so
        /// callers must allow for null; the next access tries again.
        /// </summary>
        public static PerformanceHostJson GetInstance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockObjectPerformanceHost)
                        {
                            if (instance == null)
                            {
                                // Set before the constructor runs because the constructor's file
                                // creation checks this flag.
                                IsUpdateJsonFile = (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost()) && ProductInfo.ProductType == ProductTypeEnum.RemotePC;
                                instance = new PerformanceHostJson();
                            }
                        }
                    }
                }

                catch (Exception e)
                {
                    Log.WriteLogFile("E @ Performance Host - GetInstance : " + e.ToString());
                }

                return instance;
            }
        }

        private PerformanceHostJson()
        {
            // Paths come from the main UI object's data folder, so that object must already be
            // usable when this singleton is first requested.
            PerformanceHostSettingsJsonDirectory = RemotePCMainUI.GetInstance.strApplicationDataFolderPath + "\\RemotePC Performance Host\\";
            PerformanceHostSettingsJsonFile = PerformanceHostSettingsJsonDirectory + "settings.json";
            PerformanceHostProxySettingsJsonFile = PerformanceHostSettingsJsonDirectory + "proxySettings.json";
            // Both calls create the directory when it is missing, so neither depends on the other
            // having run first.
            CreatePerformanceHostSettingsJsonFile();
            UpdatePerformanceHostProxySettingsJsonFile();
        }

        /// <summary>
        /// Creates the settings folder if it is absent; its only caller, UpdateSettingsJsonFile,
        /// holds the settings file lock.
        /// </summary>
        private void CreatePerformanceHostSettingsJsonDirectory()
        {
            if (!Directory.Exists(PerformanceHostSettingsJsonDirectory))
            {
                Directory.CreateDirectory(PerformanceHostSettingsJsonDirectory);
                Log.WriteLogFile("Performance Host : Create New Directory");
            }
        }

        /// <summary>
        /// Makes sure settings.json exists and parses. An existing file that can't be read into an
        /// object (empty, invalid or a JSON null) is deleted, and the method calls itself, which
        /// then takes the absent-file branch and writes a default object with empty registration,
        /// features and access control sections. A valid existing file is left untouched.
        /// </summary>
        public void CreatePerformanceHostSettingsJsonFile()
        {
            try
            {
                if (IsUpdateJsonFile)
                {
                    if (File.Exists(PerformanceHostSettingsJsonFile))
                    {
                        Log.WriteLogFile("Performance Host : Json File Already Exits");
                        // CheckFileCorruption returns true for anything it cannot turn into an
                        // object, so an empty file counts as corrupt too.
                        if (CheckFileCorruption())
                        {
                            Log.WriteLogFile("Performance Host : Performance Host File C");
                            File.Delete(PerformanceHostSettingsJsonFile);
                            CreatePerformanceHostSettingsJsonFile();
                        }
                    }
                    else
                    {
                        PerformanceHostSettingsJsonDetails settingsJsonData = GetNewPerformanceJsonObject();

                        // UpdateSettingsJsonFile creates the directory before writing, which is
                        // why none is made here.
                        UpdateSettingsJsonFile(settingsJsonData);
                        Log.WriteLogFile("Performance Host : Create New File");
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ CreatePerformanceHostSettingsJsonFile : " + e.ToString());
            }
        }

        /// <summary>
        /// Overwrites settings.json with the whole object, serialized by a default JsonSerializer
        /// without indentation, under the settings file lock. An IOException is caught without
        /// logging and the method just returns, so the caller gets no signal either way; other
        /// exceptions are logged.
        /// </summary>
        private void UpdateSettingsJsonFile(PerformanceHostSettingsJsonDetails settingsJsonData)
        {
            try
            {
                if (IsUpdateJsonFile)
                {
                    lock (lockCreateReadPerformanceHostSettingsJsonFile)
                    {
                        CreatePerformanceHostSettingsJsonDirectory();
                        // Opening a StreamWriter on the path replaces the previous content; the
                        // using block flushes and closes it before the lock is released.
                        using (StreamWriter sw = new StreamWriter(PerformanceHostSettingsJsonFile))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            serializer.Serialize(sw, settingsJsonData);

                        }
                    }
                }
            }
            catch(IOException) 
            {

            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdateSettingsJsonFile : " + e.ToString());
            }
        }

        /// <summary>
        /// Reads and deserializes settings.json under the settings lock. isRead is true when the
        /// read completed, even if the file was missing or empty and the result is null. An
        /// IOException returns at once with isRead false. Any other exception, such as malformed
        /// JSON, is retried with a 5 s sleep while the lock is still held; the fifth failure
        /// returns null with isRead false, so the lock can be held about 20 s.
        /// </summary>
        private PerformanceHostSettingsJsonDetails ReadSettingsJsonFile(out bool isRead)
        {
            PerformanceHostSettingsJsonDetails settingsJsonDetails = null;
            lock (lockCreateReadPerformanceHostSettingsJsonFile)
            {
                int retryCount = 0;
                while (true)
                {
                    try
                    {
                        if (File.Exists(PerformanceHostSettingsJsonFile))
                        {
                            string Json = string.Empty;

                            using (StreamReader streamReader = new StreamReader(PerformanceHostSettingsJsonFile))
                            {
                                Json = streamReader.ReadToEnd();
                            }

                            if (!string.IsNullOrEmpty(Json))
                            {
                                settingsJsonDetails = JsonConvert.DeserializeObject<PerformanceHostSettingsJsonDetails>(Json);
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Performance Host : ReadSettingsJsonFile File Doesn't Exits to Read");
                        }

                        // Reached for a missing file too, so the caller sees null with isRead true
                        // and starts from defaults.
                        isRead = true;
                        return settingsJsonDetails;
                    }
                    catch (IOException)
                    {
                        isRead = false;
                        return settingsJsonDetails;
                    }
                    catch (Exception)
                    {
                        retryCount++;
                        // retryCount goes 1, 2, 3, 4, with a sleep after each; on the fifth
                        // failure it reaches 5 and falls through to return null.
                        if (retryCount < 5)
                        {
                            Thread.Sleep(5 * 1000);
                            continue;
                        }
                        Log.WriteLogFile("Performance Host : ReadSettingsJsonFile  retries");
                        isRead = false;
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when settings.json can't be turned into a non-null object: a missing file,
        /// empty text, JSON that deserializes to null, or any exception while reading or parsing,
        /// which the inner catch swallows. The outer catch also reports corruption for failures
        /// outside that block.
        /// </summary>
        private bool CheckFileCorruption()
        {
            try
            {
                lock (lockCreateReadPerformanceHostSettingsJsonFile)
                {
                    PerformanceHostSettingsJsonDetails settingsJsonDetails = null;

                    try
                    {
                        if (File.Exists(PerformanceHostSettingsJsonFile))
                        {
                            string settingJson = string.Empty;

                            using (StreamReader streamReader = new StreamReader(PerformanceHostSettingsJsonFile))
                            {
                                settingJson = streamReader.ReadToEnd();
                            }

                            if (!string.IsNullOrEmpty(settingJson))
                            {
                                settingsJsonDetails = JsonConvert.DeserializeObject<PerformanceHostSettingsJsonDetails>(settingJson);
                            }

                        }
                    }
                    catch (Exception) { }

                    if (settingsJsonDetails == null)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Turns the read into three outcomes: the stored object; a new default object when the
        /// read completed but found nothing; or null when the read failed. A null result makes
        /// every update method skip its write rather than replace the file with defaults.
        /// </summary>
        private PerformanceHostSettingsJsonDetails GetPerformanceHostJsonObject()
        {
            bool isRead = false;
            PerformanceHostSettingsJsonDetails jsonObj = ReadSettingsJsonFile(out isRead);

            if (jsonObj == null)
            {
                if (isRead)
                {
                    jsonObj = GetNewPerformanceJsonObject();
                }
            }

            return jsonObj;
        }

        /// <summary>
        /// Default object with all three nested sections allocated, so update methods can assign
        /// through registration, features and accessControlSettings.
        /// </summary>
        private PerformanceHostSettingsJsonDetails GetNewPerformanceJsonObject()
        {
            return new PerformanceHostSettingsJsonDetails()
            {
                registration = new PerformanceHostRegistrationDetails(),
                features = new PerformanceHostFeaturesDetails(),
                accessControlSettings = new PerformanceHostAccessControlSettingsDetails()
            };
        }
        /// <summary>
        /// Copies login details into registration, access control and feature flags, then writes
        /// the file. Six feature toggles follow the Login flag, so a false Login turns them all
        /// off. requestPermission is forced off with expiry mode 0, and enableHost mirrors
        /// configuredAsHost.
        /// </summary>
        public void UpdateJsonSettingOnLogin(PerformanceHostLogin performanceHostLoginObj)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();

                        if (jsonObj != null)
                        {
                            jsonObj.registration.emailAddress = performanceHostLoginObj.EmailAddress;
                            jsonObj.registration.brokerServer = performanceHostLoginObj.Broker;
                            jsonObj.registration.userName = performanceHostLoginObj.UserName;
                            jsonObj.registration.machineID = performanceHostLoginObj.MachineID;
                            jsonObj.registration.token = performanceHostLoginObj.Token;

                            jsonObj.isRegistrationValid = performanceHostLoginObj.Login;
                            jsonObj.configuredAsHost = performanceHostLoginObj.HostConfigured;
                            jsonObj.enableHost = performanceHostLoginObj.HostConfigured;

                            // Replaces both stored key forms; an empty PersonalKey clears them
                            // even when key authentication is enabled.
                            UpdatePersonalKeyJsonDetails(ref jsonObj, performanceHostLoginObj.EnablePersonalKey, performanceHostLoginObj.PersonalKey);

                            jsonObj.accessControlSettings.enableWindowsAuthentication = performanceHostLoginObj.EnableWindowsAuth;
                            jsonObj.accessControlSettings.requestPermission = false;
                            jsonObj.accessControlSettings.requestExpiryMode = 0;

                            jsonObj.features.enableRecording = performanceHostLoginObj.Login;
                            jsonObj.features.enableChat = performanceHostLoginObj.Login;
                            jsonObj.features.enableUDP = performanceHostLoginObj.Login;
                            jsonObj.features.enableWhiteboard = performanceHostLoginObj.Login;
                            jsonObj.features.enableTakeScreenshot = performanceHostLoginObj.Login;
                            jsonObj.features.enableClipboard = performanceHostLoginObj.Login;

                            jsonObj.features.showAccessDetails = performanceHostLoginObj.showAccessDetails;
                            jsonObj.features.enableHideWallPaper = performanceHostLoginObj.RemoveWallpaper;

                            // Deep integration overrides the value set just above;
                            // UpdateJsonSettingPreferenceChange applies the same override.
                            if (RemotePCMainUI.GetInstance.IsPerformanceHostDeepIntegration)
                            {
                                jsonObj.features.showAccessDetails = true;
                            }

                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingGetLogin : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Updates only the file transfer and restart flags. UpdateComputerSettingsJsonForPolicy
        /// also writes enableFileTransfer, so whichever runs last decides its value.
        /// </summary>
        public void UpdateJsonSettingUserType(PerformanceHostUserType performanceHostUserTypeObj)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();

                        if (jsonObj != null)
                        {
                            jsonObj.features.enableFileTransfer = performanceHostUserTypeObj.EnableFileTransfer;
                            jsonObj.features.enableRestart = performanceHostUserTypeObj.EnableRestart;
                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingUserType : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Applies a host configure state: both host flags take HostConfigured, the token is
        /// replaced, and the personal key fields are rewritten the same way as on login.
        /// </summary>
        public void UpdateJsonSettingHostConfigureState(PerformanceHostConfigure performanceHostConfigureObj)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();

                        if (jsonObj != null)
                        {
                            jsonObj.configuredAsHost = performanceHostConfigureObj.HostConfigured;
                            jsonObj.enableHost = performanceHostConfigureObj.HostConfigured;
                            jsonObj.registration.token = performanceHostConfigureObj.Token;
                            UpdatePersonalKeyJsonDetails(ref jsonObj, performanceHostConfigureObj.EnablePersonalKey, performanceHostConfigureObj.PersonalKey);
                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingHostConfigureState : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Sets the key-auth flag and stores the strings returned by CredentialManager's
        /// AESEncrypted and AESEncryptedV2Key for the key. For null or empty input nothing is
        /// encrypted and both fields become empty strings.
        /// </summary>
        private void UpdatePersonalKeyJsonDetails(ref PerformanceHostSettingsJsonDetails jsonObject, bool isEnablePersonalKey, string personalKey)
        {
            jsonObject.accessControlSettings.enablePersonalKeyAuthentication = isEnablePersonalKey;
            string personalKeyEncrypted = string.Empty;
            string personalKeyV2Encrypted = string.Empty;
            if (!string.IsNullOrEmpty(personalKey))
            {
                personalKeyEncrypted = CredentialManager.Instance.AESEncrypted(personalKey);
                personalKeyV2Encrypted = CredentialManager.Instance.AESEncryptedV2Key(personalKey);
            }
            jsonObject.accessControlSettings.personalKey = personalKeyEncrypted;
            jsonObject.accessControlSettings.personalKeyV2 = personalKeyV2Encrypted;
        }
        /// <summary>
        /// Standalone personal-key change, using the same read-patch-write cycle as the other
        /// updates.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(bool isEnablePersonalKey, string personalKey)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();

                        if (jsonObj != null)
                        {
                            UpdatePersonalKeyJsonDetails(ref jsonObj, isEnablePersonalKey, personalKey);
                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingPersonalKey : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Sets the one preference picked by the enum. An enum value with no case still rewrites
        /// the file with its content unchanged, because the write comes after the switch.
        /// </summary>
        public void UpdateJsonSettingPreferenceChange(PerformanceHostPreference hostCodecPeferenceEnum, bool value)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();
                        if (jsonObj != null)
                        {
                            switch (hostCodecPeferenceEnum)
                            {
                                case PerformanceHostPreference.RemoveWallPaper:
                                    jsonObj.features.enableHideWallPaper = value;
                                    break;

                                case PerformanceHostPreference.ShowAccessDetails:
                                    jsonObj.features.showAccessDetails = value;
                                    // Under deep integration access details stay shown whatever
                                    // value holds, so passing false has no effect then.
                                    if (RemotePCMainUI.GetInstance.IsPerformanceHostDeepIntegration)
                                    {
                                        jsonObj.features.showAccessDetails = true;
                                    }
                                    break;

                                case PerformanceHostPreference.AllowWindowsLogin:
                                    jsonObj.accessControlSettings.enableWindowsAuthentication = value;
                                    break;
                            }

                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingPreferenceChange : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Copies the computer settings into features, from the screen, sound and idle-timeout
        /// options to the policy and deployment identifiers, and writes the file.
        /// </summary>
        public void UpdateComputerSettingsJsonForPolicy(PerformanceHostComputerSettings performanceHostJsonComputerSettingsObj)
        {

            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();

                        if (jsonObj != null)
                        {
                            jsonObj.features.enableBHS = performanceHostJsonComputerSettingsObj.blank_host_screen_insession;
                            jsonObj.features.enable_RemoteSound = performanceHostJsonComputerSettingsObj.remote_sound;
                            jsonObj.features.Idle_timeout_status = performanceHostJsonComputerSettingsObj.idle_timeout_status;
                            jsonObj.features.Idle_timeout_minute = performanceHostJsonComputerSettingsObj.idle_timeout_minutes;
                            jsonObj.features.Lock_on_session_end = performanceHostJsonComputerSettingsObj.lock_host_screen_onsession_end;
                            jsonObj.features.enableBlockInput = performanceHostJsonComputerSettingsObj.block_remote_input;
                            jsonObj.features.enableFileTransfer = performanceHostJsonComputerSettingsObj.file_transfer;
                            jsonObj.features.policy_unique_id = performanceHostJsonComputerSettingsObj.Policy_unique_id;
                            jsonObj.features.deployement_id = performanceHostJsonComputerSettingsObj.deployement_id;

                            UpdateSettingsJsonFile(jsonObj);

                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("E @ Performance Host - UpdateJsonSettingGetLogin : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Replaces only registration.machineID with the given string and keeps every other stored
        /// setting as read.
        /// </summary>
        public void UpdateJsonSettingForMacidWithSerialNumber(string machineIdwithSerialNumber)
        {
            if (IsUpdateJsonFile)
            {
                try
                {
                    lock (lockMethodUpdateFunction)
                    {
                        PerformanceHostSettingsJsonDetails jsonObj = GetPerformanceHostJsonObject();
                        if (jsonObj != null)
                        {
                            jsonObj.registration.machineID = machineIdwithSerialNumber;
                            UpdateSettingsJsonFile(jsonObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Performance Host : E @ UpdateJsonSettingForMacidWithSerialNumber : " + e.ToString());
                }
            }
        }
        /// <summary>
        /// Rebuilds proxySettings.json from the comma-separated pno value in the RegSettings
        /// section of the INI file. Each entry is name:latency; for example, hostA:40,hostB:55
        /// gives server-1 {url hostA, latency 40} and server-2 {url hostB, latency 55}, with
        /// preferredServer null. When the value is missing or empty, the existing file is left as
        /// it is.
        /// </summary>
        public void UpdatePerformanceHostProxySettingsJsonFile()
        {
            try
            {
                if (IsUpdateJsonFile)
                {
                    string pnoStr = ConfigurationIniFile.GetInstance.Read("pno", "RegSettings");
                    if (!string.IsNullOrEmpty(pnoStr))
                    {
                        var pairs = pnoStr.Split(',');
                        var serverList = new PerformanceHostProxyServerDetails();
                        serverList.nearestServers = new Dictionary<string, PerformanceHostProxyServer>();

                        for (int i = 0; i < pairs.Length; i++)
                        {
                            // Only the first two parts of the split are used. An entry with no
                            // latency or a non-numeric one throws; the outer catch logs it, and no
                            // file is written because the write comes after the loop.
                            var serverInfo = pairs[i].Split(':');
                            var server = new PerformanceHostProxyServer
                            {
                                url = serverInfo[0],
                                latency = int.Parse(serverInfo[1])
                            };
                            // Keys are numbered from 1 in INI order, so server-1 is the first
                            // listed entry.
                            serverList.nearestServers.Add($"server-{i + 1}", server);
                        }
                        serverList.preferredServer = null;
                        lock (lockCreateReadPerformanceHostProxySettingsJsonFile)
                        {
                            if (!Directory.Exists(PerformanceHostSettingsJsonDirectory))
                            {
                                Directory.CreateDirectory(PerformanceHostSettingsJsonDirectory);
                            }

                            // Indented JSON, unlike settings.json; File.WriteAllText replaces the
                            // whole file.
                            var serverJson = JsonConvert.SerializeObject(serverList, Formatting.Indented);
                            File.WriteAllText(PerformanceHostProxySettingsJsonFile, serverJson);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostProxySettingsJsonFile : " + e.ToString());
            }
        }
    }

    /// <summary>
    /// Client side of a local named pipe: one background thread connects and reads lines, passing
    /// each non-blank line to the main UI object. CurrentPipeThread marks the thread that owns the
    /// connection; a thread that is no longer current stops looping and does not close the client.
    /// </summary>
    public class RPCAcessDetailsNotificationPipe
    {
        /// <summary>
        /// Shared between the reader thread and callers of WriteAccesspipe, IsConnected and
        /// ClosePipe; ClosePipe sets it to null, and each connect attempt replaces it.
        /// </summary>
        private System.IO.Pipes.NamedPipeClientStream Client;
        private string ClientPipeName = string.Empty;
        /// <summary>
        /// Checked by ReadPipe's loop and its exit test; StartAccessDetailPipeClient resets it to
        /// false.
        /// </summary>
        private bool IsPipeThreadExit = false;
        /// <summary>
        /// Volatile so a running thread sees that a newer start replaced it and stops.
        /// </summary>
        private volatile Thread CurrentPipeThread = null;

        public void StartAccessDetailPipeClient(string pipeName)
        {
            // Any earlier connection is closed first, so one object holds at most one client. An
            // older reader thread is marked stale and stops instead of reconnecting.
            CurrentPipeThread = null;
            ClosePipe();
            if (Client == null)
            {
                ClientPipeName = pipeName;
                Log.WriteLogFile("Performance Host : StartAccessDetailPipeClient : " + pipeName);
                IsPipeThreadExit = false;
                // A background thread, so a blocked connect or read doesn't keep the process alive
                // at exit.
                Thread PipeThread = new Thread(() =>
                {
                    ConnectionPipe(pipeName);
                })
                { IsBackground = true };
                // Set before Start so the new thread's first check in ConnectionPipe finds itself
                // current.
                CurrentPipeThread = PipeThread;
                PipeThread.Start();
            }
        }
        /// <summary>
        /// When connected, writes machineId as one line and flushes it; otherwise it only logs. The
        /// StreamWriter is left undisposed, since disposing it would also close Client.
        /// </summary>
        public void WriteAccesspipe(string machineId, int closeType)
        {
            try
            {
                if (Client != null && Client.IsConnected)
                {
                    StreamWriter streamWriter = new StreamWriter(Client);
                    streamWriter.WriteLine(machineId);
                    streamWriter.Flush();
                    Log.WriteLogFile(ClientPipeName + " -> Performance Host : Write Data Success : " + machineId);
                }
                else
                {
                    Log.WriteLogFile(ClientPipeName + " -> Performance Host : Write Data Failed : " + machineId);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ClientPipeName + " -> Performance Host : E @ WriteAccesspipe : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns false when no client exists or reading its state throws.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (Client != null)
                {
                    return Client.IsConnected;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Host : Exception @ IsConnected at RPCAcessDetailsNotificationPipe [" + ex.Message + "]");
            }
            return false;
        }

        /// <summary>
        /// Connect loop run on the pipe thread. Each pass creates a new client, waits up to 5 s to
        /// connect, then reads until the connection ends; only AcessNotificationPipe loops again,
        /// and any other name gets one pass. Before a retry it waits for the service to run, then
        /// backs off: the first retry is immediate, the next nine wait 5 s each, and when
        /// retryCount reaches 10 it waits 1 min and the count restarts.
        /// </summary>
        private void ConnectionPipe(string notificationPipeName)
        {
            try
            {
                int retryCount = 0;
                while (true)
                {
                    try
                    {
                        // A newer StartAccessDetailPipeClient call replaced CurrentPipeThread, so
                        // this older thread exits without creating another client.
                        if (CurrentPipeThread != Thread.CurrentThread)
                            break;
                        Log.WriteLogFile("Performance Host : Start Connecting pipe : " + notificationPipeName);
                        Client = new System.IO.Pipes.NamedPipeClientStream(".", notificationPipeName, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.Asynchronous);
                        // With no server listening, Connect throws after 5 s, which lands in the
                        // catch below and then in the retry wait.
                        Client.Connect(5000);
                        Log.WriteLogFile("Performance Host : After pipe connect : " + notificationPipeName);
                        if (Client != null)
                       {
                            if (Client.IsConnected)
                            {
                                Log.WriteLogFile("Performance Host : Codec Pipe Connection Success : " + notificationPipeName);
                                retryCount = 0;
                                // Blocks here for the life of the connection; because retryCount
                                // was reset, reconnecting after a drop starts with no wait.
                                ReadPipe(notificationPipeName);
                            }
                            else if (CurrentPipeThread == Thread.CurrentThread)
                            {
                                ClosePipe();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile(notificationPipeName + " -> Performance Host : Exception @ connectToPipe [" + ex.ToString() + "]");
                        // Only the owning thread closes the client, so a stale thread can't
                        // dispose a client created by a newer thread.
                        if (CurrentPipeThread == Thread.CurrentThread)
                            ClosePipe();
                    }

                    // Literal name comparison: only this pipe name is retried.
                    if (notificationPipeName != "AcessNotificationPipe")
                        break;

                    if (!IsPerformanceServiceRunning())
                    {
                        // WaitForStatus has no timeout, so this thread blocks until the service
                        // reaches Running.
                        WaitForPerformanceServiceStart();
                    }

                    Log.WriteLogFile("Performance Host retry count : " + retryCount);
                    if (retryCount != 0)
                    {
                        if (retryCount < 10)
                        {
                            Log.WriteLogFile("Performance Host wait for 5 secs");
                            Thread.Sleep(5 * 1000);
                        }
                        else
                        {
                            Log.WriteLogFile("Performance Host wait for 1 min");
                            Thread.Sleep(60 * 1000);
                            retryCount = 0;
                        }
                    }
                    retryCount++;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Host : Exception @ connectToPipe 1 at RPCAcessDetailsNotificationPipe [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Reads lines until IsPipeThreadExit is set, Client becomes null or the pipe disconnects;
        /// a null or blank line only sleeps 10 ms before checking again, and the outer while ends
        /// after one pass. If this thread still owns a connection that closed without an exit
        /// request, it closes the client, and for the details pipe it also clears the viewer list
        /// and shows the machine's own details.
        /// </summary>
        private void ReadPipe(string notificationPipeName)
        {
            try
            {
                while (true)
                {
                    StreamReader reader = new StreamReader(Client);
                    while (!IsPipeThreadExit && Client != null && Client.IsConnected)
                    {
                        if (reader != null)
                        {
                            string msgString = reader.ReadLine();

                            if (!string.IsNullOrWhiteSpace(msgString))
                            {
                                // Handled synchronously on this pipe thread, so the next line
                                // isn't read until the handler returns.
                                RemotePCMainUI.GetInstance.OnPipeMessageReceivedFromPerformanceService(notificationPipeName, msgString);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                            reader.Dispose();
                            break;
                        }
                    }
                    break;
                }

                // The connection dropped while no exit was requested and this thread still owns
                // it, so the other end went away.
                if (!IsPipeThreadExit && CurrentPipeThread == Thread.CurrentThread && Client != null && !Client.IsConnected)
                {
                    Log.WriteLogFile(notificationPipeName + " -> Performance Host : Thread no exited but connection closed @ ReadPipe at RPCAcessDetailsNotificationPipe");

                    // A different name from the retried AcessNotificationPipe; only this details
                    // pipe resets viewer state in the UI.
                    if (notificationPipeName == "AcessDetailsNotificationPipe")
                    {
                        RemotePCMainUI.GetInstance.ClearFromPerformanceConnectedViewers();
                        RemotePCMainUI.GetInstance.ShowSelfMachineDetails();
                    }

                    ClosePipe();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(notificationPipeName + " -> Performance Host : Exception @ ReadPipe at RPCAcessDetailsNotificationPipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Closes and disposes the client and clears the field; repeated calls do nothing once
        /// Client is null.
        /// </summary>
        public void ClosePipe()
        {
            try
            {
                if (Client != null)
                {
                    Client.Close();
                    Client.Dispose();
                    Client = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Host : Exception @ closePipe at RPCAcessDetailsNotificationPipe [" + ex.Message + "]");
            }
        }
        /// <summary>
        /// Refresh gets the current state of the Windows service; a missing service or any failure
        /// reads as not running.
        /// </summary>
        private bool IsPerformanceServiceRunning()
        {
            try
            {
                ServiceController sc = new ServiceController("RPCPerformanceService");
                sc.Refresh();
                return sc.Status == ServiceControllerStatus.Running;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks with no timeout until the service is Running; an InvalidOperationException, such
        /// as for a service that doesn't exist, is logged and the method returns at once.
        /// </summary>
        private void WaitForPerformanceServiceStart()
        {
            try
            {
                ServiceController sc = new ServiceController("RPCPerformanceService");
                Log.WriteLogFile("Waiting for Performance Service Start.");
                sc.WaitForStatus(ServiceControllerStatus.Running);
                Log.WriteLogFile("Performance Service Started.");  
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLogFile("E @ NotifyPerformanceServiceStatus [" + ex.ToString() + "]");
            }
        }
    }
}
