/*
 * Shows a banner whose button opens the sign-up web page in the default handler after the network
 * check passes. If the check fails, the click returns without opening anything, and any exception
 * from the check or the launch is caught and dropped with no log entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for SignUpNowBanner.xaml
    /// </summary>
    public partial class SignUpNowBanner : UserControl, IDisposable
    {
        #region IDisposable Support

        /// <summary>
        /// Only flips once; Dispose(bool) frees nothing else.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~SignUpNowBanner()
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
        public SignUpNowBanner()
        {
            // Process-wide setting that makes all WPF rendering in the app software-only.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        private void btnSignupNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The check sits inside the try, so its exceptions are swallowed along with launch
                // failures.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow()) return;
                System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SignUpPage));
            }
            catch (Exception)
            {
                

            }
           
        }


        
    }
}
