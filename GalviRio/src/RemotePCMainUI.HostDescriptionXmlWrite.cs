/*
 * Keeps two per-user XML stores in the application configuration folder: HostDescRM.xml, which
 * pairs a host name with a remember key, and HostDescriptions.xml, which pairs a host name with a
 * host key and Windows credentials. In both files the root element is named by
 * GetHostDescriptionXMLRootNode, each user has one child element named from the encoded configured
 * username, and that child holds HostDesc elements. The add and delete methods read the current
 * user's entries under a lock into "|"-joined strings. A write method then removes the host's
 * HostDesc elements and appends one rebuilt from the matching string. Exceptions inside their try
 * blocks are logged and not rethrown.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using Amazon;
using Amazon.S3;
using Ookii.Dialogs.Wpf;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Web.WebView2;
using System.Windows.Forms;
using System.Windows.Documents;
using Microsoft.Web.WebView2.Core;


namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector

    {
        /// <summary>
        /// Records or refreshes the remember key for one host in HostDescRM.xml for the current
        /// user. It gathers the user's entries as "host|key" strings and puts the new key in place
        /// for the named host. It then passes the list and HostDesc to the four-parameter
        /// WriteHostDescriptionsRMXML, which replaces just that host's element. With an empty
        /// rememberKey no entry is built for this host, so the write step removes its stored
        /// element without a replacement for that host.
        /// </summary>
        private void AddToHostDescriptionRMXML(string HostDesc, string rememberKey)
        {
            // Set when the file already lists this host, so the host is not appended a second time
            // after the scan.
            bool isHostExists = false;

            // Shares _lockRMXMLObject with ReadHostDescriptionRMXML and DeleteRMHostDesc, so these
            // three callers do not read, scan or rewrite HostDescRM.xml at the same time from
            // separate threads.
            lock (_lockRMXMLObject)

            {
                try
                {

                    // Collects entries as "hostname|rememberKey"; the write method splits them on
                    // "|" and uses the first two fields.
                    List<string> hDList = new List<string>();
                    String xmlFilesPath = GetApplicationConfigurationFilesPath() + "HostDescRM.xml";

                    // A missing file skips the scan, so the host is handled as new and only the
                    // supplied key can end up in the list.
                    if (File.Exists(xmlFilesPath))
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.XmlResolver = null;
                        XmlNodeList nodes = null;

                        string xmlRootNodeName = "";

                        xmlRootNodeName = GetHostDescriptionXMLRootNode();
                        // The loop runs at most twice. A successful load breaks out. A load that
                        // throws deletes the unreadable file, so the File.Exists check fails and
                        // the loop ends with nodes still null.
                        while (File.Exists(xmlFilesPath))
                        {
                            try
                            {
                                xd.Load(xmlFilesPath);
                                nodes = xd.SelectNodes("/" + xmlRootNodeName);
                                break;
                            }
                            catch (Exception _exc)
                            {
                                Log.WriteLogFile("E @ AddToHostDescriptionRMXML @ C : " + _exc);
                                try
                                {
                                    // If the delete itself fails, the method returns below and
                                    // nothing is written, because the broken file is still in
                                    // place.
                                    File.Delete(xmlFilesPath);
                                }
                                catch (Exception exc1)
                                {
                                    Log.WriteLogFile("E @ AddToHostDescriptionRMXML File Delete : " + exc1);
                                    return;
                                }
                            }
                        }
                        // nodes is still null after an unreadable file was deleted; the host then
                        // falls through to the new-host branch below.
                        if (nodes != null)
                        {
                            System.Xml.XmlNode node = nodes[0];

                            string converteduname = GetconvertedUsernameForXML();
                            // The user's element is found by the same encoded name used when
                            // writing, so entries of other users are never read into the list.
                            XmlNode userRootNode = node.SelectSingleNode(converteduname);
                            if (userRootNode != null && userRootNode.HasChildNodes)
                            {
                                foreach (XmlNode cNode in userRootNode.ChildNodes)
                                {
                                    // Elements with fewer than two attributes are skipped; this
                                    // includes the NoHosts marker written by the list-only
                                    // overload.
                                    if (cNode.Attributes.Count >= 2)
                                    {
                                        String hdValue = String.Empty;
                                        // Host names are compared trimmed and ignoring case, so a
                                        // new "PC01 " matches a stored "pc01".
                                        if (HostDesc.Trim().ToLower() == cNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
                                        {
                                            // The new key replaces the stored one. An empty key
                                            // leaves hdValue empty, so the host gets no entry in
                                            // the list.
                                            if (!string.IsNullOrEmpty(rememberKey))
                                            {
                                                hdValue = HostDesc.Trim() + "|" + rememberKey;
                                            }
                                            isHostExists = true;
                                        }
                                        else
                                        {
                                            // Other hosts are carried over only when they have
                                            // exactly two attributes and a non-empty RememberKey,
                                            // with both values trimmed.
                                            if (cNode.Attributes.Count == 2)
                                            {
                                                if (!string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                                {
                                                    hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + cNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                                }
                                            }
                                        }
                                        if (!String.IsNullOrEmpty(hdValue)) hDList.Add(hdValue);
                                    }
                                }
                            }
                        }
                    }
                    // A host not found in the file is appended at the end, but only when a
                    // remember key was supplied.
                    if (!isHostExists)
                    {
                        if (!string.IsNullOrEmpty(rememberKey))
                        {
                            hDList.Add(HostDesc.Trim() + "|" + rememberKey);
                        }

                    }
                    // In "modifyUser" mode the write method picks the entry whose first field
                    // equals HostDesc, ignoring case, and replaces that host's element with it.
                    WriteHostDescriptionsRMXML(hDList, "modifyUser", HostDesc);
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("E @ AddToHostDescriptionRMXML : " + exc);
                }
            }
        }

        /// <summary>
        /// Rebuilds HostDescRM.xml from scratch for the current user. The old file is deleted, and
        /// a new one is streamed out with the root element, the user's element and one HostDesc per
        /// "host|key" entry. The new file holds only the current user's element, so other user
        /// elements in the old file are not carried over. An empty list produces a single NoHosts
        /// element under the user element.
        /// </summary>
        private void WriteHostDescriptionsRMXML(List<string> hostDescList)
        {
            try
            {
                string xmlRootNodeName = string.Empty;

                string rootP = GetApplicationConfigurationFilesPath() + @"\HostDescRM.xml";
                string converteduname = GetconvertedUsernameForXML();
                xmlRootNodeName = GetHostDescriptionXMLRootNode();
                // A failed delete is only logged; the XmlTextWriter below creates the file at the
                // same path, replacing any existing content.
                try
                {
                    if (File.Exists(rootP))
                    {
                        File.Delete(rootP);
                    }
                }
                catch (Exception exc12)
                {
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML2 : " + Convert.ToString(exc12));
                }
                try
                {
                    // Writes UTF-8 with indentation. The root and user elements opened here are
                    // closed in reverse order after the loop.
                    XmlTextWriter writer = new XmlTextWriter(rootP, Encoding.UTF8)
                    {
                        Formatting = Formatting.Indented
                    };
                    writer.WriteStartDocument();
                    writer.WriteStartElement(xmlRootNodeName);
                    writer.WriteStartElement(converteduname);
                    foreach(string hostline in hostDescList)
                    {
                        // Fields after the second are ignored, so "pc01|k|x" stores Hostname
                        // "pc01" and RememberKey "k". An entry without "|" makes splitPK[1] throw;
                        // the catch below logs it and the remaining entries are not written.
                        string[] splitPK = hostline.Split(new string[] { "|" }, StringSplitOptions.None);
                        writer.WriteStartElement("HostDesc");
                        writer.WriteAttributeString("Hostname", splitPK[0]);
                        writer.WriteAttributeString("RememberKey", splitPK[1]);
                        writer.WriteEndElement();

                    }
                    // The NoHosts element keeps the user element present even when every host has
                    // been dropped.
                    if (hostDescList.Count == 0)
                    {
                        writer.WriteStartElement("NoHosts");
                        writer.WriteEndElement();
                    }
                    
                    // The two end calls close the user element and then the root element, matching
                    // the two start calls above.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
                catch (Exception exc1)
                {
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML1 : " + exc1);
                }
              
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + exc);

            }
        }

        /// <summary>
        /// Updates one host's element in HostDescRM.xml in place instead of rewriting the file. In
        /// "modifyUser" mode it picks the hDList entry whose host equals hostDesc, removes every
        /// HostDesc of the current user with that host name, and appends a HostDesc built from the
        /// picked entry unless deleteentty is true. In "deleteUser" mode it removes the user's
        /// whole element instead. Other entries in hDList only matter when no entry matches.
        /// </summary>
        private void WriteHostDescriptionsRMXML(List<string> hDList, string modifyValue, string hostDesc, bool deleteentty = false)
        {
            try
            {

                string[] temp = null;
                // The loop leaves temp at the first entry whose host matches hostDesc ignoring
                // case. With no match it holds the last entry; with an empty list or another mode
                // it stays null. For ["a|k1", "B|k2"] and hostDesc "b", temp is ["B", "k2"].
                if (modifyValue == "modifyUser")
                {
                    foreach (String pkValues in hDList)
                    {
                        temp = pkValues.Split(new string[] { "|" }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.ToLower()) break;
                    }
                }

                string rootP = GetApplicationConfigurationFilesPath() + @"\HostDescRM.xml";
                string converteduname = GetconvertedUsernameForXML();
                string xmlRootNodeName = GetHostDescriptionXMLRootNode();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                try
                {
                    // A missing file is first created with just the root element and the current
                    // user's element, so the XDocument load below has a file to read.
                    if (File.Exists(rootP))
                    {
                        xmlDoc.Load(rootP);
                    }
                    else
                    {
                        XmlNode dXMLNode, dXMLUserNode;
                        dXMLNode = xmlDoc.CreateElement(string.Empty, xmlRootNodeName, string.Empty);
                        xmlDoc.AppendChild(dXMLNode);
                        dXMLUserNode = xmlDoc.CreateElement(string.Empty, converteduname, string.Empty);
                        dXMLNode.AppendChild(dXMLUserNode);
                        xmlDoc.Save(rootP);
                    }
                }
                catch (Exception exc)
                {
                    // If loading fails here the XmlDocument stays empty and DocumentElement is
                    // null. The next block then throws into its own catch, so the file is left as
                    // it was.
                    Log.WriteLogFile("Exception @ writehostdesc: " + exc);
                }
                try
                {
                    // The edit itself runs on a fresh XDocument loaded from disk. The XmlDocument
                    // is only used to confirm that the file parsed and has a root element.
                    XmlNode root = xmlDoc.DocumentElement;
                    XmlNodeList anyNode = xmlDoc.SelectNodes(root.Name.ToString());
                    if (anyNode != null)
                    {
                        XDocument doc = XDocument.Load(rootP);
                        // emp is the current user's element. It is null when the root has no
                        // element for this user, which sends control to the branch that creates
                        // one.
                        XElement emp = doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault();
                        if (emp != null)
                        {
                            // deleteUser drops every host of this user at once and returns before
                            // any entry is added.
                            if (modifyValue == "deleteUser")
                            {
                                emp.Remove();
                                doc.Save(rootP);
                                return;
                            }
                            else
                            {
                                // ToList collects the matches before any removal, so removing them
                                // does not disturb the query. Every element for the host,
                                // duplicates included, is removed, and the file is saved after
                                // each removal.
                                foreach (XElement myElem1 in doc.Descendants(xmlRootNodeName).Descendants(converteduname).Descendants("HostDesc").Where((hd) => hd.Attribute("Hostname").Value.ToLower() == hostDesc.ToLower()).ToList())
                                {
                                    if (myElem1 != null)
                                    {
                                        myElem1.Remove(); doc.Save(rootP);
                                    }
                                }
                            }
                        }
                        if (emp != null)
                        {
                            // deleteentty lets a delete reuse this method: the host's elements
                            // were removed above and nothing is appended.
                            if (!deleteentty)
                            {
                                try
                                {
                                    // The new element goes at the end of the user's list, so an
                                    // updated host moves after the hosts that were left untouched.
                                    // A null temp, or one without a second field, throws here; the
                                    // exception is only logged and the host stays removed.
                                    doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault().Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("RememberKey", temp[1])));
                                    doc.Save(rootP);

                                }
                                catch (Exception exc1)
                                {
                                    Log.WriteLogFile("Inner exception @ WriteRMHost if:" + Convert.ToString(exc1));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // With no element for this user yet, a new one holding just the
                                // picked entry is added under the first root element.
                                doc.Descendants(xmlRootNodeName).FirstOrDefault().Add(new XElement(converteduname,
                                    (new XElement("HostDesc",
                                             new XAttribute("Hostname", temp[0]),
                                             new XAttribute("RememberKey", temp[1])))));

                                doc.Save(rootP);
                            }
                            catch (Exception exc1)
                            {
                                Log.WriteLogFile("Inner exception @ WriteRMHost else:" + Convert.ToString(exc1));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Reached when the XmlDocument above is empty or the XDocument load fails;
                    // nothing is saved from this block in that case.
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML inner : " + exc);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + exc);
            }
        }

        /// <summary>
        /// Looks up the stored remember key for hostDesc under the current user in HostDescRM.xml
        /// and writes it into rememberHostKey. The host name must match exactly, including case and
        /// spaces, unlike the trimmed, case-insensitive match used when adding. When the file, the
        /// user element or the host is missing, rememberHostKey keeps the value the caller passed
        /// in. With several matches, the last one wins.
        /// </summary>
        private void ReadHostDescriptionRMXML(string hostDesc, ref string rememberHostKey)
        {
            // Holding the lock keeps the read from seeing the file while AddToHostDescriptionRMXML
            // or DeleteRMHostDesc is rewriting it.
            lock (_lockRMXMLObject)
            {
                try
                {
                    String xmlFilesPath = GetApplicationConfigurationFilesPath() + @"\HostDescRM.xml";
                    string xmlRootNodeName = GetHostDescriptionXMLRootNode();

                    if (File.Exists(xmlFilesPath))
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.XmlResolver = null;
                        // Unlike the add path, a load failure here is only logged and the file is
                        // kept.
                        xd.Load(xmlFilesPath);
                        XmlNodeList nodes = xd.SelectNodes("/" + xmlRootNodeName);
                        System.Xml.XmlNode node = nodes[0];

                        string converteduname = GetconvertedUsernameForXML();
                        // Only the current user's element is searched, found by the same encoded
                        // name used when writing.
                        XmlNode userRootNode = node.SelectSingleNode(converteduname);
                        if (userRootNode != null && userRootNode.HasChildNodes)
                        {
                            foreach (XmlNode cNode in userRootNode.ChildNodes)
                            {
                                if (cNode.Attributes.Count >= 2)
                                {
                                    if (hostDesc == cNode.Attributes.GetNamedItem("Hostname").Value)
                                    {
                                        rememberHostKey = cNode.Attributes.GetNamedItem("RememberKey").Value;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("E @ ReadHostDescriptionRMXML : " + exc);
                }
            }
        }

        /// <summary>
        /// Delete Remote pc host and its remember key value in HostDescRM.xml
        /// </summary>
        private void DeleteRMHostDesc(String HostDes, String PKAWL)
        {
            // Removes the host from the current user's entries, under the same lock as the add and
            // read paths. The list keeps other hosts that have a non-empty RememberKey and adds
            // the deleted host as "host|" with an empty key. That keeps the list non-empty, so the
            // write call below runs even when this host was the only entry. deleteentty then makes
            // the write method remove the host's elements without adding one back.
            lock (_lockRMXMLObject)
            {
                string hostdes = string.Empty;
                hostdes = HostDes;

                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument xd = new XmlDocument();
                    xd.XmlResolver = null;
                    string xmlRootNodeName = GetHostDescriptionXMLRootNode();

                    if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescRM.xml"))
                    {
                        xd.Load(GetApplicationConfigurationFilesPath() + "HostDescRM.xml");
                        XmlNodeList nodes = xd.SelectNodes("/" + xmlRootNodeName);
                        XmlNode node = nodes[0];

                        string uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        // Builds the same encoded element name as GetconvertedUsernameForXML, but
                        // inline.
                        string converteduname = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(uname));
                        converteduname = XmlConvert.EncodeName(converteduname);
                        XmlNode userRootNode = node.SelectSingleNode(converteduname);
                        if (userRootNode != null && userRootNode.HasChildNodes)
                        {
                            foreach (XmlNode cNode in userRootNode.ChildNodes)
                            {
                                // Unlike the add path, other hosts are kept here with any
                                // attribute count of two or more, as long as RememberKey is
                                // non-empty.
                                if (cNode.Attributes.Count >= 2)
                                {
                                    String hdValue = String.Empty;
                                    // Matching is trimmed and ignores case, as in
                                    // AddToHostDescriptionRMXML.
                                    if (HostDes.Trim().ToLower() == cNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
                                    {
                                        hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty;

                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                        {
                                            hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + cNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(hdValue)) hDList.Add(hdValue);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failure before any entry is collected leaves hDList empty, so the write
                    // step below is skipped and the file stays as it was.
                    Log.WriteLogFile("E @ DeleteHostDesc : " + exc);
                }
                try
                {
                    // An empty list means there was no file, no element for this user, or no
                    // usable entry, so there is nothing to remove.
                    if (hDList != null && hDList.Count > 0)
                    {
                        WriteHostDescriptionsRMXML(hDList, "modifyUser", hostdes, deleteentty: true);
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("E @ DeleteHostDesc 1 : " + exc);
                }
            }
        }
        /// <summary>
        /// For every username that RPC logs in with we take the UTF8 bytes of the username,
        /// convert them to a base64 string and encode it as an xml name, to maintain proper xml format
        /// </summary>
        private string GetconvertedUsernameForXML()
        {
            // For example, the username "a" is the UTF-8 byte 0x61, whose Base64 form "YQ=="
            // becomes "YQ_x003D__x003D_". EncodeName escapes each "=" because an XML name cannot
            // contain it. Base64 alone is not a valid element name: it may start with a digit and
            // contain "+", "/" and "=", which EncodeName turns into _xHHHH_ escapes.
            string uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            return XmlConvert.EncodeName(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(uname)));
        }

        /// <summary>
        /// If you enter the remote hostname for all the first times in the console
        /// we add it to the HostDescription.xml, if the hostname already exist we
        /// go thourgh all the entries to add/remove the host key and windows username and password values
        /// </summary> 
        private void AddToHostDescriptionXML(string hostDes, string personalKey, string winUserName, string winPassword)
        {
            // Runs under _lockXMLObject, a separate lock from the one around HostDescRM.xml. It
            // builds the current user's entries as "|"-joined strings and hands them to
            // WriteHostDescriptionsXML, which replaces just this host's element. The field count
            // of each string selects the attributes written: two fields give Hostname and Hostkey,
            // three give Hostname, Hostwinuser and Hostwinpass, and four give all of them. New
            // values are encrypted with CommonMethods.AesHostKeyEncrypt; stored values are copied
            // unchanged.
            lock (_lockXMLObject)
            {
                string hostdes = hostDes;
                List<string> hDList = new List<string>();

                bool hostallreadyadded = false;
                String xmlFilesPath = GetApplicationConfigurationFilesPath() + "HostDescriptions.xml";
                string xmlRootNodeName = GetHostDescriptionXMLRootNode();

                // The loop runs a second time only after an unreadable file has been deleted; that
                // pass finds no file and treats the host as new. Every other path leaves through
                // break or return, including any exception, which is logged.
                while (true)
                {
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.XmlResolver = null;
                        if (File.Exists(xmlFilesPath))
                        {
                            XmlNodeList nodes = null;
                            try
                            {
                                xd.Load(xmlFilesPath);
                                nodes = xd.SelectNodes("/" + xmlRootNodeName);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ AddHostDescriptionsXML @ C : " + ex);
                                try
                                {
                                    // continue restarts the loop with the broken file gone. If the
                                    // delete fails, the method returns without writing anything.
                                    File.Delete(xmlFilesPath);
                                    continue;
                                }
                                catch (Exception ex1)
                                {
                                    Log.WriteLogFile("E @ AddHostDescriptionsXML File Delete : " + ex1);
                                    return;
                                }
                            }
                            if (nodes == null)
                            {
                                Log.WriteLogFile("AddHostDescriptionsXML File is Empty");
                                return;
                            }

                            string converteduname = GetconvertedUsernameForXML();
                            // Only the current user's element is scanned. Elements of other users
                            // stay in the file, because the write step edits only this user's
                            // element.
                            XmlNode userRootNode = nodes[0].SelectSingleNode(converteduname);
                            if (userRootNode != null && userRootNode.HasChildNodes)
                            {
                                foreach (XmlNode cNode in userRootNode.ChildNodes)
                                {
                                    // Attribute counts follow what WriteHostDescriptionsXML
                                    // writes, IsEnabled included: three for a key-only element,
                                    // four for a credentials-only element and five for one with
                                    // both.
                                    if (cNode.Attributes.Count >= 2)
                                    {
                                        String hdValue = String.Empty;
                                        // The matching host is rebuilt from the new arguments;
                                        // every other host is copied from its stored attributes.
                                        if (hostDes.Trim().ToLower() == cNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
                                        {
                                            if (!string.IsNullOrEmpty(personalKey))
                                            {
                                                bool resultP = false;
                                                // A new personal key is first converted with
                                                // ConvertToBase64ForPK and then encrypted, so stored
                                                // Hostkey values hold the encrypted form.
                                                string encodedPK = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(personalKey, ref resultP));
                                                hdValue = hostDes.Trim() + "|" + encodedPK;

                                                if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
                                                {
                                                    string encryptedUserName = CommonMethods.AesHostKeyEncrypt(winUserName);
                                                    string encryptedPassword = CommonMethods.AesHostKeyEncrypt(winPassword);
                                                    // New credentials are appended as encrypted third
                                                    // and fourth fields, giving "pc01|K|U|P".
                                                    hdValue += "|" + encryptedUserName + "|" + encryptedPassword;
                                                }
                                                else
                                                {
                                                    // Without new credentials, the stored Hostwinuser
                                                    // and Hostwinpass values are kept, but only when
                                                    // both exist and are non-empty. They are copied
                                                    // without being encrypted again.
                                                    XmlNode usernameAttribute = cNode.Attributes.GetNamedItem("Hostwinuser");
                                                    XmlNode passwordAttribute = cNode.Attributes.GetNamedItem("Hostwinpass");
                                                    if (usernameAttribute != null && passwordAttribute != null)
                                                    {
                                                        string winUserNme = usernameAttribute.Value;
                                                        string winPswd = passwordAttribute.Value;

                                                        if (!string.IsNullOrEmpty(winUserNme) && !string.IsNullOrEmpty(winPswd))
                                                        {
                                                            winUserNme = winUserNme.Trim();
                                                            winPswd = winPswd.Trim();
                                                            hdValue += "|" + winUserNme + "|" + winPswd;
                                                        }
                                                    }

                                                }
                                            }
                                            else if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
                                            {
                                                // Only new credentials were given: the stored
                                                // Hostkey is kept, or left empty when missing. This
                                                // gives four fields such as "pc01||U|P", where U and
                                                // P are encrypted.
                                                string encodedPK = string.Empty;
                                                string encryptedUserName = CommonMethods.AesHostKeyEncrypt(winUserName);
                                                string encryptedPassword = CommonMethods.AesHostKeyEncrypt(winPassword);

                                                XmlNode hostAttribute = cNode.Attributes.GetNamedItem("Hostkey");
                                                if (hostAttribute != null)
                                                {
                                                    // The stored Hostkey value is already encrypted, so it
                                                    // is written back as it is with the new
                                                    // credentials.
                                                    string Hostkey = hostAttribute.Value;
                                                    if (!string.IsNullOrEmpty(Hostkey))
                                                    {
                                                        Hostkey = Hostkey.Trim();
                                                        bool result = false;
                                                        encodedPK = Hostkey;
                                                    }
                                                }

                                                hdValue = hostDes.Trim() + "|" + encodedPK + "|" + encryptedUserName + "|" + encryptedPassword;
                                            }
                                            else
                                            {
                                                // Neither a key nor credentials: "pc01|" splits into
                                                // two fields, so the host is rewritten with an empty
                                                // Hostkey and no credential attributes.
                                                string winUsername = string.Empty;
                                                hdValue = hostDes.Trim() + "|" + winUsername;
                                            }
                                            hostallreadyadded = true;
                                        }
                                        else
                                        {
                                            // Three attributes mean a key-only element; it is
                                            // carried over as "host|key" when its Hostkey is
                                            // non-empty after trimming.
                                            if (cNode.Attributes.Count == 3)
                                            {
                                                if (!string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                                {
                                                    string personalKeyInXml = string.Empty;
                                                    XmlNode hostAttribute = cNode.Attributes.GetNamedItem("Hostkey");
                                                    if (hostAttribute != null)
                                                    {
                                                        personalKeyInXml = hostAttribute.Value;
                                                        if (!string.IsNullOrEmpty(personalKeyInXml))
                                                        {
                                                            personalKeyInXml = personalKeyInXml.Trim();
                                                        }
                                                    }
                                                    if (!string.IsNullOrEmpty(personalKeyInXml))
                                                    {
                                                        hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + personalKeyInXml;
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                if (cNode.Attributes.Count == 4)
                                                {
                                                    // Four attributes mean a credentials-only element.
                                                    // It is carried over as "host|user|pass" only when
                                                    // both values are non-empty after trimming.
                                                    if (!string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                                    {
                                                        string winUserNme = string.Empty;
                                                        string winPswd = string.Empty;

                                                        XmlNode usernameAttribute = cNode.Attributes.GetNamedItem("Hostwinuser");
                                                        XmlNode passwordAttribute = cNode.Attributes.GetNamedItem("Hostwinpass");
                                                        if (usernameAttribute != null && passwordAttribute != null)
                                                        {
                                                            winUserNme = usernameAttribute.Value;
                                                            winPswd = passwordAttribute.Value;

                                                            if (!string.IsNullOrEmpty(winUserNme) && !string.IsNullOrEmpty(winPswd))
                                                            {
                                                                winUserNme = winUserNme.Trim();
                                                                winPswd = winPswd.Trim();
                                                            }
                                                        }

                                                        if (!string.IsNullOrEmpty(winUserNme) && !string.IsNullOrEmpty(winPswd))
                                                        {
                                                            hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + winUserNme + "|" + winPswd;
                                                        }

                                                    }
                                                }
                                                // Five or more attributes mean key and credentials.
                                                // The entry keeps four fields even when Hostkey is
                                                // empty, as in "pc01||U|P", so its layout does not
                                                // change.
                                                if (cNode.Attributes.Count > 4)
                                                {
                                                    if (!string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(cNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                                    {
                                                        string personalKeyInXml = string.Empty;
                                                        string winUserNme = string.Empty;
                                                        string winPswd = string.Empty;
                                                        XmlNode hostAttribute = cNode.Attributes.GetNamedItem("Hostkey");
                                                        if (hostAttribute != null)
                                                        {
                                                            personalKeyInXml = hostAttribute.Value;
                                                            if (!string.IsNullOrEmpty(personalKeyInXml))
                                                            {
                                                                personalKeyInXml = personalKeyInXml.Trim();
                                                            }
                                                        }

                                                        XmlNode usernameAttribute = cNode.Attributes.GetNamedItem("Hostwinuser");
                                                        XmlNode passwordAttribute = cNode.Attributes.GetNamedItem("Hostwinpass");
                                                        if (usernameAttribute != null && passwordAttribute != null)
                                                        {
                                                            winUserNme = usernameAttribute.Value;
                                                            winPswd = passwordAttribute.Value;

                                                            if (!string.IsNullOrEmpty(winUserNme) && !string.IsNullOrEmpty(winPswd))
                                                            {
                                                                winUserNme = winUserNme.Trim();
                                                                winPswd = winPswd.Trim();
                                                            }
                                                        }


                                                        hdValue = cNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + personalKeyInXml + "|" + cNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + cNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                                    }
                                                }
                                            }

                                        }
                                        
                                        if (!String.IsNullOrEmpty(hdValue)) hDList.Add(hdValue);
                                    }
                                }
                            }
                        }
                        // A host not found in the file is appended in the same field layouts as
                        // above, with new values encrypted.
                        if (!hostallreadyadded)
                        {
                            if (!string.IsNullOrEmpty(personalKey))
                            {
                                string hdValue = string.Empty;
                                bool result = false;
                                // Same key conversion and encryption as for an existing host.
                                string encodedPK = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(personalKey, ref result));
                                hdValue = hostDes.Trim() + "|" + encodedPK;
                                if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
                                {
                                    string encryptedUserName = CommonMethods.AesHostKeyEncrypt(winUserName);
                                    string encryptedPassword = CommonMethods.AesHostKeyEncrypt(winPassword);
                                    hdValue += "|" + encryptedUserName + "|" + encryptedPassword;
                                }

                                hDList.Add(hdValue);
                            }
                            else if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
                            {
                                string encryptedUserName = CommonMethods.AesHostKeyEncrypt(winUserName);
                                string encryptedPassword = CommonMethods.AesHostKeyEncrypt(winPassword);
                                // The doubled "|" keeps an empty Hostkey field, so the entry has
                                // four fields and gets both key and credential attributes.
                                hDList.Add(hostDes.Trim() + "|" + "|" + encryptedUserName + "|" + encryptedPassword);
                            }
                            else
                            {
                                string winUsername = string.Empty;
                                string encPK = string.Empty;
                                // With no key and no credentials, "pc01||" splits into three
                                // fields, so the element gets empty Hostwinuser and Hostwinpass
                                // attributes.
                                hDList.Add(hostDes.Trim() + "|" + winUsername + "|" + encPK);
                            }
                        }
                        // The write step matches this host name against each entry's first field,
                        // ignoring case, to pick the entry it writes.
                        WriteHostDescriptionsXML(hDList, "modifyUser", hostdes);
                        break;
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLogFile("E @ AddToHostDescriptionXML : " + exc);
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Applies one host's entry to HostDescriptions.xml in place, like the four-parameter RM
        /// write method. Here the attribute set is chosen by the number of "|"-separated fields in
        /// the picked entry. Each added element also gets IsEnabled="1", so an updated host's
        /// IsEnabled is reset to "1". With any other field count, or no picked entry, the host's
        /// elements are removed and nothing is added.
        /// </summary>
        private void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc, bool deleteentty = false)
        {
            try
            {

                string[] temp = null;
                string rootP = GetApplicationConfigurationFilesPath() + "HostDescriptions.xml";
                string uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string converteduname = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(uname));
                converteduname = XmlConvert.EncodeName(converteduname);
                string xmlRootNodeName = GetHostDescriptionXMLRootNode();
                // temp ends as the first entry matching hostDesc ignoring case, or as the last
                // entry when none match, or as null for an empty list.
                if (modifyValue == "modifyUser")
                {
                    foreach (String pkValues in hDList)
                    {
                        temp = pkValues.Split(new string[] { "|" }, StringSplitOptions.None);
                        if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.ToLower()) break;
                    }
                }

                // cHelper is the field count of the picked entry: "pc01|K" gives 2, "pc01|U|P"
                // gives 3 and "pc01|K|U|P" gives 4. It is 0 when nothing was picked.
                int cHelper;
                cHelper = 0;
                if (temp != null)
                {
                    cHelper = temp.Length;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                try
                {
                    // A missing file is created with only the root element and this user's element
                    // before the LINQ to XML edit loads it.
                    if (File.Exists(rootP))
                    {
                        xmlDoc.Load(rootP);
                    }
                    else
                    {
                        XmlNode dXMLNode, dXMLUserNode;
                        dXMLNode = xmlDoc.CreateElement(string.Empty, xmlRootNodeName, string.Empty);
                        xmlDoc.AppendChild(dXMLNode);
                        dXMLUserNode = xmlDoc.CreateElement(string.Empty, converteduname, string.Empty);
                        dXMLNode.AppendChild(dXMLUserNode);
                        xmlDoc.Save(rootP);
                    }
                }
                catch (Exception exc)
                {
                    // A failed load leaves the XmlDocument without a root element, so the block
                    // below throws into its catch and the file is not changed.
                    Log.WriteLogFile("Exception @ writehostdesc: " + exc);
                }
                try
                {
                    XmlNode root = xmlDoc.DocumentElement;
                    XmlNodeList anyNode = xmlDoc.SelectNodes(root.Name.ToString());
                    if (anyNode != null)
                    {
                        XDocument doc = XDocument.Load(rootP);
                        // emp is this user's element; null sends control to the branch that
                        // creates the user element together with the entry.
                        XElement emp = doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault();
                        if (emp != null)
                        {
                            // deleteUser removes the user's element with all of its hosts and
                            // returns without appending.
                            if (modifyValue == "deleteUser")
                            {
                                emp.Remove();
                                doc.Save(rootP);
                                return;
                            }
                            else
                            {
                                // ToList takes the matches first so they can be removed during the
                                // loop; the file is saved after each removal.
                                foreach (XElement myElem1 in doc.Descendants(xmlRootNodeName).Descendants(converteduname).Descendants("HostDesc").Where((hd) => hd.Attribute("Hostname").Value.ToLower() == hostDesc.ToLower()).ToList())
                                {
                                    if (myElem1 != null)
                                    {
                                        myElem1.Remove(); doc.Save(rootP);
                                    }
                                }
                            }
                        }
                        if (emp != null)
                        {
                            try
                            {
                                // deleteentty set by DeleteRMHostDesc-style callers means the
                                // removal above is the whole change.
                                if (!deleteentty)
                                {
                                    // Counts other than 2, 3 or 4 match no case, so nothing is
                                    // appended after the removal.
                                    switch (cHelper)
                                    {
                                        case 4:
                                            doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault().Add(new XElement("HostDesc",
                                                    new XAttribute("Hostname", temp[0]),
                                                    new XAttribute("Hostkey", temp[1]),
                                                    new XAttribute("Hostwinuser", temp[2]),
                                                    new XAttribute("Hostwinpass", temp[3]),
                                                    new XAttribute("IsEnabled", "1")));
                                            doc.Save(rootP);
                                            break;
                                        // Case 3 has no Hostkey attribute: temp[1] and temp[2] are
                                        // the Windows username and password.
                                        case 3:
                                            doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault().Add(new XElement("HostDesc",
                                                    new XAttribute("Hostname", temp[0]),
                                                            new XAttribute("Hostwinuser", temp[1]),
                                                            new XAttribute("Hostwinpass", temp[2]),
                                                    new XAttribute("IsEnabled", "1")));
                                            doc.Save(rootP);
                                            break;
                                        case 2:
                                            // Case 2 stores only the key; an empty temp[1] still
                                            // produces a Hostkey attribute with an empty value.
                                            doc.Descendants(xmlRootNodeName).Descendants(converteduname).FirstOrDefault().Add(new XElement("HostDesc",
                                                    new XAttribute("Hostname", temp[0]),
                                                        new XAttribute("Hostkey", temp[1]),
                                                        new XAttribute("IsEnabled", "1")));
                                            doc.Save(rootP);
                                            break;



                                    }
                                }
                            }
                            catch (Exception exc1)
                            {
                                Log.WriteLogFile("Inner exception @ WriteHost if:" + Convert.ToString(exc1));
                            }
                        }
                        else
                        {
                            try
                            {
                                // A user without an element yet gets one under the first root
                                // element, holding the picked entry with the same attribute
                                // layouts as above.
                                switch (cHelper)
                                {
                                    case 4:
                                        doc.Descendants(xmlRootNodeName).FirstOrDefault().Add(new XElement(converteduname,
                                            (new XElement("HostDesc",
                                                    new XAttribute("Hostname", temp[0]),
                                                    new XAttribute("Hostkey", temp[1]),
                                                    new XAttribute("Hostwinuser", temp[2]),
                                                    new XAttribute("Hostwinpass", temp[3]),
                                                    new XAttribute("IsEnabled", "1")))));

                                        doc.Save(rootP);
                                        break;
                                    case 3:
                                        doc.Descendants(xmlRootNodeName).FirstOrDefault().Add(new XElement(converteduname,
                                            (new XElement("HostDesc",
                                                    new XAttribute("Hostname", temp[0]),
                                                             new XAttribute("Hostwinuser", temp[1]),
                                                             new XAttribute("Hostwinpass", temp[2]),
                                                    new XAttribute("IsEnabled", "1")))));

                                        doc.Save(rootP);
                                        break;
                                    case 2:
                                        doc.Descendants(xmlRootNodeName).FirstOrDefault().Add(new XElement(converteduname,
                                            (new XElement("HostDesc",
                                                   new XAttribute("Hostname", temp[0]),
                                                        new XAttribute("Hostkey", temp[1]),
                                                        new XAttribute("IsEnabled", "1")))));

                                        doc.Save(rootP);
                                        break;
                                }
                            }
                            catch (Exception exc1)
                            {
                                Log.WriteLogFile("Inner exception @ WriteHost else:" + Convert.ToString(exc1));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Covers a missing root element and a failed XDocument load; neither writes to
                    // the file.
                    Log.WriteLogFile("E @ WriteHostDescriptionsXML inner : " + exc);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("E @ WriteHostDescriptionsXML : " + exc);
            }
        }
    }
}
