/*
 * Provides a single shared instance that turns secrets into Base64 strings and back. encryptV2 and
 * decrypt both route to PKencryptDecryptV2, which on each call reads a Base64 key setting from
 * RPCSettings.ini through IniFile. It pairs that key with a fixed IV, runs a CryptoStream in the
 * requested direction and reports any failure as an empty string. PKencryptDecrypt is a separate
 * AES path built on the cipher and buffers the private constructor prepares. encode and decode
 * only wrap UTF-16 text in Base64 and use no key.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace ObriTo
{
    /// <summary>
    /// Provides Encrypt/Decrypt methods for User Credentials
    /// </summary>
    public class PerformanceV2
    {
        #region Encrypt/Decrypt Methods
        //===============Custom Password Encryption
        private byte[] _key;
        /// <summary>
        /// Working buffers of PKencryptDecrypt, which rewrites them on each call;
        /// PKencryptDecryptV2 does not touch them.
        /// </summary>
        private byte[] _pwd;
        private byte[] _ivBytes;
        private byte[] _iv;
        private AesCryptoServiceProvider _rcipher;
        private UTF8Encoding _enc;

        /// <summary>
        /// Null or empty input returns an empty string without reading the key file; any other
        /// input is encrypted, and an empty result then signals failure.
        /// </summary>
        public string encryptV2(string secret)
        {
            if (!string.IsNullOrEmpty(secret))
            {
                return PKencryptDecryptV2(secret, EncryptMode.ENCRYPT);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike encryptV2 there is no empty check, so null, empty or malformed input reaches the
        /// V2 routine and comes back as an empty string.
        /// </summary>
        public string decrypt(string encryptedSecret)
        {
            return decryptV2(encryptedSecret);
        }

        //Uses V2 As per HD10209
        public string decryptV2(string encryptedSecret)
        {
            return PKencryptDecryptV2(encryptedSecret, EncryptMode.DECRYPT);
        }

        /// <summary>
        /// Copies at most 32 bytes of the UTF-8 key into _key and 16 IV bytes into _iv. A 40-byte
        /// key is cut to its first 32, while a 10-byte key fills only the first 10 and leaves the
        /// rest as an earlier call left them. There is no catch, so bad Base64 or a wrong key
        /// surfaces as an exception.
        /// </summary>
        private string PKencryptDecrypt(string _inputText, string _encryptionKey, EncryptMode _mode)
        {
            string _result = "";
            _pwd = Encoding.UTF8.GetBytes(_encryptionKey);
            _ivBytes = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };
            int intlength = _pwd.Length;
            if (intlength > _key.Length)
            {
                intlength = _key.Length;
            }
            int intIVLength = _ivBytes.Length;
            if (intIVLength > _iv.Length)
            {
                intIVLength = _iv.Length;
            }
            Array.Copy(_pwd, _key, intlength);
            Array.Copy(_ivBytes, _iv, intIVLength);
            // Key and IV are assigned on every call because the shared _rcipher keeps whatever was
            // set last.
            _rcipher.Key = _key;
            _rcipher.IV = _iv;
            if (_mode.Equals(EncryptMode.ENCRYPT))
            {
                //encrypt
                byte[] inputBytes = _enc.GetBytes(_inputText);
                _result = Convert.ToBase64String(_rcipher.CreateEncryptor().TransformFinalBlock(inputBytes, 0, inputBytes.Length));
            }
            if (_mode.Equals(EncryptMode.DECRYPT))
            {
                //decrypt
                byte[] xBuff = _rcipher.CreateDecryptor().TransformFinalBlock(
                Convert.FromBase64String(_inputText), 0, Convert.FromBase64String(_inputText).Length);
                _result = _enc.GetString(xBuff);
            }
            return _result;
        }

        //Version2 encrypt/decrypt as per HD10209
        private string PKencryptDecryptV2(string _inputText, EncryptMode _mode)
        {
            string _result = string.Empty;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // The key is re-read from the settings file on every call rather than cached
                    // in a field.
                    IniFile rcINI = new IniFile("RPCSettings.ini");
                    // The setting holds Base64. Its decoded bytes are read as ASCII and then
                    // re-encoded as UTF-8, which returns the same bytes when all are below 128;
                    // any byte above that becomes '?' first.
                    byte[] encodeByte = Convert.FromBase64String(rcINI.Read("SeaPerformance", "General Settings"));
                    string key = System.Text.Encoding.ASCII.GetString(encodeByte);

                    // AES accepts only 16, 24 or 32 key bytes; any other length makes this setter
                    // throw, and the catch below turns that into an empty result.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    // Decryption needs the same IV that encryption used, so this array has to stay
                    // identical for stored values to remain readable.
                    aes.IV = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

                    ICryptoTransform crypto;
                    if (_mode.Equals(EncryptMode.ENCRYPT))
                    {
                        //encryption
                        crypto = aes.CreateEncryptor(aes.Key, aes.IV);

                        using (MemoryStream ms = new MemoryStream())
                        using (CryptoStream cs = new CryptoStream(ms, crypto, CryptoStreamMode.Write))
                        {
                            // The writer must be disposed before ms.ToArray runs. Disposing
                            // flushes it and closes the CryptoStream, which writes the final
                            // padded block; reading earlier would drop that block.
                            // MemoryStream.ToArray still works after the stream is closed.
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                sw.Write(_inputText);
                            }
                            _result = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                    else
                    {
                        //decryption
                        byte[] xBuff = Convert.FromBase64String(_inputText);
                        crypto = aes.CreateDecryptor(aes.Key, aes.IV);

                        using (MemoryStream ms = new MemoryStream(xBuff))
                        using (CryptoStream cs = new CryptoStream(ms, crypto, CryptoStreamMode.Read))
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            // Reading to the end lets the CryptoStream remove the padding, so a
                            // wrong key or damaged input typically throws here and is caught
                            // below.
                            _result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch { }
            // Any exception, such as a missing setting, bad Base64, a wrong key length or a
            // padding error, leaves _result empty, so callers cannot tell a failure from an empty
            // secret.
            return _result;
        }


        /// <summary>
        /// Static instance of this singleton class
        /// </summary>
        static PerformanceV2 _singletonInstance = null;
        /// <summary>
        /// Used in [lock] statement to avoid race condition
        /// that might occur during multi threading.
        /// </summary>
        private static object _lockObjectCM = new object();

        /// <summary>
        /// Private constructor to disable an instance (object)
        /// of this class being created by other classes.
        /// </summary>
        private PerformanceV2()
        {
            _enc = new UTF8Encoding();
            _rcipher = new AesCryptoServiceProvider();
            _rcipher.Mode = CipherMode.CBC;
            _rcipher.Padding = PaddingMode.PKCS7;
            // The 256-bit key and 128-bit block match the 32-byte _key and the 16-byte _iv (128 /
            // 8) allocated next, which PKencryptDecrypt fills.
            _rcipher.KeySize = 256;
            _rcipher.BlockSize = 128;
            _key = new byte[32];
            _iv = new byte[_rcipher.BlockSize / 8];
            _ivBytes = new byte[16];
        }
        /// <summary>
        /// Available throughout and returns the single instance of this
        /// class referenced by _singletonInstance
        /// </summary>
        public static PerformanceV2 Instance
        {
            get
            {
                //lock {} ensures thread safety of code in the braces
                if (_singletonInstance == null)
                {
                    lock (_lockObjectCM)
                    {
                        //Double checking done to avoid race condition
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new PerformanceV2();
                        }
                    }
                }
                return _singletonInstance;
            }
        }

        private enum EncryptMode
        {
            ENCRYPT,
            DECRYPT
        };

        /// <summary>
        /// Reversible Base64 of UTF-16LE bytes, with no key involved: "A" becomes bytes 41 00 and
        /// therefore "QQA=".
        /// </summary>
        public string encode(string secret)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(secret));
        }

        public string decode(string encodedSecret)
        {
            // Input that is not valid Base64 throws FormatException here; nothing in this method
            // catches it.
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedSecret);
            return Encoding.Unicode.GetString(encodedDataAsBytes);
        }

        #endregion
    }
}
