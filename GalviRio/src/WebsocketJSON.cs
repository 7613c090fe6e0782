/*
 * Declares the data shapes for JSON messages: websocket payloads that carry host lists and
 * per-host settings, and web-server replies that wrap a status, a numeric code and a typed message
 * object. The classes hold no logic, except IPSubnet. IPSubnet parses an address/prefix string
 * once and then tests whether given addresses fall inside that network by comparing their leading
 * bits.
 */
using System;
using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// These are six independent flags, and nothing here keeps them mutually exclusive, so more
    /// than one may be true at once.
    /// </summary>
    public class UserType
    {
        public bool SuperAdmin { get; set; }
        public bool SubAdmin { get; set; }
        public bool SubUser { get; set; }
        public bool User { get; set; }
        public bool GroupUser { get; set; }
        public bool FreeSubUser { get; set; }
    }


    /// <summary>
    /// Every property is a string, including times, status values and the numbered flags, so any
    /// parsing into numbers, booleans or dates is left to the code that reads them.
    /// </summary>
    public class WebsocketHostDetail
    {
        public string host_register_time { get; set; }
        public string group_info { get; set; }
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
        public string host_type{ get; set; }
        public string viewer_session_close_time { get; set; }
        public string reconnect_flag { get; set; }
        public string wol { get; set; }
        public string host_os_version { get; set; }
        public string remotedata_status { get; set; }
        public string block { get; set; }
        public string flag12 { get; set; }
        public string flag11 { get; set; }
        public string host_ip { get; set; }
        public string flag14 { get; set; }
        public string comments { get; set; }
        public string flag13 { get; set; }
        public string viewer_ip { get; set; }
        public string flag10 { get; set; }
        public string host_os { get; set; }
        public string machine_id { get; set; }
        public string host_status { get; set; }
        public string version { get; set; }
        public string proxy { get; set; }
        public string flag15 { get; set; }
        public string host_name { get; set; }
        public string viewer_username { get; set; }
        public string username{ get; set; }
    }

    public class WebsocketJson
    {
        /// <summary>
        /// This is a list because one message can carry details for many hosts. It stays null when
        /// it is not set.
        /// </summary>
        public List<WebsocketHostDetail> host_details { get; set; }
        public string type { get; set; }
        public string requested_user { get; set; }
        public string woldata { get; set; }
        public string new_broker_server { get; set; }
        public string isenabled { get; set; }
        public string sys_auth { get; set; }
        public string file_transfer { get; set; }
        public string blank_host_screen { get; set; }
        public string block_remote_input { get; set; }
        public string remote_reboot { get; set; }
        public string sso_flag { get; set; }
        public string is_admin { get; set; }
        public string op { get; set; }
        public string account_type { get; set; }
        public string ack { get; set; }
        public string hostdesc { get; set; }
        public string hostip { get; set; }        
        public string msg { get; set; }
    }

     public class Flag12Class
    {
        public string bhs { get; set; }//blankHostScreen
        public string ls { get; set; }//lockScreen
        public string bri { get; set; }//block remote input
        public string rs { get; set; }//remoteshutdown
        public string ft { get; set; }//file transfer
    }    

    #region FetchWebServerJSON

    public class WhiteListedIPMessage
    {
        public List<string> whitelisted_ipaddress { get; set; }
    }

    /// <summary>
    /// This envelope shape is shared with ValidateBackupCloudID and Flag7Result: a status text, a
    /// numeric code and a nested message object.
    /// </summary>
    public class WhiteListedIPRoot
    {
        public string status { get; set; }
        public int code { get; set; }
        public WhiteListedIPMessage message { get; set; }
    }

    /// <summary>
    /// Keeps the network address as raw bytes (4 for IPv4, 16 for IPv6) together with the prefix
    /// length, and answers Contains by comparing bits.
    /// </summary>
    public class IPSubnet
    {
        private readonly byte[] _address;
        private readonly int _prefixLength;

        public IPSubnet(string value)
        {
            // Check the supplied CIDR notation
            if (value == null) throw new ArgumentNullException("value");
            // The value must be an address followed by exactly one slash and a prefix. A bare
            // address, or a string with two slashes, throws ArgumentException.
            string[] parts = value.Split('/');
            if (parts.Length != 2) throw new ArgumentException("Invalid CIDR notation.", "value");

            _address = System.Net.IPAddress.Parse(parts[0]).GetAddressBytes();
            // A malformed address makes IPAddress.Parse throw FormatException, and a non-numeric
            // prefix makes ToInt32 throw FormatException.
            _prefixLength = Convert.ToInt32(parts[1], 10);
        }

        public bool Contains(string address)
        {
            return Contains(System.Net.IPAddress.Parse(address).GetAddressBytes());
        }

        public bool Contains(byte[] address)
        {
            if (address == null) throw new ArgumentNullException("address");

            // The address and subnet mask are different length
            if (address.Length != _address.Length)
                return false;

            // With prefix 20, the loop compares bytes 0 and 1 whole (bits goes 20, 12, 4) and
            // leaves 4 bits for the partial check below.
            int index = 0;
            int bits = _prefixLength;

            // Compare full bytes if needed
            for (; bits >= 8; bits -= 8)
            {
                if (address[index] != _address[index])
                    return false;

                index++;
            }

            // Compare any remaining bits
            if (bits > 0)
            {
                // For 4 leftover bits, 255 >> 4 is 15, and its inverse cast to a byte is 240
                // (11110000). So only the top 4 bits of the next byte are compared.
                int mask = (byte)~(255 >> bits);

                if ((address[index] & mask) != (_address[index] & mask))
                    return false;
            }

            // A prefix of 0 skips both checks, so any address of the same length matches.
            return true;
        }
    }

    /// <summary>
    /// Unlike the websocket shapes, most settings here are real booleans; only type and comp_pref
    /// stay strings.
    /// </summary>
    public class UpdateUserSettings
    {
        public bool is_admin { get; set; }
        public bool delete_computer { get; set; }
        public bool sso_flag { get; set; }
        public bool allow_deploy { get; set; }
        public bool computer_settings { get; set; }
        public string type { get; set; }
        public bool status_2FA { get; set; }
        public string comp_pref { get; set; }
    }

    public class BackupCloudIDValidationMessage
    {
        public string os { get; set; }
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string desc { get; set; }
        public int status { get; set; }
    }

    public class ValidateBackupCloudID
    {
        public string status { get; set; }
        public int code { get; set; }
        public BackupCloudIDValidationMessage message { get; set; }
    }

    public class Flag7ResultMessage
    {
        public string message { get; set; }
    }

    public class Flag7Result
    {
        public string status { get; set; }
        public int code { get; set; }
        public Flag7ResultMessage message { get; set; }
    }

    public class UPDATEIDRIVE360DETAILS
    {
        public string type { get; set; }
        public bool is_backup_plan_activated { get; set; }
        public bool is_backup_user_registered { get; set; }
    }

    #endregion FetchWebServerJSON
}
