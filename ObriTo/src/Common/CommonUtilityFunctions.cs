/*
 * Static helpers for a WPF desktop client: modal message boxes shown over a dimmed parent window,
 * a date check and a version lookup driven by RPCSettings.ini and an HTTP endpoint, a per-user XML
 * store of host descriptions with their encrypted keys or Windows credentials, and broker
 * WebSocket connections that are retried until connected. Every host-description method reads the
 * current user name from RPCSettings.ini and encodes it into the name of the XML element that
 * holds that user's entries. Most of them serialize on _lockObject. AddToHostDescriptionXML and
 * DeleteHostDesc rebuild a list of pipe-separated entries and pass it to WriteHostDescriptionsXML,
 * which removes the matching host node and adds it back in its new form. ReadHostDescriptionsXML
 * turns stored nodes into a name-to-secret dictionary, and sends nodes lacking IsEnabled="1" back
 * through AddToHostDescriptionXML so they are stored again in encrypted form.
 */
#region Using Directives
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using ObriTo.Common;
using WebSocketClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
#endregion

namespace ObriTo.Common
{
    /// <summary>
    /// Holds only static members and carries no instance state, so callers use every helper through
    /// the type name, and the static fields below are shared process-wide.
    /// </summary>
    public class CommonUtilityFunctions
    {
        // RPCMessageBox display types (the int displayType of ShowMsgBox): 1 OK, 3 Yes/No.
        public const int OkError = 1;
        public const int YesNoQuestion = 3;
        /// <summary>
        /// Named aliases for the same display-type numbers, 1 and 3, grouped under a nested type
        /// for callers that prefer that spelling.
        /// </summary>
        public static class DialogBoxType
        {
            public const int Information = 1;
            public const int YesNo = 3;
        }
        /// <summary>
        /// Icon code for the message box; Info uses the same value, 1, as an information display
        /// type.
        /// </summary>
        public enum MessageBoxIcon { Info = 1 }

        #region Ini File
        /// <summary>
        /// None of the methods in this class lock on this object. Because it is public, static and
        /// readonly, every caller in the process that locks on it shares one instance.
        /// </summary>
        public static readonly Object _lockObjectForRPCFileReadAndWrite = new Object();        
        #endregion

