/*
 * Shows one remote machine's comment thread and its editable description, and sends new comments
 * and description changes to a web service. The control takes its machine from the main UI's first
 * selected item when it is built. When it loads, it fills the header and fetches the comment list
 * on a worker. Posting a comment or a description runs on a separate thread, and every UI change
 * made after a network call is marshalled back through the Dispatcher. The buttons, overlays and
 * error labels are shown and hidden by hand in each handler, and PreviousDescription is the only
 * state that decides whether Save looks enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using GalviRio.Properties;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Windows.Interop;
using System.Windows.Threading;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for Comments.xaml
    /// </summary>
    public partial class Comments : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls do nothing.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Backing store for UserCommentsList. It starts empty, and ParseCommentsResponse adds to
        /// it in place.
        /// </summary>
        private ObservableCollection<CommentsData> comments = new ObservableCollection<CommentsData>();
        /// <summary>
        /// Bound from XAML once Window_Loaded sets DataContext to this control.
        /// </summary>
        public ObservableCollection<CommentsData> UserCommentsList
        {
            get => comments;
            set
            {
                comments = value;
                // Raised only when the whole collection is replaced. Adding or removing items
                // needs no event here because ObservableCollection raises its own change
                // notifications.
                OnPropertyChanged("UserCommentsList");
            }
        }

        /// <summary>
        /// Static, so all instances of the control share it. It maps an "OS_Status" key to the
        /// application resource found for that key.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> ImageCache = new Dictionary<string, ImageSource>();

        /// <summary>
        /// The machine whose comments and description are shown. Its MachineID goes into every
        /// request, and AutoUpdateDescription can replace it.
        /// </summary>
        public RemoteHostModel hostDetails;
        /// <summary>
        /// The description text as it was when the editor opened. txtDescription_TextChanged
        /// compares against it to pick btnSave's style, and an empty value turns that comparison
        /// off.
        /// </summary>
        private string PreviousDescription = string.Empty;

        /// <summary>
        /// Only records that disposal has happened. The disposing flag isn't used, so the finalizer
        /// path and the explicit path behave the same.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~Comments()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property, or does nothing when no one is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// hostDetails must be set here, before Loaded, because Window_Loaded dereferences it
        /// straight away.
        /// </summary>
        public Comments()
        {
            // This switches WPF rendering to software for the whole process, not just this
            // control.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDetails = RemotePCMainUI.GetInstance.GetFirstSelectedItem();
        }

        /// <summary>
        /// Puts the UI into a waiting state, fills the machine header and the description area, and
        /// then starts the comment fetch in the background. The input is unlocked later, by
        /// LoadData.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The overlay and the read-only box keep the user from posting until LoadData has
                // finished and has reset both.
                brdPleaseWait.Visibility = Visibility.Visible;
                txtComment.IsReadOnly = true;
                
                imgMachineIcon.Source = GetMachineIcon(hostDetails.HostOS, hostDetails.HostStatus);
                lblMachineName.Text = hostDetails.HostName;

                if (hostDetails.Comments != null)
                {
                    // Flattens line breaks so the description shows on one line. For example,
                    // "a\r\nb" becomes "a\r b" after the first Replace and "a  b" after the
                    // second.
                    lblDescription.Text = hostDetails.Comments.Trim().Replace("\n", " ").Replace("\r", " ").Replace("\r\n", " ");
                    lblDescription.Tag = hostDetails.Comments; // Setting Tag to handle special charactes in TextBlock Text 
                }                

                // UserCommentsList is normally empty at this point, so this usually shows the
                // empty icon until the fetch completes.
                if (UserCommentsList.Count > 0)
                {
                    svCommentList.Visibility = Visibility.Visible;
                    splCommentListEmptyIcon.Visibility = Visibility.Hidden;
                }
                else
                {
                    svCommentList.Visibility = Visibility.Hidden;
                    splCommentListEmptyIcon.Visibility = Visibility.Visible;                    
                }

                // An empty or whitespace-only description shows the Add button. Otherwise the
                // description border and the Edit button are shown.
                if (String.IsNullOrWhiteSpace(lblDescription.Text))
                {
                    brdDescription.Visibility = Visibility.Hidden;
                    btnAddDescription.Visibility = Visibility.Visible;
                    btnEditDescription.Visibility = Visibility.Hidden;
                }
                else
                {
                    brdDescription.Visibility = Visibility.Visible;
                    btnAddDescription.Visibility = Visibility.Hidden;
                    btnEditDescription.Visibility = Visibility.Visible;
                }

                // The network call runs on a thread-pool task so the UI thread stays responsive.
                // LoadData sends its results back through the Dispatcher.
                Task.Factory.StartNew(() => LoadData());
                // Set after the fetch has been started. The collection is filled later on the UI
                // thread, and the bindings update through ObservableCollection's notifications.
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ Window_Loaded " + ex.Message);
            }
        }

        /// <summary>
        /// Called from outside the control with a fresh model for the machine. It only reacts when
        /// the Comments string differs by ordinal equality, and in that case it also swaps
        /// hostDetails, so later requests use the new model's MachineID.
        /// </summary>
        public void AutoUpdateDescription(RemoteHostModel host)
        {
            try
            {
                if (host.Comments != hostDetails.Comments)
                {
                    hostDetails = host;
                    // The null-coalesce lets a description that was removed on the server show as
                    // empty.
                    lblDescription.Text = (host.Comments ?? string.Empty).Trim().Replace("\n", " ").Replace("\r", " ").Replace("\r\n", " ");
                    lblDescription.Tag = host.Comments;

                    // While the editor is open, the new text goes into the edit box rather than
                    // the label. The visibility of the Add and Edit buttons is left alone because
                    // the editor hides them both.
                    if (grdAddDescription.Visibility == Visibility.Visible)
                    {
                        // PreviousDescription is updated first, so the TextChanged raised by the
                        // next line finds the texts equal and applies the disabled Save style.
                        PreviousDescription = host.Comments;
                        txtDescription.Text = host.Comments;
                        txtDescription.CaretIndex = txtDescription.Text.Length;
                    }
                    else
                    {
                        // This repeats the Add and Edit choice from Window_Loaded, based on the
                        // flattened label text.
                        if (String.IsNullOrWhiteSpace(lblDescription.Text))
                        {
                            brdDescription.Visibility = Visibility.Hidden;
                            btnAddDescription.Visibility = Visibility.Visible;
                            btnEditDescription.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            brdDescription.Visibility = Visibility.Visible;
                            btnAddDescription.Visibility = Visibility.Hidden;
                            btnEditDescription.Visibility = Visibility.Visible;
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ AutoUpdateDescription " + ex.Message);
            }
        }

        /// <summary>
        /// Lets other code close this view. It reuses the Back handler, which ignores its
        /// arguments, so passing nulls is fine.
        /// </summary>
        public void CloseCommentWindow()
        {
            try
            {
                btnBack_Click(null, null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ CloseCommentWindow " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a worker. It fetches the comments synchronously and then does all of the parsing
        /// and UI work in one Dispatcher callback, because the collection and the controls belong
        /// to the UI thread.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // GetComments catches its own errors and returns an empty or partial string, so
                // the catch below only sees failures in the code around it.
                var response = GetComments();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    // An empty response, such as a failed call, skips parsing but still unlocks
                    // the UI below.
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        ParseCommentsResponse(response);
                    }

                    if (UserCommentsList.Count > 0)
                    {
                        svCommentList.Visibility = Visibility.Visible;
                        splCommentListEmptyIcon.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        svCommentList.Visibility = Visibility.Hidden;
                        splCommentListEmptyIcon.Visibility = Visibility.Visible;
                    }

                    // Clears both blocking overlays and gives focus back to the comment box,
                    // whatever the fetch returned.
                    brdPleaseWait.Visibility = Visibility.Hidden;
                    brdBlockBelowDescriptionRegion.Visibility = Visibility.Hidden;
                    txtComment.IsReadOnly = false;
                    txtComment.Focus();
                    Keyboard.Focus(txtComment);
                }));                
            }
            catch (Exception ex)
            {
                // The same unlock as the success path, except that brdBlockBelowDescriptionRegion
                // stays as it was.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    brdPleaseWait.Visibility = Visibility.Hidden;
                    txtComment.IsReadOnly = false;
                    txtComment.Focus();
                    Keyboard.Focus(txtComment);
                }));
                Log.WriteLogFile("Execption @ Load Data " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a synchronous GET for this machine's comments and returns the raw JSON body. It is
        /// called only from LoadData, which runs on a worker thread.
        /// </summary>
        private string GetComments()
        {
            string strResponse = string.Empty;
            try
            {
                // The viewer's user name is read first because it is the key under which the proxy
                // topic is stored in the "AT" section.
                string strViewerEmail = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string strProxyTopic = ConfigurationIniFile.GetInstance.Read(strViewerEmail, "AT");

                // Each name and value is URL-encoded separately and joined as form data. The
                // product-code suffix is appended exactly as SetupProductTypeMapping returns it.
                string strPostData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(strToken) +
                                     "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(strProxyTopic) +
                                     "&" + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(hostDetails.MachineID) +
                                     SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("Before GetComments ExecuteURL");

                bool isSuccess;
                string strWebException = string.Empty;

                using (WEBAPI webAPI = new WEBAPI(30000))
                {
                    isSuccess = webAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetComments), strPostData,
                                         ref strResponse, ref strWebException, RemotePCMainUI.SubscribeBy.Deafult);
                }

                // On failure, execution falls through to the final return.
                if (isSuccess)
                {
                    Log.WriteLogFile("After GetComments ExecuteURL");
                    return strResponse;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ GetComments " + ex.Message);
            }
            // Reached on failure or after an exception. It returns whatever strResponse holds at
            // that point, which is empty unless ExecuteGetUrl wrote to it.
            return strResponse;
        }

        /// <summary>
        /// Runs on the thread started by btnComment_Click. It posts the comment text and, on
        /// success, hands the response to ParseCommentsResponse on the UI thread with isNew set, so
        /// the returned comment is put at the top of the list.
        /// </summary>
        private void PostComments(string comments)
        {
            try
            {
                string strViewerEmail = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string strProxyTopic = ConfigurationIniFile.GetInstance.Read(strViewerEmail, "AT");

                string strPostData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(strToken) +
                                     "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(strProxyTopic) +
                                     "&" + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(hostDetails.MachineID) +
                                     "&" + System.Web.HttpUtility.UrlEncode("note_comment") + "=" + System.Web.HttpUtility.UrlEncode(comments) +
                                     SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("Before PostComments ExecuteURL");

                string postCommentsAPIResult = string.Empty;
                bool isSuccess;
                string postCommentsWebExecptionResult = string.Empty;
                using (WEBAPI webAPI = new WEBAPI(30000))
                {
                    isSuccess = webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PostComments), strPostData,
                                         ref postCommentsAPIResult, ref postCommentsWebExecptionResult, true, RemotePCMainUI.SubscribeBy.Comments);
                }
                
                // On success, the response body is expected to contain the posted comment in the
                // same shape as a GET response.
                if (isSuccess)
                {
                    // ParseCommentsResponse touches controls and the bound collection, so it has
                    // to run on the UI thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                    {
                        ParseCommentsResponse(postCommentsAPIResult, true);                        
                    }));
                    Log.WriteLogFile("PostComments ExecuteURL Success");
                }

                // This is a separate check, not an else. A call that reports success and also
                // fills the exception text runs both blocks.
                if (!String.IsNullOrEmpty(postCommentsWebExecptionResult))
                {
                    // An exception text equal to the localized no-token string logs the user out
                    // before the error is shown.
                    if (postCommentsWebExecptionResult == Properties.strings.Strings_NoTokenFound)
                    {
                        RemotePCMainUI.GetInstance.LogoutApplicationIncaseOfInvalidTokenValidation(false, "");
                    }
                    // Unlocks and clears the comment box, and then fades in a generic error
                    // message using the sbFadeErrorText storyboard if that resource exists.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                    {
                        txtComment.IsReadOnly = false;
                        txtComment.Text = string.Empty;
                        txtComment.Focus();
                        Keyboard.Focus(txtComment);

                        brdPleaseWait.Visibility = Visibility.Hidden;

                        lblCommentErrorMsg.Visibility = Visibility.Visible;
                        string strErrHeading = strings.String_ErrorOccurredTry;
                        lblCommentErrorMsg.Content = strErrHeading;
                        Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                        if (sbTemporaryConErrorStory != null)
                        {
                            sbTemporaryConErrorStory.Begin(lblCommentErrorMsg);
                        }
                    }));
                    Log.WriteLogFile("Execption @ postCommentsWebExecptionResult: " + postCommentsWebExecptionResult);
                }
                Log.WriteLogFile("PostComments ExecuteURL END");
            }
            catch (Exception ex)
            {
                // After an exception, the box is unlocked and cleared with no error message shown.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    txtComment.IsReadOnly = false;
                    txtComment.Text = string.Empty;
                    txtComment.Focus();
                    Keyboard.Focus(txtComment);
                    brdPleaseWait.Visibility = Visibility.Hidden;
                }));
                
                Log.WriteLogFile("Execption @ PostComments " + ex.Message);
            }
        }

        /// <summary>
        /// Turns a comments JSON payload into CommentsData rows. With isNew false, each item is
        /// appended in server order, as for the initial load. With isNew true, each item is
        /// inserted at index 0, as for a posted comment. Must run on the UI thread.
        /// </summary>
        private void ParseCommentsResponse(string response, bool isNew = false)
        {
            try
            {
                // Any JSON error, or a null result that later throws on status, ends up in the
                // catch below, which only unlocks the input.
                GetCommentsResponse jsonData = JsonConvert.DeserializeObject<GetCommentsResponse>(response);
                // The status must match "OK" exactly, including case. Any other value is logged as
                // an error response.
                if (jsonData.status == "OK")
                {
                    List<CommentMessage> commentsList = jsonData.message.ToList();

                    // An OK payload with no messages changes nothing here, not even the wait
                    // overlay or the read-only box.
                    if (commentsList.Count > 0)
                    {
                        foreach (var comment in commentsList)
                        {
                            string commentDate = string.Empty;
                            try
                            {
                                // The parsed time is labelled UTC whatever its text says, and is
                                // then converted to local time. A value that can't be parsed
                                // leaves the date empty instead of skipping the comment.
                                DateTime utc = System.DateTime.SpecifyKind(DateTime.Parse(comment.note_date), DateTimeKind.Utc);
                                var kind = utc.Kind;
                                commentDate = utc.ToLocalTime().ToString("MMM dd yyyy, HH:mm:ss");
                            }
                            catch (Exception)
                            {
                            }

                            // Because each item goes to index 0, a payload of [A, B] with isNew
                            // set ends up as B, A at the top of the list.
                            if (isNew)
                            {
                                UserCommentsList.Insert(0, new CommentsData
                                {
                                    UserName = comment.note_owner_firstName + " " + strings.StringAddedAComment,
                                    DateTime = commentDate ?? "",
                                    Comment = comment.note_desc,
                                    IsSuperAdmin = comment.isSuperAdmin,
                                    NoteOwnerProxyTopic = comment.note_owner_proxy_topic,
                                    UserNameForeGround = string.Equals(comment.isSuperAdmin, "0", StringComparison.OrdinalIgnoreCase) ? new BrushConverter().ConvertFromString("#7d7c0a") as SolidColorBrush : new BrushConverter().ConvertFromString("#3278D7") as SolidColorBrush
                                });
                            }
                            else
                            {
                                // The brush is chosen from isSuperAdmin. "0", compared without
                                // regard to case, gets one colour, and every other value, null
                                // included, gets the other.
                                UserCommentsList.Add(new CommentsData
                                {
                                    UserName = comment.note_owner_firstName + " " + strings.StringAddedAComment,
                                    DateTime = commentDate ?? "",
                                    Comment = comment.note_desc,
                                    IsSuperAdmin = comment.isSuperAdmin,
                                    NoteOwnerProxyTopic = comment.note_owner_proxy_topic,
                                    UserNameForeGround = string.Equals(comment.isSuperAdmin, "0", StringComparison.OrdinalIgnoreCase) ? new BrushConverter().ConvertFromString("#7d7c0a") as SolidColorBrush : new BrushConverter().ConvertFromString("#3278D7") as SolidColorBrush
                                });
                            }
                        }
                        // Once at least one comment has been added, the list is shown and the
                        // input is reset and cleared for the next comment.
                        svCommentList.Visibility = Visibility.Visible;
                        splCommentListEmptyIcon.Visibility = Visibility.Hidden;

                        txtComment.IsReadOnly = false;
                        txtComment.Text = string.Empty;
                        txtComment.Focus();
                        Keyboard.Focus(txtComment);
                        brdPleaseWait.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // Logs the error details, then unlocks the input without clearing it.
                    ParseErrorResponse(response);
                    txtComment.IsReadOnly = false;
                    txtComment.Focus();
                    Keyboard.Focus(txtComment);
                    brdPleaseWait.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Unlocks the input on any parse failure so the user isn't left behind the wait
                // overlay.
                txtComment.IsReadOnly = false;
                txtComment.Focus();
                Keyboard.Focus(txtComment);
                brdPleaseWait.Visibility = Visibility.Hidden;
                Log.WriteLogFile("Execption @ ParseCommentsResponse " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the thread started by btnSave_Click. It posts the new description and then
        /// updates the UI in one of four ways: success, missing token, time-out, or any other
        /// failure.
        /// </summary>
        private void PostDescription(string description)
        {
            try
            {
                string strViewerEmail = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string strProxyTopic = ConfigurationIniFile.GetInstance.Read(strViewerEmail, "AT");

                string strPostData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(strToken) +
                                     "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(strProxyTopic) +
                                     "&" + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(hostDetails.MachineID) +
                                     "&" + System.Web.HttpUtility.UrlEncode("computer_desc") + "=" + System.Web.HttpUtility.UrlEncode(description) +
                                     SetupProductTypeMapping.GetInstance.AppendProductCode();

                Log.WriteLogFile("Before PostDescription ExecuteURL");

                string postDescriptionAPIResult = string.Empty;
                bool isSuccess;
                string postDescriptionWebExecptionResult = string.Empty;
                using (WEBAPI webAPI = new WEBAPI(30000))
                {
                    // This uses the same POST helper and subscription mode as PostComments,
                    // against the description URL.
                    isSuccess = webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PostCommentsDescription), strPostData,
                                         ref postDescriptionAPIResult, ref postDescriptionWebExecptionResult, true, RemotePCMainUI.SubscribeBy.Comments);
                }
                
                // Parsing the response on the UI thread updates the label and closes the editor.
                // The wait overlay is then hidden and the comment box unlocked.
                if (isSuccess)
                {
                    Log.WriteLogFile("After PostDescription ExecuteURL");
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                    {
                        ParseDescriptionResponse(postDescriptionAPIResult);
                        txtComment.IsReadOnly = false;
                        brdPleaseWait.Visibility = Visibility.Hidden;
                    }));
                }
                else if (!String.IsNullOrEmpty(postDescriptionWebExecptionResult))
                {
                    Log.WriteLogFile("PostDescription - WebException [" + postDescriptionWebExecptionResult + "]");
                    // When the token is missing, the only action is to trigger logout. No UI reset
                    // is sent from this branch.
                    if (postDescriptionWebExecptionResult == Properties.strings.Strings_NoTokenFound)
                    {
                        RemotePCMainUI.GetInstance.LogoutApplicationIncaseOfInvalidTokenValidation(false, "");
                    }
                    else if (postDescriptionWebExecptionResult == "The operation has timed out")
                    {                        
                        // A time-out is matched by its exact message text. It hides the wait
                        // overlay and shows a temporary-issue message beside the description,
                        // leaving the editor open so the user can retry.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                        {
                            brdPleaseWait.Visibility = Visibility.Hidden;
                            lblDescErrorMsg.Visibility = Visibility.Visible;
                            lblDescErrorMsg.Content = Properties.strings.String_TemporaryIssueTry;
                            Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                            if (sbTemporaryConErrorStory != null)
                            {
                                sbTemporaryConErrorStory.Begin(lblDescErrorMsg);
                            }
                        }));
                    }                    
                    else
                    {
                        // Any other web error unlocks the UI without showing a message.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                        {
                            txtComment.IsReadOnly = false;
                            txtComment.Focus();
                            Keyboard.Focus(txtComment);
                            brdPleaseWait.Visibility = Visibility.Hidden;
                        }));
                    }
                }
                else
                {
                    // Reached when the call failed with no exception text. The silent unlock is
                    // the same as above.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                    {
                        txtComment.IsReadOnly = false;
                        txtComment.Focus();
                        Keyboard.Focus(txtComment);
                        brdPleaseWait.Visibility = Visibility.Hidden;
                    }));                    
                }
            }
            catch (Exception ex)
            {
                // After an exception, the UI is unlocked as in the silent-failure paths, and the
                // error is only logged.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    txtComment.IsReadOnly = false;
                    txtComment.Focus();
                    Keyboard.Focus(txtComment);
                    brdPleaseWait.Visibility = Visibility.Hidden;
                }));
                Log.WriteLogFile("Execption @ PostDescription " + ex.Message);
            }            
        }

        /// <summary>
        /// Must run on the UI thread. On an OK status it copies the edit box into the label and
        /// closes the editor, and otherwise it only logs the error. In both cases the wait overlay
        /// is left to the caller.
        /// </summary>
        private void ParseDescriptionResponse(string response)
        {
            try
            {
                DescriptionResponse jsonData = JsonConvert.DeserializeObject<DescriptionResponse>(response);
                if (jsonData.status == "OK")
                {
                    // The label takes the edit box's current content, not the trimmed string that
                    // was posted, and flattens its line breaks the same way Window_Loaded does.
                    lblDescription.Text = txtDescription.Text.Trim().Replace("\n", " ").Replace("\r", " ").Replace("\r\n", " ");
                    lblDescription.Tag = txtDescription.Text; // Setting Tag to handle special charactes in TextBlock Text 

                    grdAddDescription.Visibility = Visibility.Hidden;

                    brdDescription.Visibility = Visibility.Visible;
                    btnAddDescription.Visibility = Visibility.Hidden;
                    btnEditDescription.Visibility = Visibility.Visible;
                    btnCloseDescription.Visibility = Visibility.Hidden;
                    txtDescription.Text = string.Empty;
                    // CloseDescription recalculates the Add and Edit buttons from the label text,
                    // so an all-whitespace text would bring Add back even though the lines above
                    // showed Edit.
                    CloseDescription();
                }
                else
                {
                    // The editor stays open and the edit box keeps its text, so the user can save
                    // again.
                    ParseErrorResponse(response);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ ParseCommentsResponse " + ex.Message);
            }
        }

        /// <summary>
        /// Only logs. It reads status, code, the error count and the first error's text. A missing
        /// or empty errors array throws, and that is caught and logged instead.
        /// </summary>
        private void ParseErrorResponse(string response)
        {
            try
            {
                CommentsErrorResponse jsonData = JsonConvert.DeserializeObject<CommentsErrorResponse>(response);
                Log.WriteLogFile("Comments ErrorResponse - Status = " + jsonData.status + " Code =" + jsonData.code.ToString() + " ErrorsCount =" + jsonData.errorsCount.ToString() + " Error Description =" + jsonData.errors[0]?.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Execption @ ParseCommentsErrorResponse " + ex.Message);
            }
        }

        /// <summary>
        /// Builds an "OS_Status" key, looks it up once in the application resources and caches the
        /// result. For example, OS 2 with status 1 gives "Mac_Online", and OS 3 with status 0 falls
        /// back to "Windows_Offline".
        /// </summary>
        private ImageSource GetMachineIcon(int machineOS, int hostStatus)
        {
            string key = $"{GetOSNameForImage(machineOS)}_{GetHostStatusForImage(hostStatus)}";
            if (!ImageCache.TryGetValue(key, out var imageSource))
            {
                // Try to find the resource and cache it by the key
                imageSource = (ImageSource)Application.Current.TryFindResource(key);
                // A key with no matching resource is cached as null, so that lookup isn't repeated
                // and the icon stays empty.
                ImageCache[key] = imageSource;
            }
            return imageSource;
        }

        /// <summary>
        /// Maps the numeric OS code to the resource-key prefix. Codes 1, 2, 4 and 6 have names, and
        /// every other code maps to "Windows".
        /// </summary>
        private string GetOSNameForImage(int iMachineOS)
        {
            switch (iMachineOS)
            {
                case 1:
                    return "Windows";
                case 2:
                    return "Mac";
                case 4:
                    return "Android";
                case 6:
                    return "Linux";
                default:
                    return "Windows";
            }
        }

        /// <summary>
        /// Maps the status code to the key suffix. 1 and 2 have names, and any other value is
        /// "Offline".
        /// </summary>
        private string GetHostStatusForImage(int strHostStatus)
        {
            switch (strHostStatus)
            {
                case 1:
                    return "Online";
                case 2:
                    return "Insession";
                default:
                    return "Offline";
            }
        }

        /// <summary>
        /// Leaves edit mode without saving. The Add or Edit button is restored from the label text,
        /// the editor, its error and the blocking overlay are hidden, and focus goes back to the
        /// comment box.
        /// </summary>
        private void CloseDescription()
        {
            if (String.IsNullOrWhiteSpace(lblDescription.Text))
            {
                brdDescription.Visibility = Visibility.Hidden;
                btnAddDescription.Visibility = Visibility.Visible;
                btnEditDescription.Visibility = Visibility.Hidden;
                btnCloseDescription.Visibility = Visibility.Hidden;
            }
            else
            {
                brdDescription.Visibility = Visibility.Visible;
                btnAddDescription.Visibility = Visibility.Hidden;
                btnEditDescription.Visibility = Visibility.Visible;
                btnCloseDescription.Visibility = Visibility.Hidden;
            }
            lblDescErrorMsg.Visibility = Visibility.Hidden;
            grdAddDescription.Visibility = Visibility.Hidden;
            brdBlockBelowDescriptionRegion.Visibility = Visibility.Hidden;
            // This undoes the margin that the Add and Edit handlers set for the empty icon while
            // the editor is open. It is applied only when there are no comments.
            if (UserCommentsList.Count == 0)
            {
                splCommentListEmptyIcon.Margin = new Thickness(0, 0, 0, 20);
            }
            txtComment.IsReadOnly = false;
            txtComment.Focus();
            Keyboard.Focus(txtComment);
        }

        /// <summary>
        /// The pattern matches any UTF-16 surrogate. Any character outside the Basic Multilingual
        /// Plane, which includes most emoji and other supplementary characters, makes this return
        /// true, while emoji that fit in one UTF-16 unit don't match.
        /// </summary>
        public bool IsEmojiCharacter(string strToCheck)
        {
            System.Text.RegularExpressions.Regex rexEmoji = new System.Text.RegularExpressions.Regex(@"\p{Cs}");
            return rexEmoji.IsMatch(strToCheck);
        }

        /// <summary>
        /// Checks the comment before posting it. If the network check fails or the account needs an
        /// upgrade, it returns without doing anything. Surrogate characters and blank text each
        /// show their own fading error. Otherwise it locks the input and posts the comment on a new
        /// thread.
        /// </summary>
        private void btnComment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                { return; }
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                // The emoji check comes before the blank check, so text made only of emoji reports
                // emoji rather than empty input.
                if (IsEmojiCharacter(txtComment.Text))
                {
                    lblCommentErrorMsg.Visibility = Visibility.Visible;
                    string strErrHeading = strings.String_RemoveEmojisFromMessage;
                    lblCommentErrorMsg.Content = strErrHeading;
                    Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                    if (sbTemporaryConErrorStory != null)
                    {
                        sbTemporaryConErrorStory.Begin(lblCommentErrorMsg);
                    }
                    e.Handled = true;
                    return;
                }
                else if (String.IsNullOrWhiteSpace(txtComment.Text))
                {
                    // Clears whitespace-only input, so the box is truly empty when the prompt
                    // appears.
                    txtComment.Text = string.Empty;
                    lblCommentErrorMsg.Visibility = Visibility.Visible;
                    string strErrHeading = strings.String_EnterToComment;
                    lblCommentErrorMsg.Content = strErrHeading;
                    Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                    if (sbTemporaryConErrorStory != null)
                    {
                        sbTemporaryConErrorStory.Begin(lblCommentErrorMsg);
                    }
                }
                else
                {
                    // The box stays read-only and the overlay visible until PostComments or
                    // ParseCommentsResponse reset them.
                    txtComment.IsReadOnly = true;
                    lblCommentErrorMsg.Visibility = Visibility.Hidden;
                    brdPleaseWait.Visibility = Visibility.Visible;                    
                    // An empty trim array means trim whitespace, so "  hi \n" is posted as "hi".
                    string comment = (txtComment.Text.TrimStart(new char[] { })).TrimEnd(new char[] { });                    
                    // A dedicated thread keeps the synchronous web call off the UI thread. The
                    // trimmed text is captured before the thread starts.
                    var thread = new Thread(() => PostComments(comment));
                    thread.Start();
                    // A successful post inserts the returned comment at index 0, so starting at
                    // the top keeps it in view.
                    svCommentList.ScrollToTop();
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Execption @ btnComment_Click " + ex.Message);
            }            
        }

        /// <summary>
        /// Opens an empty editor. The blocking overlay covers the comment area until the editor is
        /// closed or saved.
        /// </summary>
        private void btnAddDescription_Click(object sender, RoutedEventArgs e)
        {
            // Clearing PreviousDescription makes txtDescription_TextChanged leave btnSave's style
            // alone while adding.
            PreviousDescription = string.Empty;
            brdBlockBelowDescriptionRegion.Visibility = Visibility.Visible;
            txtDescription.Text = string.Empty;
            brdDescription.Visibility = Visibility.Hidden;
            btnAddDescription.Visibility = Visibility.Hidden;
            btnCloseDescription.Visibility = Visibility.Visible;
            grdAddDescription.Visibility = Visibility.Visible;
            // Moves the empty-list icon below the editor. CloseDescription resets it.
            splCommentListEmptyIcon.Margin = new Thickness(0, 30, 0, 0);
            txtDescription.Focus();
            Keyboard.Focus(txtDescription);
        }

        /// <summary>
        /// Opens the editor filled with the current description, puts the caret at the end and
        /// starts btnSave in its disabled style. Any exception is ignored.
        /// </summary>
        private void btnEditDescription_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSave.Style = this.FindResource("DisableSaveButtonStyle") as Style;
                brdBlockBelowDescriptionRegion.Visibility = Visibility.Visible;
                // Tag holds the unflattened description with its line breaks, so it is preferred
                // over the one-line label text.
                if (lblDescription.Tag != null)
                {
                    txtDescription.Text = lblDescription.Tag.ToString().TrimStart(new char[] { }).TrimEnd(new char[] { });
                }
                else
                {
                    txtDescription.Text = lblDescription.Text.TrimStart(new char[] { }).TrimEnd(new char[] { });
                }
                brdDescription.Visibility = Visibility.Hidden;
                btnAddDescription.Visibility = Visibility.Hidden;
                btnEditDescription.Visibility = Visibility.Hidden;
                btnCloseDescription.Visibility = Visibility.Visible;
                grdAddDescription.Visibility = Visibility.Visible;
                splCommentListEmptyIcon.Margin = new Thickness(0, 30, 0, 0);
                txtDescription.CaretIndex = txtDescription.Text.Length;
                txtDescription.Focus();
                Keyboard.Focus(txtDescription);
                // Assigned last. The TextChanged raised while filling the box compares against the
                // value left over from before, and only later edits are compared against this
                // text.
                PreviousDescription = txtDescription.Text;
            }
            catch (Exception) { }
        }

        private void btnCloseDescription_Click(object sender, RoutedEventArgs e)
        {
            CloseDescription();
        }
                
        /// <summary>
        /// Saves a description. Surrogate characters and blank text show errors beside the
        /// description. Otherwise the trimmed text is posted on a new thread. Any exception is
        /// ignored.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                if (IsEmojiCharacter(txtDescription.Text))
                {
                    lblDescErrorMsg.Visibility = Visibility.Visible;
                    string strErrHeading = strings.String_RemoveEmojisTryagain;
                    // The message is shown over two lines, with the try-again text on its own
                    // line.
                    lblDescErrorMsg.Content = strErrHeading + " \n" + strings.String_TryAgain;
                    e.Handled = true;
                    Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                    if (sbTemporaryConErrorStory != null)
                    {
                        sbTemporaryConErrorStory.Begin(lblDescErrorMsg);
                    }
                    return;
                }
                else if (!String.IsNullOrWhiteSpace(txtDescription.Text))
                {                   
                        lblDescErrorMsg.Visibility = Visibility.Hidden;
                        // Trimmed of leading and trailing whitespace, just as a comment is.
                        string desc = (txtDescription.Text.TrimStart(new char[] { })).TrimEnd(new char[] { });
                        // Only the comment box is locked. PostDescription's callbacks unlock it
                        // when the request ends.
                        txtComment.IsReadOnly = true;
                        brdPleaseWait.Visibility = Visibility.Visible;                        
                        // The description is sent on its own thread so the UI stays responsive.
                        var thread = new Thread(() => PostDescription(desc));
                        thread.Start();                    
                }
                else
                {
                    // Whitespace-only input is cleared and the user is prompted to enter a
                    // description, with focus kept in the editor.
                    txtDescription.Text = string.Empty;
                    lblDescErrorMsg.Visibility = Visibility.Visible;
                    lblDescErrorMsg.Content = strings.String_AddDescription;                    
                    txtDescription.Focus();
                    Keyboard.Focus(txtDescription);

                    Storyboard sbTemporaryConErrorStory = this.TryFindResource("sbFadeErrorText") as Storyboard;
                    if (sbTemporaryConErrorStory != null)
                    {
                        sbTemporaryConErrorStory.Begin(lblDescErrorMsg);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cancel and the close button both call CloseDescription, so the editor is discarded the
        /// same way from either.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseDescription();
        }
                
        private void txtComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hides the comment error as soon as the user types. A label that is Collapsed stays
            // Collapsed.
            if (lblCommentErrorMsg.Visibility != Visibility.Collapsed)
            {
                lblCommentErrorMsg.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears any description error, then sets btnSave's style from whether the text still
        /// equals PreviousDescription. Only the style changes, and btnSave_Click doesn't compare
        /// against PreviousDescription.
        /// </summary>
        private void txtDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (lblDescErrorMsg.Visibility != Visibility.Collapsed)
            {
                lblDescErrorMsg.Visibility = Visibility.Hidden;
            }                
            // With no previous description, as in add mode or after a null from
            // AutoUpdateDescription, the style is left as it is.
            if (!String.IsNullOrWhiteSpace(PreviousDescription))
            {
                // This is an exact, case-sensitive comparison, so adding one trailing space
                // switches to the enabled style.
                if (PreviousDescription.Equals(txtDescription.Text))
                {
                    btnSave.Style = this.FindResource("DisableSaveButtonStyle") as Style;
                }
                else
                {
                    btnSave.Style = this.FindResource("SaveButtonStyle") as Style;
                }
            }
        }

        /// <summary>
        /// Asks the main UI to show no user control, which removes this view. Both arguments are
        /// ignored.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }
        private void splCommentList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Scrolls by the raw wheel delta. One notch away from the user is usually +120, which
            // moves the view up by 120 units.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            // Marking the event handled stops the ScrollViewer from also applying its own wheel
            // scrolling.
            e.Handled = true;
        }

        #region Add and Post Comments if press Enter button from Comment Text Region
        /// <summary>
        /// Submits the comment when Enter is pressed without Shift.
        /// </summary>
        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Shift+Enter isn't handled here, so the key passes on to the control.
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    e.Handled = true;
                    // Handled is set before the call so the Return key doesn't also reach the text
                    // box, and btnComment_Click receives a null event argument.
                    btnComment_Click(sender, null);
                }
            }
        }
        #endregion        
    }
}
