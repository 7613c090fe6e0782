using System;
using System.Security.Cryptography;
using System.Text;

namespace GalviRio
{
    /// <summary>
    /// AES-256-CBC with PKCS7 padding, as the web API expects the login fields: the key and the IV
    /// are the UTF-8 bytes of the given strings (zero-padded or cut to 32 and 16 bytes), the result
    /// is Base64.
    /// </summary>
    public class CryptLib
    {
        private static byte[] FitBytes(string text, int length)
        {
            byte[] bytes = new byte[length];
            byte[] source = Encoding.UTF8.GetBytes(text ?? string.Empty);
            Array.Copy(source, bytes, Math.Min(source.Length, length));
            return bytes;
        }

        private static RijndaelManaged CreateAes(string key, string iv)
        {
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 256,
                BlockSize = 128,
                Key = FitBytes(key, 32),
                IV = FitBytes(iv, 16)
            };
        }

        public string encrypt(string plainText, string key, string iv)
        {
            using (RijndaelManaged aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        public string decrypt(string cipherText, string key, string iv)
        {
            using (RijndaelManaged aes = CreateAes(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        /// <summary>Encrypts the performance host's personal key with the stored key.</summary>
        public string PKencrypt(string plainText, string key, string iv)
        {
            return encrypt(plainText, key, iv);
        }

        public string PKdecrypt(string cipherText, string key, string iv)
        {
            return decrypt(cipherText, key, iv);
        }
    }
}
