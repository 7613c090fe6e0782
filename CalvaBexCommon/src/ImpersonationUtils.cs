#pragma warning disable 1591, 1573, 1572, 1570
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;

namespace GalviRio
{
    /// <summary>
    /// Starts processes in, or impersonates, the interactive user by borrowing the token of an
    /// explorer process. This needs privileges that a service normally holds.
    /// </summary>
    public static class ImpersonationUtils
    {
        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        const int SW_SHOW = 5;
        const int TOKEN_QUERY = 0x00000008;
        const int TOKEN_DUPLICATE = 0x0002;
        const int TOKEN_ASSIGN_PRIMARY = 0x0001;
        internal const int STARTF_USESHOWWINDOW = 0x00000001;
        const int STARTF_FORCEONFEEDBACK = 0x00000040;
        internal const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        const int TOKEN_IMPERSONATE = 0x0004;
        const int TOKEN_QUERY_SOURCE = 0x0010;
        const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        const int TOKEN_ADJUST_GROUPS = 0x0040;
        const int TOKEN_ADJUST_DEFAULT = 0x0080;
        const int TOKEN_ADJUST_SESSIONID = 0x0100;
        const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
        internal const int TOKEN_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED |
                             TOKEN_ASSIGN_PRIMARY |
                             TOKEN_DUPLICATE |
                             TOKEN_IMPERSONATE |
                             TOKEN_QUERY |
                             TOKEN_QUERY_SOURCE |
                             TOKEN_ADJUST_PRIVILEGES |
                             TOKEN_ADJUST_GROUPS |
                             TOKEN_ADJUST_DEFAULT |
                             TOKEN_ADJUST_SESSIONID;

