/*
 * Plain data classes for an account response. UserTypeRoot holds a status text, a numeric code and
 * a UserTypeMessage with profile, plan and per-feature fields. Nearly every value is a string,
 * including the feature switches, so callers compare or parse text. UserTypeInfo repeats a subset
 * of the message fields, but nothing in these classes refers to it.
 */
using Newtonsoft.Json;

namespace GalviRio
{
    public class UserTypeRoot
    {
        public string status { get; set; }
        public int code { get; set; }
        public UserTypeMessage message { get; set; }
    }

    public class UserTypeInfo
    {
        public string ecomFlag { get; set; }
        public string topic { get; set; }
        public string last_name { get; set; }
        public string account_status { get; set; }
        public string userType { get; set; }
        public string paid_subscription { get; set; }
        public string plan_desc { get; set; }
        public string first_name { get; set; }
        public string comp_pref { get; set; }
        public string broker_server { get; set; }

    }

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
        public string userpreferences { get; set; }
        /// <summary>
        /// The one non-string field in the message; under Newtonsoft.Json a missing key leaves it
        /// false.
        /// </summary>
        public bool delete_computer { get; set; }

    }
}
