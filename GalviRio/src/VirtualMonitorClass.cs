/*
 * Plain data holders: VirtualMonitorClass is one stored monitor in the JSON list,
 * VirtualMonitorDataClass is the request serialized for VMDriver.exe, and ResolutionClass is one
 * grid row.
 */
namespace GalviRio
{
    public class VirtualMonitorClass
    {
        public int index;
        public int driverindex;
        public int MonitorIndex;
        public int MonitorWidth;
        public int MonitorHeight;
        public string MonitorRes = string.Empty;
        public string DeviceName = string.Empty;
    }

    public class VirtualMonitorDataClass
    {
        public bool Add;
        public int MonitorIndex;
        public int MonitorWidth;
        public int MonitorHeight;
    }

    public class ResolutionClass
    {
        public string Index { get; set; }
        public string Resolution { get; set; }
    }
}
