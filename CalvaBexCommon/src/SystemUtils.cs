using System;

namespace CalvaBex.Common
{
    /// <summary>
    /// Where this program is installed.
    /// </summary>
    public static class SystemUtils
    {
        /// <summary>The folder of the running program; its helper programs are in its Tools folder.</summary>
        public static string GetRpcAppDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
