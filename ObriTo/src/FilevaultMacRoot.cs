/*
 * String-only record of source machine id, username, host description, type and description.
 */
namespace ObriTo
{
    public class FilevaultMacRoot
    {
        public string from_machine_id { get; set; }
        public string hostdesc { get; set; }
        public string from_username { get; set; }
        public string type { get; set; }
        public string desc { get; set; }
    }
}
