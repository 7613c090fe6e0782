using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ObriTo
{
    /// <summary>
    /// INI file that keeps non-ASCII values (host descriptions, paths): the file is created as
    /// UTF-16 with a byte-order mark, so the kernel32 profile functions store the text unchanged.
    /// It lives where IniFile puts a file of the same name.
    /// </summary>
    public class IniFileForUnicode
    {
        private string Path;

        public IniFileForUnicode(string IniPath)
        {
            Path = new IniFile(IniPath).Jsonpath();
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// The profile functions write Unicode only into a file that already starts with the
        /// UTF-16 mark, so a missing file is created with it first.
        /// </summary>
        private void CreateUnicodeFile()
        {
            try
            {
                if (!File.Exists(Path))
                {
                    string folder = System.IO.Path.GetDirectoryName(Path);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    File.WriteAllText(Path, string.Empty, new UnicodeEncoding(false, true));
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IniFileForUnicode create " + Path + ": " + ex.Message);
            }
        }

        public void WriteUnicode(string Key, string Value, string Section)
        {
            CreateUnicodeFile();
            WritePrivateProfileString(Section, Key, Value, Path);
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            StringBuilder RetVal = new StringBuilder(1024 * 100);
            GetPrivateProfileString(Section, Key, "", RetVal, 1024 * 100, Path);
            return RetVal.ToString();
        }

        public string Read(string Key, string Section)
        {
            return ReadUnicodeData(Key, Section);
        }

        public void DeleteKey(string Key, string Section)
        {
            WritePrivateProfileString(Section, Key, null, Path);
        }
    }
}
