using System;
using System.Runtime.InteropServices;
using GalviRio;

namespace CalvaBex.Common
{
    /// <summary>
    /// Starts a program in a given Windows session as that session's user (from a service).
    /// </summary>
    public static class ProcessAsUser
    {
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

        /// <summary>
        /// Launches commandLine with the token of the user of sessionId, with the given
        /// ShowWindow value. Returns false when the token, the environment or the process could
        /// not be had.
        /// </summary>
        public static bool LaunchInUserSession(string commandLine, int sessionId, out int processId, int showWindow, bool inheritHandles)
        {
            processId = 0;
            IntPtr userToken, primaryToken = IntPtr.Zero, envBlock = IntPtr.Zero;
            if (!WTSQueryUserToken(sessionId, out userToken))
            {
                LogWriter.Error("WTSQueryUserToken failed[" + Marshal.GetLastWin32Error() + "] for session " + sessionId);
                return false;
            }
            try
            {
                var sa = new ImpersonationUtils.SECURITY_ATTRIBUTES();
                sa.nLength = Marshal.SizeOf(sa);
                if (!ImpersonationUtils.DuplicateTokenEx(userToken, ImpersonationUtils.TOKEN_ALL_ACCESS, ref sa, 2 /* SecurityImpersonation */, 1 /* TokenPrimary */, ref primaryToken)
                    || !ImpersonationUtils.CreateEnvironmentBlock(ref envBlock, primaryToken, false))
                {
                    LogWriter.Error("Preparing the user token failed[" + Marshal.GetLastWin32Error() + "]");
                    return false;
                }
                var si = new ImpersonationUtils.STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = "winsta0\\default";
                si.dwFlags = ImpersonationUtils.STARTF_USESHOWWINDOW;
                si.wShowWindow = (short)showWindow;
                var saThread = sa;
                ImpersonationUtils.PROCESS_INFORMATION pi;
                if (!ImpersonationUtils.CreateProcessAsUser(primaryToken, null, commandLine, ref sa, ref saThread, inheritHandles,
                    ImpersonationUtils.CREATE_UNICODE_ENVIRONMENT, envBlock, null, ref si, out pi))
                {
                    LogWriter.Error("CreateProcessAsUser failed[" + Marshal.GetLastWin32Error() + "]");
                    return false;
                }
                processId = pi.dwProcessId;
                ImpersonationUtils.CloseHandle(pi.hThread);
                ImpersonationUtils.CloseHandle(pi.hProcess);
                return true;
            }
            finally
            {
                if (envBlock != IntPtr.Zero) ImpersonationUtils.DestroyEnvironmentBlock(envBlock);
                if (primaryToken != IntPtr.Zero) ImpersonationUtils.CloseHandle(primaryToken);
                ImpersonationUtils.CloseHandle(userToken);
            }
        }
    }
}
