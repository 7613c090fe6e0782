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
    }
}
