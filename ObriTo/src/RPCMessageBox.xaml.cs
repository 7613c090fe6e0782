/*
 * Shows a dialog window whose buttons and layout are picked by a numeric display type, plus an
 * About or upgrade-account variant built by a separate constructor. The constructors store the
 * type, the message text, an ID and optional always-on callback settings in fields. The click and
 * closing handlers later read those fields to decide the DialogResult, whether to call back into
 * the parent suite window, or which screenshot action to request. A screenshot choice is handed
 * off by writing a value into the settings ini under the ID's section and then setting a
 * machine-wide named event built from the same ID. The upgrade button trades stored credentials
 * for a token over HTTP and opens a browser page that carries it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    using Common;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        /// <summary>
        /// Layout mode chosen at construction: 1 is OK only, 3 is Yes/No, 4 is remote/local capture
        /// and 5 is save/copy capture. Button_Click_1 and Window_Closing also read it, so closing a
        /// type 1 box sets DialogResult to true.
        /// </summary>
        private int m_nDisplayType;
        /// <summary>
        /// A value of 2 marks an About box. It is reset to 0 once the shared AboutBox reference has
        /// been cleared, so that clear happens only once across the click and Closed handlers.
        /// </summary>
        public int aboutType;
        /// <summary>
        /// Serves both as the ini section for screenshot settings and as part of the named event's
        /// name, so the ini write and the event must use the same ID.
        /// </summary>
        private String m_macID;
        /// <summary>
        /// Kept so the close handlers can compare the shown text against three resource messages
        /// that force a true DialogResult.
        /// </summary>
        private String strDisplayContent = String.Empty;
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// 0 means no callback; 1, 2 and 3 each pick which always-on disable method Button_Click
        /// calls on rpc.
        /// </summary>
        private int iAlwaysONAccess;
        RemotePCSuit rpc;
        /// <summary>
        /// Both flags are passed unchanged to whichever always-on disable method Button_Click
        /// calls.
        /// </summary>
        bool bsuppressMessage;
        bool brefresh;

        #region Constructor
        public RPCMessageBox()
        {
            // Software-only rendering is a process-wide setting, so it affects every window in the
            // process, not just this one.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();

            //Remove the top left icon in WPF Window application.

            SourceInitialized += WindowIconHelper.RemoveIcon;
        }

        //suppressMessage and refresh parameter will be false
        public RPCMessageBox(String displayString,int displayType = 1, String header = "CalvaBex Confirmation",String macID="",int AlwaysONAccess=0, Window parent=null, bool suppressMessage=false, bool refresh=false)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();

            //Remove the top left icon in WPF Window application.

            SourceInitialized += WindowIconHelper.RemoveIcon;

            m_nDisplayType = displayType;
            m_macID = macID;
            strDisplayContent = displayString;

            // Messages of 70 characters or fewer are centred: a 70-character message is centred,
            // while a 71-character one keeps the alignment set in XAML.
            bool bSmallText = false;

            if (displayString.Length <= 70)
            {
                bSmallText = true;
            }

            rpcLabel.Text = displayString;
            // An empty header falls back to the resource error heading; any other text, including
            // the default argument, is shown as given.
            if (header == "")
            {
                headingLabel.Content = Properties.strings.String_TonfOutError;
            }
            else
            {
                headingLabel.Content = header;
            }

            if (displayType == 1)
            {
                // The no-available message gets a box 40 units smaller in each dimension.
                if (displayString == Properties.strings.String_Noavailable)
                {
                    this.Height -= 40;
                    this.Width -= 40;
                }

                // Type 1 shows only the no-dialog button, relabelled OK, so
                // rpcMsgCancelwithoutDialog_Click decides the result.
                rpcMsgCancelwithoutDialog.Content = Properties.strings.String_OK;
                rpcMsgCancelwithoutDialog.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Collapsed;

                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }


                rpcMsgCancel.IsDefault = true;
            }
            else if (displayType == 2)
            {
                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }
            else if (displayType == 3)
            {
                rpcMsgOk.Content = Properties.strings.Button_Yes;
                rpcMsgCancel.Content = Properties.strings.Button_No;

                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }
            else if (displayType == 4)
            {
                // Type 4 replaces every standard button with the remote and local capture choices,
                // each of which writes a capture type and signals the event.
                this.Height = 230;
                rpcMsgRemote.Visibility = Visibility.Visible;
                rpcMsgLocal.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Collapsed;
                rpcMsgCancel.Visibility = Visibility.Collapsed;
                rpcMsgCancelwithoutDialog.Visibility = Visibility.Collapsed;
            }
            else if (displayType == 5)
            {
                this.Height = 230;
                rpcMsgSaveas.Visibility = Visibility.Visible;
                // Labels over 16 characters, or any label under a UI culture name containing "ja",
                // are cut to at most 10 characters plus "...". A 20-character label becomes 13
                // characters. Math.Min keeps Substring in range, so a 6-character label under ja
                // keeps all 6 characters and gains "...".
                if (rpcMsgSaveas.Content.ToString().Length > 16 || System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Contains("ja"))
                {
                    rpcMsgSaveas.Content = rpcMsgSaveas.Content.ToString().Substring(0, Math.Min(10, rpcMsgSaveas.Content.ToString().Length)) + "...";
                }
                else
                {
                    rpcMsgSaveas.Content = rpcMsgSaveas.Content;
                }
                rpcMsgCopyClipboard.Visibility = Visibility.Visible;
                // The threshold is 18 but the cut keeps 15: a 19-character label becomes 15 plus
                // "...", 18 characters in all, while an 18-character label is left as is.
                if (rpcMsgCopyClipboard.Content.ToString().Length > 18)
                {
                    rpcMsgCopyClipboard.Content = rpcMsgCopyClipboard.Content.ToString().Substring(0, 15) + "...";
                }
                else
                {
                    rpcMsgCopyClipboard.Content = rpcMsgCopyClipboard.Content;
                }
                rpcMsgCancel.Visibility = Visibility.Collapsed;
                rpcMsgCancelwithoutDialog.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Collapsed;
            }

            iAlwaysONAccess = AlwaysONAccess;

            // A parent of another Window type makes the cast throw, and the empty catch leaves rpc
            // null; a null parent casts to null without throwing.
            try
            {
                if (iAlwaysONAccess > 0)
                {
                    rpc = (RemotePCSuit)parent;
                }
            }
            catch (Exception)
            {             
            }

            bsuppressMessage = suppressMessage;
            brefresh = refresh;
        }

        //suppressMessage and refresh parameter will be false
        public RPCMessageBox(RemotePCSuit parent, String displayString, String note, int displayType = 1, String header = "CalvaBex Confirmation", int AlwaysONAccess = 0, bool suppressMessage=false, bool refresh=false)
        {
            InitializeComponent();
            m_nDisplayType = displayType;

            bool bSmallText = false;

            if (displayString.Length <= 70)
            {
                bSmallText = true;
            }

            rpcLabel.Text = displayString;
            // A note of "1" selects the taller 235 height; any other value gives 215. The note
            // label is shown in both cases.
            if (note == "1")
            {
                this.Height = 235;
            }
            else
            {
                this.Height = 215;
            }
            NoteForLabel.Visibility = Visibility.Visible;
            if (header == "")
            {
                headingLabel.Content = Properties.strings.String_TonfOutError;
            }
            else
            {
                headingLabel.Content = header;
            }

            if (displayType == 1)
            {
                // Type 1 here uses the normal cancel button labelled with a literal OK, so
                // Button_Click_1 closes it with true.
                rpcMsgCancel.Content = "OK";

                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Collapsed;

                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
                rpcMsgCancel.IsDefault = true;
            }

            // These are separate ifs, but the values exclude each other, so at most one branch
            // runs; types 4 and 5 get no special layout in this constructor.
            if (displayType == 3)
            {
                rpcMsgOk.Content = Properties.strings.Button_Yes;
                rpcMsgCancel.Content = Properties.strings.Button_No;

                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (displayType == 2)
            {
                if (bSmallText)
                {
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            iAlwaysONAccess = AlwaysONAccess;
            // The parent is stored as given, so Button_Click can call back into it without the
            // cast used by the other constructor.
            rpc = parent;
            bsuppressMessage = suppressMessage;
            brefresh = refresh;
        }

        /// <summary>
        /// Builds the About box when type is 2 and the upgrade-account box for any other value; the
        /// message grid is hidden and only the OK button stays visible.
        /// </summary>
        public RPCMessageBox(int type)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            m_nDisplayType = 1;
            aboutType = type;
            MessageGrid.Visibility = Visibility.Collapsed;
            SourceInitialized += WindowIconHelper.RemoveIcon;
            if (type == 2)
            {
                headingLabel.Content = Properties.strings.String_AboutRPC;
                // ProductNewVersion is preferred; a null, empty or whitespace value falls back to
                // ProductVersion. Either way the text reads "<version> ( <ReleaseDate> )".
                string sversion = ini.Read("ProductNewVersion", "General Settings");
                if (!string.IsNullOrWhiteSpace(sversion))
                {
                    version.Text = sversion+ " ( " + ini.Read("ReleaseDate", "General Settings") + " )";
                }
                else
                {
                    version.Text = ini.Read("ProductVersion", "General Settings") + " ( " + ini.Read("ReleaseDate", "General Settings") + " )";
                }
                
                About.Visibility = Visibility.Visible;
                UpgradeGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                headingLabel.Content = Properties.strings.String_UpgradeAccount;
                UpgradeGrid.Visibility = Visibility.Visible;
                About.Visibility = Visibility.Collapsed;
            }

            rpcMsgCancel.Visibility = Visibility.Collapsed;
            rpcMsgOk.Visibility = Visibility.Visible;
            rpcMsgOk.Margin = new Thickness(0, 0, 20, 20);
            rpcMsgCancelwithoutDialog.Visibility = Visibility.Collapsed;
        }
        #endregion Constructor

        #region Events

        /// <summary>
        /// Runs the always-on callback selected by iAlwaysONAccess before setting true. If the
        /// callback throws, including when rpc is null, the inner catch skips DialogResult but
        /// Close still runs.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (iAlwaysONAccess == 1)
                    {
                        rpc.OverRide_AlwayaON_Disable_Method(bsuppressMessage, brefresh);
                    }
                    else if (iAlwaysONAccess == 2)
                    {
                        rpc.Logout_AlwaysON_Disable_Method(bsuppressMessage, brefresh);
                    }
                    else if (iAlwaysONAccess == 3)
                    {
                        rpc.AlwaysON_Disable_Method(bsuppressMessage, brefresh);
                    }

                    DialogResult = true;
                }
                catch (Exception)
                {
                
                }


                // The About cleanup below is still reached after Close, because Close returns to
                // this handler.
                Close();
                if (aboutType == 2)
                {
                    CommonUtilityFunctions.AboutBox = null;
                    aboutType = 0;
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true only for type 1 boxes and false for every other type, then closes.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (aboutType == 2)
            {
                CommonUtilityFunctions.AboutBox = null;
                aboutType = 0;
            }
            if (m_nDisplayType == 1)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
            Close();
        }

        /// <summary>
        /// The result is the Base64 decoding of encPwd read as UTF-8 text; input that isn't valid
        /// Base64 throws FormatException to the caller.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] decbytes = Convert.FromBase64String(encPwd);

            decPwd = Encoding.UTF8.GetString(decbytes);

        }

        /// <summary>
        /// Reads the stored credentials, posts them to the token endpoint and opens the returned
        /// token in the default browser. Every path closes with true except a non-200 reply that
        /// doesn't throw.
        /// </summary>
        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            string username = string.Empty;
            username = ini.Read("Username", "DesktopIconClick");
            string password = string.Empty;
            DecryptPasswords(ini.Read("Password", "DesktopIconClick"), ref password);
            // A whitespace-only username or password skips the request and only writes a log
            // entry.
            if (username.Trim() != string.Empty && password.Trim() != string.Empty)
            {
                try
                {
                    string requestString = "";
                    // Each key and value is URL-encoded so a '&' or '=' in the password can't
                    // break the form body. The result is pure ASCII, so the ASCII encoding below
                    // loses nothing.
                    requestString = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(username) + "&" + HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(password);
                    HttpWebRequest tokenRequest = (HttpWebRequest)WebRequest.Create("https://www.vendor.example/rpcnew/gettoken");
                    tokenRequest.Timeout = 60000;
                    tokenRequest.Method = "POST";

                    byte[] byteData = Encoding.ASCII.GetBytes(requestString);

                    tokenRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength has to be set before GetRequestStream and must match the
                    // number of bytes written to the stream.
                    tokenRequest.ContentLength = byteData.Length;
                    Stream requestStream = tokenRequest.GetRequestStream();
                    requestStream.Write(byteData, 0, byteData.Length);
                    requestStream.Close();
                    // GetResponse throws WebException for error statuses such as 404 or 500, and
                    // that lands in the catch below. The else branch sees only statuses that don't
                    // throw.
                    using (HttpWebResponse oResponse = (HttpWebResponse)tokenRequest.GetResponse())
                    {
                        if (oResponse != null && oResponse.StatusCode == HttpStatusCode.OK)
                        {
                            StreamReader responseStream = new StreamReader(oResponse.GetResponseStream());
                            String result = null;
                            result = responseStream.ReadToEnd();
                            // A blank body, or one containing "error" in any letter case, is
                            // treated as having no token.
                            if (result.Trim() != string.Empty && !result.ToLower().Contains("error"))
                            {

                                System.Diagnostics.Process.Start("https://web1.vendor.example/rpcnew/auto?token=" + result.Trim());
                                RPCSuiteLog.WriteLogFile("Upgrade - Launched");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Token - empty");
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Token not found");
                            // This return skips both DialogResult and Close, so the box stays
                            // open.
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Eception while Redirection for upgrade account: " + ex.Message);
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Username / password - empty");
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application; the check leaves the cursor alone
        /// while this window shows Wait.
        /// </summary>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Uses the same hover pattern as the label handlers, applied to the OK button.
        /// </summary>
        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Uses the same hover pattern, applied to the cancel button.
        /// </summary>
        private void rpcMsgCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void rpcMsgCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Writes capture type 1 under the ID's section before setting the event, so the value is
        /// already on file when a waiter wakes. AutoReset releases one waiter and then resets, and
        /// the Global\ prefix puts the name in the machine-wide namespace.
        /// </summary>
        private void rpcMsgRemote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ini.Write("PrintScreenType", "1", m_macID);
                EventWaitHandle PrintScreenSignal = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + m_macID + "_CalvaBexPrintScreen");
                PrintScreenSignal.Set();
                Close();

            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Follows the same handshake with capture type 2; the window is minimised before the
        /// signal and closed after it.
        /// </summary>
        private void rpcMsgLocal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ini.Write("PrintScreenType", "2", m_macID);
                WindowState = WindowState.Minimized;
                EventWaitHandle PrintScreenSignal = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + m_macID + "_CalvaBexPrintScreen");
                PrintScreenSignal.Set();
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Type 3 also stores the full chosen path. Cancelling the file dialog writes nothing and
        /// leaves the box open.
        /// </summary>
        private void rpcMsSaveas_Click(object sender, RoutedEventArgs e)
        {
            // Code to save the image as BMP,JPEG,PNG formats as defined by user in savefiledialog
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "BMP Image (*.bmp)|*.bmp|" +
                   "GIF Image (*.gif)|*.gif|" +
                   "JPEG Image (*.jpg,*.jpeg,*.jfif,*.jif)|*.jpg;*.jpeg;*.jfif;*.jif|" +
                   "PNG Image (*.png)|*.png|" +
                   "TIFF Image (*.tif,*.tiff)|*.tif;*.tiff";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // FilterIndex is 1-based, so 3 selects the JPEG entry, which matches the default
                // file name.
                dlg.FilterIndex = 3; // default JPEG
                dlg.FileName = "screenshot.jpg";
                if (dlg.ShowDialog() == true)
                {
                    ini.Write("PrintScreenType", "3", m_macID);
                    ini.Write("PrintScreenFilePath", dlg.FileName, m_macID); // Filename along with path

                    RPCSuiteLog.WriteLogFile("PrintScreenFilePath [" + dlg.FileName + "] Macid [" + m_macID + "]");
                    RPCSuiteLog.WriteLogFile(@"PrintScreen Event [Global\" + m_macID + "_CalvaBexPrintScreen]");

                    EventWaitHandle PrintScreenSignal = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + m_macID + "_CalvaBexPrintScreen");
                    PrintScreenSignal.Set();
                    Close();

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ rpcMsSaveas_Click [" + ex.ToString() + "]");
                Close();
            }
        }

        /// <summary>
        /// Follows the same handshake with capture type 4. An exception is swallowed here and,
        /// unlike the other capture handlers, the box then stays open.
        /// </summary>
        private void rpcMsgCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            //To Copy the captured image in clipboard.
            try
            {
                ini.Write("PrintScreenType", "4", m_macID);
                RPCSuiteLog.WriteLogFile(@"PrintScreenClipboard Event [Global\" + m_macID + "_CalvaBexPrintScreen]");
                EventWaitHandle PrintScreenSignal = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\" + m_macID + "_CalvaBexPrintScreen");
                PrintScreenSignal.Set();
                Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button isn't down, and the empty
        /// catch ignores it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Drag the message box, whereever, its not restricting me.

            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Clears the About reference here as well, so closing through the title bar or the
        /// keyboard also resets it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (aboutType == 2)
                {
                    CommonUtilityFunctions.AboutBox = null;
                    aboutType = 0;
                }
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }


        /// <summary>
        /// Returns true only when the message is the connection-error, token-error or
        /// changed-password resource text, and false for any other message. The catch keeps Close
        /// running when DialogResult can't be set, as happens when the window wasn't opened with
        /// ShowDialog.
        /// </summary>
        private void rpcMsgCancelwithoutDialog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((strDisplayContent == Properties.strings.Connect_Error)
                    || (strDisplayContent == Properties.strings.TokenError)
                    || (strDisplayContent == Properties.strings.String_ThePasswordForThisAccountHasBeenChangedMessage))
                {
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Runs for every close path, including the title bar button. It sets true for type 1 boxes
        /// and for the same three messages that make the no-dialog button return true.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (m_nDisplayType == 1)
                {
                    DialogResult = true;
                }

                if ((strDisplayContent == Properties.strings.Connect_Error)
                    || (strDisplayContent == Properties.strings.TokenError)
                    || (strDisplayContent == Properties.strings.String_ThePasswordForThisAccountHasBeenChangedMessage))
                {
                    // Message contained with Run Time Module - Message shouldn't be closed without any user interaction
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Msgbox closing [" + ex.ToString() + "]");
            }
        }

        #endregion Events
    }
}
