using System;
using System.Reflection;
using Xunit;

namespace ObriTo.Tests
{
    // Job: a host name with characters outside plain ASCII travels base64-encoded (Utilities).
    // Utilities is internal to ObriTo, so it is reached by reflection.
    public class UtilitiesTests
    {
        private static readonly Type Utilities = typeof(ObriTo.IPSubnet).Assembly.GetType("ObriTo.Utilities", true);

        private static string ConvertToBase64(string text, out bool isUnicode)
        {
            object[] args = { text, false };
            string result = (string)Utilities.GetMethod("ConvertToBase64").Invoke(null, args);
            isUnicode = (bool)args[1];
            return result;
        }

        private static string ConvertFromBase64(string text)
        {
            return (string)Utilities.GetMethod("ConvertFromBase64").Invoke(null, new object[] { text, "1" });
        }

        [Fact]
        public void NameWithSpecialCharactersTravelsAsBase64AndComesBack()
        {
            bool isUnicode;
            string encoded = ConvertToBase64("Büro-PC ü", out isUnicode);
            Assert.True(isUnicode);
            Assert.NotEqual("Büro-PC ü", encoded);
            Assert.Equal("Büro-PC ü", ConvertFromBase64(encoded));
        }

        [Fact]
        public void PlainNameStaysAsItIs()
        {
            bool isUnicode;
            Assert.Equal("Office PC", ConvertToBase64("Office PC", out isUnicode));
            Assert.False(isUnicode);
        }

        // Job: no desktop shortcut is offered for a host name with a character Windows forbids
        // in file names, the backslash among them.
        [Fact]
        public void NameWithBackslashHasWindowsSpecialCharacter()
        {
            MethodInfo isSpecial = Utilities.GetMethod("IsWindowsSpecialChar");
            Assert.True((bool)isSpecial.Invoke(null, new object[] { "Office\\PC" }));
            Assert.False((bool)isSpecial.Invoke(null, new object[] { "Office PC" }));
        }
    }
}
