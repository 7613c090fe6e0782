/*
 * Copies property values between objects by name through reflection, and declares plain data
 * classes for user details, single sign-on details and a rename request. CopyProperties walks the
 * destination's public properties and, for each one, reads the source property of the same name.
 * The data classes hold only auto-properties; the two reply classes wrap their details in a
 * message property next to status and code.
 */
using ObriTo;
using System;
using System.Linq;
using System.Reflection;

    public static class CopyExtention
    {
        /// <summary>
        /// A property that is missing on the source, read-only on the destination or of a
        /// mismatched type throws inside the loop. Each failure is logged and skipped, so the
        /// remaining properties are still copied. Example: copying a UserDetails into a
        /// UserSSODetails copies nothing, because no property names match, and logs three errors.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {
            // A null source or destination is a silent no-op.
            if (source == null || destination == null) return;

            foreach (PropertyInfo item in destination.GetType().GetProperties())
            {
                try
                {
                    PropertyInfo destItem = source.GetType().GetProperty(item.Name);
                    item.SetValue(destination, destItem.GetValue(source, null), null);
                }
                catch (Exception e1)
                {
                    RPCSuiteLog.WriteLogFile("Error in copying props ");
                }
            }
        }
    }

#region UserDetails

public class UserDetailsJson
{
    public string status { get; set; }
    public int code { get; set; }
    public UserDetails message { get; set; }
}

public class UserDetails
{
    public string firstname { get; set; }
    public string ecomFlag { get; set; }
    public string emailid { get; set; }
    public string userType { get; set; }
    public string account_status { get; set; }
    public string subscription_type { get; set; }
    public string paid_subscription { get; set; }
    public string plan_desc { get; set; }
    public string trialDaysLeft { get; set; }
    public string broker_server { get; set; }
    public string lastname { get; set; }
}
#endregion

public class UserSSODetailsJson
{
    public string status { get; set; }
    public int code { get; set; }
    public UserSSODetails message { get; set; }
}

public class UserSSODetails
{
    public string email { get; set; }
    public string ssoToken { get; set; }
    public string from { get; set; }
}

public class RenameClass
{
    public string viewer_pt { get; set; }
    public string from_machine_id { get; set; }
    public string hostdesc { get; set; }
    public string from_username { get; set; }
    public string type { get; set; }
    public string newname { get; set; }

}
