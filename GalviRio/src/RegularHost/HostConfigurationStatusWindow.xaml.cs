/*
 * Code-behind for a WPF status window that exposes an IsOnline flag for data binding through
 * INotifyPropertyChanged. On construction it reads a stored name from the shared INI configuration
 * and shows its first letter as an avatar, with the full name as a tooltip. Once loaded, the
 * window moves itself to the bottom-right corner of the desktop work area, and the close button
 * closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace GalviRio.RegularHost
{
    /// <summary>
    /// Interaction logic for HostConfigurationStatusWindow.xaml
    /// </summary>
    public partial class HostConfigurationStatusWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts true, so bindings show the online state before anything assigns it.
        /// </summary>
        private bool _isOnline = true;
        public bool IsOnline
        {
            get => _isOnline;
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
                _isOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public HostConfigurationStatusWindow()
        {
            InitializeComponent();

            string name = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // Skipping empty or missing names leaves the avatar as the XAML defines it and keeps
            // Substring(0, 1) from throwing on an empty string.
            if (!string.IsNullOrEmpty(name))
            {
                // For example, a stored name of "alice" shows "A" with the tooltip "alice".
                txtUserNameFirstLetterDisplay.Text = name.Substring(0, 1).ToUpper();
                txtUserNameFirstLetterDisplay.ToolTip = name;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

        }

        private void menuSendErrorReport_Click(object sender, RoutedEventArgs e)
        {

        }

        private void menuAboutRemotePC_Click(object sender, RoutedEventArgs e)
        {

        }

        private void menuLogOut_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayAtRightCornerBottom();
        }

        private void DisplayAtRightCornerBottom()
        {
            try
            {
                // With a 1920 by 1040 work area and a 400 by 300 window, Left becomes 1520 and Top
                // becomes 740.
                this.Left = SystemParameters.WorkArea.Width - this.Width;
                this.Top = SystemParameters.WorkArea.Height - this.Height;
            }
            catch (Exception e)
            {
                // On failure the error is logged and the window keeps its current position.
                Log.WriteLogFile("E @ DisplayAtRightCornerBottom : [" + e.ToString() + "]");
            }
        }
    }
}
