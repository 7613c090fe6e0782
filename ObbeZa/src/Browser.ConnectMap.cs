using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaBexDesktop;
using Spire.Pdf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketSharp;
using WebSocketSharp.Net.WebSockets;
using static CalvaBexFileTransfer.JALVERACommonLogging;
using Point = System.Windows.Point;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace ObbeZa
{
    public partial class Browser : Window, GongSolutions.Wpf.DragDrop.IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
               
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ObbeZa = ((ObbeZa.FileTransferMainUI)(target));
            this.ObbeZa.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.FileTransferMainUIWindow_MouseDown);
            this.ObbeZa.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ObbeZa_MouseLeftButtonDown);
            this.ObbeZa.Loaded += new System.Windows.RoutedEventHandler(this.ObbeZa_Loaded);
            this.ObbeZa.Closing += new System.ComponentModel.CancelEventHandler(this.ObbeZa_Closing);
            this.ObbeZa.Closed += new System.EventHandler(this.ObbeZa_Closed);
            this.ObbeZa.SizeChanged += new System.Windows.SizeChangedEventHandler(this.ObbeZa_SizeChanged);
            this.ObbeZa.StateChanged += new System.EventHandler(this.ObbeZa_StateChanged);
            return;
            case 2:
            ((System.Windows.Controls.ContextMenu)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.ContextMenu_Opening);
            return;
            case 20:
            this.FileTransferViewerTaskBarItemInfo = ((System.Windows.Shell.TaskbarItemInfo)(target));
            return;
            case 21:
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandBinding_CanExecute);
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_Executed_Close);
            return;
            case 22:
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandBinding_CanExecute);
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_Executed_Maximize);
            return;
            case 23:
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandBinding_CanExecute);
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_Executed_Minimize);
            return;
            case 24:
            ((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.CommandBinding_CanExecute);
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_Executed_Restore);
            return;
            case 25:
            this.MainWindowBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 26:
            this.parentContainer = ((System.Windows.Controls.Grid)(target));
            return;
            case 27:
            this.ChromeWindowGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 28:
            this.FTHeaderLogo = ((System.Windows.Controls.Image)(target));
            return;
            case 29:
            this.FileTransferTitle = ((System.Windows.Controls.TextBlock)(target));
            this.FileTransferTitle.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.FileTransferTextBlock_ToolTipOpening);
            return;
            case 30:
            this.RestoreButton = ((System.Windows.Controls.Button)(target));
            return;
            case 31:
            this.MaximizeButton = ((System.Windows.Controls.Button)(target));
            return;
            case 32:
            this.FTGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 33:
            this.NormalFT = ((System.Windows.Controls.Grid)(target));
            return;
            case 34:
            this.ReconnectionMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.grdNoInternet = ((System.Windows.Controls.Grid)(target));
            return;
            case 36:
            this.Leftpanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 37:
            this.LocalComputer = ((System.Windows.Controls.Image)(target));
            return;
            case 38:
            this.LocalComputerName = ((System.Windows.Controls.TextBlock)(target));
            this.LocalComputerName.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.FileTransferTextBlock_ToolTipOpening);
            return;
            case 39:
            this.LeftTopPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 40:
            this.LocalHomebackBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 41:
            this.LocalHome = ((System.Windows.Controls.Button)(target));
            this.LocalHome.Click += new System.Windows.RoutedEventHandler(this.LocalHome_Click);
            this.LocalHome.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LocalHome_MouseEnter);
            this.LocalHome.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LocalHome_MouseLeave);
            this.LocalHome.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LocalHome_PreviewMouseLeftButtonDown);
            this.LocalHome.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LocalHome_PreviewMouseLeftButtonUp);
            return;
            case 42:
            this.LocalPreviousBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 43:
            this.LocalFolderPrevious = ((System.Windows.Controls.Button)(target));
            this.LocalFolderPrevious.Click += new System.Windows.RoutedEventHandler(this.LocalFolderPrevious_Click);
            this.LocalFolderPrevious.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LocalFolderPrevious_PreviewMouseLeftButtonDown);
            this.LocalFolderPrevious.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LocalFolderPrevious_PreviewMouseLeftButtonUp);
            this.LocalFolderPrevious.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LocalFolderPrevious_MouseEnter);
            this.LocalFolderPrevious.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LocalFolderPrevious_MouseLeave);
            return;
            case 44:
            this.LocalBackBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 45:
            this.LocalFolderUp = ((System.Windows.Controls.Button)(target));
            this.LocalFolderUp.Click += new System.Windows.RoutedEventHandler(this.LocalFolderUp_Click);
            this.LocalFolderUp.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LocalFolderUp_PreviewMouseLeftButtonDown);
            this.LocalFolderUp.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LocalFolderUp_PreviewMouseLeftButtonUp);
            this.LocalFolderUp.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LocalFolderUp_MouseEnter);
            this.LocalFolderUp.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LocalFolderUp_MouseLeave);
            return;
            case 46:
            this.LeftHeader = ((System.Windows.Controls.ComboBox)(target));
            this.LeftHeader.KeyDown += new System.Windows.Input.KeyEventHandler(this.LeftHeader_KeyDown);
            this.LeftHeader.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.LeftHeader_SelectionChanged);
            return;
            case 48:
            this.LeftTopTopbar = ((System.Windows.Controls.Grid)(target));
            return;
            case 49:
            this.LocalNewFolderBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 50:
            this.LeftTopPanelCreateNewFolderBtn = ((System.Windows.Controls.Button)(target));
            this.LeftTopPanelCreateNewFolderBtn.Click += new System.Windows.RoutedEventHandler(this.LeftTopPanelCreateNewFolderClick);
            this.LeftTopPanelCreateNewFolderBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LeftTopPanelCreateNewFolderBtn_MouseEnter);
            this.LeftTopPanelCreateNewFolderBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LeftTopPanelCreateNewFolderBtn_MouseLeave);
            this.LeftTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown);
            this.LeftTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp);
            return;
            case 51:
            this.LocalDeleteborder = ((System.Windows.Controls.Border)(target));
            return;
            case 52:
            this.LeftTopPanelDeleteBtn = ((System.Windows.Controls.Button)(target));
            this.LeftTopPanelDeleteBtn.Click += new System.Windows.RoutedEventHandler(this.LeftDelete_Click);
            this.LeftTopPanelDeleteBtn.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LeftTopPanelDeleteBtn_PreviewMouseLeftButtonDown);
            this.LeftTopPanelDeleteBtn.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LeftTopPanelDeleteBtn_PreviewMouseLeftButtonUp);
            this.LeftTopPanelDeleteBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LeftTopPanelDeleteBtn_MouseEnter);
            this.LeftTopPanelDeleteBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LeftTopPanelDeleteBtn_MouseLeave);
            return;
            case 53:
            this.LocalRefreshborder = ((System.Windows.Controls.Border)(target));
            return;
            case 54:
            this.LocalRefresh = ((System.Windows.Controls.Button)(target));
            this.LocalRefresh.Click += new System.Windows.RoutedEventHandler(this.LocalRefresh_Click);
            this.LocalRefresh.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LocalRefresh_PreviewMouseLeftButtonDown);
            this.LocalRefresh.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LocalRefresh_PreviewMouseLeftButtonUp);
            this.LocalRefresh.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LocalRefresh_MouseEnter);
            this.LocalRefresh.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LocalRefresh_MouseLeave);
            return;
            case 55:
            this.viewerToHost = ((System.Windows.Controls.Button)(target));
            this.viewerToHost.Click += new System.Windows.RoutedEventHandler(this.ViewerToHost_Click);
            this.viewerToHost.MouseEnter += new System.Windows.Input.MouseEventHandler(this.viewerToHost_MouseEnter_1);
            this.viewerToHost.MouseLeave += new System.Windows.Input.MouseEventHandler(this.viewerToHost_MouseLeave_1);
            this.viewerToHost.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.viewerToHost_PreviewKeyDown);
            return;
            case 56:
            this.LeftFolderListing = ((ObbeZa.DragSelectDataGrid)(target));
            return;
            case 58:
            this.LeftName = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 62:
            this.sizecolumn = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 63:
            this.lastModifiedColumn = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 64:
            this.LeftListContextMenu = ((System.Windows.Controls.ContextMenu)(target));
            return;
            case 65:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.LeftNewFolder_Click);
            return;
            case 66:
            this.LeftRename = ((System.Windows.Controls.MenuItem)(target));
            this.LeftRename.Click += new System.Windows.RoutedEventHandler(this.LeftRename_Click);
            return;
            case 67:
            this.LeftSeparator = ((System.Windows.Controls.Separator)(target));
            return;
            case 68:
            this.LeftDelete = ((System.Windows.Controls.MenuItem)(target));
            this.LeftDelete.Click += new System.Windows.RoutedEventHandler(this.LeftDelete_Click);
            return;
            case 69:
            this.LocalItemsCount = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 70:
            this.RemoteComputer = ((System.Windows.Controls.Image)(target));
            return;
            case 71:
            this.btnConnect1 = ((System.Windows.Controls.Button)(target));
            this.btnConnect1.Click += new System.Windows.RoutedEventHandler(this.btnSession_Click);
            this.btnConnect1.MouseMove += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseMove);
            this.btnConnect1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseEnter);
            this.btnConnect1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseLeave);
            return;
            case 72:
            this.RemoteComputerName = ((System.Windows.Controls.TextBlock)(target));
            this.RemoteComputerName.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.FileTransferTextBlock_ToolTipOpening);
            return;
            case 73:
            this.RightTopPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 74:
            this.RemoteHomeBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 75:
            this.RemoteHome = ((System.Windows.Controls.Button)(target));
            this.RemoteHome.Click += new System.Windows.RoutedEventHandler(this.RemoteHome_Click);
            this.RemoteHome.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RemoteHome_PreviewMouseLeftButtonDown);
            this.RemoteHome.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RemoteHome_PreviewMouseLeftButtonUp);
            this.RemoteHome.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemoteHome_MouseEnter);
            this.RemoteHome.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemoteHome_MouseLeave);
            return;
            case 76:
            this.RemotePreviousbutton = ((System.Windows.Controls.Border)(target));
            return;
            case 77:
            this.RemoteFoldePrevious = ((System.Windows.Controls.Button)(target));
            this.RemoteFoldePrevious.Click += new System.Windows.RoutedEventHandler(this.RemoteFolderPrevious_Click);
            this.RemoteFoldePrevious.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RemoteFolderPrevious_PreviewMouseLeftButtonDown);
            this.RemoteFoldePrevious.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RemoteFolderPrevious_PreviewMouseLeftButtonUp);
            this.RemoteFoldePrevious.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemoteFolderPrevious_MouseEnter);
            this.RemoteFoldePrevious.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemoteFolderPrevious_MouseLeave);
            return;
            case 78:
            this.Remotebackbutton = ((System.Windows.Controls.Border)(target));
            return;
            case 79:
            this.RemoteFolderUp = ((System.Windows.Controls.Button)(target));
            this.RemoteFolderUp.Click += new System.Windows.RoutedEventHandler(this.RemoteFolderUp_Click);
            this.RemoteFolderUp.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RemoteFolderUp_PreviewMouseLeftButtonDown);
            this.RemoteFolderUp.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RemoteFolderUp_PreviewMouseLeftButtonUp);
            this.RemoteFolderUp.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemoteFolderUp_MouseEnter);
            this.RemoteFolderUp.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemoteFolderUp_MouseLeave);
            return;
            case 80:
            this.RightHeader = ((System.Windows.Controls.ComboBox)(target));
            this.RightHeader.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.RightHeader_SelectionChanged);
            this.RightHeader.KeyDown += new System.Windows.Input.KeyEventHandler(this.RightHeader_KeyDown);
            return;
            case 82:
            this.RightTopTopbar = ((System.Windows.Controls.Grid)(target));
            return;
            case 83:
            this.Remotecreatefolder = ((System.Windows.Controls.Border)(target));
            return;
            case 84:
            this.RightTopPanelCreateNewFolderBtn = ((System.Windows.Controls.Button)(target));
            this.RightTopPanelCreateNewFolderBtn.Click += new System.Windows.RoutedEventHandler(this.RightTopPanelCreateNewFolderClick);
            this.RightTopPanelCreateNewFolderBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RightTopPanelCreateNewFolderBtn_MouseEnter);
            this.RightTopPanelCreateNewFolderBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RightTopPanelCreateNewFolderBtn_MouseLeave);
            this.RightTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown);
            this.RightTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp);
            return;
            case 85:
            this.RemoteDeleteBoreder = ((System.Windows.Controls.Border)(target));
            return;
            case 86:
            this.RightTopPanelDeleteBtn = ((System.Windows.Controls.Button)(target));
            this.RightTopPanelDeleteBtn.Click += new System.Windows.RoutedEventHandler(this.RightDelete_Click);
            this.RightTopPanelDeleteBtn.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RightTopPanelDeleteBtn_PreviewMouseLeftButtonDown);
            this.RightTopPanelDeleteBtn.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RightTopPanelDeleteBtn_PreviewMouseLeftButtonUp);
            this.RightTopPanelDeleteBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RightTopPanelDeleteBtn_MouseEnter);
            this.RightTopPanelDeleteBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RightTopPanelDeleteBtn_MouseLeave);
            return;
            case 87:
            this.RemoteRefreshborder = ((System.Windows.Controls.Border)(target));
            return;
            case 88:
            this.RemoteRefresh = ((System.Windows.Controls.Button)(target));
            this.RemoteRefresh.Click += new System.Windows.RoutedEventHandler(this.RemoteRefresh_Click);
            this.RemoteRefresh.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemoteRefresh_MouseEnter);
            this.RemoteRefresh.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemoteRefresh_MouseLeave);
            this.RemoteRefresh.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.RemoteRefresh_PreviewMouseLeftButtonDown);
            this.RemoteRefresh.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RemoteRefresh_PreviewMouseLeftButtonUp);
            return;
            case 89:
            this.hostToViewer = ((System.Windows.Controls.Button)(target));
            this.hostToViewer.Click += new System.Windows.RoutedEventHandler(this.HostToViewer_Click);
            this.hostToViewer.MouseEnter += new System.Windows.Input.MouseEventHandler(this.viewerToHost_MouseEnter_1);
            this.hostToViewer.MouseLeave += new System.Windows.Input.MouseEventHandler(this.viewerToHost_MouseLeave_1);
            this.hostToViewer.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.hostToViewer_PreviewKeyDown);
            return;
            case 91:
            this.RightFolderListing = ((ObbeZa.DragSelectDataGrid)(target));
            return;
            case 93:
            this.RightName = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 95:
            this.RightSize = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 96:
            this.RightDate = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 97:
            this.RightListContextMenu = ((System.Windows.Controls.ContextMenu)(target));
            return;
            case 98:
            this.RightNewFolder = ((System.Windows.Controls.MenuItem)(target));
            this.RightNewFolder.Click += new System.Windows.RoutedEventHandler(this.RightNewFolder_Click);
            return;
            case 99:
            this.RightRename = ((System.Windows.Controls.MenuItem)(target));
            this.RightRename.Click += new System.Windows.RoutedEventHandler(this.RightRename_Click);
            return;
            case 100:
            this.Righteparator = ((System.Windows.Controls.Separator)(target));
            return;
            case 101:
            this.RightDelete = ((System.Windows.Controls.MenuItem)(target));
            this.RightDelete.Click += new System.Windows.RoutedEventHandler(this.RightDelete_Click);
            return;
            case 102:
            this.RemoteItemCountDis = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 103:
            this.MultipleFTQueGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 104:
            this.MultipleFTListView = ((System.Windows.Controls.ListView)(target));
            this.MultipleFTListView.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.MultipleFTListView_PreviewMouseWheel);
            return;
            case 105:
            this.LogBlock = ((System.Windows.Controls.TextBox)(target));
            this.LogBlock.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LogBlock_TextChanged);
            return;
            case 106:
            this.MultipleFTTimeLeftGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 107:
            this.MultipleFTSizeAndTimeLeft = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 108:
            this.MultipleFTJobs = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 109:
            this.MultipleFTFailedJobs = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 110:
            this.CommentStack = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 111:
            this.StatusBorderThickness = ((System.Windows.Controls.Border)(target));
            return;
            case 112:
            ((System.Windows.Controls.StackPanel)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.StatusImagedown_MouseDown);
            ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.StackPanel_MouseEnter);
            ((System.Windows.Controls.StackPanel)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.viewerToHost_MouseLeave);
            return;
            case 113:
            this.StatusImagedown = ((System.Windows.Controls.Image)(target));
            return;
            case 114:
            this.StatusImageUp = ((System.Windows.Controls.Image)(target));
            return;
            case 115:
            this.CommentsThickness = ((System.Windows.Controls.Border)(target));
            return;
            case 116:
            this.Comments = ((System.Windows.Controls.TextBox)(target));
            return;
            case 117:
            this.FTPrint = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 118:
            this.RemotePrintLogo = ((System.Windows.Controls.Image)(target));
            return;
            case 119:
            this.Progress = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 120:
            this.SetupUAccessForNoHost = ((System.Windows.Controls.Image)(target));
            return;
            case 121:
            this.CommandLineGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 122:
            this.TitlePanel = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 123:
            this.DockPanelGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 124:
            this.FileTransferLogo = ((System.Windows.Controls.Image)(target));
            return;
            case 125:
            this.HostName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 126:
            this.btnSession = ((System.Windows.Controls.Button)(target));
            this.btnSession.Click += new System.Windows.RoutedEventHandler(this.btnSession_Click);
            this.btnSession.MouseMove += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseMove);
            this.btnSession.MouseEnter += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseEnter);
            this.btnSession.MouseLeave += new System.Windows.Input.MouseEventHandler(this.btnSession_MouseLeave);
            return;
            case 127:
            this.btnSave = ((System.Windows.Controls.Button)(target));
            this.btnSave.Click += new System.Windows.RoutedEventHandler(this.btnSave_Click);
            this.btnSave.MouseMove += new System.Windows.Input.MouseEventHandler(this.btnSave_MouseMove);
            this.btnSave.MouseEnter += new System.Windows.Input.MouseEventHandler(this.btnSave_MouseEnter);
            this.btnSave.MouseLeave += new System.Windows.Input.MouseEventHandler(this.btnSave_MouseLeave);
            return;
            case 128:
            this.btnConnect = ((System.Windows.Controls.Button)(target));
            this.btnConnect.Click += new System.Windows.RoutedEventHandler(this.btnConnect_Click);
            this.btnConnect.MouseEnter += new System.Windows.Input.MouseEventHandler(this.btnConnect_MouseEnter);
            this.btnConnect.MouseLeave += new System.Windows.Input.MouseEventHandler(this.btnConnect_MouseLeave);
            return;
            case 129:
            this.btnImage = ((System.Windows.Controls.Image)(target));
            return;
            case 130:
            this.CmdConnectingGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 131:
            this.cmdconnectinglabel = ((System.Windows.Controls.Label)(target));
            return;
            case 132:
            this.CMDGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 133:
            ((System.Windows.Controls.ContextMenu)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.ContextMenu_Opening);
            return;
            case 134:
            this.TextBoxScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 135:
            this.richTextBoxConsole = ((System.Windows.Controls.TextBox)(target));
            this.richTextBoxConsole.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.richTextBoxConsole_PreviewMouseRightButtonDown);
            return;
            case 136:
            this.InputCommandTextBox = ((System.Windows.Controls.TextBox)(target));
            this.InputCommandTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.InputCommandTextBox_KeyDown);
            this.InputCommandTextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.InputCommandTextBox_PreviewKeyDown);
            this.InputCommandTextBox.SelectionChanged += new System.Windows.RoutedEventHandler(this.InputCommandTextBox_SelectionChanged);
            this.InputCommandTextBox.GotFocus += new System.Windows.RoutedEventHandler(this.InputCommandTextBox_GotFocus);
            this.InputCommandTextBox.LostFocus += new System.Windows.RoutedEventHandler(this.InputCommandTextBox_LostFocus);
            this.InputCommandTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.InputCommandTextBox_TextChanged);
            return;
            case 137:
            this.CommandHistoryPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 138:
            this.CommandSuggestionList = ((System.Windows.Controls.ListBox)(target));
            this.CommandSuggestionList.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CommandSuggestionList_MouseLeftButtonUp);
            return;
            case 139:
            this.InputCommandbutton = ((System.Windows.Controls.Button)(target));
            this.InputCommandbutton.Click += new System.Windows.RoutedEventHandler(this.InputCommandbutton_Click);
            this.InputCommandbutton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.InputCommandbutton_MouseEnter);
            this.InputCommandbutton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.InputCommandbutton_MouseLeave);
            return;
            case 140:
            this.ConnectingGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 141:
            this.connectinglabel = ((System.Windows.Controls.Label)(target));
            return;
            case 142:
            this.ConnectingGridRequest = ((System.Windows.Controls.Grid)(target));
            return;
            case 143:
            this.Label = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 144:
            this.FTProgress = ((System.Windows.Controls.Grid)(target));
            return;
            case 145:
            this.ConfirmationLogo = ((System.Windows.Controls.Image)(target));
            return;
            case 146:
            this.headingLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 147:
            this.TransferredFilename = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 148:
            this.TransferredFilename2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 149:
            this.ProgressBarValue = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 150:
            this.TransferredRate = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 151:
            this.CancelGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 152:
            this.Cancel = ((System.Windows.Controls.Button)(target));
            this.Cancel.Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
            this.Cancel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Cancel_MouseEnter);
            this.Cancel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Cancel_MouseLeave);
            return;
            case 153:
            this.ConfirmationGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 154:
            this.CancelConfirmation = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 155:
            this.Yes = ((System.Windows.Controls.Button)(target));
            this.Yes.Click += new System.Windows.RoutedEventHandler(this.Yes_Click);
            this.Yes.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Yes_MouseEnter);
            this.Yes.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Yes_MouseLeave);
            return;
            case 156:
            this.No = ((System.Windows.Controls.Button)(target));
            this.No.Click += new System.Windows.RoutedEventHandler(this.No_Click);
            this.No.MouseEnter += new System.Windows.Input.MouseEventHandler(this.No_MouseEnter);
            this.No.MouseLeave += new System.Windows.Input.MouseEventHandler(this.No_MouseLeave);
            return;
            }
            this._contentLoaded = true;
        }
    }
}
