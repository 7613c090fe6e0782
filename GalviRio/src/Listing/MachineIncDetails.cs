/*
 * Plain data holder pairing a machine name with its status text.
 */
namespace GalviRio.Listing
{
    public class MachineIncDetails
    {
        public string MachineName;
        public string MachineStatus;
    }
}
