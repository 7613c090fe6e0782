/*
 * Keeps one JSON settings file for the viewer and edits it through a single shared object obtained
 * from Instance. The update methods take lockFunction, read the whole file with
 * ReadJsonSettingsFile, change one field or one machine-keyed session entry, and rewrite the whole
 * file with CreateJsonPerformanceSettingFiles. When the read reports success but yields no object,
 * most of them write a fresh object with empty sections plus the new value. Session credentials
 * are encrypted with a key read from an INI file. The sync methods move a host's credentials and
 * remember flag between this file and host-description XML stores, JSON first.
 */
using GalviRio;
using Newtonsoft.Json;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObriTo
{
    /// <summary>
    /// Singleton wrapper around the settings file. Every method catches its own exceptions, so
    /// callers learn of failures only from the log or from the b_Read flag of ReadJsonSettingsFile.
    /// </summary>
    public class PerformanceCodecJson
    {
        #region Initialization

        /// <summary>
        /// Static initialisers run once for the type. tempPath drops the last backslash-separated
        /// segment of App.dataPath, so "C:\A\B\C" becomes "C:\A\B". A dataPath with no backslash
        /// makes LastIndexOf return -1, Substring then throws, and type initialisation fails.
        /// </summary>
        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\")); 
        /// <summary>
        /// Drops one more segment, so "C:\A\B" becomes "C:\A" and the settings folder sits two
        /// levels above App.dataPath.
        /// </summary>
        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
        /// <summary>
        /// Ends with a backslash so file names can be appended directly, as Settings_PVCodecpath
        /// does. With the example above, the folder is "C:\A\" followed by the fixed folder name
        /// and a backslash.
        /// </summary>
        public static string pathForPVCodecJson = pathForCodec + "\\RemotePC Performance Viewer\\";
        /// <summary>
        /// Guards only the creation of instance in the Instance getter; no file access uses it.
        /// </summary>
        private static object _lockMoveObject = new object();
        /// <summary>
        /// Shared by CheckFileCorruption, SyncJsonToXmlCredentials and the update and remove
        /// methods other than RemoveJsonSettingAuthenticationOverride, so that each read, change
        /// and rewrite of the file happens as one step.
        /// </summary>
        private static object lockFunction = new object();
        /// <summary>
        /// Instance field built from the static folder when the single object is constructed; every
        /// existence check, read, write and delete of the settings file uses this path.
        /// </summary>
        public string Settings_PVCodecpath = pathForPVCodecJson + "settings.json";
        /// <summary>
        /// Holds the one object handed out by Instance; it is null until the first access.
        /// </summary>
        private static PerformanceCodecJson instance = null;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object, keeping writeLogCount and
        /// Settings_PVCodecpath in one place.
        /// </summary>
        private PerformanceCodecJson() { }

        public static PerformanceCodecJson Instance
        {
            // Creates the object under _lockMoveObject on first access and returns the stored one
            // afterwards. If construction throws, the failure is logged and the current value of
            // instance is returned, which is null on the first access.
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            instance = new PerformanceCodecJson();
                        }
                    }
                    return instance;
                }
                catch (Exception E1)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-Instance [" + E1.ToString() + "]");
                    return instance;
                }
            }
        }

        #endregion

        #region writeLogCounts
        /// <summary>
        /// Gates logging of non-IO write failures in CreateJsonPerformanceSettingFiles: a failure
        /// is logged only while this is zero, and logging it moves the count to one.
        /// </summary>
        private int writeLogCount = 0;
        #endregion

        #region SettingsPVCodecJson

        /// <summary>
        /// Makes sure a parseable settings file exists. An existing file that CheckFileCorruption
        /// rejects is deleted, and this method then calls itself; that call takes the creation
        /// branch because the file is gone. A missing file is replaced by a default object with all
        /// five sections present and empty, creating the folder first if needed. Errors, including
        /// a failed delete, are logged and end the call. This method takes no lock of its own, so
        /// it is not serialized with the update methods.
        /// </summary>
        public void JsonForPerformanceCodecSettings()
        {

            try
            {
                // A file that parses into an object is left untouched and nothing is written; only
                // an unreadable or null result leads to a rewrite.
                if (File.Exists(Settings_PVCodecpath))
                {
                    RPCSuiteLog.WriteLogFile("JsonForPerformanceSettings File Already Exits");
                    if (CheckFileCorruption())
                    {
                        RPCSuiteLog.WriteLogFile("Performance File C");
                        File.Delete(Settings_PVCodecpath);
                        // After the delete, File.Exists is false, so the nested call reaches the
                        // else branch and goes no deeper. If the delete throws, the catch logs it
                        // and no new file is written.
                        JsonForPerformanceCodecSettings();
                    }
                }
                else
                {
                    // Every section is created non-null so later updates can assign into
                    // registration, preferenceSettings and the session list without null checks.
                    PerformanceViewerSettingsJsonDetails PerformanceSettingsJsonData = new PerformanceViewerSettingsJsonDetails();
                    PerformanceSettingsJsonData.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                    PerformanceSettingsJsonData.registration = new PerformanceViewerRegistrationDetails();
                    PerformanceSettingsJsonData.userTypeInfo = new PerformanceViewerUserTypeDetails();
                    PerformanceSettingsJsonData.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                    PerformanceSettingsJsonData.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                    // The folder check only decides which log line is written;
                    // CreateJsonPerformanceSettingFiles also creates the folder when it is
                    // missing.
                    if (Directory.Exists(pathForPVCodecJson))
                    {
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);

                        // Logged after the write call returns, even if that call swallowed an
                        // IOException and wrote nothing.
                        RPCSuiteLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New File");
                    }
                    else
                    {
                        Directory.CreateDirectory(pathForPVCodecJson);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);

                        RPCSuiteLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New Dir/File");
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Performance Codec- - JsonForCodecSettings  retries [" + Ex.ToString() + "]");
            }
        }

        #region private method of CreateJsonPerformanceSettingFiles...
        /// <summary>
        /// Serializes writers of the file. It is separate from lockFunction, so a write from
        /// JsonForPerformanceCodecSettings, which holds no other lock, still cannot interleave with
        /// a write from an update method.
        /// </summary>
        private static object lockMethodCreateJsonPerformanceSettingFiles1 = new object();

        /// <summary>
        /// Overwrites the settings file with the full serialized object; nothing is merged, so the
        /// object passed must already carry every section to keep. An IOException, such as the file
        /// being held open elsewhere, is swallowed without a log. Other exceptions are logged
        /// through writeLogCount. In both cases the caller is not told. A forced garbage collection
        /// runs afterwards whether or not the write succeeded.
        /// </summary>
        private void CreateJsonPerformanceSettingFiles(PerformanceViewerSettingsJsonDetails PerformanceSettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles1)
                {
                    // Covers callers that reach this method without going through
                    // JsonForPerformanceCodecSettings, such as an update method writing a fresh
                    // object when no file exists yet.
                    if (!Directory.Exists(pathForPVCodecJson))
                        Directory.CreateDirectory(pathForPVCodecJson);

                    // The path constructor of StreamWriter creates the file or truncates the
                    // existing one, and writes UTF-8; the old content is gone before serialization
                    // starts.
                    using (StreamWriter file = new StreamWriter(Settings_PVCodecpath))
                    {
                        // A serializer with default settings writes compact JSON, matching the
                        // default-settings JsonConvert.DeserializeObject calls used by the
                        // readers.
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(file, PerformanceSettingsJsonData);
                        file.Flush();
                        file.Close();
                    }
                }
            }
            catch (IOException) { }
            catch (Exception E1)
            {
                // Only failures seen while the count is zero reach the log; after one is logged
                // the count is one and this block is skipped.
                if (writeLogCount == 0)
                {
                    RPCSuiteLog.WriteLogFile("Performance Codec- - CreateJsonPerformanceSettingFiles retries [" + E1.ToString() + "]");
                    writeLogCount++;
                    if (writeLogCount == 10) writeLogCount = 0;
                }
            }

            // Runs on both the success and the failure paths, after the write lock has been
            // released.
            try { GC.Collect(); } catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Returns true when the file cannot be turned into a settings object: a read or parse
        /// exception, JSON that is the literal null, or a file that no longer exists all leave
        /// jsonObject null. It returns false whenever deserialization yields an object, whichever
        /// sections that object contains.
        /// </summary>
        private bool CheckFileCorruption()
        {
            try
            {
                // Held so the check cannot read while an update method is between its read and its
                // write.
                lock (lockFunction)
                {
                    PerformanceViewerSettingsJsonDetails jsonObject = null;
                    try
                    {
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader file = new StreamReader(Settings_PVCodecpath))
                            {
                                jsonObject = JsonConvert.DeserializeObject<PerformanceViewerSettingsJsonDetails>(file.ReadToEnd());
                                file.Close();
                            }
                        }
                    }
                    catch (Exception) { }

                    if (jsonObject == null)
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
        /// Serializes readers. The update methods in this class take it inside ReadJsonSettingsFile
        /// while already holding lockFunction, and it is released before they write.
        /// </summary>
        private static object lockMethodReadJsonSettingsFile = new object();
        #region ReadJsonSettingsFile

        /// <summary>
        /// Returns the deserialized settings and reports through b_Read whether the caller may
        /// treat a null result as "no settings yet". A missing file gives null with b_Read true, as
        /// does a file holding the JSON literal null. An IOException gives b_Read false at once,
        /// with no retry. Any other exception, such as a parse error, is retried after 500 ms. The
        /// fifth failure logs and returns null with b_Read false, so a persistently malformed file
        /// costs four sleeps, 2000 ms, while the lock is held.
        /// </summary>
        public PerformanceViewerSettingsJsonDetails ReadJsonSettingsFile(out bool b_Read)
        {
            PerformanceViewerSettingsJsonDetails jsonObject = null;

            lock (lockMethodReadJsonSettingsFile)
            {
                // Counts failed non-IO attempts: values 1 to 4 sleep and loop, and 5 gives up.
                int countRetries = 0;
                while (true)
                {
                    try
                    {
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader file = new StreamReader(Settings_PVCodecpath))
                            {
                                jsonObject = JsonConvert.DeserializeObject<PerformanceViewerSettingsJsonDetails>(file.ReadToEnd());
                                file.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }

                        // Set on both the found and the missing-file paths, which is how callers
                        // end up writing a fresh default file when none exists.
                        b_Read = true;

                        try
                        {
                            GC.Collect();
                        }
                        catch (Exception) { }
                        return jsonObject;
                    }
                    catch (IOException)
                    {
                        // No retry on this path. jsonObject normally still holds null here, so
                        // callers see a failed read and skip writing.
                        b_Read = false;
                        return jsonObject;
                    }
                    catch (Exception)
                    {
                        countRetries++;

                        // The sleep happens inside the lock, so other readers, and update methods
                        // waiting on lockFunction, are blocked for the whole wait.
                        if (countRetries < 5)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Codec- - ReadJsonSettingsFile  retries");
                            b_Read = false;
                            return null;
                        }
                    }
                }
            }
        }
        #endregion

        #endregion

        #region UpdateJsonSetting

        /// <summary>
        /// Sets registration.emailAddress and rewrites the file. This is the pattern the other
        /// single-field setters repeat. With an object, it edits in place. With null and b_Read
        /// true, it writes a fresh default object carrying only the new value. With null and b_Read
        /// false, it writes nothing, so a file that could not be read is not replaced. A file whose
        /// registration section is null makes the assignment throw; that is logged and the file is
        /// left unchanged.
        /// </summary>
        public void UpdateJsonSettingRegistrationEmailAddress(string emailAddress)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.registration.emailAddress = emailAddress;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            // The fresh object mirrors the defaults of
                            // JsonForPerformanceCodecSettings, so the value lands in a complete
                            // file rather than one missing sections.
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.registration.emailAddress = emailAddress;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationEmailAddress [" + Ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            try
            {
                lock (lockFunction)
                {
                    // Prefixing happens before the read, so the existing-file and fresh-file
                    // branches store the same value.
                    if (brokerServer != null)
                        brokerServer = "wss://" + brokerServer;
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.registration.brokerServer = brokerServer;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.registration.brokerServer = brokerServer;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationBrokerServer [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Writes two registration fields from two sources: emailAddress takes the argument, while
        /// userName takes a value looked up in RPCSettings.ini, not the argument. A null argument
        /// instead clears both fields to null and leaves the INI value unused. The INI reads happen
        /// even when their result ends up unused.
        /// </summary>
        public void UpdateJsonSettingRegistrationUserName(string userName)
        {
            try
            {
                lock (lockFunction)
                {
                    // The INI lookup has two steps: the value read with "Username" and
                    // "DesktopIconClick" becomes the first argument of a second read with "AT",
                    // and that second result is the stored name.
                    string name = "";
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string username = iniFile?.Read("Username", "DesktopIconClick");
                    name = iniFile?.Read(username, "AT");

                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        // For argument "x", userName becomes the INI name and emailAddress becomes
                        // "x". For null, both become null.
                        if (userName != null)
                        {
                            jsonObject.registration.userName = name;
                            jsonObject.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                        else
                        {
                            jsonObject.registration.userName = userName;
                            jsonObject.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();
                            if (userName != null)
                            {
                                newFile.registration.userName = name;
                                newFile.registration.emailAddress = userName;
                                CreateJsonPerformanceSettingFiles(newFile);
                            }
                            else
                            {
                                newFile.registration.userName = userName;
                                newFile.registration.emailAddress = userName;
                                CreateJsonPerformanceSettingFiles(newFile);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationUserName [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets registration.machineID exactly as given, null included, with the same null-object
        /// handling as the other registration setters.
        /// </summary>
        public void UpdateJsonSettingRegistrationMachineID(string machineID)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.registration.machineID = machineID;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.registration.machineID = machineID;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationMachineID [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets registration.token as given. No encryption is applied to it here, unlike the
        /// session credentials.
        /// </summary>
        public void UpdateJsonSettingRegistrationToken(string token)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.registration.token = token;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.registration.token = token;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRegistrationToken [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the top-level inactivityTimeout. The integer is not range-checked, so zero or
        /// negative values are written as they are.
        /// </summary>
        public void UpdateJsonSettingInactiveTimeOut(int inactiveTimeOut)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.inactivityTimeout = inactiveTimeOut;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.inactivityTimeout = inactiveTimeOut;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsInactiveTimeOut [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Normalizes the recording folder to end in exactly one backslash before storing it.
        /// TrimEnd removes every trailing backslash, so "D:\Rec\\\" and "D:\Rec" both become
        /// "D:\Rec\", and an empty string becomes "\". A null argument throws at EndsWith; this is
        /// logged and nothing is written.
        /// </summary>
        public void UpdateJsonSettingRecordingFilePath(string recordingFilePath)
        {
            try
            {
                lock (lockFunction)
                {
                    if (recordingFilePath.EndsWith("\\"))
                    {
                        recordingFilePath = recordingFilePath.TrimEnd(new char[] { '\\' });
                    }
                    recordingFilePath += "\\";
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.recordingFilePath = recordingFilePath;
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.recordingFilePath = recordingFilePath;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRecordingFilePath [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// True sets isRegistrationValid on the existing object. False rebuilds the file from
        /// defaults and keeps only the existing session list. Registration, user type, computer and
        /// preference sections, inactivityTimeout, recordingFilePath and isRegistrationValid all
        /// return to the values of a freshly constructed object. With no object and b_Read true, a
        /// fresh file carrying the given flag is written.
        /// </summary>
        public void UpdateJsonSettingIsRegistrationValid(bool isRegistrationValid)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (isRegistrationValid == true)
                        {
                            jsonObject.isRegistrationValid = isRegistrationValid;
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                        else
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();
                            // The existing list object is reused, so saved machine entries,
                            // including their encrypted credentials, survive the reset.
                            newFile.sessionSettings = jsonObject.sessionSettings;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.isRegistrationValid = isRegistrationValid;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsIsRegistrationValid [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets or clears the remember flag of one machine entry, creating the entry when it is
        /// missing. A remember value of "1" sets the flag. Any other value, null included, clears
        /// it and nulls personalKey, userName and password, but leaves personalKeyV2 as stored.
        /// Without an object and with b_Read true, a fresh file holding just this entry is written.
        /// </summary>
        public void UpdateJsonSettingAuthenticationRemember_O(string MachineId, string remember)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        // Lookup is by exact machineID, and only the first match is changed if
                        // several entries share an ID; each later line repeats the lookup and
                        // finds the same entry. An entry whose authentication is null makes the
                        // assignment throw; this is logged and nothing is written.
                        if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                        {
                            if (remember == "1")
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = true;

                                RPCSuiteLog.WriteLogFile("Session Settings 2 -> " + "remember Me true, ID: " + MachineId);
                                CreateJsonPerformanceSettingFiles(jsonObject);
                            }
                            else
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = false;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = null;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = null;

                                CreateJsonPerformanceSettingFiles(jsonObject);
                                RPCSuiteLog.WriteLogFile("Session Settings 3 -> " + "remember Me false, ID: " + MachineId);
                            }
                        }
                        else
                        {
                            // The new entry gets its own authentication object so the flag can be
                            // set; its credential fields stay unset when remember is "1".
                            PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                            sessionSettings.machineID = MachineId;
                            sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();

                            if (remember == "1")
                            {
                                // This write happens before the new entry is added, so it stores
                                // the object as read. The entry reaches the file with the write
                                // after Add below, giving two writes on this path.
                                CreateJsonPerformanceSettingFiles(jsonObject);
                                sessionSettings.authentication.remember = true;
                                RPCSuiteLog.WriteLogFile("Session Settings 4 -> " + "rember me true, ID: " + MachineId);
                            }
                            else
                            {
                                sessionSettings.authentication.remember = false;
                                sessionSettings.authentication.personalKey = null;
                                sessionSettings.authentication.userName = null;
                                sessionSettings.authentication.password = null;

                                CreateJsonPerformanceSettingFiles(jsonObject);
                                RPCSuiteLog.WriteLogFile("Session Settings 5 -> " + "remember me false, ID: " + MachineId);
                            }

                            // Added after the branch, so either remember value produces exactly
                            // one new entry. A second call with the same ID then finds it and
                            // edits in place.
                            jsonObject.sessionSettings.Add(sessionSettings);
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                            sessionSettings.machineID = MachineId;
                            sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();

                            if (remember == "1")
                            {
                                sessionSettings.authentication.remember = true;
                                RPCSuiteLog.WriteLogFile("Session Settings 6 -> " + "remember me true, ID: " + MachineId);
                            }
                            else
                            {
                                sessionSettings.authentication.remember = false;
                                sessionSettings.authentication.personalKey = null;
                                sessionSettings.authentication.userName = null;
                                sessionSettings.authentication.password = null;
                                RPCSuiteLog.WriteLogFile("Session Settings 7 -> " + "remember me false, ID: " + MachineId);
                            }

                            newFile.sessionSettings.Add(sessionSettings);
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationRemember [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Edits the remember flag of an existing machine entry only. "1" sets it. Any other value
        /// clears it and nulls personalKey, personalKeyV2, userName and password. A missing entry
        /// changes nothing and writes nothing. When the read yields no object, it only logs,
        /// whatever b_Read says, so this method creates neither the file nor an entry.
        /// </summary>
        public void UpdateJsonSettingAuthenticationRemember(string MachineId, string remember)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                        {
                            if (remember == "1")
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = true;

                                RPCSuiteLog.WriteLogFile("Session Settings 2 -> " + "remember Me true, ID: " + MachineId);
                                CreateJsonPerformanceSettingFiles(jsonObject);
                            }
                            else
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = false;

                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKeyV2 = null;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = null;
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = null;

                                CreateJsonPerformanceSettingFiles(jsonObject);
                                RPCSuiteLog.WriteLogFile("Session Settings 3 -> " + "remember Me false, ID: " + MachineId);
                            }
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Session Settings 4 -> No Json Object");
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationRemember [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Stores an encrypted personal key for one machine, creating the authentication object or
        /// the whole entry when missing. The comparison with string.Empty decides the value: ""
        /// stores null, and any other value goes through AESEncrypted. A null argument passes that
        /// comparison, and AESEncrypted returns "" for it, so null is stored as "". The fresh-file
        /// branch has no comparison, so there "" is stored as "" rather than null.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string MachineId, string personalKey)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                        {
                            // Entries added by other paths can lack an authentication object;
                            // creating one here keeps the key assignment from throwing.
                            if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new PerformanceViewerAuthenticationDetails();
                            }
                            if (personalKey != string.Empty)
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = AESEncrypted(personalKey);
                            }
                            else
                            {
                                jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                            }
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                        else
                        {
                            PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                            sessionSettings.machineID = MachineId;
                            sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();

                            if (personalKey != string.Empty)
                            {
                                sessionSettings.authentication.personalKey = AESEncrypted(personalKey);
                            }
                            else
                            {
                                sessionSettings.authentication.personalKey = null;
                            }

                            // A new entry is appended at the end of the list and the file is
                            // written once.
                            jsonObject.sessionSettings.Add(sessionSettings);
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                            sessionSettings.machineID = MachineId;
                            sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();
                            sessionSettings.authentication.personalKey = AESEncrypted(personalKey);

                            newFile.sessionSettings.Add(sessionSettings);
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPersonalKey [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Encrypts a value with CryptLib.PKencrypt, using a key read from RPCSettings.ini: the
        /// value read with "SeaPerformance" and "General Settings" is Base64-decoded and turned
        /// into text as ASCII. Null or empty input returns "" without touching the INI. Any
        /// failure, such as a value that is not valid Base64, is logged with its message only and
        /// also returns "". Callers therefore cannot tell a failed encryption from empty input.
        /// AESDecrypted derives the key the same way, so the two must change together.
        /// </summary>
        public string AESEncrypted(string personalKey)
        {
            string enPassword = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(personalKey))
                {
                    CryptLib cryptLib = new CryptLib();
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    var encodedRegKey = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    string strSeaKeyForCL = System.Text.Encoding.ASCII.GetString(encodedRegKey);
                    enPassword = cryptLib.PKencrypt(personalKey, strSeaKeyForCL, string.Empty);
                    return enPassword;
                }
                else
                {
                    return enPassword;
                }
            }
            catch (Exception E1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-AESEncrypted [" + E1.Message + "]");
                return enPassword;
            }
        }

        /// <summary>
        /// Replaces the session entry for SessionSettingsDetails.machineID. Every existing entry
        /// with that ID is removed from the loaded object, then the given entry is appended and the
        /// file rewritten. When remember is true, personalKey, userName and password are encrypted
        /// with AESEncrypted, and personalKeyV2 comes from PerformanceV2 applied to the plain key.
        /// Otherwise all four are set to null. The passed object is changed in place, so the
        /// caller's object holds ciphertext or nulls afterwards. A null argument clears the whole
        /// session list instead. If the read yields no object, nothing is written.
        /// </summary>
        public void UpdateJsonSettingAuthentication(PerformanceViewerSessionSettingsDetails SessionSettingsDetails)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (SessionSettingsDetails != null)
                        {
                            // Removal only edits the loaded object. If a later step throws, for
                            // example on a null authentication, nothing is written and the file
                            // keeps the old entry.
                            RemoveJsonSettingAuthenticationOverride(SessionSettingsDetails.machineID, ref jsonObject);

                            if (SessionSettingsDetails.authentication.remember == true)
                            {
                                // The plain key is captured before personalKey is overwritten, so
                                // encryptV2 receives the plain value and not the AES ciphertext.
                                // Reordering these lines would change what personalKeyV2 holds.
                                string personalKey = SessionSettingsDetails.authentication.personalKey;
                                SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalKey);
                                SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);

                                // encrypte userName & Password
                                SessionSettingsDetails.authentication.userName = AESEncrypted(SessionSettingsDetails.authentication.userName);
                                SessionSettingsDetails.authentication.password = AESEncrypted(SessionSettingsDetails.authentication.password);

                                jsonObject.sessionSettings.Add(SessionSettingsDetails);
                            }
                            else
                            {
                                SessionSettingsDetails.authentication.personalKey = null;
                                SessionSettingsDetails.authentication.personalKeyV2 = null;

                                SessionSettingsDetails.authentication.userName = null;
                                SessionSettingsDetails.authentication.password = null;

                                jsonObject.sessionSettings.Add(SessionSettingsDetails);
                            }
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                        else
                        {
                            // Only this branch checks the list for null; the branch above assumes
                            // the loaded file has one.
                            if (jsonObject.sessionSettings != null)
                            {
                                jsonObject.sessionSettings.Clear();
                            }
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }

        //This function updates Authentication Info. It checks if MachineID record exists in the json
        //If it does not exists, it will create/insert a new entry in Session settings.
        public void UpdateJsonSettingAuthenticationWithoutRememberMe(PerformanceViewerSessionSettingsDetails SessionSettingsDetails)
        {
            // Adds the entry only when no entry with its machineID exists; an existing entry is
            // left as is and the file is not rewritten. Unlike UpdateJsonSettingAuthentication, it
            // ignores the remember flag and encrypts the credentials of the entry it adds. It too
            // changes the passed object in place. A null argument clears every entry.
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (SessionSettingsDetails != null)
                        {
                            List<PerformanceViewerSessionSettingsDetails> sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();

                            // Matches by exact machineID; any existing match, even one without
                            // credentials, blocks the add.
                            if (jsonObject.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).ToList().Count == 0)
                            {
                                string personalKey = SessionSettingsDetails.authentication.personalKey;
                                SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalKey);
                                SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                                // encrypte userName & Password
                                SessionSettingsDetails.authentication.userName = AESEncrypted(SessionSettingsDetails.authentication.userName);
                                SessionSettingsDetails.authentication.password = AESEncrypted(SessionSettingsDetails.authentication.password);
                                jsonObject.sessionSettings.Add(SessionSettingsDetails);
                                CreateJsonPerformanceSettingFiles(jsonObject);
                            }
                        }
                        else
                        {
                            if (jsonObject.sessionSettings != null)
                            {
                                jsonObject.sessionSettings.Clear();
                            }
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }


        // Remove Setting previous Authentication information and update new Information.
        public void RemoveJsonSettingAuthenticationOverride(string MachineID, ref PerformanceViewerSettingsJsonDetails jsonObject1)
        {
            // Removes every entry with the given ID from the object passed in, without reading,
            // writing or locking; its caller here holds lockFunction and writes the object
            // afterwards. ToList takes a snapshot first, because removing from sessionSettings
            // while enumerating a Where query over it would throw InvalidOperationException. A
            // null object is left alone.
            try
            {
                PerformanceViewerSettingsJsonDetails jsonObject = jsonObject1;
                if (jsonObject != null)
                {
                    List<PerformanceViewerSessionSettingsDetails> removed1 = new List<PerformanceViewerSessionSettingsDetails>();
                    jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList().ForEach(x =>
                    {
                        jsonObject.sessionSettings.Remove(x);
                    });
                }
                jsonObject1 = jsonObject;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }

        // Remove Setting Authentication Information.
        public void RemoveJsonSettingAuthentication(string MachineID)
        {
            // Removes every entry for the machine ID from the file and rewrites it, using the same
            // snapshot-then-remove step as RemoveJsonSettingAuthenticationOverride. With no object
            // nothing is written, whatever b_Read says.
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        List<PerformanceViewerSessionSettingsDetails> removed1 = new List<PerformanceViewerSessionSettingsDetails>();
                        jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList().ForEach(x =>
                        {
                            jsonObject.sessionSettings.Remove(x);
                        });

                        // The file is rewritten even when no entry matched, leaving its content
                        // the same.
                        CreateJsonPerformanceSettingFiles(jsonObject);
                        RPCSuiteLog.WriteLogFile("RemoveJsonSettingAuthentication called for [" + MachineID.ToString() + "]");
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Replaces the whole session list with the given entries, in their order and exactly as
        /// passed; no encryption or de-duplication is applied here. An empty list leaves the file
        /// untouched. A null list throws at Count, and that is logged.
        /// </summary>
        public void UpdateJsonSettingAuthenticationForExisting(List<PerformanceViewerSessionSettingsDetails> SessionSettingsDetails)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (SessionSettingsDetails.Count() > 0)
                        {
                            // Clear then AddRange keeps the same list object, now holding only the
                            // new entries.
                            jsonObject.sessionSettings.Clear();
                            jsonObject.sessionSettings.AddRange(SessionSettingsDetails);
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        } 
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the stored user name and password of the first entry for the machine to "" rather
        /// than null, leaving the keys and the remember flag alone. SyncJsonToXmlCredentials treats
        /// "" like null, so a blanked entry no longer pushes credentials to the XML.
        /// </summary>
        public void UpdateJsonSettingAuthenticationUserNamePasswordForInvalid(string MachineId)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                        {
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = string.Empty;
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = string.Empty;
                            CreateJsonPerformanceSettingFiles(jsonObject);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPassword [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces the user type and computer settings sections together with the given objects.
        /// The plan description is logged first, so a null userTypeInfo throws before the read and
        /// nothing is written. A null userComputerSettings is stored as null.
        /// </summary>
        public void UpdateJsonSettinguserTypeInfo(PerformanceViewerUserTypeDetails userTypeInfo, PerformanceViewerUserComputerSettingsDetails userComputerSettings)
        {
            try
            {
                lock (lockFunction)
                {
                    RPCSuiteLog.WriteLogFile("Codec Plan Desc: " + userTypeInfo.plan_desc);
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.userTypeInfo = userTypeInfo;
                        jsonObject.userComputerSettings = userComputerSettings;

                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.userTypeInfo = userTypeInfo;
                            newFile.userComputerSettings = userComputerSettings;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec - UpdateJsonSettinguserTypeInfo [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces only the computer settings section and keeps the user type section. A null
        /// argument stores null.
        /// </summary>
        public void UpdateJsonSettinguserComputerSettings(PerformanceViewerUserComputerSettingsDetails userComputerSettings)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        jsonObject.userComputerSettings = userComputerSettings;

                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.userComputerSettings = userComputerSettings;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec - UpdateJsonSettinguserTypeInfo [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the two recording preferences. The size limit is stored as the given string,
        /// without parsing.
        /// </summary>
        public void UpdateJsonSettingPreferenceSettings(bool enablerecording, string recordinglimit)
        {
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        // Files written without a preference section would otherwise make the
                        // assignments below throw.
                        if (jsonObject.preferenceSettings == null)
                        {
                            jsonObject.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();
                        }
                        jsonObject.preferenceSettings.enable_recording = enablerecording;
                        jsonObject.preferenceSettings.recording_size_limit = recordinglimit;

                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        if (b_Read == true)
                        {
                            PerformanceViewerSettingsJsonDetails newFile = new PerformanceViewerSettingsJsonDetails();
                            newFile.registration = new PerformanceViewerRegistrationDetails();
                            newFile.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                            newFile.userTypeInfo = new PerformanceViewerUserTypeDetails();
                            newFile.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails();
                            newFile.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();

                            newFile.preferenceSettings.enable_recording = enablerecording;
                            newFile.preferenceSettings.recording_size_limit = recordinglimit;
                            CreateJsonPerformanceSettingFiles(newFile);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec - UpdateJsonSettingPreferenceSettings [" + Ex.ToString() + "]");
            }
        }
        #endregion


        #region XML-JSON SYNC
        /// <summary>
        /// Copies credentials for one host between the JSON file and the XML stores, JSON first.
        /// SyncJsonToXmlCredentials returns true once it finds a JSON entry for the machine, even
        /// one with no credentials, and then the XML is not read back. Only when it returns false
        /// does SyncXmlToJsonCredentials copy XML values into the JSON file; that covers no entry,
        /// an unreadable file, and an exception partway.
        /// </summary>
        public void SyncJsonAndXmlCredentials(string MachineID, string HostDescription)
        {
            try
            {
                if (!SyncJsonToXmlCredentials(MachineID, HostDescription))
                {
                    SyncXmlToJsonCredentials(MachineID, HostDescription);
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SyncJsonAndXmlCredentials [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Reverses AESEncrypted with PKdecrypt and the same INI-derived key. Null or empty input
        /// returns "". Any failure is logged with the full exception and also returns "".
        /// </summary>
        public string AESDecrypted(string personalKey)
        {
            string dcPassword = string.Empty;
            try
            { 
                if (!string.IsNullOrEmpty(personalKey))
                {
                    CryptLib cryptLib = new CryptLib();
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    var encodedRegKey = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    string strSeaKeyForCL = System.Text.Encoding.ASCII.GetString(encodedRegKey);
                    dcPassword = cryptLib.PKdecrypt(personalKey, strSeaKeyForCL, string.Empty);
                    return dcPassword;
                }
            }
            catch (Exception E1)
            {
                RPCSuiteLog.WriteLogFile("E @ AESDecrypted [" + E1.ToString() + "]");
            }
            return dcPassword;
        }

        /// <summary>
        /// Writes one machine's JSON credentials to the host-description XML and returns whether an
        /// entry was found. Username and password are decrypted and written when either is
        /// non-empty. For the personal key, the V2 value is tried first. When it decrypts to
        /// nothing, the AES value is decrypted and passed to Utilities.ConvertToBase64ForPK, which
        /// can set IsRMValueExistsinJSON. Unless that flag was set, the remember flag is written as
        /// "1" or "0". result becomes true only at the end, so an exception partway returns false
        /// after some XML writes may have happened.
        /// </summary>
        private bool SyncJsonToXmlCredentials(string MachineID, string HostDescription)
        {
            bool result = false;
            try
            {
                lock (lockFunction)
                {
                    bool b_Read = false;
                    PerformanceViewerSettingsJsonDetails jsonObject = ReadJsonSettingsFile(out b_Read);
                    if (jsonObject != null)
                    {
                        // Takes the first entry with this machine ID; any duplicates are ignored.
                        PerformanceViewerSessionSettingsDetails sessionEntry = jsonObject.sessionSettings.Where(a => a.machineID == MachineID).Select(a => a).ToList()?.FirstOrDefault();
                        if (sessionEntry != null)
                        {
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            bool IsRMValueExistsinJSON = false;
                            // Both values are written together, so if only one is stored, the
                            // other is decrypted from null or "" and passed on as "".
                            if (!string.IsNullOrEmpty(sessionEntry.authentication.userName) || !string.IsNullOrEmpty(sessionEntry.authentication.password))
                            {
                                string decodedUserName = AESDecrypted(sessionEntry.authentication.userName);
                                string decodedPassword = AESDecrypted(sessionEntry.authentication.password);
                                CommonUtilityFunctions.AddToHostDescriptionXML(HostDescription, null, decodedUserName, decodedPassword);
                            }

                            // V2 version credensial
                            string decodedPkV2 = PerformanceV2.Instance.decryptV2(sessionEntry.authentication.personalKeyV2);
                            // A non-empty V2 result wins. The AES key is then not consulted and
                            // IsRMValueExistsinJSON stays false, so the remember flag below is
                            // written.
                            if (!string.IsNullOrEmpty(decodedPkV2))
                            {
                                CommonUtilityFunctions.AddToHostDescriptionXML(HostDescription, decodedPkV2, null, null);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(sessionEntry.authentication.personalKey))
                                {
                                    string decodedPersonalKey = PerformanceCodecJson.Instance.AESDecrypted(sessionEntry.authentication.personalKey);
                                    Utilities.ConvertToBase64ForPK(decodedPersonalKey, ref IsRMValueExistsinJSON);
                                    // When ConvertToBase64ForPK sets the flag, the decoded key is
                                    // not written here and the remember flag below is skipped as
                                    // well.
                                    if (!IsRMValueExistsinJSON)
                                    {
                                        CommonUtilityFunctions.AddToHostDescriptionXML(HostDescription, decodedPersonalKey, null, null);
                                    }
                                }
                            }

                            if (!IsRMValueExistsinJSON) // if while decoding, the IsRMValueExistsinJSON become true(PK in ABC@123 encoded )then no need to write into settings.
                            {
                                if (sessionEntry.authentication.remember == true)
                                {
                                    PromptForHostKey.AddToHostDescriptionRMXML(HostDescription, "1");
                                    // The same value goes to the INI under the host description,
                                    // so the INI and the RM XML agree for this host.
                                    iniFile.Write("RMValue", "1", HostDescription);
                                }
                                else
                                {
                                    PromptForHostKey.AddToHostDescriptionRMXML(HostDescription, "0");
                                    iniFile.Write("RMValue", "0", HostDescription);
                                }
                            }
                            // Set even when the entry had no credentials at all, which stops
                            // SyncJsonAndXmlCredentials from reading the XML.
                            result = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
            return result;
        }

        /// <summary>
        /// Used when JSON has no entry, and builds one from the XML. If any of key, user name or
        /// password exists there, the entry gets those values and the XML remember flag, and is
        /// saved through UpdateJsonSettingAuthentication. That method encrypts the values when
        /// remember is true and drops them otherwise. With no credentials, an entry is saved only
        /// when the XML holds an explicit non-"1" remember value. Nothing is saved while the JSON
        /// file is missing, because UpdateJsonSettingAuthentication writes only into a loaded
        /// object.
        /// </summary>
        private void SyncXmlToJsonCredentials(string MachineID, string HostDescription)
        {
            try
            {
                string personalKey = string.Empty;
                string userName = string.Empty;
                string password = string.Empty;
                // Values not found in the XML stay "", which the ref parameters keep when nothing
                // overwrites them.
                if (IsCredentialsExistsinXML(ref personalKey, ref userName, ref password, HostDescription))
                {
                    PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                    sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();
                    sessionSettings.machineID = MachineID;
                    sessionSettings.authentication.personalKey = personalKey;
                    sessionSettings.authentication.userName = userName;
                    sessionSettings.authentication.password = password;
                    bool isRM = false;
                    if (IsRMValueExistsinXML(ref isRM, HostDescription))
                    {
                        sessionSettings.authentication.remember = isRM;
                        UpdateJsonSettingAuthentication(sessionSettings);
                    }
                    else
                    {
                        // A missing flag defaults to true, so credentials found in the XML are
                        // kept, encrypted, rather than discarded.
                        sessionSettings.authentication.remember = true;
                        UpdateJsonSettingAuthentication(sessionSettings);
                    }
                }
                else
                {
                    bool isRM = false;
                    // The && order matters: IsRMValueExistsinXML fills isRM first, and a true
                    // result with isRM false means the XML holds a value other than "1".
                    if (IsRMValueExistsinXML(ref isRM, HostDescription) && isRM == false)
                    {
                        PerformanceViewerSessionSettingsDetails sessionSettings = new PerformanceViewerSessionSettingsDetails();
                        sessionSettings.authentication = new PerformanceViewerAuthenticationDetails();
                        sessionSettings.machineID = MachineID;
                        sessionSettings.authentication.remember = isRM;
                        UpdateJsonSettingAuthentication(sessionSettings);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SyncXmlToJsonCredentials [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Looks up the host's remember value in the RM XML and returns true only for a non-empty
        /// value. "1" sets rememberme true; any other non-empty string, such as "0", sets it false.
        /// When it returns false, rememberme keeps the caller's value. A null HostDescription makes
        /// TryGetValue throw; that is logged and the method returns false.
        /// </summary>
        public bool IsRMValueExistsinXML(ref bool rememberme, string HostDescription)
        {
            bool result = false;
            try
            {
                // This dictionary is replaced by the out argument; the null and Count checks cover
                // whatever the reader returns.
                Dictionary<string, string> hostKeyRM = new Dictionary<string, string>();
                CommonUtilityFunctions.ReadHostDescRMXML(out hostKeyRM);
                if (hostKeyRM != null)
                {
                    string rememberMe = string.Empty;
                    if (hostKeyRM.Count > 0)
                    {
                        hostKeyRM.TryGetValue(HostDescription, out rememberMe);

                        if (!string.IsNullOrEmpty(rememberMe))
                        {
                            if (rememberMe == "1")
                            {
                                rememberme = true;
                                result = true;
                            }
                            else
                            {
                                rememberme = false;
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsRMValueExistsinXML [" + Ex.ToString() + "]");
            }
            return result;
        }

        /// <summary>
        /// Reads a host's stored credentials from the host-description XML. The personal key sits
        /// under the host description itself, and the user name and password under that text with
        /// "OSUser" and "OSPass" appended; for host "Lab1" the keys are "Lab1", "Lab1OSUser" and
        /// "Lab1OSPass". Each ref argument is overwritten only when its value is non-empty. The
        /// result is true if at least one was found. Values are returned exactly as stored in the
        /// XML.
        /// </summary>
        public bool IsCredentialsExistsinXML(ref string personalKey, ref string userName, ref string password, string HostDescription)
        {
            bool result = false;
            try
            {
                string userNameEncrypted = HostDescription + "OSUser";
                string passwordEncrypted = HostDescription + "OSPass";

                string PersonalKey = string.Empty;
                string username = string.Empty;
                string pass = string.Empty;
                Dictionary<string, string> ht = new Dictionary<string, string>();
                CommonUtilityFunctions.ReadHostDescriptionsXML(out ht);
                if (ht != null)
                {
                    if (ht.Count > 0)
                    {
                        // TryGetValue sets PersonalKey to null when the key is absent, and
                        // IsNullOrEmpty then rejects it; the same holds for the two lookups below.
                        ht.TryGetValue(HostDescription, out PersonalKey);
                        if (!string.IsNullOrEmpty(PersonalKey))
                        {
                            personalKey = PersonalKey;
                            result = true;
                        }

                        ht.TryGetValue(userNameEncrypted, out username);
                        if (!string.IsNullOrEmpty(username))
                        {
                            userName = username;
                            result = true;
                        }

                        ht.TryGetValue(passwordEncrypted, out pass);
                        if (!string.IsNullOrEmpty(pass))
                        {
                            password = pass;
                            result = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsCredentialsExistsinXML [" + Ex.ToString() + "]");
            }
            return result;
        }
        #endregion
    }
}
