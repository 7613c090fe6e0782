/*
 * Decides whether host descriptions and host keys contain characters outside a fixed ASCII set,
 * Base64-encodes them as UTF-8 when they do, and decodes such strings back. A single shared
 * instance is created lazily through GetInstance; the constructor is private. IsSpecialCharacter
 * stores its result in a static field that all callers share.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace GalviRio
{
    class UnicodeConversionUtility
    {
        private UnicodeConversionUtility() { }

        #region Singleton
        private static object _lockObject = new object();
        private static UnicodeConversionUtility instance = null;

        public static UnicodeConversionUtility GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new UnicodeConversionUtility();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Encodes only when IsSpecialCharacter reports a non-plain character; plain text is
        /// returned unchanged. For example, "Office PC" comes back as is.
        /// </summary>
        public string ConvertToBase64(string HostDes)
        {
            if (this.IsSpecialCharacter(HostDes))
            {                
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
            }
            else
                return HostDes;
        }

        /// <summary>
        /// bUnicode is only ever set to true here and never reset, so the caller must pass it in as
        /// false to read it as "this call encoded".
        /// </summary>
        public string ConvertToBase64ForPK(string HostKey, ref bool bUnicode)
        {           
            if (this.IsSpecialCharacterForPK(HostKey))
            {
                byte[] byte_str = Encoding.UTF8.GetBytes(HostKey);
                bUnicode = true;
                return Convert.ToBase64String(byte_str);
            }
            else
            {
                return HostKey;
            }
        }

        public static bool IsUnicodeSpecialString = false;
        /// <summary>
        /// Special keys are encoded twice: UTF-8 to Base64, then that Base64 text to Base64 again.
        /// Plain keys are encoded once, for example "ab" gives "YWI=".
        /// </summary>
        public void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            if (this.IsSpecialCharacterForPK(Hostkey))
            {

                string base64string = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));

                byte[] byteData = Encoding.UTF8.GetBytes(base64string);

                encPwd = Convert.ToBase64String(byteData, Base64FormattingOptions.None);

            }
            else
            {

                byte[] byteData = Encoding.UTF8.GetBytes(Hostkey);

                encPwd = Convert.ToBase64String(byteData, Base64FormattingOptions.None);
            }
        }



        //Below function to find outof window string printed using char like ÖÅ 	Ä © ´ʆ	ηςο ສຂຄ ཨཨཨ ✰★✷✸✷	✿❀❁❂❃	✤✢✣✥✩ 	תשע ↑ ↓ → Ƛ ꔻ ‖ ⪩ ⪧ ≣ ∥ ∦ ≬

        private bool IsLetterWithDiacritics(char c)
        {
            var s = c.ToString().Normalize(NormalizationForm.FormD);

            return s.Length > 1 && char.IsLetter(s[0]) && s.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }

        public bool IsSpecialCharacter(string hostDes)
        {
            bool IsUnicode = false;
            Regex r = new Regex("^[a-zA-Z0-9_ '-]+$");
            // Any character outside letters, digits, underscore, space, apostrophe and hyphen
            // fails the match. That makes the first loop pass report special at once.
            if (!r.IsMatch(hostDes))
            {
                IsUnicode = true;
            }

            // The result is written to the static IsUnicodeSpecialString on each pass, and the
            // loop stops at the first special character, so that character fixes the value that is
            // returned.
            foreach (char charactervalue in hostDes.ToCharArray())
            {
                if (CharUnicodeInfo.GetUnicodeCategory(charactervalue).Equals(UnicodeCategory.OtherLetter) || IsUnicode || IsLetterWithDiacritics(charactervalue))
                {
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    IsUnicodeSpecialString = false;
                }
            }
            return IsUnicodeSpecialString;
        }

        public bool IsSpecialCharacterForPK(string PK)
        {
            bool IsUnicode = false;
            bool IsNonEnglish = false;
            Regex r = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!r.IsMatch(PK))
            {
                IsNonEnglish = true;
            }

            foreach (char ch in PK.ToCharArray())
            {
                // The '|' test is on the whole string, so any key containing '|' counts as special
                // at the first character.
                if (CharUnicodeInfo.GetUnicodeCategory(ch).Equals(UnicodeCategory.OtherLetter) || IsNonEnglish || IsLetterWithDiacritics(ch) || PK.Contains("|"))
                {
                    IsUnicode = true;
                    break;
                }
                else
                {
                    IsUnicode = false;
                }
            }
            return IsUnicode;
        }

        /// <summary>
        /// True if the text contains any of \ / : * ? " &lt; &gt; |. Any exception from the regex,
        /// such as one from a null argument, is swallowed and the method returns false.
        /// </summary>
        public bool IsWindowsSpecialChar(string hostDesc)
        {
            var isSpecialChar = false;
            try
            {
                Regex r = new Regex("[\\\\/:*?\"/<>|]");
                if (r.IsMatch(hostDesc))
                {
                    isSpecialChar = true;
                }
            }
            catch (Exception)
            {
            }

            return isSpecialChar;
        }

        public string ConvertFromBase64(string machineName, string Flag5 = "0")
        {
            var decodedMachineName = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    // Turns each space into '+', so a Base64 string whose '+' signs became spaces
                    // still decodes.
                    var base64encode = machineName.Trim().Replace(" ", "+");
                    if (base64encode.Length % 4 > 0)
                    {
                        // Pads with '=' up to the next multiple of four, for example length 10 to
                        // 12. Because IsBase64Encoded already requires a multiple of four, this
                        // step changes nothing on that path.
                        base64encode = base64encode.PadRight(base64encode.Length + 4 - (base64encode.Length % 4), '=');
                    }

                    var base64byte = Convert.FromBase64String(base64encode);
                    decodedMachineName = Encoding.UTF8.GetString(base64byte);

                    // A decode that gives an empty string, the U+FFFD replacement character,
                    // U+0018 or U+EBB5 is treated as not really encoded, and the input is returned
                    // unchanged.
                    if (decodedMachineName == string.Empty || decodedMachineName.Contains("\uEBB5") || decodedMachineName.Contains("\uFFFD") || decodedMachineName.Contains("\u0018"))
                    {
                        decodedMachineName = machineName;
                    }
                }
                else
                {
                    decodedMachineName = machineName;
                }
            }
            catch (Exception ex)
            {
                // If FromBase64String throws, decodedMachineName is still empty, so the caller
                // receives "" rather than the input.
                Log.WriteLogFile("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
            }

            return decodedMachineName;
        }

        private bool IsBase64Encoded(string machineName)
        {
            try
            {
                var machine = machineName.Trim();
                var machineNoSpaces = machine.Replace(" ", string.Empty);

                // The length test uses the trimmed string with its inner spaces kept, while the
                // pattern test uses it with the spaces removed. The pattern allows up to three
                // trailing '=' signs.
                return machine.Length % 4 == 0 && Regex.IsMatch(machineNoSpaces, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Round-trip check: decode, re-encode the UTF-8 text and compare ignoring case. "YWJj"
        /// decodes to "abc" and re-encodes to "YWJj", so it passes. A length that is not a multiple
        /// of four, or invalid Base64, returns false. A null argument throws before the try.
        /// </summary>
        public bool IsBase64(String str)
        {
            if (str.Length % 4 != 0)
            {
                return false;
            }
            try
            {
                string plainString = Encoding.UTF8.GetString(Convert.FromBase64String(str));
                string decodedBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainString));
                if (str.Equals(decodedBase64, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch { }
            return false;

        }


    }
}
