using System;
using System.Runtime.InteropServices;
using GalviRio;

namespace CalvaBex.Common
{
    /// <summary>
    /// The user logged on to the active console session.
    /// </summary>
    public static class WindowsSessionHelper
    {
        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        private const int WTSDomainName = 7;

        /// <summary>"DOMAIN\user" of the console session, or an empty string when no one is logged on.</summary>
        public static string GetLogonCurrentUserName()
        {
            int sessionId = WTSGetActiveConsoleSessionId();
            string user = QuerySessionString(sessionId, ImpersonationUtils.WTS_UserName);
            if (string.IsNullOrEmpty(user))
                return string.Empty;
            string domain = QuerySessionString(sessionId, WTSDomainName);
            return string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
        }

        private static string QuerySessionString(int sessionId, int infoClass)
        {
            IntPtr buffer;
            IntPtr bytes;
            if (!ImpersonationUtils.WTSQuerySessionInformationW(ImpersonationUtils.WTS_CURRENT_SERVER_HANDLE, sessionId, infoClass, out buffer, out bytes))
                return string.Empty;
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }
}
