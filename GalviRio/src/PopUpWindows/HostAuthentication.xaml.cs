/*
 * Collects host credentials for a remote connection in one of three modes: personal key only,
 * Windows/Mac login only, or a personal key that can be swapped for a login through an expandable
 * "advance" section. The constructor picks and shows the grid for the mode. If it was given an
 * error code, it replays that code through AuthenticationFailed. OK validates the visible fields
 * and copies them into HostAuthenticationCredentials. It then either closes with DialogResult true
 * or, for performance connections, stays open until AuthenticationSuccess or AuthenticationFailed
 * is called. WaitTime is shared by these methods: while it is above zero, a one-second timer
 * rewrites the lockout countdown and the validation and text-change handlers leave the error text
 * in place.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GalviRio.CommonClasses;
using GalviRio.Properties;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for HostAuthentication.xaml
    /// </summary>
    public partial class HostAuthentication : Window
    {
        /// <summary>
        /// Host being authenticated; its HostOS picks the login header text, and its MachineID and
        /// HostName key the events, messages and saved credentials.
        /// </summary>
        private RemoteHostModel HostItem;
        /// <summary>
        /// Chooses which of the three grids is shown, and which controls the validation, failure
        /// and timer code read and write; every switch on it handles the same three values.
        /// </summary>
        private ConnectionAuthentication AuthenticationType;
        /// <summary>
        /// Holds what the user entered, read by the caller once the dialog closes.
        /// AuthenticationFailed replaces it with a fresh instance, so values from a rejected
        /// attempt do not carry over.
        /// </summary>
        public AuthenticationCredentials HostAuthenticationCredentials = new AuthenticationCredentials();
        /// <summary>
        /// When true, OK does not close the window but forwards the credentials through
        /// RemotePCMainUI and leaves the result to a later AuthenticationSuccess or
        /// AuthenticationFailed call.
        /// </summary>
        private bool IsPerformanceConnection = false;
        /// <summary>
        /// Seconds left in a lockout, counted down by ErrorMsgTimer_Tick. Any value other than zero
        /// stops the validation and text-change handlers from clearing the error text, so the
        /// countdown stays visible.
        /// </summary>
        private int WaitTime = 0;
        /// <summary>
        /// Localized lockout text that GetBlockTimeErrorMessage puts in front of the remaining
        /// time; set only for the locked and too-many-attempts codes.
        /// </summary>
        private string WaitTimeErrorMsg = string.Empty;
        /// <summary>
        /// At most one countdown timer at a time; InitializeErrorMsgTimer always tears the old one
        /// down before it creates another.
        /// </summary>
        private DispatcherTimer ErrorMsgUpdateTimer;

        /// <summary>
        /// Builds the dialog for one host and mode. A non-empty errorMsg means this window reopens
        /// after a failed attempt, so that code and waitTime are replayed through
        /// AuthenticationFailed once the grid for the mode is visible. The whole body sits in one
        /// try, so an exception leaves a partly set-up window and only a log entry.
        /// </summary>
        public HostAuthentication(ConnectionAuthentication connectionAuthenticationType, RemoteHostModel computerHostItem, bool isPerformaceAuth, bool isRememberMeTicked, string errorMsg, int waitTime)
        {
            try
         {
            // ProcessRenderMode is a process-wide WPF setting, so this switches every window in
            // the process to software rendering, not only this dialog.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            this.AuthenticationType = connectionAuthenticationType;
            HostItem = computerHostItem;
            this.IsPerformanceConnection = isPerformaceAuth;
            txtHostAuthenticationTitle.Text = computerHostItem.HostName;
            // Raises the hide-to-shortcut event tagged with this host's MachineID before the
            // window appears.
            ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_POPUP_WINDOWS_HIDE_TO_SHORTCUT, HostItem.MachineID);
            // Setting Topmost to true and straight back to false brings the window to the front of
            // the z-order without leaving it pinned above other windows.
            this.Topmost = true;
            this.Topmost = false;
            RemotePCMainUI.Refresh(this);
            // Exactly one grid becomes visible. Any other enum value leaves the XAML defaults in
            // place, and later switches on AuthenticationType then do nothing.
            switch (this.AuthenticationType)
            {
                case ConnectionAuthentication.PersonalKey:
                    ShowPersonalKeyGrid();
                    break; 
                case ConnectionAuthentication.WindowsLogin:
                    ShowWindowsLoginGrid();
                    break; 
                case ConnectionAuthentication.PersonalKeyAndWindowsLogin:
                    ShowPersonalKeyAndWindowsLoginGrid();
                    break;
            }
      
            RememberMe.IsChecked = isRememberMeTicked;

            // This runs after the grid is chosen so that AuthenticationFailed writes into the
            // error text and fields of the visible grid.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                AuthenticationFailed(errorMsg, waitTime);
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ HostAuthentication : " + ex.ToString());
            }
        }

        #region Grid Visibility
        /// <summary>
        /// This function is used to show personal key grid
        /// </summary>
        private void ShowPersonalKeyGrid()
        {
            try
            {
            // The three grid methods each set all three grids' visibility, so switching modes
            // never leaves two grids showing; each also sets the window height for its layout
            // (here 210).
            PersonalKeyGrid.Visibility = Visibility.Visible;
            WinLoginGrid.Visibility = Visibility.Collapsed;
            PersonalKeyWinLoginGrid.Visibility = Visibility.Collapsed;
            this.Height = 210;   /*Set grid height*/
            pwHostPersonalKey.Focus();   /*Move focus to the personal key textbox*/
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ShowPersonalKeyGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to show windows login grid
        /// </summary>
        private void ShowWindowsLoginGrid()
        {
            try
            {
            PersonalKeyGrid.Visibility = Visibility.Collapsed;
            WinLoginGrid.Visibility = Visibility.Visible;
            PersonalKeyWinLoginGrid.Visibility = Visibility.Collapsed;
            this.Height = 286;   /*Set grid height*/
            WinLoginUsername.Focus();   /*Move focus to the username textbox*/

            // HostOS 1 selects the Windows credentials header and 2 the Mac one; any other value
            // keeps the header text from XAML.
            if (HostItem.HostOS == 1)
            {
                WinLoginHeader.Text = Properties.strings.String_EnterValidWINCred;
            }
            else if (HostItem.HostOS == 2)
            {
                WinLoginHeader.Text = Properties.strings.String_EnterValidMACCred;
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ShowWindowsLoginGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to show personal key and windows login grid
        /// </summary>
        private void ShowPersonalKeyAndWindowsLoginGrid()
        {
            try
            {
            PersonalKeyGrid.Visibility = Visibility.Collapsed;
            WinLoginGrid.Visibility = Visibility.Collapsed;
            // The combined grid opens collapsed (PKWinLoginGrid hidden, height 250) with only the
            // personal key field; UpdateAdvanceGrid expands it to 435 for the login fields.
            PersonalKeyWinLoginGrid.Visibility = Visibility.Visible;
            PKWinLoginGrid.Visibility = Visibility.Collapsed;
            this.Height = 250;   /*Set grid height*/
            PKWinLoginHostPersonalKey.Focus();   /*Move focus to the personal key textbox*/

            if (HostItem.HostOS == 1)
            {
                PKWinLoginHeader.Text = Properties.strings.String_EnterValidWINCred;
            }
            else if (HostItem.HostOS == 2)
            {
                PKWinLoginHeader.Text = Properties.strings.String_EnterValidMACCred;
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ShowPersonalKeyAndWindowsLoginGrid : " + ex.ToString());
            }
        }
        #endregion

        #region UI operations

        /// <summary>
        /// This function is used to validate the credential data - Personal Key
        /// </summary>
        private bool ValidateUserEnteredPersonalKey()
        {
            try
            {
            // During a lockout the countdown message is kept; only when WaitTime is zero does a
            // new OK press clear the old error first.
            if(WaitTime == 0)
            {
                txtPersonalKeyError.Text = string.Empty;
                txtPersonalKeyError.Visibility = Visibility.Collapsed;
            }

            string hostPersonalKeyEntered = pwHostPersonalKey.Password;
            string personalKeyErrorMsg = string.Empty;
            // ValidatePersonalKey always sets a message when it returns false, so the second test
            // only guards the display step. Focus goes back to the key box so the user can retype.
            if (!ValidatePersonalKey(hostPersonalKeyEntered, ref personalKeyErrorMsg) && !string.IsNullOrEmpty(personalKeyErrorMsg))
            {
                pwHostPersonalKey.Focus();   /*Move focus to personal key textbox*/

                txtPersonalKeyError.Text = personalKeyErrorMsg;   /*Set the error message*/
                txtPersonalKeyError.Visibility = Visibility.Visible;
                return false;
            }

            // Stored only after the key passes the checks, so the caller never sees a rejected key
            // in the credentials.
            HostAuthenticationCredentials.HostPersonalKeyEntered = hostPersonalKeyEntered;
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ValidateUserEnteredPersonalKey : " + ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Function used to validate the personal key entered
        /// </summary>
        /// <param name="personalKey">Personal Key entered</param>
        /// <param name="errorMsg">holds the error msg to show</param>
        /// <returns></returns>
        private bool ValidatePersonalKey(string personalKey, ref string errorMsg)
        {

            // Null and empty keys fail first with the "enter valid key" message. Otherwise the
            // length must be 4 to 25 characters inclusive: "abc" (3) fails and a 25-character key
            // passes.
            if (string.IsNullOrEmpty(personalKey))
            {
                errorMsg = Properties.strings.String_EnterValidPK;
                return false;
            }
            else if (personalKey.Length < 4 || personalKey.Length > 25)
            {
                errorMsg = Properties.strings.String_Key4to15Char;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function used to validate windows login credentials
        /// </summary>
        /// <returns></returns>
        private bool ValidateUserEnteredWindowsLogin()
        {
            try
            {
            // Same lockout rule as the personal key path: an existing countdown message is left
            // visible.
            if (WaitTime == 0)
            {
                WinLoginError.Text = string.Empty;   /*Clear the error display*/
                WinLoginError.Visibility = Visibility.Collapsed;
            }

            string systemUserNameEntered = WinLoginUsername.Text;   /*get user name from username textbox*/
            string systemPasswordEntered = WinLoginPassword.Password;   /*get password from password textbox*/

            string winLoginErrorMsg = string.Empty;
            string focusElement = string.Empty;
            // ValidateWinLoginCred names the field that failed as "username" or "password", and
            // that string decides which box gets focus. On success systemUserNameEntered comes
            // back rewritten into domain form by IsdomainAvailable.
            if (!ValidateWinLoginCred(ref systemUserNameEntered, systemPasswordEntered, ref winLoginErrorMsg, ref focusElement) && !string.IsNullOrEmpty(winLoginErrorMsg))
            {
                if (focusElement == "username")
                {
                    WinLoginUsername.Focus();   /*Move focus to username textbox*/
                }
                else if (focusElement == "password")
                {
                    WinLoginPassword.Focus();   /*Move focus to password textbox*/
                }

                WinLoginError.Text = winLoginErrorMsg;   /*Set the error message*/
                WinLoginError.Visibility = Visibility.Visible;
                return false;
            }

            HostAuthenticationCredentials.HostProfileUsernameEntered = systemUserNameEntered;
            HostAuthenticationCredentials.HostProfilePasswordEntered = systemPasswordEntered;
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ValidateUserEnteredWindowsLogin : " + ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Function used to validate the windows login credentials entered
        /// </summary>
        /// <param name="systemUserName">User name entered</param>
        /// <param name="systemPassword">Password entered</param>
        /// <param name="errorMsg">holds the error msg to show</param>
        /// <param name="focusElement">holds the value of the elelment on which focus to be placed</param>
        /// <returns></returns>
        private bool ValidateWinLoginCred(ref string systemUserName, string systemPassword, ref string errorMsg, ref string focusElement)
        {

            // The username is checked before the password, so when both are empty only the
            // username error shows and the username box gets focus.
            if (string.IsNullOrEmpty(systemUserName))
            {
                errorMsg = Properties.strings.String_EnterValidUser;
                focusElement = "username";
                return false;
            }

            else if (string.IsNullOrEmpty(systemPassword))
            {
                errorMsg = Properties.strings.String_EnterValidPass;
                focusElement = "password";
                return false;
            }

            // The username is rewritten only after both fields pass, which keeps IsdomainAvailable
            // from ever receiving a null or empty name from this path.
            systemUserName = IsdomainAvailable(systemUserName);
            return true;
        }

        /// <summary>
        /// This function is used to check the domain available in the given username or not.
        /// </summary>
        /// <param name="username"></param>
        private string IsdomainAvailable(string username)
        {
            // Called only with non-empty names here. This log call runs outside the try, so a null
            // argument would throw before the guarded block.
            Log.WriteLogFile("Host Authentication : Before IsdomainAvailable: " + username.ToString());
            string Modelusername = username;
            string tempDomain = "";
	        string domainName = "";
            try
            {
                if (!string.IsNullOrEmpty(username))
                {
                    // Backslash form: "CORP\alice" splits into "CORP" and "alice". Only the first
                    // two segments are used, so in "a\b\c" the "c" is dropped.
                    string[] DomainModel = username.Split('\\');
                    if (!string.IsNullOrEmpty(username))
                    {
                        DomainModel = username.Split('\\');
                        if (DomainModel.Length > 1)
                        {
                            tempDomain = DomainModel[0] ?? string.Empty;
                            domainName = DomainModel[1] ?? string.Empty;

                            //Handle if the split is dot(.)
                            if (tempDomain.Contains(".") && tempDomain.Length > 1)
                            {
                                string[] dotsplit = tempDomain.Split('.');
                                if (dotsplit.Length > 1)
                                {
                                    tempDomain = dotsplit[0] ?? string.Empty;
                                    Modelusername = tempDomain + "\\\\" + domainName;
                                }
                            }
                            //End split check
                            Modelusername = tempDomain + "\\\\" + domainName;
                        }
                        else
                        {
                            // With no backslash the name is kept as typed unless it has an '@'. A
                            // plain "alice" is returned unchanged.
                            Modelusername = DomainModel[0] ?? string.Empty;

                            //fix for @ user login
                            if (Modelusername.Contains("@"))

                            {
                                string[] strpart = Modelusername.Split('@');
                                if (strpart.Length > 1)
                                {
                                    string FirstPart = string.Empty;
                                    FirstPart = strpart[0] ?? string.Empty;

                                    Modelusername = (strpart[0] ?? string.Empty);
                                    if (strpart[1].Contains("."))
                                    {
                                        string[] strpart2 = strpart[1].Split('.');
                                        if (strpart2.Length > 1)
                                        {

                                            tempDomain = strpart2[0] ?? string.Empty;
                                            Modelusername = tempDomain + "\\\\" + FirstPart;

                                        }
                                    }
                                    else
                                    {
                                        tempDomain = strpart[1] ?? string.Empty;
                                        Modelusername = tempDomain + "\\\\" + FirstPart;
                                    }
                                }
                            }
                            /*End for fix @ user login*/
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Host Authentication : E @ IsdomainAvailable : " + ex.ToString());
            }
            // The result is logged and returned even when the try failed. In that case it holds
            // whatever value Modelusername had reached, at worst the input unchanged.
            Log.WriteLogFile("Host Authentication : After IsdomainAvailable: " + Modelusername.ToString());
            return Modelusername;

        }

        /// <summary>
        /// This function is used to validate the credential data - Personal Key and windows login
        /// </summary>
        private bool ValidateUserEnteredPersonalKeyAndWindowsLogin()
        {
            try
            {
            if (WaitTime == 0)
            {
                PKWinLoginError.Text = string.Empty;
                PKWinLoginError.Visibility = Visibility.Collapsed;
            }

            // The two halves are exclusive. When the advance section is expanded, only the login
            // fields are validated and stored; otherwise only the personal key is.
            // UpdateAdvanceGrid disables the key box while expanded to match.
            if (toggleDownUpAdvanceButton.IsChecked == true)
            {
                string systemUserNameEntered = PKWinLoginUsername.Text;
                string systemPasswordEntered = PKWinLoginPassword.Password;

                string winLoginErrorMsg = string.Empty;
                string focusElement = string.Empty;
                // Same field rules and domain rewriting as the plain login grid, but the errors
                // and focus go to the PKWin controls.
                if (!ValidateWinLoginCred(ref systemUserNameEntered, systemPasswordEntered, ref winLoginErrorMsg, ref focusElement) && !string.IsNullOrEmpty(winLoginErrorMsg))
                {
                    if (focusElement == "username")
                    {
                        PKWinLoginUsername.Focus();   /*Move focus to username textbox*/
                    }
                    else if (focusElement == "password")
                    {
                        PKWinLoginPassword.Focus();   /*Move focus to password textbox*/
                    }

                    PKWinLoginError.Text = winLoginErrorMsg;   /*Set the error message*/
                    PKWinLoginError.Visibility = Visibility.Visible;
                    return false;
                }

                HostAuthenticationCredentials.HostProfileUsernameEntered = systemUserNameEntered;
                HostAuthenticationCredentials.HostProfilePasswordEntered = systemPasswordEntered;
            }
            else
            {
                // Collapsed state: the key follows the same 4 to 25 character rule as the personal
                // key grid.
                string hostPersonalKeyEntered = PKWinLoginHostPersonalKey.Password;
                string personalKeyErrorMsg = string.Empty;
                if (!ValidatePersonalKey(hostPersonalKeyEntered, ref personalKeyErrorMsg) && !string.IsNullOrEmpty(personalKeyErrorMsg))
                {
                    PKWinLoginHostPersonalKey.Focus();   /*Move focus to personal key textbox*/

                    PKWinLoginError.Text = personalKeyErrorMsg;   /*Set the error message*/
                    PKWinLoginError.Visibility = Visibility.Visible;
                    return false;
                }

                HostAuthenticationCredentials.HostPersonalKeyEntered = hostPersonalKeyEntered;
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ ValidateUserEnteredPersonalKeyAndWindowsLogin : " + ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// This function is used to update personal key and windows login authentication grid
        /// </summary>
        private void UpdateAdvanceGrid()
        {
            try
            {
            // Toggling the section clears a stale validation error, but not while a lockout
            // countdown is running.
            if (WaitTime == 0)
            {
                PKWinLoginError.Text = string.Empty;   /*Clear the error display*/
                PKWinLoginError.Visibility = Visibility.Collapsed;
            }

            // IsChecked is a nullable bool, so only true expands the section; false and null both
            // take the collapsed branch.
            if (toggleDownUpAdvanceButton.IsChecked == true)
            {
                upperBorderCredentials.BorderBrush = new SolidColorBrush(Colors.Gray);
                // CornerRadius is a struct, so it is copied, edited and assigned back. The upper
                // border's bottom corners are squared so it joins the lower border that now
                // appears below it.
                CornerRadius expandedRadius = upperBorderCredentials.CornerRadius;
                expandedRadius.BottomRight = 0;
                expandedRadius.BottomLeft = 0;
                upperBorderCredentials.CornerRadius = expandedRadius;
                lowerBorderCredentials.Visibility = Visibility.Visible;
                PKWinLoginGrid.Visibility = Visibility.Visible;
                this.Height = 435;
                // The key box is disabled while the login fields are open, matching the validation
                // rule that only one half is submitted.
                PKWinLoginHostPersonalKey.IsEnabled = false;
                PKWinLoginUsername.Focus();
                Keyboard.Focus(PKWinLoginUsername);
            }
            else
            {
                // Collapsing restores the light border and 6-pixel bottom corners, hides the login
                // fields, goes back to height 250 and returns focus to the key box.
                var color = (Color)ColorConverter.ConvertFromString("#EEF2F5");
                upperBorderCredentials.BorderBrush = new SolidColorBrush(color); ;
                CornerRadius collapsedRadius = upperBorderCredentials.CornerRadius;
                collapsedRadius.BottomRight = 6;
                collapsedRadius.BottomLeft = 6;
                upperBorderCredentials.CornerRadius = collapsedRadius;
                lowerBorderCredentials.Visibility = Visibility.Collapsed;
                PKWinLoginGrid.Visibility = Visibility.Collapsed;
                this.Height = 250;
                PKWinLoginHostPersonalKey.IsEnabled = true;
                PKWinLoginHostPersonalKey.Focus();
                Keyboard.Focus(PKWinLoginHostPersonalKey);
            }

            // The window height changed by up to 185 pixels, so it is recentered rather than left
            // growing or shrinking from its top edge.
            CenterWindowOnScreen();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ UpdateAdvanceGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function used to update window position
        /// </summary>
        private void CenterWindowOnScreen()
        {
            // Without a main window the position is left unchanged.
            var mianWindow = Application.Current.MainWindow;

            if (mianWindow != null)
            {
                double top;
                double left;

                // A maximized, minimized or hidden main window is not a useful anchor, so the
                // dialog is centered on the display area from GetDpiAwareDisplayRect. Example:
                // left 0, width 1920, dialog 400 wide gives Left = 0 + (1920 - 400) / 2 = 760.
                if (mianWindow.WindowState == WindowState.Maximized || mianWindow.IsVisible == false || mianWindow.WindowState == WindowState.Minimized)
                {
                    var activeScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(mianWindow).Handle);
                    CommonMethods.RECT screenAreas = CommonMethods.GetInstance.GetDpiAwareDisplayRect(this);
                    int screenLeft = screenAreas.left;
                    int screenTop = screenAreas.top;
                    int screenWidthRect = screenAreas.right - screenAreas.left;
                    int screenHeightRect = screenAreas.bottom - screenAreas.top;

                    left = screenLeft + ((screenWidthRect - this.ActualWidth) / 2);   /*Align window to center of screen*/
                    top = screenTop + ((screenHeightRect - this.ActualHeight) / 2);
                }
                else
                {
                    // Otherwise it is centered over the main window. Example: main Top 100 and
                    // ActualHeight 800 with a dialog 435 high gives Top = 100 + (800 - 435) / 2 =
                    // 282.5.
                    top = mianWindow.Top + ((mianWindow.ActualHeight - this.ActualHeight) / 2);
                    left = mianWindow.Left + ((mianWindow.ActualWidth - this.ActualWidth) / 2);
                }
                this.Top = top;   /*Align window to center of app*/
                this.Left = left;
            }
        }

        /// <summary>
        /// This function is used to close host authentication window with successful result
        /// </summary>
        public void AuthenticationSuccess()
        {
            try
            {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller. The wait cursor set by OK on the performance path is cleared here as
            // well.
            this.DialogResult = true;
            Mouse.OverrideCursor = null;
            this.Close();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ AuthenticationSuccess : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to show the error message in the host authentication window for wrong attempts
        /// </summary>
        /// <param name="errorMsg">Error message to show</param>
        /// <param name="waitTimeValue"></param>
        public void AuthenticationFailed(string errorMsg, int waitTimeValue)
        {
            try
            {
            // A fresh credentials object means a later OK starts from nothing, and the remembered
            // flag is reset until RememberMe is checked again.
            HostAuthenticationCredentials = new AuthenticationCredentials();

            bool focusPersonalKey = false;
            bool focusWindowsLogin = false;
            bool isBottomErrorPrimary = false;


            // Known error codes are mapped to localized text and decide what gets focus. An
            // unrecognized code is shown as given, with no focus change and no countdown.
            if (errorMsg == "EnterValidPersonalKey")
            {
                focusPersonalKey = true;
                errorMsg = Properties.strings.String_EnterValidPK;
            }
            else if (errorMsg == "EnterValidWindowsCredentials")
            {
                errorMsg = Properties.strings.String_Entervalidusernameorpassword;
                focusWindowsLogin = true;
            }
            else if (errorMsg == "LockedAuthentication")
            {
                errorMsg = Properties.strings.String_Lockedauthentication;
                isBottomErrorPrimary = true;
                this.WaitTimeErrorMsg = errorMsg;
                WaitTime = waitTimeValue;
                errorMsg = GetBlockTimeErrorMessage();
            }
            else if (errorMsg == "TooManyFailedAttempts")
            {
                errorMsg = Properties.strings.String_TooManyFailedattempts;
                isBottomErrorPrimary = true;
                this.WaitTimeErrorMsg = errorMsg;
                WaitTime = waitTimeValue;
                errorMsg = GetBlockTimeErrorMessage();
            }
            else if (errorMsg == "HostLoggedInDiffUser")
            {
                errorMsg = Properties.strings.String_hostLoggedDifferentAccount;
                focusWindowsLogin = true;
            }
            else if (errorMsg == "IUOPassword")
            {
                errorMsg = Properties.strings.String_InvalidUserPass;
                focusWindowsLogin = true;
            }
            else if (errorMsg == "InvalidPersonalKey")
            {
                errorMsg = Properties.strings.String_Invalidpersonalkey;
                focusPersonalKey = true;
            }

            // Every mode clears the fields it shows, so a rejected secret is never left in a box.
            switch (AuthenticationType)
            {
                case ConnectionAuthentication.PersonalKey:
                    pwHostPersonalKey.Password = string.Empty;   /*Clear personal key textbox*/

                    if (focusPersonalKey)
                    {
                        pwHostPersonalKey.Focus();   /*Move focus to the personal key textbox*/
                    }

                    txtPersonalKeyError.Text = errorMsg;   /*Set the error message*/
                    txtPersonalKeyError.Visibility = Visibility.Visible;
                    break;
                case ConnectionAuthentication.WindowsLogin:
                    WinLoginUsername.Text = string.Empty;       /*Clear username textbox*/        
                    WinLoginPassword.Password = string.Empty;   /*Clear password textbox*/

                    if (focusWindowsLogin)
                    {
                        WinLoginUsername.Focus();   /*Move focus to the username textbox*/
                    }
                    WinLoginError.Text = errorMsg;   /*Set the error message*/
                    WinLoginError.Visibility = Visibility.Visible;
                    break;
                // Each code sets at most one of the two focus flags, so at most one of these Focus
                // calls runs.
                case ConnectionAuthentication.PersonalKeyAndWindowsLogin:
                    PKWinLoginHostPersonalKey.Password = string.Empty;
                    PKWinLoginUsername.Text = string.Empty;   /*Clear username textbox*/        
                    PKWinLoginPassword.Password = string.Empty;   /*Clear password textbox*/

                    if(focusPersonalKey)
                    {
                        PKWinLoginHostPersonalKey.Focus();   /*Move focus to the personal key textbox*/
                    }
                    
                    if (focusWindowsLogin)
                    {
                        PKWinLoginUsername.Focus();   /*Move focus to the username textbox*/
                    }

                    PKWinLoginError.Text = errorMsg;   /*Set the error message*/
                    PKWinLoginError.Visibility = Visibility.Visible;
                    break;
            }

            // Clears the wait cursor that the performance path of OK leaves on while waiting for a
            // result.
            Mouse.OverrideCursor = null;
            if (isBottomErrorPrimary)
            {
                // The countdown starts only for the two lockout codes. It replaces any timer still
                // running from an earlier failure.
                InitializeErrorMsgTimer(true);
    }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ AuthenticationFailed : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to initialize or stop the error message timer
        /// </summary>
        /// <param name="isInitialize">Indicates initialize or stop the timer</param>
        private void InitializeErrorMsgTimer(bool isInitialize)
        {
            try
            {
            // Stopping and unhooking the old timer first keeps repeated failures from stacking
            // timers, each of which would decrement WaitTime and make the countdown run faster.
            if (ErrorMsgUpdateTimer != null)
            {
                ErrorMsgUpdateTimer.IsEnabled = false;
                ErrorMsgUpdateTimer.Stop();
                ErrorMsgUpdateTimer.Tick -= ErrorMsgTimer_Tick;
                ErrorMsgUpdateTimer = null;
            }

            if (isInitialize)
            {
                // A DispatcherTimer on the application dispatcher fires on the UI thread, so the
                // tick handler can update controls directly. Background priority puts its ticks
                // behind input and rendering.
                ErrorMsgUpdateTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                ErrorMsgUpdateTimer.Tick += ErrorMsgTimer_Tick;
                ErrorMsgUpdateTimer.Interval = TimeSpan.FromSeconds(1);   /* Set the interval in seconds*/
                ErrorMsgUpdateTimer.Start();
            }
            else
            {
                // The stop path ends a lockout: for the active mode it sets the inputs' IsEnabled
                // to true and clears the countdown text and its visibility.
                switch (AuthenticationType)
                {
                    case ConnectionAuthentication.PersonalKey:
                        pwHostPersonalKey.IsEnabled = true;   /*Personal key textbox*/
                        txtPersonalKeyError.Text = string.Empty;
                        txtPersonalKeyError.Visibility = Visibility.Collapsed;
                        break;
                    case ConnectionAuthentication.WindowsLogin:
                        WinLoginUsername.IsEnabled = true;   /*Username textbox*/
                        WinLoginPassword.IsEnabled = true;   /*Password textbox*/
                        WinLoginError.Text = string.Empty;   /*Clear the error message*/
                        WinLoginError.Visibility = Visibility.Collapsed;
                        break;
                    case ConnectionAuthentication.PersonalKeyAndWindowsLogin:
                        PKWinLoginHostPersonalKey.IsEnabled = true;
                        PKWinLoginUsername.IsEnabled = true;   /*Username textbox*/
                        PKWinLoginPassword.IsEnabled = true;   /*Password textbox*/
                        PKWinLoginError.Text = string.Empty;   /*Clear the error message*/
                        PKWinLoginError.Visibility = Visibility.Collapsed;
                        break;

                }

            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ InitializeErrorMsgTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to update the remaining block time
        /// </summary>
        private void ErrorMsgTimer_Tick(object sender, EventArgs e)
        {
            // One second has passed. WaitTime is clamped at zero, so a value that was already zero
            // or negative also ends the lockout on the next tick.
            WaitTime--;   /*Reduce remaining wait time*/
            if (WaitTime <= 0)
            {
                WaitTime = 0;
                InitializeErrorMsgTimer(false);
            }
            else
            {
                // The message is rebuilt each second and written only to the active grid's error
                // text.
                string blockErrMsg = GetBlockTimeErrorMessage();
                switch (AuthenticationType)
                {
                    case ConnectionAuthentication.PersonalKey:
                        txtPersonalKeyError.Text = blockErrMsg;   /*Set the error message*/
                        break;
                    case ConnectionAuthentication.WindowsLogin:
                        WinLoginError.Text = blockErrMsg;   /*Set the error message*/
                        break;
                    case ConnectionAuthentication.PersonalKeyAndWindowsLogin:
                        PKWinLoginError.Text = blockErrMsg;   /*Set the error message*/
                        break;
                }
            }
        }

        /// <summary>
        /// This function is used to get the error message for blocking condition
        /// </summary>
        /// <returns></returns>
        private string GetBlockTimeErrorMessage()
        {
            string blockTimeErrorMessage = string.Empty;

            StringBuilder timeMessageBuilder = new StringBuilder();
            // WaitTime is split into hours, minutes and seconds. Zero parts are left out and the
            // parts present are separated by single spaces: 3725 gives 1 hours-text, 2
            // minutes-text, 5 seconds-text, and 60 gives just 1 minutes-text.
            GetTimeComponents(WaitTime, out int hours, out int minutes, out int seconds);

            if (hours > 0)
            {
                timeMessageBuilder.Append(hours.ToString());
                timeMessageBuilder.Append(" ");
                timeMessageBuilder.Append(Properties.strings.hours);
            }

            if (minutes > 0)
            {
                // A space is added only after an earlier part, so the text never starts with a
                // space.
                if (!string.IsNullOrWhiteSpace(timeMessageBuilder.ToString()))
                {
                    timeMessageBuilder.Append(" ");
                }
                timeMessageBuilder.Append(minutes.ToString());
                timeMessageBuilder.Append(" ");
                timeMessageBuilder.Append(Properties.strings.String_Minutes);
            }

            if (seconds > 0)
            {
                if (!string.IsNullOrWhiteSpace(timeMessageBuilder.ToString()))
                {
                    timeMessageBuilder.Append(" ");
                }
                timeMessageBuilder.Append(seconds.ToString());
                timeMessageBuilder.Append(" ");
                timeMessageBuilder.Append(Properties.strings.String_Seconds);
            }
            
            // With WaitTime zero or below, every part is skipped and only the prefix is returned.
            blockTimeErrorMessage = this.WaitTimeErrorMsg + timeMessageBuilder.ToString();
            return blockTimeErrorMessage;
        }

        /// <summary>
        /// This function is used to get the hour, mninute and second values from seconds
        /// </summary>
        /// <param name="timeSeconds">Input time in seconds</param>
        /// <param name="hours">Holds hour value</param>
        /// <param name="minutes">Holds minute value</param>
        /// <param name="seconds">Holds second value</param>
        private void GetTimeComponents(int timeSeconds, out int hours, out int minutes, out int seconds)
        {
            // Integer division and remainder: 3725 / 3600 = 1 hour with 125 left, 125 / 60 = 2
            // minutes with 5 seconds left. A negative input yields negative or zero parts, which
            // the caller's > 0 checks drop.
            hours = timeSeconds / 3600;
            timeSeconds = timeSeconds % 3600;

            minutes = timeSeconds / 60;
            timeSeconds = timeSeconds % 60;

            seconds = timeSeconds;
        }

        /// <summary
        /// This function is used to close window when press back button from HostProfileSharedWindow
        /// </summary
        public void CloseAuthWindow()
        {
            try
            {
            // Whatever is in the credentials object (possibly empty after a failure) overwrites
            // the host's stored key and login before they are saved.
            HostItem.HostKey = HostAuthenticationCredentials.HostPersonalKeyEntered;
            HostItem.HostOSUser = HostAuthenticationCredentials.HostProfileUsernameEntered;
            HostItem.HostOSPass = HostAuthenticationCredentials.HostProfilePasswordEntered;
            /* Update credentials to device info xml file */
            string isAuthRemembered = HostAuthenticationCredentials.IsHostAuthenticationRemembered ? "1" : "0";
            // The remembered flag is saved as "1" or "0" together with the three values, under the
            // XML key built from the host name and MachineID.
            string sHostDescriptionKey = RemotePCMainUI.GetInstance.GetHostDescriptionXMLKey(HostItem.HostName, HostItem.MachineID);
            RemotePCMainUI.GetInstance.UpdateCredentialsToXMLFile(sHostDescriptionKey, isAuthRemembered, HostItem.HostKey, HostItem.HostOSUser, HostItem.HostOSPass);
            // The close-to-shortcut event is raised before the window closes, after the
            // credentials are written.
            ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, HostItem.MachineID);
            DialogResult = false;
            this.Close();
        }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ CloseAuthWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to close window
        /// </summary>
        public void CloseWindow()
        {
            try
            {
            // DialogResult false closes a dialog shown with ShowDialog. WPF throws if the window
            // was not shown that way; the catch then logs it and Close is not reached.
            DialogResult = false;
            this.Close();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ CloseWindow : " + ex.ToString());
            }
        }

        #endregion UI operations

        #region Button Operations

        /// <summary>
        /// This function is used to handle host authentication window close button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostAuthenticationClose_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised outside the try, so it fires even if closing the window then
            // fails.
            ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, HostItem.MachineID);
            try
            {
            DialogResult = false;
            Mouse.OverrideCursor = null;
            this.Close();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ HostAuthenticationClose_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to handle OK button click in the host authentication window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostAuthenticationButtonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Moving focus to the button first makes an edit box still holding focus give it up
            // before its values are read.
            HostAuthenticationButtonOK.Focus();
            // A failed check returns early with the error shown and the window open; nothing is
            // stored and nothing is sent.
            switch (AuthenticationType)
            {
                case ConnectionAuthentication.PersonalKey:
                    if (!ValidateUserEnteredPersonalKey())
                    {
                        return;
                    }
                    break;
                case ConnectionAuthentication.WindowsLogin:
                    if (!ValidateUserEnteredWindowsLogin())
                    {
                        return;
                    }
                    break;
                case ConnectionAuthentication.PersonalKeyAndWindowsLogin:
                    if (!ValidateUserEnteredPersonalKeyAndWindowsLogin())
                    {
                        return;
                    }
                    break;
            }

            // Only a ticked box sets the flag; unticked leaves the value the credentials object
            // already had.
            if (RememberMe.IsChecked == true)
            {
                HostAuthenticationCredentials.IsHostAuthenticationRemembered = true;
            }

            // On a performance connection the dialog stays open with a wait cursor while the
            // credentials go to RemotePCMainUI, first as a "1001|" plus MachineID pipe message,
            // then as auth details, temporary credentials and a host message.
            // AuthenticationSuccess or AuthenticationFailed ends the wait.
            if (IsPerformanceConnection)
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                RemotePCMainUI.GetInstance.OnPipeMessageReceivedFromPerfViewer(
                   1001.ToString() + "|"
                   + this.HostItem.MachineID);
                RemotePCMainUI.GetInstance.UpdateCodeEngineAuthDeatils(this.HostAuthenticationCredentials, this.HostItem.MachineID);
                RemotePCMainUI.GetInstance.UpdateTempCredentials(this.HostItem.MachineID, this.HostAuthenticationCredentials.HostPersonalKeyEntered, this.HostAuthenticationCredentials.HostProfileUsernameEntered, this.HostAuthenticationCredentials.HostProfilePasswordEntered);
                RemotePCMainUI.GetInstance.SendMessageToPerformanceHost(this.HostItem, this.HostAuthenticationCredentials, null);
            }
                else
                {
                    // Normal path: the caller reads HostAuthenticationCredentials once the dialog
                    // returns true.
                    this.DialogResult = true;
                    Mouse.OverrideCursor = null;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ HostAuthenticationButtonOK_Click : " + ex.ToString());
            }
        }

        #region Personal Key Grid

        private void HostPersonalKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
            // Mirrors the hidden key into the plain TextBox used when the key is shown, so both
            // views hold the same text.
            PKHostShowBox.Text = this.pwHostPersonalKey.Password;
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ HostPersonalKey_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to toggle password visibility of personal key textbox
        /// </summary>
        private void BtnPKHostTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            // When the plain-text view is visible, focus goes to it with the caret at the end.
            // Otherwise the PasswordBox gets focus and its non-public Select method is called
            // through reflection to put the caret after the last character, since PasswordBox has
            // no public Select.
            if (this.PKHostShowBox.Visibility == Visibility.Visible)
            {
                this.PKHostShowBox.Focus();
                this.PKHostShowBox.Select(this.PKHostShowBox.Text.Length, 0);
            }
            else
            {
                this.pwHostPersonalKey.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this.pwHostPersonalKey, new object[] { this.pwHostPersonalKey.Password.Length, 0 });
            }
        }

        #endregion Personal Key Grid

        #region Windows Login Grid

        /// <summary>
        /// This function is used to handle username textbox text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinLoginUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            // Typing clears the error only when the box is not empty and no lockout countdown is
            // running.
            if (!string.IsNullOrEmpty(WinLoginUsername.Text) && WaitTime == 0)
            {
                WinLoginError.Visibility = Visibility.Collapsed;   /*Clear the error display*/
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ WinLoginUsername_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to handle password textbox text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinLoginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
    
               // Keeps the shown-password TextBox in step with the PasswordBox on every change.
               WinPasswordShow.Text = this.WinLoginPassword.Password;

                if (!string.IsNullOrEmpty(WinLoginPassword.Password))
                {
                    if (WaitTime == 0)
                    {
                        WinLoginError.Visibility = Visibility.Collapsed;   /*Clear the error display*/
                    }
                // Tag carries the String_Password text only while the box is empty and an empty
                // string otherwise.
                WinLoginPassword.Tag = "";
                    }
                    else
                    {
                    WinLoginPassword.Tag = Properties.strings.String_Password;
                }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ WinLoginPassword_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to toggle password visibility of password textbox
        /// </summary>
        private void BtnTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Same caret handling as the personal key toggle, applied to the Windows login
            // password pair.
            if (this.WinPasswordShow.Visibility == Visibility.Visible)
            {
                this.WinPasswordShow.Focus();
                this.WinPasswordShow.Select(this.WinPasswordShow.Text.Length, 0);
            }
            else
            {
                this.WinLoginPassword.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this.WinLoginPassword, new object[] { this.WinLoginPassword.Password.Length, 0 });
            }
        }

        #endregion Windows Login Grid

        #region Personal Key & Windows Login Grid - Advance Grid

        /// <summary>
        /// This function is used to handle personal key textbox text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PKWinLoginHostPersonalKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
            // Mirrors the combined grid's key into PkPasswordShow for the shown-key view.
            PkPasswordShow.Text = this.PKWinLoginHostPersonalKey.Password;
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ PKWinLoginHostPersonalKey_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to toggle password visibility of personal key textbox
        /// </summary>
        private void BtnPKWinTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Caret handling for the combined grid's login password pair: the plain view gets a
            // normal Select, the PasswordBox the reflective call.
            if (this.PkWinPasswordShow.Visibility == Visibility.Visible)
            {
                this.PkWinPasswordShow.Focus();
                this.PkWinPasswordShow.Select(this.PkWinPasswordShow.Text.Length, 0);
            }
            else
            {
                this.PKWinLoginPassword.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this.PKWinLoginPassword, new object[] { this.PKWinLoginPassword.Password.Length, 0 });
            }
        }

        /// <summary>
        /// This function is used to toggle password visibility of password textbox
        /// </summary>
        private void BtnPKTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Caret handling for the combined grid's personal key pair.
            if (this.PkPasswordShow.Visibility == Visibility.Visible)
            {
                this.PkPasswordShow.Focus();
                this.PkPasswordShow.Select(this.PkPasswordShow.Text.Length, 0);
            }
            else
            {
                this.PKWinLoginHostPersonalKey.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this.PKWinLoginHostPersonalKey, new object[] { this.PKWinLoginHostPersonalKey.Password.Length, 0 });
            }
        }

        #endregion Personal Key & Windows Login Grid - Advance Grid

        #region Personal Key & Windows Login Grid

        /// <summary>
        /// This function is used to handle advanced button and toggle button for advance grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Flipping IsChecked in code does not raise the toggle's Click, so UpdateAdvanceGrid
            // is called here. Negating a null IsChecked gives null, which is treated as collapsed.
            toggleDownUpAdvanceButton.IsChecked = !toggleDownUpAdvanceButton.IsChecked;
            UpdateAdvanceGrid();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ AdvancedButton_Click : " + ex.ToString());
            }
        }


        /// <summary>
        /// This function is used to handle advanced toggle down up button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AdvancedToggeleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // The toggle button has already flipped its own state when Click fires, so only the
            // layout is updated here.
            UpdateAdvanceGrid();
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ AdvancedToggeleButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to handle username textbox text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PKWinLoginUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            // Same rule as the plain login grid: cleared only for non-empty text with no countdown
            // running.
            if (!string.IsNullOrEmpty(PKWinLoginUsername.Text) && WaitTime == 0)
            {
                PKWinLoginError.Visibility = Visibility.Collapsed;   /*Clear the error display*/
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ PKWinLoginUsername_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to handle password textbox text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PKWinLoginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                this.PkWinPasswordShow.Text = this.PKWinLoginPassword.Password;
                var hiddentext = this.PKWinLoginPassword.Password;
                this.PkWinPasswordShow.Text = hiddentext;

                // An empty password sets Tag to the String_Password text; any text clears it and,
                // outside a lockout, hides the error.
                if (!string.IsNullOrEmpty(hiddentext))
                {
                    if (WaitTime == 0)
                    {
                        PKWinLoginError.Visibility = Visibility.Collapsed;   /*Clear the error display*/
                    }
                    PKWinLoginPassword.Tag = "";
                    }
                    else
                    {
                        PKWinLoginPassword.Tag = Properties.strings.String_Password;
                }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ PKWinLoginPassword_PasswordChanged : " + ex.ToString());
            }
        }

        #endregion Personal Key & Windows Login Grid

        private void helpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
            // UseShellExecute hands the help URL to the shell, which opens it with the default
            // handler. Failures such as a missing handler are only logged.
            var packageHelp = new System.Diagnostics.ProcessStartInfo
            {
                FileName = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PersonalKeyHelpPage),
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(packageHelp);
            }
            catch (Exception ex)
            {
            Log.WriteLogFile("Host Authentication : E @ helpIcon_MouseDown : " + ex.ToString());
            }
        }

        private void TextBlockHeader_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
            // The full text width is measured with the TextBlock's own font settings and compared
            // with its rendered width, both rounded to 2 decimals.
            TextBlock item = sender as TextBlock;
            var typeFace = new Typeface(item.FontFamily, item.FontStyle, item.FontWeight, item.FontStretch);
            var formatedText = new FormattedText(item.Text, System.Threading.Thread.CurrentThread.CurrentCulture, item.FlowDirection,
                                                           typeFace, item.FontSize, item.Foreground);

            double actualwidth = Math.Round(formatedText.Width, 2);
            double visualwidth = Math.Round(item.ActualWidth, 2);
            // Handling the event cancels the tooltip, so it appears only when the header is cut
            // off. Example: text 180.4 wide in a 200-wide block gets no tooltip.
            if (actualwidth <= visualwidth)
            {
                e.Handled = true;
            }
            }
            catch (Exception ex)
            {
            Log.WriteLogFile($"E @ HostAuthentication - TextBlockHeader_ToolTipOpening : {ex}");
            }
        }

        private void pwPersonalKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string password = string.Empty;
            // Every key press in the key boxes clears both key error displays first; only one of
            // them is in the visible grid.
            PKWinLoginError.Text = txtPersonalKeyError.Text = string.Empty;
            PKWinLoginError.Visibility = txtPersonalKeyError.Visibility = Visibility.Collapsed;
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                password = passwordBox.Password;
            }
            else
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    password = textBox.Text;
                }
            }

            // Ctrl+C or Ctrl+X on a non-empty PasswordBox is cancelled and a popup is shown
            // instead. Each such press starts its own 1.5-second timer, which closes the popup and
            // stops itself after its first tick.
            if ((e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                || (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)))
            {
                if (!string.IsNullOrEmpty(password.Trim()) && sender is PasswordBox)
                {
                    CopyErrorPopup.PlacementTarget = sender as UIElement;
                    CopyErrorPopup.IsOpen = true;
                    e.Handled = true;
                    DispatcherTimer timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(1.5)
                    };
                    timer.Tick += (s, args) =>
                    {
                        CopyErrorPopup.IsOpen = false;
                        timer.Stop();
                    };
                    timer.Start();
                }
            }

            // PreviewKeyDown runs before the pressed key changes the text, so this reacts when the
            // box already holds 26 or more characters. It shows the length error in both grids'
            // error text and tooltip without blocking the key.
            if (password.Length > 25)
            {
                (sender as UIElement).Focus();
               
                PKWinLoginError.Text = txtPersonalKeyError.Text = strings.String_Key4to15Char;

                PKWinLoginError.ToolTip  = txtPersonalKeyError.ToolTip  = strings.String_Key4to15Char;
                
                PKWinLoginError.Visibility = txtPersonalKeyError.Visibility = Visibility.Visible;
            }
            
        }

        private void PKWinLoginPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string password = "";
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                password = passwordBox.Password;
            }
            else
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    password = textBox.Text;
                }
            }
            // Any key press hides both login error displays. If the copy popup is open, that press
            // only closes it and is not checked for a copy shortcut.
            PKWinLoginError.Visibility = WinLoginError.Visibility = Visibility.Collapsed;
            if (this.CopyErrorPopup.IsOpen)
            {
                this.CopyErrorPopup.IsOpen = false;

            }
            else
            {
                // Unlike the key boxes, no timer is started here; the popup stays open until the
                // next key press or a left click on the border.
                if (sender is PasswordBox)
                {
                    if ((e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                        || (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)))
                    {
                        if (!string.IsNullOrEmpty(password))
                        {
                            CopyErrorPopup.PlacementTarget = sender as UIElement;
                            CopyErrorPopup.IsOpen = true;
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the window border closes a copy popup left open by the login password
            // handler.
            if (this.CopyErrorPopup.IsOpen)
            {
                this.CopyErrorPopup.IsOpen = false;
            }
        }
        
        #endregion Button Operations

        /// <summary>
        /// Host Authentication box loaded in Z-Order
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            this.Topmost = false;  /*Make the window on the top of z-order*/
        }
    }
}
