using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    public class CodecJson
    {
        private static object _lockMoveObject = new object();
        private static object lockFunction = new object();
        private static CodecJson instance = null;

        /// <summary>
        /// Both folder levels are derived from dataPath by cutting at the last backslash twice. For
        /// example, C:\A\B\C gives C:\A\B and then C:\A. dataPath must therefore contain at least
        /// two backslashes, or type initialization fails.
        /// </summary>
        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\"));
        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
        /// <summary>
        /// Both JSON files live in this folder, which sits two levels above the data path.
        /// </summary>
        public static string pathForCodecJson = pathForCodec + "\\RemotePC Performance Host\\";

        private static object lockMethodCreateJsonSettingFiles = new object();
        private static object lockMethodCreateJsonProxySettingFiles = new object();
        private static object lockMethodReadJsonProxySettingsFile = new object();
        private static object lockMethodReadJsonSettingsFile = new object();

        public string Settings_Codecpath = pathForCodecJson + "settings.json";
        public string ProxySettings_Codecpath = pathForCodecJson + "proxySettings.json";

        private CodecJson()
        {
        }

        /// <summary>
        /// Double-checked creation under _lockMoveObject, so concurrent first calls still share one
        /// instance.
        /// </summary>
        public static CodecJson Instance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            if (instance == null)
                                instance = new CodecJson();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Instance [" + ex.ToString() + "]");
                }
                return instance;
            }
        }

        /// <summary>
        /// Builds settings with all nested sections non-null. The setters dereference registration,
        /// features and accessControlSettings without checks.
        /// </summary>
        private static SettingsJsonData NewSettingsJsonData()
        {
            SettingsJsonData settings = new SettingsJsonData();
            settings.registration = new Registration();
            settings.features = new Features();
            settings.accessControlSettings = new AccessControlSettings();
            return settings;
        }

        /// <summary>
        /// Runs once per setup. An existing file is validated and gets its permission defaults
        /// reset. Otherwise a fresh file is created and, if the service had already started, filled
        /// from the INI settings.
        /// </summary>
        public void JsonForCodecSettings()
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec JsonForCodecSettings: " + App.ProductName);
                    return;
                }

                if (File.Exists(Settings_Codecpath))
                {
                    RPCSuiteLog.WriteLogFile("JsonForCodecSettings File Already Exits");
                    // A corrupt file is deleted and this method re-entered, which takes the create
                    // branch. The permission reset below then runs against the newly written file.
                    if (CheckFileCorruption())
                    {
                        RPCSuiteLog.WriteLogFile("Codec File C");
                        File.Delete(Settings_Codecpath);
                        JsonForCodecSettings();
                    }
                    // Always true here because of the check at the top. It forces
                    // request-permission off and expiry mode 0 on every start.
                    if ("CalvaBex" == App.ProductName)
                    {
                        UpdateJsonSettingRequestPermission(false);
                        UpdateJsonSettingRequestExpiryMode(0);
                    }
                }
                else
                {
                    SettingsJsonData settings = NewSettingsJsonData();
                    if (Directory.Exists(pathForCodecJson))
                    {
                        CreateJsonSettingFiles(settings);
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings Create New File");
                    }
                    else
                    {
                        Directory.CreateDirectory(pathForCodecJson);
                        CreateJsonSettingFiles(settings);
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings Create New Dir/File");
                    }

                    // The INI values are copied into the new JSON only after the service has run
                    // once. Before that, the file keeps its defaults.
                    IniFile ini = new IniFile("RPCSettings.ini");
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        UpdateConfigValues();
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings ServiceStarted is not 1");
                    }
                }

                try
                {
                    GC.Collect();
                }
                catch (Exception) { }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson - JsonForCodecSettings Retries");
            }
        }

        /// <summary>
        /// Returns true when the settings file exists but cannot be parsed into settings. A missing
        /// file also yields true because settings stays null, but the only caller checks existence
        /// first.
        /// </summary>
        private bool CheckFileCorruption()
        {
            try
            {
                lock (lockFunction)
                {
                    SettingsJsonData settings = null;
                    try
                    {
                        if (File.Exists(Settings_Codecpath))
                        {
                            using (StreamReader reader = new StreamReader(Settings_Codecpath))
                            {
                                settings = JsonConvert.DeserializeObject<SettingsJsonData>(reader.ReadToEnd());
                                reader.Close();
                            }
                        }
                    }
                    catch (Exception) { }

                    // Any parse or IO failure above was swallowed, so null here is the single
                    // signal for "unusable file".
                    return settings == null;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Copies registration, host, authentication and key settings from RPCSettings.ini into the
        /// JSON file. Each Update call below re-reads and rewrites the whole file, so a failure
        /// stops the remaining steps but keeps those already written.
        /// </summary>
        private void UpdateConfigValues()
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec UpdateConfigValues: " + App.ProductName);
                    return;
                }

                IniFile ini = new IniFile("RPCSettings.ini");
                string userName = ini.Read("Username", "DesktopIconClick");
                UpdateJsonSettingRegistrationUserName(userName);
                // This write runs on a separate thread after a 3 s delay. It lands after the
                // registration-valid write below, so that write's host flags do not override it.
                UpdateJsonSettingConfiguredAsHost(true, false);
                UpdateJsonSettingIsRegistrationValid(true);
                RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Class");

                // Windows authentication is read from the section named after the current user,
                // not from General Settings.
                UpdateJsonSettingEnableWindowsAuthentication(ini.Read("AllowWinAuth", userName) == "1");

                string machineID = ini.Read("ID", "General Settings").Trim();
                UpdateJsonSettingRegistrationMachineID(machineID);

                string brokerServer = ini.Read("WB", "Broker").Trim();
                UpdateJsonSettingRegistrationBrokerServer(brokerServer);

                string hostToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                UpdateJsonSettingRegistrationToken(hostToken);

                UpdateJsonSettingEnableHideWallPaper(ini.Read("RemoveWallpaper", "General Settings") == "1");
                UpdateJsonSettingshowAccessDetails(ini.Read("ShowRPCNotifications", "General Settings") == "1");

                string enterpriseUser = ini.Read("EntepriseUser", "RPCEnterprise");
                string personalKey = string.Empty;
                // The stored access password is decrypted first. When isPKUnicode is "1", the
                // decrypted text is additionally Base64 decoded.
                string decryptedKey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                if (ini.Read("isPKUnicode", "RegSettings") == "1")
                {
                    personalKey = Utilities.ConvertFromBase64(decryptedKey, "0");
                }
                else
                {
                    personalKey = decryptedKey;
                }

                // "0" means a personal user, whose key is always applied. "1" is an enterprise
                // user, whose key is applied only when it is not the default key. Any other value
                // leaves the key settings untouched.
                if (enterpriseUser == "0")
                {
                    UpdateJsonSettingPersonalKey(personalKey);
                    UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                }
                else if (enterpriseUser == "1")
                {
                    if (ini.Read("IsDefaultkey", "RegSettings") == "0")
                    {
                        Instance.UpdateJsonSettingPersonalKey(personalKey);
                        Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                    }
                    else
                    {
                        Instance.UpdateJsonSettingPersonalKey(string.Empty);
                        Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    }
                }

                if ("CalvaBex" == App.ProductName)
                {
                    UpdateJsonSettingRequestPermission(false);
                    UpdateJsonSettingRequestExpiryMode(0);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - UpdateConfigValues [ " + ex.Message + "]");
            }

            try
            {
                GC.Collect();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Creates an empty proxy settings object only when the file is missing and the service has
        /// not started yet. An existing file is never touched here.
        /// </summary>
        public void JsonForCodecProxySettings()
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec JsonForCodecProxySettings: " + App.ProductName);
                    return;
                }

                if (File.Exists(ProxySettings_Codecpath))
                {
                    RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings File Already Exits");
                }
                else
                {
                    IniFile ini = new IniFile("RPCSettings.ini");
                    if (ini.Read("ServiceStarted", "General Settings").Trim() != "1")
                    {
                        RPCSuiteLog.WriteLogFile("Codec : JsonForCodecProxySettings");
                        JObject proxySettings = new JObject();
                        if (Directory.Exists(pathForCodecJson))
                        {
                            CreateJsonProxySettingFiles(proxySettings);
                            RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings Create New File");
                        }
                        else
                        {
                            Directory.CreateDirectory(pathForCodecJson);
                            CreateJsonProxySettingFiles(proxySettings);
                            RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings Create New Dir/File");
                        }
                    }
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - JsonForCodecProxySettings  retries");
            }
        }

        /// <summary>
        /// Truncates and rewrites the proxy file under its own lock and recreates the folder if it
        /// was removed. Errors are only logged, so a failed write leaves the caller unaware.
        /// </summary>
        private void CreateJsonProxySettingFiles(JObject proxySettingsJsonData)
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec CreateJsonProxySettingFiles: " + App.ProductName);
                    return;
                }

                lock (lockMethodCreateJsonProxySettingFiles)
                {
                    if (!Directory.Exists(pathForCodecJson))
                    {
                        Directory.CreateDirectory(pathForCodecJson);
                    }
                    using (StreamWriter writer = new StreamWriter(ProxySettings_Codecpath))
                    {
                        new JsonSerializer().Serialize(writer, proxySettingsJsonData);
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - CreateJsonProxySettingFiles  retries");
            }

            try
            {
                GC.Collect();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes the full settings object, replacing the file. Readers use a different lock, so
        /// only callers holding lockFunction keep a read and its write together.
        /// </summary>
        private void CreateJsonSettingFiles(SettingsJsonData settingsJsonData)
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec CreateJsonSettingFiles: " + App.ProductName);
                    return;
                }

                lock (lockMethodCreateJsonSettingFiles)
                {
                    if (!Directory.Exists(pathForCodecJson))
                    {
                        Directory.CreateDirectory(pathForCodecJson);
                    }
                    using (StreamWriter writer = new StreamWriter(Settings_Codecpath))
                    {
                        new JsonSerializer().Serialize(writer, settingsJsonData);
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - CreateJsonSettingFiles retries");
            }

            try
            {
                GC.Collect();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the proxy settings object, or null when the file is missing, empty or
        /// unreadable. b_Read tells these cases apart: true means the read finished, even if
        /// nothing was there, and false means all five attempts threw.
        /// </summary>
        private JObject ReadJsonProxySettingsFile(out bool b_Read)
        {
            // Up to five attempts with 5 s between them, so a file held by another process can
            // stall the caller for about 20 s before it gives up.
            int retries = 0;
            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonProxySettingsFile)
                    {
                        JObject proxySettings = null;
                        if (File.Exists(ProxySettings_Codecpath))
                        {
                            using (StreamReader reader = new StreamReader(ProxySettings_Codecpath))
                            {
                                proxySettings = JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd());
                                reader.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("ReadJsonProxySettingsFile File Doesn't Exist to Read");
                        }
                        // A missing file still counts as a successful read. Callers take null with
                        // b_Read true as "start from defaults".
                        b_Read = true;
                        return proxySettings;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("CodecJson - ReadJsonProxySettingsFile  Ex [" + ex.ToString() + "]");
                    retries++;
                    if (retries < 5)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    b_Read = false;
                    return null;
                }
            }
        }

        /// <summary>
        /// Same contract and retry schedule as the proxy read. Null with b_Read true means the file
        /// was absent or deserialized to nothing. Null with b_Read false means every attempt threw,
        /// and callers then skip the write rather than overwrite the file with defaults.
        /// </summary>
        private SettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            int retries = 0;
            while (true)
            {
                try
                {
                    // This lock covers only the read. A read followed by a write stays atomic only
                    // while the caller also holds lockFunction.
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        SettingsJsonData settings = null;
                        if (File.Exists(Settings_Codecpath))
                        {
                            using (StreamReader reader = new StreamReader(Settings_Codecpath))
                            {
                                settings = JsonConvert.DeserializeObject<SettingsJsonData>(reader.ReadToEnd());
                                reader.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        b_Read = true;
                        try
                        {
                            GC.Collect();
                        }
                        catch (Exception) { }
                        return settings;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("CodecJson - ReadJsonSettingsFile  Ex [" + ex.ToString() + "]");
                    retries++;
                    if (retries < 5)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    b_Read = false;
                    return null;
                }
            }
        }

        /// <summary>
        /// The whole file is replaced with nearestServers rather than merged into it. The read only
        /// decides whether to write: it writes when a file was read or was absent, and skips the
        /// write when every read attempt failed.
        /// </summary>
        public void UpdateJsonProxySettingNearestServers(JObject nearestServers)
        {
            try
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec UpdateJsonProxySettingNearestServers: " + App.ProductName);
                    return;
                }

                RPCSuiteLog.WriteLogFile("Codec : UpdateJsonProxySettingNearestServers");
                bool isRead = false;
                JObject proxySettings = ReadJsonProxySettingsFile(out isRead);
                if (proxySettings != null)
                {
                    CreateJsonProxySettingFiles(nearestServers);
                }
                else if (isRead)
                {
                    CreateJsonProxySettingFiles(nearestServers);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonProxySettingNearestServers [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// No lock, product check or try/catch here. An existing object is written back as read,
        /// and an absent file is written as an empty object. preferredServer is never written to
        /// the file.
        /// </summary>
        public void UpdateJsonProxySettingPreferredServer(string preferredServer)
        {
            RPCSuiteLog.WriteLogFile("Codec : UpdateJsonProxySettingPreferredServer");
            bool isRead = false;
            JObject proxySettings = ReadJsonProxySettingsFile(out isRead);
            if (proxySettings != null)
            {
                CreateJsonProxySettingFiles(proxySettings);
                return;
            }
            if (isRead)
            {
                CreateJsonProxySettingFiles(new JObject());
            }
        }

        public void UpdateJsonSettingEnableRecording(bool enableRecording)
        {
            // Unlike most setters here, this one takes no lockFunction and has no product-name
            // check or try/catch. A concurrent update can therefore interleave its read and write
            // with this one.
            bool isRead = false;
            SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
            if (settings != null)
            {
                settings.features.enableRecording = enableRecording;
                CreateJsonSettingFiles(settings);
                return;
            }
            if (isRead)
            {
                SettingsJsonData newSettings = NewSettingsJsonData();
                newSettings.features.enableRecording = enableRecording;
                CreateJsonSettingFiles(newSettings);
            }
        }

        public void UpdateJsonSettingEnableHost(bool enableHost)
        {
            try
            {
                bool isRead = false;
                SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                if (settings != null)
                {
                    settings.enableHost = enableHost;
                    CreateJsonSettingFiles(settings);
                }
                else if (isRead)
                {
                    SettingsJsonData newSettings = NewSettingsJsonData();
                    newSettings.enableHost = enableHost;
                    CreateJsonSettingFiles(newSettings);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableHost [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableChat(bool enableChat)
        {
            bool isRead = false;
            SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
            if (settings != null)
            {
                settings.features.enableChat = enableChat;
                CreateJsonSettingFiles(settings);
                return;
            }
            if (isRead)
            {
                SettingsJsonData newSettings = NewSettingsJsonData();
                newSettings.features.enableChat = enableChat;
                CreateJsonSettingFiles(newSettings);
            }
        }

        public void UpdateJsonSettingEnableUDP(bool enableUDP)
        {
            bool isRead = false;
            SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
            if (settings != null)
            {
                settings.features.enableUDP = enableUDP;
                CreateJsonSettingFiles(settings);
                return;
            }
            if (isRead)
            {
                SettingsJsonData newSettings = NewSettingsJsonData();
                newSettings.features.enableUDP = enableUDP;
                CreateJsonSettingFiles(newSettings);
            }
        }

        public void UpdateJsonSettingEnableWhiteboard(bool enableWhiteboard)
        {
            bool isRead = false;
            SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
            if (settings != null)
            {
                settings.features.enableWhiteboard = enableWhiteboard;
                CreateJsonSettingFiles(settings);
                return;
            }
            if (isRead)
            {
                SettingsJsonData newSettings = NewSettingsJsonData();
                newSettings.features.enableWhiteboard = enableWhiteboard;
                CreateJsonSettingFiles(newSettings);
            }
        }

        public void UpdateJsonSettingEnableTakeScreenshot(bool enableTakeScreenshot)
        {
            bool isRead = false;
            SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
            if (settings != null)
            {
                settings.features.enableTakeScreenshot = enableTakeScreenshot;
                CreateJsonSettingFiles(settings);
                return;
            }
            if (isRead)
            {
                SettingsJsonData newSettings = NewSettingsJsonData();
                newSettings.features.enableTakeScreenshot = enableTakeScreenshot;
                CreateJsonSettingFiles(newSettings);
            }
        }

        public void UpdateJsonSettingRegistrationEmailAddress(string emailAddress)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRegistrationEmailAddress: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.registration.emailAddress = emailAddress;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.registration.emailAddress = emailAddress;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationEmailAddress [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRegistrationBrokerServer: " + App.ProductName);
                        return;
                    }
                    if (brokerServer != null)
                    {
                        brokerServer = "wss://" + brokerServer;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.registration.brokerServer = brokerServer;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.registration.brokerServer = brokerServer;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationBrokerServer [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// userName is stored as the email address. The account name comes from the AT section,
        /// keyed by the INI login name.
        /// </summary>
        public void UpdateJsonSettingRegistrationUserName(string userName)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRegistrationUserName: " + App.ProductName);
                        return;
                    }
                    IniFile ini = new IniFile("RPCSettings.ini");
                    string loginName = ini.Read("Username", "DesktopIconClick");
                    string accountName = ini.Read(loginName, "AT");

                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.registration.userName = (userName != null) ? accountName : userName;
                        settings.registration.emailAddress = userName;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.registration.userName = (userName != null) ? accountName : userName;
                        newSettings.registration.emailAddress = userName;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateJsonSettingRegistrationUserName [" + ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettingRegistrationMachineID(string machineID)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRegistrationMachineID: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.registration.machineID = machineID;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.registration.machineID = machineID;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationMachineID [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRequestPermission(bool requestPermission)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRequestPermission: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.accessControlSettings.requestPermission = requestPermission;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.accessControlSettings.requestPermission = requestPermission;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRequestPermission [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// No try/catch here. An exception inside propagates to the caller, while the lock is still
        /// released.
        /// </summary>
        public void UpdateJsonSettingRequestExpiryMode(int requestExpiryMode)
        {
            lock (lockFunction)
            {
                if ("CalvaBex" != App.ProductName)
                {
                    RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRequestExpiryMode: " + App.ProductName);
                    return;
                }
                bool isRead = false;
                SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                if (settings != null)
                {
                    settings.accessControlSettings.requestExpiryMode = requestExpiryMode;
                    CreateJsonSettingFiles(settings);
                    return;
                }
                if (isRead)
                {
                    SettingsJsonData newSettings = NewSettingsJsonData();
                    newSettings.accessControlSettings.requestExpiryMode = requestExpiryMode;
                    CreateJsonSettingFiles(newSettings);
                }
            }
        }

        public void UpdateJsonSettingRegistrationToken(string token)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingRegistrationToken: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.registration.token = token;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.registration.token = token;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationToken [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// Registration validity gates every feature switch at once: true turns on recording, chat,
        /// UDP, whiteboard, screenshot, clipboard and restart, and false turns them all off. File
        /// transfer, BHS, block input, wallpaper and access details are left as they are.
        /// </summary>
        private static void ApplyRegistrationValid(SettingsJsonData settings, bool isRegistrationValid)
        {
            settings.isRegistrationValid = isRegistrationValid;
            settings.features.enableRecording = isRegistrationValid;
            settings.features.enableChat = isRegistrationValid;
            settings.features.enableUDP = isRegistrationValid;
            settings.features.enableWhiteboard = isRegistrationValid;
            settings.features.enableTakeScreenshot = isRegistrationValid;
            settings.features.enableClipboard = isRegistrationValid;
            settings.features.enableRestart = isRegistrationValid;
            // Only a lost registration also clears the host flags. A valid registration leaves
            // configuredAsHost and enableHost untouched, so they have to be set by their own
            // update.
            if (!isRegistrationValid)
            {
                settings.configuredAsHost = false;
                settings.enableHost = false;
            }
        }

        public void UpdateJsonSettingIsRegistrationValid(bool isRegistrationValid)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingIsRegistrationValid: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        ApplyRegistrationValid(settings, isRegistrationValid);
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        ApplyRegistrationValid(newSettings, isRegistrationValid);
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingIsRegistrationValid [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// Returns at once. The write happens on a new STA thread that waits 3 s and then takes
        /// lockFunction, so values written before it completes can be overwritten by its host
        /// flags.
        /// </summary>
        public void UpdateJsonSettingConfiguredAsHost(bool configuredAsHost, bool printlog = false)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingConfiguredAsHost: " + App.ProductName);
                        return;
                    }
                    Thread updateThread = new Thread(() =>
                    {
                        UpdateJsonSettingConfiguredAsHostThread(configuredAsHost, printlog);
                    });
                    updateThread.SetApartmentState(ApartmentState.STA);
                    updateThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingConfiguredAsHost [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// Sets configuredAsHost and enableHost to the same value. It performs no product-name
        /// check.
        /// </summary>
        public void UpdateJsonSettingConfiguredAsHostThread(bool configuredAsHost, bool printlog = false)
        {
            try
            {
                Thread.Sleep(3000);
                lock (lockFunction)
                {
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.configuredAsHost = configuredAsHost;
                        settings.enableHost = configuredAsHost;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.configuredAsHost = configuredAsHost;
                        newSettings.enableHost = configuredAsHost;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
                if (printlog)
                {
                    RPCSuiteLog.WriteLogFile("Codec Host Configured Success");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingConfiguredAsHostThread [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// Same effect as the threaded version, but synchronous and without the 3 s delay.
        /// </summary>
        public void UpdateJsonSettingConfiguredAsHostWithoutThread(bool configuredAsHost)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingConfiguredAsHost 2: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.configuredAsHost = configuredAsHost;
                        settings.enableHost = configuredAsHost;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.configuredAsHost = configuredAsHost;
                        newSettings.enableHost = configuredAsHost;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingConfiguredAsHost 2 [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableFileTransfer(bool enableFileTransfer)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableFileTransfer: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableFileTransfer = enableFileTransfer;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableFileTransfer = enableFileTransfer;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableFileTransfer [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableBHS(bool enableBHS)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableBHS: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableBHS = enableBHS;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableBHS = enableBHS;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableBHS [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableBlockInput(bool enableBlockInput)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableBlockInput: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableBlockInput = enableBlockInput;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableBlockInput = enableBlockInput;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableBlockInput [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableHideWallPaper(bool enableHideWallPaper)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableHideWallPaper: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableHideWallPaper = enableHideWallPaper;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableHideWallPaper = enableHideWallPaper;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableHideWallPaper [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingshowAccessDetails(bool showAccessDetails)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettinshowAccessDetails: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.showAccessDetails = showAccessDetails;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.showAccessDetails = showAccessDetails;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingshowAccessDetails [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableClipboard(bool enableClipboard)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableClipboard: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableClipboard = enableClipboard;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableClipboard = enableClipboard;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableClipboard [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableRestart(bool enableRestart)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableRestart: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.features.enableRestart = enableRestart;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.features.enableRestart = enableRestart;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableRestart [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnablePersonalKeyAuthentication(bool enablePersonalKeyAuthentication)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnablePersonalKeyAuthentication: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.accessControlSettings.enablePersonalKeyAuthentication = enablePersonalKeyAuthentication;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.accessControlSettings.enablePersonalKeyAuthentication = enablePersonalKeyAuthentication;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnablePersonalKeyAuthentication [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableWindowsAuthentication(bool enableWindowsAuthentication)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingEnableWindowsAuthentication: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.accessControlSettings.enableWindowsAuthentication = enableWindowsAuthentication;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.accessControlSettings.enableWindowsAuthentication = enableWindowsAuthentication;
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableWindowsAuthentication [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// In an existing file, an empty or null key clears both the AES and the V2 forms so that
        /// no stale key remains.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string personalKey)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonSettingPersonalKey: " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        if (!string.IsNullOrEmpty(personalKey))
                        {
                            settings.accessControlSettings.personalKey = AESEncrypted(personalKey);
                            settings.accessControlSettings.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                        }
                        else
                        {
                            settings.accessControlSettings.personalKey = null;
                            settings.accessControlSettings.personalKeyV2 = null;
                        }
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        SettingsJsonData newSettings = NewSettingsJsonData();
                        newSettings.accessControlSettings.personalKey = AESEncrypted(personalKey);
                        newSettings.accessControlSettings.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingPersonalKey [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// The key text is the Base64-decoded SeaPerformance INI value read as ASCII. Any failure
        /// returns an empty string, which is then stored as the key.
        /// </summary>
        public string AESEncrypted(string personalKey)
        {
            string encrypted = string.Empty;
            try
            {
                GalviRio.CryptLib cryptLib = new GalviRio.CryptLib();
                IniFile ini = new IniFile("RPCSettings.ini");
                byte[] keyBytes = Convert.FromBase64String(ini.Read("SeaPerformance", "General Settings"));
                string key = System.Text.Encoding.ASCII.GetString(keyBytes);
                encrypted = cryptLib.PKencrypt(personalKey, key, string.Empty);
                return encrypted;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- AESEncrypted [ " + ex.Message + "]");
                return encrypted;
            }
        }

        /// <summary>
        /// Copies host flags, authentication settings and five feature switches from the arguments.
        /// Other features and registration data in an existing file are kept.
        /// </summary>
        public void UpdateJsonValuesGetUserType(SettingsJsonData settingsJsonData, AccessControlSettings accessControlSettings, Features features)
        {
            try
            {
                lock (lockFunction)
                {
                    if ("CalvaBex" != App.ProductName)
                    {
                        RPCSuiteLog.WriteLogFile("Codec UpdateJsonValuesGetUserType : " + App.ProductName);
                        return;
                    }
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings != null)
                    {
                        settings.enableHost = settingsJsonData.enableHost;
                        settings.configuredAsHost = settingsJsonData.configuredAsHost;
                        if (!string.IsNullOrEmpty(accessControlSettings.personalKey))
                        {
                            settings.accessControlSettings.personalKey = AESEncrypted(accessControlSettings.personalKey);
                            settings.accessControlSettings.personalKeyV2 = PerformanceV2.Instance.encryptV2(accessControlSettings.personalKey);
                        }
                        else
                        {
                            settings.accessControlSettings.personalKey = null;
                            settings.accessControlSettings.personalKeyV2 = null;
                        }
                        settings.accessControlSettings.enablePersonalKeyAuthentication = accessControlSettings.enablePersonalKeyAuthentication;
                        settings.accessControlSettings.enableWindowsAuthentication = accessControlSettings.enableWindowsAuthentication;
                        settings.features.enableFileTransfer = features.enableFileTransfer;
                        settings.features.enableClipboard = features.enableClipboard;
                        settings.features.enableBHS = features.enableBHS;
                        settings.features.enableBlockInput = features.enableBlockInput;
                        settings.features.enableRestart = features.enableRestart;
                        CreateJsonSettingFiles(settings);
                    }
                    else if (isRead)
                    {
                        // With no file, the passed-in objects themselves are stored and changed.
                        // The caller's accessControlSettings.personalKey is replaced by its
                        // encrypted form.
                        SettingsJsonData newSettings = settingsJsonData;
                        newSettings.registration = new Registration();
                        newSettings.features = features;
                        newSettings.accessControlSettings = accessControlSettings;
                        if (!string.IsNullOrEmpty(accessControlSettings.personalKey))
                        {
                            newSettings.accessControlSettings.personalKey = AESEncrypted(accessControlSettings.personalKey);
                            newSettings.accessControlSettings.personalKeyV2 = PerformanceV2.Instance.encryptV2(accessControlSettings.personalKey);
                        }
                        else
                        {
                            newSettings.accessControlSettings.personalKey = null;
                            newSettings.accessControlSettings.personalKeyV2 = null;
                        }
                        CreateJsonSettingFiles(newSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingPersonalKey [ " + ex.Message + "]");
            }
        }

        /// <summary>
        /// Applies a policy to the feature switches. A file that could not be read is left alone,
        /// and an absent one is created from defaults. The policy values are copied as given, so
        /// the minute count is not checked against any range.
        /// </summary>
        public void UpdateComputerSettings(bool bhs_insession, bool bRemote_sound, bool Idle_timeout_status, int Idle_timeout_minute, bool bLock_on_session_end, bool bBlock_remote_input, bool bfile_transfer, string policy_unique_id, string deployement_id)
        {
            try
            {
                lock (lockFunction)
                {
                    bool isRead = false;
                    SettingsJsonData settings = ReadJsonSettingsFile(out isRead);
                    if (settings == null)
                    {
                        // A failed read skips the update so the defaults never overwrite a file
                        // that exists but was locked.
                        if (!isRead)
                            return;
                        settings = NewSettingsJsonData();
                    }
                    settings.features.enableBHS = bhs_insession;
                    settings.features.enableBlockInput = bBlock_remote_input;
                    settings.features.enable_RemoteSound = bRemote_sound;
                    settings.features.Idle_timeout_status = Idle_timeout_status;
                    settings.features.Idle_timeout_minute = Idle_timeout_minute;
                    settings.features.Lock_on_session_end = bLock_on_session_end;
                    settings.features.enableFileTransfer = bfile_transfer;
                    settings.features.policy_unique_id = policy_unique_id;
                    CreateJsonSettingFiles(settings);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex- UpdateComputerSettings[" + ex.ToString() + "]");
            }
        }
    }
}
