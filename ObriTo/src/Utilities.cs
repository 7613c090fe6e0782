/*
 * Reads proxy credentials from settings, and moves host descriptions, keys and machine names to
 * and from Base64 when they hold characters outside a plain set. The IsSpecialCharacter checks
 * decide whether to encode, and ConvertToBase64, ConvertToBase64ForPK and EncryptHostKey act on
 * that result. ConvertFromBase64 reverses the encoding only when the text looks like Base64 and
 * decodes to clean UTF-8. Each call in this class passes the static IsUnicodeSpecialString by ref,
 * so that field holds the outcome of the latest check. One IniFile on RPCSettings.ini is created
 * with the class and reused.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObriTo
{
    internal static class Utilities
    {
        static IniFile ini = new IniFile("RPCSettings.ini");
        public static bool IsUnicodeSpecialString = false;

        /// <summary>
        /// Only proxy types "1" and "2" fill the ref arguments; for any other type the caller's
        /// values are left as they were.
        /// </summary>
        public static void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string Ptype = ini.Read("proxytype", "Proxy Settings");
            if ((Ptype == "1") || (Ptype == "2"))
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }

        #region "Encoding / Decoding Special Characters"

        #region "Encoding"
        /// <summary>
        /// Checks for special character and convert to base 64 string
        /// </summary>
        /// <param name="HostDes"></param>
        /// <returns></returns>
        public static string ConvertToBase64(string HostDes, ref bool IsUnicodeString)
        {
            string response;

            if (IsSpecialCharacter(HostDes, ref IsUnicodeSpecialString))
            {
                var byteArray = Encoding.UTF8.GetBytes(HostDes);
                // IsUnicodeString takes the static flag the check just wrote, which is true on
                // this branch.
                IsUnicodeString = IsUnicodeSpecialString;
                // "Café" becomes UTF-8 bytes 43 61 66 C3 A9 and returns "Q2Fmw6k="; "Office PC" is
                // plain and comes back unchanged.
                response = Convert.ToBase64String(byteArray);
            }
            else
            {
                IsUnicodeString = false;
                response = HostDes;
            }

            return response;
        }

        //Convert Host Key to base64
        public static string ConvertToBase64ForPK(string HostKey, ref bool IsUnicodeString)
        {
            string response;

            // This is the same flow as ConvertToBase64, but judged by the wider key character set.
            if (IsSpecialCharacterForPK(HostKey, ref IsUnicodeSpecialString))
            {
                var byteArray = Encoding.UTF8.GetBytes(HostKey);
                IsUnicodeString = IsUnicodeSpecialString;
                response = Convert.ToBase64String(byteArray);
            }
            else
            {
                IsUnicodeString = false;
                response = HostKey;
            }

            return response;
        }

        /// <summary>
        /// Encodes the Host key to base 64
        /// </summary>
        /// <param name="Hostkey"></param>
        /// <param name="encPwd"></param>
        public static void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            // A special key is Base64-encoded twice and a plain one once: "é" gives "w6k=" and
            // then "dzZrPQ==", while "abc" gives "YWJj".
            if (IsSpecialCharacterForPK(Hostkey, ref IsUnicodeSpecialString))
            {
                var outString = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));
                var hkbytes = Encoding.UTF8.GetBytes(outString);
                encPwd = Convert.ToBase64String(hkbytes, Base64FormattingOptions.None);
            }
            else
            {
                var hkbytes = Encoding.UTF8.GetBytes(Hostkey);
                encPwd = Convert.ToBase64String(hkbytes, Base64FormattingOptions.None);
            }
        }
        #endregion

        #endregion


        #region "Windows Special Chars"

        public static bool IsWindowsSpecialChar(string hostDesc)
        {
            bool result = false;

            try
            {
                // Matches a backslash, slash, colon, asterisk, question mark, double quote, angle
                // bracket or pipe anywhere; null input throws inside the try and yields false.
                Regex hostDescChar = new Regex(@"[\\/:*?""/<>|]");
                if (hostDescChar.IsMatch(hostDesc))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        #endregion

        #region To check whether the character has diacritics or not
        private static bool IsLetterWithDiacritics(char c)
        {
            // Normalize the character to its decomposed form
            string normalized = c.ToString().Normalize(NormalizationForm.FormD);
            // Check if the normalized form has more than one character (indicating diacritics)
            return normalized.Length > 1 && char.IsLetter(normalized[0]) && normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }
        #endregion

        #region "Special Char"

        public static bool IsSpecialCharacter(string hostDes , ref bool IsUnicodeSpecialString)
        {
            bool found = false;
            bool SpecialFlag = false;

            // The + quantifier makes an empty string miss too, but then the loop never runs and
            // the result stays false. Null input throws from IsMatch.
            Regex hostDescChar = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            if (!hostDescChar.IsMatch(hostDes))
            {
                found = true;
            }

            // For non-empty input, a match leaves only ASCII letters, digits, underscore, space,
            // apostrophe and hyphen, none of which is OtherLetter or decomposes. The result
            // therefore equals the regex miss, and once found is true the loop breaks on its first
            // character.
            foreach (char ch in hostDes.ToCharArray())
            {
                if ((char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.OtherLetter) || found || IsLetterWithDiacritics(ch))
                {
                    SpecialFlag = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    SpecialFlag = false;
                    IsUnicodeSpecialString = false;
                }
            }

            return SpecialFlag;
        }

        public static bool IsSpecialCharacterForPK(string PK, ref bool IsUnicodeSpecialString)
        {
            bool found = false;
            bool SpecialFlag = false;

            Regex hostDescChar = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!hostDescChar.IsMatch(PK))
            {
                found = true;
            }

            foreach (char ch in PK.ToCharArray())
            {
                // Any '|' in the key marks it special whatever the pattern says; an empty key
                // returns false because the loop never runs.
                if ((char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.OtherLetter) || found || IsLetterWithDiacritics(ch) || PK.Contains("|"))
                {
                    SpecialFlag = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    SpecialFlag = false;
                    IsUnicodeSpecialString = false;
                }
            }

            return SpecialFlag;
        }
        #endregion
        #region "Decoding"
        public static string ConvertFromBase64(string machineName, string Flag5 = "0")
        {
            string machineNameConvertedToSpecialChar = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    // Spaces are turned back into '+', the Base64 character that form-style URL
                    // decoding turns into a space.
                    string MachineNameWitoutWhiteSpaces = machineName.Trim().Replace(" ", "+");

                    if ((MachineNameWitoutWhiteSpaces.Length % 4) > 0)
                        MachineNameWitoutWhiteSpaces = MachineNameWitoutWhiteSpaces.PadRight(MachineNameWitoutWhiteSpaces.Length + 4 - MachineNameWitoutWhiteSpaces.Length % 4, '=');

                    var byteArray = Convert.FromBase64String(MachineNameWitoutWhiteSpaces);
                    machineNameConvertedToSpecialChar = Encoding.UTF8.GetString(byteArray);
                    // If decoding yields nothing, a replacement character from invalid UTF-8, or
                    // the other listed character, the input is kept. For example, "Test" is valid
                    // Base64 but decodes to bytes 4D EB 2D, which are not valid UTF-8, so "Test"
                    // is returned.
                    if (machineNameConvertedToSpecialChar == string.Empty || machineNameConvertedToSpecialChar.Contains("\uEBB5") || machineNameConvertedToSpecialChar.Contains("�"))
                        machineNameConvertedToSpecialChar = machineName;
                }
                else
                {
                    machineNameConvertedToSpecialChar = machineName;
                }
            }
            catch (Exception ex)
            {
                // On an exception the method returns string.Empty, not the input.
                RPCSuiteLog.WriteLogFile("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
            }

            return machineNameConvertedToSpecialChar;
        }

        private static bool IsBase64Encoded(string machineName)
        {
            try
            {
                string MachineNameWitoutWhiteSpaces = machineName.Trim();
                string machineNameWithoutWhitespaces = MachineNameWitoutWhiteSpaces.Replace(" ", string.Empty);
                // The length test counts inner spaces, while the pattern (Base64 alphabet, then up
                // to three '=') runs with them removed; an empty string passes both. Null input
                // throws on Trim and returns false.
                return ((MachineNameWitoutWhiteSpaces.Length % 4) == 0) && Regex.IsMatch(machineNameWithoutWhitespaces, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsBase64(this string str)
        {
            // Length is read before the try, so null throws NullReferenceException to the caller.
            if (str.Length % 4 != 0)
            {
                return false;
            }
            try
            {
                string base64string = Encoding.UTF8.GetString(Convert.FromBase64String(str));
                string encodedStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(base64string));
                // True only when decoding to UTF-8 and re-encoding gives back the same text,
                // ignoring case. "YWJj" decodes to "abc" and re-encodes to "YWJj", so it passes,
                // while "Test" comes back different.
                if (str.Equals(encodedStr, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            catch
            {
            }
            return false;
        }

        #endregion
    }
}
