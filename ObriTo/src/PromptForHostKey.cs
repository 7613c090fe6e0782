using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using GalviRio;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Asks, before a connection, for what the remote computer needs: mode "1" its personal key,
    /// "2" the key and the Windows user name and password, "0" only the Windows credentials.
    /// The answers are in NewHostKey, NewWinUser and NewWinPass.
    /// </summary>
    public class PromptForHostKey : SimpleDialog
    {
        public string NewHostKey = string.Empty;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;

        public PromptForHostKey(string hostDesc, string error, string showPKUI, string hostOS, string macId, RemotePCSuit owner)
            : base(hostDesc)
        {
            Tag = macId;
            bool askKey = showPKUI != "0";
            bool askWindows = showPKUI != "1";
            PasswordBox key = null;
            TextBox user = null;
            PasswordBox pass = null;
            if (askKey)
            {
                AddText("Enter the personal key of \"" + hostDesc + "\"");
                key = AddField(new PasswordBox());
            }
            if (askWindows)
            {
                AddText("Windows user name");
                user = AddField(new TextBox());
                AddText("Windows password");
                pass = AddField(new PasswordBox());
            }
            if (!string.IsNullOrEmpty(error))
                ShowError(error);
            AddButton("Connect", (s, e) =>
            {
                if ((key != null && string.IsNullOrEmpty(key.Password)) || (user != null && string.IsNullOrEmpty(user.Text)))
                {
                    ShowError("Fill in all fields.");
                    return;
                }
                NewHostKey = key?.Password ?? string.Empty;
                NewWinUser = user?.Text ?? string.Empty;
                NewWinPass = pass?.Password ?? string.Empty;
                Answer(true);
            }, isDefault: true);
            AddButton("Cancel", (s, e) => Answer(false), isCancel: true);
            Loaded += (s, e) => { if (key != null) key.Focus(); else user?.Focus(); };
        }

        /// <summary>The saved per-computer session settings of the performance viewer's settings file.</summary>
        public static List<PerformanceViewerSessionSettingsDetails> GetSessionSettingList()
        {
            bool read;
            PerformanceViewerSettingsJsonDetails settings = PerformanceCodecJson.Instance.ReadJsonSettingsFile(out read);
            return settings?.sessionSettings ?? new List<PerformanceViewerSessionSettingsDetails>();
        }

        /// <summary>
        /// Stores the "remember" flag of a computer for the signed-in user in HostDescRM.xml
        /// (the file CommonUtilityFunctions.ReadHostDescRMXML reads), replacing an older entry.
        /// </summary>
        public static void AddToHostDescriptionRMXML(string hostDesc, string rememberKey)
        {
            try
            {
                lock (CommonUtilityFunctions._lockObject)
                {
                    string path = App.dataPath + "HostDescRM.xml";
                    string userName = new IniFile("RPCSettings.ini").Read("Username", "DesktopIconClick");
                    string encUsername = XmlConvert.EncodeName(Convert.ToBase64String(Encoding.UTF8.GetBytes(userName)));
                    XDocument xdoc = null;
                    try
                    {
                        if (File.Exists(path))
                            xdoc = XDocument.Load(path);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ AddToHostDescriptionRMXML load : " + ex.Message);
                    }
                    if (xdoc == null || xdoc.Root == null || xdoc.Root.Name != "CalvaBex")
                        xdoc = new XDocument(new XElement("CalvaBex"));
                    XElement user = xdoc.Root.Element(encUsername);
                    if (user == null)
                    {
                        user = new XElement(encUsername);
                        xdoc.Root.Add(user);
                    }
                    user.Elements("HostDesc").Where(x => (string)x.Attribute("Hostname") == hostDesc.Trim()).Remove();
                    user.Add(new XElement("HostDesc", new XAttribute("Hostname", hostDesc.Trim()), new XAttribute("RememberKey", rememberKey)));
                    xdoc.Save(path);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AddToHostDescriptionRMXML : " + ex.Message);
            }
        }
    }
}
