/*
 * Shows a small movable dialog that tells the user how many monitors a remote machine has, with
 * the machine name as its title. The constructor fills both text blocks from its two string
 * arguments. The OK button can save an opt-out flag to the configuration INI before closing, while
 * the close button only closes. Each event handler catches and logs its own exceptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for MultipleMonitorMsg.xaml
    /// </summary>
    public partial class MultipleMonitorMsg : Window
    {
        public MultipleMonitorMsg(string machineName, string numberOfMonitors)
        {
            // This render mode applies to the whole process, not just this window, so every WPF
            // window drawn afterwards renders in software; it is set before InitializeComponent
            // builds the visuals.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            tbMultiMonitorTitle.Text = machineName;
            // Joins two localized strings around the count with single spaces, inserting
            // numberOfMonitors exactly as given, e.g. "3" yields the first string, a space, 3, a
            // space, then the second string.
            tbMonitorMsg.Text = Properties.strings.String_RemoteComputerHas + " " + numberOfMonitors + " " + Properties.strings.String_SwitchMonitorPopUpMessage;
        }

        #region MultiMonitorHeader_ToolTipOpening
        /// <summary>
        /// Lets the header tooltip show only when the title is clipped: the text is measured with
        /// the block's own font settings, and if that width fits within the rendered width the
        /// event is marked handled, which cancels the tooltip.
        /// </summary>
        private void MultiMonitorHeader_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            try
            {
                TextBlock mon = sender as TextBlock;
                Typeface typeface1 = new Typeface(mon.FontFamily, mon.FontStyle, mon.FontWeight, mon.FontStretch);
                FormattedText formatted = new FormattedText(mon.Text, Thread.CurrentThread.CurrentCulture, mon.FlowDirection, typeface1, mon.FontSize, mon.Foreground);

                // Both widths are rounded to two decimals before comparing, so a measured 180.004
                // and an actual 180.0 both become 180.00 and count as fitting, and sub-pixel noise
                // does not raise a tooltip.
                double act = Math.Round(formatted.Width, 2);
                double expected = Math.Round(mon.ActualWidth, 2);

                if (act <= expected)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // A sender that is not a TextBlock makes mon null and ends up here; the event is
                // left unhandled, so the tooltip opens.
                Log.WriteLogFile("E @ MultiMonitorHeader_ToolTipOpening : " + ex.ToString());
            }
        }
        #endregion

        #region btnClose_Click
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ MultipleMonitorMsg - btnClose_Click : " + ex.ToString()); }
        }
        #endregion

        #region btnOK_Click
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is nullable, and a null (indeterminate) state counts as unchecked, so
                // only a ticked box writes MonitorMsg as 0 into the General Settings section.
                if (chkMultiMonitor.IsChecked.GetValueOrDefault())
                {
                    ConfigurationIniFile.GetInstance.Write("MonitorMsg", "0", "General Settings");
                }
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ MultipleMonitorMsg - btnOK_Click : " + ex.ToString()); }
        }
        #endregion

        #region MultipleMonitor_MouseLeftButtonDown
        private void MultipleMonitor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed, and that case is logged
                // here instead of escaping.
                DragMove();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ MultipleMonitor_MouseLeftButtonDown : " + ex.ToString()); }
        }
        #endregion
    }
}
