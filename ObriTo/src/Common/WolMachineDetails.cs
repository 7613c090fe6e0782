namespace ObriTo.Common
{
    /// <summary>A computer in the Wake-on-LAN lists: its id, name and Ethernet MAC address.</summary>
    public class WolMachineDetails
    {
        public string MachineID { get; set; }
        public string MachineName { get; set; }
        public string EthernetMacID { get; set; }
    }
}
