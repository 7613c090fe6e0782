/*
 * Collects a new computer name in a small dialog, checks it and closes with the result left in
 * public fields. OK runs TryRename inside HDOk_Click, which holds Wait true for the call and logs
 * any exception. Each failed check refocuses the text box, shows a localized error and returns, so
 * the window stays open. A passing name is trimmed into computerName and message becomes
 * "success", while Cancel sets message to "cancel"; both set these fields before Close, so they
 * are in place once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Text.RegularExpressions;
using ObriTo.Common; 
using ObriTo;
using System.Collections.Generic;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for HostDescForAutoEnable.xaml
    /// </summary>
    public partial class HostDescForAutoEnable : Window
    {
        //Global Var Declaration
        public string message = string.Empty;
        /// <summary>
        /// Holds the trimmed accepted name and stays empty unless every check in TryRename passed.
        /// </summary>
        public string computerName = string.Empty;
        /// <summary>
        /// True only while HDOk_Click runs TryRename; the finally block resets it even if TryRename
        /// throws.
        /// </summary>
        public bool Wait;
        
        /// <summary>
        /// Name from the previous attempt; TryRename rejects a new name equal to it, ignoring case
        /// and surrounding spaces.
        /// </summary>
        public string PrevComputerName = string.Empty;
        List<ObriTo.Common.WolMachineDetails> PotentialMachineDetailsList = new List<ObriTo.Common.WolMachineDetails>();
        IniFile ini = new IniFile("RPCSettings.ini");
        WebSocketClient.RPCWebSocketClient webSockForHostList = null;

        public HostDescForAutoEnable()
        {
            // RenderOptions.ProcessRenderMode is static, so this switches the whole process to
            // software rendering, not just this window.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            this.SourceInitialized += new EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);
        }

        /// <summary>
        /// Reopens the dialog after a rejected attempt, with the box prefilled with that name and
        /// the window grown to 230 so the error text has room.
        /// </summary>
        public HostDescForAutoEnable(string lastComputerName, string error)
        {
            InitializeComponent();
            PrevComputerName = lastComputerName;
            NewComputerName.Text = lastComputerName;
            this.Height = 230;
            ErrorMessage.Visibility = Visibility.Visible;
            ErrorMessage.Text = error;
        }

        private static bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            Regex rg = new Regex("^[a-zA-Z0-9_ '-]+$");
            return rg.IsMatch(strToCheck);
        }

        /// <summary>
        /// \p{Cs} matches UTF-16 surrogate code units, so any character outside the Basic
        /// Multilingual Plane, most emoji among them, is rejected, as are '|' and ':'.
        /// </summary>
        private static bool isEmojiCharacter(string strToCheck)
        {
            if (strToCheck.Contains("|"))
                return true;

            if (strToCheck.Contains(":"))
                return true;
            Regex sEmojiCheck = new Regex(@"\p{Cs}");
            return sEmojiCheck.IsMatch(strToCheck);
        }

        private void HDOk_Click(object sender, RoutedEventArgs e)
        {
            Wait = true;
            try
            {
               TryRename();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception renaming: " + ex.ToString());
            }
            finally
            {
                Wait = false;
            }
            // Runs after the finally block, so the arrow cursor comes back whether TryRename
            // succeeded, returned early or threw.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        void TryRename()
        {
            if (string.IsNullOrEmpty(NewComputerName.Text))
            {
                NewComputerName.Focus();
                ErrorMessage.Text = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                ErrorMessage.FontSize = 10;
                RPCSuiteLog.WriteLogFile(ObriTo.Properties.strings.String_ComputerNameCannotBlank);
                return;
            }

            // Runs before the length check, so " Host " entered after "host" trims and lowercases
            // to the same text and gets the already-exists error.
            if (NewComputerName.Text.ToLower().Trim() == PrevComputerName.ToLower().Trim())
            {
                this.Cursor = Cursors.Arrow;
                NewComputerName.Focus();
                ErrorMessage.FontSize = 10;
                ErrorMessage.Text = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                RPCSuiteLog.WriteLogFile(ObriTo.Properties.strings.String_EnterDiffComputerName);
                return;
            }
            if (isEmojiCharacter(NewComputerName.Text))
            {
                this.Cursor = Cursors.Arrow;
                NewComputerName.Focus();
                ErrorMessage.FontSize = 10;
                ErrorMessage.Text = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                RPCSuiteLog.WriteLogFile(ObriTo.Properties.strings.Strings_ComputerNameEmojis);
                return;
            }
            // Trimmed length must be 1 to 50: 51 trimmed characters fail here, as does a name of
            // only spaces that got past the earlier checks; the box is left holding the trimmed
            // text.
            if ((NewComputerName.Text.Trim().Length < 1) || (NewComputerName.Text.Trim().Length > 50))
            {
                NewComputerName.Focus();
                ErrorMessage.FontSize = 10;
                ErrorMessage.Text = ObriTo.Properties.strings.String_ComputerName1to50Char;
                NewComputerName.Text = NewComputerName.Text.Trim();
                RPCSuiteLog.WriteLogFile(ObriTo.Properties.strings.String_ComputerName1to50Char);
                return;
            }
            computerName = NewComputerName.Text.Trim();
            
            Mouse.OverrideCursor = Cursors.Arrow;
            message = "success";
            this.Close();
            return;
        }

        private void HDCancel_Click(object sender, RoutedEventArgs e)
        {
            message = "cancel";
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the window be dragged from any point and throws if the left button
                // is no longer down, so the exception is swallowed.
                this.DragMove();
            }
            catch (Exception ex)
            {
            }
        }

        private void HDOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // OK and Cancel show a hand on hover and an arrow on leave through the
            // application-wide Mouse.OverrideCursor, unless the window's own cursor is Wait.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void HDOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void HDCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void HDCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
