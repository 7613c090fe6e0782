/*
 * Flat record mixing user profile and plan fields with remote-session settings, all strings except
 * delete_computer.
 */
namespace ObriTo
{
    public class UserTypeMessage
    {
        public string ecomFlag { get; set; }
        public string sys_auth { get; set; }
        public string block_remote_input { get; set; }
        public string remote_reboot { get; set; }
        public string last_name { get; set; }
        public string file_transfer { get; set; }
        public string account_status { get; set; }
        public string plan_desc { get; set; }
        public string hide_tray { get; set; }
        public string blank_host_screen { get; set; }
        public string topic { get; set; }
        public string userType { get; set; }
        public string paid_subscription { get; set; }
        public string first_name { get; set; }
        public string comp_pref { get; set; }
        public string broker_server { get; set; }
        public string remote_print { get; set; }
        /// <summary>
        /// userpreferences is a single string here, unlike the typed userPreferences object in
        /// NewUserTypeMessageJson.
        /// </summary>
        public string userpreferences { get; set; }
        /// <summary>
        /// The only bool member, false when unset.
        /// </summary>
        public bool delete_computer { get; set; }
    }
}
