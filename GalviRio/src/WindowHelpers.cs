using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GalviRio
{
    /// <summary>Brings another program's window to the front.</summary>
    public static class StaticElements
    {
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void BringWindowForeground(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            if (IsIconic(handle))
            {
                ShowWindowAsync(handle, 9);
            }
            SetForegroundWindow(handle);
        }
    }

    /// <summary>The processor architecture of the machine.</summary>
    public static class SystemArch
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);

        private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;

        /// <summary>True on an ARM64 Windows (where the program runs emulated).</summary>
        public static bool IsArmSystem()
        {
            try
            {
                ushort processMachine, nativeMachine;
                if (IsWow64Process2(System.Diagnostics.Process.GetCurrentProcess().Handle, out processMachine, out nativeMachine))
                {
                    return nativeMachine == IMAGE_FILE_MACHINE_ARM64;
                }
            }
            catch (EntryPointNotFoundException)
            {
                // Windows before 10 1709 has no IsWow64Process2, and no ARM64 build.
            }
            return false;
        }
    }

    /// <summary>The monitors of the machine, for the error report.</summary>
    public class Monitor
    {
        public System.Drawing.Rectangle Bounds { get; private set; }

        public static IEnumerable<Monitor> AllMonitors
        {
            get
            {
                foreach (Screen screen in Screen.AllScreens)
                {
                    yield return new Monitor { Bounds = screen.Bounds };
                }
            }
        }
    }
}
