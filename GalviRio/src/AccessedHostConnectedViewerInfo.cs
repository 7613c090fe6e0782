/*
 * One connected viewer's name and machine ID, bound as an AccessedHost list row.
 */
namespace GalviRio
{
    public class AccessedHostConnectedViewerInfo
    {
        public string MachineName { get; set; }
        public string MachineID { get; set; }
    }
}
