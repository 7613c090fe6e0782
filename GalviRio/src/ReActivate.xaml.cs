/*
 * Shows a reactivation message with an optional button, both configured from a parameter list
 * given at construction. Clicking the button checks the network and clears its focus. Only when
 * the INI login flag is "true" does it build the encoded token/topic/op=upgrade query and open the
 * account upgrade page. When logged out, a click does nothing more, and any exception is only
 * logged, with no fallback page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Web;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ReActivate.xaml
    /// </summary>
    public partial class ReActivate : UserControl, IDisposable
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
        ~ReActivate()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public ReActivate(List<string> ParamsList = null)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // With a list, it must hold at least three entries: [0] message text, [1] button
            // caption, [2] "true" to show the button; e.g. {"msg","Renew","false"} collapses the
            // button and ignores "Renew".
            if (ParamsList != null)
            {
                txtReActivateMessage.Text = ParamsList[0];

                if (ParamsList[2] == "true")
                {
                    btnReActivate.Content = ParamsList[1];
                }
                else
                {
                    btnReActivate.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void ucReActivate_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnReActivate_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow()) return;

            // Clears focus before launching the browser so the button does not stay in its focused
            // state.
            RemotePCMainUI.ClearFocusFromElement(btnReActivate);
            try
            {
                // A logged-out click falls through with no action, unlike the upgrade button in
                // FreeTrial and Upgrade, which opens the login page.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    //if logged in online login, click ok login
                    string getViwerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string gerUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string cnt = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim();
                    string getTopic = ConfigurationIniFile.GetInstance.Read(cnt, "AT");
                    string postData = string.Empty;
                    // The query is appended directly to the upgrade page URL; the product code
                    // text is added after op=upgrade without encoding.
                    postData += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(getViwerAT) + "&" +
                                HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(getTopic) + "&" +
                                HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode(); 
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + postData);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ upgradebutton click [" + ex.ToString() + "]");
            }
        }
    }
}
