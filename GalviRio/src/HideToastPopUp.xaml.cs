/*
 * Keeps a small window at the bottom-right of the work area, lets the user drag it, and swaps it
 * for the host toast popup on a button click. Placement runs when the window loads and again on
 * every display-settings change. The constructor subscribes to that static system event and the
 * Closed handler removes the subscription. Each handler logs exceptions instead of letting them
 * escape.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for HideToastPopUp.xaml
    /// </summary>
    public partial class HideToastPopUp : Window
    {
        public HideToastPopUp()
        {
            try
            {
                //software rendering
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                // Subscribe to the DisplaySettingsChanged event
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// Public and true by default; in this code only the show button writes it, setting it to
        /// true again before the swap.
        /// </summary>
        public bool IsHide = true;
        private void HideToastPopUpWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Width and Height are resolved by the time Loaded fires, so the corner position
                // computed here matches the final window size.
                DisplayAtRightCornerBottom();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp - HideToastPopUpWindow_Loaded : " + ex.ToString());
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Called after a resolution or monitor change so the window moves back into the
                // new work area instead of staying at old coordinates.
                DisplayAtRightCornerBottom();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp - SystemEvents_DisplaySettingsChanged : " + ex.ToString());
            }
           
        }

        private void btnShowToastPopUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set flag
                IsHide = true;
                // The host popup is shown before this window hides, so one of the two popups stays
                // on screen throughout the swap.
                RemotePCMainUI.GetInstance.HostToastPopUPObj.Show();
                this.Hide();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp - ShowToastPopUp_Click : " + ex.ToString());
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove only works while the left button is held down; any exception it raises
                // here is logged rather than thrown.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp - Border_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void DisplayAtRightCornerBottom()
        {
            try
            {
                // Puts the right and bottom edges at the work area's width and height. For
                // example, a 1920 by 1040 work area and a 300 by 100 window give Left 1620 and Top
                // 940.
                this.Left = SystemParameters.WorkArea.Width - this.Width;
                this.Top = SystemParameters.WorkArea.Height - this.Height;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HideToastPopUp - DisplayAtRightCornerBottom : " + ex.ToString());
            }
        }

        private void HideToastPopUpWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribe from the DisplaySettingsChanged event when the window is closing
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }
    }
}
