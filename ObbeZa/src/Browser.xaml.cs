/*
 * Runs a two-pane file manager: the left pane works on the local file system through System.IO,
 * and the right pane deletes items on a remote machine over a socket protocol. Local actions
 * (open, new folder, rename, delete) act on disk and then rebuild LeftFolderList through
 * RefreshFolderListing for the folder held in RPCConstants.LeftSourcePath. Remote delete sends one
 * request per folder and, when the peer supports it, groups files into pipe-separated batches that
 * RemoteDeleteFileAsyncOptimized sends as a header byte, a four-byte length and a UTF-8 payload.
 * The click handlers set App.IsWebSocket1Free to false and show a wait cursor while they work. On
 * a socket failure the batch sender closes the transport, marks the connection lost, may start
 * StartSuiteReconnection on its own thread, and lets ExecuteWithDelay decide whether to retry.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.Windows.Media;
using System.Web.Script.Serialization;

using Borgstrup.EditableTextBlock;
using GongSolutions.Wpf.DragDrop;

using Newtonsoft.Json;
using WebSocketClient;
using Etier.IconHelper;
using System.Web;
using System.Windows.Interop;
using Odyssey.Controls;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>

    public partial class Browser : Window, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Started as the body of SuiteReconnectionThread. Because it is async void, that thread
        /// ends at the first await that does not complete at once, and the rest runs on the thread
        /// pool. So SuiteReconnectionThread.IsAlive can turn false while reconnection is still in
        /// progress. Both checks run in turn, so a suite launch over HTML5_WEBSOCKET runs the
        /// general flow and then a connection start.
        /// </summary>
        public async void StartSuiteReconnection()
        {
            if (App.suiteLaunch)
            {
                RPCFTLog.WriteLogFile("SuiteReconnect: true");
                // Set before the flow starts, because the delete catch blocks only start a
                // reconnection while SuiteReconnect is false. This prevents a second failure from
                // launching another one.
                App.SuiteReconnect = true;
                RPCFTLog.WriteLogFile("initializeGeneralFlow 2");
                await System.Threading.Tasks.Task.Run(() => initializeGeneralFlow(true));
            }
            if (App.connType == Constants.HTML5_WEBSOCKET)
            {
                // connType is switched to the HTTPS variant before StartConnection runs, so the
                // new connection and every later connType check see HTTPS_HTML5_WEBSOCKET.
                App.connType = Constants.HTTPS_HTML5_WEBSOCKET;
                RPCFTLog.WriteLogFile("StartConnection 1");
                await System.Threading.Tasks.Task.Run(() => StartConnection(true));
            }
        }

        #region Local

        /// <summary>
        /// Rebuilds the left pane for path. It lists non-hidden subfolders first, then every
        /// top-level file, and writes a summary into ItemsCountMessage. Any exception is logged and
        /// swallowed, and the list keeps whatever was added before the failure. A null path fails
        /// at EndsWith and is only logged.
        /// </summary>
        public void RefreshFolderListing(string path)
        {
            try
            {
                // A pending manual keyboard-focus flag becomes IsRenameCallMultipletime for the
                // duration of the refresh. That flag is cleared again once the refresh completes.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }

                LeftFolderList.Clear();
                // CreateNewDirectory leaves the pane on a copy of the list; a refresh shows LeftFolderList again.
                LeftFolderListing.ItemsSource = LeftFolderList;
                int ItemCount = 0;
                int FileCount = 0;

                // A trailing separator makes a bare drive name list the drive root. For example,
                // "C:" becomes "C:\". Without it, "C:" would mean the current directory on drive
                // C.
                if (!path.EndsWith("\\"))
                {
                    path += "\\";
                }

                string[] allDirs = Directory.GetDirectories(path);

                foreach (string dir in allDirs)
                {
                    // When path is absolute, dir is already rooted, so Path.Combine returns dir
                    // unchanged and combinepath equals dir.
                    string combinepath = Path.Combine((path + "\\"), dir);
                    DirectoryInfo diFolder = new DirectoryInfo(combinepath);

                    string folder = Path.GetFileName(dir);

                    // Only folders are filtered on the Hidden attribute. Hidden files are still
                    // listed by the loop below.
                    if (!((diFolder.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden))
                    {
                        FolderItem folderItem = new FolderItem();
                        folderItem.Folder = folder;
                        folderItem.Path = combinepath;
                        folderItem.isFolder = true;
                        folderItem.ModifiedDate = File.GetLastWriteTime(dir).ToString();
                        folderItem.Image = IconReader.GetFolderIcon(combinepath, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        // The list was cleared above, so this only stops a name from appearing
                        // twice in one listing. Each check scans the whole list, and the
                        // comparison is case-sensitive. ItemCount still counts a skipped name.
                        if (LeftFolderList.Where(FI => FI.Folder == folder).Any() == false)
                        {
                            LeftFolderList.Add(folderItem);
                        }
                        ItemCount = ItemCount + 1;
                    }
                }

                DirectoryInfo d = new DirectoryInfo(path);

                // On Windows, "*.*" matches every file, including names with no extension.
                // Subfolders are not searched.
                foreach (var file in d.GetFiles("*.*", SearchOption.TopDirectoryOnly))
                {
                    FolderItem folderItem = new FolderItem();
                    folderItem.Folder = file.Name;
                    folderItem.SizeInBytes = file.Length;
                    // Size is the raw byte count as text, for example "2048" for a 2 KB file.
                    // SizeInBytes keeps the number.
                    folderItem.Size = file.Length.ToString();
                    folderItem.isFolder = false;
                    folderItem.ModifiedDate = file.LastWriteTime.ToString();
                    folderItem.Image = IconReader.GetFileIcon(file.FullName, IconReader.IconSize.Small, false);
                    folderItem.Path = file.FullName;
                    if (LeftFolderList.Where(FI => FI.Folder == file.Name).Any() == false)
                    {
                        LeftFolderList.Add(folderItem);
                    }
                    FileCount = FileCount + 1;
                }

                // Builds the summary from the two counts. For example, 3 folders and 2 files give
                // "3 <Text_Folders>, 2 <Text_Files>", 0 folders and 2 files give "2 <Text_Files>",
                // and both zero give Text_NoFilesorFolders.
                if (ItemCount > 0)
                {
                    if (FileCount > 0)
                    {
                        ItemsCountMessage = ItemCount.ToString() + " " + global::ObbeZa.Properties.strings.Text_Folders + ", " + FileCount.ToString() + " " + global::ObbeZa.Properties.strings.Text_Files;
                    }
                    else
                    {
                        ItemsCountMessage = ItemCount.ToString() + " " + global::ObbeZa.Properties.strings.Text_Folders;
                    }
                }
                else if (FileCount > 0)
                {
                    ItemsCountMessage = FileCount.ToString() + " " + global::ObbeZa.Properties.strings.Text_Files;
                }
                else
                {
                    ItemsCountMessage = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
                }

                // The listing scrolls back to its first row. A failure here is swallowed so it
                // cannot turn a finished refresh into a logged error.
                try
                {
                    if (LeftFolderListing != null)
                    {
                        if (LeftFolderListing.Items.Count > 0)
                        {
                            LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[0]);
                        }
                    }
                }
                catch (Exception) { }
                IsRenameCallMultipletime = false;
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshFolderListing  " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the double-clicked item after rechecking the disk, not trusting the stored
        /// isFolder. A folder is entered and becomes LeftSourcePath. A file is handed to the shell.
        /// A path that no longer exists sends the pane back to the Computer view.
        /// </summary>
        private void LeftFolderListing_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                LeftEdit = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (LeftFolderListing.SelectedItem != null)
                {
                    FolderItem leftCurrentContextItem = new FolderItem();
                    leftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                    // isFile only becomes true when File.GetAttributes succeeds, meaning the path
                    // exists as a file or a directory. A missing path throws, leaving it false and
                    // leading to the Computer view below.
                    bool isFile = false;
                    try
                    {
                        FileAttributes attrib = File.GetAttributes(leftCurrentContextItem.Path);
                        isFile = true;

                        // isFolder is overwritten from the attributes just read, so an item that
                        // changed type on disk since listing is handled by what it is now.
                        if ((attrib & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            leftCurrentContextItem.isFolder = true;
                        }
                        else
                        {
                            leftCurrentContextItem.isFolder = false;
                        }
                    }
                    catch (Exception) { }

                    if (isFile)
                    {
                        if (leftCurrentContextItem.isFolder)
                        {
                            string path = (LeftFolderListing.SelectedItem as FolderItem).Path;
                            // LeftSourcePath is updated before EnumerateFolder runs, so later
                            // refreshes from delete or rename reload this folder.
                            RPCConstants.LeftSourcePath = path;
                            EnumerateFolder(path);
                        }
                        else
                        {
                            try
                            {
                                // Process.Start with a file path opens it with its associated
                                // application. A failure to start is swallowed, and the log line
                                // below is written either way.
                                var p = Process.Start((LeftFolderListing.SelectedItem as FolderItem).Path);
                            }
                            catch (Exception) { }
                            RPCFTLog.WriteLogFile(leftCurrentContextItem.Path + " is a file");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(leftCurrentContextItem.Path + " : doesn't exists so navigating to Home");

                        // After switching to the Computer view, Home, Up, New folder and Delete
                        // are disabled and dimmed to half opacity, and the progress text is
                        // cleared.
                        PopulateFolders("Computer");

                        this.Dispatcher.Invoke(() =>
                        {
                            LocalHome.IsEnabled = false;
                            LocalHome.Opacity = 0.5;
                            LocalFolderUp.IsEnabled = false;
                            LocalFolderUp.Opacity = 0.5;
                            LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                            LeftTopPanelDeleteBtn.Opacity = 0.5;
                            LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                            LeftTopPanelDeleteBtn.IsEnabled = false;
                            UpdateProgress("");
                        });

                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_MouseDoubleClick : " + ex.ToString());
            }
        }

        #endregion

        #region Remote

        private void BreadcrumbBar_PathConversion(object sender, PathConversionEventArgs e)
        {
        }

        #endregion

        #region Colored

        /// <summary>
        /// Creates a new folder and puts its name straight into edit mode. The folder is created
        /// next to the selected folder, not inside it. With a file or nothing selected, the folder
        /// named in LeftHeader is used. Failures are reported with Text_Foldercreationfailed.
        /// </summary>
        private void LeftNewFolder_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                string path = string.Empty;

                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;

                if (LeftCurrentContextItem != null)
                {
                    if (LeftCurrentContextItem.isFolder)
                    {
                        string full = LeftCurrentContextItem.Path;
                        // Keeps the text up to and including the last separator, which is the
                        // parent of the selected folder. For example, "C:\Data\Docs" gives
                        // "C:\Data\".
                        path = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        path = LeftHeader.Text.ToString();
                    }
                }
                else
                {
                    path = LeftHeader.Text.ToString();
                }


                // An empty target folder means nothing is created.
                if (String.IsNullOrEmpty(path))
                {
                    return;
                }

                FolderItem newFolder = CreateNewDirectory(path);

                if (newFolder != null)
                {
                    // The new item is selected and scrolled into view, and UpdateLayout runs the
                    // pending layout pass before SetCurrentItemInEditMode is called. If that call
                    // returns false, the listing is reloaded from LeftSourcePath instead.
                    LeftFolderListing.SelectedItem = LeftCurrentContextItem = newFolder;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    LeftFolderListing.UpdateLayout();
                    if (!SetCurrentItemInEditMode(true, sender))
                    {
                        RefreshFolderListing(RPCConstants.LeftSourcePath);
                    }
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newFolder.Path);
                }
            }
            catch (System.Exception ex)
            {
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreationfailed);
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }

        /// <summary>
        /// Creates the first free "new folder" name under parentFolder and returns its FolderItem.
        /// It returns null when the parent does not exist or creation throws.
        /// </summary>
        private FolderItem CreateNewDirectory(string parentFolder)
        {

            string folderName = global::ObbeZa.Properties.strings.String_NewFolder;
            string folderName1 = folderName;
            string newFolderName = folderName1;
            try
            {
                // A parent that does not exist returns null with no message.
                if (Directory.Exists(parentFolder))
                {
                    newFolderName = Path.Combine(parentFolder, (folderName));

                    int i = 1;
                    // Appends a counter until the name is free. For example, with "New folder" and
                    // "New folder 1" taken, the loop tries "New folder 1" and then creates "New
                    // folder 2".
                    while (Directory.Exists(newFolderName))
                    {
                        folderName1 = string.Format("{0} {1}", folderName, i);
                        newFolderName = Path.Combine(parentFolder, (folderName1));
                        i++;
                    }
                    Directory.CreateDirectory(newFolderName);

                    FolderItem item = new FolderItem()
                    {
                        Folder = folderName1,
                        isFolder = true,
                        Path = newFolderName,
                        Image = IconReader.GetFolderIcon(newFolderName, IconReader.IconSize.Small, IconReader.FolderType.Closed),
                        ModifiedDate = DateTime.Now.ToString()
                    };

                    // The new item is appended at the end of a fresh collection copied from the
                    // pane's current items, so LeftFolderList itself is not changed.
                    ObservableCollection<FolderItem> f = new ObservableCollection<FolderItem>();
                    foreach (object itm in LeftFolderListing.Items)
                    {
                        f.Add(itm as FolderItem);
                    }
                    f.Add(item);
                    LeftFolderListing.ItemsSource = f;
                    return item;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + ex.ToString());
                // Every failure is shown with the access-denied text, whatever the exception was.
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + newFolderName + "\"  " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied);
            }

            return null;
        }

        /// <summary>
        /// Puts the selected item's name into edit mode. It searches every EditableTextBlock under
        /// the listing and acts on the first one whose text equals the item's Folder name. If that
        /// block is not editable, it stops without editing.
        /// </summary>
        private void LeftRename_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;
            if (LeftFolderListing.SelectedItem != null)
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                string folder = string.Empty;
                foreach (EditableTextBlock editblock in FindVisualChildren<EditableTextBlock>(LeftFolderListing))
                {
                    if (editblock.Text == LeftCurrentContextItem.Folder)
                    {

                        if (editblock.IsEditable == false)
                            break;
                        // The column width is saved in previousleftColumnWidth before any change.
                        previousleftColumnWidth = LeftName.Width;
                        editblock.IsInEditMode = true;
                        _isFolderInRename = true;
                        // The Name column is only widened, never narrowed. For example, with the
                        // column at 150 and the text block at 200 wide, the column becomes 230.
                        // With the column at 250, it stays.
                        if (LeftName.Width > editblock.ActualWidth + 30)
                        {
                            break;
                        }
                        LeftName.Width = editblock.ActualWidth + 30;
                        break;
                    }
                }
            }
            App.IsWebSocket1Free = true;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Walks the visual tree depth-first, yielding each child of type T before that child's own
        /// descendants. depObj itself is never yielded, and a null root yields nothing. Results are
        /// produced lazily as the caller iterates.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every selected local item after a Yes/No confirmation. Folders are removed with
        /// all their contents. Failures are counted, so the rest of the selection is still
        /// processed, and the pane is reloaded from LeftSourcePath at the end.
        /// </summary>
        private void LeftDelete_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            string path = string.Empty;

            if (((LeftFolderListing.SelectedItems != null) && (LeftFolderListing.SelectedItems.Count > 0)) && CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, (int)AlertbuttonType.Yes_No, "RemotePC"))
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                int failedCount = 0;

                foreach (object item in LeftFolderListing.SelectedItems)
                {
                    LeftCurrentContextItem = item as FolderItem;

                    try
                    {
                        if (LeftCurrentContextItem.isFolder)
                        {
                            // A path that is already gone is skipped without error and counts as a
                            // success.
                            if (Directory.Exists(LeftCurrentContextItem.Path))
                            {
                                Directory.Delete(LeftCurrentContextItem.Path, true);

                            }

                        }
                        else
                        {
                            if (File.Exists(LeftCurrentContextItem.Path))
                            {
                                File.Delete(LeftCurrentContextItem.Path);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        failedCount = failedCount + 1;
                        RPCFTLog.WriteLogFile("Exeception in LeftDelete_Click  " + ex.ToString());
                    }
                }

                // One failure gets the singular message and several get the plural one. On full
                // success, the message depends on how many items are selected.
                if (failedCount > 0)
                {
                    if (failedCount == 1)
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile);
                    }
                    else
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles);
                    }
                }
                else
                {
                    if (LeftFolderListing.SelectedItems.Count > 1)
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_foldersfilesdeletedsucessfully);
                    }
                    else
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_folderfiledeletedsucessfully);
                    }
                }

                RefreshFolderListing(RPCConstants.LeftSourcePath);
            }

            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }

        private void RightDelete_Click(object sender, RoutedEventArgs e)
        {
            RightClickDelete();
        }

        /// <summary>
        /// Deletes the selected remote items. For web-socket connections, the first socket must
        /// report connected before anything is asked. Otherwise the user sees a failure message and
        /// nothing is sent. Folders go one request at a time. Files go one at a time, or in
        /// size-capped batches when the peer supports the optimized delete. The remote listing is
        /// refreshed afterwards.
        /// </summary>
        private void RightClickDelete()
        {
            if ((App.connType == Constants.HTML5_WEBSOCKET) || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
            {
                bool wsCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (!wsCheck)
                {
                    RPCFTLog.WriteLogFile("RightClickDelete Websockcheck : " + wsCheck.ToString());
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles, 1, "");
                    return;
                }
            }

            App.IsWebSocket1Free = false;
            try
            {
                if (((RightFolderListing.SelectedItems != null) && (RightFolderListing.SelectedItems.Count > 0)) && (CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, (int)AlertbuttonType.Yes_No, "RemotePC")))
                {
                    // The wait cursor is set through the dispatcher at ContextIdle priority, like
                    // the two arrow resets further down.
                    Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                    int failedCount = 0;

                    // failedCount counts failed requests, not failed items. A failed batch
                    // counts once, however many files it held. Exceptions caught in the loop below
                    // are logged but not counted.
                    bool optimizedDeleteSupport = false;
                    string toDeleteFiles = string.Empty;
                    // Upper limit, in UTF-8 bytes, for one batch of pipe-separated file paths.
                    int OptimizedDeleteMaxLength = 59400;

                    try
                    {
                        // If the version check throws, optimizedDeleteSupport stays false and
                        // every file is deleted with its own request.
                        optimizedDeleteSupport = VersionCheckForOptimizedDeleteSupport();
                    }
                    catch (Exception exVersionCheck)
                    {
                        RPCFTLog.WriteLogFile("Exception in RightDelete_Click - OptimizedDelete: " + exVersionCheck.ToString());
                    }

                    foreach (object item in RightFolderListing.SelectedItems)
                    {
                        RightCurrentContextItem = item as FolderItem;

                        try
                        {
                            if (RightCurrentContextItem.isFolder)
                            {
                                // RemoteDeleteFolderAsync returns 1 for success; any other value
                                // counts as a failure.
                                int remoteDeleteFolder = RemoteDeleteFolderAsync(RightCurrentContextItem.Path);
                                if (remoteDeleteFolder != 1)
                                {
                                    failedCount = failedCount + 1;
                                }
                            }
                            else
                            {
                                if (optimizedDeleteSupport)
                                {                                   
                                    string toAppenditem = RightCurrentContextItem.Path.ToString();
                                    string toAppendFilesWith7chars = string.Empty;
                                    // Every path is preceded by "|", so a batch starts with a
                                    // separator. For example, two files give "|C:\a.txt|C:\b.txt".
                                    toAppendFilesWith7chars = toDeleteFiles + "|" + toAppenditem;
                                    // The size is measured in UTF-8 bytes because that is how the
                                    // batch is sent, and non-ASCII characters take more than one
                                    // byte. If adding this path would pass the limit, the batch
                                    // built so far is sent first and a new batch starts with this
                                    // path.
                                    if (Encoding.UTF8.GetBytes(toAppendFilesWith7chars).Length > OptimizedDeleteMaxLength)
                                    {
                                        int remoteDelete = RemoteDeleteFileAsyncOptimized(toDeleteFiles);
                                        toDeleteFiles = string.Empty;
                                        toDeleteFiles = toDeleteFiles + "|" + toAppenditem;

                                        if (remoteDelete != 1)
                                        {
                                            failedCount = failedCount + 1;
                                        }
                                    }
                                    else
                                    {
                                        toDeleteFiles = toDeleteFiles + "|" + toAppenditem;
                                    }
                                }
                                else
                                {
                                    int remoteDelete = RemoteDeleteFileAsync(RightCurrentContextItem.Path);
                                    if (remoteDelete != 1)
                                    {
                                        failedCount = failedCount + 1;

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception in RightDelete_Click  " + ex.ToString());
                        }

                    }

                    // Sends the last partial batch, which the loop leaves unsent when it never
                    // reached the limit.
                    if (optimizedDeleteSupport && !string.IsNullOrEmpty(toDeleteFiles))
                    {
                        int remoteDelete = RemoteDeleteFileAsyncOptimized(toDeleteFiles);                        
                        toDeleteFiles = string.Empty;
                        if (remoteDelete != 1)
                        {
                            failedCount = failedCount + 1;
                        }
                    }

                    Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                    if (failedCount > 0)
                    {
                        if (failedCount == 1)
                        {
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile);
                        }
                        else
                        {
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles);
                        }
                    }
                    else
                    {
                        // With no failures, the wording depends on how many items are selected.
                        if (RightFolderListing.SelectedItems.Count > 1)
                        {
                            UpdateProgress(unchecked(global::ObbeZa.Properties.strings.Text_foldersfilesdeletedsucessfully));
                        }
                        else
                        {
                            UpdateProgress(unchecked(global::ObbeZa.Properties.strings.Text_folderfiledeletedsucessfully));
                        }
                    }

                    // The listing is reloaded from RightSourcePath after the delete, so the pane
                    // shows what the remote side now holds.
                    RefreshRemoteFolderListing(RPCConstants.RightSourcePath, false);
                }

                // Also runs when nothing was selected or the confirmation was declined, so the
                // cursor is reset on those paths too.
                Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RightClickDelete " + ex.ToString());
            }
            App.IsWebSocket1Free = true;
        }

        /// <summary>
        /// Sends one batch of pipe-separated file paths and waits for the reply. It returns 1 when
        /// the reply equals DELETE_SUCCESS and 0 otherwise. waitBeforeClose stays true while the
        /// exchange is running and is cleared on every exit path. Only a SocketException or
        /// ObjectDisposedException leads to another attempt, and only while ExecuteWithDelay allows
        /// it. Any other exception ends the call with 0.
        /// </summary>
        private int RemoteDeleteFileAsyncOptimized(string name)
        {

            int result = 0;

            bool retry = true;
            int retryCount = 0;

                waitBeforeClose = true;

                do
                {
                    try
                    {
                        byte[] bytes = new byte[1];

                        // Wire format: one header byte (EnumOptimizedDelete), a four-byte length,
                        // then the UTF-8 path list.
                        bytes[0] = (byte)HeaderValues.EnumOptimizedDelete;

                        byte[] data = Encoding.UTF8.GetBytes(name);
                        // The length is the UTF-8 byte count, not the character count.
                        int qualifiedlen = data.Length;

                        SocketCommunication.GetInstance.Send(bytes, 1, 0, false);
                        // BitConverter uses the machine byte order, which is little-endian on
                        // x86/x64. For example, a 300-byte payload is sent as 2C 01 00 00.
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(qualifiedlen), 4, 0, false);
                        SocketCommunication.GetInstance.Send(data, qualifiedlen, 0, false);

                        byte[] resultBytes = new byte[4];
                        // The reply is four bytes, read back into an Int32 the same way.
                        SocketCommunication.GetInstance.Receive(ref resultBytes, 4, 0, 0, false);

                        var result2 = BitConverter.ToInt32(resultBytes, 0);


                        if (result2 == DELETE_SUCCESS)
                        {
                            waitBeforeClose = false;
                            result = 1;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Remote Delete File failed RemoteDeleteFileAsyncOptimized ");
                            // A reply other than DELETE_SUCCESS shows a failure message for this
                            // batch and returns 0. It is not retried.
                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile, (int)AlertbuttonType.Ok_Only, "");
                            waitBeforeClose = false;
                            result = 0;
                        }

                        // Any reply, success or not, ends the loop. Only the exception handlers
                        // below can lead to another attempt.
                        retry = false;
                    }
                    catch (SocketException socketEx)
                    {
                        // Outside a suite launch, the loss is reported through ClientPipe with the
                        // "105|" prefix.
                        if (App.suiteLaunch == false)
                        {
                            ClientPipe.WriteMessage("105|" + "network break down");
                            RPCFTLog.WriteLogFile("network break down....." + socketEx.ToString());
                        }

                        // The transport matching connType is shut down: the LAN socket for the old
                        // client types, or the web socket for the HTML5 types.
                        if ((App.connType == Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                        {
                            if (LANAcceptedSocket != null)
                            {
                                LANAcceptedSocket.Shutdown(SocketShutdown.Both);
                                LANAcceptedSocket.Close();
                            }
                        }
                        else if ((App.connType == Constants.HTML5_WEBSOCKET) || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }

                        RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsyncOptimized----->" + socketEx.ToString());
                        Connectionestablished = false;
                        UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                        waitBeforeClose = false;
                        bool connStatus = SocketCommunication.GetInstance.CheckIfConnected();

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString()
                                + " SocketConnected: " + connStatus.ToString());
                        }

                        // A reconnection thread starts only for a suite launch that is not already
                        // reconnecting and whose socket reports disconnected. A new thread
                        // replaces the previous one only when that one is missing or no longer
                        // alive.
                        if (App.suiteLaunch && App.SuiteReconnect == false && connStatus == false)
                        {
                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + socketEx.ToString());
                                SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                if (SuiteReconnectionThread != null)
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else if (SuiteReconnectionThread.IsAlive == false)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + socketEx.ToString());
                                SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                if (SuiteReconnectionThread != null)
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }

                        // ExecuteWithDelay updates retry and retryCount by reference. When it
                        // returns true, the loop stops and the batch counts as failed. Otherwise
                        // the loop repeats while retry is true.
                        if (ExecuteWithDelay(ref retry, ref retryCount))
                        {
                            result = 0;
                            RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File");
                            break;
                        }
                    }
                    catch (System.ObjectDisposedException ex)
                    {
                        if (App.suiteLaunch == false)
                        {
                            ClientPipe.WriteMessage("105|" + "network break down");
                            RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                        }

                        if ((App.connType == Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                        {
                            if (LANAcceptedSocket != null)
                            {
                                LANAcceptedSocket.Shutdown(SocketShutdown.Both);
                                LANAcceptedSocket.Close();
                            }
                        }
                        else if ((App.connType == Constants.HTML5_WEBSOCKET) || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }

                        RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsyncOptimized----->" + ex.ToString());
                        Connectionestablished = false;
                        UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                        waitBeforeClose = false;
                        bool connStatus = SocketCommunication.GetInstance.CheckIfConnected();

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString()
                                + " SocketConnected: " + connStatus.ToString());
                        }

                        if (App.suiteLaunch && App.SuiteReconnect == false && connStatus == false)
                        {
                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                if (SuiteReconnectionThread != null)
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else if (SuiteReconnectionThread.IsAlive == false)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                if (SuiteReconnectionThread != null)
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }

                        if (ExecuteWithDelay(ref retry, ref retryCount))
                        {
                            result = 0;
                            RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File RemoteDeleteFileAsyncOptimized");
                            break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception in RemoteDeleteFileAsyncOptimized----->" + ex.ToString());
                        result = 0;
                        retry = false;
                    }

                } while (retry);

                // Cleared again after the loop, so the flag is reset on every way out of it,
                // including the break paths.
                waitBeforeClose = false;

            return result;
        }

        #endregion
    }
}
