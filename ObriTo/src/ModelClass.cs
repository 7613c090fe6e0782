/*
 * MainObject is a status/code envelope whose message holds a GroupInfo plus machine and free-text
 * descriptions. GroupObject is a flat group record with an op field alongside the team fields.
 */
namespace ObriTo
{
    public class GroupInfo
    {
        public string team_id { get; set; }
        public string team_name { get; set; }
        public string create_date { get; set; }
        public string modified_date { get; set; }
        public string team_user { get; set; }
        public string team_computer { get; set; }
    }

    public class GroupInfoMessage
    {
        public GroupInfo group_info { get; set; }
        public string machine_desc { get; set; }
        public string desc { get; set; }
    }

    public class MainObject
    {
        public string status { get; set; }
        public int code { get; set; }
        public GroupInfoMessage message { get; set; }
    }

    public class GroupObject
    {
        public string op { get; set; }
        public string team_user { get; set; }
        public string team_id { get; set; }
        public string type { get; set; }
        public string team_computer { get; set; }
        public string team_name { get; set; }
        /// <summary>
        /// Only GroupObject carries team_oldname; GroupInfo has no such field.
        /// </summary>
        public string team_oldname { get; set; }
    }
}
