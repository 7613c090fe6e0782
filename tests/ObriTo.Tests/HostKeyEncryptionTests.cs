using System;
using Xunit;

namespace ObriTo.Tests
{
    // Job: a computer's personal key is stored AES-encrypted (RPCRegitryAPIs, internal to ObriTo).
    public class HostKeyEncryptionTests
    {
        private static readonly Type Api = typeof(ObriTo.IPSubnet).Assembly.GetType("ObriTo.RPCRegitryAPIs", true);

        private static string Call(string method, string text)
        {
            return (string)Api.GetMethod(method).Invoke(null, new object[] { text });
        }

        [Fact]
        public void EncryptedKeyDecryptsToTheSameKey()
        {
            string encrypted = Call("AesHostKeyEncrypt", "My-Key_123");
            Assert.NotEqual("My-Key_123", encrypted);
            Assert.Equal("My-Key_123", Call("AesHostKeyDecrypt", encrypted));
        }

        [Fact]
        public void EmptyKeyStaysEmpty()
        {
            Assert.Equal(string.Empty, Call("AesHostKeyEncrypt", string.Empty));
        }
    }
}
