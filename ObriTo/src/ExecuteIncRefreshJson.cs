/*
 * ExecuteIncRefreshJsonData carries a type, the requesting user and a list of host records. Each
 * ExecuteIncRefreshJson stores the raw strings it is given and adds computed getters on top:
 * group_info, host_name, ihost_os, MachineType and iversion. Conversion failures in these getters
 * are caught, written to RPCSuiteLog, and a default value is returned instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ObriTo
{
    public class ExecuteIncRefreshJsonData
    {
        /// <summary>
        /// Null unless assigned; no default list is created.
        /// </summary>
        public List<ExecuteIncRefreshJson> host_details { get; set; }

        public string type { get; set; }
        public string requested_user { get; set; }
    }
    public class ExecuteIncRefreshJson
    {
        public string host_register_time { get; set; }
        /// <summary>
        /// Reads give "-1" when the stored value is null or empty, so callers never see an empty
        /// group; setting "" and then reading returns "-1".
        /// </summary>
        public string group_info
        {
            get
            {
                if (string.IsNullOrEmpty(_group_info))
                    return "-1";
                return _group_info;
            }
            set
            {
                _group_info = value;
            }
        }
        /// <summary>
        /// Flags are kept as raw strings; within this class only flag5 is read, by host_name.
        /// </summary>
        public string flag12 { get; set; }
        public string flag10 { get; set; }
        public string flag9 { get; set; }
        public string flag8 { get; set; }
        public string flag7 { get; set; }
        public string flag6 { get; set; }
        public string flag5 { get; set; }
        public string flag4 { get; set; }
        public string flag3 { get; set; }
        public string flag2 { get; set; }
        public string flag1 { get; set; }
        public string viewer_last_session_time { get; set; }
        public string host_type { get; set; }
        public string viewer_session_close_time { get; set; }
        public string reconnect_flag { get; set; }
        public string wol { get; set; }
        public string host_os_version { get; set; }
        public string remotedata_status { get; set; }
        public string block { get; set; }
        public string host_ip { get; set; }
        private string _group_info = string.Empty;
        private string _host_name = string.Empty;
        public string comments { get; set; }
        public string viewer_ip { get; set; }
        /// <summary>
        /// The stored value is returned as-is unless flag5 is "1" and host_status is not "2". In
        /// that case it is passed through Utilities.ConvertFromBase64 with "0" on each read. The
        /// setter never decodes.
        /// </summary>
        public string host_name
        {
            get
            {
                if (flag5 == "1" && host_status != "2")
                {
                    return Utilities.ConvertFromBase64(_host_name, "0");
                }
                return _host_name;
            }
            set
            {
                _host_name = value;
            }
        }

        public string host_os { get; set; }
        /// <summary>
        /// A trimmed host_os of "2", "3", "4" or "6" maps to the same number, and any other text
        /// gives 1. For example, " 4 " gives 4 and "5" gives 1. A null host_os throws inside the
        /// try, is logged, and also yields 1.
        /// </summary>
        public int ihost_os
        {
            get
            {
                int value_host_os = 1;
                try
                {
                    if (host_os.Trim() == "2")
                    {
                        value_host_os = 2;
                    }
                    else if (host_os.Trim() == "3")
                    {
                        value_host_os = 3;
                    }
                    else if (host_os.Trim() == "4")
                    {
                        value_host_os = 4;
                    }
                    else if (host_os.Trim() == "6")
                    {
                        value_host_os = 6;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ PopulateAndDisplayHostList_host_os: " + ex.StackTrace);
                }
                return value_host_os;
            }
        }

        /// <summary>
        /// Maps trimmed host_os "2" to 1, "4" to 3 and "6" to 5; everything else, including "3" and
        /// a null host_os, gives 0.
        /// </summary>
        public int MachineType
        {
            get
            {
                int value_host_os = 0;
                try
                {
                    if (host_os.Trim() == "2")
                    {
                        value_host_os = 1;
                    }
                    else if (host_os.Trim() == "4")
                    {
                        value_host_os = 3;
                    }
                    else if (host_os.Trim() == "6")
                    {
                        value_host_os = 5;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ PopulateAndDisplayHostList_host_os: " + ex.StackTrace);
                }
                return value_host_os;
            }
        }
        public string machine_id { get; set; }
        public string host_status { get; set; }
        public string version { get; set; }

        /// <summary>
        /// Dots are removed before parsing, so "1.2.3" gives 123. Null or empty gives 0, and
        /// non-numeric or out-of-range text is logged and also gives 0.
        /// </summary>
        public int iversion
        {
            get
            {
                int value_version = 0;

                try
                {
                    if (!string.IsNullOrEmpty(version))
                        value_version = Convert.ToInt32(version.Replace(".", ""));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Couldnot convert version: " + ex.Message);
                }

                return value_version;
            }
        }
        public string proxy { get; set; }
        public string viewer_username { get; set; }
        public string username { get; set; }
    }
}
