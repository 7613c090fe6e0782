/*
 * Lets the user share one remote machine with other users. On load it fetches, on a background
 * task, the users the machine is not yet shared with and hands them to the multi-select control.
 * On Share it sends one form POST per selected user on a worker thread, then closes itself. Both
 * server calls build URL-encoded form bodies from tokens held in the settings file and go through
 * ExecuteURL, which adds proxy credentials from the same file. IsBusy is changed from those
 * background threads and announced through PropertyChanged, with the window as its own
 * DataContext.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using ObriTo.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Web;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ShareComputer.xaml
    /// </summary>

    public partial class ShareComputer : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property only when a handler is attached; with no
        /// subscribers the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private bool _IsBusy;
        /// <summary>
        /// Busy flag for the load and share operations. It is set from background threads, and
        /// every assignment raises a change notification, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Settings file read for the signed-in user name, access tokens and proxy settings; shared
        /// by every request this window makes.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        GroupListDataModel selectdMenuitem;
        RemotePCSuit rpcsuit;
        /// <summary>
        /// Expects a non-null clicked item. Any exception while setting the title or fields is
        /// logged and swallowed, so the window is still created.
        /// </summary>
        public ShareComputer(RemotePCSuit owner, GroupListDataModel ContextMenuClickedItem)
        {
            this.InitializeComponent();
            try
            {
                // Names longer than 15 characters are cut to their first 12 plus "...". A
                // 20-character name shows 12 characters, and the full name with "-PC" moves to the
                // tooltip. Shorter names are shown whole with "-PC" and get no tooltip.
                if (ContextMenuClickedItem.MachineName.Length > 15)
                {
                    string displaymachinename = ContextMenuClickedItem.MachineName.Substring(0, 12);
                    ShareComputerTitle.Text = " " + Properties.strings.String_ShareComputer + " - " + displaymachinename + "...";
                    ShareComputerTitle.ToolTip = ContextMenuClickedItem.MachineName + "-PC";
                }
                else
                {
                    ShareComputerTitle.Text = " " + Properties.strings.String_ShareComputer + " - " + ContextMenuClickedItem.MachineName + "-PC";
                }

                this.Owner = owner;
                this.rpcsuit = owner;
                this.selectdMenuitem = ContextMenuClickedItem;
                // The helper is attached to SourceInitialized, the point at which the window's
                // native handle exists.
                SourceInitialized += WindowIconHelper.RemoveIcon;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ ShareComputer Constructor " + ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh selection collection is set first, so btnShare_Click and
            // CheckForManualEntryOrPastedItem find a non-null SelectedList.
            m_multiselect.SelectedList = new ObservableCollection<MyData>();
            // Hands the control a factory that builds a MyData from a display name.
            m_multiselect.m_createObjectDelegate += m_multiselect_m_createObjectDelegate;
            m_multiselect.m_searchTextBox.Focus();

            // The server call runs on a thread-pool task so the window can render while the user
            // list loads; LoadData marshals its result back to the UI itself.
            Task.Factory.StartNew(() =>
            {
                LoadData(selectdMenuitem.MachineID);
            });

            // The window is its own DataContext, so markup bindings resolve against this class,
            // whose public properties include IsBusy with its change notifications.
            this.DataContext = this;
        }

        /// <summary>
        /// Runs on a background task. Only the second tuple item, the users the machine is not
        /// shared with, reaches the control. GetSharedUnSharedUsersList catches its own errors, so
        /// a failed request gives an empty available list rather than an exception.
        /// </summary>
        void LoadData(string machineID)
        {

            IsBusy = true;

            var sharedUnsharedRes = GetSharedUnSharedUsersList(machineID);

            var unSharedlst = sharedUnsharedRes.Item2;

            // AvailableList belongs to a UI control, so the assignment is marshalled with a
            // blocking Dispatcher.Invoke; IsBusy is cleared only after the list is in place.
            this.Dispatcher.Invoke(() =>
            {
                m_multiselect.AvailableList = unSharedlst;
            });

            IsBusy = false;

        }

        /// <summary>
        /// Factory handed to the control in Window_Loaded; it wraps a display name in a new MyData
        /// through its string constructor.
        /// </summary>
        object m_multiselect_m_createObjectDelegate(string displayName)
        {
            return new MyData(displayName);
        }

        // Shared List, Unshared List
        Tuple<ObservableCollection<MyData>, ObservableCollection<MyData>> GetSharedUnSharedUsersList(string machineID)
        {
            // Both lists start empty and are returned that way when the request fails, the body is
            // blank or parsing throws, so callers never receive null collections.
            string result = string.Empty;
            List<MyData> sharedlst = new List<MyData>();
            List<MyData> unSharedlst = new List<MyData>();
            try
            {
                string url = " https://web1.service.example/rpcnew/api/computer/shareUnShare/userList";
                // The signed-in user name is used twice: as the key for that user's own AT entry,
                // and to filter that user out of the unshared list.
                string sUserName = ini.Read("Username", "DesktopIconClick");
                string viewerAT = ini.Read("ViewerAT", "AT");
                string encryptedUserAT = ini.Read(sUserName, "AT");
                // Each name and value is URL-encoded separately and joined with = and &, giving a
                // form body such as token=...&proxy_topic=...&mch=... that ExecuteURL sends as
                // application/x-www-form-urlencoded.
                string postdata = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAT) + "&"
                               + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(encryptedUserAT) + "&"
                               + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID);


                RPCSuiteLog.WriteLogFile("Before GetSharedUnSharedUsersList ExecuteURL");

                if (ExecuteURL(url, ref result, postdata))
                {
                    RPCSuiteLog.WriteLogFile("GetSharedUnSharedUsersList - Result [" + result + "]");
                    RPCSuiteLog.WriteLogFile("After GetSharedUnSharedUsersList ExecuteURL");

                }
                // Checked even when ExecuteURL returned false, because on failure result keeps its
                // empty initial value and this test skips parsing.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    SharedUnsharedUserListJson.Root resultJsonstring = JsonConvert.DeserializeObject<SharedUnsharedUserListJson.Root>(result);

                    // Each server user becomes a MyData whose display text is its username; the
                    // same mapping is used for both lists.
                    sharedlst = resultJsonstring.message.sharedUserList.Select(x => new MyData { DisplayText = x.username, username = x.username, firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();
                    // Users whose name equals the signed-in user name are dropped, so the current
                    // user is not offered as a recipient. The comparison is exact and
                    // case-sensitive.
                    unSharedlst = resultJsonstring.message.unSharedUserList.Where(x => x.username != sUserName).Select(x => new MyData { DisplayText = x.username, username = x.username, firstname = x.firstname, lastname = x.lastname, proxy_topic = x.proxy_topic, admin = x.admin }).ToList();

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ GetSharedUnSharedUsersList " + ex.Message);
            }
            return Tuple.Create(new ObservableCollection<MyData>(sharedlst), new ObservableCollection<MyData>(unSharedlst));
        }

        /// <summary>
        /// Runs on the worker thread started by btnShare_Click and sends one request per recipient
        /// proxy topic, in list order.
        /// </summary>
        void ShareComputertoUsers(string sUserName, string machineID, string machineName, List<string> proxy_topicslst)
        {
            try
            {
                IsBusy = true;
                string result = string.Empty;
                string url = "https://web1.service.example/rpcnew/api/computer/share/users";
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string encryptedUserAT = ini.Read(sUserName, "AT");

                // A failed request for one recipient does not stop the loop, since ExecuteURL
                // reports failure by its return value. Only an exception, such as unparsable JSON,
                // ends the loop early and skips the close.
                foreach (var proxy_topicelem in proxy_topicslst)
                {
                    string postdata = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&"
                                + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(encryptedUserAT) + "&"
                                + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID) + "&"
                                + HttpUtility.UrlEncode("recipient_proxy_topics") + "=" + HttpUtility.UrlEncode(proxy_topicelem) + "&"
                                + HttpUtility.UrlEncode("machineName") + "=" + HttpUtility.UrlEncode(machineName);

                    RPCSuiteLog.WriteLogFile("Before ShareComputertoUsers ExecuteURL");
                    if (ExecuteURL(url, ref result, postdata))
                    {
                        RPCSuiteLog.WriteLogFile("ShareComputertoUsers - Result [" + result + "]");
                        RPCSuiteLog.WriteLogFile("After ShareComputertoUsers ExecuteURL");
                        UnSharedComputersJson.Root resultJsonstring = JsonConvert.DeserializeObject<UnSharedComputersJson.Root>(result);
                        if (resultJsonstring != null && resultJsonstring.status == "OK")
                        {
                        }

                    }
                }
                // After the loop the window closes whatever the individual results were. Close is
                // queued with BeginInvoke because this method runs off the UI thread.
                IsBusy = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MethodInvoker(() => { this.Close(); }));
                
            }
            catch (Exception ex)
            {
                // On an exception the busy flag is cleared and the window stays open with the
                // user's selection.
                IsBusy = false;
                RPCSuiteLog.WriteLogFile("Execption @ ShareComputertoUsers " + ex.Message);
            }
        }


        /// <summary>
        /// Sends a GET with a 60-second timeout. It reports success only for HTTP 200 with a JSON
        /// content type, and then stores the body in result. Any exception is logged and yields
        /// false.
        /// </summary>
        private bool ExecuteGetURL(string url, ref string result)
        {
            bool resp = true;
            string UserAgents = "CalvaBex Windows:";
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)(WebRequest.Create(url));
                httpReq.Timeout = 60000;
                httpReq.Method = "GET";
                httpReq.UserAgent = UserAgents + App.Version;

                using (HttpWebResponse urlResponse = (HttpWebResponse)httpReq.GetResponse())
                {
                    if (urlResponse != null)
                    {
                        string contenttype = urlResponse.ContentType.ToString();
                        bool IsJsoncnt = false;
                        // Both the spaced and unspaced spellings of the JSON media type are
                        // accepted. A suffix such as "application/json; charset=utf-8" still
                        // matches because Contains is used.
                        if (contenttype.Contains("application / json") || contenttype.Contains("application/json"))
                        {
                            IsJsoncnt = true;
                        }
                        if (urlResponse.StatusCode == HttpStatusCode.OK && IsJsoncnt)
                        {
                            var responseStream = new System.IO.StreamReader(urlResponse.GetResponseStream());
                            result = responseStream.ReadToEnd();
                            urlResponse.Close();
                            responseStream.Close();
                            resp = true;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                            resp = false;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                        resp = false;
                    }
                }

            }
            catch (Exception ex)
            {
                resp = false;
                RPCSuiteLog.WriteLogFile("Execption @ ExecuteGetURL " + ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// Returns false for a non-OK response or a WebException (logged); result is then left
        /// unchanged, so callers also check result for content.
        /// </summary>
        private bool ExecuteURL(string url, ref string result, string postData)
        {
            string UserAgents = "CalvaBex Windows:";
            bool resp = true;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)(WebRequest.Create(url));
                httpReq.Timeout = 60000;
                httpReq.Method = "POST";
                // The request's default proxy receives credentials from the settings file; when
                // the proxy type is not 1 or 2, they are empty strings.
                IWebProxy proxy1 = httpReq.Proxy;
                string Proxy_Uname = string.Empty;
                string Proxy_password = string.Empty;
                GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                proxy1.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                httpReq.Proxy = proxy1;
                // ASCII is enough because URL-encoded form bodies contain only ASCII.
                // ContentLength must be set from the same byte count before the request stream is
                // opened.
                byte[] data = Encoding.ASCII.GetBytes(postData);
                httpReq.ContentType = "application/x-www-form-urlencoded";
                httpReq.ContentLength = data.Length;
                httpReq.UserAgent = UserAgents + App.Version;
                // The body is fully written and the stream closed before GetResponse is called,
                // which completes the request.
                var requestStream = httpReq.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();

                // HttpWebRequest throws WebException for error statuses, so most failures reach
                // the catch below. Other exception types are not caught here and pass to the
                // caller.
                using (HttpWebResponse urlResponse = (HttpWebResponse)httpReq.GetResponse())
                {
                    if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var responseStream = new System.IO.StreamReader(urlResponse.GetResponseStream());
                        result = responseStream.ReadToEnd();
                        urlResponse.Close();
                        responseStream.Close();
                    }
                    else
                    {
                        resp = false;
                    }
                }
            }
            catch (WebException ex)
            {
                resp = false;
                RPCSuiteLog.WriteLogFile("Execption @ ExecuteURL " + ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// Fills the credentials only when the proxy type setting is "1" or "2"; for any other
        /// value the caller's values are left as they are.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string proxytype = ini.Read("proxytype", "Proxy Settings");
            if (proxytype == "1" || proxytype == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Hover and keyboard focus swap the close icon to its highlighted image; leaving or losing
        /// focus restores the normal one.
        /// </summary>
        private void Exit_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void Exit_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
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

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {

            // Text still in the search box must match an available user before sharing. An exact
            // case-insensitive match is added to the selection and sharing goes on; unmatched text
            // shows the validation message and stops here. For example, typing "alice" with
            // "Alice" available selects Alice.
            if (!string.IsNullOrWhiteSpace(m_multiselect.m_searchTextBox.Text) && CheckForManualEntryOrPastedItem())
            {
                m_multiselect.m_searchTextBox.Focus();
                e.Handled = true;
                return;
            }

            // With an empty selection, the warning is shown and no request is sent.
            if (m_multiselect.SelectedList.Count == 0)
            {
                lblErrorMsg.Content = Properties.strings.String_ShareWarningMsg;
                m_multiselect.m_searchTextBox.Focus();
                e.Handled = true;
                return;
            }

            // User name, topics and machine details are read on the UI thread and captured by the
            // closure, so the worker thread does not touch the multi-select control.
            string sUserName = ini.Read("Username", "DesktopIconClick");
            List<string> proxy_topicslst = m_multiselect.SelectedList.Select(x => x.proxy_topic).ToList();

            string machineID = selectdMenuitem.MachineID;
            string machineName = selectdMenuitem.MachineName;

            // A plain Thread is a foreground thread, so the process stays alive until the sharing
            // requests finish.
            var shareComputerThread = new Thread(() =>
            {
                ShareComputertoUsers(sUserName, machineID, machineName, proxy_topicslst);
            });
            shareComputerThread.Start();

        }

        /// <summary>
        /// Returns true only when the search box has text that matches no available user's display
        /// text, the case that blocks sharing. A match is added to SelectedList as a side effect
        /// and returns false. An exception shows the validation message but still returns false.
        /// </summary>
        bool CheckForManualEntryOrPastedItem()
        {
            bool IsValid = false;

            try
            {
                if (!string.IsNullOrWhiteSpace(m_multiselect.m_searchTextBox.Text))
                {
                    bool itemFound = false;
                    MyData x = null;
                    foreach (var item in m_multiselect.AvailableList)
                    {
                        // Null entries are skipped, and the loop stops at the first match.
                        if (item != null && item.DisplayText.Equals(m_multiselect.m_searchTextBox.Text,StringComparison.InvariantCultureIgnoreCase))
                        {
                            x = item;
                            m_multiselect.SelectedList.Add(x);
                            itemFound = true;
                            break;
                        }
                    }

                    if (!itemFound)
                    {
                        IsValid = true;
                        lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg;
                       
                    }
                }
            }
            catch (Exception ex)
            {
                lblErrorMsg.Content = Properties.strings.String_ShareValidateMsg;
                RPCSuiteLog.WriteLogFile("Execption @ CheckForManualEntryOrPastedItem " + ex.Message);
            }
            return IsValid;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The hand cursor is forced only while the window is not showing the wait cursor.
        /// Mouse.OverrideCursor applies application-wide until the leave handler resets it.
        /// </summary>
        private void btnShare_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnShare_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void btnCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// A right-button release over the selector clears any warning or validation message.
        /// </summary>
        private void m_multiselect_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            lblErrorMsg.Content = string.Empty;
        }
    }
}
