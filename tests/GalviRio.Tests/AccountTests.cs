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
