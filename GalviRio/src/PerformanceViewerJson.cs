/*
 * Keeps a settings.json file for the performance viewer in step with login, account, recording and
 * saved-credential data, through one lazily built shared instance. Each public update follows the
 * same path: it returns at once unless writing was enabled for the product type, takes the method
 * lock, loads the file through GetPerformanceViewerJsonObject, changes a few fields and writes the
 * whole object back through UpdateSettingsJsonFile. Reads and writes also take a separate file
 * lock; when both are held, the method lock is taken first. Saved credentials are stored per
 * machine ID, encrypted through CredentialManager, and can be copied in either direction between
 * this file and an XML credentials store.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The constructor is private, so callers reach the paths and update methods only through
    /// GetInstance.
    /// </summary>
    public class PerformanceViewerJson
    {
        /// <summary>
        /// An object which allows synchronisation for only objects which function exclusivelt. (Internally implements <see cref="Object"/>)
        /// </summary>
        private static object lockCreateReadPerformanceViewerSettingsJsonFile = new object();
        /// <summary>
        /// Held by every update method for its whole read, change and write cycle. The file lock is
        /// taken separately for the read and again for the write. Without this outer lock, two
        /// updates could read the same content, and the later write would drop the earlier change.
        /// </summary>
        private static object lockMethodUpdateFunction = new object();

        /// <summary>
        /// Local Variables Perfromance Viewer
        /// </summary>
        /// 
        private static bool IsUpdateJsonFile = false;

        /// <summary>
        /// Always ends with a backslash, so the file name is appended directly in the constructor.
        /// </summary>
        private string PerformanceViewerSettingsJsonDirectory = string.Empty;
        private string PerformanceViewerSettingsJsonFile = string.Empty;

        private static readonly object _lockObjectPerformanceViewer = new object();
        private static PerformanceViewerJson instance = null;
        /// <summary>
        /// Returns the shared instance, building it on first use. If construction throws, the error
        /// is logged and null is returned. The next access tries again, because instance is still
        /// null.
        /// </summary>
        public static PerformanceViewerJson GetInstance
        {
            get
            {
                try
                {
                    // Double-checked: the unlocked test avoids taking the lock once the instance
                    // exists. The second test, inside the lock, stops two threads that both saw
                    // null from each building an instance.
                    if (instance == null)
                    {
                        lock (_lockObjectPerformanceViewer)
                        {
                            if (instance == null)
                            {
                                // Must be set before the constructor runs, because the constructor
                                // calls CreatePerformanceViewerSettingsJsonFile, which does
                                // nothing while this flag is false. The flag is static, so it also
                                // gates every update on any instance.
                                IsUpdateJsonFile = ProductInfo.ProductType == ProductTypeEnum.RemotePC;
                                instance = new PerformanceViewerJson();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Performance Viewer - GetInstance : " + ex.ToString());
                }
                // Null when the constructor threw, so callers can receive null here.
                return instance;
            }
        }

        private PerformanceViewerJson()
        {
            // The folder is a fixed subfolder under the application data path.
            PerformanceViewerSettingsJsonDirectory = RemotePCMainUI.GetInstance.strApplicationDataFolderPath + @"\RemotePC Performance Viewer\";
            if (CommonClasses.IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                // For a store app, the package folder path is concatenated directly, with no
                // separator added between it and the subfolder name.
                PerformanceViewerSettingsJsonDirectory = CommonClasses.IsWindowsStoreApp.GetInstance.GetPackageFolderPath() + @"RemotePC Performance Viewer\";
            }
            PerformanceViewerSettingsJsonFile = PerformanceViewerSettingsJsonDirectory + "settings.json";
            // Runs during construction, so a missing or unreadable file is replaced with defaults
            // before any update method reads it.
            CreatePerformanceViewerSettingsJsonFile();
        }

        /// <summary>
        /// This function creates the settings directory, if it is not present in the disk.
        /// </summary>
        private void CreatePerformanceViewerSettingsJsonDirectory()
        {
            // Called only from UpdateSettingsJsonFile, inside the file lock, so the directory
            // exists just before each write.
            if (!Directory.Exists(PerformanceViewerSettingsJsonDirectory))
            {
                Directory.CreateDirectory(PerformanceViewerSettingsJsonDirectory);
                Log.WriteLogFile("Performance Viewer : Create New Directory");
            }
        }

        /// <summary>
        /// This function creates a settings.json file, if not present in the disk.
        /// At the end of the function, this method calls a function to check if the file is corrupted.
        /// Delete the file and calls this method recursively to create a new file.
        /// </summary>
        public void CreatePerformanceViewerSettingsJsonFile()
        {
            try
            {
                // Only when the product type enabled writing; otherwise no file or directory is
                // created.
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                if (File.Exists(PerformanceViewerSettingsJsonFile))
                {
                    Log.WriteLogFile("Performance Viewer : Performance Viewer Json File Already Exits");
                    // An existing file is kept unless it fails to deserialize or deserializes to
                    // null. An empty file counts as corrupted here, so it is replaced as well.
                    if (CheckFileCorruption())
                    {
                        Log.WriteLogFile("Performance Viewer : Performance Viewer File C");
                        File.Delete(PerformanceViewerSettingsJsonFile);
                        // After the delete the file is gone, so this call takes the else branch
                        // and writes a fresh default object. If the delete throws, the exception
                        // is logged by the catch below and the old file stays.
                        CreatePerformanceViewerSettingsJsonFile();
                    }
                }
                else
                {
                    // Every section is built empty here, so later updates can set nested fields
                    // without null checks.
                    PerformanceViewerSettingsJsonDetails tempPerformanceViewerSettingsObject = GetNewPerformanceJsonObject();
                    UpdateSettingsJsonFile(tempPerformanceViewerSettingsObject);
                    Log.WriteLogFile("Performance Viewer : Create New File");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ CreatePerformanceViewerSettingsJsonFile : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function serializes the settings object into the file, creating the settings directory if it is not present.
        /// </summary>
        private void UpdateSettingsJsonFile(PerformanceViewerSettingsJsonDetails settingsJsonData)
        {
            // An IOException during the write, such as the file being held open elsewhere, is
            // dropped without a log entry and the file keeps whatever state the failed write left.
            // Other failures are logged.
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                // Shares the lock with ReadSettingsJsonFile and CheckFileCorruption, so no read
                // sees a half-written file from this process.
                lock (lockCreateReadPerformanceViewerSettingsJsonFile)
                {
                    CreatePerformanceViewerSettingsJsonDirectory();
                    // StreamWriter truncates an existing file, so the whole settings object is
                    // written each time, never merged into the old content.
                    using (StreamWriter writeSUO_R = new StreamWriter(PerformanceViewerSettingsJsonFile))
                    using (JsonWriter jwSettings = new JsonTextWriter(writeSUO_R))
                    {
                        // A default JsonSerializer is used, with no custom settings, so the file
                        // layout follows the property names of the settings classes.
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(jwSettings, settingsJsonData);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateSettingsJsonFile : " + ex.ToString());
            }
        }

        /// <summary>
        /// This method is to read the settings json file and store the data in the class structure settings in the local variable tempSettingsJsonFileData.
        /// </summary>
        /// <param name="isRead">true: if file read completely, false: if file is locked and cannot be read</param>
        /// <returns>SettingsJsonFileData object</returns>
        public PerformanceViewerSettingsJsonDetails ReadSettingsJsonFile(out bool isRead)
        {
            // Stays null when the file is missing or empty. Together with isRead, this lets
            // GetPerformanceViewerJsonObject tell "nothing stored yet" from "could not read".
            PerformanceViewerSettingsJsonDetails tempSettingsJsonFileData = null;
            int iRetryCount = 0;
            // The lock is held across the retry sleeps, so writers in this process wait up to
            // about two seconds while reads keep failing. Unlike the writers, this read does not
            // check IsUpdateJsonFile.
            lock (lockCreateReadPerformanceViewerSettingsJsonFile)
            {
                while (true)
                {
                    try
                    {
                        if (File.Exists(PerformanceViewerSettingsJsonFile))
                        {
                            string jsonString = string.Empty;
                            using (StreamReader read = new StreamReader(PerformanceViewerSettingsJsonFile))
                            {
                                jsonString = read.ReadToEnd();
                            }
                            // An empty file returns null with isRead set to true, the same result
                            // as a missing file.
                            if (!string.IsNullOrEmpty(jsonString))
                            {
                                tempSettingsJsonFileData = JsonConvert.DeserializeObject<PerformanceViewerSettingsJsonDetails>(jsonString);
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Performance Viewer : ReadSettingsJsonFile File Doesn't Exits to Read");
                        }
                        // isRead is true for a missing file, an empty file or a parsed object.
                        isRead = true;
                        return tempSettingsJsonFileData;
                    }
                    catch (IOException)
                    {
                        // An IOException, such as a locked file, ends the read at once with no
                        // retry and isRead false.
                        isRead = false;
                        return tempSettingsJsonFileData;
                    }
                    catch (Exception)
                    {
                        // Other errors, such as malformed JSON, are retried. With the limit of 5,
                        // attempts one to four each sleep 500 ms and loop again; the fifth failure
                        // returns null after 2000 ms of waiting.
                        iRetryCount++;
                        if (iRetryCount < 5)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        Log.WriteLogFile("Performance Viewer : ReadSettingsJsonFile  retries");
                        isRead = false;
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// This function checks for the file corruption, if the file cannot be deserialized because of the corruption it returns true.
        /// </summary>
        /// <returns>True if the file is corrupted, else returns false.</returns>
        private bool CheckFileCorruption()
        {
            try
            {
                lock (lockCreateReadPerformanceViewerSettingsJsonFile)
                {
                    // Any failure to open, read or parse leaves this null. The inner catch
                    // swallows the error, and the null result is reported as corruption.
                    PerformanceViewerSettingsJsonDetails tempSettingsJsonFileData = null;
                    try
                    {
                        if (File.Exists(PerformanceViewerSettingsJsonFile))
                        {
                            string jsonString = string.Empty;
                            using (StreamReader read = new StreamReader(PerformanceViewerSettingsJsonFile))
                            {
                                jsonString = read.ReadToEnd();
                            }
                            if (!string.IsNullOrEmpty(jsonString))
                            {
                                tempSettingsJsonFileData = JsonConvert.DeserializeObject<PerformanceViewerSettingsJsonDetails>(jsonString);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //Do Nothing
                    }
                    // True for a missing file, an empty file, unparsable text, or JSON that
                    // deserializes to null.
                    if (tempSettingsJsonFileData == null)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                // A failure outside the inner try also counts as corruption, which leads the
                // caller to delete and rebuild the file.
                return true;
            }
        }

        /// <summary>
        /// This function return PerformanceViewerSettingsJsonDetails Object
        /// </summary>
        private PerformanceViewerSettingsJsonDetails GetPerformanceViewerJsonObject()
        {
            bool isRead = false;
            PerformanceViewerSettingsJsonDetails tempPerformanceViewerSettingsObject = ReadSettingsJsonFile(out isRead);
            
            // A null result with isRead true means the file was missing or empty, so defaults are
            // used and the next write creates the file. With isRead false, null is returned, and
            // every caller then skips its write, so a file that could not be read is not
            // overwritten with defaults.
            if (tempPerformanceViewerSettingsObject == null)
            {
                if (isRead)
                {
                    tempPerformanceViewerSettingsObject = GetNewPerformanceJsonObject();
                }
            }
            else
            {
                // A file written with fewer sections still loads. Each missing top-level section
                // is filled with an empty object so callers can set nested fields directly.
                // Authentication objects inside sessionSettings entries are not filled.
                if (tempPerformanceViewerSettingsObject.registration == null)
                {
                    tempPerformanceViewerSettingsObject.registration = new PerformanceViewerRegistrationDetails();
                }

                if (tempPerformanceViewerSettingsObject.sessionSettings == null)
                {
                    tempPerformanceViewerSettingsObject.sessionSettings = new List<PerformanceViewerSessionSettingsDetails>();
                }
                
                if (tempPerformanceViewerSettingsObject.userTypeInfo == null)
                {
                    tempPerformanceViewerSettingsObject.userTypeInfo = new PerformanceViewerUserTypeDetails();
                }
                
                if (tempPerformanceViewerSettingsObject.userComputerSettings == null)
                {
                    tempPerformanceViewerSettingsObject.userComputerSettings =  new PerformanceViewerUserComputerSettingsDetails();
                }

                if (tempPerformanceViewerSettingsObject.preferenceSettings == null)
                {
                    tempPerformanceViewerSettingsObject.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails();
                }
            }
            return tempPerformanceViewerSettingsObject;
        }

        /// <summary>
        /// Builds a settings object with every top-level section present and empty. It is used both
        /// for a brand new file and for a missing or empty one.
        /// </summary>
        private PerformanceViewerSettingsJsonDetails GetNewPerformanceJsonObject()
        {
            PerformanceViewerSettingsJsonDetails tempPerformanceViewerSettingsObject = new PerformanceViewerSettingsJsonDetails
            {
                registration = new PerformanceViewerRegistrationDetails(),
                sessionSettings = new List<PerformanceViewerSessionSettingsDetails>(),
                userTypeInfo = new PerformanceViewerUserTypeDetails(),
                userComputerSettings = new PerformanceViewerUserComputerSettingsDetails(),
                preferenceSettings = new PerformanceViewerPreferenceSettingsDetails(),
            };

            return tempPerformanceViewerSettingsObject;
        }

        /// <summary>
        /// This function Update the Login Details in Json File
        /// </summary>
        /// <param name="performanceViewerLoginObj"></param>
        public void UpdateJsonSettingOnLogin(PerformanceViewerLogin performanceViewerLoginObj)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }

                // The lock covers the load, the field copy and the write, so a concurrent update
                // cannot be lost between them.
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    // Null only when the file could not be read; then nothing is written.
                    if(tempSettingsObject != null)
                    {
                        // Registration validity and the registration fields come straight from the
                        // login object. A null login object throws here, which is logged before
                        // anything is written.
                        tempSettingsObject.isRegistrationValid = performanceViewerLoginObj.Login;
                        tempSettingsObject.registration.machineID = performanceViewerLoginObj.MachineID;
                        tempSettingsObject.registration.emailAddress = performanceViewerLoginObj.EmailAddress;
                        tempSettingsObject.registration.userName = performanceViewerLoginObj.UserName;
                        tempSettingsObject.registration.token = performanceViewerLoginObj.Token;
                        tempSettingsObject.registration.brokerServer = performanceViewerLoginObj.Broker;
                        tempSettingsObject.recordingFilePath = performanceViewerLoginObj.RecordingFilePath;
                        tempSettingsObject.inactivityTimeout = performanceViewerLoginObj.Inacitivity;

                        // Only topic and first_name of the user type section change here;
                        // plan_desc and userType are set by UpdateJsonSettingUserType.
                        tempSettingsObject.userTypeInfo.topic = performanceViewerLoginObj.Topic;
                        tempSettingsObject.userTypeInfo.first_name = performanceViewerLoginObj.FirstName;

                        // The login object's auto-recording flag and size limit overwrite the
                        // preference values stored in the file.
                        tempSettingsObject.preferenceSettings.enable_recording = performanceViewerLoginObj.EnableAutoRecording;
                        tempSettingsObject.preferenceSettings.recording_size_limit = performanceViewerLoginObj.AutoRecordingSizeLimit;

                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingGetLogin : " + ex.ToString());
            }
        }
        /// <summary>
        /// Copies the plan, user type and per-computer feature flags from the user-type object.
        /// Other sections keep their stored values, following the same load, change and write cycle
        /// under the method lock.
        /// </summary>
        public void UpdateJsonSettingUserType(PerformanceViewerGetUserType performanceViewerGetUserTypeObj)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }

                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    
                    if(tempSettingsObject != null)
                    {
                        tempSettingsObject.userTypeInfo.topic = performanceViewerGetUserTypeObj.Topic;
                        tempSettingsObject.userTypeInfo.plan_desc = performanceViewerGetUserTypeObj.PlanDesc;
                        tempSettingsObject.userTypeInfo.userType = performanceViewerGetUserTypeObj.UserType;
                        tempSettingsObject.userComputerSettings.sys_auth = performanceViewerGetUserTypeObj.SystemAuth;
                        tempSettingsObject.userComputerSettings.file_transfer = performanceViewerGetUserTypeObj.FileTransfer;
                        tempSettingsObject.userComputerSettings.enable_concurrent_remote_sessions = performanceViewerGetUserTypeObj.ConcurrentSessions;
                        tempSettingsObject.userComputerSettings.remote_reboot = performanceViewerGetUserTypeObj.RemoteReboot;
                        tempSettingsObject.userComputerSettings.remote_print = performanceViewerGetUserTypeObj.RemotePrint;
                        tempSettingsObject.userComputerSettings.session_recording = performanceViewerGetUserTypeObj.SessionRecording;
                        tempSettingsObject.userComputerSettings.video_chat_presession = performanceViewerGetUserTypeObj.VideoChat;
                        tempSettingsObject.userComputerSettings.remote_sound = performanceViewerGetUserTypeObj.RemoteSound;
                        tempSettingsObject.userComputerSettings.in_session_indicator = performanceViewerGetUserTypeObj.InSessionIndicator;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingGetUserType : " + ex.ToString());
            }
        }
        /// <summary>
        /// Replaces only inactivityTimeout, storing the value as given with no range check.
        /// </summary>
        public void UpdateJsonSettingInactiveTimeOut(int inactiveTimeOut)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null) 
                    {
                        tempSettingsObject.inactivityTimeout = inactiveTimeOut;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
                    
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingInactiveTimeOut : " + ex.ToString());
            }
        }
        /// <summary>
        /// Stores the recording folder with exactly one trailing backslash.
        /// </summary>
        public void UpdateJsonSettingRecordingFilePath(string recordingFilePath)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction) 
                {
                    // Example: "C:\Rec\\" and "C:\Rec" both become "C:\Rec\". An empty string
                    // becomes "\". A null path throws here, which is logged, and nothing is
                    // written.
                    recordingFilePath = recordingFilePath.TrimEnd(new char[] { '\\' }) + @"\";
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        tempSettingsObject.recordingFilePath = recordingFilePath;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingRecordingFilePath : " + ex.ToString());
            }
        }
        /// <summary>
        /// Stores the quota string unchanged in recording_size_limit, with no parsing or
        /// validation.
        /// </summary>
        public void UpdateJsonSettingRecordingSizeLmit(string recordingQuota)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        tempSettingsObject.preferenceSettings.recording_size_limit = recordingQuota;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingRecordingSizeLmit : " + ex.ToString());
            }
        }
        /// <summary>
        /// Sets only the auto-recording preference. The log text in the catch reuses the size-limit
        /// method's name.
        /// </summary>
        public void UpdateJsonSettingEnableAutoRecording(bool value)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        
                        tempSettingsObject.preferenceSettings.enable_recording = value;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingRecordingSizeLmit : " + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces only registration.machineID. Session entries keyed by the old machine ID are
        /// not renamed.
        /// </summary>
        public void UpdateJsonSettingsForMacIDWithSerilaNumber(string machineIdwithSerialNumber)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        
                        tempSettingsObject.registration.machineID = machineIdwithSerialNumber;
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingsForMacIDWithSerilaNumber : " + ex.ToString());
            }
        }


        /// <summary>
        /// Tries the JSON-to-XML direction first. Only when that reports nothing usable does it
        /// copy credentials from XML into JSON, so credentials stored in the JSON file take
        /// priority.
        /// </summary>
        public void SyncJsonAndXmlCredentials(string machineID, string hostDescription, string winAuthValue)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                // False when there is no JSON entry for the machine, no credential decrypts to a
                // non-empty value, the file could not be read, or the WinAuth override below
                // applies.
                bool isJsonUpdated = SyncJsonToXmlCredentials(machineID, hostDescription, winAuthValue);
                if (!isJsonUpdated)
                {
                    SyncXmlToJsonCredentials(machineID, hostDescription, winAuthValue);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ SyncJsonAndXmlCredentials : " + ex.ToString());
            }
        }

        //Sync From Json File to Xml File
        private bool SyncJsonToXmlCredentials(string machineID, string hostDescription, string winAuthValue)
        {
            // Returns true only when a JSON entry for the machine produced at least one non-empty
            // credential. When winAuthValue is "1", a user name or password is also required.
            bool isRersult = false;
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return isRersult;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        // Takes the first entry whose machineID matches; any later entries with
                        // the same ID are ignored.
                        PerformanceViewerSessionSettingsDetails tempPerformanceViewerObject = tempSettingsObject.sessionSettings.FirstOrDefault(a => a.machineID == machineID);
                        if(tempPerformanceViewerObject != null)
                        {
                            bool tempPKDecryptedFailed = false;
                            string tempPKToWrite = null;
                            string tempUsernameToWrite = null;
                            string tempPasswordToWrite = null;
                            // Both fields are decrypted when either one is stored, so an empty
                            // partner is passed to the decryptor as well.
                            if (!string.IsNullOrEmpty(tempPerformanceViewerObject.authentication.userName) || !string.IsNullOrEmpty(tempPerformanceViewerObject.authentication.password))
                            {
                                tempUsernameToWrite = CredentialManager.Instance.AESDecrypted(tempPerformanceViewerObject.authentication.userName);
                                tempPasswordToWrite = CredentialManager.Instance.AESDecrypted(tempPerformanceViewerObject.authentication.password);
                            }

                            string strTempPKV2 = string.Empty;
                            // The V2 personal key is preferred. The older personalKey field is
                            // used only when V2 is absent or decrypts to an empty string.
                            if (!string.IsNullOrEmpty(tempPerformanceViewerObject.authentication.personalKeyV2))
                            {
                                strTempPKV2 = CredentialManager.Instance.AESDecryptedV2Key(tempPerformanceViewerObject.authentication.personalKeyV2);
                            }
                            if (!string.IsNullOrEmpty(strTempPKV2))
                            {
                                tempPKToWrite = strTempPKV2;
                            }
                            else if (!string.IsNullOrEmpty(tempPerformanceViewerObject.authentication.personalKey))
                            {
                                string tempPerformanceViewerPK = CredentialManager.Instance.AESDecrypted(tempPerformanceViewerObject.authentication.personalKey);
                                // ConvertToBase64ForPK is called only to set
                                // tempPKDecryptedFailed; its return value is not used. A failure
                                // here is the only way this flag becomes true.
                                UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(tempPerformanceViewerPK, ref tempPKDecryptedFailed);
                                if (!tempPKDecryptedFailed)
                                {
                                    tempPKToWrite = tempPerformanceViewerPK;
                                }
                            }

                            // When the legacy key fails that check, the XML store is left
                            // unchanged for this machine, and the user name and password are not
                            // written either.
                            if (!tempPKDecryptedFailed)
                            {
                                // The XML store takes the remember flag as the strings "1" and
                                // "0".
                                string tempRememberValue = tempPerformanceViewerObject.authentication.remember ? "1" : "0";
                                string hostDescriptionXMLKey = RemotePCMainUI.GetInstance.GetHostDescriptionXMLKey(hostDescription, machineID);
                                RemotePCMainUI.GetInstance.UpdateCredentialsToXMLFile(hostDescriptionXMLKey, tempRememberValue, tempPKToWrite, tempUsernameToWrite, tempPasswordToWrite);
                            }


                            // Computed even when the XML write was skipped. Example: a failed
                            // legacy key with a stored user name still returns true.
                            isRersult = !string.IsNullOrEmpty(tempPKToWrite) || !string.IsNullOrEmpty(tempUsernameToWrite) || !string.IsNullOrEmpty(tempPasswordToWrite);
                            // Override for WinAuth only enabled services.
                            // Even if Pk is present Log In fails as we establish the connection wih user/pass value
                            if (winAuthValue == "1" && (string.IsNullOrEmpty(tempUsernameToWrite) && string.IsNullOrEmpty(tempPasswordToWrite)))
                            {
                                // The XML write above has already happened at this point, so
                                // clearing the result only makes the caller also run the
                                // XML-to-JSON copy.
                                isRersult = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ SyncJsonToXmlCredentials : " + ex.ToString());
            }
            return isRersult;
        }


        //Sync From Xml File To JSon File
        /// <summary>
        /// This method is synchornization between the xml credentials and json credentials.
        /// This syhcronization is only retrieval syncroniation. (Json<=Xml)
        /// So whenever user Logins from initial version.
        /// Json bACKUP should be created. This is the mothos does that.
        /// </summary>
        /// <param name="machineID"></param>
        /// <param name="hostDescription"></param>
        /// <param name="winAuthValue"></param>
        public void SyncXmlToJsonCredentials(string machineID, string hostDescription, string winAuthValue)
        {
            // Reads one machine's credentials from the XML store and writes them into the JSON
            // file as plain values. The JSON update methods called below encrypt them.
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                string tempPersonalKeyToWrite = string.Empty;
                string tempUsernameToWrite = string.Empty;
                string tempPasswordToWrite = string.Empty;
                // Stays "1" unless the XML read changes it, so the "With Credentials" branch is
                // the default.
                string tempRememberValue = "1";

                // The XML method fills the four values through ref parameters. Values it does not
                // set keep the defaults above.
                RemotePCMainUI.GetInstance.GetCredentialsFromXMLFile(hostDescription, machineID, winAuthValue, ref tempRememberValue, ref tempPersonalKeyToWrite, ref tempUsernameToWrite, ref tempPasswordToWrite);

                PerformanceViewerSessionSettingsDetails tempPerformanceViewerObject = new PerformanceViewerSessionSettingsDetails();
                PerformanceViewerAuthenticationDetails tempAuthenticationObject = new PerformanceViewerAuthenticationDetails();

                tempPerformanceViewerObject.authentication = tempAuthenticationObject;
                tempPerformanceViewerObject.machineID = machineID;
                
                // With remember on but every credential empty, nothing is written to the JSON
                // file.
                if (tempRememberValue == "1") // With Credentials
                {
                    if (!string.IsNullOrEmpty(tempPersonalKeyToWrite) || !string.IsNullOrEmpty(tempUsernameToWrite) || !string.IsNullOrEmpty(tempPasswordToWrite))
                    {
                        tempPerformanceViewerObject.authentication.personalKey = tempPersonalKeyToWrite;
                        tempPerformanceViewerObject.authentication.userName = tempUsernameToWrite;
                        tempPerformanceViewerObject.authentication.password = tempPasswordToWrite;
                        tempPerformanceViewerObject.authentication.remember = true;
                        // Merges into an existing entry, so a stored value is kept for any
                        // credential that is empty in XML. The personal key from XML is also
                        // encrypted into the V2 field by that method.
                        UpdateJsonSettingExistingAuthentication(tempPerformanceViewerObject);
                    }
                }
                else if(tempRememberValue == "0") //Without Credentials
                {
                    // Any remember value other than "1" or "0" writes nothing. For "0" the entry
                    // replaces any stored entry for the machine; its remember flag is left as the
                    // new authentication object sets it.
                    UpdateJsonSettingAuthentication(tempPerformanceViewerObject);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ SyncXmlToJsonCredentials : " + ex.ToString());
            }
        }




        /// <summary>
        /// Replaces the stored entry for a machine with the given one. A null argument instead
        /// clears every session entry and writes the file.
        /// </summary>
        public void UpdateJsonSettingAuthentication(PerformanceViewerSessionSettingsDetails sessionSettingsDetails)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        // A null argument is the only path that removes entries for all machines
                        // at once.
                        if (sessionSettingsDetails == null)
                        {
                            if (tempSettingsObject.sessionSettings != null) 
                            {
                                tempSettingsObject.sessionSettings.Clear();
                            }
                            UpdateSettingsJsonFile(tempSettingsObject);
                            return;
                        }
                        // Every existing entry for this machine ID is removed first, so after the
                        // add exactly one entry remains for it.
                        RemoveJsonSettingAuthenticationOverride(sessionSettingsDetails.machineID, ref tempSettingsObject);
                        if (sessionSettingsDetails.authentication.remember)
                        {
                            string tempPK = sessionSettingsDetails.authentication.personalKey;
                            string tempUsername = sessionSettingsDetails.authentication.userName;
                            string tempPassword = sessionSettingsDetails.authentication.password;

                            // The caller's object is changed in place: its plain values are
                            // overwritten with encrypted ones before it is added and serialized.
                            // The personal key is stored in both the legacy and the V2 form.
                            sessionSettingsDetails.authentication.personalKey = CredentialManager.Instance.AESEncrypted(tempPK);
                            sessionSettingsDetails.authentication.personalKeyV2 = CredentialManager.Instance.AESEncryptedV2Key(tempPK);
                            sessionSettingsDetails.authentication.userName = CredentialManager.Instance.AESEncrypted(tempUsername);
                            sessionSettingsDetails.authentication.password = CredentialManager.Instance.AESEncrypted(tempPassword);
                            tempSettingsObject.sessionSettings.Add(sessionSettingsDetails);
                        }
                        else
                        {
                            // Without remember, the entry is kept for the machine but all four
                            // credential fields are cleared, so nothing secret is written.
                            sessionSettingsDetails.authentication.personalKey = null;
                            sessionSettingsDetails.authentication.personalKeyV2 = null;
                            sessionSettingsDetails.authentication.userName = null;
                            sessionSettingsDetails.authentication.password = null;
                            tempSettingsObject.sessionSettings.Add(sessionSettingsDetails);
                        }
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingsAuthentication : " + ex.ToString());
            }
        }
        /// <summary>
        /// This method removes the authentication Json object if already exists. 
        /// </summary>
        /// <param name="machineID"></param>
        /// <param name="jsonObject"></param>
        private void RemoveJsonSettingAuthenticationOverride(string machineID, ref PerformanceViewerSettingsJsonDetails jsonObject)
        {
            try
            {
                if (jsonObject != null && jsonObject.sessionSettings != null)
                {
                    // ToList copies the matches before any removal, so the list is not modified
                    // while the query is still enumerating it. A null machineID matches entries
                    // whose machineID is null.
                    foreach (var item in (from d in jsonObject.sessionSettings
                                          where d.machineID == machineID
                                          select d).ToList())
                    {
                        jsonObject.sessionSettings.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ RemoveJsonSettingAuthenticationOverride : " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes every stored entry for one machine and writes the file. When the file could not
        /// be read, the settings object is null, so nothing is removed or written.
        /// </summary>
        public void RemoveJsonSettingAuthentication(string machineID)
        {
            try
            {
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    RemoveJsonSettingAuthenticationOverride(machineID, ref tempSettingsObject);
                    if (tempSettingsObject != null)
                        UpdateSettingsJsonFile(tempSettingsObject);
                    // A null machineID throws here, after any write of the file has happened. The
                    // exception is caught and logged.
                    Log.WriteLogFile("Performance Viewer : RemoveJsonSettingAuthentication called for : " + machineID.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ RemoveJsonSettingAuthentication : " + ex.ToString());
            }
        }

        /// <summary>
        /// Merges new credentials into a machine's stored entry instead of replacing it. If no
        /// entry exists, it adds one the same way UpdateJsonSettingAuthentication does, but without
        /// removing anything first.
        /// </summary>
        public void UpdateJsonSettingExistingAuthentication(PerformanceViewerSessionSettingsDetails sessionSettingsDetails)
        {
            try
            {
                
                if (!IsUpdateJsonFile)
                {
                    return;
                }
                lock (lockMethodUpdateFunction)
                {
                    PerformanceViewerSettingsJsonDetails tempSettingsObject = GetPerformanceViewerJsonObject();
                    if (tempSettingsObject != null)
                    {
                        // Finds the first stored entry for the machine; entries after it with the
                        // same ID are not touched.
                        PerformanceViewerSessionSettingsDetails tempPerformanceViewerObject = tempSettingsObject.sessionSettings.FirstOrDefault(a => a.machineID == sessionSettingsDetails.machineID);
                        // Merging happens only for an existing entry with remember on. An existing
                        // entry with remember off falls through to the final branch.
                        if (tempPerformanceViewerObject != null && sessionSettingsDetails.authentication.remember)
                        {
                            string tempPK = sessionSettingsDetails.authentication.personalKey;
                            string tempUsername = sessionSettingsDetails.authentication.userName;
                            string tempPassword = sessionSettingsDetails.authentication.password;

                            // Each credential overwrites the stored one only when non-empty.
                            // Example: a new password with an empty user name keeps the stored
                            // encrypted user name.
                            if (!string.IsNullOrEmpty(tempPK))
                            {
                                tempPerformanceViewerObject.authentication.personalKey = CredentialManager.Instance.AESEncrypted(tempPK);
                                tempPerformanceViewerObject.authentication.personalKeyV2 = CredentialManager.Instance.AESEncryptedV2Key(tempPK);
                            }
                            if (!string.IsNullOrEmpty(tempUsername))
                            {
                                tempPerformanceViewerObject.authentication.userName = CredentialManager.Instance.AESEncrypted(tempUsername);
                            }
                            if (!string.IsNullOrEmpty(tempPassword))
                            {
                                tempPerformanceViewerObject.authentication.password = CredentialManager.Instance.AESEncrypted(tempPassword);
                            }
                            // With all three values empty, the stored entry keeps its fields and
                            // its remember flag, but the file is still rewritten.
                            if (!string.IsNullOrEmpty(tempPK) || !string.IsNullOrEmpty(tempUsername) || !string.IsNullOrEmpty(tempPassword))
                            {
                                tempPerformanceViewerObject.authentication.remember = true;
                            }
                        }
                        else if (sessionSettingsDetails.authentication.remember)
                        {
                            string tempPK = sessionSettingsDetails.authentication.personalKey;
                            string tempUsername = sessionSettingsDetails.authentication.userName;
                            string tempPassword = sessionSettingsDetails.authentication.password;

                            sessionSettingsDetails.authentication.personalKey = CredentialManager.Instance.AESEncrypted(tempPK);
                            sessionSettingsDetails.authentication.personalKeyV2 = CredentialManager.Instance.AESEncryptedV2Key(tempPK);
                            sessionSettingsDetails.authentication.userName = CredentialManager.Instance.AESEncrypted(tempUsername);
                            sessionSettingsDetails.authentication.password = CredentialManager.Instance.AESEncrypted(tempPassword);
                            // As in UpdateJsonSettingAuthentication, the caller's object is
                            // encrypted in place and then added to the list.
                            tempSettingsObject.sessionSettings.Add(sessionSettingsDetails);
                        }
                        else
                        {
                            // Adds an entry with cleared credentials. No existing entry for the
                            // machine is removed on this path, so it is appended after any stored
                            // one.
                            sessionSettingsDetails.authentication.personalKey = null;
                            sessionSettingsDetails.authentication.personalKeyV2 = null;
                            sessionSettingsDetails.authentication.userName = null;
                            sessionSettingsDetails.authentication.password = null;
                            tempSettingsObject.sessionSettings.Add(sessionSettingsDetails);
                        }
                        UpdateSettingsJsonFile(tempSettingsObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdateJsonSettingAuthenticationDeepIntegration : " + ex.ToString());
            }
        }

    }
}
