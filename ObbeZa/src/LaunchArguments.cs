using System;
using System.Text;

namespace ObbeZa
{
    /// <summary>
    /// The positional launch arguments that the suite's file-transfer launches pass (GalviRio
    /// GetFTCommandLineParameters, ObriTo's classic FT launch): space-separated, each Base64 of its UTF-8
    /// text except the host key and the access token. The host key (8th) is the host's to check and is
    /// not read here; the LAN flag (3rd) is implied by the connection type.
    /// Order: host IP, "0", LAN flag, connection type, user, host machine id, host description, host
    /// key, host version, broker, machine-name topic, access token, [host Windows user, [password]].
    /// </summary>
    public class LaunchArguments
    {
        public const int RequiredCount = 12;

        public string HostIP = string.Empty;
        public int ConnType;
        public string UserName = string.Empty;
        public string HostMachineID = string.Empty;
        public string HostDescription = string.Empty;
        public string HostVersion = string.Empty;
        public string Broker = string.Empty;
        public string ProxyTopic = string.Empty;
        public string AccessToken = string.Empty;
        public string HostOSUser = string.Empty;
        public string HostOSPass = string.Empty;
        /// <summary>The host's OS code and whether its name is Unicode, from RPCSettings.ini (ReadHostSettings).</summary>
        public string HostOS = string.Empty;
        public bool UnicodeHostName;

        /// <summary>
        /// Reads the arguments; returns null when fewer than the 12 required are given or one of the
        /// encoded ones is not Base64.
        /// </summary>
        public static LaunchArguments Parse(string[] args)
        {
            if (args == null || args.Length < RequiredCount)
            {
                return null;
            }
            try
            {
                LaunchArguments a = new LaunchArguments();
                a.HostIP = Decode(args[0]);
                a.ConnType = Convert.ToInt32(Decode(args[3]));
                a.UserName = Decode(args[4]);
                a.HostMachineID = Decode(args[5]);
                a.HostDescription = Decode(args[6]);
                a.HostVersion = Decode(args[8]);
                a.Broker = Decode(args[9]);
                a.ProxyTopic = Decode(args[10]);
                a.AccessToken = args[11];
                if (args.Length > 12)
                {
                    a.HostOSUser = Decode(args[12]);
                }
                if (args.Length > 13)
                {
                    a.HostOSPass = Decode(args[13]);
                }
                return a;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads HostOS and UnicodeHD (read(key, section)) where the launchers write them: under the
        /// host's machine id, else under the host's name section, named as the launchers name it
        /// (ConvertToBase64: Base64 of its UTF-8 when it has special characters). GalviRio
        /// writes UnicodeHD only there, and ObriTo's Flag5 launch HostOS only there.
        /// </summary>
        public void ReadHostSettings(Func<string, string, string> read)
        {
            HostOS = ReadHostValue(read, "HostOS");
            UnicodeHostName = ReadHostValue(read, "UnicodeHD") == "1";
        }

        private string ReadHostValue(Func<string, string, string> read, string key)
        {
            string value = read(key, HostMachineID);
            if (string.IsNullOrEmpty(value) && HostDescription != "")
            {
                bool unicode = false;
                value = read(key, GalviRio.ExtensionClass.ConvertToBase64(HostDescription, ref unicode));
            }
            return value;
        }

        private static string Decode(string arg)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(arg));
        }
    }
}
