/*
 * A WPF control that collects an email address, an optional contact number and a message, checks
 * them, and hands them to a background thread that sends an error report. On load it may fill the
 * email from an ini flag and username, then place focus. Input and paste handlers keep the contact
 * number to digits and '+' and cap the message at 1000 characters. CheckEmailIdLength shortens a
 * long address with "..." to fit the box and keeps the whole one in _fullEmailText, which Validate
 * and btnSend_Click read in place of the shown text. Back and Cancel both lead to
 * ReturnFromSendErrorReport, which picks the next screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Security.Policy;
using System.Windows.Interop;
using System.Windows.Threading;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for SendErrorReport.xaml
    /// </summary>
    public partial class SendErrorReport : UserControl, IDisposable
    {
        /// <summary>
        /// Only flag that Dispose changes; once set, later calls do nothing.
        /// </summary>
        private bool disposedValue = false;   // To detect redundant calls
        /// <summary>
        /// Control shown before this one, stored by UpdatePreviousUserControl.
        /// ReturnFromSendErrorReport goes back to it, and on a non-regular host shows NoUserControl
        /// when it is null.
        /// </summary>
        private object previousUserControlObject;
        /// <summary>
        /// Whole, untrimmed address. The text box may hold a shortened copy ending in "...", so
        /// this is read instead whenever it is not empty.
        /// </summary>
        private string _fullEmailText;
        /// <summary>
        /// Last key seen by txtFBMessage_PreviewKeyDown; txtFBMessage_TextChanged reads it to tell
        /// an Enter that went past the limit from other input.
        /// </summary>
        Key _lastKey;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~SendErrorReport()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer only calls Dispose(false), so suppressing it after an explicit Dispose
            // skips that second call.
            GC.SuppressFinalize(this);
        }

        #region Constructor
        public SendErrorReport()
        {
            // ProcessRenderMode applies to the whole process, not only this control, and it is set
            // here before InitializeComponent builds the XAML tree.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            this.InitializeComponent();
        }
        #endregion

        #region Events
        private void ucSendErrorReport_Loaded(object sender, RoutedEventArgs e)
        {
            // When the flag reads exactly "true", the saved username fills the email box. An empty
            // name leaves focus on the email box; otherwise the address is fitted to the box and
            // focus moves on to the message.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                txtEmailAddress.Text = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (string.IsNullOrEmpty(txtEmailAddress.Text))
                {
                    lblemailAddress.Visibility = Visibility.Visible;
                    txtEmailAddress.Focus();
                    Keyboard.Focus(txtEmailAddress);
                }
                else
                {
                    // With no tooltip yet, this stores the loaded name as _fullEmailText and
                    // replaces the shown text with a fitted copy if it is too wide.
                    CheckEmailIdLength();

                    lblemailAddress.Visibility = Visibility.Visible;
                    txtFBMessage.Focus();
                    Keyboard.Focus(txtFBMessage);
                }
            }
            else
            {
                txtEmailAddress.Focus();
                Keyboard.Focus(txtEmailAddress);
            }

            // Regular hosts get no Back button, but Cancel still reaches the same return path.
            if (RemotePCMainUI.GetInstance.IsRegularHost())
            {
                btnBack.Visibility = Visibility.Collapsed;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            ReturnFromSendErrorReport();
        }
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result from the network check ends the click before the error text or
                // the cursor is touched.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                txtError.Text = string.Empty;
                // Validate sets the cursor back to null on each failing check; the success path
                // leaves the wait cursor in place.
                Mouse.OverrideCursor = Cursors.Wait;
                string strUsername = txtEmailAddress.Text;

                if (Validate() == true)
                {
                    // This prefers the stored whole address, so the report gets it rather than the
                    // shortened text in the box.
                    if (!string.IsNullOrEmpty(_fullEmailText))
                    {
                        strUsername = _fullEmailText;
                    }
                    string errmsg = txtFBMessage.Text;
                    // All values are read from the controls here on the UI thread and passed as
                    // arguments, so the worker method reads no control. The thread is stored by
                    // ref in the main UI's thread list.
                    ThreadFunctions.CreateMultipleParametersThread(SendErrorReportInBackground, ref RemotePCMainUI.GetInstance.objListOfThreads.SendErrorReportThread, strUsername, txtContactNumber.Text, errmsg);
                }
            }
            catch (Exception E)
            {
                Log.WriteLogFile("Exception @ btnSend_Click -SendReport " + E.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread with dynamic arguments, so SendReport is bound at run time.
        /// Exceptions are caught and logged here rather than left to escape the worker.
        /// </summary>
        private void SendErrorReportInBackground(dynamic username, dynamic contactNo, dynamic errorMsg)
        {
            try
            {
                using (SendErrorReportHelper SendErrorReportHelper1 = new SendErrorReportHelper())
                {
                    // A new helper is created for each send and disposed as soon as SendReport
                    // returns.
                    SendErrorReportHelper1.SendReport(username, contactNo, "", errorMsg, true, "");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ SendErrorReportInBackground: " + ex.ToString());
            }
        }

        public void ReturnFromSendErrorReport()
        {
            // On a regular host that is already configured, the window is hidden. If it is not
            // configured, the ini flag being "true" sends sub-users and sub-admins to
            // EchoNodeControl and other users to ConfigureAlwaysON; without the flag, the stored
            // previous control is restored.
            if (RemotePCMainUI.GetInstance.IsRegularHost())
            {
                if (!RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    if (RemotePCMainUI.GetInstance.ObjUt.SubUser || RemotePCMainUI.GetInstance.ObjUt.SubAdmin)
                    {
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.EchoNodeControl, null, true);
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.UpdateDisplayUserControl(previousUserControlObject);
                        }
                    }
                    else
                    {
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.UpdateDisplayUserControl(previousUserControlObject);
                        }
                    }
                }
                else
                {
                    RemotePCMainUI.GetInstance.Hide();
                }
            }
            else
            {
                // Non-regular hosts return to the stored control, or to NoUserControl if none was
                // stored.
                if (previousUserControlObject == null)
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                else
                    RemotePCMainUI.GetInstance.UpdateDisplayUserControl(previousUserControlObject);
            }
            // Runs after every branch, including the one that hides the window.
            RemotePCMainUI.GetInstance.ClearCursor();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnFromSendErrorReport();
        }

        private void txtEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit in the email or contact box removes a shown validation message; the same
            // check avoids rewriting an already empty error.
            if (!string.IsNullOrWhiteSpace(txtError.Text))
            {
                txtError.Text = string.Empty;
            }
        }

        private void txtContactNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(txtError.Text))
            {
                txtError.Text = string.Empty;
            }
        }
        
        
        private void txtEmailAddressFocus_Click(object sender, RoutedEventArgs e)
        {
            lblemailAddress.Visibility = Visibility.Visible;
            // The caret is put after the last character so clicking a filled box continues at the
            // end of the address.
            if (!string.IsNullOrEmpty(txtEmailAddress.Text))
            {
                txtEmailAddress.CaretIndex = txtEmailAddress.Text.Length;
            }
        }

        private void txtContactNumberFocus_Click(object sender, RoutedEventArgs e)
        {
            lblcontactNumber.Visibility = Visibility.Visible;
        }

        private void txtFBMessageFocus_Click(object sender, RoutedEventArgs e)
        {
            lblmessage.Visibility = Visibility.Visible;
        }

        private void txtEmailAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box hides its label again. Otherwise the address is re-fitted each time
            // focus leaves, which also picks up edits into _fullEmailText.
            if (string.IsNullOrWhiteSpace(txtEmailAddress.Text))
            {
                lblemailAddress.Visibility = Visibility.Hidden;
                return;
            }
            CheckEmailIdLength();
        }

        private void txtContactNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtContactNumber.Text))
            {
                lblcontactNumber.Visibility = Visibility.Hidden;
            }
        }

        private void txtFBMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtFBMessage.Text))
            {
                lblmessage.Visibility = Visibility.Hidden;
            }
        }
        
        private void contactNumberLabel_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The whole chunk is rejected if any character is not a digit or '+', so "5a" adds
            // nothing, not even the 5.
            Regex regex = new Regex("[^0-9+]+");  // allow only numbers and '+'
            e.Handled = regex.IsMatch(e.Text);
        }
        
        private void txtContactNumber_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Replaces WPF's own paste. Only digits, '+' and whitespace are kept, so "+12 (34) 56"
            // becomes "+12 34 56". The kept text replaces the selection, is cut to MaxLength, and
            // the caret goes after it.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = (string)e.DataObject.GetData(typeof(string));

                // Filter out invalid characters
                string validText = FilterContactNumberInput(pastedText);

                // If nothing valid is left, the paste is cancelled and the text stays as it was.
                if (validText.Length == 0)
                {
                    // Cancel pasting if no valid characters
                    e.CancelCommand();
                    return;
                }

                // Get textbox
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    // Taken before Text is assigned, since assigning Text changes the selection.
                    int caretIndex = textBox.SelectionStart;
                    // SelectionStart is still the original one here because Text is not yet
                    // assigned, so Remove and then Insert at the same index replace the selection.
                    string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                    newText = newText.Insert(textBox.SelectionStart, validText);

                    // Enforce maximum length
                    if (newText.Length > textBox.MaxLength)
                        newText = newText.Substring(0, textBox.MaxLength);

                    textBox.Text = newText;
                    // Min keeps the caret in range when the MaxLength cut removed part of the
                    // pasted text.
                    textBox.SelectionStart = Math.Min(caretIndex + validText.Length, textBox.Text.Length);
                }

                // Cancelled after a successful manual insert too, since letting the default paste
                // run would insert the text a second time.
                e.CancelCommand(); // prevent WPF default paste
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool IsContactNumberInputValid(string input)
        {
            foreach (char c in input)
            {
                if (!char.IsDigit(c) && c != '+')
                    return false;
            }
            return true;
        }

        // Filter pasted text to only digits, '+' and whitespace
        private string FilterContactNumberInput(string input)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in input)
            {
                if (char.IsDigit(c) || c == '+' || char.IsWhiteSpace(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decides whether the box holds user text or the last trimmed copy. With no tooltip,
        /// nothing was trimmed, so the box text becomes the full address. A tooltip plus text that
        /// no longer equals the trimmed form of _fullEmailText means the user edited it, so it also
        /// becomes the full address. Otherwise the stored address is kept. The result is then
        /// re-fitted, and the tooltip shows the whole address only when it was shortened.
        /// </summary>
        private void CheckEmailIdLength()
        {
            if (txtEmailAddress.ToolTip == null || txtEmailAddress.Text != TrimTextToFit(txtEmailAddress, _fullEmailText, 316))
                _fullEmailText = txtEmailAddress.Text;
            txtEmailAddress.ToolTip = null; // Reset tooltip

            try
            {
                string trimmedText = TrimTextToFit(txtEmailAddress, _fullEmailText, 316);
                txtEmailAddress.Text = trimmedText;

                if (trimmedText != _fullEmailText)
                {
                    txtEmailAddress.ToolTip = _fullEmailText;
                }

                // Scrolls back to the start so the beginning of the address stays visible after
                // the text is replaced.
                txtEmailAddress.ScrollToHome();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CheckEmailIdLength exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Measures text in the box's own font and size. It returns the text unchanged if it fits
        /// in maxWidth minus the left and right padding; with 316 and padding 5 + 5 that leaves
        /// 306. Otherwise it drops one character at a time from the end, appends "..." and returns
        /// the first candidate that fits. An empty or null input gives "".
        /// </summary>
        private string TrimTextToFit(TextBox textBox, string text, double maxWidth)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            // Prepare typeface
            Typeface typeface = new Typeface(
                textBox.FontFamily,
                textBox.FontStyle,
                textBox.FontWeight,
                textBox.FontStretch);

            // Measure text
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeface,
                textBox.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display);

            // Account for padding
            double availableWidth = maxWidth - (textBox.Padding.Left + textBox.Padding.Right);

            if (formattedText.Width <= availableWidth)
                return text; // No need to trim

            // Trim until it fits, starting from the end
            for (int i = text.Length - 1; i > 0; i--)
            {
                string trimmed = text.Substring(0, i) + "...";

                var testFormatted = new FormattedText(
                    trimmed,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    textBox.FontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    TextFormattingMode.Display);

                if (testFormatted.Width <= availableWidth)
                    return trimmed;
            }

            return "...";
        }
        #endregion

        /// <summary>
        /// Checks run in this order, and the first failure stops: empty email box, address not
        /// matching the pattern, empty message. Each failure focuses the field, puts its message in
        /// txtError and clears the wait cursor. The contact number is not checked.
        /// </summary>
        private bool Validate()
        {
            bool isValid = false;
            string strEmailAddress = txtEmailAddress.Text;
            if (string.IsNullOrEmpty(strEmailAddress))
            {
                txtEmailAddress.Focus();
                txtError.Text = GalviRio.Properties.strings.String_EnterEmailAddress;
                Mouse.OverrideCursor = null;
                return isValid;
            }

            // The emptiness test above used the shown text; the pattern test below uses the whole
            // address when one is stored.
            if (!string.IsNullOrEmpty(_fullEmailText)) 
            {
                strEmailAddress = _fullEmailText;
            }

            // Only surrounding whitespace is trimmed before the case-insensitive match, which is
            // anchored at both ends with \A and \Z.
            if (!Regex.IsMatch(strEmailAddress.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase)
                )
            {
                txtEmailAddress.Focus();
                txtError.Text = GalviRio.Properties.strings.String_EnterValidEmailAddress;
                Mouse.OverrideCursor = null;
                return isValid;
            }

            if (string.IsNullOrEmpty(txtFBMessage.Text))
            {
                txtError.Text = GalviRio.Properties.strings.String_EnterMessageErrorReport;
                txtFBMessage.Focus();
                Mouse.OverrideCursor = null;
                return isValid;
            }
            isValid = true;
            return isValid;
        }

        /// <summary>
        /// Stores the control that ReturnFromSendErrorReport brings back.
        /// </summary>
        public void UpdatePreviousUserControl(object userControlObject)
        {
            previousUserControlObject = userControlObject;
        }

        private void txtFBMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                if (tb == null) return;

                const int maxLength = 1000;

                // Over 1000 characters, the text is cut to its first 1000 and the caret is moved
                // to the end.
                if (tb.Text.Length > maxLength)
                {
                    // If user is typing Enter → trim message, no error
                    if (_lastKey == Key.Return)
                    {
                        // Assigning Text fires this handler again; that nested call sees 1000
                        // characters and clears the error.
                        tb.Text = tb.Text.Substring(0, maxLength);
                        txtError.Text = string.Empty;
                    }
                    else
                    {
                        // normal typing case → trim + show error
                        tb.Text = tb.Text.Substring(0, maxLength);
                        // The error is set after the assignment, so the nested TextChanged call
                        // that clears it has already run and cannot wipe it.
                        txtError.Text = GalviRio.Properties.strings.Strings_Error1000characters;
                    }

                    tb.CaretIndex = tb.Text.Length;
                }
                else if (tb.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Last().Length <= 1)
                {
                    // line has 1 or fewer chars → keep no error
                    txtError.Text = string.Empty;
                }
                else if (tb.Text.Length <= maxLength)
                {
                    txtError.Text = string.Empty;
                }
                // Counts UTF-16 characters, so it can differ from the text-element count that
                // PreviewTextInput uses; one emoji counts 2 here but 1 there.
                CharCountText.Text = tb.Text.Length.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ex @ txtFBMessage_TextChanged [" + ex + "]");
            }
        }

        private void txtFBMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Stored before the null check and before the limit test, so TextChanged always
                // sees the latest key.
                _lastKey = e.Key;
                TextBox tb = sender as TextBox;
                if (tb == null)
                    return;
                // At 1000 or more characters, Space is swallowed with the limit error as well as
                // being checked in PreviewTextInput.
                if (tb.Text.Length >= 1000)
                {
                    if (e.Key == Key.Space)
                    {
                        e.Handled = true;
                        txtError.Text = GalviRio.Properties.strings.Strings_Error1000characters;
                    }
                }

                if (e.Key == Key.Return)
                {
                    txtError.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ex @ txtFBMessage_PreviewKeyDown [" + ex + "]");
            }
        }

        private void txtFBMessage_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Message paste does no character filtering. It splices the clipboard text over the
            // selection, cuts to MaxLength and places the caret after the inserted text; the 1000
            // cap is then applied by TextChanged.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string clipboardText = (String)e.DataObject.GetData(typeof(String));

                // then Paste manually:
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    int caretIndex = textBox.SelectionStart;

                    // Insert pasted text at the caret position, replacing selection
                    string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                    newText = newText.Insert(caretIndex, clipboardText);

                    // Enforce maximum length if needed
                    if (newText.Length > textBox.MaxLength)
                        newText = newText.Substring(0, textBox.MaxLength);

                    textBox.Text = newText;
                    textBox.SelectionStart = Math.Min(caretIndex + clipboardText.Length, textBox.Text.Length);
                }

                // The text was already set by hand, so the default paste is cancelled to avoid
                // inserting it twice.
                e.CancelCommand(); // prevent default paste
            }
            else
            {
                // Non-text clipboard content is refused.
                e.CancelCommand();
            }
        }

        private void txtFBMessage_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            const int maxLength = 1000;
            // Counts text elements, so a surrogate pair or a base letter with combining marks
            // counts as one.
            StringInfo currentInfo = new StringInfo(textBox.Text);
            int currentLength = currentInfo.LengthInTextElements;

            StringInfo inputInfo = new StringInfo(e.Text);
            int inputLength = inputInfo.LengthInTextElements;
            // Input that would go past 1000 is dropped whole, not partly. For example, 999 present
            // plus 2 incoming gives 1001, so both are blocked.
            if (currentLength + inputLength > maxLength)
            {
                e.Handled = true; 
                txtError.Text = GalviRio.Properties.strings.Strings_Error1000characters;
            }
        }
    }
}
