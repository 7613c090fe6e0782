using System;
using System.IO;
using System.Text;
using ObriTo;

namespace GalviRio
{
    /// <summary>
    /// The suite's settings file RPCSettings.ini (one instance for the whole program), with the
    /// names of the keys and sections the code reads most.
    /// </summary>
    public class ConfigurationIniFile
    {
        public const string AT = "AT";
        public const string Username = "Username";
        public const string DesktopIconClick = "DesktopIconClick";
        public const string ViewerAT = "ViewerAT";
        public const string LocalProxy = "LocalProxy";
        public const string IP = "IP";
        public const string RegSettings = "RegSettings";
        public const string ProductVersion = "ProductVersion";
        public const string ProxyUsername = "ProxyUsername";
        public const string ProxyPassword = "ProxyPassword";
        public const string ID = "ID";
        public const string AccountStatus = "AccountStatus";
        public const string PlanType = "PlanType";

        private static readonly object _lockObject = new object();
        private static ConfigurationIniFile instance = null;
        private readonly IniFile iniFile;

        protected ConfigurationIniFile(string fileName)
        {
            iniFile = new IniFile(fileName);
        }

        public static ConfigurationIniFile GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new ConfigurationIniFile("RPCSettings.ini");
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>Path of the file, for the classes that create it before writing.</summary>
        protected string FilePath
        {
            get { return iniFile.Jsonpath(); }
        }

        public string Read(string key, string section)
        {
            return iniFile.Read(key, section);
        }

        public void Write(string key, string value, string section)
        {
            iniFile.Write(key, value, section);
        }

        public void DeleteKey(string key, string section)
        {
            iniFile.DeleteKey(key, section);
        }

        public void DeleteSection(string section)
        {
            iniFile.DeleteSection(section);
        }
    }

    /// <summary>
    /// HostDesc.ini, which holds computer names and other text in any language: the file is made
    /// as UTF-16 so that the profile API keeps the characters instead of the ANSI code page's.
    /// </summary>
    public class ConfigurationIniFileForUnicode : ConfigurationIniFile
    {
        private static readonly object _lockObject = new object();
        private static ConfigurationIniFileForUnicode instance = null;

        private ConfigurationIniFileForUnicode() : base("HostDesc.ini")
        {
        }

        public static new ConfigurationIniFileForUnicode GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new ConfigurationIniFileForUnicode();
                        }
                    }
                }
                return instance;
            }
        }

        public string ReadUnicodeData(string key, string section)
        {
            return Read(key, section);
        }

        public void WriteUnicode(string key, string value, string section)
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, string.Empty, Encoding.Unicode);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ WriteUnicode : " + ex.Message);
            }
            Write(key, value, section);
        }
    }

    /// <summary>
    /// RPCConfig.ini, the file the host service reads the personal key from.
    /// </summary>
    public class ConfigurationPKIniFile : ConfigurationIniFile
    {
        private static readonly object _lockObject = new object();
        private static ConfigurationPKIniFile instance = null;

        private ConfigurationPKIniFile() : base("RPCConfig.ini")
        {
        }

        public static new ConfigurationPKIniFile GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new ConfigurationPKIniFile();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
