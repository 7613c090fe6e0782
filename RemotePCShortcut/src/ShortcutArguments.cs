namespace RemotePCShortcut
{
    /// <summary>
    /// The request a desktop .lnk carries. The suite writes it as one argument,
    /// MachineId|"HostName"|ProxyTopic|HostProxyTopic|RA (or |FT for file transfer), with the host
    /// name "0" when it has special characters. Older links carry only the host name.
    /// </summary>
    public class ShortcutArguments
    {
        public string MachineId = string.Empty;
        public string HostName = string.Empty;
        public string ProxyTopic = string.Empty;
        public string HostProxyTopic = string.Empty;
        /// <summary>"RA" (remote session) or "FT" (file transfer), as the suite's listener reads it.</summary>
        public string ConnectionType = "RA";

        /// <summary>
        /// Returns null for an empty argument. A value without '|' is the old host-name form, which
        /// carries no machine id. The connection type is always the last field.
        /// </summary>
        public static ShortcutArguments Parse(string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
                return null;

            string[] values = argument.Trim().Split('|');
            ShortcutArguments request = new ShortcutArguments();
            if (values.Length == 1)
            {
                request.HostName = values[0].Trim('"');
                return request;
            }
            request.MachineId = values[0];
            request.HostName = values[1].Trim('"');
            if (values.Length > 3)
                request.ProxyTopic = values[2];
            if (values.Length > 4)
                request.HostProxyTopic = values[3];
            if (values.Length > 2)
                request.ConnectionType = values[values.Length - 1].Trim();
            return request;
        }
    }
}
