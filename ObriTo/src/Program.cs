namespace ObriTo
{
    /// <summary>
    /// Globals of the universal-access setup: its last status and the number of hosts the
    /// account allows.
    /// </summary>
    public static class Program
    {
        public const int UACCESS_SUCCESS = 0;
        public const int UACCESS_UPGRADE = 1;
        public const int UACCESS_ERROR = 2;
        public const int UACCESS_INVALID = 3;

        public static int g_uAccessStatus = UACCESS_ERROR;
        public static int g_allowedHosts = 0;
    }
}
