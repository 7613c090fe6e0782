/*
 * Hosts a web-based video chat for one remote machine inside a WPF window through a WebView2
 * control. The constructor stores the url, machine id and host name. On load, the window binds to
 * itself, marks itself busy, and builds a WebView2 environment whose user data folder lies under
 * the common application data folder. It then navigates to the url, and navigation events switch
 * IsBusy on and off. Any failure during setup logs the error, hands the url to Process.Start, asks
 * the owner to drop this chat by machine id, and closes the window; closing also drops the chat
 * unless RemoveFromDict is false, and disposes the web view.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.ComponentModel;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for VideoChat.xaml
    /// </summary>
    public partial class VideoChat : Window, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised by OnPropertyChanged; because the window becomes its own DataContext on load,
        /// bindings on it listen here for IsBusy and BackGroundColor changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Owner that keeps open chats by machine id; the failure paths and Window_Closing call it
        /// to drop this chat.
        /// </summary>
        private IVideoChatWindowOwner rpcSuite;
        private string url = string.Empty, macid = string.Empty, hostname = string.Empty;

        public volatile string ParameterValChanged;

        /// <summary>
        /// False when the owner closes all chats while walking its dictionary: the window then
        /// leaves the dictionary alone when it closes.
        /// </summary>
        public bool RemoveFromDict = true;

        /// <summary>Schedule of a scheduled-access chat; empty for a plain chat.</summary>
        public string Resource_Scheduler_Id = string.Empty;
        /// <summary>
        /// Starts empty; GetSchedulerDetails hands it back together with the schedule id, host name
        /// and machine id.
        /// </summary>
        public string SchedulerEndTime = string.Empty;

        #endregion Events

        public VideoChat(string _url, string _macid, string _hostname, IVideoChatWindowOwner suiteObj)
        {
            try
            {
                // Sets software rendering for every window in the process, before
                // InitializeComponent builds this one.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                this.SourceInitialized += WindowIconHelper.RemoveIcon;
                url = _url;
                macid = _macid;
                hostname = _hostname;
                rpcSuite = suiteObj;
                Title = _hostname + " - Video Chat";
            }
            catch (Exception ex)
            {
                // Fallback: logs the error, hands the url to Process.Start so the chat can still
                // be opened outside this window, removes this chat from the owner, and closes.
                RPCSuiteLog.WriteLogFile("Exception @ VideoChat Constructor " + ex.ToString());
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                rpcSuite.RemoveideoChatobjectsFromdict(macid);
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes this window its own DataContext, so bindings on it read IsBusy from this
            // instance.
            this.DataContext = this;
            IsBusy = true;
            // This is async void, so it returns at its first await and Window_Loaded ends before
            // the web view is ready; its errors are handled inside it.
            InitializeChatWebView();
        }

        #region WebView2
        
        /// <summary>
        /// InitializeChatWebView
        /// </summary>
        private async void InitializeChatWebView()
        {
            try
            {
                await InitializeCoreWebView2();
                // The core is still null when InitializeCoreWebView2 ended in its catch, which has
                // already logged and closed the window, so the method just stops.
                if (ChatWebView == null || ChatWebView.CoreWebView2 == null)
                {
                    return;
                }
                // Setting Source starts navigation, which raises NavigationStarting and later
                // NavigationCompleted.
                ChatWebView.Source = new System.UriBuilder(url).Uri;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InitializeChatWebView " + ex.ToString());
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                rpcSuite.RemoveideoChatobjectsFromdict(macid);
                this.Close();
            }
        }

        /// <summary>
        /// InitializeCoreWebView2
        /// </summary>
        /// <returns></returns>
        public async Task InitializeCoreWebView2()
        {
            try
            {
                // User data folder for WebView2; GetProgramDataPath decides whether an install
                // folder name is appended.
                string chatWebView2LocalSotrage = GetProgramDataPath();
                RPCSuiteLog.WriteLogFile("InitializeChatWebView method [" + chatWebView2LocalSotrage + "]");

                // A null browser folder uses the installed WebView2 runtime; the second argument
                // places the browser's user data in the chosen folder.
                CoreWebView2Environment webView2Environment = await CoreWebView2Environment.CreateAsync(null,
                    chatWebView2LocalSotrage);
                // ChatWebView.CoreWebView2 stays null until this completes, and the caller only
                // sets Source after it is non-null.
                await ChatWebView.EnsureCoreWebView2Async(webView2Environment);
            }
            catch (Exception ex)
            {
                // After this fallback runs, the exception is not rethrown. InitializeChatWebView
                // then finds no initialized core and does not set Source.
                RPCSuiteLog.WriteLogFile("E @ InitializeCoreWebView2 [" + ex.ToString() + "]");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                rpcSuite.RemoveideoChatobjectsFromdict(macid);
                this.Close();
            }
        }

        /// <summary>
        /// OnWebView_NavigationCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatWebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Clears the busy flag whether the navigation succeeded or failed, because e.IsSuccess
            // is not checked.
            IsBusy = false;
        }

        /// <summary>
        /// ChatWebView_NavigationStarting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatWebView_NavigationStarting(object sender,
            Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            // Sets busy again for every later navigation, including links followed inside the
            // page.
            IsBusy = true;
        }

        #endregion WebView2

        #region Properties

        private bool _IsBusy;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get { return _IsBusy; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _IsBusy = value; OnPropertyChanged("IsBusy"); }
        }

        private System.Drawing.Color _color;
        /// <summary>
        /// BackGroundColor
        /// </summary>
        public System.Drawing.Color BackGroundColor
        {
            // The getter returns Transparent no matter what the setter stored in _color.
            get { return System.Drawing.Color.Transparent; }
            set { _color = value; OnPropertyChanged("BackGroundColor"); }
        }

        #endregion

        /// <summary>
        /// Window_Closing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (rpcSuite != null && RemoveFromDict)
                {
                    rpcSuite.RemoveideoChatobjectsFromdict(macid);
                }
                // Disposes the web view and clears the field, so code running after closing sees
                // no control.
                if (ChatWebView != null)
                {
                    ChatWebView.Dispose();
                    ChatWebView = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ VideoChat Window_Closing " + ex.ToString());
            }
        }



        /// <summary>
        /// Gives the chat's schedule id, host name, machine id and schedule end.
        /// </summary>
        public void GetSchedulerDetails(ref string resourceSchedulerId, ref string hostMachineName, ref string hostMachineId, ref string schedulerEndTime)
        {
            // Copies the four values out through ref, so the caller's variables are overwritten
            // even when the fields are empty.
            resourceSchedulerId = Resource_Scheduler_Id;
            hostMachineName = hostname;
            hostMachineId = macid;
            schedulerEndTime = SchedulerEndTime;
        }

        /// <summary>
        /// GetProgramDataPath
        /// </summary>
        /// <returns></returns>
        private string GetProgramDataPath()
        {
            string directoryName = string.Empty;
            try
            {
                // Trace: for an assembly at C:\A\B\app.exe, updatedPath becomes C:\A\B and
                // folderName becomes B.
                string chatFilesPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string updatedPath = chatFilesPath.Substring(0, chatFilesPath.LastIndexOf('\\') + 1).TrimEnd('\\');
                string folderName = updatedPath.Substring(updatedPath.LastIndexOf('\\') + 1);
                // This is the starting value: if folderName matches none of the three cases, the
                // common application data folder itself is returned.
                directoryName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // Each of the three cases appends the install folder name, giving <common app
                // data>\<folderName>.
                switch (folderName)
                {
                    case "RemotePC":
                        directoryName = directoryName + "\\" + folderName;
                        break;

                    case "RemotePC Host":
                        directoryName = directoryName + "\\" + folderName;
                        break;

                    case "RemotePC Viewer":
                        directoryName = directoryName + "\\" + folderName;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The window is closed here, yet the method still returns whatever directoryName
                // holds at that point, possibly empty, and InitializeCoreWebView2 goes on to use
                // it.
                RPCSuiteLog.WriteLogFile("E @ GetProgramDataPath [" + ex.ToString() + "]");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                rpcSuite.RemoveideoChatobjectsFromdict(macid);
                this.Close();
            }

            return directoryName;
        }

    }
}
