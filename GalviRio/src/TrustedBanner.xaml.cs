using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Diagnostics;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for TrustedBanner.xaml
    /// </summary>
    public partial class TrustedBanner : UserControl, IDisposable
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

        ~TrustedBanner()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public TrustedBanner()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            hyperlinkTrustedFAQ.NavigateUri = new Uri(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TrustedBanner));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;

            //Lower banner should show signupNow only if logged out state
   
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
            {
            RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.SignUpNow,null);
                Log.WriteLogFile("Showing SignupNow lower banner at trustedbanner close time");
            }
            else
            {
                Log.WriteLogFile("Not Showing SignupNow lower banner at trustedbanner close time, since it's already login state");
            }
        }

        private void lnkTrustedFAQ_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // BAN-489
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
            //Hides Trusted Banner and show SignupNow banner after _btnAddToTrustedClicked
            this.Visibility = Visibility.Collapsed;
            //Lower banner should show signupNow only if logged out state
     
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
            {
            RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.SignUpNow,null);
                Log.WriteLogFile("Showing SignupNow lower banner after lnktrust click time");
            }
            else
            {
                Log.WriteLogFile("Not Showing SignupNow lower banner after lnktrust click time,since it's already login state");
            }
        }



        
    }
}
