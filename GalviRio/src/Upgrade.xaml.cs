/*
 * Shows an upgrade message and an upgrade button, configured from an optional parameter list. The
 * button click follows the same path as the FreeTrial upgrade button: a network check, then the
 * INI login flag picks between the account upgrade page with an encoded token/topic/op=upgrade
 * query and the web login page. Failures are logged, and the login page is tried as a fallback,
 * with a second failure also only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Web;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for Upgrade.xaml
    /// </summary>
    public partial class Upgrade : UserControl, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {

            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        ~Upgrade()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public Upgrade(List<string> ParamsList = null)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();

            // Two entries set the message and let "false" in [1] collapse the button, e.g. {"Limit
            // reached","false"}; one entry sets the message only. Any other count, including an
            // empty list, leaves the XAML defaults.
            if (ParamsList != null)
            {
                if (ParamsList.Count() == 2)
                {
                    txtUpGradeMessage.Text = ParamsList[0];
                    if (ParamsList[1] == "false") { btnUpgradeNow.Visibility = Visibility.Collapsed; }
                }
                else if (ParamsList.Count() == 1)
                {
                    txtUpGradeMessage.Text = ParamsList[0];
                }
            }
        }

        private void btnUpgradeNow_Click(object sender, RoutedEventArgs e)
        {
            // A failed network check returns before the try, so nothing is logged or opened.
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow()) return;

            try
            {
        
                // Anything other than the exact string "true" sends the user to the web login
                // page.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    //if logged in online login, click ok login
                    string getViwerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string gerUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string getViewrtopic = ConfigurationIniFile.GetInstance.Read(gerUsername.Trim(), "ViewerAT");
                    // Trimmed so that surrounding whitespace does not become part of the first
                    // argument of the topic lookup below.
                    string cnt = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim();
                    string getTopic = ConfigurationIniFile.GetInstance.Read(cnt, "AT");

                    string postData = string.Empty;
                    // The query starts right after the URL returned by GetWebUrl, because no
                    // separator is inserted; the product code text is appended unencoded.
                    postData += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(getViwerAT) + "&" +
                                 HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(getTopic) + "&" +
                                 HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + postData);
                }
                else
                    //if not logged in online login, click open web wogin page
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
             }
             catch (Exception ex)
             {
                 Log.WriteLogFile("E @ upgradebutton click [" + ex.ToString() + "]");
                 // Nested try so that a failing fallback launch is logged instead of escaping the
                 // click handler.
                 try
                 {
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                 }
                 catch (Exception ex2)
                 {
                     Log.WriteLogFile("E @ upgradebutton click [" + ex2.ToString() + "]");
                 }
             }

        }
    }
}
