/*
 * Manages which users a remote computer is shared with. It shows the users who already have access
 * and lets the user pick more recipients from a filtered autocomplete popup. Sharing and unsharing
 * go through web API calls. On load, LoadData runs on a background task, gets the shared and
 * unshared user lists in one request, and then, on the dispatcher, installs them as
 * ComputerCollection (current sharers) and AvailableList (candidates). Typing in txtSearchUser
 * filters AvailableList through SearchFilter, and chosen users go into SelectedList. Share and
 * unshare work runs on new threads that post one request per recipient proxy topic, and
 * lstRemoveProxyTopic carries the topics to remove from the handlers to
 * CallUnshareComputerFromUsersAPI.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Web;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using ObriTo.Common;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ManageShareComputer.xaml
    /// </summary>
    public partial class ManageShareComputer : Window, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Proxy topics that CallUnshareComputerFromUsersAPI sends, one request each.
        /// UnShareAllComputer and a remove-all replace the whole list, while each single removal
        /// appends one topic to it.
        /// </summary>
        private List<string> lstRemoveProxyTopic = new List<string>();
        /// <summary>
        /// The machine this window manages. Its MachineID and HostName feed every load, share and
        /// unshare request.
        /// </summary>
        private RemoteHostModel selectditem;
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isBusy;
        /// <summary>
        /// Users the computer is currently shared with. LoadData replaces this instance on each
        /// load, so code holding an older reference sees a stale list.
        /// </summary>
        private ObservableCollection<ShareComputerUserDetails> _computerCollection = new ObservableCollection<ShareComputerUserDetails>();
        /// <summary>
        /// Filtered view over ComputerCollection. LoadData creates it, so it stays null until the
        /// first load finishes.
        /// </summary>
        private System.ComponentModel.ICollectionView ComputerCollectionFilterView;
        /// <summary>
        /// Set by SelectSelectedItem when the chosen user is already in SelectedList.
        /// txtSearchUser_KeyDown reads it to avoid replacing the duplicate message with the generic
        /// validation message.
        /// </summary>
        private bool alreadyselected;
        /// <summary>
        /// False until AvailableList_Changed has run for a loaded list. F5 resets it, and
        /// SelectSelectedItem refuses to pick a user while it is false.
        /// </summary>
        public bool m_availableListLoaded;
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the named property. When no handler is attached, nothing
        /// happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Busy flag for bindings. It is set from background threads as well as the UI thread.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Setting this raises PropertyChanged, so bindings move to the new collection instance
        /// that LoadData assigns.
        /// </summary>
        public ObservableCollection<ShareComputerUserDetails> ComputerCollection
        {
            get
            {
                return _computerCollection;
            }
            set
            {
                _computerCollection = value;
                OnPropertyChanged("ComputerCollection");
            }
        }

        private string computerFilter;
        public string ComputerFilter
        {
            get
            {
                return computerFilter;
            }
            set
            {
             
                // An unchanged value does nothing. While ComputerCollection is empty the filter is
                // forced to empty and no refresh happens. This early return also keeps the setter
                // from touching ComputerCollectionFilterView before LoadData has created it.
                if (value != computerFilter)
                {
                    if (ComputerCollection.Count == 0)
                    {
                        computerFilter = string.Empty;
                        return;
                    }
                    else
                    {
                        computerFilter = value;
                    }

                    ComputerCollectionFilterView.Refresh();
                    OnPropertyChanged("ComputerFilter");
                }
            }
        }

        /// <summary>
        /// Builds the window for the clicked machine. Names longer than 12 characters are cut to
        /// their first 10 plus "..." and the full name goes in a tooltip. For example, a
        /// 14-character name like "WORKSTATION-07" shows as "WORKSTATIO...", while a name of 12
        /// characters or fewer shows in full with "-PC" appended. Exceptions are logged, so a
        /// failure can leave selectditem unset.
        /// </summary>
        public ManageShareComputer(RemoteHostModel ContextMenuClickedItem)
        {
            try
            {
                // Puts the whole process, not just this window, into software rendering.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                if (ContextMenuClickedItem.HostName.Length > 12)
                {
                    string shareandmanagetitle = ContextMenuClickedItem.HostName.Substring(0, 10);
                    txtManageShareComputerTitle.Text = " " + Properties.strings.String_ManageShareComputer + " - " + shareandmanagetitle + "...";
                    txtManageShareComputerTitle.ToolTip = ContextMenuClickedItem.HostName + "-PC";
                }
                else
                {
                    txtManageShareComputerTitle.Text = " " + Properties.strings.String_ManageShareComputer + " - " + ContextMenuClickedItem.HostName + "-PC";
                }
                this.selectditem = ContextMenuClickedItem;
                // The icon is removed at SourceInitialized, once the window handle exists.
                SourceInitialized += WindowIconHelper.RemoveIcon;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ ManageShareComputer Constructor " + ex.Message);
            }
        }
        /// <summary>
        /// Does not call InitializeComponent, so the XAML controls are not created. On such an
        /// instance only members that never touch controls, like UnShareAllComputer, can run.
        /// </summary>
        public ManageShareComputer()
        {

        }
        /// <summary>
        /// Removes every user from the given machine without any UI. It fetches the current shared
        /// list, replaces lstRemoveProxyTopic with all their proxy topics, and posts one unshare
        /// request per topic. If nobody is shared, no request is sent.
        /// </summary>
        public void UnShareAllComputer(RemoteHostModel unshareComputerItem)
        {
            try
            {
                var shareduserlist = GetSharedUnSharedUsersList(unshareComputerItem.MachineID);
                lstRemoveProxyTopic = shareduserlist.Item1.Select(x => x.proxy_topic).ToList();
                if (lstRemoveProxyTopic.Count > 0)
                {
                    var user = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    var machineID = unshareComputerItem.MachineID;
                    var machinename = unshareComputerItem.HostName;
                    CallUnshareComputerFromUsersAPI(user, machineID, machinename);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ ManageShareComputer UnShareAllComputer " + ex.ToString());
            }
        }

        #region Event Handlers
        /// <summary>
        /// Disables the search box until LoadData re-enables it on the dispatcher. Loading runs on
        /// a task so the network call stays off the UI thread. Exceptions thrown inside the task
        /// are not caught by this handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                txtSearchUser.IsEnabled = false;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    LoadData(selectditem.MachineID);

                });
                
                this.DataContext = this;

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ Window_Loaded " + ex.Message);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs these checks in order: network available, account does not need an upgrade, any
        /// text still in the search box resolves to an available user, and at least one recipient
        /// is selected. Each failing check stops the share.
        /// </summary>
        private void btnManageShare_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }

            if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true)) return;

            // CheckForManualEntryOrPastedItem returns true only when typed text matches no
            // available user. A match is added to SelectedList, and the share continues with it.
            if (!string.IsNullOrWhiteSpace(txtSearchUser.Text) && CheckForManualEntryOrPastedItem())
            {
                txtSearchUser.Focus();
                e.Handled = true;
                return;
            }
            if (SelectedList.Count == 0)
            {
                lblErrorMsg.Content = Properties.strings.String_ShareWarningMsg;
                txtSearchUser.Focus();
                e.Handled = true;
                return;
            }

            // Values are read here on the UI thread before the thread starts. SelectedList is a
            // dependency property and cannot be read from another thread.
            string user = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var proxy_topicslst = SelectedList.Select(x => x.proxy_topic).ToList();
            var machineID = selectditem.MachineID;
            var machinename = selectditem.HostName;
            Thread shareComputerthread = new Thread(() =>
            {
                ShareComputertoUsers(user, machineID, machinename, proxy_topicslst);
            });
            shareComputerthread.Start();
        }

        /// <summary>
        /// Unshares a single user from the machine. The topic is queued and the request thread
        /// started before the user is moved from ComputerCollection back to AvailableList on the UI
        /// thread.
        /// </summary>
        private void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            lblErrorMsg.Content = string.Empty;
            var userToBeRemoved = (sender as FrameworkElement).DataContext as ShareComputerUserDetails;
            if (userToBeRemoved != null)
            {
                // Repeats the null check made just above, so this branch changes no behaviour.
                if (userToBeRemoved != null)
                {
                    lstRemoveProxyTopic.Add(userToBeRemoved.proxy_topic);
                    var user = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    var machineID = selectditem.MachineID;
                    var machinename = selectditem.HostName;
                    Thread shareComputerthread = new Thread(() =>
                    {
                        UnshareComputerFromUsers(false, user, machineID, machinename);
                    });
                    shareComputerthread.Start();

                    ComputerCollection.Remove(userToBeRemoved);
                    if (!AvailableList.Contains(userToBeRemoved))
                    {
                        AvailableList.Add(userToBeRemoved);
                    }
                    // Once nobody is left, the enabled Remove All button is swapped for its
                    // disabled twin.
                    if (ComputerCollection.Count == 0)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                        {
                            btnDisableRemoveAll.Visibility = System.Windows.Visibility.Visible;
                            btnRemoveAll.Visibility = System.Windows.Visibility.Collapsed;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first. UnshareComputerFromUsers(true) then rebuilds the removal
        /// list from ComputerCollection and reloads the data afterwards.
        /// </summary>
        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            lblErrorMsg.Content = string.Empty;
            if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(RemotePCMainUI.GetInstance.GetProductName(),
                Properties.strings.String_ShareComputerMessage, RPCMessageBoxOperation.Default))
            {
                var user = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var machineID = selectditem.MachineID;
                var machinename = selectditem.HostName;
                Thread shareComputerthread = new Thread(() =>
                {
                    UnshareComputerFromUsers(true, user, machineID, machinename);
                });
                shareComputerthread.Start();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the clear button only while the search box holds text.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSearch.Text.Length > 0)
            {
                btnSearchClear.Visibility = Visibility.Visible;
            }
            else
            {
                btnSearchClear.Visibility = Visibility.Collapsed;
            }
        }

        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtSearch.Text = string.Empty;
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        #region ManageConputer screen

        /// <summary>
        /// Called off the UI thread. The network fetch happens first, and then all collection and
        /// control updates run synchronously on the dispatcher. Assigning AvailableList fires
        /// AvailableList_Changed, which attaches SearchFilter and marks the list as loaded.
        /// </summary>
        private void LoadData(string machineID)
        {
            IsBusy = true;
            Tuple<ObservableCollection<ShareComputerUserDetails>, ObservableCollection<ShareComputerUserDetails>> SharedAndUnsharedList = GetSharedUnSharedUsersList(machineID);


            this.Dispatcher.Invoke(() =>
            {
                // SelectedList is reset, so any recipients picked before a reload are dropped.
                SelectedList = new ObservableCollection<ShareComputerUserDetails>();
                ComputerCollection.Clear();
                ComputerCollection = SharedAndUnsharedList.Item1;
                ComputerCollectionFilterView = CollectionViewSource.GetDefaultView(ComputerCollection);
                ComputerCollectionFilterView.Filter = o => String.IsNullOrEmpty(ComputerFilter) || ((ShareComputerUserDetails)o).EmailId.ToLower().Contains(ComputerFilter.ToLower());
                AvailableList = new ObservableCollection<ShareComputerUserDetails>();
                AvailableList = SharedAndUnsharedList.Item2;
                txtSearchUser.IsEnabled = true;
                txtSearchUser.Focus();
                Keyboard.Focus(txtSearchUser);

            });
            IsBusy = false;
        }

        /// <summary>
        /// Posts one form-encoded share request per recipient. Each request carries the viewer
        /// token, the user's token under proxy_topic, the machine id and name, and the product code
        /// appended by SetupProductTypeMapping.
        /// </summary>
        private void ShareComputertoUsers(string sUserName, string machineID, string machineName, List<string> proxy_topicslst)
        {
            try
            {
                IsBusy = true;
                var responseCode = string.Empty;
                var isprocessed = false;
                var viewerCAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                var userCAT = ConfigurationIniFile.GetInstance.Read(sUserName, "AT");
                // Every recipient gets its own request. A failed response is logged, and the loop
                // goes on to the next recipient.
                foreach (string recipient_proxy_topic in proxy_topicslst)
                {
                    string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerCAT) + "&" +
                       HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(userCAT) + "&" +
                       HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) + "&" +
                       HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(recipient_proxy_topic) + "&" +
                       HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName) +
                       SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Log.WriteLogFile("Before ShareComputertoUsers ExecuteURL");
                    bool isAPISucess = false;
                    string WebErrorMessage = string.Empty;
                    using (WEBAPI webapi = new WEBAPI(30000))
                    {
                        isAPISucess = webapi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ShareHost), postData, ref responseCode, ref WebErrorMessage, false, RemotePCMainUI.SubscribeBy.Deafult);
                    }
                    Log.WriteLogFile("After ShareComputertoUsers ExecuteURL");
                    Log.WriteLogFile(string.Format(" isAPISucess -  {0}", isAPISucess));

                    Log.WriteLogFile("ShareComputertoUsers - Result [" + responseCode + "]");
                    // This is overwritten on every pass, so the success notification depends on
                    // the last request only.
                    isprocessed = isAPISucess;
                }
                if (isprocessed)
                {
                    //Notification
                    CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_InvitationSentToEmails, true, 5);
                }
                IsBusy = false;
                // Closes the window after the loop whatever the responses were. Close is
                // marshalled to the dispatcher because this runs on a worker thread. If an
                // exception is thrown, the window stays open.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                {
                    Close();
                });
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Log.WriteLogFile("Execption @ ShareComputertoUsers " + ex.Message);
            }
        }

        /// <summary>
        /// With removeAll, the removal list becomes every proxy topic in ComputerCollection,
        /// followed by a full reload. Otherwise it sends whatever lstRemoveProxyTopic holds and
        /// only clears IsBusy. When the list is empty, no request is sent.
        /// </summary>
        private void UnshareComputerFromUsers(bool removeAll, string sUserName, string machineID, string machineName)
        {
            try
            {
                IsBusy = true;
                if (removeAll)
                {
                    lstRemoveProxyTopic = ComputerCollection.Select(x => x.proxy_topic).ToList();
                }
                if (lstRemoveProxyTopic.Count > 0)
                {
                    CallUnshareComputerFromUsersAPI(sUserName, machineID, machineName);
                    if (removeAll)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                        {
                            btnDisableRemoveAll.Visibility = System.Windows.Visibility.Visible;
                            btnRemoveAll.Visibility = System.Windows.Visibility.Collapsed;
                        });
                        // LoadData sets IsBusy back to false when it finishes, so this branch does
                        // not clear the flag itself.
                        LoadData(machineID);
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Log.WriteLogFile("Execption @ Unsharecomputerfromusers " + ex.Message);
            }
        }

        /// <summary>
        /// Sends one unshare request for each topic in lstRemoveProxyTopic, using the same fields
        /// as a share request but the UnShareHost URL. Results are only logged. An exception ends
        /// the loop, so the topics after it are not sent.
        /// </summary>
        private void CallUnshareComputerFromUsersAPI(string userName, string machineID, string machineName)
        {
            try
            {
                var responseCode = string.Empty;
                var viewerCAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                var userCAT = ConfigurationIniFile.GetInstance.Read(userName, "AT");
                foreach (string recipient_proxy_topic in lstRemoveProxyTopic)
                {
                    string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerCAT) + "&" +
                       HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(userCAT) + "&" +
                       HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) + "&" +
                       HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(recipient_proxy_topic) + "&" +
                       HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName) +
                       SetupProductTypeMapping.GetInstance.AppendProductCode();
                    Log.WriteLogFile("Before UnSharedUsers ExecuteURL");
                    bool isAPISucess = false;
                    string WebErrorMessage = string.Empty;
                    using (WEBAPI webapi = new WEBAPI(30000))
                    {
                        isAPISucess = webapi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UnShareHost), postData, ref responseCode, ref WebErrorMessage, false, RemotePCMainUI.SubscribeBy.Deafult);
                    }
                    Log.WriteLogFile("After UnSharedUsers ExecuteURL");
                    Log.WriteLogFile(string.Format(" isAPISucess -  {0}", isAPISucess));

                    Log.WriteLogFile("UnShareComputertoUsers - Result [" + responseCode + "]");
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ CallUnshareComputerFromUsersAPI " + ex.ToString());
            }
        }

        /// <summary>
        /// Gets both user lists for a machine in one request. Shared users and candidates are
        /// mapped to ShareComputerUserDetails with username copied into EmailId, and each list is
        /// sorted by EmailId. The response body is parsed whenever it is not blank, whatever
        /// isAPISucess says.
        /// </summary>
        private Tuple<ObservableCollection<ShareComputerUserDetails>, ObservableCollection<ShareComputerUserDetails>> GetSharedUnSharedUsersList(string machineID)
        {
            var responseCode = string.Empty;
            List<ShareComputerUserDetails> sharedUsers = new List<ShareComputerUserDetails>();
            List<ShareComputerUserDetails> unSharedUsers = new List<ShareComputerUserDetails>();
            try
            {
                var user = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var sharedandunsharedURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UnSharedUsers);
                var viewerCAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                var userCAT = ConfigurationIniFile.GetInstance.Read(user, "AT");
                string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerCAT) + "&" +
                   HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(userCAT) + "&" +
                   HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) +
                   SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("Before GetSharedUnSharedUsersList ExecuteURL");
                bool isAPISucess = false;
                string WebErrorMessage = string.Empty;
                using (WEBAPI webapi = new WEBAPI(30000))
                {
                    isAPISucess = webapi.ExecutePostURL(sharedandunsharedURL, postData, ref responseCode, ref WebErrorMessage, false, RemotePCMainUI.SubscribeBy.Deafult);
                }
                Log.WriteLogFile("After GetSharedUnSharedUsersList ExecuteURL");
                Log.WriteLogFile(string.Format(" isAPISucess -  {0}", isAPISucess));

                Log.WriteLogFile("GetSharedUnSharedUsersList - Result [" + responseCode + "]");

                if (!string.IsNullOrWhiteSpace(responseCode))
                {
                    var recievedPacket = JsonConvert.DeserializeObject<SharedUnsharedUserList>(responseCode);
                    sharedUsers = recievedPacket.message.sharedUserList.Select(x => new ShareComputerUserDetails
                    {
                        EmailId = x.username,
                        username = x.username,
                        firstname = x.firstname,
                        lastname = x.lastname,
                        proxy_topic = x.proxy_topic,
                        admin = x.admin
                    }).OrderBy(x => x.EmailId).ToList();
                    // The signed-in user, matched against the configured user name, is left out of
                    // the candidates so they cannot share with themselves.
                    unSharedUsers = recievedPacket.message.unSharedUserList.Where(x=>x.username!=user).Select(x => new ShareComputerUserDetails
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
            // Never returns null. A blank response or an exception yields empty collections, and
            // an exception after the shared list was built keeps that list with empty candidates.
            return Tuple.Create<ObservableCollection<ShareComputerUserDetails>, ObservableCollection<ShareComputerUserDetails>>(new ObservableCollection<ShareComputerUserDetails>(sharedUsers), new ObservableCollection<ShareComputerUserDetails>(unSharedUsers));
        }
        #endregion

        #region(Create new Remote computer Screen)
        /// <summary>
        /// Resolves text left in the search box when Share is pressed. An exact, case-insensitive
        /// EmailId match is added to SelectedList and the box is cleared, returning false so
        /// sharing proceeds. No match sets the validation message and returns true to block. An
        /// exception sets the message but still returns false.
        /// </summary>
        private bool CheckForManualEntryOrPastedItem()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(txtSearchUser.Text))
                {
                    var SelectedItem = AvailableList.FirstOrDefault(item => item.EmailId.Equals(txtSearchUser.Text, StringComparison.InvariantCultureIgnoreCase));
                    if (SelectedItem != null) // match case insensitive
                    {
                        SelectedList.Add(SelectedItem);
                        txtSearchUser.Clear();
                        return false;
                    }
                    else
                    {
                        lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg;
                Log.WriteLogFile("Execption @ CheckForManualEntryOrPastedItem " + ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Candidate users for the autocomplete popup. Assigning a new collection runs
        /// AvailableList_Changed.
        /// </summary>
        public ObservableCollection<ShareComputerUserDetails> AvailableList
        {
            get
            {
                return (ObservableCollection<ShareComputerUserDetails>)GetValue(AvailableListProperty);
            }
            set
            {
                SetValue(AvailableListProperty, value);
            }
        }

        /// <summary>
        /// Recipients chosen for the next share. LoadData sets it, and it stays null before the
        /// first load finishes.
        /// </summary>
        public ObservableCollection<ShareComputerUserDetails> SelectedList
        {
            get { return (ObservableCollection<ShareComputerUserDetails>)GetValue(SelectedListProperty); }
            set { SetValue(SelectedListProperty, value); }
        }


        public static readonly DependencyProperty SelectedListProperty = DependencyProperty.Register("SelectedList", typeof(ObservableCollection<ShareComputerUserDetails>), typeof(ManageShareComputer), new UIPropertyMetadata(null));

        /// <summary>
        /// The change callback is what attaches SearchFilter to each newly assigned collection.
        /// </summary>
        public static readonly DependencyProperty AvailableListProperty = DependencyProperty.Register("AvailableList", typeof(ObservableCollection<ShareComputerUserDetails>), typeof(ManageShareComputer), new UIPropertyMetadata(new PropertyChangedCallback(AvailableList_Changed)));

        /// <summary>
        /// Removes a chosen recipient, returns it to AvailableList if absent, and refreshes the
        /// view so SearchFilter shows that user in the popup again.
        /// </summary>
        private void btnSelectedUserRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var userToBeRemoved = (sender as FrameworkElement).DataContext as ShareComputerUserDetails;
                if (userToBeRemoved != null)
                {
                    SelectedList.Remove(userToBeRemoved);
                    if (!AvailableList.Contains(userToBeRemoved))
                    {
                        AvailableList.Add(userToBeRemoved);
                    }
                    Refresh();
                    txtSearchUser.Focus();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ManageShareComputer- btnSelectedUserRemove_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// alreadyselected and the error label are reset on every key. Tab closes the popup and
        /// jumps to the Share button. Return with the popup closed first pushes the text through
        /// its binding and stops if validation fails. It then tries to select a user and, on
        /// failure, clears the text and shows the generic message unless the duplicate message was
        /// just set.
        /// </summary>
        private void txtSearchUser_KeyDown(object sender, KeyEventArgs e)
        {
            alreadyselected = false;
            lblErrorMsg.Content = string.Empty;
            var Key = e.Key;
            if (Key == Key.Tab)
            {
                popupAvilableUserList.IsOpen = false;
                btnManageShare.Focus();
            }
            else if (Key == Key.Return)
            {
                if (!popupAvilableUserList.IsOpen)
                {
                    BindingExpression be = txtSearchUser.GetBindingExpression(TextBox.TextProperty);
                    if (be != null)
                    {
                        be.UpdateSource();
                    }
                    if (be != null && be.HasError)
                    {
                        return;
                    }
                }

                if (!SelectSelectedItem())
                {
                    txtSearchUser.Text = string.Empty;
                    if (!alreadyselected)
                    {
                        lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg;
                    }
                    txtSearchUser.Focus();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Reapplies SearchFilter after each key so the popup tracks the typed text. Navigation and
        /// confirm keys are skipped here because PreviewKeyDown and KeyDown already handle them.
        /// Backspace reaches HandleKeys a second time here with previewDown false, which prevents a
        /// second removal of a recipient.
        /// </summary>
        private void txtSearchUser_KeyUp(object sender, KeyEventArgs e)
        {
            Refresh();
            var Key = e.Key;
            if ((Key == Key.Up) || (Key == Key.Down) || (Key == Key.Tab) || (Key == Key.Return))
                return;

            e.Handled = HandleKeys(e.Key, false);
        }

        private void txtSearchUser_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            var Key = e.Key;
            // Space is swallowed, so no space can be typed into the box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
            if (Key == Key.Back || Key == Key.Down || Key == Key.Up)
            {
                e.Handled = HandleKeys(e.Key, true);
            }
            else if (Key == Key.F5)
            {
                m_availableListLoaded = false;
                AvailableList.Clear();
                txtSearchUser.IsEnabled = false;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    LoadData(selectditem.MachineID);
                });
            }
        }

        /// <summary>
        /// Each collection has its own default view, so SearchFilter must be attached again
        /// whenever AvailableList is replaced. The loaded flag is set even when no view is found.
        /// </summary>
        private static void AvailableList_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ManageShareComputer box = sender as ManageShareComputer;
            if (box != null)
            {
                ListCollectionView view = box.GetListCollectionView() as ListCollectionView;
                if (view != null)
                {
                    view.Filter = new Predicate<object>(box.SearchFilter);
                }

                box.m_availableListLoaded = true;
            }
        }

        /// <summary>
        /// Double-clicking a popup entry adds it as a recipient.
        /// </summary>
        private void lstAvilableUserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectSelectedItem();
        }

        /// <summary>
        /// Tab or Return inside the popup list selects the highlighted user.
        /// </summary>
        private void lstAvilableUserList_KeyDown(object sender, KeyEventArgs e)
        {
            var Key = e.Key;
            if (Key == Key.Tab || Key == Key.Return)
            {
                SelectSelectedItem();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clicks on the list send focus back to the search box so typing continues there.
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
        #endregion

        /// <summary>
        /// Re-runs SearchFilter over AvailableList. It does nothing when no default view exists.
        /// </summary>
        private void Refresh()
        {
            ListCollectionView view = GetListCollectionView() as ListCollectionView;
            if (view != null)
            {
                view.Refresh();
            }
        }

        /// <summary>
        /// Picks a recipient. With the popup open it takes the highlighted list item; otherwise it
        /// takes the AvailableList entry whose EmailId equals the trimmed text, ignoring case. It
        /// returns true only when a new user was added. A duplicate sets alreadyselected and its
        /// own message, and an unloaded list only opens the popup.
        /// </summary>
        private bool SelectSelectedItem()
        {
            if (!m_availableListLoaded)
            {
                popupAvilableUserList.IsOpen = true;
                return false;
            }
            ShareComputerUserDetails SelectedItem = null;
            if (popupAvilableUserList.IsOpen) // selected item from available device list 
            {
                SelectedItem = lstAvilableUserList.SelectedItem as ShareComputerUserDetails;
            }
            else // manual entry in search box
            {
                string newName = txtSearchUser.Text.Trim();
                SelectedItem = AvailableList.FirstOrDefault(item => item.EmailId.Equals(newName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (SelectedItem != null) // match case insensitive
            {
                if (SelectedList.Contains(SelectedItem))
                {
                    txtSearchUser.Text = string.Empty;
                    lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg1;
                    alreadyselected = true;
                    txtSearchUser.Focus();
                    return false;
                }
                else
                {
                    SelectedList.Add(SelectedItem);
                    txtSearchUser.Clear();
                    txtSearchUser.Focus();
                    popupAvilableUserList.IsOpen = false;
                    // The refresh makes SearchFilter hide the user just added.
                    Refresh();
                    return true;
                }
            }
            return false;
        }

        private bool SearchFilter(object obj)
        {
            var Host = obj as ShareComputerUserDetails;
            if (Host != null)
            {
                if (SelectedList != null && SelectedList.Any(item => item.EmailId == Host.EmailId))
                    return false;


                string searchText = txtSearchUser.Text;

                if (searchText == string.Empty)
                {
                    return true;
                }

                return Host.EmailId.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;

            }

            return false;
        }

        /// <summary>
        /// Returns the default view of AvailableList as a ListCollectionView, the kind WPF creates
        /// for an ObservableCollection.
        /// </summary>
        private ListCollectionView GetListCollectionView()
        {
            return (ListCollectionView)CollectionViewSource.GetDefaultView(AvailableList);
        }

        /// <summary>
        /// Works out popup state and list selection for one key and returns whether the key was
        /// consumed. Down opens the popup and, if it was already open, moves one item down. Up
        /// moves one item up, floored at 0, only while open. F4 toggles the popup, Escape closes
        /// it, and Backspace in an empty box closes it, removing the last recipient only on the
        /// preview pass. Any other key opens the popup when the box has text and the filtered view
        /// is non-empty or missing.
        /// </summary>
        private bool HandleKeys(Key key, bool previewDown)
        {
            bool handled = false;
            bool? openPopup = null;
            int? newIndex = null;

            switch (key)
            {
                case Key.Down:
                    if (popupAvilableUserList.IsOpen)
                    {
                        newIndex = lstAvilableUserList.SelectedIndex + 1;
                    }
                    openPopup = true;
                    handled = true;
                    break;
                case Key.Up:
                    if (popupAvilableUserList.IsOpen)
                    {
                        newIndex = Math.Max(lstAvilableUserList.SelectedIndex - 1, 0);
                        openPopup = true;
                        handled = true;
                    }
                    break;
                case Key.F4:
                    openPopup = !popupAvilableUserList.IsOpen;
                    handled = true;
                    break;
                case Key.Escape:
                    if (popupAvilableUserList.IsOpen)
                    {
                        openPopup = false;
                        handled = true;
                    }
                    break;
                case Key.Back:
                    if (txtSearchUser.Text == string.Empty)
                    {
                        if (previewDown && SelectedList != null && SelectedList.Count > 0)
                        {
                            SelectedList.RemoveAt(SelectedList.Count - 1);
                            Refresh();
                        }
                        openPopup = false;
                        handled = true;
                    }
                    break;
            }

            if (!openPopup.HasValue)
            {
                if (txtSearchUser.Text == string.Empty)
                {
                    openPopup = false;
                }
                else
                {
                    ListCollectionView view = GetListCollectionView();
                    openPopup = view == null || view.Count > 0;
                }
            }

            // If the popup was closed before this key, any computed index is dropped and selection
            // starts at 0. For example, Down on a closed popup opens it at index 0, while Down on
            // an open popup at index 2 moves to 3.
            if (!popupAvilableUserList.IsOpen)
            {
                newIndex = null;
            }
            popupAvilableUserList.IsOpen = openPopup.Value;
            if (popupAvilableUserList.IsOpen)
            {
                if (newIndex.HasValue)
                {
                    lstAvilableUserList.SelectedIndex = newIndex.Value;
                    lstAvilableUserList.ScrollIntoView(lstAvilableUserList.SelectedItem);
                }
                else
                {
                    lstAvilableUserList.SelectedIndex = 0;
                }
            }
            return handled;
        }

        #endregion
    }
}
