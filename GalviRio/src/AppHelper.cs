/*
 * Holds WPF value converters, string and file helpers, and two debouncers. The converters map bool
 * to Visibility and back for bindings, and give DependencyProperty.UnsetValue for any other input
 * type. ExtensionClass turns strings into XML-deserialized objects, saves objects as indented JSON
 * under a shared lock and reads them back through ReadTextFile. It also Base64-encodes text that
 * holds characters outside a small ASCII set, and IsSpecialCharacter reports that through the
 * static IsUnicodeSpecialString field. The debouncers restart a one-shot timer on every call, so
 * an action runs once after the calls stop, either on a dispatcher thread or on a thread-pool
 * thread.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace GalviRio
{
    #region BoolToVisibilityConverter Class
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool valueOfBool)
            {
                // true maps to Visible and false to Collapsed, so a hidden element takes no layout
                // space.
                return valueOfBool ? Visibility.Visible : Visibility.Collapsed;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility valueOfVisibility)
            {
                // Both Hidden and Collapsed convert back to false.
                return valueOfVisibility == Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }
    }
    public class BoolToReverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool valueOfBool)
            {
                // This is the inverse of BoolToVisibilityConverter: true maps to Collapsed and
                // false maps to Visible.
                return valueOfBool ? Visibility.Collapsed : Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility valueOfBool)
            {
                // Only Collapsed gives true. Visible and Hidden both give false.
                return valueOfBool == Visibility.Collapsed;
            }
            return DependencyProperty.UnsetValue;
        }
    }
    #endregion BoolToVisibilityConverter Class

    public static class ExtensionClass
    {
        /// <summary>
        /// Shared by every Serialize call, so two threads never write JSON files at the same time
        /// within this process.
        /// </summary>
        private static object lockSerializeJsonObject = new object();

        /// <summary>
        /// Serves as the ref target when ConvertToBase64 calls IsSpecialCharacter, so the last
        /// check's result stays readable here afterwards.
        /// </summary>
        public static bool IsUnicodeSpecialString = false;

        #region XmlParser

        public static Stream ToStream(this string @this)
        {
            var stream = new MemoryStream();
            // The writer is left undisposed because disposing it would also close the MemoryStream
            // that is handed back.
            var writer = new StreamWriter(stream);
            writer.Write(@this);
            writer.Flush();
            // Rewinds the stream so a reader starts at the first written byte instead of at the
            // end.
            stream.Position = 0;
            return stream;
        }

        public static T ParseXML<T>(this string @this) where T : class
        {
            // Trimming removes leading whitespace that would otherwise come before the XML
            // declaration. Document conformance requires exactly one root element.
            var reader = XmlReader.Create(@this.Trim().ToStream(), new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document });
            return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
        }
        #endregion XmlParser

        /// <summary>
        /// Serializes an object and saves it into file
        /// uses Json serializer to store file
        /// </summary>
        #region Serialize
        public static void Serialize(this string fileName, object jsonClassObject)
        {
            // Exceptions are logged and not rethrown, so a failed save leaves the file as it was
            // and the caller is not told.
            lock (lockSerializeJsonObject)
            {
                string jsonStr = null;
                try
                {
                    // Creates the target folder if it is missing. A bare file name has an empty
                    // directory part, so it is written to the working directory.
                    if (!string.IsNullOrWhiteSpace(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(jsonClassObject, Newtonsoft.Json.Formatting.Indented);
                    if (fileName != null)
                        File.WriteAllText(fileName, jsonStr);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ Serialize " + ex.ToString());
                }
            }
        }

        public static T DeSerialize<T>(this string @this) where T : class
        {
            // A missing file yields an empty string, which then goes to the JSON deserializer.
            string _readText = @this.ReadTextFile().Trim();

            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(_readText);
        }

        public static string ReadTextFile(this string fileName)
        {
            int _attempt = 0;
            string _tmp = string.Empty;
            while (true)
            {
                try
                {
                    // A missing file is not an error here: the method returns the empty string.
                    if (!File.Exists(fileName))
                        return _tmp;

                    _tmp = File.ReadAllText(fileName);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(ex.ToString());
                    // _tmp is assigned only after a successful read, so on a first failure it is
                    // still empty. The read is therefore retried once, immediately, and a second
                    // failure returns the empty string.
                    if ((string.IsNullOrWhiteSpace(_tmp) ||
                        ex.Message.Contains("The process cannot access the file")) && _attempt < 1)
                    {
                        _attempt++;
                        continue;
                    }
                }
                return _tmp;
            }
        }

        public static string ConvertToBase64(this string HostDes, ref bool IsUnicodeString)
        {
            // Passes the static field by ref, so the check's outcome is stored in
            // IsUnicodeSpecialString and then copied out to the caller.
            if (HostDes.IsSpecialCharacter(ref IsUnicodeSpecialString))
            {
                byte[] _bytes = System.Text.Encoding.UTF8.GetBytes(HostDes);
                IsUnicodeString = IsUnicodeSpecialString;
                return Convert.ToBase64String(_bytes);
            }
            // Text made only of letters, digits, underscore, space, apostrophe and hyphen comes
            // back unchanged and is flagged as not encoded.
            IsUnicodeString = false;
            return HostDes;
        }

        public static bool IsSpecialCharacter(this string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool lret = false;
            bool unicodeoresFound = false;
            var regex = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            // When the pattern fails on a non-empty string, lret makes the first loop iteration
            // break with true. When the pattern matches, every character is plain ASCII and none
            // can be OtherLetter or carry a diacritic. So the result is true exactly when the
            // pattern fails. An empty string gives false and leaves the ref flag untouched.
            if (!regex.IsMatch(hostDes))
            {
                lret = true;
            }
            foreach (var c in hostDes.ToCharArray())
            {
                if ((char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || lret || IsLetterWithDiacritics(c)))
                {
                    unicodeoresFound = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    unicodeoresFound = false;
                    IsUnicodeSpecialString = false;
                }
            }
            return unicodeoresFound;
        }
        private static bool IsLetterWithDiacritics(char c)
        {
            // FormD splits a precomposed letter into its base and combining marks. For example,
            // 'é' becomes 'e' plus U+0301, which gives length 2 with a NonSpacingMark tail, so the
            // result is true.
            string normalized = c.ToString().Normalize(System.Text.NormalizationForm.FormD);
            if (normalized.Length > 1 && char.IsLetter(normalized[0]))
            {
                return normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
            }
            return false;
        }
        public static string ConvertFromBase64(this string machineName, string Flag5 = "0")
        {
            string lret = string.Empty;
            try
            {
                // Input that does not look like Base64, including null (whose Trim throws and is
                // caught), is returned as it is.
                if (IsBase64Encoded(machineName))
                {
                    // Inner spaces are read as '+' characters before decoding.
                    string base64string = machineName.Trim().Replace(" ", "+");
                    if ((base64string.Length % 4) > 0)
                        base64string = base64string.PadRight(base64string.Length + 4 - base64string.Length % 4, '=');
                    byte[] data = Convert.FromBase64String(base64string);
                    lret = System.Text.Encoding.UTF8.GetString(data);
                    if (lret == string.Empty || lret.Contains("\uEBB5") || lret.Contains("�"))
                    {
                        lret = machineName;
                    }
                }
                else
                {
                    lret = machineName;
                }
            }
            catch (Exception ex)
            {
                // A decoding failure is logged, and the method returns the empty string rather
                // than the input.
                Log.WriteLogFile("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
            }
            return lret;
        }
        private static bool IsBase64Encoded(string machineName)
        {
            try
            {
                string base64string = machineName.Trim();
                string updatedBase64String = base64string.Replace(" ", string.Empty);
                // The length test is done on the trimmed text including spaces, while the
                // character pattern is checked with spaces removed. Up to three trailing '=' are
                // accepted.
                return (base64string.Length % 4) == 0 && Regex.IsMatch(updatedBase64String, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch { return false; }
        }

        public static bool IsThreadAborted(this Exception ex) => ex is System.Threading.ThreadAbortException;
        #endregion Serialize

        // Returns true if the strings are equal, ignoring case.
        public static bool IsEquals(this string string1, string string2)
        {
            // A null string1 throws inside the try and results in false. A null string2 also
            // compares as false.
            var islret = false;
            try
            {
                islret = string1.Equals(string2, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception) { }

            return islret;
        }
        public static bool ToBoolean(this string value)
        {
            // bool.TryParse accepts "true"/"false" in any case, with surrounding whitespace.
            // Anything else, including null, gives false.
            if (bool.TryParse(value, out bool lret))
                return lret;

            return false;
        }
    }

    public class DebounceDispatcher
    {
        private DispatcherTimer timer;
        private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

        public void Debounce(int interval, Action<object> action,
            object param = null,
            DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.ApplicationIdle,
            Dispatcher disp = null)
        {
            // kill pending timer and pending ticks
            timer?.Stop();
            // Dropping the old timer means only the newest call's action and param can run. For
            // example, with interval 300 and calls at 0, 100 and 200 ms, the action fires once
            // near 500 ms, using the third call's param.
            timer = null;

            // Dispatcher.CurrentDispatcher belongs to the calling thread, so when no dispatcher is
            // passed, the action runs on whichever thread called Debounce.
            if (disp == null)
                disp = Dispatcher.CurrentDispatcher;

            // timer is recreated for each event and effectively
            // resets the timeout. Action only fires after timeout has fully
            // elapsed without other events firing in between
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (s, e) =>
            {
                // Guards against a tick arriving after the timer has been cleared.
                if (timer == null)
                    return;

                timer?.Stop();
                // Cleared before the action runs, so a Debounce call made from inside the action
                // starts a fresh timer instead of being wiped out.
                timer = null;
                action.Invoke(param);

            }, disp);

            timer.Start();
        }
    }

    public class NonUIDebounceDispatcher
    {
        private System.Threading.Timer timer;
        private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

        public void Debounce(int interval, Action<object> action,
            object param = null)
        {
            // kill pending timer and pending ticks
            timer?.Dispose();
            // A due time of interval and a period of -1 make the timer fire once, on a thread-pool
            // thread and not on a UI thread. Disposing the previous timer cancels its pending fire
            // unless its callback has already begun.
            timer = null;

            // timer is recreated for each event and effectively
            // resets the timeout. Action only fires after timeout has fully
            // elapsed without other events firing in between
            timer = new System.Threading.Timer(new System.Threading.TimerCallback((object o) =>
            {

                timer?.Dispose();
                timer = null;
                // Runs on a thread-pool thread, so any UI work inside the action has to be
                // marshalled to the UI thread by the caller.
                action.Invoke(param);
            }), null, interval, -1);
        }

    }
}
