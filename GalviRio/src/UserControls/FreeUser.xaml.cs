/*
 * Shows the free-account panel and opens purchase, trial or login pages with Process.Start. The
 * INI entry read with "Login" and "DesktopIconClick" drives both the trial link's visibility and
 * the URLs. When that entry reads exactly "true", the pages get a token, topic and op=upgrade
 * query built from further INI values; otherwise the web login page opens. Most purchase handlers
 * pass the network check first and then share CallUpgradeUrl, and BoolToVisibilityConverter turns
 * the IsFreeTrialVisible flag into a Visibility.
 */
using GalviRio.Properties;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalviRio.UserControls
{
    /// <summary>
    /// Interaction logic for FreeUser.xaml
    /// </summary>
    public partial class FreeUser : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by the first Dispose call; nothing else is released.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }

            disposedValue = true;
        }

        ~FreeUser()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registered with a default of true, which the constructor then overrides from the INI.
        /// DataContext is set to the control itself, so bindings in its markup resolve against this
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsFreeTrialVisibleProperty
        = DependencyProperty.Register(
            nameof(IsFreeTrialVisible),
            typeof(bool),
            typeof(FreeUser),
            new PropertyMetadata(true)); // default to true

        public bool IsFreeTrialVisible
        {
            get => (bool)GetValue(IsFreeTrialVisibleProperty);
            set => SetValue(IsFreeTrialVisibleProperty, value);
        }

        public FreeUser()
		{
            this.InitializeComponent();
			this.DataContext = this;

            // The comparison is exact and case-sensitive, so any value other than "true", "True"
            // included, shows the trial link.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                IsFreeTrialVisible = false;
            }
            else
            {
                IsFreeTrialVisible = true; 
            }
        }

        private void BuyNow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string ViewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string SessionKey = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // The value read with "Username" and "DesktopIconClick" is trimmed and passed
                    // as the first argument of a second read with "AT"; the result becomes the
                    // topic.
                    string Username = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");

                    string PostPara = string.Empty;
                    // Each key and value is URL-encoded before joining, so a token of ab c becomes
                    // token=ab+c. The product code text is appended as AppendProductCode returns
                    // it, and the whole string is appended directly to the page URL.
                    PostPara +=
                        HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) +
                        "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(Username) +
                        "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + PostPara);
                    Log.WriteLogFile("Url [" + SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + "]");
                }
                else
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
            }
            catch (Exception ex)
            {
                // On any failure above, the login page is opened instead and the error is logged
                // afterwards.
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                Log.WriteLogFile("E @ upgradebutton click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// No network check is made here, and a failure to open the trial page is only logged.
        /// </summary>
        private void StartFreeTrial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.FreeUserTrail));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartFreeTrial_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// RemoteDesktop products open the BuyNow page with no query; every other product goes
        /// through CallUpgradeUrl.
        /// </summary>
        private void BuyNow_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.BuyNow));
                return;
            }

            CallUpgradeUrl();
        }

        /// <summary>
        /// Builds the same query as BuyNow_MouseLeftButtonDown but appends it to the BuyNow URL. If
        /// building or opening the URL throws, the login page is tried instead, and a failure there
        /// is only logged, so the handlers calling this never see an exception.
        /// </summary>
        private static void CallUpgradeUrl()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string ViewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string SessionKey = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string ID = ConfigurationIniFile.GetInstance.Read(SessionKey.Trim(), "ViewerAT");
                    string Username = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");

                    string PostPara = string.Empty;
                    PostPara +=
                        HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT) +
                        "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(Username) +
                        "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.BuyNow) + PostPara);
                }
                else
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ upgradebutton click [" + ex.ToString() + "]");
                try
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
                catch (Exception ex2)
                {
                    Log.WriteLogFile("E @ upgradebutton click [" + ex2.ToString() + "]");
                }
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }
            CallUpgradeUrl();
        }

        private void FreeUserImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }
            CallUpgradeUrl();
        }
    }
    /// <summary>
    /// Yields Visible only for a boxed true; null, false and any non-bool give Collapsed.
    /// ConvertBack returns true only for Visible, so Hidden and Collapsed both map to false.
    /// </summary>
    public class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
