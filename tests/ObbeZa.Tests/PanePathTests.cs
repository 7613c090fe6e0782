using ObbeZa;
using Xunit;

namespace ObbeZa.Tests
{
    public class PanePathTests
    {
        [Fact]
        public void The_drive_list_is_no_folder_so_Delete_stays_off_there()
        {
            // Local Refresh at the drive list sets "\"; the other forms the transfer buttons test.
            Assert.False(RPCConstants.IsFolderPath(@"\"));
            Assert.False(RPCConstants.IsFolderPath("Computer"));
            Assert.False(RPCConstants.IsFolderPath(@"Computer\"));
            Assert.False(RPCConstants.IsFolderPath(""));
            Assert.True(RPCConstants.IsFolderPath(@"C:\"));
            Assert.True(RPCConstants.IsFolderPath(@"C:\Users"));
        }
    }
}
