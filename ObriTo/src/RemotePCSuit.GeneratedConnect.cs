using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Resources;
using WPFCanvas = System.Windows.Controls.Canvas;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Media.Effects;
using System.IO;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.Windows.Threading;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Net.Security;
using System.Security.Authentication;
using Microsoft.Web.WebView2.Core;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using timer = System.Windows.Threading;
using System.Windows.Media.Animation;
using System.ServiceProcess;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.MainScreen = ((ObriTo.RemotePCSuit)(target));
                    this.MainScreen.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseLeftButtonDown);
                    this.MainScreen.SizeChanged += new System.Windows.SizeChangedEventHandler(this.MainScreen_SizeChanged);
                    this.MainScreen.LocationChanged += new System.EventHandler(this.MainScreen_LocationChanged);
                    this.MainScreen.Loaded += new System.Windows.RoutedEventHandler(this.MainScreen_Loaded);
                    this.MainScreen.StateChanged += new System.EventHandler(this.MainScreen_StateChanged);
                    this.MainScreen.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseDown);
                    this.MainScreen.GotFocus += new System.Windows.RoutedEventHandler(this.MainScreen_GotFocus);
                    this.MainScreen.LostFocus += new System.Windows.RoutedEventHandler(this.MainScreen_LostFocus);
                    this.MainScreen.Closing += new System.ComponentModel.CancelEventHandler(this.MainScreen_Closing);
                    this.MainScreen.Activated += new System.EventHandler(this.MainScreen_Activated);
                    return;
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuDisableNow_Click);
                    return;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuPersonalKey_Click);
                    return;
                case 7:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRename_Click);
                    return;
                case 8:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuAssignGroup_Click);
                    return;
                case 9:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuComments_Click);
                    return;
                case 10:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuShareComputer_Click);
                    return;
                case 11:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuShortcut_Click);
                    return;
                case 12:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuDeleteRemoteAccessShortcut_Click);
                    return;
                case 13:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuFTShortcut_Click);
                    return;
                case 14:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuDeleteFTShortcut_Click);
                    return;
                case 15:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
                    return;
                case 16:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
                    return;
                case 17:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuDeleteCred_Click);
                    return;
                case 18:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemove_Click);
                    return;
                case 73:
                    this.MainWindow = ((System.Windows.Controls.Grid)(target));
                    this.MainWindow.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MainWindow_MouseRightButtonDown);
                    return;
                case 74:
                    this.DockPanelGrid = ((System.Windows.Controls.Grid)(target));
                    this.DockPanelGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DockPanelGrid_MouseLeftButtonDown_1);
                    this.DockPanelGrid.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DockPanelGrid_MouseRightButtonDown);
                    return;
                case 75:
                    ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_3);
                    ((System.Windows.Controls.Image)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_3);
                    ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseDown);
                    ((System.Windows.Controls.Image)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseRightButtonDown);
                    return;
                case 76:
                    this.VersionLabel = ((System.Windows.Controls.Label)(target));
                    this.VersionLabel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.VersionLabel_MouseRightButtonDown);
                    return;
                case 77:
                    this.InternetErrorMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 78:
                    ((System.Windows.Controls.Grid)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseRightButtonDown_2);
                    return;
                case 79:
                    this.CertificateErrorMessage = ((System.Windows.Controls.TextBlock)(target));
                    this.CertificateErrorMessage.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CertificateErrorMessage_MouseRightButtonDown);
                    return;
                case 80:
                    this.LocalProxyErrorMessage = ((System.Windows.Controls.TextBlock)(target));
                    this.LocalProxyErrorMessage.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LocalProxyErrorMessage_MouseRightButtonDown);
                    return;
                case 81:
                    this.menu1 = ((System.Windows.Controls.Menu)(target));
                    this.menu1.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.menu1_ContextMenuOpening);
                    this.menu1.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.menu1_MouseRightButtonDown);
                    return;
                case 83:
                    this.optionsToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.optionsToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.settingsToolStripMenuItem_Click);
                    this.optionsToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseEnter);
                    this.optionsToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseLeave);
                    this.optionsToolStripMenuItem.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.optionsToolStripMenuItem_MouseDown);
                    this.optionsToolStripMenuItem.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.optionsToolStripMenuItem_MouseRightButtonDown);
                    return;
                case 84:
                    this.SettingsIcon = ((System.Windows.Controls.Image)(target));
                    this.SettingsIcon.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SettingsIcon_MouseDown);
                    this.SettingsIcon.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SettingsIcon_MouseRightButtonDown);
                    return;
                case 85:
                    this.helpToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.helpToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseEnter);
                    this.helpToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseLeave);
                    this.helpToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.aboutToolStripMenuItem_Click);
                    this.helpToolStripMenuItem.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.helpToolStripMenuItem_MouseRightButtonDown);
                    return;
                case 86:
                    this.HelpIcon = ((System.Windows.Controls.Image)(target));
                    this.HelpIcon.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpIcon_MouseDown);
                    this.HelpIcon.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpIcon_MouseRightButtonDown);
                    return;
                case 87:
                    this.LogoutMenu = ((System.Windows.Controls.Menu)(target));
                    this.LogoutMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LogoutMenu_MouseEnter);
                    this.LogoutMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LogoutMenu_MouseLeave);
                    this.LogoutMenu.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LogoutMenu_MouseRightButtonDown);
                    this.LogoutMenu.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LogoutMenu_MouseDown);
                    return;
                case 88:
                    ((System.Windows.Controls.MenuItem)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.MenuItem_ContextMenuOpening);
                    ((System.Windows.Controls.MenuItem)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuItem_MouseDown);
                    ((System.Windows.Controls.MenuItem)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuItem_MouseRightButtonDown_1);
                    return;
                case 89:
                    this.UsernameDisplayStack = ((System.Windows.Controls.StackPanel)(target));
                    this.UsernameDisplayStack.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameDisplayStack_MouseEnter);
                    this.UsernameDisplayStack.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameDisplayStack_MouseDown_1);
                    this.UsernameDisplayStack.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameDisplayStack_MouseRightButtonDown);
                    return;
                case 90:
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseDown);
                    ((System.Windows.Controls.Grid)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseRightButtonDown);
                    return;
                case 91:
                    this.Dot = ((System.Windows.Shapes.Ellipse)(target));
                    this.Dot.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Dot_MouseDown);
                    this.Dot.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Dot_MouseRightButtonDown);
                    return;
                case 92:
                    this.UsernameForDisplayLabel = ((System.Windows.Controls.TextBlock)(target));
                    this.UsernameForDisplayLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameForDisplayLabel_MouseDown);
                    this.UsernameForDisplayLabel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameForDisplayLabel_MouseRightButtonDown);
                    return;
                case 93:
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseDown);
                    ((System.Windows.Controls.Grid)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseRightButtonDown_1);
                    return;
                case 94:
                    this.LogoutArrow = ((System.Windows.Controls.Image)(target));
                    this.LogoutArrow.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LogoutArrow_MouseEnter);
                    this.LogoutArrow.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LogoutArrow_MouseLeave);
                    this.LogoutArrow.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LogoutArrow_MouseDown);
                    this.LogoutArrow.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LogoutArrow_MouseRightButtonDown);
                    return;
                case 95:
                    this.sendFeedbackToolStripMenuItem1 = ((System.Windows.Controls.MenuItem)(target));
                    this.sendFeedbackToolStripMenuItem1.Click += new System.Windows.RoutedEventHandler(this.helpToolStripMenuItem_Click);
                    this.sendFeedbackToolStripMenuItem1.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.sendFeedbackToolStripMenuItem1_MouseRightButtonDown);
                    return;
                case 97:
                    this.AboutRemotePC1 = ((System.Windows.Controls.MenuItem)(target));
                    this.AboutRemotePC1.Click += new System.Windows.RoutedEventHandler(this.AboutRemotePC_Click);
                    return;
                case 99:
                    this.logoutStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.logoutStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.LogoutMenuItem_Click);
                    return;
                case 101:
                    this.UpperGrid = ((System.Windows.Controls.Grid)(target));
                    this.UpperGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UpperGrid_MouseDown);
                    this.UpperGrid.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UpperGrid_MouseRightButtonDown);
                    return;
                case 102:
                    this.AlwaysOnRPCGrid = ((System.Windows.Controls.Grid)(target));
                    this.AlwaysOnRPCGrid.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AlwaysOnRPCGrid_MouseRightButtonDown);
                    return;
                case 103:
                    this.LoginLabel = ((System.Windows.Controls.Label)(target));
                    this.LoginLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginLabel_MouseDown);
                    this.LoginLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginLabel_MouseEnter);
                    this.LoginLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginLabel_MouseLeave);
                    this.LoginLabel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginLabel_MouseRightButtonDown);
                    return;
                case 104:
                    this.LoginLabelContent = ((System.Windows.Controls.TextBlock)(target));
                    this.LoginLabelContent.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginLabelContent_MouseRightButtonDown);
                    return;
                case 105:
                    this.LoginAccountLabelSelect = ((System.Windows.Controls.Label)(target));
                    this.LoginAccountLabelSelect.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseEnter);
                    this.LoginAccountLabelSelect.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseLeave);
                    this.LoginAccountLabelSelect.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginAccountLabelSelect_MouseRightButtonDown);
                    return;
                case 106:
                    ((System.Windows.Shapes.Path)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Path_MouseRightButtonDown);
                    return;
                case 107:
                    this.LoggedInLabel = ((System.Windows.Controls.Label)(target));
                    this.LoggedInLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInLabel_MouseDown);
                    this.LoggedInLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseEnter);
                    this.LoggedInLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseLeave);
                    this.LoggedInLabel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInLabel_MouseRightButtonDown);
                    return;
                case 108:
                    ((System.Windows.Controls.Grid)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseRightButtonDown_3);
                    return;
                case 109:
                    this.LoggedInListViewSelect = ((System.Windows.Controls.StackPanel)(target));
                    this.LoggedInListViewSelect.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInListViewSelect_MouseDown);
                    this.LoggedInListViewSelect.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInListViewSelect_MouseRightButtonDown);
                    return;
                case 110:
                    this.SelectedListName = ((System.Windows.Controls.TextBlock)(target));
                    this.SelectedListName.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoggedInListViewSelect_MouseEnter);
                    this.SelectedListName.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoggedInListViewSelect_MouseLeave);
                    this.SelectedListName.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SelectedListName_MouseDown);
                    this.SelectedListName.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SelectedListName_MouseRightButtonDown);
                    return;
                case 111:
                    ((System.Windows.Controls.Menu)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Menu_MouseRightButtonDown);
                    return;
                case 112:
                    ((System.Windows.Controls.MenuItem)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.MenuItem_ContextMenuOpening_1);
                    ((System.Windows.Controls.MenuItem)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuItem_MouseRightButtonDown);
                    return;
                case 113:
                    this.DropDownImage = ((System.Windows.Controls.Grid)(target));
                    return;
                case 114:
                    this.DropDownForHostList = ((System.Windows.Controls.Image)(target));
                    this.DropDownForHostList.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter);
                    this.DropDownForHostList.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave);
                    this.DropDownForHostList.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownForHostList_MouseRightButtonDown);
                    this.DropDownForHostList.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownForHostList_MouseDown);
                    return;
                case 115:
                    this.AllComputerList = ((System.Windows.Controls.MenuItem)(target));
                    this.AllComputerList.Click += new System.Windows.RoutedEventHandler(this.AllComputerList_Click);
                    return;
                case 116:
                    this.OnlineComputerList = ((System.Windows.Controls.MenuItem)(target));
                    this.OnlineComputerList.Click += new System.Windows.RoutedEventHandler(this.OnlineComputerList_Click);
                    return;
                case 117:
                    this.InsessionComputerList = ((System.Windows.Controls.MenuItem)(target));
                    this.InsessionComputerList.Click += new System.Windows.RoutedEventHandler(this.InsessionComputerList_Click);
                    return;
                case 118:
                    this.OfflineComputerList = ((System.Windows.Controls.MenuItem)(target));
                    this.OfflineComputerList.Click += new System.Windows.RoutedEventHandler(this.OfflineComputerList_Click);
                    return;
                case 119:
                    this.BorderForSearch = ((System.Windows.Controls.Border)(target));
                    this.BorderForSearch.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseRightButtonDown);
                    this.BorderForSearch.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseLeftButtonDown);
                    return;
                case 120:
                    ((System.Windows.Controls.TextBlock)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TextBlock_MouseRightButtonDown);
                    return;
                case 121:
                    this.treeSearchBox = ((System.Windows.Controls.TextBox)(target));
                    this.treeSearchBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.treeSearchBox_TextChanged);
                    this.treeSearchBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Search_MouseEnter);
                    this.treeSearchBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Search_MouseLeave);
                    this.treeSearchBox.GotFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_GotFocus);
                    this.treeSearchBox.LostFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_LostFocus);
                    this.treeSearchBox.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.treeSearchBox_MouseRightButtonDown);
                    return;
                case 122:
                    this.Search = ((System.Windows.Controls.Image)(target));
                    this.Search.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Search_MouseRightButtonDown);
                    return;
                case 123:
                    this.SearchCloseImage = ((System.Windows.Controls.Image)(target));
                    this.SearchCloseImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SearchCloseImage_MouseDown);
                    this.SearchCloseImage.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SearchCloseImage_MouseRightButtonDown);
                    this.SearchCloseImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseEnter);
                    this.SearchCloseImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseLeave);
                    return;
                case 124:
                    this.IconPanel = ((System.Windows.Controls.StackPanel)(target));
                    this.IconPanel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.IconPanel_MouseEnter);
                    this.IconPanel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.IconPanel_MouseLeave);
                    this.IconPanel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.IconPanel_MouseRightButtonDown);
                    return;
                case 125:
                    this.RefreshIcon = ((System.Windows.Controls.Image)(target));
                    this.RefreshIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseEnter);
                    this.RefreshIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseLeave);
                    this.RefreshIcon.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RefreshIcon_MouseLeftButtonDown);
                    this.RefreshIcon.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RefreshIcon_MouseRightButtonDown);
                    return;
                case 126:
                    this.TBLine1 = ((System.Windows.Controls.TextBlock)(target));
                    this.TBLine1.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TBLine1_MouseRightButtonDown);
                    return;
                case 127:
                    this.AddGroupIcon = ((System.Windows.Controls.Image)(target));
                    this.AddGroupIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseEnter);
                    this.AddGroupIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseLeave);
                    this.AddGroupIcon.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AddGroupButton_Click);
                    this.AddGroupIcon.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AddGroupIcon_MouseRightButtonDown);
                    return;
                case 128:
                    this.TBLine = ((System.Windows.Controls.TextBlock)(target));
                    this.TBLine.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TBLine_MouseRightButtonDown);
                    return;
                case 129:
                    this.ExpandCollapseIcon = ((System.Windows.Controls.Image)(target));
                    this.ExpandCollapseIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseEnter);
                    this.ExpandCollapseIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseLeave);
                    this.ExpandCollapseIcon.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExpandCollapseIcon_Click);
                    this.ExpandCollapseIcon.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExpandCollapseIcon_MouseRightButtonDown);
                    return;
                case 130:
                    this.LoggedInLabelSelect = ((System.Windows.Controls.Label)(target));
                    this.LoggedInLabelSelect.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInLabelSelect_MouseRightButtonDown);
                    return;
                case 131:
                    this.ConnectOneTimeRPCGridDeep = ((System.Windows.Controls.Grid)(target));
                    this.ConnectOneTimeRPCGridDeep.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AttendedtabMenu_MouseEnter);
                    this.ConnectOneTimeRPCGridDeep.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AttendedtabMenu_MouseLeave);
                    this.ConnectOneTimeRPCGridDeep.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ConnectOneTimeRPCGridDeep_MouseRightButtonDown);
                    this.ConnectOneTimeRPCGridDeep.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.ConnectOneTimeRPCGridDeep_ContextMenuOpening);
                    return;
                case 132:
                    this.AccessInstantlabelDummy = ((System.Windows.Controls.Label)(target));
                    this.AccessInstantlabelDummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessInstantlabelDummy_MouseRightButtonDown);
                    this.AccessInstantlabelDummy.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.AccessInstantlabelDummy_ContextMenuOpening);
                    return;
                case 133:
                    this.AttendedGrid = ((System.Windows.Controls.Grid)(target));
                    this.AttendedGrid.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseRightButtonDown_4);
                    return;
                case 134:
                    this.AttendedtabMenuDummy = ((System.Windows.Controls.Menu)(target));
                    this.AttendedtabMenuDummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AttendedtabMenuDummy_MouseRightButtonDown);
                    this.AttendedtabMenuDummy.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.AttendedtabMenuDummy_ContextMenuOpening);
                    return;
                case 135:
                    this.ConnectOneTimeRPCGridMenuItemDummy = ((System.Windows.Controls.MenuItem)(target));
                    this.ConnectOneTimeRPCGridMenuItemDummy.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ConnectOneTimeRPCGridMenuItemDummy_MouseDown);
                    this.ConnectOneTimeRPCGridMenuItemDummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ConnectOneTimeRPCGridMenuItemDummy_MouseRightButtonDown);
                    return;
                case 136:
                    ((System.Windows.Controls.StackPanel)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.StackPanel_MouseRightButtonDown);
                    return;
                case 137:
                    this.AccessInstantLabelContentDummy = ((System.Windows.Controls.TextBlock)(target));
                    this.AccessInstantLabelContentDummy.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseEnter);
                    this.AccessInstantLabelContentDummy.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseLeave);
                    this.AccessInstantLabelContentDummy.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessInstantLabelContentDummy_MouseDown);
                    this.AccessInstantLabelContentDummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessInstantLabelContentDummy_MouseRightButtonDown);
                    return;
                case 138:
                    this.DropDownImage1Dummy = ((System.Windows.Controls.Grid)(target));
                    this.DropDownImage1Dummy.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownImage1Dummy_MouseDown);
                    this.DropDownImage1Dummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownImage1Dummy_MouseRightButtonDown);
                    return;
                case 139:
                    this.DropDownForHostList1Dummy = ((System.Windows.Controls.Image)(target));
                    this.DropDownForHostList1Dummy.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter);
                    this.DropDownForHostList1Dummy.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave);
                    this.DropDownForHostList1Dummy.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownForHostList1Dummy_MouseDown);
                    this.DropDownForHostList1Dummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DropDownForHostList1Dummy_MouseRightButtonDown);
                    return;
                case 140:
                    this.ConnectUserDummy = ((System.Windows.Controls.MenuItem)(target));
                    this.ConnectUserDummy.Click += new System.Windows.RoutedEventHandler(this.ConnectUser_Click);
                    this.ConnectUserDummy.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ConnectUserDummy_MouseRightButtonDown);
                    return;
                case 142:
                    this.Invite_UserDummy = ((System.Windows.Controls.MenuItem)(target));
                    this.Invite_UserDummy.Click += new System.Windows.RoutedEventHandler(this.Invite_User_Click);
                    return;
                case 144:
                    this.AccessRemoteComputerLabelSelectDummy = ((System.Windows.Controls.Label)(target));
                    return;
                case 145:
                    ((System.Windows.Controls.Grid)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseLeftButtonDown);
                    return;
                case 146:
                    this.SessionPanel = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 147:
                    this.RandomAccesText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 148:
                    this.InfoText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 149:
                    this.Help1 = ((System.Windows.Controls.Button)(target));
                    this.Help1.Click += new System.Windows.RoutedEventHandler(this.Help1_MouseDown);
                    return;
                case 150:
                    this.StatusGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 151:
                    this.StatusMessageImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 152:
                    this.StatusMessageText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 153:
                    this.ComputersLoadGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 154:
                    this.AutoLoginWait = ((System.Windows.Controls.Image)(target));
                    return;
                case 155:
                    this.LoginGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 156:
                    this.label4 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 157:
                    this.username = ((System.Windows.Controls.TextBox)(target));
                    this.username.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.username_TextChanged);
                    this.username.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
                    this.username.GotFocus += new System.Windows.RoutedEventHandler(this.username_GotFocus);
                    this.username.LostFocus += new System.Windows.RoutedEventHandler(this.username_LostFocus);
                    this.username.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.username_MouseLeftButtonDown);
                    return;
                case 158:
                    ((System.Windows.Controls.Border)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Border_PreviewKeyDown);
                    ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseLeftButtonDown);
                    ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Border_MouseEnter);
                    ((System.Windows.Controls.Border)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Border_MouseLeave);
                    return;
                case 159:
                    this.password = ((System.Windows.Controls.PasswordBox)(target));
                    this.password.KeyDown += new System.Windows.Input.KeyEventHandler(this.password_KeyDown);
                    this.password.PasswordChanged += new System.Windows.RoutedEventHandler(this.password_PasswordChanged);
                    return;
                case 160:
                    this.Remember_CheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.Remember_CheckBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.Remember_CheckBox_KeyDown);
                    this.Remember_CheckBox.Checked += new System.Windows.RoutedEventHandler(this.Rememberme_Checked);
                    this.Remember_CheckBox.GotFocus += new System.Windows.RoutedEventHandler(this.Remember_CheckBox_GotFocus);
                    this.Remember_CheckBox.LostFocus += new System.Windows.RoutedEventHandler(this.Remember_CheckBox_LostFocus);
                    this.Remember_CheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.Rememberme_Unchecked);
                    this.Remember_CheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.Remember_CheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 161:
                    this.ForgotPasswordButton = ((System.Windows.Controls.TextBox)(target));
                    this.ForgotPasswordButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ForgotPasswordButton_Click);
                    this.ForgotPasswordButton.KeyDown += new System.Windows.Input.KeyEventHandler(this.ForgotPasswordButton_KeyDown);
                    this.ForgotPasswordButton.GotFocus += new System.Windows.RoutedEventHandler(this.ForgotPasswordButton_GotFocus);
                    this.ForgotPasswordButton.LostFocus += new System.Windows.RoutedEventHandler(this.ForgotPasswordButton_LostFocus);
                    return;
                case 162:
                    this.SSOButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 163:
                    this.SSOButton = ((System.Windows.Controls.Button)(target));
                    this.SSOButton.Click += new System.Windows.RoutedEventHandler(this.SSOButton_Click);
                    return;
                case 165:
                    this.LoginButton = ((System.Windows.Controls.Button)(target));
                    this.LoginButton.Click += new System.Windows.RoutedEventHandler(this.LoginButton_Click);
                    this.LoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
                    this.LoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
                    this.LoginButton.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.LoginButton_MouseDoubleClick);
                    return;
                case 166:
                    this.LoginErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 167:
                    this.SSOLoginGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 168:
                    this.ssousername = ((System.Windows.Controls.TextBox)(target));
                    this.ssousername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ssousername_TextChanged);
                    this.ssousername.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
                    this.ssousername.GotFocus += new System.Windows.RoutedEventHandler(this.ssousername_GotFocus);
                    this.ssousername.LostFocus += new System.Windows.RoutedEventHandler(this.ssousername_LostFocus);
                    this.ssousername.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ssousername_MouseLeftButtonDown);
                    return;
                case 169:
                    this.SSODropDown = ((System.Windows.Controls.Border)(target));
                    this.SSODropDown.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SSODropDown_MouseLeftButtonDown);
                    this.SSODropDown.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Border_MouseEnter);
                    this.SSODropDown.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Border_MouseLeave);
                    return;
                case 170:
                    this.UsernameDropdown = ((System.Windows.Controls.Image)(target));
                    return;
                case 171:
                    this.SSORemember_CheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.SSORemember_CheckBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.SSORemember_CheckBox_KeyDown);
                    this.SSORemember_CheckBox.GotFocus += new System.Windows.RoutedEventHandler(this.SSORemember_CheckBox_GotFocus);
                    this.SSORemember_CheckBox.LostFocus += new System.Windows.RoutedEventHandler(this.SSORemember_CheckBox_LostFocus);
                    this.SSORemember_CheckBox.Checked += new System.Windows.RoutedEventHandler(this.Rememberme_Checked);
                    this.SSORemember_CheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.Rememberme_Unchecked);
                    this.SSORemember_CheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.SSORemember_CheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 172:
                    this.NonSSOButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 173:
                    this.NonSSOButton = ((System.Windows.Controls.Label)(target));
                    this.NonSSOButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.NonSSOButton_Click);
                    return;
                case 174:
                    this.SSOLabel = ((System.Windows.Controls.TextBlock)(target));
                    this.SSOLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SSOLabel_MouseEnter);
                    this.SSOLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SSOLabel_MouseLeave);
                    return;
                case 175:
                    this.SSOLoginButton = ((System.Windows.Controls.Button)(target));
                    this.SSOLoginButton.Click += new System.Windows.RoutedEventHandler(this.SSOLoginButton_Click);
                    this.SSOLoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
                    this.SSOLoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
                    return;
                case 176:
                    this.NonSSODisableButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 177:
                    this.NonSSODisableButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 178:
                    this.SSODisableLoginButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 179:
                    this.SSOLoginErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 180:
                    this.SSOConnectingPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 181:
                    this.SSOConnectingAnimation = ((System.Windows.Controls.Image)(target));
                    return;
                case 182:
                    this.ConfigurePromptGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 183:
                    this.ConnectingStackpanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 184:
                    this.AutoLoginWait1 = ((System.Windows.Controls.Image)(target));
                    return;
                case 185:
                    this.ConfigurePromptStackpanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 186:
                    this.RPCPromptEnableButton = ((System.Windows.Controls.Button)(target));
                    this.RPCPromptEnableButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RPCPromptEnableButton_MouseEnter);
                    this.RPCPromptEnableButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RPCPromptEnableButton_MouseLeave);
                    this.RPCPromptEnableButton.Click += new System.Windows.RoutedEventHandler(this.RPCPromptEnableButton_Click);
                    return;
                case 187:
                    this.NotNowCancelButton = ((System.Windows.Controls.Button)(target));
                    this.NotNowCancelButton.Click += new System.Windows.RoutedEventHandler(this.NotNowCancelButton_Click);
                    this.NotNowCancelButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.NotNowCancelButton_MouseEnter);
                    this.NotNowCancelButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.NotNowCancelButton_MouseLeave);
                    return;
                case 188:
                    this.LoggedInGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 189:
                    this.ListGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 190:
                    this.EmptyList = ((System.Windows.Controls.Label)(target));
                    return;
                case 191:
                    this.SetupUAccessForNoHost = ((System.Windows.Controls.Image)(target));
                    return;
                case 192:
                    this.GroupGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 193:
                    this.GroupHostListView = ((ObriTo.NewMultiSelectTreeView)(target));
                    this.GroupHostListView.AddHandler(System.Windows.Input.Keyboard.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(this.GroupHostListView_PreviewKeyDown));
                    this.GroupHostListView.AddHandler(System.Windows.Input.Keyboard.PreviewKeyUpEvent, new System.Windows.Input.KeyEventHandler(this.GroupHostListView_PreviewKeyUp));
                    this.GroupHostListView.AddHandler(System.Windows.Controls.TreeViewItem.ExpandedEvent, new System.Windows.RoutedEventHandler(this.GroupHostListView_Expanded));
                    this.GroupHostListView.AddHandler(System.Windows.Controls.TreeViewItem.CollapsedEvent, new System.Windows.RoutedEventHandler(this.GroupHostListView_Collapsed));
                    this.GroupHostListView.AddHandler(System.Windows.DragDrop.PreviewDragOverEvent, new System.Windows.DragEventHandler(this.GroupHostListView_PreviewDragOver));
                    this.GroupHostListView.AddHandler(System.Windows.DragDrop.DragOverEvent, new System.Windows.DragEventHandler(this.GroupHostListView_DragOver));
                    this.GroupHostListView.AddHandler(System.Windows.DragDrop.DropEvent, new System.Windows.DragEventHandler(this.GroupHostListView_Drop));
                    return;
                case 195:
                    this.ContextMenuRenameGroup = ((System.Windows.Controls.MenuItem)(target));
                    this.ContextMenuRenameGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRenameGroup_Click);
                    return;
                case 196:
                    this.ContextMenuDeleteGroup = ((System.Windows.Controls.MenuItem)(target));
                    this.ContextMenuDeleteGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuDeleteGroup_Click);
                    return;
                case 197:
                    this.ContextMenuSeparatorGroup = ((System.Windows.Controls.Separator)(target));
                    return;
                case 198:
                    this.ContextMenuCreateGroup = ((System.Windows.Controls.MenuItem)(target));
                    this.ContextMenuCreateGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuCreateGroup_Click);
                    return;
                case 199:
                    this.SetupUAccessForNoHostGroup = ((System.Windows.Controls.Image)(target));
                    return;
                case 200:
                    this.PasswordChangedGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 201:
                    this.AccessRemoteComputerGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 202:
                    this.ARCGMainGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 203:
                    this.StartAttendedSession = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 204:
                    this.ProvideInstantDisplayMessage1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 205:
                    this.SessionIdBoxLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 206:
                    this.SessionIdBox = ((System.Windows.Controls.TextBox)(target));
                    this.SessionIdBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SessionIdBox_TextChanged);
                    this.SessionIdBox.GotFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_GotFocus);
                    this.SessionIdBox.LostFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_LostFocus);
                    this.SessionIdBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.SessionIdBox_KeyDown);
                    this.SessionIdBox.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIdBox_PreviewMouseDown);
                    this.SessionIdBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
                    return;
                case 207:
                    this.OptionsPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 208:
                    this.RadioRemoteControl = ((System.Windows.Controls.RadioButton)(target));
                    this.RadioRemoteControl.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
                    this.RadioRemoteControl.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
                    return;
                case 209:
                    this.RadioFileTransfer = ((System.Windows.Controls.RadioButton)(target));
                    this.RadioFileTransfer.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
                    this.RadioFileTransfer.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
                    return;
                case 210:
                    this.ViewerUnableToConnect = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 211:
                    this.ErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 212:
                    this.SessionBtn = ((System.Windows.Controls.Button)(target));
                    this.SessionBtn.Click += new System.Windows.RoutedEventHandler(this.instantConnect_Click);
                    this.SessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseEnter);
                    this.SessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseLeave);
                    return;
                case 213:
                    this.DisableConnect = ((System.Windows.Controls.Border)(target));
                    return;
                case 214:
                    this.instantConnectClose = ((System.Windows.Controls.Button)(target));
                    this.instantConnectClose.Click += new System.Windows.RoutedEventHandler(this.instantConnectClose_Click);
                    this.instantConnectClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.instantConnectClose_MouseEnter);
                    this.instantConnectClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.instantConnectClose_MouseLeave);
                    return;
                case 215:
                    this.StartConnectStack = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 216:
                    this.ProgessRing1 = ((System.Windows.Controls.Image)(target));
                    return;
                case 217:
                    this.ConnectingMsg = ((System.Windows.Controls.Label)(target));
                    return;
                case 218:
                    this.CancelInstantSessionBtn = ((System.Windows.Controls.Image)(target));
                    this.CancelInstantSessionBtn.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CancelInstantSessionBtn_Click_1);
                    this.CancelInstantSessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseEnter);
                    this.CancelInstantSessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseLeave);
                    return;
                case 219:
                    this.InviteUser = ((System.Windows.Controls.Image)(target));
                    return;
                case 220:
                    ((System.Windows.Controls.TextBlock)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.AttendedLink_MouseEnter);
                    ((System.Windows.Controls.TextBlock)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.AttendedLink_MouseLeave);
                    ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AttendedLink_MouseLeftButtonDown);
                    return;
                case 221:
                    this.AttendedLink = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 222:
                    this.ProvideInstantAccessGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 223:
                    this.ProvideInstantTitle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 224:
                    this.ProvideInstantDisplayMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 225:
                    this.InstantAccessIDStack = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 226:
                    this.AccessIDTitle = ((System.Windows.Controls.Label)(target));
                    return;
                case 227:
                    this.sessionIDBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 228:
                    this.InstantKeyStack = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 229:
                    this.sessionHostKeyBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 230:
                    this.EndSessionBtn = ((System.Windows.Controls.Button)(target));
                    this.EndSessionBtn.Click += new System.Windows.RoutedEventHandler(this.EndSessionBtn_Click);
                    this.EndSessionBtn.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.EndSessionBtn_IsVisibleChanged);
                    this.EndSessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.EndSessionBtn_MouseEnter);
                    this.EndSessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.EndSessionBtn_MouseLeave);
                    return;
                case 231:
                    this.RefreshInstantAccessBtn = ((System.Windows.Controls.Button)(target));
                    this.RefreshInstantAccessBtn.Click += new System.Windows.RoutedEventHandler(this.instantAccessButton_Click);
                    this.RefreshInstantAccessBtn.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.RefreshInstantAccessBtn_IsVisibleChanged);
                    this.RefreshInstantAccessBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshInstantAccessBtn_MouseEnter);
                    this.RefreshInstantAccessBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshInstantAccessBtn_MouseLeave);
                    return;
                case 232:
                    this.GenrateSessionId = ((System.Windows.Controls.Image)(target));
                    return;
                case 233:
                    this.AccessRemoteComputerGrid1 = ((System.Windows.Controls.Grid)(target));
                    this.AccessRemoteComputerGrid1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessRemoteComputerGrid_MouseLeftButtonDown);
                    return;
                case 234:
                    this.RandomAccesText_Copy = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 235:
                    this.InfoInstantConnectText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 236:
                    this.SessionIdBox1 = ((System.Windows.Controls.TextBox)(target));
                    this.SessionIdBox1.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SessionIdBox_TextChanged);
                    this.SessionIdBox1.GotFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_GotFocus);
                    this.SessionIdBox1.LostFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_LostFocus);
                    this.SessionIdBox1.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.SessionIdBox_KeyDown);
                    this.SessionIdBox1.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIdBox_PreviewMouseDown);
                    this.SessionIdBox1.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
                    return;
                case 237:
                    this.HostKeyForInstant = ((System.Windows.Controls.PasswordBox)(target));
                    this.HostKeyForInstant.GotFocus += new System.Windows.RoutedEventHandler(this.HostKeyForInstant_GotFocus);
                    this.HostKeyForInstant.KeyDown += new System.Windows.Input.KeyEventHandler(this.SessionBtn_KeyDown);
                    this.HostKeyForInstant.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
                    return;
                case 238:
                    this.Passwordtext = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 239:
                    this.RadioRemoteControl1 = ((System.Windows.Controls.RadioButton)(target));
                    this.RadioRemoteControl1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
                    this.RadioRemoteControl1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
                    return;
                case 240:
                    this.RadioFileTransfer1 = ((System.Windows.Controls.RadioButton)(target));
                    this.RadioFileTransfer1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
                    this.RadioFileTransfer1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
                    return;
                case 241:
                    this.SessionBtn1 = ((System.Windows.Controls.Button)(target));
                    this.SessionBtn1.Click += new System.Windows.RoutedEventHandler(this.instantConnect_Click);
                    this.SessionBtn1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseEnter);
                    this.SessionBtn1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseLeave);
                    return;
                case 242:
                    this.ViewerUnableToConnect1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 243:
                    this.ErrorText1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 244:
                    this.StartConnectStack1 = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 245:
                    this.ProgessRing = ((System.Windows.Controls.Image)(target));
                    return;
                case 246:
                    this.ConnectingMsg1 = ((System.Windows.Controls.Label)(target));
                    return;
                case 247:
                    this.CancelInstantSessionBtn1 = ((System.Windows.Controls.Image)(target));
                    this.CancelInstantSessionBtn1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CancelInstantSessionBtn_Click_1);
                    this.CancelInstantSessionBtn1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseLeave);
                    return;
                case 248:
                    this.ConfigureRemoteAccess = ((System.Windows.Controls.Grid)(target));
                    return;
                case 249:
                    this.BackFromConfigure = ((System.Windows.Controls.Image)(target));
                    this.BackFromConfigure.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_1);
                    this.BackFromConfigure.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_1);
                    this.BackFromConfigure.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromConfigure_MouseDown);
                    return;
                case 250:
                    this.HostNameDisplayText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 251:
                    this.hostHostDesc = ((System.Windows.Controls.TextBox)(target));
                    this.hostHostDesc.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_GotFocus);
                    this.hostHostDesc.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_LostFocus);
                    this.hostHostDesc.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.hostHostDesc_TextChanged);
                    this.hostHostDesc.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostDesc_PreviewKeyDown);
                    return;
                case 252:
                    this.HostKeyDisplayText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 253:
                    this.KeyIsError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 254:
                    this.hostHostKey = ((System.Windows.Controls.PasswordBox)(target));
                    this.hostHostKey.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostKey_GotFocus);
                    this.hostHostKey.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostKey_LostFocus);
                    this.hostHostKey.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostKey_PreviewKeyDown);
                    this.hostHostKey.KeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostKey_KeyDown);
                    this.hostHostKey.PasswordChanged += new System.Windows.RoutedEventHandler(this.hostHostKey_PasswordChanged);
                    return;
                case 255:
                    this.KeyDescription = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 256:
                    this.ConfirmKeyDisplayText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 257:
                    this.hostHostKeyConfirm = ((System.Windows.Controls.PasswordBox)(target));
                    this.hostHostKeyConfirm.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostKeyConfirm_GotFocus);
                    this.hostHostKeyConfirm.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostKeyConfirm_LostFocus);
                    this.hostHostKeyConfirm.KeyUp += new System.Windows.Input.KeyEventHandler(this.hostHostKeyConfirm_KeyUp);
                    this.hostHostKeyConfirm.PasswordChanged += new System.Windows.RoutedEventHandler(this.hostHostKeyConfirm_PasswordChanged);
                    this.hostHostKeyConfirm.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostKeyConfirm_PreviewKeyDown);
                    this.hostHostKeyConfirm.KeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostKeyConfirm_KeyDown);
                    return;
                case 258:
                    this.enableRemoteAccess = ((System.Windows.Controls.Button)(target));
                    this.enableRemoteAccess.Click += new System.Windows.RoutedEventHandler(this.enableRemoteAccess_Click);
                    this.enableRemoteAccess.MouseEnter += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseEnter);
                    this.enableRemoteAccess.MouseLeave += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseLeave);
                    return;
                case 259:
                    this.HelpForKey = ((System.Windows.Controls.Image)(target));
                    this.HelpForKey.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpForKey_MouseDown);
                    return;
                case 260:
                    this.CRAErrorText2 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 261:
                    this.ErrorCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 262:
                    this.CRAErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 263:
                    this.UpgradeAccountBtn = ((System.Windows.Controls.Button)(target));
                    this.UpgradeAccountBtn.Click += new System.Windows.RoutedEventHandler(this.UpgradeAccountBtn_Click);
                    this.UpgradeAccountBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpgradeAccountBtn_MouseEnter);
                    this.UpgradeAccountBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.UpgradeAccountBtn_MouseLeave);
                    return;
                case 265:
                    this.EnterPriseConfigureRemoteAccess = ((System.Windows.Controls.Grid)(target));
                    return;
                case 266:
                    this.ConfigureBackButton = ((System.Windows.Controls.Image)(target));
                    this.ConfigureBackButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_1);
                    this.ConfigureBackButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_1);
                    this.ConfigureBackButton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromConfigure_MouseDown);
                    return;
                case 267:
                    this.EnterPrisehostHostDesc = ((System.Windows.Controls.TextBox)(target));
                    this.EnterPrisehostHostDesc.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_GotFocus);
                    this.EnterPrisehostHostDesc.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_LostFocus);
                    this.EnterPrisehostHostDesc.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.EnterPrisehostHostDesc_TextChanged);
                    this.EnterPrisehostHostDesc.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.EnterPrisehostHostDesc_PreviewKeyDown);
                    return;
                case 268:
                    this.GroupCombobox = ((System.Windows.Controls.ComboBox)(target));
                    this.GroupCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GroupCombobox_SelectionChanged);
                    return;
                case 269:
                    this.EnableNow = ((System.Windows.Controls.Button)(target));
                    this.EnableNow.Click += new System.Windows.RoutedEventHandler(this.EnableEntepriseRemoteAccess_Click);
                    this.EnableNow.MouseEnter += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseEnter);
                    this.EnableNow.MouseLeave += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseLeave);
                    return;
                case 270:
                    this.EnableNowDisableButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 271:
                    this.EntConfigErrorMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 272:
                    ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpForKey_MouseDown);
                    return;
                case 273:
                    this.PreferenceGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 274:
                    this.Tabs = ((System.Windows.Controls.TabControl)(target));
                    this.Tabs.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.Tabs_SelectionChanged);
                    return;
                case 275:
                    this.removeWPCheck = ((System.Windows.Controls.CheckBox)(target));
                    this.removeWPCheck.Checked += new System.Windows.RoutedEventHandler(this.removeWPCheck_Checked);
                    this.removeWPCheck.Unchecked += new System.Windows.RoutedEventHandler(this.removeWPCheck_Unchecked);
                    this.removeWPCheck.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.removeWPCheck.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 276:
                    this.removeWPCheckLb = ((System.Windows.Controls.Label)(target));
                    return;
                case 277:
                    this.aeroCheck = ((System.Windows.Controls.CheckBox)(target));
                    this.aeroCheck.Checked += new System.Windows.RoutedEventHandler(this.aeroCheck_Checked);
                    this.aeroCheck.Unchecked += new System.Windows.RoutedEventHandler(this.aeroCheck_Unchecked);
                    this.aeroCheck.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.aeroCheck.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 278:
                    this.checkBoxFont = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxFont.Checked += new System.Windows.RoutedEventHandler(this.checkBoxFont_Checked);
                    this.checkBoxFont.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxFont_Unchecked);
                    this.checkBoxFont.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.checkBoxFont.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 279:
                    this.enableAutoUpdate = ((System.Windows.Controls.CheckBox)(target));
                    this.enableAutoUpdate.Checked += new System.Windows.RoutedEventHandler(this.enableAutoUpdate_Checked);
                    this.enableAutoUpdate.Unchecked += new System.Windows.RoutedEventHandler(this.enableAutoUpdate_Unchecked);
                    this.enableAutoUpdate.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.enableAutoUpdate.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 280:
                    this.HibernateLine = ((System.Windows.Controls.Label)(target));
                    return;
                case 281:
                    this.Hibernate = ((System.Windows.Controls.CheckBox)(target));
                    this.Hibernate.Checked += new System.Windows.RoutedEventHandler(this.Hibernate_Checked);
                    this.Hibernate.Unchecked += new System.Windows.RoutedEventHandler(this.Hibernate_Unchecked);
                    this.Hibernate.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.Hibernate.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 282:
                    this.ShowHidechkBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowHidechkBox.Checked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Checked);
                    this.ShowHidechkBox.Unchecked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Unchecked);
                    this.ShowHidechkBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowHidechkBox_MouseEnter);
                    this.ShowHidechkBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ShowHidechkBox_MouseLeave);
                    return;
                case 283:
                    this.ShowNotifications = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowNotifications.Checked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Checked);
                    this.ShowNotifications.Unchecked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Unchecked);
                    this.ShowNotifications.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.ShowNotifications.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 284:
                    this.SRNB = ((System.Windows.Controls.Label)(target));
                    return;
                case 285:
                    this.ShowRemoteaccessNotificationschkBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowRemoteaccessNotificationschkBox.Checked += new System.Windows.RoutedEventHandler(this.ShowRemoteaccessNotificationschkBox_Checked);
                    this.ShowRemoteaccessNotificationschkBox.Unchecked += new System.Windows.RoutedEventHandler(this.ShowRemoteaccessNotificationschkBox_Unchecked);
                    this.ShowRemoteaccessNotificationschkBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowRemoteaccessNotificationschkBox_MouseEnter);
                    this.ShowRemoteaccessNotificationschkBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ShowRemoteaccessNotificationschkBox_MouseLeave);
                    return;
                case 286:
                    this.KeyCombination = ((System.Windows.Controls.CheckBox)(target));
                    this.KeyCombination.Checked += new System.Windows.RoutedEventHandler(this.KeyCombination_Checked);
                    this.KeyCombination.Unchecked += new System.Windows.RoutedEventHandler(this.KeyCombination_Unchecked);
                    this.KeyCombination.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.KeyCombination.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 287:
                    this.enableLanCombo = ((System.Windows.Controls.CheckBox)(target));
                    this.enableLanCombo.Checked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Checked);
                    this.enableLanCombo.Unchecked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Unchecked);
                    this.enableLanCombo.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.enableLanCombo.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 288:
                    this.enableUdpCombo = ((System.Windows.Controls.CheckBox)(target));
                    this.enableUdpCombo.Checked += new System.Windows.RoutedEventHandler(this.enableUdpCombo_Checked);
                    this.enableUdpCombo.Unchecked += new System.Windows.RoutedEventHandler(this.enableUdpCombo_Unchecked);
                    this.enableUdpCombo.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.enableUdpCombo.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 289:
                    this.enableudplabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 290:
                    this.enableh265 = ((System.Windows.Controls.CheckBox)(target));
                    this.enableh265.Checked += new System.Windows.RoutedEventHandler(this.enableh265_Checked);
                    this.enableh265.Unchecked += new System.Windows.RoutedEventHandler(this.enableh265_Unchecked);
                    this.enableh265.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.enableh265.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 291:
                    this.enableh265label = ((System.Windows.Controls.Label)(target));
                    return;
                case 292:
                    this.SetCursor = ((System.Windows.Controls.CheckBox)(target));
                    this.SetCursor.Checked += new System.Windows.RoutedEventHandler(this.SetCursor_Checked);
                    this.SetCursor.Unchecked += new System.Windows.RoutedEventHandler(this.SetCursor_Unchecked);
                    this.SetCursor.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.SetCursor.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 293:
                    this.RemberHostKey = ((System.Windows.Controls.CheckBox)(target));
                    this.RemberHostKey.Checked += new System.Windows.RoutedEventHandler(this.RemberHostKey_Checked);
                    this.RemberHostKey.Unchecked += new System.Windows.RoutedEventHandler(this.RemberHostKey_Unchecked);
                    this.RemberHostKey.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.RemberHostKey.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 294:
                    this.CoreviewerClassicMenu = ((System.Windows.Controls.CheckBox)(target));
                    this.CoreviewerClassicMenu.Checked += new System.Windows.RoutedEventHandler(this.CoreviewerClassicMenu_Checked);
                    this.CoreviewerClassicMenu.Unchecked += new System.Windows.RoutedEventHandler(this.CoreviewerClassicMenu_Unchecked);
                    this.CoreviewerClassicMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CoreviewerClassicMenu_MouseEnter);
                    this.CoreviewerClassicMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CoreviewerClassicMenu_MouseLeave);
                    return;
                case 295:
                    this.HWAcclr = ((System.Windows.Controls.CheckBox)(target));
                    this.HWAcclr.Checked += new System.Windows.RoutedEventHandler(this.HWAcclr_Checked);
                    this.HWAcclr.Unchecked += new System.Windows.RoutedEventHandler(this.HWAcclr_Unchecked);
                    this.HWAcclr.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.HWAcclr.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 296:
                    this.ConnectViaRDP = ((System.Windows.Controls.CheckBox)(target));
                    this.ConnectViaRDP.Checked += new System.Windows.RoutedEventHandler(this.ConnectViaRDP_Checked);
                    this.ConnectViaRDP.Unchecked += new System.Windows.RoutedEventHandler(this.ConnectViaRDP_Unchecked);
                    this.ConnectViaRDP.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConnectViaRDP_MouseEnter);
                    this.ConnectViaRDP.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConnectViaRDP_MouseLeave);
                    return;
                case 297:
                    this.AllowWindowsLoginLine = ((System.Windows.Controls.Label)(target));
                    return;
                case 298:
                    this.AllowWindowsLoginCB = ((System.Windows.Controls.CheckBox)(target));
                    this.AllowWindowsLoginCB.Checked += new System.Windows.RoutedEventHandler(this.AllowWindowsLogin_Checked);
                    this.AllowWindowsLoginCB.Unchecked += new System.Windows.RoutedEventHandler(this.AllowWindowsLogin_Unchecked);
                    this.AllowWindowsLoginCB.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AllowWindowsLogin_MouseEnter);
                    this.AllowWindowsLoginCB.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AllowWindowsLogin_MouseLeave);
                    return;
                case 299:
                    this.RemotePCWindowsStarup = ((System.Windows.Controls.CheckBox)(target));
                    this.RemotePCWindowsStarup.Checked += new System.Windows.RoutedEventHandler(this.RemotePCWindowsStarup_Checked);
                    this.RemotePCWindowsStarup.Unchecked += new System.Windows.RoutedEventHandler(this.RemotePCWindowsStarup_Unchecked);
                    this.RemotePCWindowsStarup.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemotePCWindowsStarup_MouseEnter);
                    this.RemotePCWindowsStarup.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemotePCWindowsStarup_MouseLeave);
                    return;
                case 300:
                    this.WLBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 301:
                    this.SleepSettingsStack = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 302:
                    this.SleepText1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 303:
                    this.SleepText2 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 304:
                    this.SleepTimerPref = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 305:
                    this.PowerSettingsButton = ((System.Windows.Controls.Button)(target));
                    this.PowerSettingsButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.PowerSettingsButton_MouseEnter);
                    this.PowerSettingsButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.PowerSettingsButton_MouseLeave);
                    this.PowerSettingsButton.Click += new System.Windows.RoutedEventHandler(this.PowerSettingsButton_Click);
                    return;
                case 306:
                    this.SleepSettingsLine = ((System.Windows.Shapes.Line)(target));
                    return;
                case 307:
                    this.WOLPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 308:
                    this.ConfigureForWOL = ((System.Windows.Controls.Button)(target));
                    this.ConfigureForWOL.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
                    this.ConfigureForWOL.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
                    this.ConfigureForWOL.Click += new System.Windows.RoutedEventHandler(this.ConfigureForWOL_Click);
                    return;
                case 309:
                    this.SleepSettingsLine1 = ((System.Windows.Shapes.Line)(target));
                    return;
                case 310:
                    this.DisplayQualityPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 311:
                    this.QualityComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.QualityComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.QualityComboBox_SelectionChanged);
                    this.QualityComboBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.QualityComboBox_MouseEnter);
                    this.QualityComboBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.QualityComboBox_MouseLeave);
                    return;
                case 312:
                    this.InactivityPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 313:
                    this.InactivitySlider = ((System.Windows.Controls.Slider)(target));
                    this.InactivitySlider.KeyUp += new System.Windows.Input.KeyEventHandler(this.InactivitySlider_KeyUp);
                    this.InactivitySlider.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.InactivitySlider_PreviewKeyDown);
                    this.InactivitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.InactivitySlider_ValueChanged);
                    return;
                case 314:
                    this.TimeLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 315:
                    this.BlankHostScreenBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 316:
                    this.InstallDisplayDriver = ((System.Windows.Controls.Button)(target));
                    this.InstallDisplayDriver.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
                    this.InstallDisplayDriver.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
                    this.InstallDisplayDriver.Click += new System.Windows.RoutedEventHandler(this.InstallDisplayDriver_click);
                    return;
                case 317:
                    this.BlankHostScreenLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 318:
                    this.PrintScreenBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 319:
                    this.InstallPrinterDriver = ((System.Windows.Controls.Button)(target));
                    this.InstallPrinterDriver.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
                    this.InstallPrinterDriver.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
                    this.InstallPrinterDriver.Click += new System.Windows.RoutedEventHandler(this.InstallPrinterDriver_click);
                    return;
                case 320:
                    this.PrintScreenLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 321:
                    this.SaveRecordingFiles = ((System.Windows.Controls.Border)(target));
                    return;
                case 322:
                    this.chkRecording = ((System.Windows.Controls.CheckBox)(target));
                    this.chkRecording.KeyDown += new System.Windows.Input.KeyEventHandler(this.chkRecording_KeyDown);
                    this.chkRecording.GotFocus += new System.Windows.RoutedEventHandler(this.chkRecording_GotFocus);
                    this.chkRecording.LostFocus += new System.Windows.RoutedEventHandler(this.chkRecording_LostFocus);
                    this.chkRecording.Checked += new System.Windows.RoutedEventHandler(this.chkRecording_Checked);
                    this.chkRecording.Unchecked += new System.Windows.RoutedEventHandler(this.chkRecording_Unchecked);
                    this.chkRecording.MouseEnter += new System.Windows.Input.MouseEventHandler(this.chkRecording_MouseEnter);
                    this.chkRecording.MouseLeave += new System.Windows.Input.MouseEventHandler(this.chkRecording_MouseLeave);
                    return;
                case 323:
                    this.SaveRecordingTextBox = ((System.Windows.Controls.TextBox)(target));
                    this.SaveRecordingTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SaveRecordingTextBox_TextChanged);
                    return;
                case 324:
                    this.SaveRecordingFilesBrowse = ((System.Windows.Controls.Button)(target));
                    this.SaveRecordingFilesBrowse.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseEnter);
                    this.SaveRecordingFilesBrowse.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseLeave);
                    this.SaveRecordingFilesBrowse.Click += new System.Windows.RoutedEventHandler(this.SaveRecordingFilesBrowse_Click);
                    return;
                case 325:
                    this.RecordingQuotaTB = ((System.Windows.Controls.TextBox)(target));
                    this.RecordingQuotaTB.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.RecordingQuotaTB_TextChanged);
                    this.RecordingQuotaTB.AddHandler(System.Windows.DataObject.PastingEvent, new System.Windows.DataObjectPastingEventHandler(this.RecordingQuotaTB_Pasting));
                    this.RecordingQuotaTB.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
                    this.RecordingQuotaTB.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.RecordingQuotaTB_PreviewKeyDown);
                    return;
                case 326:
                    this.SaveRecordingFiles_old = ((System.Windows.Controls.Border)(target));
                    return;
                case 327:
                    this.SaveRecordingTextBox_old = ((System.Windows.Controls.TextBox)(target));
                    this.SaveRecordingTextBox_old.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SaveRecordingTextBox_TextChanged);
                    return;
                case 328:
                    this.SaveRecordingFilesBrowse_old = ((System.Windows.Controls.Button)(target));
                    this.SaveRecordingFilesBrowse_old.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseEnter);
                    this.SaveRecordingFilesBrowse_old.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseLeave);
                    this.SaveRecordingFilesBrowse_old.Click += new System.Windows.RoutedEventHandler(this.SaveRecordingFilesBrowse_Click);
                    return;
                case 329:
                    this.ClearCredentialsBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 330:
                    this.ClearCredentialsTextBlock = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 331:
                    this.ClearCredentialsButton = ((System.Windows.Controls.Button)(target));
                    this.ClearCredentialsButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ClearCredentialsButton_MouseEnter);
                    this.ClearCredentialsButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearCredentialsButton_MouseLeave);
                    this.ClearCredentialsButton.Click += new System.Windows.RoutedEventHandler(this.ClearCredentialsButton_Click);
                    return;
                case 332:
                    this.BackFromPreference = ((System.Windows.Controls.Image)(target));
                    this.BackFromPreference.MouseEnter += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseEnter);
                    this.BackFromPreference.MouseLeave += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseLeave);
                    this.BackFromPreference.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromPreference_MouseDown);
                    return;
                case 333:
                    this.FeedbackGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 334:
                    this.FeedbackLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 335:
                    this.FeebackSpanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 336:
                    this.fbUsername1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 337:
                    this.fbUsername = ((System.Windows.Controls.TextBox)(target));
                    this.fbUsername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
                    this.fbUsername.GotFocus += new System.Windows.RoutedEventHandler(this.fbUsername_GotFocus);
                    this.fbUsername.LostFocus += new System.Windows.RoutedEventHandler(this.fbUsername_LostFocus);
                    return;
                case 338:
                    this.fbContactNo1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 339:
                    this.fbContactNo = ((System.Windows.Controls.TextBox)(target));
                    this.fbContactNo.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.fbContactNo_PreviewTextInput);
                    this.fbContactNo.GotFocus += new System.Windows.RoutedEventHandler(this.fbContactNo_GotFocus);
                    this.fbContactNo.LostFocus += new System.Windows.RoutedEventHandler(this.fbContactNo_LostFocus);
                    this.fbContactNo.KeyDown += new System.Windows.Input.KeyEventHandler(this.fbContactNo_KeyDown);
                    return;
                case 340:
                    this.fbMsg1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 341:
                    this.fbMsg = ((System.Windows.Controls.TextBox)(target));
                    this.fbMsg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
                    this.fbMsg.GotFocus += new System.Windows.RoutedEventHandler(this.fbMsg_GotFocus);
                    this.fbMsg.LostFocus += new System.Windows.RoutedEventHandler(this.fbMsg_LostFocus);
                    return;
                case 342:
                    this.fbSend = ((System.Windows.Controls.Button)(target));
                    this.fbSend.Click += new System.Windows.RoutedEventHandler(this.fbSend_Click);
                    this.fbSend.MouseEnter += new System.Windows.Input.MouseEventHandler(this.fbSend_MouseEnter);
                    this.fbSend.MouseLeave += new System.Windows.Input.MouseEventHandler(this.fbSend_MouseLeave);
                    return;
                case 343:
                    this.fbClose = ((System.Windows.Controls.Button)(target));
                    this.fbClose.Click += new System.Windows.RoutedEventHandler(this.fbClose_Click_1);
                    this.fbClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.fbClose_MouseEnter);
                    this.fbClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.fbClose_MouseLeave);
                    return;
                case 344:
                    this.ErrorLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 345:
                    this.Trustedwindow_Grid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 346:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.TrustedClose_Click);
                    return;
                case 348:
                    this.Trusted_Label1 = ((System.Windows.Controls.Label)(target));
                    return;
                case 349:
                    this.Trusted_Label = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 350:
                    this.LearnAboutlabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 351:
                    this.KnowMorwTrusted = ((System.Windows.Controls.Button)(target));
                    this.KnowMorwTrusted.Click += new System.Windows.RoutedEventHandler(this.KnowMore_Click);
                    return;
                case 353:
                    this.SignUpNowGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 354:
                    this.NewToRPC = ((System.Windows.Controls.TextBlock)(target));
                    this.NewToRPC.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.NewToRPC_MouseLeftButtonDown);
                    this.NewToRPC.MouseEnter += new System.Windows.Input.MouseEventHandler(this.NewToRPC_MouseEnter);
                    this.NewToRPC.MouseLeave += new System.Windows.Input.MouseEventHandler(this.NewToRPC_MouseLeave);
                    return;
                case 355:
                    this.SignUpButton = ((System.Windows.Controls.Label)(target));
                    this.SignUpButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SignUpButton_Click);
                    return;
                case 356:
                    this.ForgotPasswordLabel1 = ((System.Windows.Controls.TextBlock)(target));
                    this.ForgotPasswordLabel1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseEnter);
                    this.ForgotPasswordLabel1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseLeave);
                    return;
                case 357:
                    this.ConfigureNowGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 358:
                    this.ConfigureNowSetCompAlwaysONText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 359:
                    this.SetupUAccess = ((System.Windows.Controls.Button)(target));
                    this.SetupUAccess.Click += new System.Windows.RoutedEventHandler(this.ConfigureUnAttendedAccess_Click);
                    this.SetupUAccess.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseEnter);
                    this.SetupUAccess.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseLeave);
                    return;
                case 360:
                    this.ComputerRemovedMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 361:
                    this.FreeTrialGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 362:
                    this.FreeTrialSetCompAlwaysONText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 363:
                    this.SetupUAccess1 = ((System.Windows.Controls.Button)(target));
                    this.SetupUAccess1.Click += new System.Windows.RoutedEventHandler(this.ConfigureUnAttendedAccess_Click);
                    this.SetupUAccess1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseEnter);
                    this.SetupUAccess1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseLeave);
                    return;
                case 364:
                    this.FreeTrailText1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 365:
                    this.DaysText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 366:
                    this.Upgrade1 = ((System.Windows.Controls.Button)(target));
                    this.Upgrade1.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
                    this.Upgrade1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.Upgrade1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
                    return;
                case 367:
                    this.ComputerRemovedMessage1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 368:
                    this.FreeTrialWithoutConfigureGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 369:
                    this.FreeTrailText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 370:
                    this.DaysText1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 371:
                    this.Upgrade2 = ((System.Windows.Controls.Button)(target));
                    this.Upgrade2.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
                    this.Upgrade2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.Upgrade2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
                    return;
                case 372:
                    this.UpgradeGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 373:
                    this.UpgradeMsg = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 374:
                    this.Upgrade = ((System.Windows.Controls.Button)(target));
                    this.Upgrade.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
                    this.Upgrade.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.Upgrade.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
                    return;
                case 375:
                    this.SessionIDIntellisense = ((System.Windows.Controls.ListBox)(target));
                    this.SessionIDIntellisense.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.SessionIDIntellisense_SelectionChanged);
                    this.SessionIDIntellisense.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionIDIntellisense_MouseEnter);
                    this.SessionIDIntellisense.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionIDIntellisense_MouseLeave);
                    this.SessionIDIntellisense.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIDIntellisense_MouseLeftButtonDown);
                    return;
                case 376:
                    this.UsernameIntellisense = ((System.Windows.Controls.ListBox)(target));
                    this.UsernameIntellisense.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.UsernameIntellisense_SelectionChanged);
                    this.UsernameIntellisense.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseEnter);
                    this.UsernameIntellisense.MouseLeave += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseLeave);
                    this.UsernameIntellisense.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameIntellisense_PreviewMouseLeftButtonDown);
                    return;
                case 377:
                    this.GeneralMessageBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 378:
                    this.GeneralMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 379:
                    this.PopupClose = ((System.Windows.Controls.Image)(target));
                    this.PopupClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.PopupClose_MouseLeftButtonDown);
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
