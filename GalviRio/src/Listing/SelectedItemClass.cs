/*
 * Snapshot of one selected row that lets MappingElements reselect it after a rebuild.
 */
namespace GalviRio.Listing
{
    public class SelectedItemClass
    {
        public string MachineID;
        public string UserTopic;
        public string CurrentGroupName;
        public string group_info;
        public bool IsGroup;
    }
}
