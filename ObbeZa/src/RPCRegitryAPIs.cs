/*
 * Converts a host key string to and from Base64 AES ciphertext using a key and IV fixed in code,
 * so AesHostKeyDecrypt can only read text produced by AesHostKeyEncrypt. Both methods return an
 * empty string for null or empty input, and also when any step throws, logging the exception
 * instead of passing it on.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ObbeZa
{
    class RPCRegitryAPIs
    {
        /// <summary>
        /// AESs the host key encrypt.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns></returns>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string encryptedHostKey = string.Empty;

            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    // The key and IV must be the same ASCII strings as in AesHostKeyDecrypt. The
                    // key's byte count must be a valid AES key size and the IV must be 16 bytes,
                    // otherwise CreateEncryptor throws and the empty result is returned.
                    byte[] keys = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_32_BYTES_LONG___");
                    byte[] iv = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                    byte[] encrypted;

                    // The provider's defaults apply, CBC mode with PKCS7 padding, so a 5-character
                    // plaintext fills one 16-byte block and becomes 24 Base64 characters.
                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform encryptor = aesAlg.CreateEncryptor(keys, iv);

                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                            using (StreamWriter swEncrypt = new StreamWriter(cryptoStream))
                            {
                                swEncrypt.Write(plainText);
                            }

                            // ToArray is read only after the writer and crypto stream are
                            // disposed, because disposing them writes the final padded block;
                            // MemoryStream.ToArray still works after the crypto stream has closed
                            // it.
                            encrypted = stream.ToArray();

                        }
                    }

                    encryptedHostKey = Convert.ToBase64String(encrypted);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }

            }

            return encryptedHostKey;
        }

        /// <summary>
        /// AESs the host key decrypt.
        /// </summary>
        /// <param name="encryptedHostkey">The encrypted hostkey.</param>
        /// <returns></returns>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string plainText = string.Empty;

            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    // Malformed Base64 throws FormatException here, which is caught and yields an
                    // empty string.
                    byte[] buffer = Convert.FromBase64String(encryptedHostkey);

                    byte[] keys = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_32_BYTES_LONG___");
                    byte[] iv = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                    byte[] decrypted;

                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(keys, iv);

                        using (MemoryStream stream = new MemoryStream(buffer))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                            {
                                // The output buffer is sized to the ciphertext, which is at least
                                // as long as the unpadded plaintext; a 16-byte block holding 5
                                // plaintext bytes leaves 11 zero bytes at the end.
                                byte[] resultingBytes = new byte[buffer.Length];

                                cryptoStream.Read(resultingBytes, 0, resultingBytes.Length);
                                decrypted = resultingBytes.ToArray();
                            }
                        }

                    }

                    // TrimEnd removes those unused zero bytes, so a plaintext that itself ends in
                    // NUL characters loses them too.
                    plainText = Encoding.ASCII.GetString(decrypted, 0, decrypted.Length).TrimEnd('\0');

                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return plainText;
        }
    }
}