        /// <summary>
        /// Set when the about dialog is created below. While it is non-null, later calls do not
        /// build a second dialog; they focus and bring forward the existing one.
        /// </summary>
        public static RPCMessageBox AboutBox = null;
        /// <summary>
        /// Serializes loading and saving of the host description XML files across the readers and
        /// writers below. A C# lock is re-entrant on the same thread, so ReadHostDescriptionsXML
        /// can call AddToHostDescriptionXML, which takes this lock again, without blocking itself.
        /// </summary>
        public static readonly Object _lockObject = new Object();
        /// <summary>
        /// No method in this class locks on this object; it is public and static, so it is one
        /// shared instance.
        /// </summary>
        public static readonly Object _incrementalLock = new Object();
        /// <summary>
        /// Single-instance guard for ShowMsgBox. It is non-null only while a box from that method
        /// is on screen, and it is cleared after ShowDialog returns or when showing the box throws.
        /// </summary>
        public static RPCMessageBox msgBox = null;
        #region MsgBox In-Place Refresh
        /// <summary>
        /// Shows one modal box at a time and returns its dialog result. If a box from this method
        /// is already open, the call returns false at once and shows nothing. A parent, when given,
        /// becomes the owner and is dimmed to 0.3 opacity until the box closes. A minimized parent
        /// still becomes the owner, but the box is centered on the screen instead of on the owner.
        /// Errors are logged and yield false.
        /// </summary>
        public static bool ShowMsgBox(Window parent, String displayString, int displayType = 1, string header = "", int AlwaysONAccess = 0, bool suppressMessage = false, bool refresh = false)
        {
            bool returnValue = false;
            try
            {
                // A call made while a box is still open skips this whole block and falls through
                // to return false, so prompts are dropped rather than stacked.
                if(msgBox == null)
                {
                    msgBox = new RPCMessageBox(displayString, displayType, header, "", AlwaysONAccess,parent, suppressMessage, refresh);
                    if (parent == null)
                    {
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        if (parent.WindowState == WindowState.Minimized)
                        {
                            msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;                            
                            // WPF refuses to make a window the owner if that window has never been
                            // shown, and setting Owner then throws. The failure is logged and the
                            // box still opens, just without an owner.
                            try
                            {
                                msgBox.Owner = parent;
                                parent.Opacity = 0.3;                                
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ Set parent [" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            try
                            {
                                msgBox.Owner = parent;
                                parent.Opacity = 0.3;                                
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E1 @ Set parent [" + ex.ToString() + "]");
                            }
                        }
                    }
                    // Topmost keeps the box above other windows, and hiding it from the taskbar
                    // leaves the parent as the only taskbar entry.
                    msgBox.Topmost = true;
                    msgBox.ShowInTaskbar = false;
                    // ShowDialog blocks the calling thread until the box closes; the value read
                    // here is the box's DialogResult.
                    returnValue = msgBox.ShowDialog().Value;
                    // The guard is cleared before the opacity restore, so a failure in the restore
                    // cannot leave msgBox set and block every later call.
                    msgBox = null;
                    // The restore has its own try, so an error here is logged without losing the
                    // dialog result already captured in returnValue.
                    try
                    {
                        if(parent != null)
                        {
                            parent.Opacity = 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E2 @ Set parent [" + ex.ToString() + "]");
                    }
                }
                
            }
            catch(Exception ex)
            {
                // If showing the box throws, the parent's opacity is restored and the msgBox
                // guard is cleared here, so later calls can show a box again.
                msgBox = null;
                if (parent != null)
                {
                    parent.Opacity = 1;
                }
                // Only the final result is affected here: the method still returns false, and the
                // caller sees no exception.
                RPCSuiteLog.WriteLogFile("Exception while showing ShowMsgBox [" + ex.ToString() + "]");
            }
            return returnValue;
        }

        /// <summary>
        /// The same as ShowMsgBox, with an extra note and no single-instance guard. The parent is
        /// cast to RemotePCSuit, so a parent window of another type makes the cast throw. No
        /// exception is caught here.
        /// </summary>
        public static bool ShowMsgBoxWithNote(Window parent, String displayString, String note, int displayType = 1, string header = "", int AlwaysONAccess = 0, bool suppressMessage = false, bool refresh = false)
        {
            RPCMessageBox About = new RPCMessageBox((RemotePCSuit)parent, displayString, note, displayType, header, AlwaysONAccess, suppressMessage, refresh);
            // A null parent passes the cast above as null, so the window is simply centered on the
            // screen with no owner and nothing is dimmed.
            if (parent == null)
            {
                About.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                // As in ShowMsgBox, a minimized parent still owns the box, but the box is centered
                // on the screen rather than on its owner.
                About.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                About.Owner = parent;
                parent.Opacity = 0.3;                
            }
            else
            {
                About.Owner = parent;
                About.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.3;                
            }
            About.ShowInTaskbar = false;

            // Blocks until the box closes. The parent's opacity is set back to 1 only after this
            // call returns.
            var returnValue = About.ShowDialog().Value;
            if(parent != null)
            {
                
                parent.Opacity = 1;
            }
            return returnValue;
        }
        #endregion
        /// <summary>
        /// Shows the box built by the one-argument constructor with 1, using the same ownership,
        /// centering and dimming rules as ShowMsgBoxWithNote, and returns its dialog result. There
        /// is no single-instance guard, and no exception is caught here.
        /// </summary>
        public static bool UpgradeForMaxHostReached(Window parent)
        {
            RPCMessageBox About = new RPCMessageBox(1);
            if (parent == null)
            {
                About.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                About.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                About.Owner = parent;
                parent.Opacity = 0.3;                
            }
            else
            {
                About.Owner = parent;
                About.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.3;                
            }
            About.ShowInTaskbar = false;

            var returnValue = About.ShowDialog().Value;
            if(parent != null)
            {
                parent.Opacity = 1;                
            }
            return returnValue;
        }
        /// <summary>
        /// Shows the about box, built by the one-argument constructor with 2, as a single instance
        /// kept in AboutBox. While it is up, the parent is dimmed to 0.7 and has IsHitTestVisible
        /// set to false, so the parent takes no mouse input. Both settings are put back after
        /// ShowDialog returns. Exceptions are logged, and opacity is reset in the catch.
        /// </summary>
        public static bool AboutCalvaBex(Window parent)
        {
            bool returnValue = false;
            try
            {
                // A non-null AboutBox sends the call to the else branch, which focuses the
                // existing window instead of creating a new one.
                if (AboutBox == null)
                {
                    RPCSuiteLog.WriteLogFile("AboutBox is going to show");
                    AboutBox = new RPCMessageBox(2);

                    if (parent == null)
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (parent.WindowState == WindowState.Minimized)
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;                        
                        if (parent != null)
                        {
                            AboutBox.Owner = parent;
                            parent.Opacity = 0.7;
                            // Turning off hit testing adds to what the modal dialog already does:
                            // clicks on the dimmed parent are ignored even if input reaches it.
                            parent.IsHitTestVisible = false;
                        }
                    }
                    else
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (parent != null)
                        {
                            AboutBox.Owner = parent;
                            parent.Opacity = 0.7;
                            parent.IsHitTestVisible = false; AboutBox.Focus();
                        }
                    }
                    AboutBox.ShowInTaskbar = false;
                    AboutBox.Topmost = true;
                    // The dialog result is not read; this call is used only to block until the
                    // about box closes.
                    AboutBox.ShowDialog();
                    if (parent != null)
                    {
                        parent.Opacity = 1;
                        parent.IsHitTestVisible = true;
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("AboutBox is already displayed");
                    // Focus and BringIntoView act on the box that is already open, so a repeated
                    // request brings it forward instead of opening a duplicate.
                    AboutBox.Focus();
                    AboutBox.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                if (parent != null)
                {
                    parent.Opacity = 1;
                }
                RPCSuiteLog.WriteLogFile("Exception @ AboutCalvaBex [" + ex.ToString() + "]");
            }
            return returnValue;
        }

        #region date time for opening desktop icon

        /// <summary>
        /// Reads the date from ini.
        /// </summary>
        /// <param name="selectedPrevoiusDate">The selected previoust date.</param>
        /// <returns></returns>
        public static bool ReadDateFromIni(out string selectedPrevoiusDate)
        {
            bool noToCheckForUpdate = false;
            selectedPrevoiusDate = string.Empty;
            IniFile ini = new IniFile("RPCSettings.ini");
            // The stored value has the form date_days: a date that DateTime.TryParse accepts, an
            // underscore, then a whole number of days to add to that date.
            string readValue = ini.Read("UpdateDate", "DesktopIconClick");
            if (!string.IsNullOrEmpty(readValue))
            {
                string[] splitValue = readValue.Split('_');
                DateTime tempDt;
                if (DateTime.TryParse(splitValue[0], out tempDt))
                {
                    // The day count is added to the stored date to give the day when checking
                    // becomes due. For example, a date stored ten days ago with a count of 7 gives
                    // a due day three days in the past.
                    DateTime newDt = tempDt.AddDays(Convert.ToInt32(splitValue[1]));
                    string newDtString = newDt.ToString("yyyyMMdd");
                    string currentDtString = DateTime.Now.ToString("yyyyMMdd");
                    // The dates are compared as yyyyMMdd integers. This works because the format
                    // is fixed-width with the year first, so numeric order equals calendar order.
                    // When the due day is today or earlier, the method returns true. In the
                    // example above, the due day is three days ago, so the result is true.
                    if (Convert.ToInt32(newDtString) == Convert.ToInt32(currentDtString) || Convert.ToInt32(newDtString) < Convert.ToInt32(currentDtString))
                    {
                        //No need to check
                        noToCheckForUpdate = true;
                    }
                    // The out value is the day count from the stored setting, not the date. It
                    // stays empty when the setting is missing or its date does not parse.
                    selectedPrevoiusDate = splitValue[1];
                }
            }
            return noToCheckForUpdate;
        }
        #endregion

        #region Version Check
        /// <summary>
        /// Downloads the text at url and returns the value that follows versionNumber=, or an empty
        /// string if the request fails or the key is absent. The body is not parsed as JSON. It is
        /// treated as brace-wrapped key=value pairs separated by commas. For example, "{a=1,
        /// versionNumber=2.3.4}" loses its braces, splits into "a=1" and " versionNumber=2.3.4",
        /// and the text after the last '=' gives "2.3.4".
        /// </summary>
        public static string GetRPCVersion(string url)
        {
            RPCSuiteLog.WriteLogFile("Version check start");
            string version = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The timeout is 12000 ms, or 12 seconds. When it expires, GetResponse throws a
                // WebException, which the catch below logs, and the method returns the empty
                // version.
                request.Timeout = 12000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream receivestream = response.GetResponseStream();
                // The body is always decoded as UTF-8, whatever charset the response headers
                // declare.
                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readstream = new StreamReader(receivestream, encode);
                String result = readstream.ReadToEnd();
                RPCSuiteLog.WriteLogFile("version from web: " + result);
                var tempString = result.Trim().TrimStart('{').TrimEnd('}').Split(',');
                string rpcVersion = string.Empty;
                foreach (string item in tempString)
                {
                    // IndexOf matches the key anywhere inside a pair, and the first pair that
                    // contains it wins; the loop stops there.
                    if (item.IndexOf("versionNumber=") > -1)
                    {
                        rpcVersion = item;
                        break;
                    }
                }
                version = "";
                if (!string.IsNullOrEmpty(rpcVersion.Trim()))
                {
                    // Because LastIndexOf is used, a value that itself contains '=' is cut down to
                    // the text after its final '='.
                    int lastIndex = rpcVersion.LastIndexOf("=");
                    if (lastIndex > -1)
                    {
                        version = rpcVersion.Substring(lastIndex + 1);

                    }
                }

                response.Close();
                readstream.Close();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The method returns the empty version, so
                // callers cannot tell a network failure from a missing key.
                RPCSuiteLog.WriteLogFile("Exception in - GetRPCVersion --- " + ex.Message);
            }
            return version;
        }
        #endregion

        #region Host Description
        /// <summary>
        /// Adds or replaces the current user's stored entry for HostDes. A non-empty Password wins:
        /// it goes through Utilities.ConvertToBase64ForPK, is encrypted, and becomes name|key.
        /// Failing that, a Windows user and password that are both non-empty are each encrypted
        /// separately. With neither, an entry with empty secrets is written. The list built here
        /// goes to WriteHostDescriptionsXML, and that method acts on the list entry whose name
        /// matches HostDes.
        /// </summary>
        public static void AddToHostDescriptionXML(String HostDes, String Password, String WinUser, String WinPass)
        {
            try
            {
            string OldHostDes = String.Empty;
            OldHostDes = HostDes;

            bool ischangedDueToUnsupportedChar = false;
            lock (_lockObject)
            {
                IniFile _IniFile = new IniFile("RPCSettings.ini");
                List<string> HostDescriptions = new List<string>();
                // The loop exists only to retry after a corrupt file is deleted. The continue
                // below re-enters the loop with the file gone, so the else branch builds the entry
                // from scratch. Every other path breaks out of the loop or returns.
                while(true)
                {
                    try
                    {
                        //Read the HostDescriptions XML doc
                        XmlDocument xmlDoc = new XmlDocument();
                        if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                        {
                            XmlNodeList RPCNodeList = null;
                            try
                            {
                                // Load throws on malformed XML. The catch below then deletes the
                                // file rather than trying to repair it.
                                xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                                RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ AddHostDescriptions @ C : " + ex.ToString());

                                try
                                {
                                    // Deleting the file that failed to parse throws away the
                                    // stored entries of every user. The retry then takes the
                                    // no-file branch, and the writer creates a fresh file that
                                    // holds only this host.
                                    File.Delete(App.dataPath + "HostDescriptions.xml");
                                    continue;
                                }
                                catch (Exception ex2)
                                {
                                    RPCSuiteLog.WriteLogFile("E @ AddHostDescriptions File Delete : " + ex2.ToString());
                                    // If the unreadable file cannot be removed, the method gives
                                    // up without writing anything.
                                    return;
                                }
                            }
                           

                            if (RPCNodeList == null)
                            {
                                RPCSuiteLog.WriteLogFile("AddHostDescriptions File is Empty");
                                return;
                            }
                            string hostdescription = String.Empty;
                            string hostkey = String.Empty;
                            string hostwinuser = String.Empty;
                            string hostwinpass = String.Empty;
                            XmlNode ParentNode = RPCNodeList[0];

                            //Get encoded username
                            string Username = _IniFile.Read("Username", "DesktopIconClick");
                            string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username));
                            // The user's element name comes from the UTF-8 bytes of the user name,
                            // Base64-encoded and then passed through XmlConvert.EncodeName, which
                            // escapes characters that XML names do not allow, such as '+', '/',
                            // '=' and a leading digit. For the user name "ab", Base64 gives
                            // "YWI=", and EncodeName turns '=' into _x003D_, giving "YWI_x003D_".
                            // Each method below derives the same name the same way.
                            encUsername = XmlConvert.EncodeName(encUsername);

                            //Read all child nodes matching encoded Username
                            XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                            bool hostdescexist = false;
                            if (ChildNode != null && ChildNode.HasChildNodes)
                            {
                                foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                                {
                                    // Nodes with fewer than two attributes are left out of the
                                    // collected list.
                                    if (SubChildNode.Attributes.Count >= 2)
                                    {
                                        string temp1 = string.Empty;
                                        // The match is exact and case-sensitive on the trimmed
                                        // texts. The other methods here also compare names this
                                        // way, except WriteHostDescriptionsXML, which ignores case
                                        // when it picks the list entry.
                                        if (HostDes.Trim() == SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                        {
                                            // Add New or Updated Description
                                            if (!string.IsNullOrEmpty(Password))
                                            {
                                                string encrPass = RPCRegitryAPIs.AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref ischangedDueToUnsupportedChar));
                                                // A two-part entry, name and encrypted key, is
                                                // written by WriteHostDescriptionsXML as Hostname,
                                                // Hostkey and IsEnabled: three attributes, the form
                                                // the readers decrypt as a key.
                                                temp1 = HostDes.Trim() + "|" + encrPass;
                                            }
                                            else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                            {
                                                String psusername1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                                String pspassword1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                                // The empty middle field gives four parts, so the
                                                // writer adds Hostname, an empty Hostkey,
                                                // Hostwinuser, Hostwinpass and IsEnabled. That node
                                                // has five attributes, which the readers'
                                                // four-or-more branch treats as credentials.
                                                temp1 = HostDes.Trim() + "|" + "" + "|" + psusername1 + "|" + pspassword1;
                                            }
                                            else
                                            {
                                                string key = String.Empty;
                                                // The result is "name|" with an empty key. Splitting
                                                // it gives two parts, so the node is written with an
                                                // empty Hostkey, which the readers skip because the
                                                // key is empty.
                                                temp1 = HostDes.Trim() + "|" + key;
                                            }
                                            hostdescexist = true;
                                        }
                                        // Rest Encrypted Passcode, WinUser credentials
                                        else if (SubChildNode.Attributes.Count == 3
                                            && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            // The stored ciphertext of other hosts is copied as it
                                            // is; nothing is decrypted or encrypted again.
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        else if (SubChildNode.Attributes.Count > 3
                                            && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                            || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                        {
                                            // Credential nodes are collected without their
                                            // Hostkey, so these entries have three parts.
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                        if (!string.IsNullOrEmpty(temp1))
                                            HostDescriptions.Add(temp1);
                                    }
                                }
                            }
                            // No node matched the name, so the new entry is appended at the end.
                            // The writer therefore finds it even though it is the last entry in
                            // the list.
                            if (!hostdescexist)
                            {
                                if (!string.IsNullOrEmpty(Password))
                                {
                                    string encrPass = RPCRegitryAPIs.AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref ischangedDueToUnsupportedChar));
                                    HostDescriptions.Add(HostDes.Trim() + "|" + encrPass);
                                }
                                else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                {
                                    String psusername1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                    String pspassword1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                    // Three parts, name|user|pass, are written as Hostname,
                                    // Hostwinuser, Hostwinpass and IsEnabled. That is four
                                    // attributes, which is again the readers' credential form.
                                    HostDescriptions.Add(HostDes.Trim() + "|" + psusername1 + "|" + pspassword1);
                                }
                                else
                                {
                                    string psusername1 = String.Empty;
                                    string pspassword1 = String.Empty;
                                    // "name||" splits into three parts with both credential fields
                                    // empty. By contrast, the replacement case above writes
                                    // "name|", which splits into two parts. The stored node has a
                                    // different shape in each case.
                                    HostDescriptions.Add(HostDes.Trim() + "|" + psusername1 + "|" + pspassword1);
                                }
                            }

                        }
                        else
                        {
                            // With no file yet, the list holds only the new entry. The writer then
                            // creates the file with the root element and the user's element before
                            // adding the host.
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string encrPass = RPCRegitryAPIs.AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref ischangedDueToUnsupportedChar));
                                HostDescriptions.Add(HostDes.Trim() + "|" + encrPass);
                            }
                            else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                            {
                                String psusername1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                String pspassword1 = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                HostDescriptions.Add(HostDes.Trim() + "|" + psusername1 + "|" + pspassword1);
                            }
                            else
                            {
                                string psusername1 = String.Empty;
                                string pspassword1 = "";
                                HostDescriptions.Add(HostDes.Trim() + "|" + psusername1 + "|" + pspassword1);
                            }
                        }
                        // The list is complete, so the loop ends and the write below runs once.
                        break;
                    }
                    catch (Exception ex1)
                    {
                        // Any other failure is logged and the method returns without writing,
                        // so a partially collected list is never saved.
                        RPCSuiteLog.WriteLogFile("E @ AddHostDescriptions : " + ex1.ToString());
                        return;
                    }                    
                }
                try
                {
                    // OldHostDes is the caller's HostDes exactly as given. The writer uses it to
                    // pick the list entry whose first field matches, ignoring case, and it runs
                    // while this method still holds _lockObject.
                    WriteHostDescriptionsXML(HostDescriptions, "modifyUser", OldHostDes);
                }
                catch (Exception ex)
                {

                }
            }
            }
            catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AddToHDXL [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns true when the current user has at least one stored host with usable secrets: a
        /// three-attribute node with a non-empty Hostkey, or a larger node with a non-empty
        /// Hostwinuser or Hostwinpass. When HostDes is given, only the host with that exact trimmed
        /// name counts. Nodes written with empty secrets never count. A file that fails to load is
        /// deleted, and false is returned.
        /// </summary>
        public static bool CheckHostDescXML(string HostDes = "")
        {
            bool hostdesc = false;
            lock (_lockObject)
            {
                IniFile _IniFile = new IniFile("RPCSettings.ini");
                List<string> HostDescriptions = new List<string>();
                try
                {
                    string userName = string.Empty;

                    //Read the HostDescriptions XML doc
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        XmlNodeList RPCNodeList = null;
                        try
                        {
                            xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                            RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ HostDescriptions @ C : " + ex.ToString());
                            try
                            {
                                File.Delete(App.dataPath + "HostDescriptions.xml");
                                // Once the unreadable file is gone, there are no hosts to report,
                                // so false is returned whether or not the delete succeeds.
                                return false;
                            }
                            catch (Exception ex2)
                            {
                                RPCSuiteLog.WriteLogFile("E @ HostDescriptions File Delete : " + ex2.ToString());
                                return false;
                            }
                        }

                        if (RPCNodeList == null)
                        {
                            RPCSuiteLog.WriteLogFile("HostDescriptions File is Empty");
                            return false;
                        }

                        string hostdescription = String.Empty;
                        string hostkey = String.Empty;
                        string hostwinuser = String.Empty;
                        string hostwinpass = String.Empty;
                        XmlNode ParentNode = RPCNodeList[0];

                        //Get encoded username
                        userName = _IniFile.Read("Username", "DesktopIconClick");
                        string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                        encUsername = XmlConvert.EncodeName(encUsername);

                        //Read all child nodes matching encoded Username
                        XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                            {
                                if (SubChildNode.Attributes.Count >= 2)
                                {                                    
                                        // The else-if below tests the opposite condition, so each
                                        // node is checked by exactly one of the two branches. The
                                        // loop does not stop at the first hit, but the result is
                                        // the same.
                                        if (!string.IsNullOrEmpty(HostDes))
                                        {
                                            if (HostDes.Trim() == SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                            {
                                                // Attribute counts include IsEnabled, so three means
                                                // Hostname, Hostkey and IsEnabled: the stored-key
                                                // form.
                                                if (SubChildNode.Attributes.Count == 3
                                                    && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                                {
                                                    hostdesc=true;                                                    
                                                }
                                                else if (SubChildNode.Attributes.Count > 3
                                                      && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                                      || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                                {
                                                    hostdesc = true;
                                                }
                                            }
                                        }
                                        else if (string.IsNullOrEmpty(HostDes))
                                        {
                                            if (SubChildNode.Attributes.Count == 3
                                                    && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                hostdesc = true;
                                            }
                                            else if (SubChildNode.Attributes.Count > 3
                                                  && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                                  || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                            {
                                                hostdesc = true;
                                            }
                                        }
                                   
                                }
                            }
                        }                        
                    }                    
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while cheking for host: " + ex.ToString());
                    // On any error, the result found up to that node is returned, so hosts after
                    // the failing node are not considered.
                    return hostdesc;
                }
            }

            return hostdesc;
        }

        /// <summary>
        /// Write Host Description To Xml (Old Code - Eliminated)
        /// </summary>
        /// <param name="hDList"></param>
        public static void WriteHostDescriptionsXMLOld(List<String> hDList)
        {
            string searchDir = App.dataPath + @"\HostDescriptions.xml";
            IniFile _IniFile = new IniFile("RPCSettings.ini");
            string userName = _IniFile.Read("Username", "DesktopIconClick");
            string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
            encUsername = XmlConvert.EncodeName(encUsername);            
            try
            {
                XmlTextWriter writer = new XmlTextWriter(searchDir, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("CalvaBex");
                writer.WriteStartElement(encUsername);

                foreach (string hd in hDList)
                {
                    string hostdesc = string.Empty;
                    string[] temp = hd.Split('|');
                    writer.WriteStartElement("HostDesc");
                    // The three part-count checks are independent. An entry with one part, or with
                    // more than four, gets only the IsEnabled attribute.
                    if (temp.Length == 4)
                    {
                        writer.WriteAttributeString("Hostname", temp[0]);
                        writer.WriteAttributeString("Hostkey", temp[1]);
                        writer.WriteAttributeString("Hostwinuser", temp[2]);
                        writer.WriteAttributeString("Hostwinpass", temp[3]);
                    }
                    if (temp.Length == 3)
                    {
                        writer.WriteAttributeString("Hostname", temp[0]);
                        writer.WriteAttributeString("Hostwinuser", temp[1]);
                        writer.WriteAttributeString("Hostwinpass", temp[2]);
                    }
                    if (temp.Length == 2)
                    {
                        writer.WriteAttributeString("Hostname", temp[0]);
                        writer.WriteAttributeString("Hostkey", temp[1]);
                    }
                    writer.WriteAttributeString("IsEnabled", "1");
                    writer.WriteEndElement();
                }
                if (hDList.Count == 0)
                {
                    writer.WriteStartElement("NoHosts");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Write Host Description To Xml
        /// </summary>
        /// <param name="hDList">List with description as well as Secure Values</param>
        /// <param name="modifyValue">Is it Add User or Modify User</param>
        /// <param name="hostDesc" >Host Description</param>
        public static void WriteHostDescriptionsXML(List<String> hDList, String modifyValue, String hostDesc, bool deleteentty=false)
        {
            string searchDir = App.dataPath + "HostDescriptions.xml";

            //Get encoded username
            IniFile _IniFile = new IniFile("RPCSettings.ini");
            string userName = _IniFile.Read("Username", "DesktopIconClick");
            string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
            encUsername = XmlConvert.EncodeName(encUsername);

            string[] temp = null;
            string hostdescription = String.Empty;
            string hostkey = String.Empty;
            int count = 0;

            //Call only for modifying user
            if (modifyValue == "modifyUser")
            {
                foreach (var item in hDList)
                {
                    temp = item.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.ToLower())
                    {
                        break;
                    }
                }
                // The number of parts decides which attribute set the switch below adds.
                count = temp.Length;
            }
            //Read the HostDescriptions XML doc
            XmlDocument xmlDoc = new XmlDocument();

            //Create nodes if not exist
            try
            {
                // When the file is missing, a skeleton with the root element and an empty element
                // for this user is saved first, so the XDocument load below finds a file.
                if (!File.Exists(searchDir))
                {
                    XmlElement rootNode;
                    XmlElement parentNode;
                    rootNode = xmlDoc.CreateElement(string.Empty, "CalvaBex", string.Empty);
                    xmlDoc.AppendChild(rootNode);
                    parentNode = xmlDoc.CreateElement(string.Empty, encUsername, string.Empty);
                    rootNode.AppendChild(parentNode);
                    xmlDoc.Save(searchDir);
                }
                else
                {
                    xmlDoc.Load(searchDir);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ writehostdesc: " + ex.ToString());
            }

            //Save the Description
            try
            {
                XmlNode RPCNode = xmlDoc.DocumentElement;

                XDocument xdoc;
                // The XmlDocument serves only as a check on the root element. All edits go through
                // a fresh XDocument loaded from the saved file.
                if (xmlDoc.SelectNodes(RPCNode.Name.ToString()) != null)
                {
                    xdoc = XDocument.Load(searchDir);
                    XElement elements = xdoc.Descendants("CalvaBex").Descendants(encUsername).FirstOrDefault();

                    if (elements != null)
                    {
                        //delete user and continue if modifyUser is deleteUser
                        if (modifyValue == "deleteUser")
                        {
                            elements.Remove();
                            xdoc.Save(searchDir);
                            return;
                        }

                        //delete user's host description if modifyUser is modifyUser
                        XElement ele = xdoc.Descendants("CalvaBex").Descendants(encUsername).Descendants("HostDesc")
                            .Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();
                        if (ele != null)
                        {
                            ele.Remove();
                            // The removal is saved at once, so it stays in the file even if adding
                            // the replacement fails later.
                            xdoc.Save(searchDir);
                        }
                    }
                    //If user exist add below child elements
                    if (elements != null)
                    {
                        try
                        {
                            // When deleteentty is true, the switch is skipped and the removal
                            // above is the only change to the file.
                            if (deleteentty == false)
                            {
                                //This should be added
                                switch (count)
                                {
                                    case 4:
                                        //Encrypted Host Password 
                                        xdoc.Descendants("CalvaBex").Descendants(encUsername).FirstOrDefault().Add(new XElement("HostDesc",
                                            new XAttribute("Hostname", temp[0]),
                                            new XAttribute("Hostkey", temp[1]),
                                            new XAttribute("Hostwinuser", temp[2]),
                                            new XAttribute("Hostwinpass", temp[3]),
                                            new XAttribute("IsEnabled", "1")));
                                        xdoc.Save(searchDir);
                                        break;
                                    case 3:
                                        //Encrypted WinUser&pass
                                        xdoc.Descendants("CalvaBex").Descendants(encUsername).FirstOrDefault().Add(new XElement("HostDesc",
                                            new XAttribute("Hostname", temp[0]),
                                            new XAttribute("Hostwinuser", temp[1]),
                                            new XAttribute("Hostwinpass", temp[2]),
                                            new XAttribute("IsEnabled", "1")));
                                        xdoc.Save(searchDir);
                                        break;
                                    case 2:
                                        //Only  Encrypted Key
                                        xdoc.Descendants("CalvaBex").Descendants(encUsername).FirstOrDefault().Add(new XElement("HostDesc",
                                            new XAttribute("Hostname", temp[0]),
                                            new XAttribute("Hostkey", temp[1]),
                                            new XAttribute("IsEnabled", "1")));
                                        xdoc.Save(searchDir);
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Inner exception @ WriteHost if:" + ex.ToString());
                        }
                    }
                    else//add both user and child elements
                    {
                        try
                        {
                            switch (count)
                            {
                                case 4:
                                    //Encrypted Host Password 
                                    xdoc.Descendants("CalvaBex").FirstOrDefault().Add(
                                                            new XElement(encUsername,
                                                            new XElement("HostDesc",
                                                                new XAttribute("Hostname", temp[0]),
                                                                new XAttribute("Hostkey", temp[1]),
                                                                new XAttribute("Hostwinuser", temp[2]),
                                                                new XAttribute("Hostwinpass", temp[3]),
                                                                new XAttribute("IsEnabled", "1"))));
                                    xdoc.Save(searchDir);

                                    break;
                                case 3:
                                    //Encrypted WinUser&pass
                                    xdoc.Descendants("CalvaBex").FirstOrDefault().Add(
                                                            new XElement(encUsername,
                                                            new XElement("HostDesc",
                                                                new XAttribute("Hostname", temp[0]),
                                                                new XAttribute("Hostwinuser", temp[1]),
                                                                new XAttribute("Hostwinpass", temp[2]),
                                                                new XAttribute("IsEnabled", "1"))));
                                    xdoc.Save(searchDir);
                                    break;
                                case 2:
                                    //Only  Encrypted Key
                                    xdoc.Descendants("CalvaBex").FirstOrDefault().Add(
                                                            new XElement(encUsername,
                                                            new XElement("HostDesc",
                                                                new XAttribute("Hostname", temp[0]),
                                                                new XAttribute("Hostkey", temp[1]),
                                                                new XAttribute("IsEnabled", "1"))));
                                    xdoc.Save(searchDir);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Inner exception @ WriteHost else:" + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>   
        /// Read Host Description from Xml (Ignores To read from old file)
        /// </summary>
        /// <returns>Return dicitonary containing Description and Secured Details</returns>
        public static void ReadHostDescriptionsXML(out Dictionary<String, String> HostDic)
        {
            lock (_lockObject)
            {
                IniFile _IniFile = new IniFile("RPCSettings.ini");                
                // The dictionary is created before the file is touched, so the out value is an
                // empty dictionary, never null, after every early return or error.
                HostDic = new Dictionary<String, String>();
                string userName = _IniFile.Read("Username", "DesktopIconClick");
                string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                encUsername = XmlConvert.EncodeName(encUsername);                
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        XmlNodeList RPCNodeList = null;
                        try
                        {
                            xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                            RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ ReadHostDescriptions @ C : " + ex.ToString());
                            try
                            {
                                // The unreadable file is deleted, and the method returns whether
                                // or not the delete works, leaving HostDic empty.
                                File.Delete(App.dataPath + "HostDescriptions.xml");
                            }
                            catch (Exception ex2)
                            {
                                RPCSuiteLog.WriteLogFile("E @ ReadHostDescriptions File Delete : " + ex2.ToString());
                            }
                            return;
                        }                        
                        if (RPCNodeList == null)
                        {
                            RPCSuiteLog.WriteLogFile("ReadHostDescriptions File is Empty");
                            return;
                        }

                        string hostdescription = string.Empty;
                        string hostkey = string.Empty;
                        string hostwinuser = string.Empty;
                        string hostwinpass = string.Empty;
                        string IsEnabled = string.Empty;

                        XmlNode ParentNode = RPCNodeList[0];

                        //Read all child nodes matching encoded Username
                        XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                            {
                                if (SubChildNode.Attributes.Count >= 2)
                                {
                                    hostdescription = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    hostkey = string.Empty;
                                    hostwinuser = string.Empty;
                                    hostwinpass = string.Empty;
                                    IsEnabled = string.Empty;
                                    if (SubChildNode.Attributes.GetNamedItem("IsEnabled") != null)
                                        IsEnabled = SubChildNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
                                    // A node whose IsEnabled is missing or "0" holds its secrets
                                    // only Base64-encoded. Such a node is decoded here and then
                                    // handed to AddToHostDescriptionXML, which stores it again
                                    // encrypted with IsEnabled="1".
                                    if (string.IsNullOrEmpty(IsEnabled) || IsEnabled == "0")
                                    {   //Read Hostkey, when only host description & host key is there - encrypted password
                                        // In this branch the node has no IsEnabled attribute, so a
                                        // count of two means Hostname and Hostkey. The key is
                                        // passed through Utilities.ConvertFromBase64, then
                                        // Base64-decoded, then read as UTF-8 text.
                                        if (SubChildNode.Attributes.Count == 2)
                                        {
                                            hostkey = SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            if (!string.IsNullOrEmpty(hostkey))
                                            {
                                                byte[] decbyt = Convert.FromBase64String(Utilities.ConvertFromBase64(hostkey, "0"));
                                                hostkey = Encoding.UTF8.GetString(decbyt);
                                                HostDic.Add(hostdescription, hostkey);
                                            }
                                        }
                                        //Read Hostkey, when only host description & hostuser and hostpass is there - encrypted ps user and ps pass
                                        else if (SubChildNode.Attributes.Count == 3)
                                        {
                                            // Credentials share the dictionary with keys, keyed by
                                            // the host name plus a suffix. For host PC1, the keys
                                            // are PC1OSUser and PC1OSPass.
                                            string psusername = hostdescription + "OSUser";
                                            string pspassword = hostdescription + "OSPass";
                                            if (SubChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                                hostwinuser = SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            byte[] decbyt = Convert.FromBase64String(hostwinuser);
                                            hostwinuser = Encoding.UTF8.GetString(decbyt);
                                            // Dictionary.Add throws on a key it already has. The
                                            // outer catch logs that, and the scan stops, keeping
                                            // only the entries read so far.
                                            HostDic.Add(psusername, hostwinuser);
                                            if (SubChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                                hostwinpass = SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            byte[] decbyt1 = Convert.FromBase64String(hostwinpass);
                                            hostwinpass = Encoding.UTF8.GetString(decbyt1);
                                            HostDic.Add(pspassword, hostwinpass);
                                        }
                                        //migrate to new encoding and storage tech.
                                        AddToHostDescriptionXML(hostdescription, hostkey, hostwinuser, hostwinpass);
                                    }
                                    else if (IsEnabled == "1")
                                    {   //Read Hostkey, when only host description & host key is there - only encrypted password
                                        // Here IsEnabled is present, so three means Hostname,
                                        // Hostkey and IsEnabled. The key is AES-decrypted first
                                        // and then passed through Utilities.ConvertFromBase64, the
                                        // reverse order of the ConvertToBase64ForPK-then-encrypt
                                        // steps used when it was stored.
                                        if (SubChildNode.Attributes.Count == 3)
                                        {
                                            //Read host key
                                            hostkey = SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            if (!string.IsNullOrEmpty(hostkey))
                                            {
                                                string psPassword = Utilities.ConvertFromBase64(RPCRegitryAPIs.AesHostKeyDecrypt(hostkey), "0");
                                                HostDic.Add(hostdescription, psPassword);
                                            }
                                        }
                                        //Read Hostkey, when only host description & hostuser and hostpass is there - encrypted ps user and ps pass
                                        else if (SubChildNode.Attributes.Count >= 4)
                                        {
                                            string psusername = hostdescription + "OSUser";
                                            string pspassword = hostdescription + "OSPass";

                                            //Read ps username
                                            if (SubChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                                hostwinuser = SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            string psWinuser = RPCRegitryAPIs.AesHostKeyDecrypt(hostwinuser);
                                            HostDic.Add(psusername, psWinuser);

                                            //Read password
                                            if (SubChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                                hostwinpass = SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            var psPassword = RPCRegitryAPIs.AesHostKeyDecrypt(hostwinpass);
                                            HostDic.Add(pspassword, psPassword);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ ReadHostDescriptionsXML: " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// For every stored host of the current user that has a machine ID in ObjList, decodes the
        /// key or the credentials by the same attribute-count rules as ReadHostDescriptionsXML. The
        /// result goes into a session-settings object sent to
        /// PerformanceCodecJson.Instance.UpdateJsonSettingAuthenticationWithoutRememberMe. Nothing
        /// is migrated here, and an unreadable file is not deleted; errors are logged with their
        /// message only.
        /// </summary>
        public static void ReadHostDescriptionsXMLForPerformanceJson(List<HostDescMacID> ObjList)
        {
            try
            {
                lock (_lockObject)
                {
                    IniFile _IniFile = new IniFile("RPCSettings.ini");
                    string userName = _IniFile.Read("Username", "DesktopIconClick");
                    string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                    encUsername = XmlConvert.EncodeName(encUsername);
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                        {
                            xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                            XmlNodeList RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");

                            string Hostdescription = string.Empty;
                            string hostkey = string.Empty;
                            string winuser = string.Empty;
                            string winpass = string.Empty;
                            string IsEnabled = string.Empty;
                            string encrPass = string.Empty;

                            XmlNode ParentNode = RPCNodeList[0];

                            //Read all child nodes matching encoded Username
                            XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                            if (ChildNode != null && ChildNode.HasChildNodes)
                            {
                                foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                                {
                                    // A fresh settings object and authentication object are made
                                    // for each node, so values never carry over between hosts
                                    // through these objects.
                                    var objsessionsegnode = new GalviRio.PerformanceViewerSessionSettingsDetails();
                                    var objauthnode = new GalviRio.PerformanceViewerAuthenticationDetails();
                                    objsessionsegnode.authentication = objauthnode;
                                    string machineid = "";
                                    if (SubChildNode.Attributes.Count >= 2)
                                    {
                                        Hostdescription = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        // The host name is looked up in ObjList by exact match,
                                        // and the first hit supplies the machine ID.
                                        var obj = ObjList.Where(x => x.HostDesc == Hostdescription).FirstOrDefault();
                                        if (obj != null)
                                        {
                                            machineid = obj.MachinceID;
                                        }

                                        // Hosts with no machine ID in ObjList are skipped
                                        // entirely, and nothing is sent for them.
                                        if (!string.IsNullOrEmpty(machineid))
                                        {
                                            objsessionsegnode.machineID = machineid;
                                            IsEnabled = string.Empty;
                                            if (SubChildNode.Attributes.GetNamedItem("IsEnabled") != null)
                                                IsEnabled = SubChildNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
                                            if (string.IsNullOrEmpty(IsEnabled) || IsEnabled == "0")
                                            {
                                                //Read Hostkey, when only host description & host key is there - encrypted password
                                                if (SubChildNode.Attributes.Count == 2)
                                                {
                                                    hostkey = SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                                    if (!string.IsNullOrEmpty(hostkey))
                                                    {
                                                        byte[] decbyt = Convert.FromBase64String(Utilities.ConvertFromBase64(hostkey, "0"));
                                                        hostkey = Encoding.UTF8.GetString(decbyt);
                                                    }
                                                    // In this older form the personal key is set even
                                                    // when the stored key is empty, so an empty key is
                                                    // sent.
                                                    objsessionsegnode.authentication.personalKey = hostkey;
                                                }
                                                //Read Hostkey, when only host description & hostuser and hostpass is there - encrypted ps user and ps pass
                                                else if (SubChildNode.Attributes.Count == 3)
                                                {
                                                    string psusername = Hostdescription + "OSUser";
                                                    string pspassword = Hostdescription + "OSPass";

                                                    //Read ps username
                                                    if (SubChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                                        winuser = SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                                    byte[] decbyt = Convert.FromBase64String(winuser);
                                                    winuser = Encoding.UTF8.GetString(decbyt);

                                                    if (SubChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                                        winpass = SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                                    byte[] decbyt1 = Convert.FromBase64String(winpass);
                                                    winpass = Encoding.UTF8.GetString(decbyt1);

                                                    objsessionsegnode.authentication.userName = winuser;
                                                    objsessionsegnode.authentication.password = winpass;
                                                }
                                            }
                                            else if (IsEnabled == "1")
                                            {   
                                                //Read Hostkey, when only host description & host key is there - only encrypted password
                                                if (SubChildNode.Attributes.Count == 3)
                                                {
                                                    //Read host key
                                                    hostkey = SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                                    if (!string.IsNullOrEmpty(hostkey))
                                                    {
                                                        // For IsEnabled="1" the key is AES-decrypted and
                                                        // then passed through Utilities.ConvertFromBase64,
                                                        // as in ReadHostDescriptionsXML.
                                                        hostkey = Utilities.ConvertFromBase64(RPCRegitryAPIs.AesHostKeyDecrypt(hostkey), "0");
                                                    }
                                                    objsessionsegnode.authentication.personalKey = hostkey;
                                                }
                                                //Read Hostkey, when only host description & hostuser and hostpass is there - encrypted ps user and ps pass
                                                else if (SubChildNode.Attributes.Count >= 4)
                                                {
                                                    string psusername = Hostdescription + "OSUser";
                                                    string pspassword = Hostdescription + "OSPass";

                                                    //Read ps username
                                                    if (SubChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                                        winuser = SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                                    var psWinuser = RPCRegitryAPIs.AesHostKeyDecrypt(winuser);

                                                    //Read password
                                                    if (SubChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                                        winpass = SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                                    var psPassword = RPCRegitryAPIs.AesHostKeyDecrypt(winpass);

                                                    objsessionsegnode.authentication.userName = psWinuser;
                                                    objsessionsegnode.authentication.password = psPassword;
                                                }
                                            }
                                            // The update is sent for every host that has a machine
                                            // ID, even when no branch above matched. In that case
                                            // the authentication fields keep their defaults.
                                            PerformanceCodecJson.Instance.UpdateJsonSettingAuthenticationWithoutRememberMe(objsessionsegnode);
                                            // The log records only whether the personal key is
                                            // empty, together with the machine ID, not the key
                                            // itself.
                                            RPCSuiteLog.WriteLogFile("Session Settings 1 -> " + string.IsNullOrEmpty(objsessionsegnode.authentication.personalKey) + ", ID: " + objsessionsegnode.machineID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string exceptionlog = "[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXMLForPerformanceJson:  " + ex.Message.ToString() + " ]";
                        RPCSuiteLog.WriteLogFile(exceptionlog);

                    }
                }
            }
            catch (Exception ex)
            {
                
                string exceptionlog = "[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXMLForPerformanceJson:  " + ex.Message.ToString() + " ]";
                RPCSuiteLog.WriteLogFile(exceptionlog);
            }
        }

        /// <summary>
        /// Reads the current user's nodes from HostDescRM.xml into a map from Hostname to
        /// RememberKey, without decoding the key. HostDic is created before the lock, so it is
        /// empty rather than null after any failure. A repeated Hostname makes Add throw, which is
        /// logged, and the entries added before it remain.
        /// </summary>
        public static void ReadHostDescRMXML(out Dictionary<String, String> HostDic)
        {
            HostDic = new Dictionary<String, String>();        
            try
            {
                lock (_lockObject)
                {
                    IniFile _IniFile = new IniFile("RPCSettings.ini");
                    string userName = _IniFile.Read("Username", "DesktopIconClick");
                    string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                    encUsername = XmlConvert.EncodeName(encUsername);
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        if (File.Exists(App.dataPath + "HostDescRM.xml"))
                        {
                            xmlDoc.Load(App.dataPath + "HostDescRM.xml");
                            XmlNodeList RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");

                            string hostdescription = string.Empty;
                            string hostkey = string.Empty;

                            XmlNode ParentNode = RPCNodeList[0];

                            //Read all child nodes matching encoded Username
                            XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                            if (ChildNode != null && ChildNode.HasChildNodes)
                            {
                                foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                                {
                                    if (SubChildNode.Attributes.Count >= 2)
                                    {
                                        hostdescription = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        hostkey = SubChildNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                        HostDic.Add(hostdescription, hostkey);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string exceptionlog = "[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + ex.Message.ToString() + " ]";
                        RPCSuiteLog.WriteLogFile(exceptionlog);
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionlog = "[ Exception Outer ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + ex.Message.ToString() + " ]";
                RPCSuiteLog.WriteLogFile(exceptionlog);
            }
        }

        /// <summary>
        /// Lists the host names stored for the current user in HostDescRM.xml, in file order,
        /// keeping duplicates. The settings read and the File.Exists check happen before
        /// _lockObject is taken; the lock covers only the load and the scan.
        /// </summary>
        public static void GetHostDescRMXML(out List<string> HostDics)
        {
            HostDics = new List<string>();
            try
            {
                IniFile _IniFile = new IniFile("RPCSettings.ini");
                string userName = _IniFile.Read("Username", "DesktopIconClick");
                string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                encUsername = XmlConvert.EncodeName(encUsername);
                XmlDocument xmlDoc = new XmlDocument();
                if (File.Exists(App.dataPath + "HostDescRM.xml"))
                {                    
                    try
                    {
                        lock (_lockObject)
                        {
                            xmlDoc.Load(App.dataPath + "HostDescRM.xml");
                            XmlNodeList RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");

                            string hostdescription = string.Empty;
                            XmlNode ParentNode = RPCNodeList[0];

                            //Read all child nodes matching encoded Username
                            XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                            if (ChildNode != null && ChildNode.HasChildNodes)
                            {
                                foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                                {
                                    if (SubChildNode.Attributes.Count >= 2)
                                    {
                                        hostdescription = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        HostDics.Add(hostdescription);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ GetHostDescRMXML 1:  " + ex.Message.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetHostDescRMXML 2:  " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Pairs a host name with the machine ID that GetMachinceId found for it. Both
        /// ForPerformanceJson readers look up entries here by exact HostDesc.
        /// </summary>
        public class HostDescMacID
        {
            public string HostDesc { get; set; }
            public string MachinceID { get; set; }
        }

        /// <summary>
        /// For each name in HostDics, finds the first host in PerfCompleteHostList whose
        /// RemotedataStatus is "1" or "2" and whose MachineName equals the name exactly. Names with
        /// no such host are left out. The result follows the order of HostDics, and a name repeated
        /// there appears twice.
        /// </summary>
        public static List<HostDescMacID> GetMachinceId(List<GroupListDataModel> PerfCompleteHostList, List<string> HostDics)
        {
            List<HostDescMacID> ObjList = new List<HostDescMacID>();
            try
            {

                foreach (var hostdesc in HostDics)
                {
                    // The status filter is run again and copied into a new list for every name, so
                    // n names against m hosts cost about n·m comparisons.
                    var obj = PerfCompleteHostList.Where(x => x.RemotedataStatus == "1" || x.RemotedataStatus == "2").ToList().Where(eachhost1 => eachhost1.MachineName == hostdesc).FirstOrDefault();
                    var obj1 = new HostDescMacID();
                    if (obj != null)
                    {
                        obj1.MachinceID = obj.MachineID;
                        // HostDesc is taken from the matched host's MachineName, which equals the
                        // searched name because the match is exact.
                        obj1.HostDesc = obj.MachineName;
                        ObjList.Add(obj1);
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetMachinceId: " + ex.Message.ToString());
            }
            return ObjList;
        }

        /// <summary>
        /// Sends each stored RememberKey of the current user to PerformanceCodecJson through
        /// UpdateJsonSettingAuthenticationRemember, addressed by the machine ID matched in ObjList.
        /// Hosts without a match are skipped. The key is sent as stored, without decoding.
        /// </summary>
        public static void ReadHostDescRMXMLForPerformanceJson(List<HostDescMacID> ObjList)
        {
            try
            {
                lock (_lockObject)
                {
                    IniFile _IniFile = new IniFile("RPCSettings.ini");
                    string userName = _IniFile.Read("Username", "DesktopIconClick");
                    string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                    encUsername = XmlConvert.EncodeName(encUsername);
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        if (File.Exists(App.dataPath + "HostDescRM.xml"))
                        {
                            xmlDoc.Load(App.dataPath + "HostDescRM.xml");
                            XmlNodeList RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");

                            string Hostdescription = string.Empty;
                            string remmberkey = string.Empty;

                            XmlNode ParentNode = RPCNodeList[0];

                            //Read all child nodes matching encoded Username
                            XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                            if (ChildNode != null && ChildNode.HasChildNodes)
                            {
                                foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                                {
                                    if (SubChildNode.Attributes.Count >= 2)
                                    {
                                        Hostdescription = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        remmberkey = SubChildNode.Attributes.GetNamedItem("RememberKey").Value.Trim();

                                        string machineid = "";
                                        var obj = ObjList.Where(x => x.HostDesc == Hostdescription).FirstOrDefault();
                                        if (obj != null)
                                        {
                                            machineid = obj.MachinceID;
                                            PerformanceCodecJson.Instance.UpdateJsonSettingAuthenticationRemember(machineid, remmberkey);
                                        }


                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string exceptionlog = "[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescRMXMLForPerformanceJson:  " + ex.Message.ToString() + " ]";
                        RPCSuiteLog.WriteLogFile(exceptionlog);
                    }
                } 
            }
            catch (Exception ex)
            {
                string exceptionlog = "[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescRMXMLForPerformanceJson:  " + ex.Message.ToString() + " ]";
                RPCSuiteLog.WriteLogFile(exceptionlog);
            }
        }

        /// <summary>
        /// Delete User Details by description from Xml
        /// </summary>
        /// <param name="HostDes">Description</param>
        public static void DeleteHostDesc(String HostDes, string PKAWL)
        {
            lock (_lockObject)
            {
                String OldHostDes = String.Empty;
                OldHostDes = HostDes;

                IniFile _IniFile = new IniFile("RPCSettings.ini");
                List<string> HostDescriptions = new List<string>();
                bool removeEntry = false;
                try
                {
                    //Read the HostDescriptions XML doc
                    XmlDocument xmlDoc = new XmlDocument();
                    // A missing file leaves the list empty, and the write step below is then
                    // skipped.
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        // A load failure goes to the empty catch below. The list stays empty, so
                        // nothing is written.
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList RPCNodeList = xmlDoc.SelectNodes("/CalvaBex");

                        // PKAWL picks what to clear. "APC" clears a stored key and "AWL" clears
                        // stored Windows credentials. An empty value clears whatever the host has,
                        // but only when the host has a node with at least two attributes. Any
                        // other value clears nothing.
                        string pkawlFlag = PKAWL;
                        string hostdescription = String.Empty;
                        string hostkey = String.Empty;
                        string hostwinuser = String.Empty;
                        string hostwinpass = String.Empty;
                        bool IsDesremoved = false;

                        XmlNode ParentNode = RPCNodeList[0];

                        //Get encoded username
                        string Username = _IniFile.Read("Username", "DesktopIconClick");
                        string encUsername = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username));
                        encUsername = XmlConvert.EncodeName(encUsername);

                        //Read all child nodes matching encoded Username
                        XmlNode ChildNode = ParentNode.SelectSingleNode(encUsername);
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode SubChildNode in ChildNode.ChildNodes)
                            {
                                if (SubChildNode.Attributes.Count >= 2)
                                {
                                    // The flag is reset for each node, so only the outcome for the
                                    // matching host feeds removeEntry.
                                    IsDesremoved=false;
                                    string temp1 = string.Empty;
                                    if (HostDes.Trim() == SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (SubChildNode.Attributes.Count == 3
                                                    && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()) && pkawlFlag == "APC")
                                        {
                                            IsDesremoved = true;
                                            // "name|" becomes a two-part entry, but with
                                            // deleteentty set the writer only removes the node and
                                            // does not add it back.
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                    + "|" + String.Empty;
                                        }
                                        else if (SubChildNode.Attributes.Count > 3
                                                    && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                                        || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                        {
                                            if (pkawlFlag == "AWL")
                                            {
                                                IsDesremoved = true;
                                                temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                    + "|" + String.Empty //Hostkey not exist hence empty string is used here to keep 3 parts
                                                    + "|" + String.Empty;
                                            }
                                        }
                                        // An empty flag overrides both branches above, so the host
                                        // is marked for removal whatever kind of secret it holds.
                                        if (string.IsNullOrEmpty (pkawlFlag))
                                        {
                                            IsDesremoved = true;
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                    + "|" + String.Empty;
                                        }

                                        // removeEntry takes the outcome of the last node whose
                                        // name matched. With one node per host, that is the host's
                                        // own outcome.
                                        removeEntry = IsDesremoved;
                                        // If the flag did not apply to this host's kind of entry,
                                        // its current stored values are rebuilt unchanged. For
                                        // example, a key node with PKAWL "AWL" yields "PC1|key",
                                        // and the writer removes that node and adds it back as it
                                        // was.
                                        if (IsDesremoved==false)
                                        {
                                            // Rest Encrypted Passcode, WinUser credentials
                                            if (SubChildNode.Attributes.Count == 3
                                                && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                    + "|" + SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            else if (SubChildNode.Attributes.Count > 3
                                                    && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                                        || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                            {
                                                temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                    + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()
                                                    + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                        }
                                    }
                                    else//This should be added
                                    {
                                        if (SubChildNode.Attributes.Count == 3
                                                && !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        else if (SubChildNode.Attributes.Count > 3 
                                                && (!string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())
                                                || !string.IsNullOrEmpty(SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                        {
                                            temp1 = SubChildNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()
                                                + "|" + SubChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }                                    
                                    if (!string.IsNullOrEmpty(temp1))
                                        HostDescriptions.Add(temp1);
                                }
                            }
                        }                        
                    }
                    
                }
                catch (Exception ex)
                {

                }
                try
                {
                    // When the entry was cleared, deleteentty is true and the writer removes the
                    // host's node and adds nothing.
                    // An empty list skips the write altogether, so the node stays.
                    if (HostDescriptions != null && HostDescriptions.Count > 0)
                        WriteHostDescriptionsXML(HostDescriptions, "modifyUser", OldHostDes,removeEntry);
                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion

        #region Web Socket
        /// <summary>
        /// Builds a broker WebSocket URL from settings and retries until the client reports that it
        /// is connected. Each attempt reads the ini again and drops the previous client. A failed
        /// attempt waits 500 ms. After 21 failed attempts, the last client is returned without
        /// being connected: 20 waits, about 10 seconds of sleeping plus connect time. The caller
        /// gets a client either way and can tell the outcome from isConnected.
        /// </summary>
        public static RPCWebSocketClient CreateTempWebSocket(string type)
        {
            var _IniFile = new IniFile("RPCSettings.ini");
            RPCWebSocketClient webSocket = null;
            RPCSuiteLog.WriteLogFile("WebSocket Reatrted for manual Refresh");
            string URLString = string.Empty;
            int mainCounter = 0;
            while (true)
            {
                string username = _IniFile.Read("Username", "DesktopIconClick");
                // The access token is stored in the AT section under a key equal to the user name,
                // next to a separate ViewerAT value.
                string token = _IniFile.Read(username, "AT");
                string atoken = _IniFile.Read("ViewerAT", "AT");
                string broker = _IniFile.Read("WB", "Broker");
                // When no broker is configured, the connection goes to a fixed default broker
                // host.
                if (string.IsNullOrEmpty(broker))
                {
                    broker = "broker1.service.example";
                }
                // type is appended right after the machine_id value, so it has to begin with its
                // own '&' separator to form a further query parameter. The username slot carries
                // the per-user token, the token slot carries ViewerAT, and machine_id comes from
                // General Settings.
                URLString = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}" + type, broker, token, atoken, _IniFile.Read("ID", "General Settings").Trim());

                // The client from the previous attempt is closed if it is connected and then
                // dropped, so at most one client from this loop is alive at a time.
                if (webSocket != null)
                {
                    if (webSocket.isConnected)
                    {
                        webSocket.CloseConnection();
                    }
                    webSocket = null;
                }
                String username1 = "";
                String password1 = "";
                String proxyusername1 = "";
                String proxypassword1 = "";
                string proxyUrl = string.Empty;
                String ptype = _IniFile.Read("proxytype", "Proxy Settings");
                if (ptype == "1" || ptype == "2")
                {
                    username1 = _IniFile.Read("proxyip", "Proxy Settings");
                    password1 = _IniFile.Read("proxyport", "Proxy Settings");
                    proxyusername1 = _IniFile.Read("username", "Proxy Settings");
                    proxypassword1 = _IniFile.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(username1))
                    {
                        proxyUrl = "http://" + username1 + ":" + password1;
                    }
                }
                // isConnected is read straight after construction, so each attempt's outcome is
                // whatever the client reports at that moment.
                webSocket = new WebSocketClient.RPCWebSocketClient(URLString, proxyUrl, proxyusername1, proxypassword1);
                if (webSocket.isConnected)
                {
                    break;
                }
                else
                {
                    mainCounter++;
                    // The counter counts failed attempts only, so the 21st failure returns without
                    // a further wait.
                    if (mainCounter >= 21)
                    {
                        return webSocket;
                    }
                    Thread.Sleep(500); 
                }
            }
            RPCSuiteLog.WriteLogFile("temp WebsockBroker Created for " + type + " to MAC");

            return webSocket;
        }
        /// <summary>
        /// Runs the same retry loop as CreateTempWebSocket, with the same 21-attempt, 500 ms
        /// limits. The user, broker and token come from a two-level ini lookup: the section named
        /// macid gives HostUserName, and that name is in turn the section that holds AttendedBroker
        /// and Access_token.
        /// </summary>
        public static RPCWebSocketClient CreateTempWebSocketForAttended(string type, string macid)
        {
            var _IniFile = new IniFile("RPCSettings.ini");
            RPCWebSocketClient webSocket = null;
            string URLString = string.Empty;
            int mainCounter = 0;
            while (true)
            {
                string username = _IniFile.Read("Username", "DesktopIconClick");
                // For example, if section M1 has HostUserName=u1, then broker and token are read
                // from section u1. An empty HostUserName makes those reads use an empty section
                // name.
                string Osusername = _IniFile.Read("HostUserName", macid);
                string broker = _IniFile.Read("AttendedBroker", Osusername);
                string token = _IniFile.Read("Access_token", Osusername);
                string DescFromIni = _IniFile.Read("Script_hostdesc", Osusername);
                if (string.IsNullOrEmpty(broker))
                {
                    broker = "broker1.service.example";
                }
                // Here the username slot carries the OS user name and the token slot the
                // Access_token. The machine ID still comes from General Settings, not from macid.
                URLString = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}" + type, broker, Osusername, token, _IniFile.Read("ID", "General Settings").Trim());

                if (webSocket != null)
                {
                    if (webSocket.isConnected)
                    {
                        webSocket.CloseConnection();
                    }
                    webSocket = null;
                }

                string username1 = "";
                string password1 = "";
                string proxyusername1 = "";
                string proxypassword1 = "";
                string proxyUrl = string.Empty;
                string ptype = _IniFile.Read("proxytype", "Proxy Settings");
                if (ptype == "1" || ptype == "2")
                {
                    username1 = _IniFile.Read("proxyip", "Proxy Settings");
                    password1 = _IniFile.Read("proxyport", "Proxy Settings");
                    proxyusername1 = _IniFile.Read("username", "Proxy Settings");
                    proxypassword1 = _IniFile.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(username1))
                    {
                        proxyUrl = "http://" + username1 + ":" + password1;
                    }
                }
                // Only the part of the URL before '?' is logged, so the user name and token in the
                // query are left out. The proxy URL and the proxy user name are logged; the proxy
                // password is not.
                RPCSuiteLog.WriteLogFile("AdminAuth : strUrl = " + URLString.Split('?')[0]
                    + "   urlProxy =  " + proxyUrl +
                    "  username =  " + proxyusername1);
                webSocket = new RPCWebSocketClient(URLString, proxyUrl, proxyusername1, proxypassword1);
                 
                if (webSocket.isConnected)
                {
                    break;
                }
                else
                {
                    mainCounter++;
                    if (mainCounter >= 21)
                    {
                        return webSocket;
                    }
                    Thread.Sleep(500); 
                }
            }
            // Reached only after a connected attempt; the 21-failure path returns earlier without
            // this log line.
            RPCSuiteLog.WriteLogFile("temp WebsockBroker Created for " + type + " to MAC ID " + macid);
            return webSocket;
        }
        #endregion
    }
}
