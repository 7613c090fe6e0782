using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalviRio.UserControls;
using ObriTo;

namespace GalviRio
{
    /// <summary>
    /// The window's view switching: which panel, banner and list shows, the bound visibility
    /// properties, and the setup/product checks the pieces ask for.
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        public delegate void NOArgDelegate();

        /// <summary>
        /// Which caller a web request is made for; WEBAPI words its errors by it.
        /// </summary>
        public enum SubscribeBy
        {
            Deafult,
            Analytics,
            AttendedAccess,
            Comments,
            DeleteHost,
            GetSSOToken,
            GroupAPI,
            HostConfigure,
            Login,
            MoveOperation,
            SSOLogin,
            SendErrorReport,
            TwoFAGoogleAuthenticator,
            VideoChat
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Visibility _toShowTreeView = Visibility.Collapsed;
        private Visibility _toShowSchedulerTreeView = Visibility.Collapsed;
        private Visibility _showSettingsIcon = Visibility.Collapsed;
        private Visibility _showUserIcon = Visibility.Collapsed;
        private int _lowerWrapItemCount = 2;

        public Visibility ToShowTreeView
        {
            get { return _toShowTreeView; }
            set { _toShowTreeView = value; OnPropertyChanged("ToShowTreeView"); }
        }

        public Visibility ToShowSchedulerTreeView
        {
            get { return _toShowSchedulerTreeView; }
            set { _toShowSchedulerTreeView = value; OnPropertyChanged("ToShowSchedulerTreeView"); }
        }

        public Visibility ShowSettingsIcon
        {
            get { return _showSettingsIcon; }
            set { _showSettingsIcon = value; OnPropertyChanged("ShowSettingsIcon"); }
        }

        public Visibility ShowUserIcon
        {
            get { return _showUserIcon; }
            set { _showUserIcon = value; OnPropertyChanged("ShowUserIcon"); }
        }

        /// <summary>
        /// Children of the banner container: the two fixed ones plus the banners added after them.
        /// </summary>
        public int LowerWrapItemCount
        {
            get { return _lowerWrapItemCount; }
            set { _lowerWrapItemCount = value; OnPropertyChanged("LowerWrapItemCount"); }
        }

        #region Setup and product
        public bool IsRegularHost()
        {
            return ProductInfo.SetupType == SetupTypeEnum.RegularHost;
        }

        public bool IsFullSuite()
        {
            return ProductInfo.SetupType == SetupTypeEnum.FullSuite;
        }

        public bool IsViewerOnly()
        {
            return ProductInfo.SetupType == SetupTypeEnum.ViewerOnly;
        }

        public string GetProductName()
        {
            return ProductInfo.Name;
        }

        /// <summary>
        /// The signed-in account, as the login wrote it to the settings file.
        /// </summary>
        public string GetUsername()
        {
            return ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
        }

        /// <summary>
        /// The install folder, ending with a separator.
        /// </summary>
        public string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The folder of the settings file, where the XML and JSON files beside it are kept; it
        /// ends with a separator.
        /// </summary>
        public string GetApplicationConfigurationFilesPath()
        {
            return Path.GetDirectoryName(new IniFile("RPCSettings.ini").Jsonpath()) + "\\";
        }
        #endregion

        #region Header icons
        public void SetHelpIconContent(object content)
        {
            ccHelpIcon.Content = content;
        }

        /// <summary>
        /// Turns the settings icon to the given angle in degrees; -1, which the preferences' Back
        /// passes, puts it back at rest.
        /// </summary>
        public void RotateSettingIcon(int angle)
        {
            rtSettingIcon.Angle = Math.Max(0, angle);
        }
        #endregion

        #region Panels
        /// <summary>
        /// Shows a panel in the main area, or the list, its loading text or its empty-list text.
        /// A panel is recorded as the window's background control under its own type, the login
        /// screens as LoginPanel and the list (NoUserControl) as NoUserControl, so that OpenMainUI
        /// raises the window with it; the list's own views leave the record as it is.
        /// </summary>
        public void DisplayUserControl(UserControlTypes userControlType, List<string> data = null, bool bReleaseUserControl = false, bool byMsg = false)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (userControlType == UserControlTypes.ConnectAttendedUser)
                    {
                        if (!(LoadConnectAttendeUserXaml.Content is ConnectAttendedUser))
                        {
                            LoadConnectAttendeUserXaml.Content = new ConnectAttendedUser();
                        }
                        LoadConnectAttendeUserXaml.Visibility = Visibility.Visible;
                        ToShowTreeView = Visibility.Collapsed;
                        ToShowSchedulerTreeView = Visibility.Collapsed;
                        tbEmptyListMessage.Visibility = Visibility.Collapsed;
                        return;
                    }

