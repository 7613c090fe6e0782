using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ObriTo;

namespace ObbeZa
{
    /// <summary>
    /// Encrypts a chunk for the host's transfer server (AES, CBC, PKCS7). The shared key and IV are not
    /// in the checkout; the placeholders are the ones RPCRegitryAPIs carries for the host key.
    /// </summary>
    public class AESEncryptionTool
    {
        private static readonly byte[] keys = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_32_BYTES_LONG___");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

        public byte[] EncryptData(byte[] data)
        {
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(keys, iv))
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    /// <summary>Compresses a chunk into the zlib format (RFC 1950: header, deflate data, Adler-32).</summary>
    public class CompressionHelper
    {
        public byte[] compressFileAndWriteToFile(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(0x78);
                ms.WriteByte(0x9C);
                using (DeflateStream deflate = new DeflateStream(ms, CompressionLevel.Optimal, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                uint a = 1, b = 0;
                foreach (byte d in data)
                {
                    a = (a + d) % 65521;
                    b = (b + a) % 65521;
                }
                uint adler = (b << 16) | a;
                ms.WriteByte((byte)(adler >> 24));
                ms.WriteByte((byte)(adler >> 16));
                ms.WriteByte((byte)(adler >> 8));
                ms.WriteByte((byte)adler);
                return ms.ToArray();
            }
        }
    }
}
