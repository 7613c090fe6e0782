using System;
using Xunit;

namespace GalviRio.Tests
{
    public class AccountTests
    {
        // Job: sign in encrypts the user name and password with an IV made of the machine id,
        // padded with "0" or cut to 16 characters.
        [Fact]
        public void LoginIVIsTheMachineIdInSixteenCharacters()
        {
            using (WEBAPI webApi = new WEBAPI(1000))
            {
                Assert.Equal("ABC1230000000000", webApi.GetAESIV256("ABC123"));
                Assert.Equal("0123456789ABCDEF", webApi.GetAESIV256("0123456789ABCDEFGH"));
            }
        }

        // Job: a performance host's personal key is encrypted with the SeaPerformance key and the
        // fixed IV 11 22 33 44 55 66 77 88 (twice) that ObriTo's PerformanceV2 uses; the callers
        // pass an empty iv.
        [Fact]
        public void PersonalKeyIsEncryptedWithTheFixedIV()
        {
            string encrypted = new CryptLib().PKencrypt("My-Key_123", "0123456789", string.Empty);
            byte[] key = new byte[32];
            System.Text.Encoding.UTF8.GetBytes("0123456789").CopyTo(key, 0);
            byte[] iv = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            using (System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                byte[] cipher = Convert.FromBase64String(encrypted);
                Assert.Equal("My-Key_123", System.Text.Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length)));
            }
            Assert.Equal("My-Key_123", new CryptLib().PKdecrypt(encrypted, "0123456789", string.Empty));
        }

        // Every web API the program calls has an address for the product it runs as.
        [Fact]
        public void EveryWebApiHasAnAddressForTheDefaultProduct()
        {
            Type mappingType = typeof(IPSubnet).Assembly.GetType("GalviRio.SetupProductTypeMapping");
            object mapping = mappingType.GetProperty("GetInstance").GetValue(null);
            System.Reflection.MethodInfo getWebUrl = mappingType.GetMethod("GetWebUrl");

            foreach (WebUrlEnum urlType in Enum.GetValues(typeof(WebUrlEnum)))
            {
                Assert.False(string.IsNullOrEmpty((string)getWebUrl.Invoke(mapping, new object[] { urlType })), urlType.ToString());
            }
        }
    }
}
