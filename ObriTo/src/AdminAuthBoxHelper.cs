/*
 * Carries a nullable dialog result, user topic, machine ID, connection ID, host IP and a
 * frmOtherApp flag as public fields, with no logic of its own.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Net.Security;
using System.Web;
using System.Web.Script.Serialization;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;


namespace ObriTo
{
    public class AdminAuthBoxHelper
    {
        public Nullable<bool> authDialogResult;
        public string UserTopic;
        public string MachineID;
        public string ConnectionID;
        public string HostIP;
        public bool frmOtherApp;
    }
}
