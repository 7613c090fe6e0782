/*
 * Newtonsoft.Json shapes for the broker's scheduled-access reply and for the flattened pairs built
 * from it. The reply wraps a status, a code and a message. The message holds resource and schedule
 * arrays plus the account time zone, and resources point to schedules through schedule_unique_ids.
 * ResourceSchedulerGroup joins one resource with one schedule and adds display fields and a
 * 1-based index set by the code that builds it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalviRio
{
    public class SchedulerResourceResponse
    {
        /// <summary>
        /// JsonProperty maps the lowercase JSON keys onto these properties; classes without
        /// attributes bind by their snake_case property names.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Deserialized, but the shown processing only checks Status.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public SchedulerResourceMessage Message { get; set; }

    }
    public class SchedulerResourceMessage
    {
        [JsonProperty("resource_list")]
        public ResourceDetails[] ResourceList { get; set; }

        [JsonProperty("scheduler_list")]
        public SchedulerDetails[] SchedulerList { get; set; }

        [JsonProperty("usertimezone")]
        public Usertimezone UserTimeZone { get; set; } // account time zone
    }
    public class ResourceDetails
    {
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        /// <summary>
        /// Holds scheduler_unique_id values; an id with no matching schedule produces no group.
        /// </summary>
        public List<string> schedule_unique_ids { get; set; }
        public ResourceSettings resource_settings { get; set; }
    }
    public class ResourceSettings
    {
        public bool connection_pool { get; set; }
        public bool exclusive_access { get; set; }
        public bool schedule_connection_pool { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool resource_status { get; set; }
    }


    public class SchedulerDetails
    {
        public string scheduler_unique_id { get; set; }
        public String scheduler_name { get; set; }
        public String start_date { get; set; }
        public string end_date { get; set; }
        public String scheduled_start_time { get; set; } // time in account time zone offset format
        public String scheduled_end_time { get; set; } // time in account time zone offset format
        /// <summary>
        /// Filled after deserialization by ProcessScheduleAccessGroupsDetailsJson, replacing
        /// whatever the JSON carried.
        /// </summary>
        public String scheduled_start_time_local { get; set; } // time in device time zone
        public String scheduled_end_time_local { get; set; } // time in device time zone
        public SchedulerSettings scheduler_settings { get; set; }
    }

    public class SchedulerSettings
    {
        public bool session_disconnect_on_schedule_end { get; set; }
        public int notify_user_before_session_end_minutes { get; set; }
        public bool schedule_connection_pool { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool schedule_status { get; set; }
    }

    public class Usertimezone
    {
        /// <summary>
        /// The only time-zone field the shown code reads; it is passed as a raw string to
        /// GetLocalSchedulerTime.
        /// </summary>
        public String offset { get; set; }
        public String user_timezone_id { get; set; }
        public String timezone_id { get; set; }
        public String region_name { get; set; }
        public String time_zone { get; set; }
        public string region_code { get; set; }
    }

    public class ResourceSchedulerGroup
    {
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public ResourceSettings resource_settings { get; set; }

        public string scheduler_unique_id { get; set; }
        public String scheduler_name { get; set; }
        public String start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// GetSchedulerResourceGroupItem never sets these two, so they stay null on groups it
        /// builds; only the local times are copied.
        /// </summary>
        public String scheduled_start_time { get; set; } // time in account time zone offset format
        public String scheduled_end_time { get; set; } // time in account time zone offset format
        public String scheduled_start_time_local { get; set; } // time in device time zone
        public String scheduled_end_time_local { get; set; } // time in device time zone

        /// <summary>
        /// groupname and schedulertime are derived from the other fields by
        /// SchedulerMappingElements after the group is filled.
        /// </summary>
        public string groupname { get; set; }
        public string schedulertime { get; set; }
        public SchedulerSettings scheduler_settings { get; set; }
        /// <summary>
        /// Position in the built list, counting from 1 across all resources.
        /// </summary>
        public Int32 index { get; set; }
    }
}
