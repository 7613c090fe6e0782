/*
 * Encrypts, decrypts and Base64-encodes credential strings, and compares a remote version with a
 * fixed local one. One shared instance is reached through Instance; its AES provider and key/IV
 * buffers are set up once in the constructor and reused by PKEncryptDecrypt. The public AES
 * methods all take their key from the same INI entry, Base64-decoded and read as ASCII: the first
 * pair hands it to CryptLib, while the V2 pair builds a fresh Aes object per call in
 * PKEncryptDecryptV2. For these four methods, null or empty input gives an empty string, and any
 * failure is logged and also gives an empty string instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace GalviRio
{
    public class CredentialManager
    {
        /// <summary>
        /// Picks the branch in PKEncryptDecrypt and PKEncryptDecryptV2; each branch is tested
        /// separately, so exactly one runs for either value.
        /// </summary>
        private enum EncryptMode
        {
            ENCRYPT,
            DECRYPT
        };
        /// <summary>
        /// _key and _iv are fixed-size buffers that PKEncryptDecrypt fills from _pwd and _ivBytes
        /// before handing them to _rcipher.
        /// </summary>
        private byte[] _key;
        private byte[] _pwd;
        private byte[] _ivBytes;
        private byte[] _iv;

        private System.Security.Cryptography.AesCryptoServiceProvider _rcipher;
        private System.Text.UTF8Encoding _enc;

        //Thread synchronization object
        private static object _lockObjectCM = new object();

        //singleton object
        private static CredentialManager _singletonInstance = null;
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static CredentialManager Instance
        {
            get
            {
                //Only one thread at a time is allowed to do following instructions
                if(_singletonInstance == null)
                {
                   lock(_lockObjectCM)
                    {
                    //Create the object if tis the first time else return old one
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new CredentialManager();
                        }
                    }

                }
                return _singletonInstance;
            }
        }

        /// <summary>
        /// Buffer sizes follow the cipher settings: a 256-bit key needs 32 bytes and a 128-bit
        /// block gives a 16-byte IV (128 / 8).
        /// </summary>
        private CredentialManager()
        {
            _enc = new System.Text.UTF8Encoding();
            _rcipher = new System.Security.Cryptography.AesCryptoServiceProvider();
            _rcipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            _rcipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            _rcipher.KeySize = 256;
            _rcipher.BlockSize = 128;
            _key = new byte[32];
            _iv = new byte[_rcipher.BlockSize / 8];
            _ivBytes = new byte[16];
                
        }
        /// <summary>
        /// Delegates to PKEncryptDecryptV2, which returns the Base64 ciphertext or an empty string
        /// on error.
        /// </summary>
        public string AESEncryptedV2Key(string secretKey)
        {
            if (!string.IsNullOrEmpty(secretKey))
            {
                return PKEncryptDecryptV2(secretKey, EncryptMode.ENCRYPT);
            }
            return string.Empty;
        }
        /// <summary>
        /// Expects Base64 produced by AESEncryptedV2Key with the same INI key; anything else ends
        /// as an empty string.
        /// </summary>
        public string AESDecryptedV2Key(string encryptedSecretKey)
        {
            if (!string.IsNullOrEmpty(encryptedSecretKey))
            {
                return PKEncryptDecryptV2(encryptedSecretKey, EncryptMode.DECRYPT);
            }
            return string.Empty;
        }
        public string AESEncrypted(string secretKey)
        {
            string encryptedString = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(secretKey))
                {
                    CryptLib cryptLib = new CryptLib();

                    // Get with general iniFile.
                    byte[] b;
                    // If the INI value is not valid Base64, FormatException is thrown here and
                    // caught below, so the method returns an empty string.
                    b = System.Convert.FromBase64String(ConfigurationIniFile.GetInstance.Read("SeaPerformance", "General Settings"));
                    string EncryptionKey = System.Text.Encoding.ASCII.GetString(b);

                    encryptedString = cryptLib.PKencrypt(secretKey, EncryptionKey, string.Empty);
                    return encryptedString;

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AESEncrypted : " + ex.Message);
            }
            return encryptedString;
        }

        
        public string AESDecrypted(string encryptedSecretKey)
        {
            string decryptedString = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(encryptedSecretKey))
                {

                    CryptLib cryptLib = new CryptLib();


                    // Get with general iniFile.
                    byte[] b;
                    // Same key source as AESEncrypted, so the pair round-trips only while the INI
                    // entry is unchanged.
                    b = System.Convert.FromBase64String(ConfigurationIniFile.GetInstance.Read("SeaPerformance", "General Settings"));
                    string EncryptionKey = System.Text.Encoding.ASCII.GetString(b);
                    decryptedString = cryptLib.PKdecrypt(encryptedSecretKey, EncryptionKey, string.Empty);
                    return decryptedString;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AESDecrypted : " + ex.ToString());
            }
            return decryptedString;
        }

        public String EnocdeToBase64String(string secretKey)
        {
            if (!string.IsNullOrEmpty(secretKey))
            {
                // Uses UTF-16LE bytes, so "A" becomes bytes 41 00 and encodes as "QQA=";
                // DecodeFromBase64String must use the same encoding to reverse it.
                return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(secretKey));
            }
            return string.Empty;
        }

        public String DecodeFromBase64String(string encodedSecretKey)
        {
            if (!string.IsNullOrEmpty(encodedSecretKey))
            {
                // Invalid Base64 throws FormatException, which is not caught in this method.
                byte[] tempEncodedSecretKey = System.Convert.FromBase64String(encodedSecretKey);
                return System.Text.Encoding.Unicode.GetString(tempEncodedSecretKey);
            }
            return string.Empty;
        }
        public bool IsLatestRemoteVersion(VersionInfo remoteVersion)
        {
            //Need to increment higher version than the latest remote version
            VersionInfo myVersion = new VersionInfo(1, 0, 229, 0);
            // True only when the remote version is strictly greater, using VersionInfo's >
            // operator; an equal version returns false.
            return remoteVersion > myVersion ? true : false;
        }

        private string PKEncryptDecrypt(string _inputText, string _encryptionKey, EncryptMode _mode)
        {

            string result = "";
            _pwd = System.Text.Encoding.UTF8.GetBytes(_encryptionKey);

            //BAN-266
             _ivBytes = new byte[] { 17, 34, 51, 68, 85, 102, 119, 136, 17, 34, 51, 68, 85, 102, 119, 136 };


            // At most 32 bytes of the UTF-8 password are used: a 40-byte password is cut to 32,
            // and a 10-byte one fills only _key[0..9].
            int lenKey = _pwd.Length;
            if (lenKey > _key.Length)
            {
                lenKey = _key.Length;
            }

            int lenIV = _ivBytes.Length;

            if (lenIV > _iv.Length)
            {
                lenIV = _iv.Length;
            }

            // _key is a field reused across calls, so bytes past lenKey keep whatever an earlier
            // call left in them.
            Array.Copy(_pwd, _key, lenKey);
            Array.Copy(_ivBytes, _iv, lenIV);

            _rcipher.Key = _key;
            _rcipher.IV = _iv;

            if (_mode.Equals(EncryptMode.ENCRYPT))
            {
                //encrypt
                byte[] inputBytes = _enc.GetBytes(_inputText);
                result = System.Convert.ToBase64String(_rcipher.CreateEncryptor().TransformFinalBlock(inputBytes, 0, inputBytes.Length));
            }

            if (_mode.Equals(EncryptMode.DECRYPT))
            {
                //decrypt
                byte[] tempresult = _rcipher.CreateDecryptor().TransformFinalBlock(System.Convert.FromBase64String(_inputText), 0, System.Convert.FromBase64String(_inputText).Length);
                result = _enc.GetString(tempresult);
            }

            return result;

        }


        private string PKEncryptDecryptV2(string _inputText, EncryptMode _mode)
        {

            string result = string.Empty;

            try
            {
                using (System.Security.Cryptography.Aes encryption = System.Security.Cryptography.Aes.Create())
                {
                    byte[] b;
                    b = System.Convert.FromBase64String(ConfigurationIniFile.GetInstance.Read("SeaPerformance", "General Settings"));
                    var EncryptionKey = System.Text.Encoding.ASCII.GetString(b);

                    // The Aes Key setter accepts only 16, 24 or 32 bytes; any other length throws,
                    // is caught and logged below, and the method returns an empty string. A
                    // 32-character ASCII key gives 32 bytes and AES-256.
                    encryption.Key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey);
                    encryption.IV = new byte[] { 17, 34, 51, 68, 85, 102, 119, 136, 17, 34, 51, 68, 85, 102, 119, 136 };

                    if (_mode.Equals(EncryptMode.ENCRYPT))
                    {
                        var cryptorEnc = encryption.CreateEncryptor(encryption.Key, encryption.IV);
                        //encrypt
                        using (var msEncrypt = new System.IO.MemoryStream())
                        {
                            using (var csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, cryptorEnc, System.Security.Cryptography.CryptoStreamMode.Write))
                            {
                                using (var swEncrypt = new System.IO.StreamWriter(csEncrypt))
                                {
                                    //Write all data to the stream.
                                    swEncrypt.Write(_inputText);
                                }
                                // Read only after the StreamWriter is disposed, because disposing
                                // it flushes through the CryptoStream, which writes the final
                                // padded block; MemoryStream.ToArray still works after the stream
                                // is closed.
                                result = System.Convert.ToBase64String(msEncrypt.ToArray());
                            }
                        }

                    }

                    if (_mode.Equals(EncryptMode.DECRYPT))
                    {
                        //decrypt
                        var cryptoDec = encryption.CreateDecryptor(encryption.Key, encryption.IV);

                        // A wrong key or damaged ciphertext usually fails on padding during
                        // ReadToEnd; the exception is logged below and an empty string is
                        // returned.
                        byte[] originalText = System.Convert.FromBase64String(_inputText);
                        using (var msDecrypt = new System.IO.MemoryStream(originalText))
                        {
                            using (var csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, cryptoDec, System.Security.Cryptography.CryptoStreamMode.Read))
                            {
                                using (var swDecrypt = new StreamReader(csDecrypt))
                                {
                                    //Read the decrypted bytes from the decrypting stream and place them in a string.
                                    result = swDecrypt.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PKEncryptDecryptV2 : " + ex.Message);
            }

            // Empty when the mode matched neither branch or an exception was caught.
            return result;

        }



    }

}
