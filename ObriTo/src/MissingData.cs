using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObriTo
{
    /// <summary>Wake-on-LAN through mediators: the saved mediator fields and the "id|user" pairs to send to.</summary>
    public class MediatorListHandle
    {
        public string[] wolString;
        public List<string> macidstring;
    }

    /// <summary>Answer of the groups API: the account's groups.</summary>
    public class GroupsDetailsJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public List<GroupNameID> message { get; set; }
    }

    /// <summary>Host list values: MachineOS 1 Windows, 6 Linux; MachineStatus 0 offline, 1 online.</summary>
    public static class Constants
    {
        public const int WindowsOS = 1;
        public const int LinuxOS = 6;

        public static class MachineStatus
        {
            public const int OFFLINE = 0;
            public const int ONLINE = 1;
        }
    }

    public static class MachineInfoUtilities
    {
        /// <summary>A machine id is "&lt;mac&gt;_&lt;serial&gt;"; the short form is the MAC part.</summary>
        public static string GetShortMacid(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return string.Empty;
            return machineId.Split('_')[0];
        }
    }

    public static class DateTimeHelper
    {
        public static System.DateTime ConvertUtcToLocal(System.DateTime utc)
        {
            return System.DateTime.SpecifyKind(utc, System.DateTimeKind.Utc).ToLocalTime();
        }
    }

    /// <summary>The screens of this computer, for the resolution line of reports.</summary>
    public class Monitor
    {
        private Monitor(System.Drawing.Rectangle bounds)
        {
            Bounds = bounds;
        }

        public System.Drawing.Rectangle Bounds { get; private set; }

        public static IEnumerable<Monitor> AllMonitors
        {
            get
            {
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                    yield return new Monitor(screen.Bounds);
            }
        }
    }

    public static class NativeMethods
    {
        /// <summary>Power setting GUID_CONSOLE_DISPLAY_STATE: the console display turns on, off or dims.</summary>
        public static System.Guid GUID_CONSOLE_DISPLAY_STATE = new System.Guid("6fe69556-704a-47a0-8f24-c28d936fda47");

        [DllImport("user32.dll", SetLastError = true)]
        public static extern System.IntPtr RegisterPowerSettingNotification(System.IntPtr hRecipient, ref System.Guid PowerSettingGuid, int Flags);
    }

    /// <summary>Launch settings of the viewer: EnableClassicMode asks for the classic viewer.</summary>
    public class NTLauncherConfig
    {
        public bool EnableClassicMode { get; set; }
    }

    public static class GetSingletonInstance
    {
        private static readonly NTLauncherConfig ntLauncherConfig = new NTLauncherConfig();

        public static NTLauncherConfig GetNTLauncherConfigSingletonInstance
        {
            get { return ntLauncherConfig; }
        }
    }
}
