using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Small dialogs of the main window, built in code: a message, the fields the caller reads
    /// back, and OK/Cancel (Yes/No) buttons.
    /// </summary>
    public class SimpleDialog : Window
    {
        protected readonly StackPanel Body = new StackPanel { Margin = new Thickness(20) };
        protected readonly TextBlock ErrorText = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed, Margin = new Thickness(0, 8, 0, 0) };
        private readonly StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };

        protected SimpleDialog(string title)
        {
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            SourceInitialized += WindowIconHelper.RemoveIcon;
            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            Body.Children.Add(ErrorText);
            StackPanel all = new StackPanel { Margin = new Thickness(0) };
            all.Children.Add(Body);
            Body.Children.Add(buttons);
            Content = all;
        }

        protected TextBlock AddText(string text)
        {
            TextBlock block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            Body.Children.Insert(Body.Children.IndexOf(ErrorText), block);
            return block;
        }

        protected T AddField<T>(T field) where T : UIElement
        {
            Body.Children.Insert(Body.Children.IndexOf(ErrorText), field);
            return field;
        }

        protected Button AddButton(string text, RoutedEventHandler click, bool isDefault = false, bool isCancel = false)
        {
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
            button.Click += click;
            buttons.Children.Add(button);
            return button;
        }

        protected void ShowError(string text)
        {
            ErrorText.Text = text;
            ErrorText.Visibility = Visibility.Visible;
        }

        protected void Answer(bool result)
        {
            DialogResult = result;
            Close();
        }
    }

    /// <summary>The group calls of the service (the addresses the group editor uses).</summary>
    internal static class GroupApi
    {
        public const string AddGroupURL = "https://web1.service.example/rpcnew/api/v1/computer/addGroup";
        public const string RenameGroupURL = "https://web1.service.example/rpcnew/api/v1/computer/renameGroup";

        /// <summary>The account's tokens and the given fields as a form body.</summary>
        public static string Form(params string[] nameValues)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string user = ini.Read("Username", "DesktopIconClick");
            StringBuilder body = new StringBuilder();
            body.Append(HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT")));
            body.Append("&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(ini.Read(user, "AT")));
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                body.Append("&" + HttpUtility.UrlEncode(nameValues[i]) + "=" + HttpUtility.UrlEncode(nameValues[i + 1]));
            return body.ToString();
        }

        /// <summary>True when the service answers status OK, code 200; else the service's text in <paramref name="description"/>.</summary>
        public static bool Post(string url, string body, out string description)
        {
            JObject json;
            return Post(url, body, out description, out json);
        }

        /// <summary>As above; <paramref name="json"/> is the service's answer (null when it is none).</summary>
        public static bool Post(string url, string body, out string description, out JObject json)
        {
            json = null;
            description = Properties.strings.String_TemporaryIssueTry;
            string answer = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 12000;
                request.Method = "POST";
                ServerCommunicator sc = new ServerCommunicator();
                sc.CheckProxy(ref request);
                request.UserAgent = sc.AGENT + App.Version;
                byte[] buffer = Encoding.ASCII.GetBytes(body);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = buffer.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(buffer, 0, buffer.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    answer = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        answer = reader.ReadToEnd();
                RPCSuiteLog.WriteLogFile("E @ GroupApi " + url + " : " + ex.Message + " " + answer);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GroupApi " + url + " : " + ex.ToString());
                return false;
            }
            try
            {
                json = JObject.Parse(answer);
                if ((string)json["status"] == "OK" && (int?)json["code"] == 200)
                    return true;
                JToken message = json["message"];
                string desc = message == null ? null : (message.Type == JTokenType.Object ? (string)message["desc"] : message.ToString());
                if (!string.IsNullOrEmpty(desc))
                    description = desc;
            }
            catch (Exception) { }
            return false;
        }
    }

    /// <summary>
    /// Creates a group, or renames <paramref name="currentName"/> when it is given, through the
    /// service; the new name is in strNewGroupName afterwards.
    /// </summary>
    public class CreateGroup : SimpleDialog
    {
        public string strNewGroupName = string.Empty;
        private readonly List<string> existingNames;
        private readonly string currentName;
        private readonly RemotePCSuit owner;
        private readonly TextBox nameBox = new TextBox { MaxLength = 50 };

        public CreateGroup(List<string> existingGroupNames, string currentName, RemotePCSuit owner)
            : base(string.IsNullOrEmpty(currentName) ? "Create Group" : "Rename Group")
        {
            existingNames = existingGroupNames ?? new List<string>();
            this.currentName = currentName;
            this.owner = owner;
            AddText("Group name");
            AddField(nameBox).Text = currentName ?? string.Empty;
            AddButton("OK", (s, e) => Save(), isDefault: true);
            AddButton("Cancel", (s, e) => Answer(false), isCancel: true);
            Loaded += (s, e) => nameBox.Focus();
        }

        private void Save()
        {
            string name = nameBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                ShowError("Enter a group name.");
                return;
            }
            if (name == currentName)
            {
                Answer(false);
                return;
            }
            if (existingNames.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
            {
                ShowError("A group with this name already exists.");
                return;
            }
            string description;
            JObject answer;
            bool done = string.IsNullOrEmpty(currentName)
                ? GroupApi.Post(GroupApi.AddGroupURL, GroupApi.Form("group_name", name, "mch", string.Empty), out description, out answer)
                : GroupApi.Post(GroupApi.RenameGroupURL, GroupApi.Form("oldgroup_name", currentName, "newgroup_name", name, "mch", string.Empty), out description, out answer);
            if (!done)
            {
                ShowError(description);
                return;
            }
            strNewGroupName = name;
            // As the group editor does, the window's group lists take the group the service answers
            // (message.group_info), a rename dropping the old name: the next "already exists" check reads them.
            if (owner != null)
            {
                JObject info = (answer["message"] as JObject)?["group_info"] as JObject;
                if (!string.IsNullOrEmpty(currentName))
                {
                    owner.lstGroupNameID.RemoveAll(x => x.team_name == currentName);
                    owner.GroupNamesList.Remove(currentName);
                }
                owner.lstGroupNameID.Add(new GroupNameID { team_id = (string)info?["team_id"], team_name = (string)info?["team_name"] ?? name, team_user = (string)info?["team_user"], team_computer = (string)info?["team_computer"] });
                owner.GroupNamesList.Add(name);
            }
            // As the group editor does: the list is refreshed (Global\RPCRefresh), and the window's group toast reads the names under "Group Name".
            GlobalEvents.GetInstance.SetGlobalEvent("Global\\RPCRefresh");
            IniFile ini = new IniFile("RPCSettings.ini");
            ini.Write("Old Group Name", HttpUtility.UrlEncode(string.IsNullOrEmpty(currentName) ? name : currentName), "Group Name");
            if (!string.IsNullOrEmpty(currentName))
                ini.Write("New Group Name", HttpUtility.UrlEncode(name), "Group Name");
            owner?.ShowGroupCreateToastMessage(string.IsNullOrEmpty(currentName) ? "1" : "2", name, currentName ?? string.Empty);
            Answer(true);
        }
    }

    /// <summary>Asks before deleting a group and deletes it through the service; true when it is gone.</summary>
    public class DeleteGroupConfirmation : SimpleDialog
    {
        public DeleteGroupConfirmation(string groupName, RemotePCSuit owner) : base("Delete Group")
        {
            AddText("Are you sure you want to delete the group \"" + groupName + "\"? Its computers move to the default group.");
            AddButton("Yes", (s, e) =>
            {
                // The window's delete call posts it, shows the group toast and drops the name from GroupNamesList.
                owner.Deletegroup(groupName);
                if (!owner.GroupNamesList.Contains(groupName))
                    Answer(true);
                else
                    ShowError(Properties.strings.String_TemporaryIssueTry);
            }, isDefault: true);
            AddButton("No", (s, e) => Answer(false), isCancel: true);
        }
    }

    /// <summary>Asks whether the computer is to be removed from the account.</summary>
    public class DeleteHostConfirmationWindow : SimpleDialog
    {
        public DeleteHostConfirmationWindow(string machineName) : base("Remove Computer")
        {
            AddText("Are you sure you want to remove \"" + machineName + "\" from your account?");
            AddButton("Yes", (s, e) => Answer(true), isDefault: true);
            AddButton("No", (s, e) => Answer(false), isCancel: true);
        }
    }

    /// <summary>Picks the group the selected computers move to (NewlySelectedGroup, MoveMacIds) and moves them through the service.</summary>
    public class AssignGroup : SimpleDialog
    {
        public string NewlySelectedGroup = string.Empty;
        public List<string> MoveMacIds = new List<string>();
        private readonly ComboBox groupBox = new ComboBox();

        public AssignGroup(List<GroupNameID> groups, List<GroupListDataModel> selectedHosts) : base("Move to Group")
        {
            List<GroupListDataModel> hosts = selectedHosts ?? new List<GroupListDataModel>();
            AddText("Move " + hosts.Count + " computer(s) to:");
            groupBox.ItemsSource = (groups ?? new List<GroupNameID>()).Select(x => x.team_name).ToList();
            AddField(groupBox);
            AddButton("Move", (s, e) =>
            {
                if (groupBox.SelectedItem == null)
                {
                    ShowError("Select a group.");
                    return;
                }
                NewlySelectedGroup = groupBox.SelectedItem.ToString();
                MoveMacIds = hosts.Select(x => x.MachineID).Distinct().ToList();
                // The service moves them (group_name and the ids in mch); the window then redraws the list.
                Tuple<bool, int, string> result = System.Threading.Tasks.Task.Run(() => MoveComputers.GetInstance.MoveComputer(string.Join(",", MoveMacIds), NewlySelectedGroup)).Result;
                if (result == null || !result.Item1)
                {
                    ShowError(result == null ? Properties.strings.String_TemporaryIssueTry : result.Item3);
                    return;
                }
                Answer(true);
            }, isDefault: true);
            AddButton("Cancel", (s, e) => Answer(false), isCancel: true);
        }
    }

    /// <summary>
    /// Warns that the computer goes to sleep after the given time (seconds), which ends remote
    /// access; opens the power options, and "Do not show again" sets SettingsPower.
    /// </summary>
    public class ChangeSleepSettings : SimpleDialog
    {
        public ChangeSleepSettings(int sleepSeconds) : base(App.ProductName)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            AddText("This computer goes to sleep after " + Math.Max(1, sleepSeconds / 60) + " minute(s) of inactivity. It cannot be reached remotely while it sleeps.");
            CheckBox doNotAsk = AddField(new CheckBox { Content = "Do not show again" });
            doNotAsk.Checked += (s, e) => ini.Write("SettingsPower", "1", "General Settings");
            doNotAsk.Unchecked += (s, e) => ini.Write("SettingsPower", "0", "General Settings");
            AddButton("Change sleep settings", (s, e) =>
            {
                try { Process.Start("powercfg.cpl"); }
                catch (Exception ex) { RPCSuiteLog.WriteLogFile("E @ ChangeSleepSettings : " + ex.Message); }
                Close();
            });
            AddButton("OK", (s, e) => Close(), isDefault: true, isCancel: true);
        }
    }

    /// <summary>Tells the user, after a check from the tray, that the installed version is the latest.</summary>
    public class CheckForUpdate : SimpleDialog
    {
        public CheckForUpdate() : base(App.ProductName)
        {
            AddText("You are using the latest version of " + App.ProductName + " (" + App.Version + ").");
            AddButton("OK", (s, e) => Close(), isDefault: true, isCancel: true);
            Closed += (s, e) => App.ShowCFU = null;
        }
    }

    /// <summary>The remote computer runs a version too old for the requested feature.</summary>
    public class PartnerUpgrade : SimpleDialog
    {
        public PartnerUpgrade(string type, string hostDesc) : base(App.ProductName)
        {
            Tag = type;
            Topmost = true;
            AddText("The computer \"" + hostDesc + "\" runs an older version of " + App.ProductName + ". Update it to the latest version to use this feature.");
            AddButton("OK", (s, e) => Close(), isDefault: true, isCancel: true);
        }
    }

    /// <summary>The Windows administrator credentials window of a session; the main window closes it when the session answers.</summary>
    public class WindowsAdminCredPopup : SimpleDialog
    {
        public WindowsAdminCredPopup() : base(App.ProductName)
        {
        }
    }

    /// <summary>
    /// Asks for a computer's personal key (NewHostKey) and, when <paramref name="type"/> is
    /// not 0, the Windows user name and password (NewWinUser, NewWinPass).
    /// </summary>
    public class PersonalKey : SimpleDialog
    {
        public string NewHostKey = string.Empty;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;

        public PersonalKey(int type, string hostDesc) : base("Personal Key")
        {
            AddText("Enter the personal key of \"" + hostDesc + "\"");
            PasswordBox key = AddField(new PasswordBox());
            TextBox user = null;
            PasswordBox pass = null;
            if (type != 0)
            {
                AddText("Windows user name");
                user = AddField(new TextBox());
                AddText("Windows password");
                pass = AddField(new PasswordBox());
            }
            AddButton("OK", (s, e) =>
            {
                if (string.IsNullOrEmpty(key.Password))
                {
                    ShowError("Enter the personal key.");
                    return;
                }
                NewHostKey = key.Password;
                NewWinUser = user?.Text ?? string.Empty;
                NewWinPass = pass?.Password ?? string.Empty;
                Answer(true);
            }, isDefault: true);
            AddButton("Cancel", (s, e) => Answer(false), isCancel: true);
            Loaded += (s, e) => key.Focus();
        }
    }

    /// <summary>
    /// Folder picker with the options the recording-folder setting sets; the picking is done by
    /// the Windows folder browser.
    /// </summary>
    public class FolderBrowserDialogEx
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowEditBox { get; set; }
        public bool ShowBothFilesAndFolders { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.RootFolder = RootFolder;
                dialog.SelectedPath = SelectedPath;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                    SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }

    /// <summary>
    /// The note a connected viewer leaves on this computer: the header names the viewer, the
    /// text can be edited while a viewer is connected, and closing raises closeStickyNote.
    /// </summary>
    public class StickyNote : Window
    {
        public event EventHandler closeStickyNote;
        public string StickycomputerName;
        public readonly TextBlock Header = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) };
        public readonly TextBox StickyTextBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 150, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public StickyNote(string viewerName)
        {
            StickycomputerName = viewerName;
            Title = App.ProductName;
            Width = 300;
            SizeToContent = SizeToContent.Height;
            Topmost = true;
            SourceInitialized += WindowIconHelper.RemoveIcon;
            if (!string.IsNullOrEmpty(viewerName) && !viewerName.Contains("@RPCWeb"))
            {
                Header.Text = (viewerName.Length > 15 ? viewerName.Substring(0, 15) + "..." : viewerName) + "'s Note";
                Header.ToolTip = viewerName;
            }
            else
            {
                Header.Text = "Sticky Note";
            }
            Button close = new Button { Content = "Close", MinWidth = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => closeStickyNote?.Invoke(this, EventArgs.Empty);
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(Header);
            panel.Children.Add(StickyTextBox);
            panel.Children.Add(close);
            Content = panel;
            Loaded += (s, e) => StickyTextBox.Focus();
        }

        public void StartEditing()
        {
            StickyTextBox.IsReadOnly = false;
        }

        public void StopEditing()
        {
            StickyTextBox.IsReadOnly = true;
        }
    }

    /// <summary>
    /// The comments of a computer: shows them and saves an edited text through the service's
    /// comment call (the address the sibling client, GalviRio, uses, on this part's web1 host).
    /// </summary>
    public class Comments : SimpleDialog
    {
        private const string AddCommentsURL = "https://web1.service.example/rpcnew/api/computer/addComments";

        public Comments(GroupListDataModel host, RemotePCSuit owner) : base(host?.MachineName)
        {
            AddText("Comments");
            TextBox text = AddField(new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120, MaxLength = 500, Text = host?.Comments ?? string.Empty });
            AddButton("Save", (s, e) =>
            {
                string description;
                if (GroupApi.Post(AddCommentsURL, GroupApi.Form("machine_id", host?.MachineID, "note_comment", text.Text), out description))
                {
                    if (host != null)
                        host.Comments = text.Text;
                    Answer(true);
                }
                else
                {
                    ShowError(description);
                }
            }, isDefault: true);
            AddButton("Cancel", (s, e) => Answer(false), isCancel: true);
        }
    }
}
