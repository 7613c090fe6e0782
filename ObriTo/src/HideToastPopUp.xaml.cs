/*
 * Keeps a small window at the bottom-right of the work area, moving it there on load and whenever
 * display settings change. Clicking its button shows the ToastPopUp_New given to the constructor
 * and then hides this window.
 */
using System.Windows;
using System;
using Microsoft.Win32;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for HideToastPopUp.xaml
    /// </summary>
    public partial class HideToastPopUp : Window
    {
        public bool IsHide = true;
        private ToastPopUp_New objToastPopUpNew;
        public HideToastPopUp(ToastPopUp_New obj)
        {
            InitializeComponent();


            objToastPopUpNew = obj;
            // SystemEvents is static, so while this subscription stays in place it keeps a
            // reference to this window.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayAtRightCornerBottom();
            
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplayAtRightCornerBottom();
        }
        private void DisplayAtRightCornerBottom()
        {
            //to display at Right bottom corner
            this.Left = SystemParameters.WorkArea.Width - (this.Width);
            // Example: a work area 1920 wide and a window 300 wide give Left = 1620. Top is worked
            // out the same way from the heights.
            this.Top = SystemParameters.WorkArea.Height - (this.Height);
        }

        private void btnShowToastPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Nothing in this class sets IsHide to false.
            IsHide = true;
            objToastPopUpNew.Show();
            this.Hide();
        }
    }
}
