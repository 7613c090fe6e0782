/*
 * Stores host registration data in INI files and JSON settings, and reads settings left by an
 * older installation from the registry. StoreUserData is the main path. It picks the regular or
 * instant-access section and writes the username and the Base64-encoded descriptions and password.
 * It then AES-encrypts the host key with AesHostKeyEncrypt, checks the result with
 * AesHostKeyDecrypt, and moves the ServiceType value in "General Settings" between 0 and 3.
 * RPCValidateOlderProduct finds older install paths and byte-shifted credentials under HKLM and
 * can launch the old uninstaller. The two classes share state only through the INI files and the
 * registry.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace ObriTo
{
    /* Using this class to update and retrive the registration details*/
    internal class RPCRegitryAPIs
    {
        /// <summary>
        /// Two INI handles opened per instance; StoreUserData writes the encrypted host key to
        /// both, so RPCConfig.ini keeps its own copy of "Access Password" in the same section name.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        IniFile ConfigIni = new IniFile("RPCConfig.ini");

        /* INI constructor*/
        public RPCRegitryAPIs()
        {

        }

        /// <summary>
        /// Writes the UTF-8 bytes of plainPwd as Base64 into encPwd, e.g. "ab" gives "YWI=", so the
        /// stored value is recovered by plain Base64 decoding.
        /// </summary>
        private void EncryptPasswords(string plainPwd,ref string encPwd)
        {
            // Skip the AES encryption for the sprint  as client wants. 
            byte[] valBytes = Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(valBytes);
        }

        #region AES Encyption and Decryption for Hostkey
        /// <summary>
        /// Encrypts plainText with AES using the key and IV fixed in this class and returns the
        /// cipher bytes as Base64; AesHostKeyDecrypt must use the same pair. Null or empty input,
        /// and any exception (which is logged), return string.Empty, so the caller cannot tell a
        /// failure from empty input.
        /// </summary>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string cipherText = string.Empty;

            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    byte[] aesKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");

                    byte[] aesIV = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");

                    byte[] aesEncrypted;
                    using (AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider())
                    {
                        ICryptoTransform encryptor = aes.CreateEncryptor(aesKey, aesIV);
                        using (MemoryStream msEncrypt = new MemoryStream())
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer flushes it and closes the CryptoStream, which
                            // emits the final padded block; ToArray runs after that and still
                            // works on the closed MemoryStream.
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                // StreamWriter defaults to UTF-8 without a byte-order mark, so the
                                // encrypted bytes are the UTF-8 form of plainText.
                                swEncrypt.Write(plainText);
                            }
                            aesEncrypted = msEncrypt.ToArray();
                        }
                    }

                    cipherText = System.Convert.ToBase64String(aesEncrypted);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }

            return cipherText;
        }

        /// <summary>
        /// Reverses AesHostKeyEncrypt: Base64-decodes the input, AES-decrypts it with the same key
        /// and IV, and returns the text with trailing NULs removed. Null or empty input, bad Base64
        /// or a decrypt exception (logged) all return string.Empty.
        /// </summary>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string decrypted = string.Empty;

            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    byte[] encryptedData = System.Convert.FromBase64String(encryptedHostkey);
                    byte[] aesKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");

                    byte[] aesIV = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");

                    byte[] decryptedBytes;
                    using (AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider())
                    {
                        ICryptoTransform decryptor = aes.CreateDecryptor(aesKey, aesIV);
                        using (MemoryStream msDecrypt = new MemoryStream(encryptedData))
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // The buffer is as long as the cipher text, which is never shorter
                            // than the plaintext because block padding only adds bytes; e.g. 5
                            // plaintext bytes give 16 cipher bytes, so 11 trailing bytes stay
                            // zero.
                            byte[] decryptedData = new byte[encryptedData.Length];
                            csDecrypt.Read(decryptedData, 0, decryptedData.Length);
                            decryptedBytes = decryptedData.ToArray();
                        }
                    }

                    // Decodes as ASCII, so any byte above 0x7F becomes '?', then strips the zero
                    // tail left in the oversized buffer.
                    decrypted = Encoding.ASCII.GetString(decryptedBytes, 0, decryptedBytes.Length).TrimEnd((Char)0);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }

            return decrypted;
        }
        #endregion

        /* Store user details in RegSettings Section */
        public void StoreUserData(string username, string password, string hostdesc, string hostKey, string hostID, bool rememberMe, bool isNewUser, string scriptHostDesc, bool bInstantAccess, bool bJSPHostdesc, bool disable = false, string client_signature = "")
        {
            // Instant access data goes to its own section so it can coexist with the regular
            // registration in "RegSettings".
            string section = "RegSettings";
            if (bInstantAccess == true)
            {
                section = "RegSettings Instant"; 
            }

            ini.Write("Username", username, section);

            // The CodecJson update runs only when App.ProductName equals the literal compared
            // here; PerformanceCodecJson is updated for every product.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(username);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(username);

            if (bInstantAccess == true)
            {
                // The signature is written only for instant access and only when one is given, so
                // an empty argument leaves any earlier "Sig" value in place.
                if (client_signature != string.Empty)
                {
                    ini.Write("Sig", client_signature, section);
                }
            }

            string scrambledpwd = "";
            EncryptPasswords(password, ref scrambledpwd);
            bool b_isNonASCII = false;

            // When bJSPHostdesc is true neither description is written, leaving the stored values
            // unchanged.
            if (!bJSPHostdesc)
            {
                // A blank script description skips both the Base64 copy and the HostDesc.ini
                // Unicode copy, and in that case the Unicode host description is not refreshed
                // either.
                if (scriptHostDesc.Trim() != string.Empty)
                {
                    ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(scriptHostDesc.Trim(), ref b_isNonASCII), section);
                    IniFileForUnicode ini2 = new IniFileForUnicode("HostDesc.ini");
                    ini2.WriteUnicode("ScriptHostDesc", scriptHostDesc, section);
                    ini2.WriteUnicode("Host Description", hostdesc, section);
                }

                ini.Write("Host Description", Utilities.ConvertToBase64(hostdesc, ref b_isNonASCII), section);
            }            

            if (bInstantAccess == true)
            {
                // The Base64 password is stored only in the instant-access section; the regular
                // section never receives a "Password" key here.
                ini.Write("Password", scrambledpwd, section);
            }

            string encMaster = string.Empty;
            // Only when App.IsUser is false: the registered user is read from "DesktopIconClick",
            // and the first four characters of that user's "AT" value are compared with hostKey. A
            // match sets IsDefaultkey=1, while a shorter value gives null, which never equals a
            // non-null hostKey.
            if(!App.IsUser)
            {
                string reguser = ini.Read("Username", "DesktopIconClick");
                string RegPT = ini.Read(reguser, "AT");
                string MasterPK = RegPT.Length >= 4 ? RegPT.Substring(0, 4) : null;
                if (MasterPK == hostKey)
                {
                    ini.Write("IsDefaultkey", "1", "RegSettings");
                }
            }
            // The host key is passed through Utilities.ConvertToBase64ForPK before encryption, so
            // the cipher text wraps that converted form.
            encMaster = AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(hostKey, ref b_isNonASCII));

            string decMaster = AesHostKeyDecrypt(encMaster);

            // Both branches write the same cipher text; a mismatch between hostKey and the
            // round-tripped value only adds a log line.
            if (string.Compare(hostKey, decMaster) == 0)
            {
                ini.Write("Access Password", encMaster, section);
            }
            else
            {
                RPCSuiteLog.WriteLogFile("PK Enceryption is failed");
                ini.Write("Access Password", encMaster, section);
            }

            ConfigIni.Write("Access Password", encMaster, section);

            if ("RemotePC" == App.ProductName)
            {
                // Same four-character comparison as above, but against "HostPT" in the section
                // named after the RegSettings username. A match clears the personal key and turns
                // personal-key authentication off, otherwise the decoded key is stored and
                // enabled. With fewer than four characters MasterPK is empty, so only an empty
                // (after Trim) hostKey matches.
                string regUsername = ini.Read("Username", "RegSettings");
                String PT = ini.Read("HostPT", regUsername);
                string MasterPK = PT.Length >= 4 ? PT.Substring(0, 4) : string.Empty;
                if (hostKey.Trim() == MasterPK.Trim())
                {
                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                }
                else
                {
                    string enMasterPK = Utilities.ConvertFromBase64(hostKey, "0");
                    CodecJson.Instance.UpdateJsonSettingPersonalKey(enMasterPK);
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                }
            }

            // Marks the settings as holding AES-encrypted host keys; written on every call
            // regardless of section.
            ini.Write("AesEncrypted", "1", "General Settings");

            // A new user gets "true" and an existing one "false", so the flag is reset on every
            // store.
            if (isNewUser)
            {
                ini.Write("DynamicExchangeRequired", "true", section);
            }
            else
            {
                ini.Write("DynamicExchangeRequired", "false", section);
            }

            // Removes any saved Remember Me entry; a failed delete is ignored and storing
            // continues.
            try
            {
                ini.DeleteKey("Remember Me", section);
            }
            catch (Exception) { }

            // The regular HostId goes to the section named after the "DesktopIconClick" username,
            // not to "RegSettings".
            if (bInstantAccess == true)
            {
                ini.Write("HostId", hostID, "RegSettings Instant");
            }
            else
            {
                ini.Write("HostId", hostID, ini.Read("Username", "DesktopIconClick"));
            }

            // ServiceType acts as a combination: 1 for instant access, 2 for the regular
            // registration, 3 for both, 0 for none. Enabling one mode adds it to a running
            // service's value, and disabling removes it. E.g. enabling instant access while the
            // service runs with 2 gives 3; disabling it from 3 gives 2.
            if (bInstantAccess == true)
            {
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        // When the service is running with 2 or 3, adding instant access yields 3;
                        // any other value (or a stopped service) yields 1.
                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }

                    }
                    else
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                }
                else
                {
                    string svctype = ini.Read("ServiceType", "General Settings").Trim();
                    // Disabling instant access from 3 leaves only the regular registration (2), so
                    // the host and registration flags are asserted again. From any other value
                    // nothing is left and the service is marked stopped.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Stored Data Instant Access");
                        }
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 1");
                    }
                }
            }
            else
            {
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        // When the service is running with 1 or 3, adding the regular registration
                        // yields 3. When it is running with any other value, the value becomes 2
                        // and the host is marked configured in CodecJson.
                        if ((ini.Read("ServiceType", "General Settings").Trim() == "1") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                            if ("RemotePC" == App.ProductName)
                            {
                                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Stored Data - Enabled, Service Started");
                            }
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);

                        }
                    }
                    else
                    {
                        // With the service not started, the value is set to 2 and the registration
                        // is marked valid, but CodecJson is not marked as configured host.
                        ini.Write("ServiceType", "2", "General Settings");
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                        }
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    }
                }
                else
                {
                    // Disabling the regular registration from 3 leaves instant access (1). Any
                    // other value ends with 0 and the service marked stopped.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 2");
                    }
                }
            }


        }


        /* Method to update the HKCU for SAS */
        public void SetCADPermission()
        {
            // Sets the DWORD SoftwareSASGeneration = 1 under the current user's Policies\System
            // key and also creates a subkey of that name. Nothing is done if the key cannot be
            // opened, and any exception is swallowed.
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", RegistryKeyPermissionCheck.ReadWriteSubTree);

                // Writing value in the new subKey
                if (regKey != null)
                {
                    regKey.CreateSubKey("SoftwareSASGeneration", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    regKey.SetValue("SoftwareSASGeneration", 1);
                }
            }
            catch (Exception e)
            {

            }
        }
    }
    /* RPC old class*/
    class RPCValidateOlderProduct
    {
        public RPCValidateOlderProduct()
        {

        }

        /* Method to check the if Host of old version exists using registry. If exists returns true and outputs path, if not exists returns false */
        public bool CheckIfOldHostInstalled(ref string hostPath)
        {
            // Starts as true, so only a missing key on both views or an exception turns it false.
            bool bExists = true;

            try
            {
                // Checks the native HKLM\SOFTWARE key first and falls back to the 32-bit view
                // under Wow6432Node. hostPath gets the InstallPath value, or null when that value
                // is absent.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AldeVia\\RemotePC Host");
                if (regKey != null)
                {
                    hostPath = (string)regKey.GetValue("InstallPath");
                }
                else
                {
                    regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\AldeVia\\RemotePC Host");
                    if (regKey != null)
                    {
                        hostPath = (string)regKey.GetValue("InstallPath");
                    }
                    else
                    {
                        bExists = false;
                    }
                }
                // When neither key exists regKey is null here, so Close throws and the catch turns
                // the result to false.
                regKey.Close();

            }
            catch (Exception)
            {
                bExists = false;
            }

            return bExists;
        }

        /* Method to check the if Viewer of old version exists using registry. If exists returns true and output viewer, if not exists returns false*/
        public bool CheckIfOldViewerInstalled(ref string viewerPath)
        {
            // Same lookup as CheckIfOldHostInstalled, but for the viewer key, with the same
            // null/exception path to false.
            bool bExists = true;


            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AldeVia\\RemotePC Viewer");
                if (regKey != null)
                {
                    viewerPath = (string)regKey.GetValue("InstallPath");
                }
                else
                {
                    regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\AldeVia\\RemotePC Viewer");
                    if (regKey != null)
                    {
                        viewerPath = (string)regKey.GetValue("InstallPath");
                    }
                    else
                    {
                        bExists = false;
                    }
                }
                regKey.Close();
            }
            catch (Exception)
            {
                bExists = false;
            }

            return bExists;
        }

        /* Method to decrypt the password using the scheme used in RPO, returns plain text password */
        public void DecryptOldData(string inData, ref string outData)
        {
            // Undoes the older byte shift: each Windows-1252 byte has 0x10 subtracted, e.g. 'Q'
            // (0x51) becomes 'A' (0x41). Decoding stops at the first zero byte.
            Byte[] inBuffer = Encoding.GetEncoding("Windows-1252").GetBytes(inData);
            byte[] outBuffer = new byte[inBuffer.Length];

            StringBuilder strBuld = new StringBuilder();

            // Bytes after a zero stay 0 in outBuffer, so outData keeps trailing NULs of the input
            // length; callers strip them.
            for (int i = 0; i < inBuffer.Length; i++)
            {
                // 0 is considered null in the character set so break
                if (inBuffer[i] == 0x0)
                    break;

                // The byte cast wraps values below 0x10, e.g. 0x05 gives 0xF5, which the ASCII
                // decode below turns into '?'.
                outBuffer[i] = (byte)(inBuffer[i] - 0x10);
            }

            outData = Encoding.ASCII.GetString(outBuffer);
        }

        /* Method to retain Username and Password for Viewer from older RPC product. old files are edited hence Username and Password form not overwritten if found
         * It return the data using the ref keyword */
        public void RetainAndInjectOldDataToNewViewer(ref string username, ref string password)
        {
            // Sets username and password only when both the viewer key and the per-user subkey
            // exist. A missing Username value throws on Replace and is swallowed, so both refs
            // keep their incoming values.
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SelmeRia\\RemotePC\\RemotePC Viewer");
                if (regKey != null)
                {
                    string userNAME = (string)regKey.GetValue("Username");
                    // Registry strings from the older product carry embedded NULs; removing them
                    // lets the name be used as a subkey path.
                    userNAME = userNAME.Replace("\0", string.Empty);

                    string sectStr = "SOFTWARE\\SelmeRia\\RemotePC\\RemotePC Viewer" + "\\" + userNAME;
                    RegistryKey regRKSettings = Registry.LocalMachine.OpenSubKey(sectStr);

                    RPCSuiteLog.WriteLogFile(" RPCSuite : RPCOld : " + userNAME);
                    
                    if (regRKSettings != null)
                    {
                        string masterText = (string)regRKSettings.GetValue("Password");                        
                        DecryptOldData(masterText, ref password);
                        password = password.Replace("\0", string.Empty);
                        username = userNAME;
                    }                 
                }
            }
            catch (Exception)
            {
                
            }          
        }

        /// <summary>
        /// Cuts source at its first NUL, e.g. "abc\0xy" gives "abc". When there is no NUL, dest is
        /// left as the caller set it (empty at every call below), and a null source throws to the
        /// caller.
        /// </summary>
        void TrimMyString(string source, ref string dest)
        {
            int length = source.IndexOf('\0');
            if (length >= 0)
            {
                dest = source.Substring(0, length);
            }
        }

        /* Method to retain the all host data from the older RPC Registry. Same registry is used hence old value are over written already if any */
        public void RetainAndInjectOldDataToNewHost()
        {
            // Reads the older host settings from the per-user subkey, trims each value at its
            // first NUL and undoes the byte shift on both passwords, then logs. Any failure,
            // including a missing value, is swallowed.
            try
            {
                RegistryKey regKeyOld = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SelmeRia\\RemotePC\\RPC Server settings");
                if (regKeyOld != null)
                {
                    string strTrimmed = "";
                    string userNAME = (string)regKeyOld.GetValue("Username");
                    // The username trimmed here names the subkey that holds the rest of the host
                    // settings.
                    TrimMyString(userNAME, ref strTrimmed);

                    string sectStr = "SOFTWARE\\SelmeRia\\RemotePC\\RPC Server settings" + "\\" + strTrimmed;
                    regKeyOld.Close();

                    RegistryKey regRKSettings = Registry.LocalMachine.OpenSubKey(sectStr);
                    if (regRKSettings != null)
                    {
                        string strTrimmed_new = "";
                        string HostDescription = (string)regRKSettings.GetValue("Host Description");
                        TrimMyString(HostDescription, ref strTrimmed_new);

                        string strTrimmed_new2 = "";
                        string UserPassword = (string)regRKSettings.GetValue("Password");
                        TrimMyString(UserPassword, ref strTrimmed_new2);

                        string UnscrambleUserPassword = "";
                        DecryptOldData(strTrimmed_new2, ref UnscrambleUserPassword);

                        string strTrimmed_new3 = "";
                        string masterText = (string)regRKSettings.GetValue("Access Password");
                        TrimMyString(masterText, ref strTrimmed_new3);

                        string UnscrambleMasterText = "";
                        DecryptOldData(strTrimmed_new3, ref UnscrambleMasterText);

                        string strTrimmed_new4 = "";
                        string ExchangeRequired = (string)regRKSettings.GetValue("DynamicExchangeRequired");
                        TrimMyString(ExchangeRequired, ref strTrimmed_new4);

                        string strTrimmed_new5 = "";
                        string hostID = (string)regRKSettings.GetValue("HostId");
                        TrimMyString(hostID, ref strTrimmed_new5);

                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCOld : Data Stored");
                    }
                }
            }
            catch (Exception)
            { 
            
            }
        }

        /* Method to check if remote access Host is running, return true is running, false otherwise */
        public bool IsRemoteAccessHostRunning()
        {
            bool bRunning = false;
            // Matches the process name without extension; any running instance makes this true.
            if (Process.GetProcessesByName("RemoteAH").Length != 0)
            {
                bRunning = true;
            }
            return bRunning;
        }

        /* Method to start the KTA if present and start the remote access service*/
        public void StartRPCServiceForNew()
        {

        }

        /* Method to start the KTA if present and Unistall the Remote Access Host */
        public void UnInstallCleanupOldRPC(string oldRPCPath, bool isViewer)
        {
            // For a host install, KTA.exe from the old folder is started and given two seconds
            // before the silent uninstaller runs; for a viewer only the uninstaller is launched.
            // Neither process is waited on to finish.
            try
            {
                if(!isViewer)
                {
                    ProcessStartInfo ptaInfo = new ProcessStartInfo(oldRPCPath + "\\" + "KTA.exe", "");
                    if (ptaInfo != null)
                    {
                        Process.Start(ptaInfo);
                        Thread.Sleep(2000);
                    }
                }
                Process.Start(new ProcessStartInfo(oldRPCPath + "\\" + "unins000.exe", "/VERYSILENT"));

            }
            catch (Exception)  // Due to "unins000.exe" not exist or "KTA.exe" not exist
            {
                
            }
        }
    }
}