                    // Asked again for the recorded panel that is on screen (OpenMainUI raising the
                    // window), the panel stays with what the user entered; on a hidden window it is
                    // made anew.
                    if (data == null && userControlType == MainWindowBackgroundControl && IsVisible
                        && LoadDynamicUserControl.Content != null && !IsDifferenetCurrentUserControl(userControlType))
                    {
                        return;
                    }

                    if (bReleaseUserControl || byMsg)
                    {
                        ReleaseUserControlObject();
                    }
                    else
                    {
                        LoadDynamicUserControl.Content = null;
                    }

                    tbEmptyListMessage.Visibility = Visibility.Collapsed;
                    object panel = null;

                    switch (userControlType)
                    {
                        case UserControlTypes.UserLogin:
                            panel = new UserLogin(data);
                            break;
                        case UserControlTypes.SingleSignON:
                            panel = new SingleSignON(data);
                            break;
                        case UserControlTypes.TwoStepVerification:
                            panel = new TwoStepVerification(data);
                            break;
                        case UserControlTypes.TwoStepVerificationViaGoogle:
                            panel = new TwoStepVerificationViaGoogle(data);
                            break;
                        case UserControlTypes.ConfigureAlwaysON:
                            panel = new ConfigureAlwaysON();
                            break;
                        case UserControlTypes.SendErrorReport:
                            panel = new SendErrorReport();
                            break;
                        case UserControlTypes.Preference:
                            panel = new Preference();
                            break;
                        case UserControlTypes.Comments:
                            panel = new Comments();
                            break;
                        case UserControlTypes.EnableAndNotNow:
                            panel = new EnableAndNotNow();
                            break;
                        case UserControlTypes.ShowTreeView:
                            ToShowTreeView = IsSchedulerUIVisible ? Visibility.Collapsed : Visibility.Visible;
                            ToShowSchedulerTreeView = IsSchedulerUIVisible ? Visibility.Visible : Visibility.Collapsed;
                            return;
                        case UserControlTypes.NoUserControl:
                        case UserControlTypes.EchoNodeControl:
                            MainWindowBackgroundControl = UserControlTypes.NoUserControl;
                            UpdateUIView();
                            return;
                        case UserControlTypes.ComputerLoading:
                            ShowEmptyListMessage("Loading computers...");
                            return;
                        case UserControlTypes.NoComputersAddedYet:
                        case UserControlTypes.NoComputersAddedYetConfigure:
                            ShowEmptyListMessage("No computers added yet.");
                            return;
                        case UserControlTypes.NoComputers:
                            ShowEmptyListMessage(Properties.strings.No_Computers_Remote);
                            return;
                        case UserControlTypes.NoComputersFilter:
                            ShowEmptyListMessage("No computers match the filter.");
                            return;
                        case UserControlTypes.NoSearchResults:
                            ShowEmptyListMessage("No search results.");
                            return;
                    }

                    if (panel != null)
                    {
                        ToShowTreeView = Visibility.Collapsed;
                        ToShowSchedulerTreeView = Visibility.Collapsed;
                        LoadDynamicUserControl.Content = panel;
                        MainWindowBackgroundControl = userControlType;
                    }

                    if (userControlType == UserControlTypes.UserLogin || userControlType == UserControlTypes.SingleSignON
                        || userControlType == UserControlTypes.TwoStepVerification || userControlType == UserControlTypes.TwoStepVerificationViaGoogle)
                    {
                        MainWindowBackgroundControl = UserControlTypes.LoginPanel;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayUserControl : " + ex.ToString());
            }
        }

        private void ShowEmptyListMessage(string message)
        {
            ToShowTreeView = Visibility.Collapsed;
            ToShowSchedulerTreeView = Visibility.Collapsed;
            tbEmptyListMessage.Text = message;
            tbEmptyListMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts back a panel that was shown before (the error report's way back to the sign-in
        /// screen it was opened over), recorded as LoginPanel as DisplayUserControl records it.
        /// </summary>
        public void UpdateDisplayUserControl(object userControlObject)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    LoadDynamicUserControl.Content = userControlObject;
                    if (userControlObject is UserLogin || userControlObject is SingleSignON
                        || userControlObject is TwoStepVerification || userControlObject is TwoStepVerificationViaGoogle)
                    {
                        MainWindowBackgroundControl = UserControlTypes.LoginPanel;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateDisplayUserControl : " + ex.ToString());
            }
        }
        #endregion

        #region Banners
        /// <summary>
        /// Shows the banner above the list: no internet, free trial (data or the stored trial days)
        /// or the free-user offer; NoBanner removes it. Unless bRefresh is set, a banner already
        /// showing is kept.
        /// </summary>
        public void DisplayUpperBanner(BannerTypes bannerType, bool bRefresh = false, object data = null)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!bRefresh && bannerType != BannerTypes.NoBanner && GetCurrentVisibleUpperBanner() == bannerType)
                    {
                        return;
                    }

