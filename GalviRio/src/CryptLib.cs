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

        /// <summary>
        /// The IV of the personal-key encryption, the one ObriTo's PerformanceV2 gives it
        /// (PKencryptDecrypt, and V2 with the same SeaPerformance key); the callers pass no iv.
        /// </summary>
        private static readonly byte[] PKIV = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

        private static RijndaelManaged CreateAes(string key, byte[] iv)
        {
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 256,
                BlockSize = 128,
                Key = FitBytes(key, 32),
                IV = iv
            };
        }

        public string encrypt(string plainText, string key, string iv)
        {
            return Encrypt(plainText, key, FitBytes(iv, 16));
        }

        private static string Encrypt(string plainText, string key, byte[] iv)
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
            return Decrypt(cipherText, key, FitBytes(iv, 16));
        }

        private static string Decrypt(string cipherText, string key, byte[] iv)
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
            return Encrypt(plainText, key, PKIV);
        }

        public string PKdecrypt(string cipherText, string key, string iv)
        {
            return Decrypt(cipherText, key, PKIV);
        }
    }
}
