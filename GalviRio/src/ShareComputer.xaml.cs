/*
 * A dialog where the signed-in user picks other users and shares one remote machine with them. On
 * load, a background task posts to the unshared-users endpoint and turns the JSON reply into
 * ShareComputerUserDetails sorted by email. It then assigns that list to AvailableList on the UI
 * thread, and the property's change callback installs a text filter on the list's default view.
 * The search box drives a popup list, filtered by the typed text and by what is already in
 * SelectedList, and keys and clicks copy entries into SelectedList. Share posts one request per
 * chosen user's proxy_topic on a separate thread, shows a notification if the last request
 * succeeded, and closes the window.
 */
using System;
using ObriTo.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using System.Windows.Threading;
using Newtonsoft.Json;

using System.Windows.Interop;
using Forms = System.Windows.Forms;
using System.Collections.ObjectModel;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// One user row in the popup and in the selected list. EmailId is filled from username and is
    /// the key used for matching, filtering and sorting.
    /// </summary>
    public class ShareComputerUserDetails
    {
        public string EmailId { get; set; }
        public string username { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string proxy_topic { get; set; }
        public bool admin { get; set; }
    }
    /// <summary>
    /// Shape of the JSON reply deserialized by Newtonsoft.Json in GetSharedUnSharedUsersList.
    /// </summary>
    public class SharedUnsharedUserList
    {
        public string status { get; set; }
        public int code { get; set; }
        public Message message { get; set; }

    }
    public class Message
    {
        public Unshareduserlist[] unSharedUserList { get; set; }
        public Shareduserlist[] sharedUserList { get; set; }
    }

    /// <summary>
    /// An entry of the reply's unSharedUserList, copied field by field into
    /// ShareComputerUserDetails.
    /// </summary>
    public class Unshareduserlist
    {
        public string username { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string proxy_topic { get; set; }
        public bool admin { get; set; }
    }

    public class Shareduserlist
    {
        public string username { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string proxy_topic { get; set; }
        public bool admin { get; set; }

    }
    /// <summary>
    /// Interaction logic for ShareComputer.xaml
    /// </summary>
    public partial class ShareComputer : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The machine picked from the context menu. Its MachineID keys both web requests, and its
        /// HostName goes into the title and the share request.
        /// </summary>
        private RemoteHostModel selectditem;
        /// <summary>
        /// Set by SelectSelectedItem when the entry is already selected, so the Return handler
        /// keeps the duplicate message instead of the generic one. It is reset on every key down in
        /// the search box.
        /// </summary>
        bool alreadyselected;
        private bool _isBusy;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set from worker threads (LoadData, ShareComputertoUsers) as well as from the UI thread.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Names longer than 12 characters are cut to their first 10 plus "...", and the full name
        /// with "-PC" goes in the tooltip. For example, "WORKSTATION-ALPHA" (17 characters) shows
        /// "WORKSTATIO...". Shorter names show in full with "-PC".
        /// </summary>
        public ShareComputer(RemoteHostModel ContextMenuClickedItem)
        {
            try
            {
                // ProcessRenderMode applies to the whole process, not only this window.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                if (ContextMenuClickedItem.HostName.Length > 12)
                {
                    var firsttenchar = ContextMenuClickedItem.HostName.Substring(0, 10);

                    txtShareComputerTitle.Text = " " + strings.String_ShareComputer + " - " + firsttenchar + "..." ;
                    txtShareComputerTitle.ToolTip = ContextMenuClickedItem.HostName + "-PC";
                }
                else
                {
                    txtShareComputerTitle.Text = " " + strings.String_ShareComputer + " - " + ContextMenuClickedItem.HostName + "-PC" ;
                }
                selectditem = ContextMenuClickedItem;
                // Runs once the native window has been created.
                SourceInitialized += WindowIconHelper.RemoveIcon;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ ShareComputer Constructor " + ex.Message);
            }

        }

        /// <summary>
        /// SelectedList is created here, before DataContext is set and before any key handler can
        /// add to it. The search box stays disabled until LoadData re-enables it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedList = new ObservableCollection<ShareComputerUserDetails>();
                txtSearchUser.IsEnabled = false;
                // The fetch runs off the UI thread, so exceptions inside the task are not caught
                // by this try block.
                Task.Factory.StartNew(() => LoadData(selectditem.MachineID));
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ Window_Loaded " + ex.Message);
                IsBusy = false;
            }
        }
        /// <summary>
        /// The checks run in order: network, account upgrade, then any leftover search text (an
        /// unknown address stops the share), then at least one recipient. Values are copied into
        /// locals before the thread starts, so the worker never reads controls or dependency
        /// properties.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow()) { return; }
            if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(txtSearchUser.Text))
            {
                // True means the typed text matched no user. False means it was empty or was added
                // to SelectedList.
                if (CheckForManualEntryOrPastedItem())
                {
                    txtSearchUser.Focus();
                    e.Handled = true;
                    return;
                }
            }
            if (SelectedList.Count == 0)
            {
                lblErrorMsg.Content = strings.String_ShareWarningMsg;
                txtSearchUser.Focus();
                e.Handled = true;
                return;
            }
            string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var proxy_topicslst = SelectedList.Select(x => x.proxy_topic).ToList();
            string MachineID = selectditem.MachineID;
            string MachineName = selectditem.HostName;

            // A plain thread that nobody waits on. It closes the window itself through the
            // dispatcher when done.
            Thread t = new Thread(() =>
             {
                 ShareComputertoUsers(sUserName, MachineID, MachineName, proxy_topicslst);
             });
            t.Start();
        }
        /// <summary>
        /// Setting DialogResult throws InvalidOperationException unless the window was shown with
        /// ShowDialog.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Runs on a worker thread. Dispatcher.Invoke is needed because AvailableList and the
        /// controls may only be touched on the UI thread. Assigning AvailableList fires
        /// OnAvailableListChanged, which installs the filter and marks the list loaded.
        /// </summary>
        private void LoadData(string machineID)
        {
            IsBusy = true;
            var unSharedlst = GetSharedUnSharedUsersList(machineID);
            this.Dispatcher.Invoke(() =>
            {
                AvailableList = unSharedlst;
                txtSearchUser.IsEnabled = true;
                txtSearchUser.Focus();
                System.Windows.Input.Keyboard.Focus(txtSearchUser);
            });
            // Reached only after the synchronous Invoke has finished.
            IsBusy = false;
        }
        /// <summary>
        /// Sends one POST per recipient proxy_topic. Each carries the viewer token, the sender's
        /// own proxy_topic (read from the AT section under the user's name), the machine ID and
        /// name, and the product code. finalresult holds only the last request's outcome; with an
        /// empty list it stays false and no notification is shown.
        /// </summary>
        private void ShareComputertoUsers(string sUserName, string machineID, string machineName, List<string> proxy_topicslst)
        {
            try
            {
                IsBusy = true;
                string strResult = string.Empty;
                bool finalresult = false;
                string globalToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string proxy_topic = ConfigurationIniFile.GetInstance.Read(sUserName, "AT");
                foreach (var recipientProxyTopicString in proxy_topicslst)
                {
                    // Keys and values are URL-encoded and joined as key=value pairs with "&". The
                    // product-code suffix is appended as returned.
                    string sPost = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(globalToken)
                              + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic)
                              + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID)
                              + "&" + HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(recipientProxyTopicString)
                              + "&" + HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName)
                              + SetupProductTypeMapping.GetInstance.AppendProductCode();


                    Log.WriteLogFile("Before ShareComputertoUsers ExecuteURL");
                    bool isAPISucess = false;
                    string location = string.Empty;
                    // A new client is created and disposed for each recipient.
                    using (var objAPI = new WEBAPI(30000))
                    {
                        isAPISucess = objAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ShareHost), sPost, ref strResult, ref location, false, RemotePCMainUI.SubscribeBy.Deafult);
                    }
                    Log.WriteLogFile("After ShareComputertoUsers ExecuteURL");
                    Log.WriteLogFile($" isAPISucess -  {isAPISucess}");
                    Log.WriteLogFile("ShareComputertoUsers - Result [" + strResult + "]");
                    finalresult = isAPISucess;
                }

                if (finalresult)
                {
                    CommonMethods.GetInstance.DisplayNotification(GalviRio.Properties.strings.String_InvitationSentToEmails, true, 5);
                }

                IsBusy = false;
                // BeginInvoke is used because this runs on a worker thread. The window closes
                // whether or not any request succeeded.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Forms.MethodInvoker)delegate
                {
                    this.Close();
                });
            }
            catch (Exception ex)
            {
                // After an exception the window stays open and the busy flag is cleared.
                IsBusy = false;
                Log.WriteLogFile("Execption @ ShareComputertoUsers " + ex.Message);
            }
        }
        /// <summary>
        /// Posts the token, own proxy_topic and machine ID. It keeps only unSharedUserList entries
        /// whose username differs from the signed-in name, maps them with EmailId set to username,
        /// and sorts by EmailId. Any failure (request, empty reply, bad JSON, missing message or
        /// list) is logged and yields an empty collection, never null.
        /// </summary>
        private ObservableCollection<ShareComputerUserDetails> GetSharedUnSharedUsersList(string machineID)
        {
            string strResult = string.Empty;
            List<ShareComputerUserDetails> unSharedUserList = new List<ShareComputerUserDetails>();
            try
            {
                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strName = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UnSharedUsers);
                string globalToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string proxy_topic = ConfigurationIniFile.GetInstance.Read(sUserName, "AT");
                string sPost = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(globalToken)
                                   + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic)
                                   + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID)
                                    + SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("Before GetSharedUnSharedUsersList ExecuteURL");
                bool isAPISucess = false;
                string location = string.Empty;
                using (var objAPI = new WEBAPI(30000))
                {
                    isAPISucess = objAPI.ExecutePostURL(strName, sPost, ref strResult, ref location, false, RemotePCMainUI.SubscribeBy.Deafult);
                }
                Log.WriteLogFile("After GetSharedUnSharedUsersList ExecuteURL");
                Log.WriteLogFile($" isAPISucess -  {isAPISucess}");
                Log.WriteLogFile("GetSharedUnSharedUsersList - Result [" + strResult + "]");
                if (!string.IsNullOrWhiteSpace(strResult))
                {
                    var sharedUnsharedUsers = JsonConvert.DeserializeObject<SharedUnsharedUserList>(strResult);
                    // For example, entries b@x, me@x and a@x, with me@x signed in, give [a@x,
                    // b@x].
                    unSharedUserList = sharedUnsharedUsers.message.unSharedUserList
                  .Where(x => x.username != sUserName)
                  .Select(x => new ShareComputerUserDetails
                  {
                      EmailId = x.username,
                      username = x.username,
                      firstname = x.firstname,
                      lastname = x.lastname,
                      proxy_topic = x.proxy_topic,
                      admin = x.admin
                  }).OrderBy(x => x.EmailId).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ GetSharedUnSharedUsersList " + ex.Message);
            }
            return new ObservableCollection<ShareComputerUserDetails>(unSharedUserList);
        }
        /// <summary>
        /// Handles text typed or pasted without choosing from the popup. An exact email match,
        /// ignoring case, is added to SelectedList and the box is cleared (returns false). No match
        /// sets the validation message and returns true, so the caller stops. Exceptions show the
        /// message, are logged, and return false.
        /// </summary>
        private bool CheckForManualEntryOrPastedItem()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(txtSearchUser.Text))
                {
                    var item = AvailableList.FirstOrDefault(item => item.EmailId.Equals(txtSearchUser.Text, StringComparison.InvariantCultureIgnoreCase));
                    if (item != null)
                    {
                        SelectedList.Add(item);
                        txtSearchUser.Clear();
                        return false;
                    }
                    lblErrorMsg.Content = strings.String_ShareValidateMsg;
                    return true;
                }
            }
            catch (Exception ex)
            {
                lblErrorMsg.Content = strings.String_ShareValidateMsg;
                Log.WriteLogFile("Execption @ CheckForManualEntryOrPastedItem " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Backs the popup list. Replacing the whole collection runs OnAvailableListChanged;
        /// changing its items does not.
        /// </summary>
        public ObservableCollection<ShareComputerUserDetails> AvailableList
        {
            get { return (ObservableCollection<ShareComputerUserDetails>)GetValue(AvailableListProperty); }
            set { SetValue(AvailableListProperty, value); }
        }

        public ObservableCollection<ShareComputerUserDetails> SelectedList
        {
            get { return (ObservableCollection<ShareComputerUserDetails>)GetValue(SelectedListProperty); }
            set { SetValue(SelectedListProperty, value); }
        }

        /// <summary>
        /// No change callback. It stays null until Window_Loaded assigns a new collection.
        /// </summary>
        public static readonly DependencyProperty SelectedListProperty = DependencyProperty.Register("SelectedList", typeof(ObservableCollection<ShareComputerUserDetails>), typeof(ShareComputer), new UIPropertyMetadata(null));

        /// <summary>
        /// The callback-only metadata constructor: the default value is null and
        /// OnAvailableListChanged runs on each change.
        /// </summary>
        public static readonly DependencyProperty AvailableListProperty = DependencyProperty.Register("AvailableList", typeof(ObservableCollection<ShareComputerUserDetails>), typeof(ShareComputer), new UIPropertyMetadata(OnAvailableListChanged));

        /// <summary>
        /// The remove button's DataContext is the selected entry. Entries picked from AvailableList
        /// are never taken out of it, only hidden by SearchFilter, so Contains usually finds them
        /// and Refresh makes them visible again.
        /// </summary>
        private void btnSelectedUserRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var obj = (sender as FrameworkElement).DataContext as ShareComputerUserDetails;
                if (obj != null)
                {
                    SelectedList.Remove(obj);
                    if (!AvailableList.Contains(obj))
                        AvailableList.Add(obj);
                    Refresh();
                    txtSearchUser.Focus();
                }
            }
            catch (Exception es)
            {
                Log.WriteLogFile("Exception @ ShareComputer- btnSelectedUserRemove_Click: " + es.ToString());
            }
        }

        /// <summary>
        /// Tab moves focus to the Share button, and Return tries to add the current entry.
        /// </summary>
        private void txtSearchUser_KeyDown(object sender, KeyEventArgs e)
        {
            alreadyselected = false;
            lblErrorMsg.Content = string.Empty;
            Key k = e.Key;

            switch (k)
            {
                case Key.Tab:
                    btnShare.Focus();
                    break;
                case Key.Return:
                    if (!popupAvilableUserList.IsOpen)
                    {
                        //Force update the source before processing the text
                        BindingExpression exp = txtSearchUser.GetBindingExpression(TextBox.TextProperty);
                        exp.UpdateSource();
                        // With a validation error the key is left unhandled and nothing is
                        // selected.
                        if (exp.HasError)
                            return;
                    }

                    // On success SelectSelectedItem has already cleared the box. On failure the
                    // text is dropped, and the generic message shows unless the duplicate message
                    // is already up.
                    if (SelectSelectedItem())
                    {
                        e.Handled = true;
                        return;
                    }

                    txtSearchUser.Text = string.Empty;
                    if (!alreadyselected)
                        lblErrorMsg.Content = strings.String_ShareValidateMsg;
                    txtSearchUser.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Refilters on every key release so the popup matches the new text, then lets HandleKeys
        /// open or close it. Up, Down, Return and Tab are skipped because PreviewKeyDown or KeyDown
        /// already dealt with them.
        /// </summary>
        private void txtSearchUser_KeyUp(object sender, KeyEventArgs e)
        {
            Refresh();
            Key k = e.Key;
            switch (k)
            {
                case Key.Tab:
                case Key.Return:
                case Key.Up:
                case Key.Down:
                    break;
                default:
                    e.Handled = HandleKeys(e.Key, false);
                    break;
            }
        }
        private void txtSearchUser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed, so it never reaches the email box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
            switch (e.Key)
            {
                //For some reason, the backspace key repeat doesn't raise a key up event
                case Key.Back:
                case Key.Down:
                case Key.Up:
                    {
                        //Navigate list and toggle popup here, rather than relying on a KeyUp event since it will not fire
                        //if the popup is opened and a key is held down
                        e.Handled = HandleKeys(e.Key, true);
                        return;
                    }
                case Key.F5:
                    {
                        // F5 empties the list, marks it unloaded and loads it again, as the
                        // window does when it opens.
                        m_availableListLoaded = false;
                        // Clear keeps the same collection, so no change callback fires. The flag
                        // turns true again only when LoadData assigns the new collection.
                        AvailableList.Clear();
                        txtSearchUser.IsEnabled = false;
                        Task.Factory.StartNew(() => LoadData(selectditem.MachineID));
                        return;
                    }
            }
        }
        /// <summary>
        /// False until AvailableList is first assigned, and again during an F5 reload. While false,
        /// SelectSelectedItem only opens the popup.
        /// </summary>
        public bool m_availableListLoaded;

        /// <summary>
        /// Each new collection gets its own default view, so the filter has to be set again every
        /// time the property is replaced.
        /// </summary>
        private static void OnAvailableListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ShareComputer senderWindow = sender as ShareComputer;
            if (senderWindow != null)
            {
                ListCollectionView view = senderWindow.GetListCollectionView();
                if (view != null)
                    view.Filter = senderWindow.SearchFilter;
                senderWindow.m_availableListLoaded = true;
            }
        }
        private void lstAvilableUserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectSelectedItem();
        }

        /// <summary>
        /// Tab or Return in the list adds the highlighted entry, and the key is marked handled.
        /// </summary>
        private void lstAvilableUserList_KeyDown(object sender, KeyEventArgs e)
        {
            var k = e.Key;
            if (k == Key.Tab || k == Key.Return)
            {
                SelectSelectedItem();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clicks on the selected-user list send focus back to the search box.
        /// </summary>
        private void UserList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtSearchUser.Focus();
            e.Handled = true;
        }

        private void UserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtSearchUser.Focus();
            e.Handled = true;
        }
        /// <summary>
        /// Re-runs SearchFilter over AvailableList. This is needed after SelectedList or the search
        /// text changes, because the view tracks neither.
        /// </summary>
        private void Refresh()
        {
            ListCollectionView view = GetListCollectionView();
            if (view != null)
                view.Refresh();
        }
        /// <summary>
        /// Takes the highlighted popup entry when the popup is open; otherwise it takes the exact
        /// email match of the trimmed text, ignoring case. Returns true only when a new entry was
        /// added. A duplicate sets alreadyselected and the duplicate message and returns false, as
        /// does no match.
        /// </summary>
        private bool SelectSelectedItem()
        {
            // Before the list has arrived, it only opens the popup and reports no selection.
            if (!m_availableListLoaded)
            {
                popupAvilableUserList.IsOpen = true;
                return false;
            }

            ShareComputerUserDetails t = null;
            if (popupAvilableUserList.IsOpen)
            {
                t = lstAvilableUserList.SelectedItem as ShareComputerUserDetails;
            }
            else
            {
                string newName = txtSearchUser.Text.Trim();
                t = AvailableList.FirstOrDefault(item => item.EmailId.Equals(newName, StringComparison.InvariantCultureIgnoreCase));
            }

            if (t != null)
            {
                if (SelectedList.Contains(t))
                {
                    txtSearchUser.Text = string.Empty;
                    lblErrorMsg.Content = strings.String_ShareValidateMsg1;
                    alreadyselected = true;
                    txtSearchUser.Focus();
                }
                else
                {
                    SelectedList.Add(t);
                    txtSearchUser.Clear();
                    txtSearchUser.Focus();
                    popupAvilableUserList.IsOpen = false;
                    Refresh();
                    return true;
                }
            }
            return false;
        }
        private bool SearchFilter(object obj)
        {
            ShareComputerUserDetails currentObj = obj as ShareComputerUserDetails;
            if (currentObj != null)
            {
                if (SelectedList != null)
                    if (SelectedList.Any(item => item.EmailId == currentObj.EmailId))
                        return false;

                string currentFilter = txtSearchUser.Text;
                if (currentFilter == string.Empty)
                    return true;
                else
                    return currentObj.EmailId.IndexOf(currentFilter, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            return false;
        }

        /// <summary>
        /// For an ObservableCollection the default view is a ListCollectionView, so the cast holds.
        /// </summary>
        private ListCollectionView GetListCollectionView()
        {
            return (ListCollectionView)CollectionViewSource.GetDefaultView(AvailableList);
        }

        /// <summary>
        /// Decides whether the popup should be open (setFocus) and which row to highlight. The
        /// return value tells the caller whether to mark the key handled. Down opens the popup or
        /// moves down a row, Up moves up but never above row 0, F4 toggles, and Escape closes.
        /// Backspace on an empty box closes the popup.
        /// </summary>
        private bool HandleKeys(Key Key, bool previewDown)
        {
            bool retval = false;
            bool? setFocus = null;
            int? setSelectedIndex = null;

            switch (Key)
            {
                case Key.Down:
                    if (popupAvilableUserList.IsOpen)
                        setSelectedIndex = lstAvilableUserList.SelectedIndex + 1;

                    setFocus = true;
                    retval = true;
                    break;

                case Key.Up:
                    if (popupAvilableUserList.IsOpen)
                    {
                        setSelectedIndex = Math.Max(lstAvilableUserList.SelectedIndex - 1, 0);
                        setFocus = true;
                        retval = true;
                    }
                    break;

                case Key.F4:
                    if (popupAvilableUserList.IsOpen)
                        setFocus = false;
                    else
                        setFocus = true;
                    retval = true;
                    break;

                case Key.Escape:
                    if (popupAvilableUserList.IsOpen)
                    {
                        setFocus = false;
                        retval = true;
                    }
                    break;

                case Key.Back:
                    if (txtSearchUser.Text == string.Empty)
                    {
                        // Removal happens only on the preview key-down pass, since KeyUp also
                        // routes Backspace here. Each press or repeat removes one user, the most
                        // recently added.
                        if (previewDown)
                        {
                            if (SelectedList != null && SelectedList.Count > 0)
                            {
                                SelectedList.RemoveAt(SelectedList.Count - 1);
                                Refresh();
                            }
                        }
                        setFocus = false;
                        retval = true;
                    }
                    break;
            }

            // For other keys, empty text closes the popup. Otherwise the popup opens only while
            // the filtered view still has rows; typing "zz" with no match closes it.
            if (setFocus == null)
            {
                if (txtSearchUser.Text == string.Empty)
                {
                    setFocus = false;
                }
                else
                {
                    ListCollectionView view = GetListCollectionView();
                    if ((view == null) || (view.Count > 0))
                        setFocus = true;
                    else
                        setFocus = false;
                }
            }
            if (setFocus != null)
            {
                // A row index is dropped if the popup was closed, so a newly opened popup always
                // starts at row 0.
                if (!popupAvilableUserList.IsOpen)
                    setSelectedIndex = null;

                popupAvilableUserList.IsOpen = (bool)setFocus;
                if (popupAvilableUserList.IsOpen)
                {
                    if (setSelectedIndex != null)
                    {
                        lstAvilableUserList.SelectedIndex = (int)setSelectedIndex;
                        lstAvilableUserList.ScrollIntoView(lstAvilableUserList.SelectedItem);
                    }
                    else
                        lstAvilableUserList.SelectedIndex = 0;
                }
            }
            return retval;
        }
    }
}
