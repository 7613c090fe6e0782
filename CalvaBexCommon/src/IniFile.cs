using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace ObriTo
{
    public class IniFile
    {
        private string Path;
        /// <summary>Folder for the INI files outside an install folder; the program's start sets it to its data folder.</summary>
        public static string DataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\RemotePC\";
        private string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        public IniFile(string IniPath)
        {
            if (IniPath.Trim() == "Path.INI")
            {
                Path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1) + IniPath;
            }
            else
            {
                // have to use DataPath or we'll be unable to save anything in ProgramFiles dir if loss privilege for modify Dir
                // reference for GetFolderPath: https://docs.microsoft.com/en-us/dotnet/api/system.environment.getfolderpath?view=net-6.0
                string myPath = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string installPath = myPath.Substring(0, myPath.LastIndexOf('\\') + 1).TrimEnd('\\');
                string installPath_Dirname = installPath.Substring(installPath.LastIndexOf('\\') + 1);

                string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);  // CommonApplicationData: "%ProgramData%"

                if (installPath_Dirname == "RemotePC" || installPath_Dirname == "RemotePC Host" || installPath_Dirname == "RemotePC Viewer")
                {
                    Path = ProgramData + "\\" + installPath_Dirname + "\\" + IniPath;
                }
                else
                {
                    if (DataPath.EndsWith(@"\"))
                    {
                        Path = DataPath + IniPath;
                    }
                    else
                    {
                        Path = DataPath + @"\" + IniPath;
                    }
                }
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        public string Read(string Key, string Section)
        {
            StringBuilder RetVal = new StringBuilder(1024 * 100);
            GetPrivateProfileString(Section ?? EXE, Key, "", RetVal, 1024 * 100, Path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            try
            {
                if ((string.IsNullOrEmpty(Key)) && (string.IsNullOrEmpty(Value)))
                {
                    WritePrivateProfileString(Section, null, null, Path);
                }
            }
            catch (Exception ex)
            {

            }

            try
            {
               
                WritePrivateProfileString(Section ?? EXE, Key, Value, Path);
            }
            catch (Exception ex)
            {
              
            }

        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section ?? EXE);
        }

        public void DeleteSection(string Section)
        {
            Write(null, null, Section ?? EXE);
        }

        public bool KeyExists(string Key, string Section)
        {
            return Read(Key, Section).Length > 0;
        }

        public string Jsonpath()
        {
            return Path;
        }
    }
}