                    ReleaseUpperBannerUserControlObject();

                    switch (bannerType)
                    {
                        case BannerTypes.NoInternet:
                            LoadDynamicUpperBannerUserControl.Content = new NoInternet();
                            break;
                        case BannerTypes.FreeTrial:
                            string trialDays = data as string ?? ConfigurationIniFile.GetInstance.Read("FreeTrailDays", GetUsername());
                            LoadDynamicUpperBannerUserControl.Content = new FreeTrial(trialDays);
                            break;
                        case BannerTypes.Free:
                            LoadDynamicUpperBannerUserControl.Content = new FreeUser();
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayUpperBanner : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows one banner below the list in place of the ones there; NoBanner removes them. The
        /// sign-up and configure-now banners go in the banner list, the reactivate, upgrade and
        /// trusted-device banners after the two fixed children of the banner container, where
        /// ReleaseLowerBannerUserControlObject takes each out.
        /// </summary>
        public void DisplayLowerBanner(BannerTypes bannerType, List<string> data = null)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    ReleaseLowerBannerUserControlObject();

                    switch (bannerType)
                    {
                        case BannerTypes.SignUpNow:
                            lstLowerBanners.Items.Add(new SignUpNowBanner());
                            break;
                        case BannerTypes.ReActivate:
                            wrpBannersContainer.Children.Add(new ReActivate(data));
                            LowerWrapItemCount = wrpBannersContainer.Children.Count;
                            break;
                        case BannerTypes.UpGrade:
                            wrpBannersContainer.Children.Add(new Upgrade(data));
                            LowerWrapItemCount = wrpBannersContainer.Children.Count;
                            break;
                        case BannerTypes.ConfigureNow:
                            lstLowerBanners.Items.Add(new ConfigureNow());
                            break;
                        case BannerTypes.TrustedBanner:
                            wrpBannersContainer.Children.Add(new TrustedBanner());
                            LowerWrapItemCount = wrpBannersContainer.Children.Count;
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayLowerBanner : " + ex.ToString());
            }
        }
        #endregion

        #region Shortcut dialogs
        /// <summary>
        /// Closes the shortcut error boxes still open from earlier shortcut clicks, before the clicks
        /// saved while signed out are replayed.
        /// </summary>
        private void ShortcutErrorDialogs()
        {
            CloseMessageBoxesShowing(Properties.strings.ShortcutErrorMessage);
        }

        /// <summary>
        /// Closes the "computer is offline" shortcut notice still open from an earlier click.
        /// </summary>
        private void ShortcutInfoDialog()
        {
            CloseMessageBoxesShowing(string.Format(Properties.strings.String_ShortcutOfflineMSG, ProductInfo.Name));
        }

        private void CloseMessageBoxesShowing(string message)
        {
            foreach (RPCMsgBox messageBox in Application.Current.Windows.OfType<RPCMsgBox>().Where(x => x.tbMessage.Text == message).ToList())
            {
                messageBox.Close();
            }
        }
        #endregion

        /// <summary>
        /// A host row's button, pressed for the user when a Performance connection falls back to
        /// the classic viewer or classic file transfer.
        /// </summary>
        private void HostGridIconsClick(RemoteHostModel hostItem, RemotePCPerfSwitchCmd cmdType)
        {
            switch (cmdType)
            {
                case RemotePCPerfSwitchCmd.LaunchClassicCoreViewer:
                    LaunchConnectionToHost(hostItem, false, string.Empty, false, true, true);
                    break;
                case RemotePCPerfSwitchCmd.LaunchClassicFT:
                    LaunchFileTransferToHost(hostItem, false, string.Empty, false);
                    break;
            }
        }
    }
}

namespace GalviRio
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of type T below this one in the visual tree, searched breadth-first;
        /// null when there is none.
        /// </summary>
        public static T GetVisualDescendent<T>(this DependencyObject element) where T : DependencyObject
        {
            var pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }
                    pending.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest element of type T above this one in the visual tree; null when there is none.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = System.Windows.Media.VisualTreeHelper.GetParent(element);
            while (current != null && !(current is T))
            {
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
