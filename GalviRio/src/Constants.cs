namespace GalviRio
{
    /// <summary>
    /// Names of the keys and sections of RPCSettings.ini and the values written to them.
    /// </summary>
    public static class Constants
    {
        public static class ConfigIni
        {
            public const string AUTO_LOCK = "AutoLock";
            public const string AUTO_UPDATE = "AutoUpdate";
            public const char CHAR_SEPARATOR = '|';
            public const string CHECK_UDP = "CheckUDP";
            public const string DESKTOP_ICON_CLICK = "DesktopIconClick";
            public const string DISABLE_AERO = "DisableAero";
            public const string ENABLE_LAN = "EnableLan";
            public const string FONT_SMOOTHING = "FontSmothing";
            public const string FT = "FT";
            public const string HOST_DESCRIPTION = "Host Description";
            public const string INACTIVITY = "Inactivity";
            public const string LOGIN = "Login";
            public const string LP = "LP";
            public const string MINIMIZE_TRAY = "MinimizeTray";
            public const string NOTIFY = "Notify";
            public const string PREVENT_SLEEP = "PreventSleep";
            public const string REMEMBER_ME = "RememberMe";
            public const string SERVICE_STARTED = "ServiceStarted";
            public const string SERVICE_TYPE = "ServiceType";
            public const string SETTINGS_POWER = "SettingsPower";
            public const string SHORTCUT_CLICK_FILENAME = "ShortcutClicks.txt";
            public const string SHOW_RPC_NOTIFICATIONS = "ShowRPCNotifications";
            public const string USERNAME = "Username";
        }

        public static class Section
        {
            public const string ADVANCED_SETTINGS = "Advanced Settings";
            public const string GENERAL_SETTINGS = "General Settings";
            public const string LOGOUT_REQUIRED = "LogoutRequired";
            public const string NETWORK_SETTINGS = "Network Settings";
            public const string REG_SETTINGS = "RegSettings";
        }

        public static class DefaultValues
        {
            public const string ZERO = "0";
            public const string ONE = "1";
            public const string PIPE = "|";
        }

        public static class CustomizeSettings
        {
            // The value the preferences store for an inactivity timeout of Off (sent as 0 to the
            // viewer's settings, as the first-use defaults do beside it).
            public const string DEFAULT_TIMEOUT_IN_MINS = "1440";
        }
    }

    /// <summary>Names of keys and sections of RPCSettings.ini.</summary>
    public static class PredefindedConstants
    {
        public const string AWL = "AWL";
        public const string Broker = "Broker";
        public const string DesktopIconClick = "DesktopIconClick";
        public const string FirstName = "FirstName";
        public const string ID = "ID";
        public const string Login = "Login";
        public const string ProxyIndex = "ProxyIndex";
        public const string RecFilePath = "RecFilePath";
        public const string RecordingAutomatically = "RecordingAutomatically";
        public const string RecordingLimit = "RecordingLimit";
        public const string Username = "Username";
        public const string WB = "WB";
    }
}
