/*
 * Creates and renames folders and files on the remote computer from the right-hand listing of the
 * Browser window. A new-folder click picks a target directory. RemoteNewFolderForAsync then sends
 * a create command over the shared SocketCommunication connection and reads back the created path.
 * An STA worker thread refreshes the listing and, on the dispatcher, selects the new row and opens
 * it for editing. Ending an edit with Enter or by losing focus runs RemoteRename, which awaits
 * RemoteRenameFolderAsync or RemoteRenameFileAsync on a pool thread and passes the outcome to
 * another worker that refreshes and reselects the row. After a new-folder click, the busy flag
 * App.IsWebSocketFreeDic[0] and the wait cursor stay set through that edit and are cleared by the
 * rename flow; each socket exchange loops again after a socket or disposed-object error once
 * reconnection has been started.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using WPF = System.Windows.Forms;
using System.Net.WebSockets;  // use 'net45-full' version
using GongSolutions.Wpf.DragDrop;
using System.Timers;
using System.Drawing;
using System.Windows.Markup;
namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region UI Region

        /// <summary>
        /// Context-menu handler that creates a new folder next to the selected row, or in the
        /// folder shown in RightHeader. It marks the socket busy, shows the wait cursor and raises
        /// waitBeforeClose before any network work starts.
        /// </summary>
        private void RightNewFolder_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            Mouse.OverrideCursor = Cursors.Wait;
            waitBeforeClose = true;
            // Becomes true only after the create exchange returns. While it stays false, the block
            // after the try restores the cursor and flags. When it is true they stay set for the
            // refresh thread and the rename edit that follows.
            bool isButtonClickCompletedNormally = false;
            try
            {
                RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;
                string RemotePath = string.Empty;
                if (RightCurrentContextItem != null)
                {
                    // A selected folder row gives its parent directory, which is the directory the
                    // row is listed in. A selected file row or no selection falls back to the
                    // header path.
                    if (RightCurrentContextItem.isFolder)
                    {
                        // Keeps everything up to and including the last separator. For example,
                        // "D:\Data\Reports" gives "D:\Data\".
                        RemotePath = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        RemotePath = RightHeader.Text.ToString();
                    }
                }
                else
                {
                    RemotePath = RightHeader.Text.ToString();
                }
                // The create request is sent with a trailing backslash. A header of "D:\Data"
                // becomes "D:\Data\".
                if (!RemotePath.EndsWith("\\"))
                {
                    RemotePath = RemotePath + "\\";
                }
                if (string.IsNullOrEmpty(RemotePath))
                {
                    return;
                }
                // Blocks the UI thread for the whole socket exchange. It returns the
                // server-reported path of the new folder, or an empty string when the server
                // refuses or a non-socket error occurs.
                string newName = RemoteNewFolderForAsync(RemotePath);
                isButtonClickCompletedNormally = true;
                // The refresh runs on the displayed folder, not on the slash-terminated request
                // path.
                RemotePath = RightHeader.Text.ToString();
                // The refresh does blocking socket work, so it runs on its own thread and this
                // handler can return. SetApartmentState must be called before Start, or it throws.
                Thread RemoteRefreshThread = new Thread(() => CreateNewFolderRemoteListingAsync(RemotePath, newName));
                RemoteRefreshThread.SetApartmentState(ApartmentState.STA);
                RemoteRefreshThread.Start();


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + ex.ToString());
            }
            if (!isButtonClickCompletedNormally)
            {
                waitBeforeClose = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }
        /// <summary>
        /// Runs on the worker thread started by the new-folder handlers. It reloads the remote
        /// listing and then uses Dispatcher.Invoke, which blocks this thread until the UI part
        /// finishes. That UI part selects the row whose Path exactly equals newName and opens it
        /// for renaming.
        /// </summary>
        void CreateNewFolderRemoteListingAsync(string RemotePath, string newName)
        {
            try
            {
                RefreshRemoteFolderListing(RemotePath);
                RPCFTLog.WriteLogFile("remote new folder name: " + newName);
                // RightFolderListing and the selection are UI objects, so they are only touched
                // inside the dispatcher call.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {                 
                    FolderItem newItem = new FolderItem();
                    // The match is an exact string comparison against the path returned by
                    // RemoteNewFolderForAsync. Any difference in case or separators leaves newItem
                    // null.
                    newItem = RightFolderList.Cast<FolderItem>().FirstOrDefault(x => x.Path == newName);
                    if (newItem != null)
                    {
                        RPCFTLog.WriteLogFile("remote new folder name: " + newItem.Folder + " path: " + newItem.Path+ " displayName: "+ newItem.DisplayName);
                        // RightCurrentContextItem is set together with the selection, because
                        // RemoteRename later reads the item to rename from it.
                        RightFolderListing.SelectedItem = RightCurrentContextItem = newItem;
                        RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                        RightFolderListing.UpdateLayout(); 
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("No folder item found with path: " + newName);
                    }
                    // Runs even when no matching row was found, so edit mode opens on whatever row
                    // is currently selected.
                    SetCurrentRightItemInEditMode(true, null);
                    // Only waitBeforeClose is cleared here. The busy flag and wait cursor stay set
                    // until the rename started by this edit completes.
                    waitBeforeClose = false;
                }));

            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ CreateNewFolderRemoteListingAsync : " + exp.ToString());
            }
        }
        /// <summary>
        /// Top-panel button handler that creates a new folder inside the folder shown in
        /// RightHeader. It ignores the current selection and otherwise follows the same busy-flag,
        /// cursor and refresh-thread sequence as RightNewFolder_Click.
        /// </summary>
        private void RightTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            Mouse.OverrideCursor = Cursors.Wait;
            waitBeforeClose = true;
            bool isButtonClickCompletedNormally = false;
            try
            {
                string RemotePath = RightHeader.Text;
                // An empty header means no remote folder is shown, so nothing is sent.
                if (string.IsNullOrEmpty(RemotePath))
                {
                    return;
                }
                if (!RemotePath.EndsWith("\\"))
                {
                    RemotePath = RemotePath + "\\";
                }
                string newName = RemoteNewFolderForAsync(RemotePath);
                isButtonClickCompletedNormally = true;
                // The refresh uses the header text as displayed, without the appended backslash.
                RemotePath = RightHeader.Text.ToString();
                Thread RemoteRefreshThread = new Thread(() => CreateNewFolderRemoteListingAsync(RemotePath, newName));
                RemoteRefreshThread.SetApartmentState(ApartmentState.STA);
                RemoteRefreshThread.Start();

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }
            if (!isButtonClickCompletedNormally)
            {
                waitBeforeClose = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }
        /// <summary>
        /// Sends a create-folder request for the directory in folderName and waits for the reply on
        /// the calling thread. When the reply code is 11, the server follows it with a 4-byte
        /// length and that many UTF-8 bytes naming the created folder, which becomes the return
        /// value. Any other code returns an empty string after the user is told.
        /// </summary>
        private string RemoteNewFolderForAsync(string folderName)
        {
            string receivedFolderName = string.Empty;
            // For the two websocket connection types, a dead websocket or no internet ends the
            // call before anything is sent. This path returns folderName unchanged rather than an
            // empty string.
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
            {
                bool isWebsocketConnected = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (!isWebsocketConnected || !NetworkMonitor.GetInstance.IsInternetAvailable)
                {
                    ShowNoInternetGridForDuration(10000);
                    RPCFTLog.WriteLogFile("RemoteNewFolderForAsync Websockcheck : " + isWebsocketConnected + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not Create folder", 1);
                    return folderName;
                }
            }
            receivedFolderName = string.Empty;
            // Stays true only when a SocketException or ObjectDisposedException was caught. In
            // that case the whole request is sent again once reconnection has been started and
            // checked.
            bool ISLOCALCREATED = true;
            do
            {
                try
                {
                    // The message is one command byte, a 4-byte length, then the UTF-8 path bytes.
                    // For example, "D:\Data\" is 8 bytes, so the length field is BitConverter's
                    // 4-byte form of 8.
                    byte[] command = new byte[1];
                    command[0] = 40;
                    byte[] fileNameArray = Encoding.UTF8.GetBytes(folderName);
                    int NextArrayLength = fileNameArray.Length;
                    SocketCommunication.GetInstance.Send(command, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(NextArrayLength), 4, 0);
                    SocketCommunication.GetInstance.Send(fileNameArray, NextArrayLength, 0);
                    byte[] acknowledgmentBuffer = new byte[4];
                    // Blocks until the 4-byte reply code arrives. BitConverter reads it in the
                    // machine's byte order, the same order used for the length sent above.
                    SocketCommunication.GetInstance.Receive(ref acknowledgmentBuffer, 4, 0, 0);

                    int acknowledgment = BitConverter.ToInt32(acknowledgmentBuffer, 0);
                    if (acknowledgment == 11)
                    {
                        int nextArrayLength = 0;
                        byte[] nextArrayLengthBuffer = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref nextArrayLengthBuffer, 4, 0, 0);
                        nextArrayLength = BitConverter.ToInt32(nextArrayLengthBuffer, 0);
                        // The buffer size comes straight from the server's length field.
                        byte[] folderNameBytes = new byte[nextArrayLength];
                        SocketCommunication.GetInstance.Receive(ref folderNameBytes, nextArrayLength, 0, 0);
                        String fName = Encoding.UTF8.GetString(folderNameBytes, 0, nextArrayLength);
                        // The reply path goes through WindowsPath before it is used, so the later
                        // Path comparison in the listing sees the converted form.
                        fName = WindowsPath(fName);
                        receivedFolderName = fName;
                        RPCFTLog.WriteLogFile("Remote New Folder Creation Success: " + fName);
                        UpdateProgress(Properties.strings.Text_Foldercreatedsuccessfully + " : " + fName, 0);
                        UpdateMultipleTransferLogsUI("Folder path " + fName + " created at remote computer");

                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote New Folder Creation failed at location....." + folderName);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + acknowledgment);
                        UpdateProgress(Properties.strings.Text_Thefolder + "  \"" + folderName + "\" " + Properties.strings.Text_couldnotbecreatedAccessisdenied, 0);
                        UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the Remote folder", 1);
                    }
                    // Any reply, success or failure, ends the loop. Only the two reconnection
                    // catches leave it running.
                    ISLOCALCREATED = false;
                }
                catch (SocketException socketException)
                {
                    InitiateReconnection("RemoteNewFolderForAsync SocketException", 0, socketException.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync SocketException", 0);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    InitiateReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0, objectDisposedException.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0);

                }
                catch (Exception ex)
                {
                    // Other errors are logged and stop the loop, and receivedFolderName stays
                    // empty.
                    ISLOCALCREATED = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + ex.ToString());
                }
            }
            while (ISLOCALCREATED);
            return receivedFolderName;
        }

        /// <summary>
        /// Puts the selected row of the right grid into cell edit mode, unless a cell is already
        /// being edited or no cell is selected. The EditMode and sender arguments are not read.
        /// </summary>
        private void SetCurrentRightItemInEditMode(bool EditMode, object sender)
        {
            if (RightFolderListing.SelectedItem is FolderItem)
            {
                RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;

                if (RightFolderListing.SelectedCells.Count > 0 && !RightCurrentCellEditMode)
                {
                    // The current cell is rebuilt from the first selected cell. Its row is found
                    // from the item, and its column from that column's DisplayIndex used as an
                    // index into Columns.
                    DataGridCellInfo info = RightFolderListing.SelectedCells[0];
                    int rowIndex = RightFolderListing.Items.IndexOf(info.Item);
                    int columnIndex = info.Column.DisplayIndex;
                    RightFolderListing.CurrentCell = new DataGridCellInfo(RightFolderListing.Items[rowIndex], RightFolderListing.Columns[columnIndex]);

                    // The grid gets focus before BeginEdit, which edits the grid's current cell.
                    RightFolderListing.Focus();
                    RightFolderListing.BeginEdit();
                    // Records that a rename is in progress once the editor has been opened.
                    this._isFolderInRename = true;

                }

            }
        }

        #endregion


        #region Button Events for Rename/New Create

        /// <summary>
        /// Shows a hand cursor over the create-folder button unless the window's own cursor is the
        /// wait cursor.
        /// </summary>
        private void RightTopPanelCreateNewFolderBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        /// <summary>
        /// Restores the arrow when the pointer leaves, under the same wait-cursor check as on
        /// enter.
        /// </summary>
        private void RightTopPanelCreateNewFolderBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Handles keys typed in the right-side rename editor. Any key sets RightEdit. Return
        /// starts the remote rename, marks the socket busy first, and then moves focus away to
        /// close the editor.
        /// </summary>
        private void EditableTextBlockRight_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                RightEdit = true;
                if (e.Key == Key.Return)
                {
                    // Set before focus moves, so a resulting EditableTextBlock_LostKeyboardFocus
                    // call sees it and does not start a second rename.
                    isEnterpressed = true;
                    App.IsWebSocketFreeDic[0] = false;
                    RightEdit = false;
                    RemoteRename(sender);
                    RightCurrentCellEditMode = false;
                    // RemoteRename is async void and returns at its first await, so it releases
                    // this flag itself once the rename exchange has finished.
                    var focusedElement = Keyboard.FocusedElement as UIElement;

                    if (focusedElement != null)
                    {
                        // Moving focus up leaves the editing text box and ends the cell edit.
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    }
                }

                else
                {
                    // Any other key clears the flag, so a later focus loss can commit the rename.
                    isEnterpressed = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlockRight_KeyDown : " + ex.ToString());

            }
        }
        /// <summary>
        /// Commits a rename when the editor loses focus without Enter, for example after a click
        /// elsewhere. It is skipped when Enter already started the rename or when
        /// IsRenameCallMultipletime is set.
        /// </summary>
        private void EditableTextBlock_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!IsRenameCallMultipletime && !isEnterpressed)
                {
                    // Marks this as a click-away commit, so RemoteRename treats an empty name as a
                    // cancel rather than an error.
                    anyWhereClick = true;
                    App.IsWebSocketFreeDic[0] = false;
                    RemoteRename(sender);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlock_LostKeyboardFocus : " + ex.ToString());

            }
        }

        /// <summary>
        /// Applies the name typed in the grid editor to RightCurrentContextItem on the remote
        /// computer. The blocking socket exchange runs through Task.Run and is awaited, so this
        /// method resumes on the UI thread. The last step always releases App.IsWebSocketFreeDic[0]
        /// and starts RenameFileFolderRemoteListingAsync on a new STA thread with the outcome.
        /// </summary>
        private async void RemoteRename(object sender)
        {
            bool RenameSuccess = false;
            string sourceDirectory = string.Empty;
            string destinationDirectory = string.Empty;
            // Records that a remote rename has been started.
            rightRemoteRename = true;
            bool updateMsgFlag = false;
            IsFolderAndFileInEditMode = false;
            bool bRefreshList = false;
            string RemotefolderNewName = "";
            // The typed name is taken from the first TextBox named "EditTextBox" under the grid.
            // If none is found, the name stays empty and is handled as an empty-name commit below.
            foreach (TextBox tb in FindVisualChildren<TextBox>(RightFolderListing))
            {
                if (tb.Name == "EditTextBox")
                {
                    RemotefolderNewName = tb.Text;
                    break; // Exit the loop once the desired TextBox is found
                }
            }
            RemotefolderNewName = RemotefolderNewName.Trim();
            // The success message is shown later only when the trimmed name differs from the row's
            // current display name.
            if (RightCurrentContextItem != null && RightCurrentContextItem.DisplayName != RemotefolderNewName)
            {
                updateMsgFlag = true;
            }
            // With no context item there is nothing to rename. The busy flag is released here,
            // because the early return skips the release at the end.
            if (RightCurrentContextItem == null)
            {
                RPCFTLog.WriteLogFile("RightCurrentContextItem is null @ RemoteRename");
                App.IsWebSocketFreeDic[0] = true;
                return;
            }
            if (!string.IsNullOrEmpty(RemotefolderNewName))
            {
                if (RightCurrentContextItem.isFolder)
                {
                    sourceDirectory = RightCurrentContextItem.Path;

                    // The new path keeps the parent directory and swaps the last segment. For
                    // example, "D:\Data\Old" renamed to "New" gives "D:\Data\New".
                    string directory = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = directory + RemotefolderNewName;
                    try
                    {
                        // An unchanged name sends nothing and counts as a success.
                        if (sourceDirectory != destinationDirectory)
                        {
                            try
                            {
                                // Exceptions thrown inside the task surface at this await and are
                                // caught by the handlers below. bRefreshList is only set when the
                                // task returned normally.
                                var returnType = await Task.Run(() => RemoteRenameFolderAsync(sourceDirectory, destinationDirectory));
                                RenameSuccess = returnType;
                                bRefreshList = true;
                            }
                            catch (SocketException socketException)
                            {
                                InitiateReconnection("RemoteRename Folder SocketException", 0, socketException.ToString());
                            }
                            catch (ObjectDisposedException objectDisposedException)
                            {
                                InitiateReconnection("RemoteRename Folder ObjectDisposedException", 0, objectDisposedException.ToString());
                            }
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A general failure during the folder rename shows an error and reloads
                        // the remote listing through RemoteRefresh_Click.
                        IsFolderAndFileInEditMode = false;
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);

                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());
                        try
                        {
                            RemoteRefresh_Click(null, null);
                        }
                        catch (Exception exp)
                        {
                            RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown refresh: " + exp.ToString());
                        }
                    }
                }
                else
                {
                    // Files use the same parent-plus-new-name rule as folders.
                    sourceDirectory = RightCurrentContextItem.Path;
                    string directory = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = directory + RemotefolderNewName;
                    try
                    {
                        if (sourceDirectory != destinationDirectory)
                        {
                            try
                            {
                                // Runs the file rename exchange on a pool thread and resumes on
                                // the UI thread.
                                var returnType = await Task.Run(() => RemoteRenameFileAsync(sourceDirectory, destinationDirectory));
                                RenameSuccess = returnType;
                                bRefreshList = true;
                                (RightFolderListing.SelectedItem as FolderItem).Folder = RemotefolderNewName;
                            }
                            catch (SocketException socketException)
                            {
                                InitiateReconnection("RemoteRename File SocketException", 0, socketException.ToString());
                            }
                            catch (ObjectDisposedException objectDisposedException)
                            {
                                InitiateReconnection("RemoteRename File ObjectDisposedException", 0, objectDisposedException.ToString());
                            }
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);

                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());
                    }
                }
            }
            else
            {
                // An empty name after a click-away is treated as a cancel. The listing is
                // refreshed and the result is reported as success without contacting the server.
                if (anyWhereClick)
                {
                    bRefreshList = true;
                    RenameSuccess = true;
                    anyWhereClick = false;
                }
                else
                {
                    // An empty name committed with Enter is reported to the user as a failed
                    // rename, and the listing is refreshed.
                    if (RightCurrentContextItem.isFolder)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Folder Name is Empty");
                        UpdateMultipleTransferLogsUI("Folder path : " + RightCurrentContextItem.Path + " Could not be renamed to Empty");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);

                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Rename File Name is Empty");
                        UpdateMultipleTransferLogsUI("File path : " + RightCurrentContextItem.Path + " Could not be renamed to Empty");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    }
                    bRefreshList = true;
                    RenameSuccess = true;

                }
            }

            // The refresh after a rename always targets RPCConstants.RightSourcePath, whatever
            // folder the renamed item was in.
            RPCFTLog.WriteLogFile("Refresh RemoteList for   [" + RPCConstants.RightSourcePath + "] - " + bRefreshList.ToString());
            // The busy flag is released before the refresh thread starts.
            App.IsWebSocketFreeDic[0] = true;
            // The refresh and reselection run on a separate thread so the UI thread is not blocked
            // by the listing reload.
            Thread RemoteRefreshThread = new Thread(() => RenameFileFolderRemoteListingAsync(bRefreshList, RenameSuccess, updateMsgFlag, sourceDirectory, destinationDirectory));
            RemoteRefreshThread.SetApartmentState(ApartmentState.STA);
            RemoteRefreshThread.Start();

        }



        /// <summary>
        /// Runs on the worker thread started by RemoteRename. When bRefreshList is set, it reloads
        /// the listing. It then uses the dispatcher to select the row at sourceDirectory after a
        /// failure, or at destinationDirectory after a success, and restores the arrow cursor
        /// either way.
        /// </summary>
        void RenameFileFolderRemoteListingAsync(bool bRefreshList, bool RenameSuccess, bool updateMsgFlag, string sourceDirectory, string destinationDirectory)
        {
            try
            {
                if (bRefreshList)
                {
                    // Reloads the listing on this worker thread before any UI work is queued.
                    RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
               {
                   try
                   {
                       if (!RenameSuccess)
                       {

                           FolderItem result = new FolderItem();
                           // First throws when no row has the old path. The inner catch logs that,
                           // so the cursor reset below still runs.
                           result = (RightFolderList.ToList().Cast<FolderItem>().Where(x => x.Path == sourceDirectory).First());
                           RightFolderListing.SelectedItem = RightCurrentContextItem = result;
                           RightFolderListing.UpdateLayout();
                           RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);

                       }
                       else
                       {
                           FolderItem Result1 = new FolderItem();
                           // On success the new path is looked up only when the list has rows.
                           // First throws if none matches, and that is logged the same way.
                           if (RightFolderList.Count > 0)
                           {
                               Result1 = (RightFolderList.ToList().Cast<FolderItem>().Where(x => x.Path == destinationDirectory)).First();
                               RightFolderListing.SelectedItem = RightCurrentContextItem = Result1;
                               RightFolderListing.UpdateLayout();
                               RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                           }
                           // The success text appears only when the name actually changed, as
                           // decided in RemoteRename.
                           if (updateMsgFlag)
                           {
                               UpdateProgress(Properties.strings.Text_Successfullyrenamedthefilefolder + " : " + RemotefolderNewName, 0);
                           }
                           IsFolderAndFileInEditMode = false;
                           }
                   }
                   catch(Exception ex)
                   {
                       RPCFTLog.WriteLogFile("Exception while RenameFileFolderRemoteListingAsync RemoteRename [" + ex.ToString() + "]");

                   }
                   // Sits outside the inner try, so the wait cursor set for the rename or
                   // new-folder flow is cleared even when reselection failed.
                   Mouse.OverrideCursor = Cursors.Arrow;
               }));
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ RenameFileFolderRemoteListingAsync : " + exp.ToString());

            }

        }

        /// <summary>
        /// Context-menu rename: focuses column 0 of the selected row and opens its editor, then
        /// commits through the KeyDown or LostKeyboardFocus handlers. With nothing selected, only
        /// the cursor changes.
        /// </summary>
        private void RightRename_Click(Object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (RightFolderListing.SelectedItem != null)
            {
                RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;

                // The row index comes from the item's position in Items, which SetFocusOnCell uses
                // with column 0.
                int rowIndex = RightFolderListing.Items.IndexOf(RightCurrentContextItem);
                int columnIndex = 0;
                SetFocusOnCell(RightFolderListing, rowIndex, columnIndex);
                RightFolderListing.BeginEdit();
                _isFolderInRename = true;

            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Renames a remote folder from oldName to newName over the socket and returns true only
        /// when the server acknowledges success. It is called through Task.Run, so it runs off the
        /// UI thread. The offline check therefore posts its UI work to the dispatcher, and
        /// waitBeforeClose stays raised for the duration of the exchange.
        /// </summary>
        bool RemoteRenameFolderAsync(string oldName, string newName)
        {
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
            {
                bool isWebsocketConnected = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                // For websocket connections without a live socket or internet, nothing is sent and
                // the result is false.
                if (!isWebsocketConnected || !NetworkMonitor.GetInstance.IsInternetAvailable)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFolderAsync Websockcheck : " + isWebsocketConnected + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed  at remote computer to " + newName);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowNoInternetGridForDuration(10000);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                    }));
                    return false;
                }
            }
            bool IsRenameSuccess = false;
            waitBeforeClose = true;
            // Stays true only after a SocketException or ObjectDisposedException. The full request
            // is then resent once reconnection has been started and checked.
            bool ISLOCALRENAME = true;
            do
            {
                try
                {
                    byte[] command = new byte[1];
                    // The message is one RENAME command byte, then the old path and then the new
                    // path, each sent as a 4-byte length followed by UTF-8 bytes. For example,
                    // "D:\a" is 4 bytes long, so its length field holds 4.
                    command[0] = (byte)RPCConstants.Command.RENAME;
                    //Old Folder Name
                    byte[] oldNameArray = Encoding.UTF8.GetBytes(oldName);
                    int oldnameArrayLength = oldNameArray.Length;
                    SocketCommunication.GetInstance.Send(command, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(oldnameArrayLength), 4, 0);
                    SocketCommunication.GetInstance.Send(oldNameArray, oldnameArrayLength, 0);
                    //New Folder Name

                    byte[] newNameArray = Encoding.UTF8.GetBytes(newName);
                    int newnameArrayLength = newNameArray.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(newnameArrayLength), 4, 0);
                    SocketCommunication.GetInstance.Send(newNameArray, newnameArrayLength, 0);
                    byte[] acknowledgmentBuffer = new byte[4];
                    // Blocks for the 4-byte acknowledgment code and decodes it with BitConverter,
                    // matching the byte order of the lengths sent.
                    SocketCommunication.GetInstance.Receive(ref acknowledgmentBuffer, 4, 0, 0);

                    int acknowledgment = BitConverter.ToInt32(acknowledgmentBuffer, 0);
                    // An already-existing destination asks the user. If ShowMsgBox returns false,
                    // an EMPTYRENAME code is sent back as a 4-byte integer. Either way the result
                    // stays false.
                    if (acknowledgment == (int)RPCConstants.Acknowledgment.DESTINATIONALREADYCONTAINS && !string.IsNullOrEmpty(RemotefolderNewName))
                    {
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " already exists at remote computer");
                        if (CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1))
                        {
                            RPCFTLog.WriteLogFile("This destination already contains a folder named :'" + newName + "   Rename operation ignored.");
                        }
                        else
                        {
                            byte[] ackEmpty = BitConverter.GetBytes((int)RPCConstants.Command.EMPTYRENAME);
                            SocketCommunication.GetInstance.Send(ackEmpty, 4, 0);
                        }
                    }
                    else if (acknowledgment == (int)RPCConstants.Acknowledgment.SUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " renamed at remote computer to " + newName);
                        IsRenameSuccess = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("RemoteRename Folder Failed: " + acknowledgment);
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to " + newName);
                        // Only a macOS host gets the specific permission-denied message. Every
                        // other failure shows the generic folder-rename error.
                        if (App.hostOsType == ((int)RPCConstants.OsType.MacOs).ToString())
                        {
                            if (acknowledgment == (int)RPCConstants.Acknowledgment.WRITEPERMISSIONDENIED)
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1);
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                            }
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                        }

                    }
                    // Any acknowledgment, including failures, ends the retry loop.
                    ISLOCALRENAME = false;
                    IsFolderAndFileInEditMode = false;
                }
                catch (SocketException socketException)
                {
                    // Edit mode is cleared before reconnecting, then the loop repeats the request.
                    IsFolderAndFileInEditMode = false;
                    InitiateReconnection("RemoteRenameFolderAsync SocketException", 0, socketException.ToString());
                    CheckForReconnection("RemoteRenameFolderAsync SocketException", 0);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    InitiateReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0, objectDisposedException.ToString());
                    CheckForReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0);


                }
                catch (Exception ex)
                {
                    // Other errors are shown, stop the loop and leave the result false.
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                    ISLOCALRENAME = false;
                    IsFolderAndFileInEditMode = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFolderAsync: " + ex.ToString());
                }
            }
            while (ISLOCALRENAME);
            // Clears waitBeforeClose on every path that leaves the loop.
            waitBeforeClose = false;
            return IsRenameSuccess;
        }

        /// <summary>
        /// Renames a remote file over the socket with the same framing and retry rules as
        /// RemoteRenameFolderAsync. It uses the RENAMETHEFILE command and file-specific messages,
        /// and returns true only on a SUCCESS acknowledgment.
        /// </summary>
        bool RemoteRenameFileAsync(string oldName, string newName)
        {
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
            {
                bool isWebsocketConnected = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                // Websocket connections with no live socket or no internet return false before any
                // bytes are sent. The UI work for that case is posted to the dispatcher.
                if (!isWebsocketConnected || !NetworkMonitor.GetInstance.IsInternetAvailable)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFileAsync Websockcheck : " + isWebsocketConnected + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowNoInternetGridForDuration(10000);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    }));
                    return false;
                }
            }
            bool IsRenameSuccess = false;
            waitBeforeClose = true;
            // Loops again only after a socket or disposed-object error, once reconnection has been
            // started and checked.
            bool ISLOCALRENAME = true;
            do
            {
                try
                {
                    byte[] command = new byte[1];
                    // The command byte selects a file rename. The old path and then the new path
                    // follow, each as a 4-byte length plus UTF-8 bytes.
                    command[0] = (byte)RPCConstants.Command.RENAMETHEFILE;
                    //Old File Name
                    byte[] oldNameArray = Encoding.UTF8.GetBytes(oldName);
                    int oldnameArrayLength = oldNameArray.Length;
                    SocketCommunication.GetInstance.Send(command, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(oldnameArrayLength), 4, 0);
                    SocketCommunication.GetInstance.Send(oldNameArray, oldnameArrayLength, 0);

                    //New File Name

                    byte[] newNameArray = Encoding.UTF8.GetBytes(newName);
                    int newnameArrayLength = newNameArray.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(newnameArrayLength), 4, 0);
                    SocketCommunication.GetInstance.Send(newNameArray, newnameArrayLength, 0);
                    byte[] acknowledgmentBuffer = new byte[4];

                    // Waits on the calling pool thread for the 4-byte acknowledgment code.
                    SocketCommunication.GetInstance.Receive(ref acknowledgmentBuffer, 4, 0, 0);

                    int acknowledgment = BitConverter.ToInt32(acknowledgmentBuffer, 0);
                    RPCFTLog.WriteLogFile("Remote Rename ack : " + acknowledgment);


                    // A destination that already exists triggers the same prompt as for folders,
                    // and declining sends EMPTYRENAME back to the server.
                    if (acknowledgment == (int)RPCConstants.Acknowledgment.DESTINATIONALREADYCONTAINS && !string.IsNullOrEmpty(RemotefolderNewName))
                    {
                        UpdateMultipleTransferLogsUI("File path " + oldName + " already exists at remote computer");
                        if (CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1))
                        {
                            RPCFTLog.WriteLogFile(Properties.strings.Message_Thisdestinationalreadycontainsafilenamed + newName + "   " + Properties.strings.Message_Renameoperationignored);
                        }
                        else
                        {
                            byte[] ackEmpty = BitConverter.GetBytes((int)RPCConstants.Command.EMPTYRENAME);
                            SocketCommunication.GetInstance.Send(ackEmpty, 4, 0);

                        }
                    }
                    else if (acknowledgment == (int)RPCConstants.Acknowledgment.SUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("File path " + oldName + " renamed at remote computer to " + newName);
                        IsRenameSuccess = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Rename File failed : " + acknowledgment);
                        UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                        // A permission-denied code gets its own message only when the host OS type
                        // is macOS.
                        if (App.hostOsType == ((int)RPCConstants.OsType.MacOs).ToString())
                        {
                            if (acknowledgment == (int)RPCConstants.Acknowledgment.WRITEPERMISSIONDENIED)
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1);
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                            }
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                        }

                    }
                    // Any acknowledgment ends the loop. Unlike the folder version, this path
                    // leaves IsFolderAndFileInEditMode untouched.
                    ISLOCALRENAME = false;

                }
                catch (SocketException socketException)
                {
                    InitiateReconnection("RemoteRenameFileAsync SocketException", 0, socketException.ToString());
                    CheckForReconnection("RemoteRenameFileAsync SocketException", 0);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    InitiateReconnection("RemoteRenameFileAsync ObjectDisposedException", 0, objectDisposedException.ToString());
                    CheckForReconnection("RemoteRenameFileAsync ObjectDisposedException", 0);

                }
                catch (Exception ex)
                {
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFile.... " + ex.ToString());
                    // Errors other than the two reconnection cases are reported and end the loop
                    // with the result still false.
                    ISLOCALRENAME = false;
                }
            }
            while (ISLOCALRENAME);
            // Clears waitBeforeClose on every path that leaves the loop.
            waitBeforeClose = false;
            return IsRenameSuccess;
        }

        #endregion
    }
}
