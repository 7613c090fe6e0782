/*
 * Shows the upgrade prompt, and switches its wording to a reactivation prompt when the stored
 * settings mark an e-commerce account as suspended. All state comes from ConfigurationIniFile
 * reads, made at construction and on button clicks. The upgrade button opens the account upgrade
 * page with the stored access token when a login is recorded, and otherwise the web login page. It
 * also falls back to the login page on any error. Close and Cancel bring back the main window
 * before this window closes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Diagnostics;
using System.Web;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for UpgradeBox.xaml
    /// </summary>
    /// 

    public partial class UpgradeBox : Window, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing) // Take input for current instance disposing status
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
                    
        }
        #endregion

        ~UpgradeBox()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        public UpgradeBox()
        {
            // This switches rendering for the whole process, not just this window, and it is set
            // before InitializeComponent builds the visual tree.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            InitializeComponent();
            ReActivateAccount();
        }
        private void ReActivateAccount()
        {
            string accStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // The e-commerce flag is stored in a section named after the logged-in username, so
            // the username has to be read first.
            string ecomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", username);
            // Both values are lower-cased first, so "Y" and "S" also match. Unless both match, the
            // texts from the XAML stay unchanged.
            if (ecomFlag.ToLower() == "y" && accStatus.ToLower() == "s")
            {
                UpgradeBoxTitle.Text = Properties.strings.String_ReactivateYourAccount;
                btnUpgrade.Content = Properties.strings.String_Reactivate;
                tbUpgradeMsg.Text = Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            RetainWindow();
            this.Close();
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The comparison is exact and case-sensitive: only the string "true" counts as
                // logged in, and anything else opens the login page instead.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string ViewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");  // AT - Access Token
                    string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"); // login username

                    string hostdesc = ConfigurationIniFile.GetInstance.Read(username, "AT"); // host description

                    // Builds a URL-encoded query, token=...&topic=...&op=upgrade, and then appends
                    // whatever AppendProductCode returns. The result is joined directly onto the
                    // upgrade page URL.
                    string strPOST = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) + "&" +
                                     HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(hostdesc) + "&" +
                                     HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade") +
                SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + strPOST);
                    // Only the base page URL is logged, not the query that carries the token.
                    Log.WriteLogFile("url : [" + SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + "]");
                }
                else
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpgradeBox : E @ UpgradeButton_Click : " + ex.ToString());
                // Any failure above, including a failed browser launch, falls back to the login
                // page. If that also fails, it is only logged.
                try
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
                catch (Exception ex1)
                {
                    Log.WriteLogFile("UpgradeBox : E @ UpgradeButton_Click 1 : " + ex1.ToString());
                }
            }
            // The window closes whether or not a page opened, and unlike Close and Cancel it does
            // not restore the main window.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RetainWindow();
            this.Close();
        }

        /// <summary>
        /// Restores the main window if it is minimized and brings it to the front. When there is no
        /// main window, it does nothing.
        /// </summary>
        private void RetainWindow()
        {
            Window window = System.Windows.Application.Current.MainWindow;
            if (window != null)
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            }
        }
    }
}
