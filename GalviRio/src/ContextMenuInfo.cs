/*
 * Plain data holders that pair a WPF context menu with a group string, a machine id and topic
 * record, and a scheduler uid.
 */
namespace ObriTo
{
    public class ContextMenuInfo
    {
        public string MacId { get; set; }
        public string UserTopic { get; set; }
    }

    public class ContextMenuInfoItem
    {
        public System.Windows.Controls.ContextMenu contextMenu { get; set; }
        public string GroupInfo { get; set; }
        public ContextMenuInfo contextmenuinfo { get; set; }
        public string Resource_scheduler_uid { get; set; }
    }
}
