/*
 * Flat property bag for a resource message: op and type strings, the resource's id, name and
 * description, and its access, pooling and logout flags with their minute timeouts.
 */
namespace GalviRio
{
    public class ResourceCUD
    {
        /// <summary>
        /// No validation here; op and type accept any string, and unset ints default to 0 and bools
        /// to false.
        /// </summary>
        public string op { get; set; }
        public string type { get; set; }
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public bool connection_pool { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public bool schedule_connection_pool { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool exclusive_access { get; set; }
        public string resource_description { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
    }
}
