/*
 * Window with two buttons. OK opens the web login page URL through Process.Start and then closes
 * the window; the close button only closes it. Both handlers log exceptions instead of letting
 * them propagate.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace GalviRio
{
    public partial class TwoFactorVerificationWindow : Window
    {
        public TwoFactorVerificationWindow()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ TFV close [" + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close runs only if Process.Start succeeds, so a failure to open the URL leaves
                // the window open and is logged.
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CVB [" + ex.ToString() + "]");
            }
        }
    }
}
