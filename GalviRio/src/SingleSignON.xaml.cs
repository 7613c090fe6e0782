/*
 * Runs a single sign-on login panel. The entered email is validated, then a worker thread encrypts
 * it with a server-supplied IV, asks for an SSO token, opens the identity-provider URL with that
 * token through the shell, and sends a second login request whose desc value decides between
 * finishing login, showing a banner, or moving to a verification screen. Failures come back as a
 * text string that the worker maps to localized messages, posted through the Dispatcher. A
 * suggestion list of stored usernames, loaded from a JSON file in UserControl_Loaded, reacts to
 * typing, arrow keys and Delete. The Remember Me state is kept in the INI file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Controls;
using GalviRio;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for SingleSignON.xaml
    /// </summary>
    public partial class SingleSignON : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Variables

        /// <summary>
        /// Key string passed with the IV from GetAESIV256 to CryptLib.encrypt in StartLogin. The
        /// encrypted username is what both web requests carry, never the plain address.
        /// </summary>
        string AESKey256 = "AES_256_KEY_PLACEHOLDER_32_CHARS";

        /// <summary>
        /// Guards Dispose(bool) so its body runs once. The body does nothing but set this flag.
        /// </summary>
        bool disposedValue;

        /// <summary>
        /// Holds the stored session IDs and usernames. UserControl_Loaded creates it when null,
        /// LoadUserLoggedDetails may replace it with the file's contents, and the Delete key writes
        /// it back to disk.
        /// </summary>
        public UserLoggedDetailsJson UserLoggedInJsonObject;
        /// <summary>
        /// Stays empty until UserControl_Loaded builds it. LoadUserLoggedDetails and the Delete-key
        /// save both rely on Loaded having run first.
        /// </summary>
        private string LoginSessionDetailsJsonFilePath = string.Empty;
        /// <summary>
        /// Every stored username. After LoadUserLoggedDetails it is the same List instance as
        /// UserLoggedInJsonObject.Usernames.UserNameList, so edits to one show in the other.
        /// </summary>
        private List<string> StoredUsernameCompleteList = new List<string>();
        /// <summary>
        /// Prefix matches for the current text, rebuilt by IntellisenseForEmailAddress. The list
        /// box's ItemsSource points to either this list or the complete list, depending on the path
        /// that last set it.
        /// </summary>
        private List<string> StoredUsernameSearchList = new List<string>();
        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree. This flag makes
        /// the setup in UserControl_Loaded run only the first time.
        /// </summary>
        private bool IsWindowLoaded = false;
        /// <summary>
        /// Read by Animation_Completed to choose between restarting the loading storyboard and
        /// detaching from it.
        /// </summary>
        private bool _isAnimating = false;
        /// <summary>
        /// Both storyboards are looked up again on each StartAnimations and stopped through these
        /// fields in StopAnimations.
        /// </summary>
        private Storyboard loadAnimation;
        private Storyboard moveLoadingAnimation;

        #endregion

        /// <summary>
        /// Both the finalizer and the public Dispose route through here. The disposing flag is not
        /// used, because nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer path. It passes false, the usual signal that managed objects must not be
        /// touched.
        /// </summary>
        ~SingleSignON()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run the finalizer on an object that has already been
            // disposed.
            GC.SuppressFinalize(this);
        }

        #region EmailAddressIntellisense

        /// <summary>
        /// XAML bindings subscribe here. DataContext is set to this control in the constructor, so
        /// EmailAddressIntellisenseVisibility changes reach the suggestion list.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copies the delegate to a local first, so a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Backing field. It starts Collapsed so the suggestion list is hidden until a key, click
        /// or text change opens it.
        /// </summary>
        System.Windows.Visibility emailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility EmailAddressIntellisenseVisibility
        {
            get { return emailAddressIntellisenseVisibility; }
            set
            {
                emailAddressIntellisenseVisibility = value;
                // The string must match the property name exactly, or the binding won't refresh
                // the list's visibility.
                OnPropertyChanged("EmailAddressIntellisenseVisibility");
            }
        }

        #endregion

        #region LoginUserControl

        /// <summary>
        /// The first list item picks the mode. "Message" or "2fa" loads the stored email and shows
        /// the second item as an error line. "Credentials" puts the second item into the email box.
        /// A null list, or any other first item, leaves the form at its defaults. Both modes read
        /// index 1, so callers pass at least two items.
        /// </summary>
        public SingleSignON(List<string> ParameterList)
        {

            // ProcessRenderMode is static, so switching to software rendering here affects every
            // WPF window in the process, not only this control.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // Makes this control the binding source, so XAML can bind to
            // EmailAddressIntellisenseVisibility and receive its PropertyChanged events.
            DataContext = this;
            if (ParameterList != null)
            {
                string Param1 = ParameterList[0];

                if (Param1 == "Message" || Param1 == "2fa")
                {
                    // Fills the email box from the INI first, so the message at index 1 shows next
                    // to the remembered address.
                    loadSSOEmail();
                    txtSSOILoginError.Text = ParameterList[1];
                    txtSSOILoginError.Visibility = System.Windows.Visibility.Visible;
                }
                else if (Param1 == "Credentials")
                {
                    // Setting Text raises TextChanged, which runs IntellisenseForEmailAddress. The
                    // list is collapsed again a few lines below.
                    txtSSOEmailAddress.Text = ParameterList[1];
                    // An empty or "1" value checks the box. Anything else leaves it as the XAML
                    // sets it.
                    string RememberMe = ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings");

                    if (string.IsNullOrWhiteSpace(RememberMe) || RememberMe == "1")//If not initialized then by default RememberMe is checked in installl, else act based on the RememberMe value.
                    {
                        chkSSORememberMe.IsChecked = true;
                    }
                    // Keeps the suggestion popup closed after the programmatic fill, so it doesn't
                    // cover the prefilled address.
                    EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;


                }


            }
        }

        //Validate the username and password to be not blank and valid errors on invalid
        private bool ValidateCredentials()
        {
            // Returns true only when the trimmed text is non-empty and matches the email pattern.
            // On failure it hides suggestions, shows the matching localized error and puts focus
            // back in the box.
            bool bValidated = false;
            if (string.IsNullOrEmpty(txtSSOEmailAddress.Text.Trim()))
            {
                EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                txtSSOILoginError.Visibility = System.Windows.Visibility.Visible;
                txtSSOILoginError.Text = GalviRio.Properties.strings.UsernameEmailBlank;
                txtSSOEmailAddress.Focus();
            }
            else if (!Regex.IsMatch(txtSSOEmailAddress.Text.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                                                       RegexOptions.IgnoreCase))
            {
                EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                txtSSOILoginError.Visibility = System.Windows.Visibility.Visible;
                txtSSOILoginError.Text = GalviRio.Properties.strings.String_EnterValidEmail;
                txtSSOEmailAddress.Focus();
            }
            else
            {
                bValidated = true;
            }
            return bValidated;
        }
        /// <summary>
        /// Also called from the constructor's "Message"/"2fa" path. It reads the same RememberMe
        /// key, with the same empty-or-"1" rule, as the constructor and UserControl_Loaded.
        /// </summary>
        public void loadSSOEmail()
        {
            string RememberMe = ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings");

            // Check RemeberMe is checked or not
            if (string.IsNullOrWhiteSpace(RememberMe) || RememberMe == "1")
            {
                chkSSORememberMe.IsChecked = true;
                // The remembered address comes from the Username key in the DesktopIconClick
                // section. It is the same key whose value later names the INI section for
                // IsSSOuser.
                txtSSOEmailAddress.Text = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(txtSSOEmailAddress.Text.ToString()))
                {
                    EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                    // With an address filled in there is nothing to focus or suggest, so it
                    // returns early.
                    return;
                }
                else
                {
                    txtSSOEmailAddress.Focus();
                }
            }
            else
            {
                // With Remember Me off, the box is not filled. Focus is set three ways, covering
                // element, keyboard and logical focus within the focus scope.
                chkSSORememberMe.IsChecked = false;
                txtSSOEmailAddress.Focus();

                Keyboard.Focus(txtSSOEmailAddress);
                FocusManager.SetFocusedElement(this, txtSSOEmailAddress);
            }
        }

        /// <summary>
        /// Also called with null arguments when Enter is pressed in the email box; neither
        /// parameter is read.
        /// </summary>
        private void btnSSOLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check internet availability
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                Log.WriteLogFile("SSO Login Button Clicked");
                RemotePCMainUI.GetInstance.RemoveTrustedBanner();
                // Animations start before validation and disable the button and email panel. Every
                // exit after this point must call StopAnimations to re-enable them, as the
                // validation branch does.
                StartAnimations();

                //Change cursor to wait while login is in progress.
                Mouse.OverrideCursor = Cursors.Wait;
                brdConnectingPanel.Visibility = Visibility.Visible;
                txtSSOILoginError.Visibility = Visibility.Collapsed;
                txtSSOILoginError.Text = string.Empty;
                // Validation runs after the error text is cleared, so only the new error shows.
                if (!ValidateCredentials())
                {
                    brdConnectingPanel.Visibility = Visibility.Collapsed;
                    StopAnimations();
                    return;
                }

                string emailId = txtSSOEmailAddress.Text.Trim();
                // The login runs on a worker thread stored in the shared LoginThread slot.
                // ConnectionClose_MouseLeftButtonDown aborts that same slot. The trimmed email is
                // the thread's only argument.
                ThreadFunctions.CreateParameterThread(StartSSOLoginThread, ref RemotePCMainUI.GetInstance.objListOfThreads.LoginThread, emailId);
                // Runs right after the thread starts, while the login continues in the background.
                // StopAnimations later clears Mouse.OverrideCursor.
                RemotePCMainUI.GetInstance.ClearCursor();
            }
            catch (Exception ex)
            {
                brdConnectingPanel.Visibility = Visibility.Collapsed;
                Log.WriteLogFile("Exception @ SSOLogin Button Click " + ex.ToString());
            }

        }

        /// <summary>
        /// Runs on the worker thread, so every control change is posted with
        /// Dispatcher.BeginInvoke. On failure, sLoginResult is matched by substring against an
        /// English literal and its localized resource, and the first matching branch wins. For
        /// example, a result containing both "Invalid access" and "Invalid username" gets the
        /// connection message, because that branch is tested first.
        /// </summary>
        private void StartSSOLoginThread(object sEmailId)
        {
            try
            {
                string sLoginResult = string.Empty;
                // StartLogin writes its outcome text into sLoginResult, which drives the message
                // chosen below and the final log line.
                var res = this.StartLogin(sEmailId.ToString(), ref sLoginResult);
                if (!res)
                {
                    if (sLoginResult.Contains(GalviRio.Properties.strings.String_RN_couldNotResolved) || sLoginResult.Contains(GalviRio.Properties.strings.String_ConnectionWasClosed) ||
                        sLoginResult.Contains(GalviRio.Properties.strings.String_InvalidAccess) || sLoginResult.Contains("The remote name could not be resolved") || sLoginResult.Contains("The underlying connection was closed") || sLoginResult.Contains("Invalid access"))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = String.Format(GalviRio.Properties.strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                        }));
                    }
                    else if (sLoginResult.Contains("The operation has timed out") || sLoginResult.Contains(GalviRio.Properties.strings.String_OperationTimedOut))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = GalviRio.Properties.strings.String_SSOExpired;
                        }));
                    }
                    else if (sLoginResult.Contains("DISPLAY_TRUSTED_DEVICE_INFO") || sLoginResult.Contains(GalviRio.Properties.strings.String_DisplayTrustedDeviceInfo))
                    {
                        RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.TrustedBanner);
                        Log.WriteLogFile("Displaying trusted lower banner @ SSSOLT");
                    }
                    else if (sLoginResult.ToString().ToLower().Contains(GalviRio.Properties.strings.String_ip_blocked))
                    {
                        string ip = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                        string ipmessage = GalviRio.Properties.strings.String_AccessDeniedIP;
                        string contact = GalviRio.Properties.strings.String_ContactAdmin;
                        // The message joins the localized access-denied text, the IP value from
                        // the INI General Settings section, and the contact-admin text, separated
                        // by single spaces.
                        string ErrorMesageIP = ipmessage + " " + ip.ToString() + " " + contact;
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = ErrorMesageIP;
                            txtSSOEmailAddress.Focus();
                        }));
                    }
                    else if (sLoginResult.Contains("NON_SSO_USER") || sLoginResult.Contains(GalviRio.Properties.strings.String_NON_SSO_USER))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = GalviRio.Properties.strings.String_NotSSOEnabled;
                            txtSSOEmailAddress.Focus();
                        }));
                        Log.WriteLogFile("Your account is not Single Sign-On enabled. Sign in to non-SSO account or contact admin to enable Single Sign-On.");
                    }
                    else if (sLoginResult.Contains("Invalid username") || sLoginResult.Contains(GalviRio.Properties.strings.Strings_InvalidUsername))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = GalviRio.Properties.strings.String_InvalidEmailAddress;
                            txtSSOEmailAddress.Focus();
                        }));
                        Log.WriteLogFile("^^^^^^Invalid username");
                    }
                    else if (sLoginResult.Contains("SSO Error: No such Active Token Found") || sLoginResult.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = GalviRio.Properties.strings.String_InvalidEmailAddress;
                            txtSSOEmailAddress.Focus();
                        }));
                        Log.WriteLogFile("SSO Error: No such Active Token Found");
                    }
                    else if (sLoginResult.Contains("2FA Pref Enabled") || sLoginResult.ToLower().Contains(GalviRio.Properties.strings.String_2faPrefEnabled))
                    {
                        // Opens the verification window modally on the UI thread, owned by the
                        // current parent window only when that window exists and is visible.
                        // Exceptions thrown inside the posted delegate are caught there, because
                        // they occur outside this thread's try block.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            try
                            {
                                TwoFactorVerificationWindow Tf = new TwoFactorVerificationWindow();
                                System.Windows.Window CurrentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                                if (CurrentWindow != null && CurrentWindow.IsVisible)
                                {
                                    Tf.Owner = CurrentWindow;
                                }
                                Tf.ShowDialogExtention();
                                Tf = null;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ Open 2FA Pref window : [" + ex.ToString() + "]");
                            }
                        }));
                        Log.WriteLogFile("SSO : 2FA Pref Enabled");
                    }
                    else if (sLoginResult.Contains("Cancelled user") || sLoginResult.Contains(GalviRio.Properties.strings.String_canceled_user) || sLoginResult.Contains(GalviRio.Properties.strings.String_ErrorCancelledUser))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = GalviRio.Properties.strings.String_AccountCancelled;
                            txtSSOEmailAddress.Focus();
                        }));
                    }
                    else
                    {
                        // Any unmatched failure shows the result string itself, whether it came
                        // from the response body or the HTTP error text.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            txtSSOILoginError.Visibility = Visibility.Visible;
                            txtSSOILoginError.Text = sLoginResult;
                            txtSSOEmailAddress.Focus();
                        }));
                    }
                    // Runs only on the failure path. On success the cursor is released by
                    // StopAnimations, and login completion was already started inside StartLogin.
                    RemotePCMainUI.GetInstance.ClearCursor();
                }

                // Runs on both success and failure, so the connecting panel always closes once
                // StartLogin returns.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    brdConnectingPanel.Visibility = Visibility.Collapsed;
                }));
                // StopAnimations uses Dispatcher.Invoke, so this worker waits until the button and
                // email panel are enabled again.
                StopAnimations();

                // This will fix issues where error messages is displayed on SSO unassigned logged in Host when logging out RemotePC and then logging back again
                if (res && RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    // Called only when StartLogin returned true and the main UI reports a regular
                    // host.
                    RemotePCMainUI.GetInstance.HostLoginSuccess(false);
                }
                // Logs the final outcome text for both success and failure.
                Log.WriteLogFile("********SSO Login Result :[" + sLoginResult + "]");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("********SSO Login Ex :[" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Removes the trusted banner before switching to the regular login control, passing no
        /// parameters.
        /// </summary>
        private void btnSwitchToNonSSOAccount_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.RemoveTrustedBanner();
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }

        /// <summary>
        /// Must run on the UI thread, because it reads resources and changes controls. It is called
        /// from btnSSOLogin_Click before the worker thread starts.
        /// </summary>
        private void StartAnimations()
        {

            _isAnimating = true;

            loadAnimation = FindResource("LoadAnimation") as Storyboard;
            // Storyboards are fetched again on each start. StopAnimations and Animation_Completed
            // use whatever these fields hold.
            moveLoadingAnimation = FindResource("MovingLoadAnimation") as Storyboard;

            //Looping the animation
            loadAnimation.Completed += Animation_Completed;

            LoginText.Visibility = Visibility.Collapsed;
            LoginAnimationGrid.Visibility = Visibility.Visible;

            // The button and email panel stay disabled until StopAnimations, which blocks a second
            // login while one is running.
            btnSSOLogin.IsEnabled = false;
            spEmailPanel.IsEnabled = false;

            // Begin with isControllable true is what lets Stop in StopAnimations halt these
            // storyboards.
            moveLoadingAnimation.Begin(this, true);
            loadAnimation.Begin(this, true);
        }
        //Stopping animations
        private void StopAnimations()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Cleared before stopping, so that if Animation_Completed runs it detaches instead
                // of restarting the loop.
                _isAnimating = false;

                moveLoadingAnimation.Stop();
                loadAnimation.Stop();
                //Remove the looping event....
                loadAnimation.Completed -= Animation_Completed;

                // Undoes the disabling done in StartAnimations, so the user can edit the address
                // and try again.
                btnSSOLogin.IsEnabled = true;
                spEmailPanel.IsEnabled = true;

                LoginText.Visibility = Visibility.Visible;
                LoginAnimationGrid.Visibility = Visibility.Collapsed;

                //Change mouse symbol
                Mouse.OverrideCursor = null;

            });
        }

        //Starts SSO Login : Checks username and redirect to Browser/Activation/Handle error from Login page
        public bool StartLogin(string username, ref string sLoginResult)
        {
            bool loginresult = false;
            // The device ID from the General Settings section is used twice: to fetch the IV and
            // as the id field of both requests.
            string ID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

            //Get IV
            string strIV = new WEBAPI(30000).GetAESIV256(ID);
            CryptLib myengine = new CryptLib();
            var encrypted_username = myengine.encrypt(username, AESKey256, strIV);
            // The encrypted username comes first, with no key name, followed by id, os=1,
            // device_name and the product-code suffix. For a machine named PC01 that reads
            // "<enc>&id=<ID>&os=1&device_name=PC01" followed by the suffix. Every piece is
            // URL-encoded separately.
            string logindata = HttpUtility.UrlEncode(encrypted_username) +
                                          "&" + HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(ID)
                                          + "&" + HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1")  + "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName)
                                          + SetupProductTypeMapping.GetInstance.AppendProductCode();
            string LoginURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetSSOToken);

            bool iszerotrustemail = false;
            string sResult = string.Empty;
            string strHttpErrResult = string.Empty;
            using (WEBAPI objWEBAPI = new WEBAPI(30000))
            {
                // The boolean result of the GET decides the branch after this using block. sResult
                // holds the body and strHttpErrResult the HTTP error text, which the checks below
                // inspect in a fixed order.
                iszerotrustemail = objWEBAPI.ExecuteGetUrl(LoginURL, logindata, ref sResult, ref strHttpErrResult, RemotePCMainUI.SubscribeBy.GetSSOToken);
               
                if (sResult.Contains("DISPLAY_TRUSTED_DEVICE_INFO")  || sResult.Contains(GalviRio.Properties.strings.String_DisplayTrustedDeviceInfo))
                {
                    // Returns the localized trusted-device string rather than the raw body, so the
                    // caller's trusted-device branch is sure to match.
                    sLoginResult = GalviRio.Properties.strings.String_DisplayTrustedDeviceInfo;
                    return loginresult;
                }
                else if (sResult.Contains("2FA Pref Enabled") || sResult.ToLower().Contains(GalviRio.Properties.strings.String_2faPrefEnabled) )
                {
                    sLoginResult = GalviRio.Properties.strings.String_2faPrefEnabled;
                    return loginresult;
                }
                else if (string.IsNullOrWhiteSpace(sResult))
                {
                    if (string.IsNullOrEmpty(strHttpErrResult))
                    {
                        sLoginResult = sResult;
                    }
                    else if (strHttpErrResult.Contains("Parent account free trail expired") || strHttpErrResult.Contains(GalviRio.Properties.strings.String_ParentAccountFTExpiredAPIcheck))
                    {
                        sLoginResult = GalviRio.Properties.strings.String_ParentAccountFTExpired;
                    }
                    else
                    {
                        sLoginResult = strHttpErrResult;
                    }
                    return loginresult;
                }
                else if ((sResult.ToString().ToLower().Contains("ip blocked") || sResult.ToString().ToLower().Contains(GalviRio.Properties.strings.String_ip_blocked)))
                {

                    if (string.IsNullOrEmpty(strHttpErrResult))
                    {
                        sLoginResult = sResult;
                    }
                    else
                    {
                        sLoginResult = strHttpErrResult;
                    }
                    return loginresult;
                }
                else if (strHttpErrResult.Contains("NON_SSO_USER") || strHttpErrResult.Contains(GalviRio.Properties.strings.String_NON_SSO_USER) )
                {
                    if (string.IsNullOrEmpty(strHttpErrResult))
                    {
                        sLoginResult = sResult;
                    }
                    else
                    {
                        sLoginResult = strHttpErrResult;
                    }
                    return loginresult;
                }
                else if (strHttpErrResult.Contains("Invalid username") || strHttpErrResult.Contains(GalviRio.Properties.strings.Strings_InvalidUsername))
                {
                    if (string.IsNullOrEmpty(strHttpErrResult))
                    {
                        sLoginResult = sResult;
                    }
                    else
                    {
                        sLoginResult = strHttpErrResult;
                    }
                    return loginresult;
                }
            }
            // Reached only when none of the early returns fired.
            if (iszerotrustemail)
            {
                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    // The token response must have status "ok" in any casing, code 200 and a
                    // non-blank ssoToken. Otherwise the method returns false without sending the
                    // second request.
                    SSOTokenClass loginAPIResult = JsonConvert.DeserializeObject<SSOTokenClass>(sResult);

                    if (loginAPIResult.status.ToLower() == "ok" && loginAPIResult.code == 200 && !string.IsNullOrWhiteSpace(loginAPIResult.message.ssoToken))
                    {

                        // Appends the token to the identity-provider URL and hands it to
                        // Process.Start. On .NET Framework this goes through the shell, so the
                        // system's default handler (normally the browser) opens it, and the user
                        // completes sign-in there.
                        System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SSOIDP) + loginAPIResult.message.ssoToken);

                        //call URL
                        LoginURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SSOLogin) + loginAPIResult.message.ssoToken;

                        //convert to http url data
                        logindata = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(encrypted_username)
                                        + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode("0")
                                        + "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode("")
                                         + "&" + HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(ID)
                                + "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName)
                                        + "&" + HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1")
                                        + SetupProductTypeMapping.GetInstance.AppendProductCode();



                        bool result = false;
                        string strResult = string.Empty;
                        string strHttpError = string.Empty;

                        // The separate, larger WEBAPI argument applies only to this request, which
                        // runs while the user is signing in through the browser.
                        using (WEBAPI objWEBAPI = new WEBAPI(120000))
                        {
                            result = objWEBAPI.ExecutePostURL(LoginURL, logindata, ref strResult, ref strHttpError, false, RemotePCMainUI.SubscribeBy.SSOLogin);
                        }
                        if (result)
                        {
                            LoginAPIResultClass loginAPIResult1 = null;
                            // The outer response's message field is itself a JSON string and is
                            // deserialized again below. The outer status must equal "OK" exactly
                            // and code must be 200.
                            loginAPIResult1 = JsonConvert.DeserializeObject<LoginAPIResultClass>(strResult);
                            if (loginAPIResult1 != null && loginAPIResult1.status == "OK" && loginAPIResult1.code == 200)
                            {
                                string strData = loginAPIResult1.message;
                                LoginAPIMessageClass loginAPIMessage = null;
                                loginAPIMessage = JsonConvert.DeserializeObject<LoginAPIMessageClass>(strData);
                                // Only "success" or "Success" with error 0 counts as a completed
                                // login. Other desc values are compared in lowercase in the
                                // branches below.
                                if (loginAPIMessage != null && ((loginAPIMessage.desc == "success" || loginAPIMessage.desc == "Success") && loginAPIMessage.error == 0))
                                {

                                    sLoginResult = loginAPIMessage.desc;
                                    loginresult = true;

                                    // When the main UI's ObjUt.User flag is set, the username
                                    // returned by the server is checked against the previous user
                                    // before the login result is written to the INI.
                                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                                    {
                                        RemotePCMainUI.GetInstance.ValidateCurrentUserSameAsPrevious(loginAPIMessage.username);
                                    }
                                    RemotePCMainUI.GetInstance.UpdateLoginResultToINI(loginAPIMessage);

                                    // Login completion runs on yet another thread, stored in
                                    // LoginSucessThread and given false. This method returns true
                                    // right away, without waiting for it.
                                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.LoginSuccess, ref RemotePCMainUI.GetInstance.objListOfThreads.LoginSucessThread, false);
                                    RemotePCMainUI.GetInstance.ClearCursor();

                                    // The section argument is the value of Username in
                                    // DesktopIconClick, so the IsSSOuser flag is stored under a
                                    // section named after the stored username.
                                    ConfigurationIniFile.GetInstance.Write("IsSSOuser", "true", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                                    Log.WriteLogFile("SSO Login Succeded");
                                }
                                else if (loginAPIMessage.desc.ToLower() == "display_trusted_device_info")
                                {
                                    RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.TrustedBanner);
                                    Log.WriteLogFile("Displaying trusted lower banner @ SSL");
                                }
                                else if (loginAPIMessage.desc.ToLower() == "2fa pref enabled")
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        TwoFactorVerificationWindow Tf = new TwoFactorVerificationWindow();
                                        System.Windows.Window CurrentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                                        if (CurrentWindow != null && CurrentWindow.IsVisible)
                                        {
                                            Tf.Owner = CurrentWindow;
                                        }
                                        Tf.ShowDialogExtention();
                                        Tf = null;
                                    }));
                                }
                                else if (loginAPIMessage.desc.ToLower() == "2fa email enabled")
                                {
                                    // The two-step screen gets seven items: the plain username
                                    // (not the encrypted one), app_password, desc, the masked
                                    // email and phone, then "true" and "0". The SMS branch builds
                                    // the same list.
                                    List<string> ParamsList = new List<string> { username, loginAPIMessage.app_password, loginAPIMessage.desc, loginAPIMessage.maskEmail, loginAPIMessage.maskPhoneNum, "true", "0" };
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.TwoStepVerification, ParamsList, true);
                                    }));
                                }
                                else if (loginAPIMessage.desc.ToLower() == "2fa sms enabled")
                                {
                                    List<string> ParamsList = new List<string> { username, loginAPIMessage.app_password, loginAPIMessage.desc, loginAPIMessage.maskEmail, loginAPIMessage.maskPhoneNum, "true", "0" };
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.TwoStepVerification, ParamsList, true);
                                    }));
                                }
                                else if (loginAPIMessage.desc.ToLower() == "2fa google authenticator")
                                {
                                    // The authenticator screen gets a four-item list: username,
                                    // app_password, "true", "0". The lower banner is also hidden.
                                    List<string> ParamsList = new List<string> { username, loginAPIMessage.app_password, "true", "0" };
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.TwoStepVerificationViaGoogle, ParamsList, true);
                                        RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.NoBanner);
                                    }));
                                }
                                else
                                {
                                    Log.WriteLogFile("SSO final result is negative.");
                                    // HTTP error text, when present, wins over the response body
                                    // as the failure text.
                                    if (string.IsNullOrEmpty(strHttpError))
                                    {
                                        sLoginResult = strResult;
                                    }
                                    else
                                    {
                                        sLoginResult = strHttpError;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("SSO final result is negative.");
                            if (string.IsNullOrEmpty(strHttpError))
                            {
                                sLoginResult = strResult;
                            }
                            else
                            {
                                sLoginResult = strHttpError;
                            }
                        }

                        // Runs after the second request whatever its outcome, as long as a token
                        // was received.
                        RemotePCMainUI.GetInstance.BringMainUIFrontAfterLogin();
                    }
                }
                else
                {
                    Log.WriteLogFile("SSO access token result is negative.");
                    if (string.IsNullOrEmpty(strHttpErrResult))
                    {
                        sLoginResult = sResult;
                    }
                    else
                    {
                        sLoginResult = strHttpErrResult;
                    }
                }
            }
            else
            {
                // The token GET returned false and no early-return check matched. The error text
                // is reported when present, otherwise the body.
                Log.WriteLogFile("SSO Login failed.");
                if (string.IsNullOrEmpty(strHttpErrResult))
                {
                    sLoginResult = sResult;
                }
                else
                {
                    sLoginResult = strHttpErrResult;
                }
            }
            return loginresult;
        }

        /// <summary>
        /// Expects UserControl_Loaded to have set LoginSessionDetailsJsonFilePath and created
        /// UserLoggedInJsonObject. With an empty path File.Exists is false, so neither file branch
        /// runs. Any exception is logged, and the username list keeps whatever state it reached.
        /// </summary>
        private void LoadUserLoggedDetails()
        {
            try
            {
                string XMLFilePath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "StoredValues.xml";
                // One-time migration. When only the older StoredValues.xml exists, its session IDs
                // and usernames are copied into the current object and written as JSON. Later runs
                // find the JSON file and take the branch below.
                if (!File.Exists(LoginSessionDetailsJsonFilePath) && File.Exists(XMLFilePath))
                {
                    //First time after client upgrade gets executed whereas this code gets executed for prevous upgraded clients also during client upgrde StoredValues file is rename to StoredValues.Old hence don't have worry about exception being thrown.
                    Data Objdatastore = ExtensionClass.ParseXML<Data>(File.ReadAllText(XMLFilePath));
                    UserLoggedInJsonObject.SessionIDs.SessionIDList = Objdatastore.SessionIDs.ToList();
                    UserLoggedInJsonObject.Usernames.UserNameList = Objdatastore.Usernames.ToList();
                    ExtensionClass.Serialize(LoginSessionDetailsJsonFilePath, UserLoggedInJsonObject);
                }
                else if (File.Exists(LoginSessionDetailsJsonFilePath))
                {
                    // Replaces the object created in Loaded with the file's contents.
                    UserLoggedInJsonObject = ExtensionClass.DeSerialize<UserLoggedDetailsJson>(LoginSessionDetailsJsonFilePath);
                }
                StoredUsernameCompleteList.Clear();
                if (UserLoggedInJsonObject != null)
                {
                    // Shares the reference instead of copying it. Removals and additions through
                    // either name affect the list that is later serialized.
                    StoredUsernameCompleteList = UserLoggedInJsonObject.Usernames.UserNameList;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ex.ToString());
            }
        }

        /// <summary>
        /// Every edit, typed or programmatic, rebuilds the suggestions. Any visible login error is
        /// hidden, since it referred to the old text.
        /// </summary>
        private void txtSSOEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            IntellisenseForEmailAddress();
            if (txtSSOILoginError.Visibility == Visibility.Visible)
            {
                //Hide login error when user tries to edit username or password one of them.
                txtSSOILoginError.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// PreviewKeyDown tunnels, so these keys are seen before the TextBox handles them. Only the
        /// final Enter branch sets Handled; other keys still reach the TextBox as usual.
        /// </summary>
        private void txtSSOEmailAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;

                }
                // Acts only when the list is visible and has a selection. The entry is removed
                // from the complete list, from the search list at the same index and from the
                // stored object, then the file is rewritten. Delete always returns, so it never
                // reaches the Enter-to-login check.
                if (e.Key == Key.Delete)
                {
                    if (lstEmailAddressIntellisense.HasItems && (EmailAddressIntellisenseVisibility == System.Windows.Visibility.Visible) && lstEmailAddressIntellisense.SelectedIndex != -1)
                    {
                        StoredUsernameCompleteList.Remove(lstEmailAddressIntellisense.SelectedItem.ToString());
                        StoredUsernameSearchList.RemoveAt(lstEmailAddressIntellisense.SelectedIndex);
                        UserLoggedInJsonObject.Usernames.UserNameList.Remove(lstEmailAddressIntellisense.SelectedItem.ToString());
                        lstEmailAddressIntellisense.Items.Refresh();
                        ExtensionClass.Serialize(LoginSessionDetailsJsonFilePath, UserLoggedInJsonObject);
                    }
                    return;
                }
                else if (e.Key == Key.Return)
                {
                    if (lstEmailAddressIntellisense.HasItems && lstEmailAddressIntellisense.SelectedValue != null)
                    {
                        txtSSOEmailAddress.Text = lstEmailAddressIntellisense.SelectedValue.ToString();
                        EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (lstEmailAddressIntellisense.SelectedItem == null)
                    {
                        if (StoredUsernameSearchList.Count > 0)
                        {
                            EmailAddressIntellisenseVisibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (lstEmailAddressIntellisense.SelectedIndex == 0)
                        {
                            lstEmailAddressIntellisense.SelectedIndex = 0;
                        }
                        else
                            lstEmailAddressIntellisense.SelectedIndex = lstEmailAddressIntellisense.SelectedIndex - 1;
                    }

                    // The container can be null when the item hasn't been generated yet, hence the
                    // check before BringIntoView.
                    ListBoxItem item = (ListBoxItem)lstEmailAddressIntellisense.ItemContainerGenerator.ContainerFromItem(lstEmailAddressIntellisense.SelectedItem);
                    if (item != null)
                        item.BringIntoView();
                }
                else if (e.Key == Key.Down)
                {
                    // With no selection, Down selects the first item and shows the list. Otherwise
                    // it moves down, stopping at the search list's last index. With 3 matches and
                    // index 2 selected, it stays at 2.
                    if (lstEmailAddressIntellisense.SelectedItem == null)
                    {
                        lstEmailAddressIntellisense.SelectedIndex = 0;
                        if (StoredUsernameSearchList.Count > 0)
                        {
                            EmailAddressIntellisenseVisibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (lstEmailAddressIntellisense.SelectedIndex == (StoredUsernameSearchList.Count - 1))
                        {
                            lstEmailAddressIntellisense.SelectedIndex = (StoredUsernameSearchList.Count - 1);
                        }
                        else
                            lstEmailAddressIntellisense.SelectedIndex = lstEmailAddressIntellisense.SelectedIndex + 1;
                    }
                    ListBoxItem item = (ListBoxItem)lstEmailAddressIntellisense.ItemContainerGenerator.ContainerFromItem(lstEmailAddressIntellisense.SelectedItem);
                    if (item != null)
                        item.BringIntoView();
                }

                // With the box empty, the suggestion source is reset to the complete list.
                if (string.IsNullOrEmpty(txtSSOEmailAddress.Text.Trim()))
                {
                    IntellisenseForEmailAddress();
                }

                // Enter starts a login only when no suggestion list is showing. Handled is set so
                // the TextBox does not also process the key.
                if ((EmailAddressIntellisenseVisibility == System.Windows.Visibility.Collapsed) && (e.Key == Key.Return) && (e.Key == Key.Return))
                {
                    e.Handled = true;
                    btnSSOLogin_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ex.ToString());
            }
        }

        /// <summary>
        /// Hides the suggestions whenever the email box loses focus.
        /// </summary>
        private void txtSSOEmailAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Clicking an empty box toggles the full suggestion list, the same as the drop-down
        /// button, then returns focus to the box.
        /// </summary>
        private void txtSSOEmailAddress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtSSOEmailAddress.Text))
            {
                SSOEmailAddressDropDown_Click(sender, e);
                this.txtSSOEmailAddress.Focus();
            }
        }
        /// <summary>
        /// Handled stops the TextBox's default double-click word selection, so the whole address is
        /// selected instead.
        /// </summary>
        private void txtSSOEmailAddress_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtSSOEmailAddress.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the newly selected suggestion scrolled into view, including selections made with
        /// the arrow keys.
        /// </summary>
        private void EmailAddressIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (lstEmailAddressIntellisense.SelectedItem != null)
                {
                    ListBoxItem item = (ListBoxItem)lstEmailAddressIntellisense.ItemContainerGenerator.ContainerFromItem(lstEmailAddressIntellisense.SelectedItem);
                    if (item != null)
                        item.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the list's selected item into the box and closes the list. When nothing is
        /// selected yet, the click changes nothing here.
        /// </summary>
        private void EmailAddressIntellisense_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (lstEmailAddressIntellisense.SelectedItem != null)
                {
                    txtSSOEmailAddress.Text = lstEmailAddressIntellisense.SelectedItem.ToString();
                    EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ex.ToString());
            }
        }

        /// <summary>
        /// Toggles the list. When opening with text present, it copies every stored username into
        /// the search list, unfiltered, and binds that. With an empty box it binds the complete
        /// list directly. The list is shown only when the bound source has entries.
        /// </summary>
        private void SSOEmailAddressDropDown_Click(object sender, RoutedEventArgs e)
        {
            if (EmailAddressIntellisenseVisibility == System.Windows.Visibility.Visible)
            {
                EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                StoredUsernameSearchList.Clear();

                if (!string.IsNullOrEmpty(txtSSOEmailAddress.Text.Trim()))
                {
                    foreach (String Username in StoredUsernameCompleteList)
                    {
                        StoredUsernameSearchList.Add(Username);
                    }
                    lstEmailAddressIntellisense.ItemsSource = StoredUsernameSearchList;
                }
                else
                {
                    lstEmailAddressIntellisense.ItemsSource = StoredUsernameCompleteList;
                }

                lstEmailAddressIntellisense.Items.Refresh();

                if ((lstEmailAddressIntellisense.ItemsSource as List<string>).Count > 0)
                {
                    EmailAddressIntellisenseVisibility = System.Windows.Visibility.Visible;
                }
            }
            // Marks the routed event handled, including the mouse event passed in from
            // txtSSOEmailAddress_MouseLeftButtonDown, so it does not bubble further.
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the suggestions from the box's current text. Any exception is logged and the
        /// list keeps its last state.
        /// </summary>
        private void IntellisenseForEmailAddress()
        {
            try
            {
                StoredUsernameSearchList.Clear();
                // Refreshes right after clearing, so a list already bound to the search list
                // doesn't show stale entries.
                lstEmailAddressIntellisense.Items.Refresh();

                // For an empty box the source is reset to the complete list and the first item
                // preselected (when the list was hidden), but the list always ends collapsed. The
                // drop-down or arrow keys are what open it.
                if (string.IsNullOrWhiteSpace(txtSSOEmailAddress.Text))
                {
                    if (StoredUsernameCompleteList.Count < 1)
                    {
                        EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        lstEmailAddressIntellisense.ItemsSource = StoredUsernameCompleteList;
                        if (EmailAddressIntellisenseVisibility != System.Windows.Visibility.Visible)
                        {
                            lstEmailAddressIntellisense.SelectedIndex = 0;
                        }
                        lstEmailAddressIntellisense.Items.Refresh();
                        EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // Case-sensitive prefix match. With stored names starting "ab" and "ac",
                    // typing "a" lists both, "ab" lists one, and "A" lists none.
                    foreach (String Username in StoredUsernameCompleteList)
                    {
                        if (Username.StartsWith(txtSSOEmailAddress.Text.Trim()))
                        {
                            StoredUsernameSearchList.Add(Username);
                        }
                    }
                    if (StoredUsernameSearchList.Count < 1)
                    {
                        EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        lstEmailAddressIntellisense.ItemsSource = StoredUsernameSearchList;
                        lstEmailAddressIntellisense.Items.Refresh();
                        EmailAddressIntellisenseVisibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(ex.ToString());
            }
        }

        /// <summary>
        /// Setup order matters: the JSON path and object must exist before LoadUserLoggedDetails
        /// runs. Setting Text here raises TextChanged while the complete list is still empty, so no
        /// suggestions appear from that fill.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsWindowLoaded)
            {
                return;
            }

            Keyboard.Focus(txtSSOEmailAddress);

            string RememberMe = ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings");

            // Check RemeberMe is checked or not
            if (RememberMe == "1")
            {
                txtSSOEmailAddress.Text = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                txtSSOEmailAddress.Focus();
            }
            else
            {
                txtSSOEmailAddress.Focus();
            }
            LoginSessionDetailsJsonFilePath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "LoginSessionDetails.Json";
            if (UserLoggedInJsonObject == null)
            {
                UserLoggedInJsonObject = new UserLoggedDetailsJson();
            }
            LoadUserLoggedDetails();

            // If this changes the box's state, its Checked or Unchecked handler writes the value
            // back to the INI file, so an empty setting becomes "1".
            if (string.IsNullOrWhiteSpace(RememberMe) || RememberMe == "1")//If not initialized then by default RememberMe is checked in installl, else act based on the RememberMe value.
            {
                chkSSORememberMe.IsChecked = true;
            }
            else
            {
                chkSSORememberMe.IsChecked = false;
            }

            // Set last, so a Loaded event raised again skips all of the setup above.
            IsWindowLoaded = true;
        }

        /// <summary>
        /// Updating RememberMe status into ConfigurationIniFile(class) so whenever clients flaps or relogin this value is used for login.
        /// </summary>
        private void SSORememberMe_Checked(object sender, RoutedEventArgs e)
        {
            // The constructor, loadSSOEmail and UserControl_Loaded read this value; empty or "1"
            // means checked.
            ConfigurationIniFile.GetInstance.Write("RememberMe", "1", "General Settings");
        }
        /// <summary>
        /// Updating RememberMe status into ConfigurationIniFile(class) so whenever clients flaps or relogin this value is used for login.
        /// </summary>
        private void SSORememberMe_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("RememberMe", "0", "General Settings");
        }

        /// <summary>
        /// A click elsewhere on the control closes the suggestion list.
        /// </summary>
        private void SSOLoginUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EmailAddressIntellisenseVisibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Makes the loading storyboard loop. Each completion restarts it while _isAnimating is
        /// true; once it is false, the handler detaches itself.
        /// </summary>
        private void Animation_Completed(object sender, EventArgs e)
        {
            if (_isAnimating)
            {
                // Restart the animation to create an infinite loop
                loadAnimation.Begin(this, true);
            }
            else
            {
                loadAnimation.Completed -= Animation_Completed;
            }
        }
        #endregion

        /// <summary>
        /// Cancels a running login. It aborts the thread stored by btnSSOLogin_Click, hides the
        /// connecting panel, re-enables the form through StopAnimations and writes Login=false into
        /// the DesktopIconClick section. Any exception is logged.
        /// </summary>
        private void ConnectionClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.LoginThread);
                brdConnectingPanel.Visibility = Visibility.Collapsed;
                StopAnimations();
                ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                Log.WriteLogFile("User cancelled sso login");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CC_MB [" + ex.ToString());
            }
        }
    }
}
