/*
 * Reads, checks and prunes saved per-user host credentials kept in two XML files in the
 * application configuration folder, and drives the refresh of the remote-access and scheduler host
 * lists shown in this window. The HostDescriptions.xml methods use XmlDocument under
 * _lockXMLObject and find the current user's element by Base64-encoding the configured username
 * and escaping it with XmlConvert.EncodeName. The CmdHostDescriptions.xml methods use LINQ to XML
 * under _lockCMDXMLObject and find hosts by the names SanitizeXmlElementName builds.
 * ExecuteFullRefresh parses the broker JSON into the full host lists, waits for the group-details
 * task, then populates the tree views. The Retain methods hand new collections to the UI thread,
 * and UpdateUIView picks the control to show.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Linq;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window , INotifyPropertyChanged
    {
        #region Description Code
        /// <summary>
        /// Fills HostDic for the current user: host name maps to the decoded host key, and host
        /// name plus "OSUser" or "OSPass" maps to the Windows user or password. The IsEnabled
        /// attribute picks the decoding. A missing, empty or "0" value marks the Base64 form, which
        /// is decoded and handed to AddToHostDescriptionXML. "1" marks the AES form, decrypted with
        /// CommonMethods.AesHostKeyDecrypt. A repeated host name makes Dictionary.Add throw; the
        /// outer catch then ends the loop and keeps the entries added so far.
        /// </summary>
        private void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            // Assigned before the try, so the caller always gets a dictionary. It is empty when
            // the file is missing, unreadable or has no entries for this user.
            HostDic = new Dictionary<string, string>();
            try
            {
                // Serializes file access with CheckHostDescXML and DeleteHostDesc, which take the
                // same lock.
                lock (_lockXMLObject)
                {
                    string strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // Base64 output may contain '+', '/' and '=', which are not legal in element
                    // names, so EncodeName escapes them. For example, "ab" becomes "YWI=" and then
                    // "YWI_x003D_". The element name must be built the same way in every method
                    // that looks the user up.
                    string strBase64Username = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserName));
                    strBase64Username = XmlConvert.EncodeName(strBase64Username);

                    string xmlRootNode = GetHostDescriptionXMLRootNode();

                    XmlDocument rootXml = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities that the
                    // document refers to.
                    rootXml.XmlResolver = null;

                    if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
                    {
                        XmlNodeList rootNodeList = null;
                        try
                        {
                            rootXml.Load(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
                            rootNodeList = rootXml.SelectNodes("/" + xmlRootNode);

                        }

                        catch (Exception ex)
                        {
                            // A file that can't be loaded is logged and deleted, so the next read
                            // starts without it. This call returns the empty dictionary.
                            Log.WriteLogFile("E @ ReadHostDescriptions @ C : " + ex.ToString());
                            try
                            {
                                File.Delete(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
                            }
                            catch (Exception ex1)
                            {
                                Log.WriteLogFile("E @ ReadHostDescriptions File Delete : " + ex1.ToString());
                            }
                            return;
                        }

                        if (rootNodeList == null)
                        {
                            Log.WriteLogFile("ReadHostDescriptions File is Empty");
                            return;
                        }

                        string strHostName = string.Empty;
                        string strHostKey = string.Empty;
                        string strHostWinUser = string.Empty;
                        string strHostWinPass = string.Empty;
                        string strIsEnabled = string.Empty;
                        string strRemember = string.Empty;

                        // Only the first node matching the root name is searched. Each child of
                        // the user's element is one saved host.
                        XmlNode UserNode = rootNodeList[0].SelectSingleNode(strBase64Username);

                        if (UserNode != null && UserNode.HasChildNodes)
                        {
                            foreach (XmlNode tmpNode in UserNode.ChildNodes)
                            {
                                // Entries need Hostname plus at least one more attribute. Entries
                                // with fewer attributes are skipped.
                                if (tmpNode.Attributes.Count >= 2)
                                {
                                    // Hostname is read without a null check; an entry that has
                                    // other attributes but no Hostname throws here and ends the
                                    // whole read through the outer catch.
                                    strHostName = tmpNode.Attributes.GetNamedItem("Hostname").Value.Trim();

                                    if (tmpNode.Attributes.GetNamedItem("IsEnabled") != null)
                                    {
                                        strIsEnabled = tmpNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
                                    }
                                    if (string.IsNullOrEmpty(strIsEnabled) || strIsEnabled == "0")
                                    {
                                        // Exactly two attributes means Hostname and Hostkey. The
                                        // key is passed through ConvertFromBase64 with "0", then
                                        // Base64-decoded once more into UTF-8 text. An empty key
                                        // adds nothing.
                                        if (tmpNode.Attributes.Count == 2)
                                        {

                                            strHostKey = tmpNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            if (!string.IsNullOrEmpty(strHostKey))
                                            {
                                                byte[] data = Convert.FromBase64String(UnicodeConversionUtility.GetInstance.ConvertFromBase64(strHostKey, "0"));
                                                strHostKey = Encoding.UTF8.GetString(data);
                                                HostDic.Add(strHostName, strHostKey);
                                            }
                                        }
                                        else if (tmpNode.Attributes.Count == 3)
                                        {

                                            // The credential keys share the host's name as a
                                            // prefix. For host "PC1" they are "PC1OSUser" and
                                            // "PC1OSPass", so they sit beside the plain "PC1"
                                            // host-key entry in the same dictionary.
                                            string strWinUser = strHostName + "OSUser";
                                            string strWinPass = strHostName + "OSPass";
                                            if (tmpNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                            {
                                                strHostWinUser = tmpNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            }
                                            // If Hostwinuser is absent, the variable keeps its
                                            // earlier value, which starts empty. Decoding an empty
                                            // string yields an empty string rather than throwing.
                                            byte[] data = Convert.FromBase64String(strHostWinUser);
                                            strHostWinUser = Encoding.UTF8.GetString(data);
                                            HostDic.Add(strWinUser, strHostWinUser);

                                            if (tmpNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                            {
                                                strHostWinPass = tmpNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                            byte[] data1 = Convert.FromBase64String(strHostWinPass);
                                            strHostWinPass = Encoding.UTF8.GetString(data1);
                                            HostDic.Add(strWinPass, strHostWinPass);
                                        }
                                        // Each entry in this legacy branch is passed to
                                        // AddToHostDescriptionXML with whatever values the four
                                        // variables hold at this point, plain text included.
                                        AddToHostDescriptionXML(strHostName, strHostKey, strHostWinUser, strHostWinPass);
                                    }
                                    else if (strIsEnabled == "1")
                                    {
                                        // In the AES form, three attributes means Hostname,
                                        // IsEnabled and Hostkey. The order here is the reverse of
                                        // the legacy path: AES decryption runs first, then
                                        // ConvertFromBase64 with "0".
                                        if (tmpNode.Attributes.Count == 3)
                                        {
                                            XmlNode hostKeyNode = tmpNode.Attributes.GetNamedItem("Hostkey");
                                            if (hostKeyNode != null)
                                            {
                                                strHostKey = hostKeyNode.Value;
                                                if (!string.IsNullOrEmpty(strHostKey))
                                                {
                                                    strHostKey = strHostKey.Trim();
                                                    string strTemp1 = CommonMethods.AesHostKeyDecrypt(strHostKey);
                                                    string strHostKeyDecrypted = UnicodeConversionUtility.GetInstance.ConvertFromBase64(strTemp1, "0");
                                                    HostDic.Add(strHostName, strHostKeyDecrypted);
                                                }
                                            }
                                        }
                                        else if (tmpNode.Attributes.Count >= 4)
                                        {
                                            XmlNode hostKeyNode = tmpNode.Attributes.GetNamedItem("Hostkey");
                                            if (hostKeyNode != null)
                                            {
                                                strHostKey = hostKeyNode.Value;
                                                if (!string.IsNullOrEmpty(strHostKey))
                                                {
                                                    strHostKey = strHostKey.Trim();
                                                    string strEncryptedKey = CommonMethods.AesHostKeyDecrypt(strHostKey);
                                                    string strHostKeyDecrypted = UnicodeConversionUtility.GetInstance.ConvertFromBase64(strEncryptedKey, "0");
                                                    HostDic.Add(strHostName, strHostKeyDecrypted);
                                                }
                                            }

                                            XmlNode hostWinUserNode = tmpNode.Attributes.GetNamedItem("Hostwinuser");
                                            XmlNode hostWinPassNode = tmpNode.Attributes.GetNamedItem("Hostwinpass");
                                            if (hostWinUserNode != null && hostWinPassNode != null)
                                            {
                                                strHostWinUser = hostWinUserNode.Value;
                                                strHostWinPass = hostWinPassNode.Value;

                                                if (!string.IsNullOrEmpty(strHostWinUser) && !string.IsNullOrEmpty(strHostWinPass))
                                                {
                                                    strHostWinUser = strHostWinUser.Trim();
                                                    strHostWinPass = strHostWinPass.Trim();
                                                    string strHostWinUserDecrypted = CommonMethods.AesHostKeyDecrypt(strHostWinUser);
                                                    string strHostWinPassDecrypted = CommonMethods.AesHostKeyDecrypt(strHostWinPass);

                                                    string strWinUser1 = strHostName + "OSUser";
                                                    string strWinPass1 = strHostName + "OSPass";

                                                    HostDic.Add(strWinUser1, strHostWinUserDecrypted);
                                                    HostDic.Add(strWinPass1, strHostWinPassDecrypted);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                // Covers Base64 format errors, decryption failures, missing Hostname attributes
                // and duplicate keys alike. HostDic keeps whatever was added before the failure.
                Log.WriteLogFile("E @ ReadHostDescriptionsXML : " + ex.ToString());
            }


        }


        /// <summary>
        /// Returns true when the current user has at least one usable saved entry. With HostDes
        /// given, only entries whose Hostname matches it count. A match ignores case and
        /// surrounding spaces, so "  MyPC " matches "mypc". An entry is usable when it has exactly
        /// three attributes and a non-empty Hostkey, or more than three attributes and a non-empty
        /// Hostwinuser or Hostwinpass. Only the attribute count is checked, not IsEnabled.
        /// Two-attribute legacy entries never count.
        /// </summary>
        private bool CheckHostDescXML(string HostDes = "")
        {
            lock (_lockXMLObject)
            {
                bool hostDescExists = false;
                List<string> HostDescriptions = new List<string>();

                try
                {
                    XmlDocument rootXml = new XmlDocument();
                    rootXml.XmlResolver = null;
                    string xmlRootNode = GetHostDescriptionXMLRootNode();

                    if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
                    {
                        XmlNodeList rootNodeList = null;
                        try
                        {
                            rootXml.Load(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
                            rootNodeList = rootXml.SelectNodes("/" + xmlRootNode);

                        }

                        catch (Exception ex)
                        {
                            // Same recovery as the read path: a corrupt file is logged and
                            // deleted, and the check reports false.
                            Log.WriteLogFile("E @ HostDescriptions @ C : " + ex.ToString());
                            try
                            {
                                File.Delete(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
                            }
                            catch (Exception ex1)
                            {
                                Log.WriteLogFile("E @ HostDescriptions File Delete : " + ex1.ToString());
                            }
                            return false;
                        }

                        if (rootNodeList == null)
                        {
                            Log.WriteLogFile("HostDescriptions File is Empty");
                            return false;
                        }
                        string strHostName = string.Empty;
                        string strHostKey = string.Empty;
                        string strHostWinUser = string.Empty;
                        string strHostWinPass = string.Empty;

                        XmlNode RootNode = rootNodeList[0];
                        // Read the Username from the Configuration File
                        string strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        // Convert to Base64 string to store in XML
                        string strBase64Username = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserName));
                        strBase64Username = XmlConvert.EncodeName(strBase64Username);

                        // The lookup uses the same escaped Base64 username as
                        // ReadHostDescriptionsXML, so both methods see the same user element.
                        XmlNode UserNode = RootNode.SelectSingleNode(strBase64Username);

                        if (UserNode != null && UserNode.HasChildNodes)
                        {
                            foreach (XmlNode childNode in UserNode.ChildNodes)
                            {
                                if (childNode.Attributes.Count >= 2)
                                {
                                    if (!string.IsNullOrEmpty(HostDes))
                                    {
                                        if (HostDes.Trim().ToLower() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
                                        {
                                            // GetNamedItem returns null for a missing attribute,
                                            // and reading .Value on it throws. With three
                                            // attributes, a Hostkey is expected among them.
                                            if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                hostDescExists = true;

                                            }
                                            else if ((childNode.Attributes.Count > 3) && ((!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))))
                                            {
                                                hostDescExists = true;
                                            }
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(HostDes))
                                    {
                                        if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {

                                            hostDescExists = true;
                                        }
                                        else if (childNode.Attributes.Count > 3)
                                        {
                                            if ((!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                            {
                                                hostDescExists = true;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    // Returns whatever was found before the exception, so a match seen on an
                    // earlier entry still yields true.
                    Log.WriteLogFile("Exception while cheking for host: " + ex.ToString());
                    return hostDescExists;
                }

                return hostDescExists;
            }
        }


        /// <summary>
        /// Rebuilds the current user's entries as pipe-joined strings, "Hostname|Hostkey" or
        /// "Hostname|Hostwinuser|Hostwinpass", taken raw from the attributes without decryption. It
        /// blanks the values of the entry that matches HostDes, then passes the list to
        /// WriteHostDescriptionsXML in "modifyUser" mode. PKAWL picks what is blanked: "APC" clears
        /// a three-attribute entry's key, "AWL" clears a larger entry's credentials, and an empty
        /// value reduces the matched entry to "Hostname|". IsEnabled is not carried into the
        /// strings.
        /// </summary>
        private void DeleteHostDesc(string HostDes, string PKAWL)
        {
            lock (_lockXMLObject)
            {
                string tempHostDesc = string.Empty;
                tempHostDesc = HostDes;
                List<string> HostDescriptions = new List<string>();

                try
                {
                    XmlDocument rootXml = new XmlDocument();
                    rootXml.XmlResolver = null;
                    string xmlRootNode = GetHostDescriptionXMLRootNode();
                    if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
                    {

                        // Unlike the other readers, a load failure here goes straight to the outer
                        // catch. The file is not deleted, the list stays empty and nothing is
                        // written.
                        rootXml.Load(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
                        XmlNodeList rootNodeList = rootXml.SelectNodes("/" + xmlRootNode);

                        string uPkAwl = PKAWL;
                        string strHostName = string.Empty;
                        string strHostKey = string.Empty;
                        string strHostWinUser = string.Empty;
                        string strHostWinPass = string.Empty;
                        bool AWLNode = false;
                        XmlNode RootNode = rootNodeList[0];
                        // Read the Username from the Configuration File
                        string strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        // Convert to Base64 string to store in XML
                        string strBase64Username = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserName));
                        strBase64Username = XmlConvert.EncodeName(strBase64Username);

                        XmlNode UserNode = RootNode.SelectSingleNode(strBase64Username);

                        if (UserNode != null && UserNode.HasChildNodes)
                        {
                            foreach (XmlNode childNode in UserNode.ChildNodes)
                            {
                                if (childNode.Attributes.Count >= 2)
                                {
                                    // AWLNode records whether the matched entry was blanked. It is
                                    // reset for each child so an earlier match can't carry over.
                                    AWLNode = false;
                                    string strHostDesc = string.Empty;
                                    if (HostDes.Trim().ToLower() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
                                    {
                                        // For example, with HostDes "PC1" and PKAWL "APC", a
                                        // three-attribute PC1 entry with key "K" becomes "PC1|".
                                        // Another host, PC2 with key "J", stays "PC2|J".
                                        if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()) && uPkAwl == "APC")
                                        {
                                            AWLNode = true;
                                            strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + "";
                                        }

                                        else if (childNode.Attributes.Count > 3)
                                        {
                                            if (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                            {
                                                if (uPkAwl == "AWL")
                                                {
                                                    AWLNode = true;
                                                    strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + "" + "|" + "";
                                                }
                                            }
                                        }
                                        // An empty PKAWL overrides the checks above and writes
                                        // "Hostname|" even for an entry that held Windows
                                        // credentials.
                                        if (string.IsNullOrEmpty(uPkAwl))
                                        {
                                            AWLNode = true;
                                            strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + "";
                                        }

                                        // A match whose shape doesn't fit PKAWL is kept unchanged.
                                        // For example, PKAWL "AWL" on a three-attribute PC1 entry
                                        // with key "K" still produces "PC1|K".
                                        if (AWLNode == false)
                                        {
                                            if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {

                                                strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            else if (childNode.Attributes.Count > 3 && (!(string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || !(string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))))
                                            {
                                                strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                        }
                                    }
                                    else if (childNode.Attributes.Count == 3 && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                    {
                                        strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    }
                                    else if (childNode.Attributes.Count > 3)
                                    {
                                        if (!(string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || !(string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                        {
                                            strHostDesc = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(strHostDesc))
                                    {
                                        HostDescriptions.Add(strHostDesc);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ DeleteHostDesc : " + ex.ToString());
                }
                try
                {
                    // The write is skipped when no entry was collected. A matched entry still
                    // produces a non-empty string such as "PC1|", so it keeps the list non-empty.
                    if ((HostDescriptions != null) && (HostDescriptions.Count > 0))
                    {
                        // The original HostDes is passed along with the full list.
                        WriteHostDescriptionsXML(HostDescriptions, "modifyUser", tempHostDesc, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ DeleteHostDesc 1 : " + ex.ToString());
                }
            }
        }





        /// <summary>
        /// Looks up the element at Root/CommandLine/user/Host_ID, using the converted login
        /// username and the sanitized host ID. It returns true as soon as that host element exists,
        /// even when its values are empty. adminUser and password are overwritten only from
        /// non-empty elements; otherwise they keep the caller's values. Domain, HostWinUser,
        /// HostWinPass and Remember must all be present, because Element returns null for a missing
        /// one and reading its Value throws. Load errors and these exceptions are not caught here.
        /// </summary>
        public bool ReadCmdHostDescFromXml(string hostMachineID, ref string adminUser, ref string password)
        {
            lock (_lockCMDXMLObject)
            {
                bool cmdHostDescriptionExists = false;
                string convertedLoginUsername = GetconvertedUsernameForXML();

                string filePath = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
                string strHostWinUser = string.Empty;
                string strHostWinPasswrod = string.Empty;
                string strRemember = string.Empty;
                string decryptedDomain = string.Empty;

                if (File.Exists(filePath))
                {
                    XElement root = XDocument.Load(filePath).Root;
                    XElement commandLineElement = root.Element("CommandLine");

                    if (commandLineElement != null)
                    {
                        XElement userContainer = commandLineElement.Element(convertedLoginUsername);

                        if (userContainer != null)
                        {
                            // The name is built exactly as IsCmdCredentialsExistsInXML and
                            // RemoveSavedCmdCredentials build it, so all three address the same
                            // element.
                            string hostNodeName = "Host_" + hostMachineID;
                            string sanitizedHostNodeName = SanitizeXmlElementName(hostNodeName);

                            XElement hostElement = userContainer.Element(sanitizedHostNodeName);

                            if (hostElement != null)
                            {
                                cmdHostDescriptionExists = true;

                                XElement strHostWinDomain = hostElement.Element("Domain");

                                if (!string.IsNullOrEmpty(strHostWinDomain.Value))
                                {
                                    decryptedDomain = CommonMethods.AesHostKeyDecrypt(strHostWinDomain.Value);
                                }

                                XElement hostWinUsernameNode = hostElement.Element("HostWinUser");
                                if (!string.IsNullOrEmpty(hostWinUsernameNode.Value))
                                {
                                    if (!string.IsNullOrEmpty(decryptedDomain))
                                    {
                                        // A decrypted domain is joined to the decrypted user with
                                        // a backslash. For example, domain "CORP" and user "admin"
                                        // give "CORP\admin".
                                        adminUser = decryptedDomain + "\\" + CommonMethods.AesHostKeyDecrypt(hostWinUsernameNode.Value);
                                    }
                                    else
                                    {
                                        adminUser = CommonMethods.AesHostKeyDecrypt(hostWinUsernameNode.Value);
                                    }
                                }

                                XElement hostWinPasswordNode = hostElement.Element("HostWinPass");
                                if (!string.IsNullOrEmpty(hostWinPasswordNode.Value))
                                {
                                    password = CommonMethods.AesHostKeyDecrypt(hostWinPasswordNode.Value);
                                }
                                strRemember = hostElement.Element("Remember").Value;
                            }
                        }
                    }
                }

                return cmdHostDescriptionExists;
            }
        }

        /// <summary>
        /// Builds an element name from arbitrary text. Letters, digits, '_', '-' and '.' are kept.
        /// Any other character becomes '_' followed by its UTF-16 code in upper-case hex, at least
        /// two digits wide. For example, "Host_AB:CD" becomes "Host_AB_3ACD", a space becomes
        /// "_20", and a character above 0xFF gives four hex digits.
        /// </summary>
        private string SanitizeXmlElementName(string elementName)
        {
            StringBuilder sanitized = new StringBuilder();
            foreach (char c in elementName)
            {
                // char.IsLetterOrDigit also accepts non-ASCII letters and digits, so such
                // characters pass through unchanged.
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    sanitized.Append(c);
                }
                else
                {
                    sanitized.Append('_');
                    sanitized.Append(((int)c).ToString("X2"));
                }
            }
            // XML names can't start with a digit, '-' or '.', so such a result gets a leading '_'.
            // For example, "9x" becomes "_9x". Callers here pass names that start with "Host_", so
            // this step matters only for other inputs.
            if (Regex.IsMatch(sanitized.ToString(), @"^[\d\-.]"))
            {
                sanitized.Insert(0, "_");
            }
            return sanitized.ToString();
        }

        /// <summary>
        /// Reports only whether the host element exists for the current user under CommandLine, and
        /// does not read its values. A missing file, CommandLine element or user element all give
        /// false. Load errors propagate to the caller.
        /// </summary>
        public bool IsCmdCredentialsExistsInXML(string strHostMacID)
        {
            lock (_lockCMDXMLObject)
            {
                bool cmdHostDescriptionExists = false;
                string convertedLoginUsername = GetconvertedUsernameForXML();

                string filePath = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
                if (File.Exists(filePath))
                {
                    XElement root = XDocument.Load(filePath).Root;
                    XElement commandLineElement = root.Element("CommandLine");

                    if (commandLineElement != null)
                    {
                        XElement Emailid = commandLineElement.Element(convertedLoginUsername);

                        if (Emailid != null)
                        {
                            string nodeName = "Host_" + strHostMacID;
                            string sanitizedNodeName = SanitizeXmlElementName(nodeName);

                            // Check if the specified child node exists
                            if (Emailid.Element(sanitizedNodeName) != null)
                            {
                                cmdHostDescriptionExists = true;
                            }
                        }
                    }
                }
                return cmdHostDescriptionExists;
            }
        }

        /// <summary>
        /// Removes one host's saved command-line credentials for the current user. The document is
        /// saved even when nothing was removed. A missing file is created containing only an empty
        /// root element, whose name comes from GetHostDescriptionXMLRootNode. The readers above use
        /// Root directly and don't check its name.
        /// </summary>
        public void RemoveSavedCmdCredentials(string hostMachineID)
        {
            lock (_lockCMDXMLObject)
            {
                string convertedLoginUsername = GetconvertedUsernameForXML();
                string filePath = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
                string xmlRootNode = GetHostDescriptionXMLRootNode();

                XDocument doc;
                if (File.Exists(filePath))
                {
                    doc = XDocument.Load(filePath);
                }
                else
                {
                    // A fresh document has no CommandLine element, so the lookups below find
                    // nothing and only the empty root is saved.
                    doc = new XDocument(new XElement(xmlRootNode));
                }

                XElement commandLineElement = doc.Root.Element("CommandLine");
                if (commandLineElement != null)
                {
                    XElement userElement = commandLineElement.Element(convertedLoginUsername);
                    if (userElement != null)
                    {
                        string hostNodeName = "Host_" + hostMachineID;
                        string sanitizedNodeName = SanitizeXmlElementName(hostNodeName);
                        XElement hostElement = userElement.Element(sanitizedNodeName);
                        if (hostElement != null)
                        {
                            hostElement.Remove();
                        }
                    }
                }

                doc.Save(filePath);
            }
        }

        /// <summary>
        /// Removes all the user clicked host details for CMD from XML
        /// </summary>
        public void RemoveUserCredentialsForCmd()
        {
            // Removes the whole per-user element with every saved host under it. Other users'
            // elements and the CommandLine element itself remain. As in RemoveSavedCmdCredentials,
            // the file is always saved, and it is created with an empty root when absent.
            lock (_lockCMDXMLObject)
            {
                string convertedLoginUsername = GetconvertedUsernameForXML();
                string filePath = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
                string xmlRootNode = GetHostDescriptionXMLRootNode();

                XDocument doc;
                if (File.Exists(filePath))
                {
                    doc = XDocument.Load(filePath);
                }
                else
                {
                    doc = new XDocument(new XElement(xmlRootNode));
                }

                XElement commandLineElement = doc.Root.Element("CommandLine");
                if (commandLineElement != null)
                {
                    XElement userElement = commandLineElement.Element(convertedLoginUsername);
                    if (userElement != null)
                    {
                        userElement.Remove();
                    }
                }

                doc.Save(filePath);
            }
        }

        #endregion

        #region List
        /// <summary>
        /// Group list read by IsEmptyDefaultWithNoGroups. A null list there counts as having no
        /// groups.
        /// </summary>
        public List<GroupModel> GroupsList { get; set; }
        /// <summary>
        /// Replaced as a whole collection by RetainScrollViewAndUpdateTreeViewList. The setter
        /// raises PropertyChanged so bindings switch to the new collection instead of waiting for
        /// item-level changes.
        /// </summary>
        public ObservableCollection<RemoteHostModel> RemoteHostObsColData
        {
            get
            {
                return _remotehostobscoldata;
            }
            set
            {
                _remotehostobscoldata = value;
                OnPropertyChanged("RemoteHostObsColData");
            }

        }

        /// <summary>
        /// The scheduler counterpart of RemoteHostObsColData, replaced by
        /// RetainSchedulerScrollViewAndUpdateTreeViewList and raising its own change notification.
        /// </summary>
        public ObservableCollection<RemoteHostModel> RemoteHostObsColDataScheduler
        {
            get
            {
                return _remotehostobscoldataScheduler;
            }
            set
            {
                _remotehostobscoldataScheduler = value;
                OnPropertyChanged("RemoteHostObsColDataScheduler");
            }

        }

        /// <summary>
        /// Decides which list UpdateUIView checks, the scheduler list when true and the
        /// remote-access list otherwise. Its setter raises no change notification, unlike the two
        /// collection properties above.
        /// </summary>
        public bool IsSchedulerUIVisible
        {
            get
            {
                return _isSchedulerUI;
            }
            set
            {
                _isSchedulerUI = value;
            }
        }

        /// <summary>
        /// Starts CallGetGroupDetails on a new task and stores the task and its token source in
        /// fields, so ExecuteFullRefresh can wait for the latest one. The token given to the Task
        /// constructor only stops a task that hasn't started yet. The lambda doesn't check it, so
        /// cancelling here does not interrupt a call already running.
        /// </summary>
        public void StartGetGroupDetailsTask()
        {
            try
            {
                if ((GetGroupDetailsTask != null) && (GetGroupDetailsTask.Status == TaskStatus.Running))
                {
                    GetGroupDetailsCancellationTokenSource.Cancel();
                }

                GetGroupDetailsCancellationTokenSource = new System.Threading.CancellationTokenSource();
                GetGroupDetailsCancellationToken = GetGroupDetailsCancellationTokenSource.Token;
                GetGroupDetailsTask = new Task(() => { CallGetGroupDetails(false); }, GetGroupDetailsCancellationToken);
                GetGroupDetailsTask.Start();
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E ListUpdate @ StartGetGroupDetailsTask : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as StartGetGroupDetailsTask for scheduler groups: a running task's token is
        /// cancelled, and fresh fields and a new task replace it. Cancellation does not stop a
        /// CallGetSchedulerDetails call already in progress.
        /// </summary>
        public void StartGetSchedulerDetailsTask()
        {
            try
            {
                if ((GetSchedulerDetailsTask != null) && (GetSchedulerDetailsTask.Status == TaskStatus.Running))
                {
                    GetSchedulerDetailsCancellationTokenSource.Cancel();
                }

                GetSchedulerDetailsCancellationTokenSource = new System.Threading.CancellationTokenSource();
                GetSchedulerDetailsCancellationToken = GetSchedulerDetailsCancellationTokenSource.Token;
                GetSchedulerDetailsTask = new Task(() => { CallGetSchedulerDetails(false); }, GetSchedulerDetailsCancellationToken);
                GetSchedulerDetailsTask.Start();
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E ListUpdate @ StartGetSchedulerDetailsTask : " + ex.ToString());
            }
        }
        #endregion

        #region GetgroupsAndPopulate

        /// <summary>
        /// Records the trigger time, then fetches groups from the broker through a GroupsAPICall
        /// that is disposed afterwards. The tree is rebuilt here only after a connectivity drop. On
        /// the normal path ExecuteFullRefresh waits for this task and then populates the tree
        /// itself.
        /// </summary>
        public void CallGetGroupDetails(bool isFromInternetFluctuation)
        {
            Log.WriteLogFile("CallGetGroupDetails Start");
            WriteCurrentTriggerTime("GroupApiTriggerTime");
            using (GroupsAPICall GetGroupListCall = new GroupsAPICall())
            {
                GetGroupListCall.GetGroupListFromBroker(isFromInternetFluctuation);
            }
            if (isFromInternetFluctuation)
            {
                Log.WriteLogFile("CallGetGroupDetails : " + isFromInternetFluctuation.ToString());
                PopulateTreeView(false, false);
            }
            Log.WriteLogFile("CallGetGroupDetails End");
        }

        #endregion

        #region GetScheduleAccessGroups

        public void CallGetSchedulerDetails(bool isFromInternetFluctuation)
        {
            Log.WriteLogFile("CallGetSchedulerDetails Start");
            WriteCurrentTriggerTime("SchedulerApiTriggerTime");
            // Captured before the broker call, so ApplySchedulerUserChanges can compare the
            // schedule-access state from before the fetch with the state after it.
            bool isPreviousResponseHaveACaAU = IsScheduleAccessForUserEnabled();
            SchedulerGroupsAPICall GetSchedulerGroupCall = new SchedulerGroupsAPICall();
            GetSchedulerGroupCall.GetScheduleAccessGroupListFromBroker(isFromInternetFluctuation);
            if (isFromInternetFluctuation)
            {
                Log.WriteLogFile("CallGetSchedulerDetails : " + isFromInternetFluctuation.ToString());
                PopulateSchedulerTreeView(false, false, false);
            }
            ApplySchedulerUserChanges(isPreviousResponseHaveACaAU);
            Log.WriteLogFile("CallGetSchedulerDetails End");
        }
        #endregion

        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke, so the caller blocks
        /// until the collection is swapped and the view is updated. Exceptions thrown inside are
        /// rethrown and logged here. If Application.Current is null, nothing happens.
        /// </summary>
        public void RetainScrollViewAndUpdateTreeViewList(ObservableCollection<RemoteHostModel> mappedItems, bool isRAEmptyAndSchNotEmptyList = false)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    RemoteHostObsColData = mappedItems;
                    RemoteHostListTreeView.UpdateLayout();
                    // The loaded list takes the loading view's place; a panel or sign-in screen
                    // recorded over it stays recorded, so raising the window keeps it.
                    if (MainWindowBackgroundControl == UserControlTypes.ComputerLoading)
                        MainWindowBackgroundControl = UserControlTypes.NoUserControl;

                    // When the flag is set, no empty-list control is chosen from this call. The
                    // free-trial grid and menu options are still refreshed.
                    if (!isRAEmptyAndSchNotEmptyList)
                    {
                        UpdateUIView();
                    }
                    ShowFreeTrialGrid();
                    ucUpperGrid.UpdateMoreOptions();
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ RSVUTV [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Swaps in the scheduler collection on the UI thread. If the remote-access list is empty
        /// and the scheduler list has items, the window switches to the schedule-access menu before
        /// UpdateUIView decides what to show.
        /// </summary>
        public void RetainSchedulerScrollViewAndUpdateTreeViewList(ObservableCollection<RemoteHostModel> scheduleMappedItems, bool isRemoteAccessEmptyList = false)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    RemoteHostObsColDataScheduler = scheduleMappedItems;
                    RemoteHostListSchedulerTreeView.UpdateLayout();
                    if (MainWindowBackgroundControl == UserControlTypes.ComputerLoading)
                        MainWindowBackgroundControl = UserControlTypes.NoUserControl;
                    if (isRemoteAccessEmptyList && RemoteHostObsColDataScheduler.Count > 0)
                    {
                        IsSchedulerUIVisible = true;
                        ucUpperGrid.SwitchMenuFromRemoteToScheduleAccess();
                    }
                    UpdateUIView();
                    ucUpperGrid.UpdateMoreOptions();
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ RSCDSVUTV [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Picks which control covers the list area. The loading state always shows the loading
        /// control. Otherwise it acts only while no control or the loading control is visible, so
        /// any other open panel is left alone. The active list is the scheduler list when
        /// IsSchedulerUIVisible is true, otherwise the remote-access list. If it has items, the
        /// tree view is shown when collapsed; if it is null or empty, the empty-list control
        /// replaces the visible one when they differ.
        /// </summary>
        public void UpdateUIView()
        {
            try
            {
                if (MainWindowBackgroundControl == UserControlTypes.ComputerLoading)
                    DisplayUserControl(UserControlTypes.ComputerLoading, null, true);
                else
                {
                    UserControlTypes visibleUserControl = GetCurrentVisibleUserControl();

                    if (visibleUserControl == UserControlTypes.NoUserControl
                        || visibleUserControl == UserControlTypes.ComputerLoading)
                    {
                        UserControlTypes displayUserControlForEmptyList = UserControlTypes.NoUserControl;

                        if (IsSchedulerUIVisible)
                        {
                            if (RemoteHostObsColDataScheduler?.Count > 0)
                            {
                                if (ToShowSchedulerTreeView == System.Windows.Visibility.Collapsed)
                                    DisplayUserControl(UserControlTypes.ShowTreeView, null, true);
                            }
                            else
                            {
                                displayUserControlForEmptyList = GetDisplayUserControlForEmptyList();
                                if (displayUserControlForEmptyList != visibleUserControl)
                                    DisplayUserControl(displayUserControlForEmptyList, null, true);
                            }
                        }
                        else
                        {
                            if (RemoteHostObsColData?.Count > 0)
                            {
                                if (ToShowTreeView == System.Windows.Visibility.Collapsed)
                                    DisplayUserControl(UserControlTypes.ShowTreeView, null, true);
                            }
                            else
                            {
                                displayUserControlForEmptyList = GetDisplayUserControlForEmptyList();
                                if (displayUserControlForEmptyList != visibleUserControl)
                                    DisplayUserControl(displayUserControlForEmptyList, null, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ListUpdate UpdateUIView [" + ex.ToString() + "]");
            }
        }


        #region UIOperations
        /// <summary>
        /// Snapshot of the current search text and filter type, read by IsFilterOrSearchApplied.
        /// </summary>
        public SearchFilter GetSearchPatternAndType()
        {
            return new SearchFilter()
            {
                search = SearchText,
                filter = FilteredType,
            };
        }

        /// <summary>
        /// Reads through the static GetInstance rather than this window. It returns true when any
        /// search text is set or the filter differs from ComputerFilter.Default.
        /// </summary>
        public bool IsFilterOrSearchApplied()
        {
            SearchFilter searchFilter = GetInstance.GetSearchPatternAndType();
            if (!string.IsNullOrEmpty(searchFilter.search) || searchFilter.filter != ComputerFilter.Default)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the list has items and every group is expanded. A null or empty list
        /// returns false.
        /// </summary>
        public bool IsGroupsInExpandedState()
        {
            if (RemoteHostObsColData?.Count > 0)
            {
                if (RemoteHostObsColData.Where(x => x.IsGroupExpanded == false).Any())
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scheduler-list version of IsGroupsInExpandedState. A null or empty list returns false.
        /// </summary>
        public bool IsSchedulerGroupsInExpandedState()
        {
            if (RemoteHostObsColDataScheduler?.Count > 0)
            {
                if (RemoteHostObsColDataScheduler.Where(x => x.IsGroupExpanded == false).Any())
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// When ObjUt.User is true, only the host list's emptiness counts. Otherwise the result
        /// also requires that no group has Index 0 or above. A null GroupsList counts as having
        /// none.
        /// </summary>
        public bool IsEmptyDefaultWithNoGroups()
        {
            bool isCompleteHostListEmpty = !(CompleteHostList?.Count > 0);
            if (ObjUt.User)
                return isCompleteHostListEmpty;

            return isCompleteHostListEmpty && !(GroupsList?.Any(x => x.Index >= 0) ?? false);
        }

        /// <summary>
        /// True only when exactly one host has GroupInfo "-1". No such host, several such hosts, or
        /// a null list all give false.
        /// </summary>
        public bool IsMyComputerGroup()
        {
            return CompleteHostList?.Count(x => x.GroupInfo == "-1") == 1;
        }

        #endregion

        /// <summary>
        /// Handles a full broker response. It parses the JSON and fills temporary remote-access and
        /// scheduler lists. It then replaces CompleteHostList, waits for group details, and
        /// populates the trees. A null parse result leaves everything unchanged. Exceptions from
        /// parsing, waiting or populating are logged.
        /// </summary>
        private void ExecuteFullRefresh(string brokerResponseJson)
        {
            try
            {
                HostsJsonData landingDataValue = PopulateListItems.GetInstance.GetHostDetailsJsonData(brokerResponseJson, true);

                if (landingDataValue != null)
                {
                    List<RemoteHostModel> tempList = new List<RemoteHostModel>();

                    List<RemoteHostModel> tempListScheduler = new List<RemoteHostModel>();
                    List<SchedulerHostDetailJson> tempListScheduleHost = new List<SchedulerHostDetailJson>();

                    bool isScheduleHostDetailsEmpty = false;

                    Log.WriteLogFile("Populate CompleteHostList From Json Start");
                    PopulateListItems.GetInstance.PopulateCompleteHostListFromJson(landingDataValue, ref tempList, ref tempListScheduler, ref tempListScheduleHost, true, ref isScheduleHostDetailsEmpty);
                    Log.WriteLogFile("Populate CompleteHostList From Json End");

                    // The empty flags describe the lists from before this refresh, so they must be
                    // computed before CompleteHostList is replaced below.
                    bool isRemoteAccessEmptyList = CompleteHostList == null || CompleteHostList.Count == 0;
                    bool isSchedulerAccessEmptyList = CompleteHostListScheduler == null || CompleteHostListScheduler.Count == 0;

                    bool isFreshLogin = IsFreshLogin;

                    // A fresh login is consumed once: the flag is cleared and both lists are
                    // treated as empty, so the trees are built as if from nothing.
                    if (IsFreshLogin)
                    {
                        IsFreshLogin = false;
                        isRemoteAccessEmptyList = true;
                        isSchedulerAccessEmptyList = true;
                    }

                    CompleteHostList = tempList;

                    // The trees need the group details, so this thread blocks until the pending
                    // group task finishes and then clears the field. On a fresh login with no task
                    // pending, it starts one and waits for it the same way.
                    if (GetGroupDetailsTask != null)
                    {
                        if (!GetGroupDetailsTask.IsCompleted)
                            GetGroupDetailsTask.Wait();

                        GetGroupDetailsTask = null;
                    }
                    else if (isFreshLogin)
                    {
                        StartGetGroupDetailsTask();

                        if (!GetGroupDetailsTask.IsCompleted)
                            GetGroupDetailsTask.Wait();

                        GetGroupDetailsTask = null;
                    }

                    // For a regular host, the refresh stops after the host list is updated. No
                    // tree population, scheduler update or description refresh happens.
                    if (IsRegularHost())
                        return;

                    bool isRemoteAccessPopulated = PopulateTreeView(isRemoteAccessEmptyList, isFreshLogin);

                    if (IsScheduleAccessUser())
                    {
                        if (!isScheduleHostDetailsEmpty)
                        {
                            // The scheduler list is rebuilt only for schedule-access users whose
                            // response carried schedule host details. The fresh-login flag and the
                            // remote-access populate result are combined and passed to
                            // PopulateSchedulerDetails.
                            CompleteHostListScheduler = GetSchedulerCompleteHost(tempListScheduler, tempListScheduleHost);
                            bool isFreshLoginAndRemoteAccessPopulate = isFreshLogin && isRemoteAccessPopulated;
                            PopulateSchedulerDetails(isSchedulerAccessEmptyList, isFreshLogin, isScheduleHostDetailsEmpty, isFreshLoginAndRemoteAccessPopulate);
                        }
                        else
                            Log.WriteLogFile("No schedule host details available, not populating scheduler details");
                    }

                    UpdateDescriptionIfCommentWindowOpen();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E ListUpdate @ ExecuteFullRefresh : " + ex.ToString());
            }
        }
    }
}