        internal static IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        internal static int WTS_UserName = 5;

        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true)]
        internal static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            int dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", SetLastError = true)]
        internal static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            int dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            int ImpersonationLevel,
            int dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        private static extern bool OpenProcessToken(
            IntPtr ProcessHandle,
            int DesiredAccess,
            ref IntPtr TokenHandle);

        [DllImport("userenv.dll", EntryPoint = "CreateEnvironmentBlock", SetLastError = true)]
        internal static extern bool CreateEnvironmentBlock(
            ref IntPtr lpEnvironment,
            IntPtr hToken,
            bool bInherit);

        [DllImport("userenv.dll", EntryPoint = "DestroyEnvironmentBlock", SetLastError = true)]
        internal static extern bool DestroyEnvironmentBlock(
            IntPtr lpEnvironment);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        internal static extern bool CloseHandle(
            IntPtr hObject);

        internal struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        internal struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        private enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        internal struct STARTUPINFO
        {
            public int cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        private enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSQuerySessionInformationW(
              IntPtr hServer,
              int SessionId,
              int WTSInfoClass,
              out IntPtr ppBuffer,
              out IntPtr pBytesReturned);

        /// <summary>
        /// Returns the new process id, or 0 on failure. sessionId and Exename are
        /// not used; the session comes from the token.
        /// </summary>
        private static int LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock, int sessionId, string Exename, string strExePath)
        {
            int retValue = 0;

            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES saThread = new SECURITY_ATTRIBUTES();
            saProcess.nLength = Marshal.SizeOf(saProcess);
            saThread.nLength = Marshal.SizeOf(saThread);

            STARTUPINFO si = new STARTUPINFO();
            si.cb = Marshal.SizeOf(si);
            // Passes the wShowWindow value and shows the busy cursor during startup.
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            si.wShowWindow = SW_SHOW;
            // CREATE_UNICODE_ENVIRONMENT is required because CreateEnvironmentBlock produces a
            // Unicode block. The process and thread handles in pi are not closed here.
            if (!CreateProcessAsUser(token, strExePath, cmdLine,
                ref saProcess, ref saThread, false, CREATE_UNICODE_ENVIRONMENT,
                envBlock, null, ref si, out pi))
            {
                Log.WriteLogFile("CreateProcessAsUser failed[" + Marshal.GetLastWin32Error() + "]");
            }
            else
            {
                retValue = pi.dwProcessId;
            }
            return retValue;
        }

        private static IDisposable Impersonate(IntPtr token)
        {
            return new WindowsIdentity(token).Impersonate();
        }

        /// <summary>
        /// Returns a primary token copied from the process's token, or IntPtr.Zero on failure; the
        /// caller must close it.
        /// </summary>
        private static IntPtr GetPrimaryToken(Process process)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;

            // Only TOKEN_DUPLICATE is requested, which is enough to duplicate the token.
            if (OpenProcessToken(process.Handle, TOKEN_DUPLICATE, ref token))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = Marshal.SizeOf(sa);

                if (!DuplicateTokenEx(token, TOKEN_ALL_ACCESS, ref sa, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)TOKEN_TYPE.TokenPrimary, ref primaryToken))
                {
                    Log.WriteLogFile("DuplicateTokenEx failed[" + Marshal.GetLastWin32Error() + "]");
                }

                CloseHandle(token);
            }
            else
            {
                Log.WriteLogFile("OpenProcessToken failed[" + Marshal.GetLastWin32Error() + "]");
            }

            return primaryToken;
        }

        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            IntPtr envBlock = IntPtr.Zero;
            if (!CreateEnvironmentBlock(ref envBlock, token, false))
            {
                Log.WriteLogFile("CreateEnvironmentBlock failed[" + Marshal.GetLastWin32Error() + "]");
            }
            return envBlock;
        }

        /// <summary>
        /// Launches ExeName from this program's folder with cmdLine as the user's process. The new
        /// process reads its arguments after its own name, so a cmdLine that holds only the
        /// arguments (the service's "LFVS") gets the exe name in front, as the other callers write it.
        /// </summary>
        public static int LaunchAsCurrentUser(string cmdLine, string ExeName)
        {
            if (!cmdLine.StartsWith(ExeName))
                cmdLine = ExeName + " " + cmdLine;
            return LaunchAsCurrentUser(cmdLine, ExeName, AppDomain.CurrentDomain.BaseDirectory + ExeName);
        }

        /// <summary>
        /// Chooses an explorer process, prefers the active console session, and launches cmdLine
        /// with its user's token. Returns the pid, or 0.
        /// </summary>
        public static int LaunchAsCurrentUser(string cmdLine, string ExeName, string strExePath)
        {
            int retValue = 0;
            int retryCount = 0;
            Log.WriteLogFile("Start LaunchAsCurrentUser");
            Process targetProcess = null;
            try
            {
                uint prcSessionId = WTSGetActiveConsoleSessionId();
                while (true)
                {
                    Process[] processArray = Process.GetProcessesByName("explorer");
                    // The console-session match is tried only when there is more than one
                    // explorer. Exactly one explorer falls through to the else branch.
                    if (processArray.Length > 1)
                    {
                        Log.WriteLogFile("Arrayprocess count[" + processArray.Length + "]");
                        foreach (Process process in processArray)
                        {
                            if (process.SessionId == prcSessionId)
                            {
                                int explorerPid = process.Id;
                                targetProcess = Process.GetProcessById(explorerPid);
                            }
                        }
                        break;
                    }
                    else if (processArray.Length == 0 && retryCount < 11)
                    {
                        retryCount++;
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        Log.WriteLogFile("Arrayprocess count After retry count 6 [" + processArray.Length + "]");
                        Process[] processList = Process.GetProcessesByName("explorer");
                        // If no explorer is running, Min throws on the empty list and the catch
                        // path is taken.
                        int minPID = processList.Select(x => x.Id).Min();
                        Log.WriteLogFile("Minimum Process ID[" + minPID + "]");
                        targetProcess = Process.GetProcessById(minPID);
                        if (processList.Length == 1)
                        {
                            targetProcess = processList[0];
                            string userName = targetProcess.StartInfo.UserName;
                        }
                        else
                        {
                            foreach (Process process in processList)
                            {
                                IntPtr ppBuffer;
                                IntPtr pBytesReturned;
                                bool res = WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, process.SessionId, WTS_UserName, out ppBuffer, out pBytesReturned);
                                if(res)
                                {
                                    string iUserName = Marshal.PtrToStringUni(ppBuffer);
                                    Log.WriteLogFile("[" + process.Id + "] [Username -" + iUserName + "]");
                                    // In the multi-session case, a session whose user is named
                                    // "Administrator" is preferred; otherwise the first process in
                                    // the list is used.
                                    if(iUserName == "Administrator")
                                    {
                                        targetProcess = process;
                                        Log.WriteLogFile("[" + process.Id + "] [Username -" + iUserName + "]");
                                        break;
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("No Username Found");
                                        targetProcess = processList[0];
                                    }
                                }
                            }
                            Log.WriteLogFile("Arrayprocess count > 1 [" + targetProcess.Id + "]");
                        }
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Process.GetProcessesByName[" + ex.ToString() + "]");
                // Fallback after any failure: the first explorer found, or null, in which case
                // nothing is launched.
                targetProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
            }
            if (targetProcess != null)
            {
                IntPtr primaryToken = GetPrimaryToken(targetProcess);
                if (primaryToken != IntPtr.Zero)
                {
                    IntPtr envBlock = GetEnvironmentBlock(primaryToken);
                    if (envBlock != IntPtr.Zero)
                    {
                        retValue = LaunchProcessAsUser(cmdLine, primaryToken, envBlock, targetProcess.SessionId, ExeName, strExePath);
                        if (!DestroyEnvironmentBlock(envBlock))
                        {
                            Log.WriteLogFile("DestroyEnvironmentBlock failed[" + Marshal.GetLastWin32Error() + "]");
                        }
                    }
                    // The primary token is closed only after launching, since CreateProcessAsUser
                    // still needs it until then.
                    CloseHandle(primaryToken);
                }
            }
            return retValue;
        }

        /// <summary>
        /// The caller must dispose the result to revert the impersonation. The primary token is not
        /// closed here. Throws if there is no usable explorer.
        /// </summary>
        public static IDisposable ImpersonateCurrentUser()
        {
            var targetProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
            if (targetProcess != null)
            {
                IntPtr primaryToken = GetPrimaryToken(targetProcess);
                if (primaryToken != IntPtr.Zero)
                {
                    return Impersonate(primaryToken);
                }
            }
            Log.WriteLogFile("Could not find explorer.exe[" + Marshal.GetLastWin32Error() + "]");
            throw new Exception("Could not find explorer.exe");
        }
    }
}
