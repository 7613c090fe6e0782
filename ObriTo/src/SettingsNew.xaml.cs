/*
 * Shows a status window for one machine entry from a group list, passed in through
 * GetContextMenuClickedItem after construction. That call decodes the entry's notes into the rich
 * text box and turns its numeric status and last-access timestamp into status, inactivity and
 * last-session text through GetStatus and the date helpers. Status 2 also disables the remove
 * button. Clicking the notes area opens a modal NotesWindow over this one, and clicking remove
 * only sets a static App flag and closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using ObriTo.Common;
using System.Globalization;
using System.Windows.Resources;
using System.Threading;
using ObriTo.Properties;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for SettingsNew.xaml
    /// </summary>
    public partial class SettingsNew : Window
    {
        /// <summary>
        /// Raised by the Texboxtext setter with that property's name; NotifyPropertyChanged does
        /// nothing when no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The entry being shown; it must be set before GetStatus or either notes handler runs,
        /// because they read it directly.
        /// </summary>
        public GroupListDataModel ContextMenuClickedItem;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// These fields start as the localized unknown text and keep their last values if an update
        /// fails partway.
        /// </summary>
        private string sComputerName = strings.UNKNOWN;
        private string sCurrentUser = strings.UNKNOWN;
        private string sOSVersion = strings.UNKNOWN;
        private string sStatus = strings.UNKNOWN;
        private string sActivity = strings.UNKNOWN;
        private string sLastSession = strings.UNKNOWN;
        IniFile ini = new IniFile("RPCSettings.ini");
        
        private string _texboxtext = string.Empty;
        /// <summary>
        /// Any exception during setup is logged and swallowed, so the window can still be returned
        /// partly built.
        /// </summary>
        public SettingsNew()
        {
            try
            {
                // This render mode applies to the whole process, not only this window, and is set
                // before the XAML is loaded.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                // SourceInitialized fires once the native window handle exists, which is when the
                // handler can act on the window.
                this.SourceInitialized += new EventHandler(WindowIconHelper.RemoveIcon);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception While Intializing SettingsNew(): " + ex.ToString());
            }
        }

        public string Texboxtext
        {
            get { return _texboxtext; }
            set
            {
                _texboxtext = value;
                this.NotifyPropertyChanged("Texboxtext");
            }
        }
        private void RemoveComputerButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RemoveComputerButton.Foreground = new SolidColorBrush(Colors.White);
        }

        private void RemoveComputerButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the non-hover foreground that MouseEnter replaced with white.
            RemoveComputerButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 100, 94));
        }
        #region Properties

        /// <summary>
        /// Call this before the window is shown; it is the only place the displayed entry and its
        /// derived texts are filled in.
        /// </summary>
        public void GetContextMenuClickedItem(GroupListDataModel FromContextMenu)
        {
            ContextMenuClickedItem = FromContextMenu;
            // The stored comments are Base64-encoded; the decoded text replaces whatever the notes
            // box held before.
            var Notes = Utilities.ConvertFromBase64(ContextMenuClickedItem.Comments, "0");
            EditNotesBox1.Document.Blocks.Clear();
            EditNotesBox1.AppendText(Notes);
            try
            {
                // Failures here are logged, and the status, activity and last-session fields then
                // keep their earlier values.
                GetStatus(ContextMenuClickedItem.MachineStatus, ContextMenuClickedItem.HostLastAccessEndTime, ref sStatus, ref sActivity, ref sLastSession);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception While Reading Status Values: " + ex.ToString());
            }
            LoadRemoveButton(ContextMenuClickedItem.MachineStatus);
            UserActivity.Text = sActivity;
            LastSession.Text = strings.Remote_Session + " " + sLastSession;
            Status.Text = sStatus;
        }
        /// <summary>
        /// Measures the text with the block's own font settings; only when it is wider than the set
        /// Width does the block get an ellipsis and a tooltip with the full text. An auto Width is
        /// NaN, so the comparison is false and nothing changes.
        /// </summary>
        private void GetTooltip(TextBlock textBlock)
        {
            Typeface testFont = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            FormattedText formattedText = new FormattedText(
                       textBlock.Text,
                       Thread.CurrentThread.CurrentCulture,
                       textBlock.FlowDirection,
                       testFont,
                       textBlock.FontSize,
                       textBlock.Foreground);
            if (formattedText.Width > textBlock.Width)
            {
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                textBlock.ToolTip = textBlock.Text;
            }
        }
        /// <summary>
        /// Fills the three out strings from the entry's status: 1 shows online with inactivity and
        /// last-session times, 2 shows the in-session text in all three, and any other value shows
        /// offline with the same time texts as 1.
        /// </summary>
        private void GetStatus(int MachineStatus, string HostLastAccessEndTime, ref string sStatus, ref string sActivity, ref string sLastSession)
        {
            if (ContextMenuClickedItem.MachineStatus == 1)
            {
                sStatus = strings.String_Online;
                sActivity = strings.Inactive_For + " " + GetDifferenceDateTime(HostLastAccessEndTime);
                sLastSession = GetFormattedDateTime(HostLastAccessEndTime);
            }
            else if (ContextMenuClickedItem.MachineStatus == 2)
            {
                sStatus = strings.String_InSession;
                sActivity = strings.String_InSession;
                sLastSession = strings.String_InSession;
            }
            else
            {
                sStatus = strings.String_Offline;
                sActivity = strings.Inactive_For + " " + GetDifferenceDateTime(ContextMenuClickedItem.HostLastAccessEndTime.ToString());
                sLastSession = GetFormattedDateTime(ContextMenuClickedItem.HostLastAccessEndTime).ToString();
            }
        }
        /// <summary>
        /// Status 2 is the in-session case, so the remove button is styled as disabled and turned
        /// off; every other status enables it.
        /// </summary>
        private void LoadRemoveButton(int MachineStatus)
        {
            if (MachineStatus == 2)
            {
                RemoveComputerButton.Style = (Style)this.Resources["RemoveButtonDisable"];
                RemoveComputerButton.IsEnabled = false;
            }
            else
            {
                RemoveComputerButton.Style = (Style)this.Resources["RemoveButtonEnable"];
                RemoveComputerButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Expects a pipe-separated value whose first three parts are computer name, OS version and
        /// current user, in that order. With fewer than three parts, or an empty value, the refs
        /// stay unchanged, and extra parts are ignored.
        /// </summary>
        private void GetFlag8Values(string flag8, ref string sComputerName, ref string sOSVersion, ref string sCurrentUser)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("Flag8 Value: " + flag8);
                if (!string.IsNullOrEmpty(flag8))
                {
                    string[] sSplit = flag8.Split('|');
                    if (sSplit.Length >= 3)
                    {
                        sComputerName = sSplit[0];
                        sOSVersion = sSplit[1];
                        sCurrentUser = sSplit[2];
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception While Reading Flag8 Values: " + ex.ToString());
            }
        }
        /// <summary>
        /// The window does not remove anything itself; it records the request in a static App flag
        /// and closes.
        /// </summary>
        private void RemoveComputerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.IsRemoveCalledFromSettings = true;
                RPCSuiteLog.WriteLogFile("Remove Machince set true from Settings and Started");
                this.Close();
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Remove Machine from Settings [" + Ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Turns a 14-digit yyyyMMddHHmmss timestamp into local "yyyy-MM-dd, HH:mm:ss" text. Blank
        /// or unparsable input gives the localized unknown text.
        /// </summary>
        private string GetFormattedDateTime(string dateTimeString)
        {
            string FormattedDateTime = string.Empty;

            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    DateTime DT = DateTime.ParseExact(dateTimeString.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    // ParseExact without styles yields an Unspecified kind, which ToLocalTime
                    // treats as UTC, so the stored timestamp is read as UTC.
                    DateTime LocalTime = DT.ToLocalTime();
                    FormattedDateTime = string.Format("{0:yyyy-MM-dd, HH:mm:ss}", LocalTime);
                }
                catch (Exception Ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception parsing date and time for " + dateTimeString + " : Error: " + Ex.Message);
                    FormattedDateTime = strings.UNKNOWN;
                }
            }
            else
            {
                FormattedDateTime = strings.UNKNOWN;
            }
            return FormattedDateTime;
        }
        /// <summary>
        /// Returns how long ago the UTC timestamp was, as at most two units. For example, 9 days 3
        /// hours gives only the day count, 2 days 5 hours gives "2 days 5 hours", 0 hours 4 minutes
        /// 7 seconds gives minutes and seconds, and 40 seconds gives seconds alone.
        /// </summary>
        private string GetDifferenceDateTime(string dateTimeString)
        {
            string FormattedDateDiff = string.Empty;
            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    DateTime DT = DateTime.ParseExact(dateTimeString.Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    DateTime LocalTime = DT.ToLocalTime();
                    // A timestamp in the future gives a negative span, so no unit count is above
                    // zero and the result is a negative seconds value.
                    TimeSpan timeSpan = DateTime.Now - LocalTime;
                    int days = timeSpan.Days;
                    int hours = timeSpan.Hours;
                    int minutes = timeSpan.Minutes;
                    int seconds = timeSpan.Seconds;
                    // Past a week only whole days are shown; under that, the largest nonzero unit
                    // is paired with the next smaller one.
                    if (days > 6)
                        FormattedDateDiff = GetGrammaticalType(days, "day");
                    else if (days > 0)
                        FormattedDateDiff = GetGrammaticalType(days, "day") + " " + GetGrammaticalType(hours, "hour");
                    else if (hours > 0)
                        FormattedDateDiff = GetGrammaticalType(hours, "hour") + " " + GetGrammaticalType(minutes, "minute");
                    else if (minutes > 0)
                        FormattedDateDiff = GetGrammaticalType(minutes, "minute") + " " + GetGrammaticalType(seconds, "second");
                    else
                        FormattedDateDiff = GetGrammaticalType(seconds, "second");
                }
                catch (Exception Ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception GetDifferenceDateTime " + dateTimeString + " : Error: " + Ex.Message);
                    FormattedDateDiff = strings.UNKNOWN;
                }
            }
            else
            {
                FormattedDateDiff = strings.UNKNOWN;
            }
            return FormattedDateDiff;
        }

        /// <summary>
        /// Picks the singular localized unit only when Value is exactly 1, so 0 and negative counts
        /// use the plural. An unknown Type returns an empty string.
        /// </summary>
        private string GetGrammaticalType(int Value, string Type)
        {
            if (Value == 1)
            {
                switch (Type)
                {
                    case "second":
                        return Value.ToString() + " " + strings.second;
                    case "minute":
                        return Value.ToString() + " " + strings.minute;
                    case "hour":
                        return Value.ToString() + " " + strings.Hour;
                    case "day":
                        return Value.ToString() + " " + strings.day;
                    default:
                        return "";
                }

            }
            else
            {
                switch (Type)
                {
                    case "second":
                        return Value.ToString() + " " + strings.String_Seconds;
                    case "minute":
                        return Value.ToString() + strings.String_Minutes;
                    case "hour":
                        return Value.ToString() + " " + strings.hours;
                    case "day":
                        return Value.ToString() + strings.String_Days;
                    default:
                        return "";
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the notes editor as a modal child. It is centered on this window, or on the screen
        /// when this window is minimized.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            NotesWindow view = new NotesWindow(ContextMenuClickedItem, this);
            if (this == null)
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    view.Owner = this;
                    // Dims this window while the dialog is open; the opacity is restored after
                    // ShowDialog returns.
                    this.Opacity = 0.300;
                }
                else
                {
                    view.Owner = this;
                    view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.300;
                }
            }
            view.ShowDialog();
            this.Opacity = 1;
            // Setting Topmost on and then straight off brings this window to the front without
            // leaving it always on top.
            this.Topmost = true;
            this.Topmost = false;
        }

        private void RichTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {

            
        }

        private void EditNotesBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            
        }

        private void EditNotesBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

         
        }

        /// <summary>
        /// Same modal notes flow as Button_Click, started by clicking the notes panel instead of
        /// the button.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NotesWindow view = new NotesWindow(ContextMenuClickedItem, this);
            if (this == null)
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    view.Owner = this;
                    this.Opacity = 0.300;
                }
                else
                {
                    view.Owner = this;
                    view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.300;
                }
            }
            view.ShowDialog();
            this.Opacity = 1;
            this.Topmost = true;
            this.Topmost = false;
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, not only this panel, until
            // MouseLeave resets it.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaves a wait cursor on this window alone so the hover reset does not hide a busy
            // state.
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

         
    }
}
