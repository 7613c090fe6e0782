/*
 * Provides the window where the owner of one remote computer shares it with other users or stops
 * sharing it. When the window loads, a background task fetches both user lists in a single form
 * POST. It then hands them to the UI thread: users who already have access fill
 * ComputerCollection, and the rest fill the multi-select box's available list. Share, single
 * remove and remove-all each start a worker thread that posts one request per recipient, with the
 * tokens read from the INI file. Afterwards the worker either closes the window, reloads the lists
 * or only clears IsBusy. All network calls go through ExecuteURL (POST) or ExecuteGetURL (GET),
 * which return true and fill the ref result only when the response is OK.
 */
using Newtonsoft.Json;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ManageComputer.xaml
    /// </summary>
    public partial class ManageComputer : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsBusy; it is written from background threads as well as the UI
        /// thread.
        /// </summary>
        bool _IsBusy = false;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value does not change, so
        /// bindings see each set.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { _IsBusy = value; OnPropertyChanged("IsBusy"); }
        }
        #region INotifyPropertyChanged member
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; the null check skips raising when nothing
        /// has subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

        /// <summary>
        /// The command binding in the constructor uses MultiSelectTextBox.RemoveCommand, not this
        /// field.
        /// </summary>
        public static System.Windows.Input.RoutedUICommand RemoveCommand = new System.Windows.Input.RoutedUICommand("Remove",
                "RemoveCommand", typeof(MultiSelectTextBox));

        /// <summary>
        /// Read for the current user name, the viewer token, the per-user token and the proxy
        /// settings each time a request is built.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// The computer whose context menu opened this window; its MachineID and MachineName go
        /// into every request.
        /// </summary>
        GroupListDataModel selectdMenuitem;
        public volatile string ParameterValChanged = null;

        public ManageComputer(RemotePCSuit owner, GroupListDataModel ContextMenuClickedItem)
        {            
            InitializeComponent();
            try
            {
                // Names longer than 15 characters are cut to 12 and followed by "..." with the
                // full name in the tooltip. A 20-character name shows as its first 12 characters
                // plus "..." and gets no "-PC" suffix in the title.
                if(ContextMenuClickedItem.MachineName.Length > 15)
                {
                    String machinenamefortitle = ContextMenuClickedItem.MachineName.Substring(0, 12);                    
                    ManageShareComputerTitle.Text =" " + ObriTo.Properties.strings.String_ManageShareComputer + " - " + machinenamefortitle+"...";
                    ManageShareComputerTitle.ToolTip = ContextMenuClickedItem.MachineName + "-PC";
                }
                else
                {
                    ManageShareComputerTitle.Text = " " + ObriTo.Properties.strings.String_ManageShareComputer + " - " + ContextMenuClickedItem.MachineName + "-PC";
                }
                
                this.Owner = owner;                
                selectdMenuitem = ContextMenuClickedItem;
                // Removes the window icon once the native window handle exists.
                SourceInitialized += WindowIconHelper.RemoveIcon;

                // Routes the remove command raised by the multi-select control to this window's
                // handlers.
                this.CommandBindings.Add(new System.Windows.Input.CommandBinding(MultiSelectTextBox.RemoveCommand, RemoveCommand_Execute, RemoveCommand_CanExecute));
            }
            catch(Exception ex)
            {
                // Any failure while setting the title or bindings is logged, and the window still
                // opens.
                RPCSuiteLog.WriteLogFile("Execption @ ManageComputer Constructor "+ex.Message);
            }
        }

        #region Event Routines      
        ///<summary>
        ///Fires on the 'Loaded' event from the window.
        ///Loads the shared and unshared user lists on a background thread.
        ///</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            //Do not Stop your UI thread hitting the loading dat method for long so using background thread            
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Runs off the UI thread; LoadData marshals its UI updates back through the
                // Dispatcher.
                LoadData(selectdMenuitem.MachineID);
            });            
            // Set after the task starts; bindings to IsBusy, ComputerCollection and ComputerFilter
            // resolve against this window.
            DataContext = this;
        }

        /// <summary>
        /// Runs on a background thread. The single network call happens before Dispatcher.Invoke,
        /// so the UI only blocks for the collection swap. The machineID argument is not read; the
        /// request uses selectdMenuitem.MachineID.
        /// </summary>
        private void LoadData(string machineID)
        {          

            // Set from the calling thread; bindings to IsBusy show the busy state while the
            // request runs.
            IsBusy = true;                        
            var SharedAndUnsharedList = GetSharedUnSharedUsersList();

            this.Dispatcher.Invoke(() =>
            {
                m_multiselect.SelectedList = new ObservableCollection<MyData>();
                // Lets the multi-select control build a MyData from typed text.
                m_multiselect.m_createObjectDelegate += new MultiSelectTextBox.CreateObjectDelegate(m_multiselect_m_createObjectDelegate);
                m_multiselect.m_searchTextBox.Focus();

                ComputerCollection.Clear();
                // Replaces the collection rather than filling it, so the setter raises
                // PropertyChanged and the list binding picks up the new instance.
                ComputerCollection = SharedAndUnsharedList.Item1;
                // The filter view must be rebuilt whenever the collection is replaced, because a
                // view is tied to one collection instance.
                ComputerCollectionFilterView = CollectionViewSource.GetDefaultView(ComputerCollection);
                // Case-insensitive substring match on DisplayText; an empty or null filter shows
                // every user. For example, filter "ab" keeps "xAbc" and hides "xyz".
                ComputerCollectionFilterView.Filter = o =>
                {
                    return string.IsNullOrEmpty(ComputerFilter) || ((MyData)o).DisplayText.ToLower().Contains(ComputerFilter.ToLower());
                };

                m_multiselect.AvailableList = new ObservableCollection<MyData>();
                // Users not yet sharing this computer become the choices offered in the
                // multi-select box.
                m_multiselect.AvailableList = SharedAndUnsharedList.Item2;

            });

            // Reached only after Dispatcher.Invoke returns, so the busy state clears after the
            // lists are shown.
            IsBusy = false;
        }


        /// <summary>
        /// Returns (shared users, unshared users) from one POST. On a request failure, an empty
        /// reply or an exception, both collections come back empty rather than null.
        /// </summary>
        private Tuple<ObservableCollection<MyData>, ObservableCollection<MyData>> GetSharedUnSharedUsersList()
        {
            string resultStr = string.Empty;
            List<MyData> SharedUsers = new List<MyData>();
            List<MyData> unSharedUsers = new List<MyData>();
            try
            {                
                string url1 = " https://web1.service.example/rpcnew/api/computer/shareUnShare/userList";                
                // The logged-in user's name; it selects that user's token section and is excluded
                // from the unshared list.
                string sUserName = ini.Read("Username", "DesktopIconClick");                
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string AT = ini.Read(sUserName, "AT");     

                // Form body of the form token=...&proxy_topic=...&mch=..., with every key and
                // value URL-encoded (a space becomes "+").
                string Params = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&" +
                               HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(AT) + "&" +
                               HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(selectdMenuitem.MachineID);

                RPCSuiteLog.WriteLogFile("Before ExecuteURL GetSharedUnSharedUsersList");
                // On failure resultStr stays empty, so the parse below is skipped.
                if (ExecuteURL(url1, ref resultStr, Params))
                {
                    RPCSuiteLog.WriteLogFile("After ExecuteURL GetSharedUnSharedUsersList");
                }
                RPCSuiteLog.WriteLogFile("");

                if (!string.IsNullOrWhiteSpace(resultStr))
                {
                    var SharedUnsharedUsers = JsonConvert.DeserializeObject<SharedUnsharedUserListJson.Root>(resultStr);
                    // Each user becomes a MyData whose DisplayText is the username, which is what
                    // the filter and the typed-entry match compare against.
                    SharedUsers =  SharedUnsharedUsers.message.sharedUserList.Select(x => new MyData { DisplayText = x.username, username = x.username, 
                    firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();
                    // The current user is dropped so they cannot share the computer with
                    // themselves.
                    unSharedUsers =  SharedUnsharedUsers.message.unSharedUserList.Where(x => x.username != sUserName)
                        .Select(x => new MyData { DisplayText = x.username, username = x.username, 
                         firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ GetSharedUnSharedUsersList " + ex.Message);
            }
            return Tuple.Create(new ObservableCollection<MyData>(SharedUsers), new ObservableCollection<MyData>(unSharedUsers));
        }
        


        /// <summary>
        /// Wraps free text typed in the multi-select box as a MyData whose display name is that
        /// text.
        /// </summary>
        object m_multiselect_m_createObjectDelegate(string displayName)
        {
            return new MyData(displayName);
        }

        /// <summary>
        /// Holds the user picked for a single remove; Unsharecomputerfromusers reads it when
        /// removeAll is false, so it must be set before that thread starts.
        /// </summary>
        public MyData RemoveComputer { get; set; }
        /// <summary>
        /// The UI updates right away without waiting for the unshare request. The user leaves the
        /// shared list and goes back to the available list once, and the Remove All button is
        /// disabled when the shared list becomes empty.
        /// </summary>
        private void RemoveCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var objToRemove = e.Parameter as MyData;
            if (objToRemove != null)
            {
                RemoveComputer = objToRemove;

                // These values are read on the UI thread and captured by the worker lambda.
                string sUserName = ini.Read("Username", "DesktopIconClick");
                string machineID = selectdMenuitem.MachineID;
                string machineName = selectdMenuitem.MachineName;

                Thread _thread = new System.Threading.Thread(new ThreadStart(() =>
                {
                    Unsharecomputerfromusers(false,sUserName, machineID, machineName);
                }));
                _thread.Start();

                ComputerCollection.Remove(objToRemove);
                // The Contains check stops a user who is already offered from being listed twice.
                if (!m_multiselect.AvailableList.Contains(objToRemove))
                {
                    m_multiselect.AvailableList.Add(objToRemove);
                }

                if (ComputerCollection.Count == 0)
                {
                    // Swaps in the disabled Remove All button once no shared users are left.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        btnDisableRemoveAll.Visibility = System.Windows.Visibility.Visible;
                        btnRemoveAll.Visibility = System.Windows.Visibility.Hidden;                        
                    }));
                }
            }
        }
        /// <summary>
        /// Bound list of users who already have access; LoadData replaces it, and the remove
        /// handlers edit it in place.
        /// </summary>
        public ObservableCollection<MyData> ComputerCollection
        {
            get { return _computerCollection; }
            set { _computerCollection = value; OnPropertyChanged("ComputerCollection"); }
        }
        private ObservableCollection<MyData> _computerCollection = new ObservableCollection<MyData>();

        /// <summary>
        /// Created in LoadData; it stays null until the first load finishes.
        /// </summary>
        ICollectionView ComputerCollectionFilterView;
        /// <summary>
        /// Typing into the search box refreshes the filter view. While the collection is empty, the
        /// value is reset to empty without a refresh or notification, which also keeps Refresh from
        /// being called before the view exists.
        /// </summary>
        public string ComputerFilter
        {
            get { return computerFilter; }
            set
            {
                if (value != computerFilter)
                {
                    if (ComputerCollection.Count == 0)
                    {
                        computerFilter = string.Empty;
                        return;
                    }
                    computerFilter = value;
                    ComputerCollectionFilterView.Refresh();
                    OnPropertyChanged("ComputerFilter");
                }
            }
        }
        private string computerFilter;

        /// <summary>
        /// Remove is always allowed; the handler itself ignores parameters that are not MyData.
        /// </summary>
        private void RemoveCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
        }
       
        #endregion

        #region ManageComputer        

        
        /// <summary>
        /// Hover and keyboard focus use the same highlighted close image; leaving or losing focus
        /// restores the normal image.
        /// </summary>
        private void Exit_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void Exit_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void Exit_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void Exit_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Pending text in the search box is turned into a selection first, and the click stops
        /// there if it matches no user. With nothing selected, the click only shows a warning.
        /// Otherwise the selected users' proxy topics are gathered on the UI thread and shared from
        /// a worker thread.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(m_multiselect.m_searchTextBox.Text) && CheckForManualEntryOrPastedItem())
            {
                m_multiselect.m_searchTextBox.Focus();
                e.Handled = true;
                return;
            }

            if (m_multiselect.SelectedList.Count == 0)
            {               
                // The warning shows only for an empty box; a non-matching entry already set its
                // own message in CheckForManualEntryOrPastedItem.
                if (string.IsNullOrWhiteSpace(m_multiselect.m_searchTextBox.Text))
                {
                    lblErrorMsg.Content = ObriTo.Properties.strings.String_ShareWarningMsg;
                }                
                m_multiselect.m_searchTextBox.Focus();                
                e.Handled = true;
            }
            else
            {
                string sUserName = ini.Read("Username", "DesktopIconClick");
                List<string> proxy_topicslst = m_multiselect.SelectedList.Select(x => x.proxy_topic).ToList();
                string machineID = selectdMenuitem.MachineID;
                string machineName = selectdMenuitem.MachineName;

                Thread _thread = new System.Threading.Thread(new ThreadStart(() =>
                {
                    ShareComputertoUsers(sUserName, machineID, machineName, proxy_topicslst);
                }));
                _thread.Start();
            }
        }
        /// <summary>
        /// Returns true only when the search box holds text that matches no available user's
        /// DisplayText. A match is exact but ignores case, so "USER1" selects "user1", and it adds
        /// the first matching user to SelectedList and returns false. Whitespace-only text is not
        /// checked.
        /// </summary>
        private bool CheckForManualEntryOrPastedItem()
        {
            bool bError = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(m_multiselect.m_searchTextBox.Text))
                {
                    bool bExists = false;
                    MyData SelectedItem = null;
                    // Stops at the first match, so two entries with the same DisplayText add only
                    // the first.
                    foreach (var c in m_multiselect.AvailableList)
                    {
                        if (c != null && c.DisplayText.Equals(m_multiselect.m_searchTextBox.Text, StringComparison.InvariantCultureIgnoreCase))
                        {
                            SelectedItem = c;
                            m_multiselect.SelectedList.Add(SelectedItem);
                            bExists = true;
                            break;
                        }
                    }
                    if (!bExists)
                    {
                        bError = true;
                        lblErrorMsg.Content = ObriTo.Properties.strings.String_ShareValidateMsg;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the validation message is shown; the method returns
                // the flag as set before the exception.
                lblErrorMsg.Content = ObriTo.Properties.strings.String_ShareValidateMsg;
                RPCSuiteLog.WriteLogFile("Execption @ CheckForManualEntryOrPastedItem " + ex.Message);
            }

            return bError;
        }
        /// <summary>
        /// The hand cursor is applied only while the window is not showing the wait cursor;
        /// Mouse.OverrideCursor applies to the whole application.
        /// </summary>
        private void btnShare_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void btnShare_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Remove all Event Handler
        /// </summary>        
        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            
            // Nothing is sent unless the user confirms the message box.
            if (CommonUtilityFunctions.ShowMsgBox(this, "The computer will be unshared for all users. Do you wish to continue?", 3, "CalvaBex") == true)
            {
                string sUserName = ini.Read("Username", "DesktopIconClick");
                string machineID = selectdMenuitem.MachineID;
                string machineName = selectdMenuitem.MachineName;
                Thread _thread = new System.Threading.Thread(new ThreadStart(() =>
                {
                    // Passes true so the worker unshares every user currently in
                    // ComputerCollection and then reloads both lists.
                    Unsharecomputerfromusers(true, sUserName, machineID, machineName);
                }));
                _thread.Start();                
            }
        }

        private void btnRemoveAll_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void btnRemoveAll_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Fetches only the users who already have access, by POST with the same token, proxy_topic
        /// and mch fields. Any failure yields an empty collection.
        /// </summary>
        private ObservableCollection<MyData> GetSharedUsersList()
        {
            string resultStr = string.Empty;
            List<MyData> SharedUsers = new List<MyData>();
            try
            {
                string url1 = "https://web1.service.example/rpcnew/api/computer/shared/users";
                                               
                string sUserName = ini.Read("Username", "DesktopIconClick");                
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string AT = ini.Read(sUserName, "AT");
                string Params = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&" +
                               HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(AT) + "&" +
                               HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(selectdMenuitem.MachineID);

                RPCSuiteLog.WriteLogFile("Before GetSharedUsers ExecuteGetURL");
                if (ExecuteURL(url1, ref resultStr, Params))
                {
                    RPCSuiteLog.WriteLogFile("GetSharedUsers - Result [" + resultStr + "]");
                    RPCSuiteLog.WriteLogFile("After GetSharedUsers ExecuteGetURL");
                    if (!string.IsNullOrWhiteSpace(resultStr))
                    {
                        var rootObject = JsonConvert.DeserializeObject<SharedComputerListJson.Root>(resultStr);
                        SharedUsers = rootObject.message.sharedUserList.Select(x => new MyData { DisplayText = x.username, username = x.username, 
                       firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ GetSharedUsers " + ex.Message);
            }
            return new ObservableCollection<MyData>(SharedUsers);
        }
        /// <summary>
        /// Fetches users who do not yet have access by GET, with the fields sent in the query
        /// string. The current user is excluded, and any failure yields an empty collection.
        /// </summary>
        private ObservableCollection<MyData> GetUnSahredUsersList()
        {
            string resultStr = string.Empty;
            List<MyData> unSharedUsers = new List<MyData>();
            try
            {
                string url = "https://web1.service.example/rpcnew/api/computer/unShared/users";

                string sUserName = ini.Read("Username", "DesktopIconClick");                
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string AT = ini.Read(sUserName, "AT");
                string postData = HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(selectdMenuitem.MachineID) + "&" +
                                     HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(AT) + "&" +
                                     HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT);
                // The encoded fields are appended as a query string because ExecuteGetURL sends no
                // body.
                url = url + "?" + postData;

                RPCSuiteLog.WriteLogFile("Before GetUnSharedUsers ExecuteGetURL");
                if (ExecuteGetURL(url, ref resultStr))
                {
                   
                    RPCSuiteLog.WriteLogFile("GetUnSharedUsers - Result [" + resultStr + "]");
                }
                RPCSuiteLog.WriteLogFile("After GetUnSharedUsers ExecuteGetURL");

                if (!string.IsNullOrWhiteSpace(resultStr))
                {
                    var rootObject = JsonConvert.DeserializeObject<UnSharedComputersJson.Root>(resultStr);
                    // This reply names its list unsharedUserList, in a different case from the
                    // combined endpoint's unSharedUserList.
                    unSharedUsers = rootObject.message.unsharedUserList.Where(x => x.username != sUserName)
                        .Select(x => new MyData { DisplayText = x.username, username = x.username, 
                         firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ GetUnSharedUsers " + ex.Message);
            }
            return new ObservableCollection<MyData>(unSharedUsers);
        }
        /// <summary>
        /// Runs on a worker thread and sends one POST per selected recipient, with that recipient's
        /// proxy topic in recipient_proxy_topics. The window closes after the loop whatever each
        /// reply said; an exception leaves it open and only clears IsBusy.
        /// </summary>
        private void ShareComputertoUsers(string sUserName, string machineID, string machineName, List<string> proxy_topicslst)
        {
            try
            {
                IsBusy = true;
                string resultStr = string.Empty;
                string url = " https://web1.service.example/rpcnew/api/computer/share/users";
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string AT = ini.Read(sUserName, "AT");

                foreach (var proxy_topic in proxy_topicslst)
                {
                    string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&" +
                                   HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(AT) + "&" +
                                   HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) + "&" +
                                   HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                                   HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName);
                    RPCSuiteLog.WriteLogFile("Before ShareComputertoUsers ExecuteURL");
                    // resultStr is reused across iterations; a failed request leaves it holding
                    // the previous reply or empty.
                    if (ExecuteURL(url, ref resultStr, postData))
                    {
                        RPCSuiteLog.WriteLogFile("After ShareComputertoUsers ExecuteURL");
                        RPCSuiteLog.WriteLogFile("ShareComputertoUsers - Result [" + resultStr + "]");
                        var rootObject = JsonConvert.DeserializeObject<SharedComputerListJson.Root>(resultStr);
                        if (rootObject != null && rootObject.status == "OK")
                        {
                        }
                    }
                }

                IsBusy = false;
                // Close must run on the UI thread, so it is queued through the Dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                IsBusy = false;
                RPCSuiteLog.WriteLogFile("Execption @ ShareComputertoUsers " + ex.Message);
            }
        }

        /// <summary>
        /// Unshare Computer from User
        /// </summary>
        private void Unsharecomputerfromusers(bool removeAll,string sUserName, string machineID, string machineName)
        {
            try
            {
                IsBusy = true;                
                List<string> proxy_topicLst = new List<string>();
                if (removeAll)
                {
                    // ComputerCollection is read at the time this thread runs.
                    proxy_topicLst = ComputerCollection.Select(x => x.proxy_topic).ToList();
                }
                else
                {
                    proxy_topicLst.Add(RemoveComputer.proxy_topic);
                }

                // With no recipients, no request is sent and nothing else changes.
                if (proxy_topicLst.Count > 0)
                {
                    string resultStr = string.Empty;
                    string url = "https://web1.service.example/rpcnew/api/computer/unShare/user";

                    string ViewerAT = ini.Read("ViewerAT", "AT");
                    string AT = ini.Read(sUserName, "AT");

                    foreach (var proxy_topic in proxy_topicLst)
                    {
                        string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&" +
                                          HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(AT) + "&" +
                                          HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) + "&" +
                                          HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                                          HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName);

                        RPCSuiteLog.WriteLogFile("Before UnSharedUsers ExecuteURL");
                        if (ExecuteURL(url, ref resultStr, postData))
                        {
                            RPCSuiteLog.WriteLogFile("After UnSharedUsers ExecuteURL");
                            RPCSuiteLog.WriteLogFile("UnSharedUsers - Result [" + resultStr + "]");
                            var rootObject = JsonConvert.DeserializeObject<UnSharedComputersJson.Root>(resultStr);
                            if (rootObject != null && rootObject.status == "OK")
                            {
                            }
                        }
                    }
                    // Remove All swaps the buttons and reloads both lists; LoadData ends by
                    // clearing IsBusy. A single remove already updated the lists on the UI thread,
                    // so only IsBusy is cleared.
                    if (removeAll)
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            btnDisableRemoveAll.Visibility = System.Windows.Visibility.Visible;
                            btnRemoveAll.Visibility = System.Windows.Visibility.Hidden;                            
                        }));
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
                RPCSuiteLog.WriteLogFile("Execption @ Unsharecomputerfromusers " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a GET with a 60-second timeout and returns true only for status 200 with a JSON
        /// content type, putting the body in result. Other responses are logged and return false,
        /// leaving result unchanged, and any exception also returns false.
        /// </summary>
        private bool ExecuteGetURL(string url, ref string result)
        {
            bool retVal = true;
            string CalvaBexUserAgent = "CalvaBex Windows:";
            try
            {
                var webReq = WebRequest.CreateHttp(url);
                webReq.Timeout = 60000;
                webReq.Method = "GET";

                webReq.UserAgent = CalvaBexUserAgent + App.Version;

                using (var _response = (HttpWebResponse)webReq.GetResponse())
                {
                    if (_response != null)
                    {
                        string contentType = _response.ContentType.ToString();
                        bool IsContentTypeJson = false;
                        // Two spellings of the JSON media type are accepted; parameters such as ";
                        // charset=utf-8" still match through Contains.
                        if (contentType.Contains("application / json") || contentType.Contains("application/json"))
                            IsContentTypeJson = true;

                        if (_response.StatusCode == HttpStatusCode.OK && IsContentTypeJson)
                        {
                            StreamReader reader = new StreamReader(_response.GetResponseStream());
                            result = reader.ReadToEnd();
                            _response.Close();
                            reader.Close();
                            retVal = true;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + _response.StatusDescription + "]");
                            retVal = false;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + _response.StatusDescription + "]");
                        retVal = false;
                    }
                }

            }
            catch (Exception ex)
            {
                retVal = false;
                RPCSuiteLog.WriteLogFile("Execption @ ExecuteGetURL " + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// POSTs postData as a form-encoded body with a 60-second timeout through the request's
        /// default proxy. The proxy carries the credentials from GetProxyCredentials. It returns
        /// true and fills result only on status 200. WebException yields false with result
        /// unchanged; other exception types reach the caller's own catch.
        /// </summary>
        private bool ExecuteURL(string url, ref string result, string postData)
        {
            string CalvaBexUserAgent = "CalvaBex Windows:";
            bool retval = true;
            try
            {
                System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                httpRequest.Timeout = 60000;
                httpRequest.Method = "POST";

                // create custom proxy
                System.Net.IWebProxy proxy = httpRequest.Proxy;

                String Proxy_Uname = string.Empty;
                String Proxy_password = string.Empty;
                // Both strings stay empty unless the proxy settings select a proxy type that uses
                // credentials.
                GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);

                proxy.Credentials = new System.Net.NetworkCredential(Proxy_Uname, Proxy_password);
                httpRequest.Proxy = proxy;

                // ContentLength must match the bytes written; ASCII works because UrlEncode
                // already turned the fields into ASCII.
                byte[] buffer = Encoding.ASCII.GetBytes(postData);
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                httpRequest.ContentLength = buffer.Length;
                httpRequest.UserAgent = CalvaBexUserAgent + App.Version;

                // Writing and closing the request stream sends the body; GetResponse below then
                // waits for the reply.
                System.IO.Stream PostData = httpRequest.GetRequestStream();
                PostData.Write(buffer, 0, buffer.Length);
                PostData.Close();

                using (var _response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // HttpWebRequest throws WebException for error statuses, so this branch mostly
                    // handles other non-200 success codes.
                    if (_response != null && _response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(_response.GetResponseStream());
                        result = reader.ReadToEnd();
                        _response.Close();
                        reader.Close();
                    }
                    else
                    {
                        retval = false;
                    }
                }

            }
            catch (System.Net.WebException ex)
            {
                retval = false;
                RPCSuiteLog.WriteLogFile("Execption @ ExecuteURL " + ex.Message);
            }
            return retval;
        }

        /// <summary>
        /// Fills the name and password from the INI "Proxy Settings" section only when proxytype is
        /// "1" or "2"; otherwise the ref arguments keep the values they came in with.
        /// </summary>
        public void GetProxyCredentials(ref String Proxy_Uname, ref String Proxy_password)
        {
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            if (proxyType == "1" || proxyType == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }
        /// <summary>
        /// The clear button appears only while the search box has text.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSearch.Text.Length > 0)
            {
                btnSearchClear.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnSearchClear.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Sets the text cursor for the whole application while the pointer is over the search
        /// area, without the wait-cursor check the buttons use.
        /// </summary>
        private void Search_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.IBeam;
        }

        private void Search_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        /// <summary>
        /// Clears any validation or warning message when the user right-clicks the multi-select
        /// box.
        /// </summary>
        private void m_multiselect_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            lblErrorMsg.Content = string.Empty;
        }

        /// <summary>
        /// Emptying the text raises TextChanged, which hides the clear button.
        /// </summary>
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
    }
}
