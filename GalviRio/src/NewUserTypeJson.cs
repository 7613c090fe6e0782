/*
 * Data-only classes built as status/code/message envelopes: NewUserTypeJson wraps
 * NewUserTypeMessageJson, which nests user_type_infoJson, userComputerSettingsJson and
 * GalviRio.UpdateUserSettings; BackupDeployementJson wraps BackupDeployementMessageJson with a
 * list of BackupErrors; CountryClass wraps CountryMessage. No member has logic, so string members
 * without an initializer stay null until assigned.
 */
using System.Collections.Generic;

namespace ObriTo
{
    public class NewUserTypeJson
    {
        public string status { get; set; }
        /// <summary>
        /// code is a string here, whereas BackupDeployementJson and CountryClass hold it as int.
        /// </summary>
        public string code { get; set; }
        public NewUserTypeMessageJson message { get; set; }
        /// <summary>
        /// errors is one string here but a List&lt;BackupErrors&gt; in BackupDeployementJson.
        /// </summary>
        public string errors { get; set; }

    }

    public class BackupDeployementJson
    {
        public string status { get; set; }
        public int code { get; set; }
        /// <summary>
        /// errorsCount is stored on its own; nothing here keeps it equal to errors.Count.
        /// </summary>
        public int errorsCount { get; set; }
        public BackupDeployementMessageJson message { get; set; }
        public List<BackupErrors> errors { get; set; }
    }

    public class CountryMessage
    {
        /// <summary>
        /// Typed object, so any value, including null, is kept without conversion; the same holds
        /// for username, user_lang and userRequest.
        /// </summary>
        public object userId { get; set; }
        public object username { get; set; }
        public string ipaddress { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string country { get; set; }
        public string zipcode { get; set; }
        public string country_short { get; set; }
        public string os { get; set; }
        public string browser { get; set; }
        public string timeZone { get; set; }
        public object user_lang { get; set; }
        public object userRequest { get; set; }
        public string isp { get; set; }
    }

    public class CountryClass
    {
        public string status { get; set; } = string.Empty;
        public int code { get; set; }
        public CountryMessage message { get; set; }
    }

    public class BackupErrors
    {
        public string description { get; set; } = string.Empty;
    }

    public class BackupDeployementMessageJson
    {
        public bool isBackupPlanEnabled { get; set; }
        public string deployment_token { get; set; } = string.Empty;
    }

    public class NewUserTypeMessageJson
    {
        public string user_type_info { get; set; } = string.Empty;
        /// <summary>
        /// Two members cover user type info, the string user_type_info and this object; no code
        /// here links them.
        /// </summary>
        public user_type_infoJson user_type_info1 { get; set; }
        public GalviRio.UpdateUserSettings userPreferences { get; set; }
        /// <summary>
        /// The two backup flags are strings here, while UPDATEIDRIVE360DETAILS holds them as bool.
        /// </summary>
        public string is_backup_plan_activated { get; set; } = string.Empty;
        public string is_backup_user_registered { get; set; } = string.Empty;
        public userComputerSettingsJson userComputerSettings { get; set; }
        /// <summary>
        /// Each list entry is its own string-to-string map; the list is null unless assigned.
        /// </summary>
        public List<Dictionary<string, string>> backup_dcflags_available { get; set; }
        public string parent_pt { get; set; }
    }

    public class userComputerSettingsJson
    {
        public string concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; }
        public string sys_auth { get; set; }
        public string remote_reboot { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string file_transfer { get; set; }
        public string in_session_indicator { get; set; }
        public string remote_sound { get; set; }
    }

    public class user_type_infoJson
    {
        /// <summary>
        /// Every member defaults to string.Empty, unlike userComputerSettingsJson, whose members
        /// start null.
        /// </summary>
        public string ecomFlag { get; set; } = string.Empty;
        public string topic { get; set; } = string.Empty;
        public string last_name { get; set; } = string.Empty;
        public string account_status { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
        public string paid_subscription { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string broker_server { get; set; } = string.Empty;
        public string plan_name { get; set; } = string.Empty;
        public string parent_user_creation_date { get; set; } = string.Empty;
    }
}
