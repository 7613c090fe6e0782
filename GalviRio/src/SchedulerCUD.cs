/*
 * Flat property bag for a scheduler message: op and type, the scheduler and resource ids, date and
 * time strings, access and logout flags with minute timeouts, and the nested resource information.
 */
namespace GalviRio
{
    public class SchedulerCUD
    {
        public string op { get; set; }
        public string type { get; set; }
        public string scheduler_name { get; set; }
        public string scheduler_unique_id { get; set; }
        public string resource_unique_id { get; set; }
        /// <summary>
        /// Dates and times stay as raw strings; nothing in these classes parses or checks their
        /// format.
        /// </summary>
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string scheduled_start_time { get; set; }
        public string scheduled_end_time { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public bool schedule_connection_pool { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public bool session_disconnect_on_schedule_end { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool concurent_access { get; set; }
        public string scheduler_description { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int notify_user_before_session_end_minutes { get; set; }
        /// <summary>
        /// Nests the resource's details and settings using the ResourceDetails and ResourceSettings
        /// shapes from the broker JSON objects.
        /// </summary>
        public ResourceInfoScheduler resource_info { get; set; }
    }
    public class ResourceInfoScheduler
    {
        public ResourceDetails scheduleResourceInfo { get; set; }
        public ResourceSettings scheduleResourceSettings { get; set; }
    }
}
