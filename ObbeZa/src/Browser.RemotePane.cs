/*
 * Drives the remote (right) pane of the file browser. It lists remote folders, moves home, up and
 * back, opens folders by double-click, typed path or drop-down, and refreshes the view. UI
 * handlers work out a target path, sometimes ask the remote side over SocketCommunication whether
 * it exists, then start an STA thread that calls PopulateRemoteFolders or
 * RefreshRemoteFolderListing. Those fetch the listing through ListFilesJson or ListFiles and send
 * header, toolbar and cursor changes back through the Dispatcher. App.IsWebSocketFreeDic[0] is set
 * false while a listing or path check runs and true when it ends; a handler that starts a thread
 * leaves that reset to the thread. RPCConstants.RightSourcePath holds the current remote path, and
 * PreviousRemoteFolderPaths with sPreviousRemoteQueuePath forms the back history.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace ObbeZa
{
    public partial class Browser : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Populate in Remote Pane

        /// <summary>
        /// Lists one remote folder and brings the pane in line with it; every caller shown here
        /// runs it on its own STA thread and it reaches the UI through Dispatcher.Invoke.
        /// "Computer" selects the root view, and any other string is treated as a folder path.
        /// bUpdateHeader writes the path into RightHeader, bUpdatePreviousPath records it in the
        /// back history (back navigation passes false so a popped path is not pushed again), and
        /// bUpdateFocus puts the caret at the end of the header text box after a typed path is
        /// confirmed.
        /// </summary>
        private void PopulateRemoteFolders(string path, bool bUpdateHeader = true, bool bUpdatePreviousPath = true, bool bUpdateFocus = false)
        {
            // Held false for the length of the listing; it is set true again both on the early
            // return below and at the end of the method, including after a caught exception.
            App.IsWebSocketFreeDic[0] = false;
            try
            {
                // Only HTML5 websocket connections are checked here: the first websocket and
                // internet availability must both be up before any request is made. On failure the
                // no-internet grid is shown for 10000 ms (10 s), the cursor and flag are restored,
                // and the method returns without touching the history or focus.
                if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
                {
                    bool value = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (value == false || !NetworkMonitor.GetInstance.IsInternetAvailable)
                    {
                        RPCFTLog.WriteLogFile("PopulateRemoteFolders Websockcheck : " + value.ToString() + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable.ToString());
                        this.Dispatcher.Invoke(() =>
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }
                }

                // Root
                if (path.Equals("Computer"))
                {
                    // Root view: the listing request goes out for "\\", through ListFilesJson when
                    // VersionCheckForListJson allows it and through ListFiles otherwise.
                    IsRemoteNotInRoot = false;
                    bool bListSucess = false;
                    if (VersionCheckForListJson())
                        bListSucess = ListFilesJson("\\", bUpdateHeader, 0, false);
                    else
                        bListSucess = ListFiles("\\");

                    // Rebuilds the header drop-down caches from the fresh root listing. ToList
                    // iterates over a copy, and only folder entries are kept. When two entries
                    // share a DisplayName, RemoteDropDownDict keeps the first one, because
                    // RightHeader_SelectionChanged later finds the path by that name.
                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteDropDownDict.Clear();
                        RemoteDropDownList.Clear();
                        RemoteDropDownDrivesDict.Clear();
                        foreach (var folder in RightFolderList.ToList())
                        {
                            if (folder.isFolder)
                            {
                                if (!RemoteDropDownDict.ContainsKey(folder.DisplayName))
                                {
                                    RemoteDropDownDict.Add(folder.DisplayName, folder.Path);
                                }

                                if (!RemoteDropDownList.Contains(folder))
                                {
                                    RemoteDropDownList.Add(folder);
                                }

                                //check if its a drive
                                if (folder.nType == 4 && !RemoteDropDownDrivesDict.ContainsKey(folder.Path))
                                {
                                    // RemoteDropDownDrivesDict is keyed by path, and its value is
                                    // only ever true, so it serves as a set of drive paths.
                                    RemoteDropDownDrivesDict.Add(folder.Path, true);
                                }
                            }
                        }

                        // At the root the home, up, new-folder and delete buttons are disabled and
                        // dimmed to 0.5 opacity, and hostToViewer is disabled.
                        hostToViewer.IsEnabled = false;
                        RemoteHome.IsEnabled = false;
                        RemoteHome.Opacity = 0.5;
                        RemoteFolderUp.IsEnabled = false;
                        RemoteFolderUp.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                    // The wait cursor set here stays until the final dispatcher block of this
                    // method puts the arrow back.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        if (bUpdateHeader)
                        {
                            // The flag is raised only while the header text is written, so
                            // RightHeader_SelectionChanged ignores the change this causes.
                            bRemoteHeaderChangeFromListing = true;
                            // When App.hostOsType is "6", the root listing changes neither the
                            // header text nor RPCConstants.RightSourcePath.
                            if (App.hostOsType != "6")
                            {
                                RightHeader.Text = path;
                            }
                            bRemoteHeaderChangeFromListing = false;
                            UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                        }
                        if (App.hostOsType != "6")
                        {
                            RPCConstants.RightSourcePath = path.Trim();
                        }
                    });
                }
                else
                {
                    // Folder view: the header and RightSourcePath are updated only when the
                    // listing reports success, so after a failed listing the previous path stays
                    // current.
                    IsRemoteNotInRoot = true;

                    bool bListSucess = false;
                    if (VersionCheckForListJson())
                        bListSucess = ListFilesJson(path, bUpdateHeader, 0, false);
                    else
                        bListSucess = ListFiles(path);

                    if (bListSucess)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (bUpdateHeader)
                            {
                                bRemoteHeaderChangeFromListing = true;
                                RightHeader.Text = path;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                                bRemoteHeaderChangeFromListing = false;
                            }
                            RPCConstants.RightSourcePath = path.Trim();
                        });
                    }

                    // The toolbar is re-enabled whether or not the listing succeeded; new-folder
                    // becomes active, while delete stays disabled and dimmed here.
                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteHome.IsEnabled = true;
                        RemoteHome.Opacity = 1d;

                        RemoteFolderUp.IsEnabled = true;
                        RemoteFolderUp.Opacity = 1d;

                        RightTopPanelCreateNewFolderBtn.Opacity = 1d;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(string.Format("E@ try 1 PopulateRemoteFolders: {0}", ex));
            }

            // Runs after the listing whether it succeeded, failed or threw. For example, going
            // from "Computer" to "C:\\" pushes "Computer" onto the back stack.
            if (bUpdatePreviousPath)
            {
                UpdatePreviousPathToRemoteQueue(path);
            }
            this.Dispatcher.Invoke(() =>
            {
                if (bUpdateFocus)
                {
                    try
                    {
                        // "PART_EditableTextBox" is the template part name of an editable WPF
                        // ComboBox's text box. Moving the caret to its end lets the user go on
                        // typing after the path they confirmed.
                        TextBox txtBox = (TextBox)(RightHeader.Template.FindName("PART_EditableTextBox", RightHeader));
                        if (txtBox != null)
                        {
                            txtBox.Focus();
                            txtBox.CaretIndex = txtBox.Text.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(string.Format("E@ try 2 PopulateRemoteFolders: {0}", ex));
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            });
            // Also reached after the outer catch, so a failed listing still frees the flag.
            App.IsWebSocketFreeDic[0] = true;
        }

        /// <summary>
        /// Lists path again without changing the header or the back history (ListFilesJson gets
        /// bUpdateHeader false). con goes to both the listing and any reconnection, bUDPtransfer
        /// goes to the listing, and wait is used only by ListFiles.
        /// </summary>
        private void RefreshRemoteFolderListing(string path, bool wait = false, int con = 0, bool bUDPtransfer = false)
        {
            // Set true again on the early return and after the try, including after any of the
            // catches.
            App.IsWebSocketFreeDic[0] = false;
            try
            {
                // Same websocket and internet precheck as in PopulateRemoteFolders, with the same
                // 10-second no-internet grid and early return.
                if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
                {
                    bool value = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (value == false || !NetworkMonitor.GetInstance.IsInternetAvailable)
                    {
                        RPCFTLog.WriteLogFile("RefreshRemoteFolderListing Websockcheck : " + value.ToString() + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable.ToString());
                        this.Dispatcher.Invoke(() =>
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }
                }
                // A pending manual focus turns into IsRenameCallMultipletime for the length of
                // this listing; that flag is cleared once the listing and scroll are done.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                // The listing is asked for with a trailing separator, for example "D:\\Music"
                // becomes "D:\\Music\\", while "D:\\Music\\" is left as it is.
                if (!path.EndsWith("\\"))
                {
                    path += "\\";
                }

                if (VersionCheckForListJson())
                    ListFilesJson(path, false, con, bUDPtransfer);
                else
                    ListFiles(path, wait, con, bUDPtransfer);

                try
                {
                    // Scrolls back to the first row after the refresh; any error from this step is
                    // ignored so the refresh itself still counts as done.
                    if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                    {
                        RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
                    }
                }
                catch (Exception ex)
                { }

                IsRenameCallMultipletime = false;
            }
            catch (SocketException ex)
            {
                // Socket and disposed-socket failures start a reconnection with the same con
                // value; other exceptions are only logged.
                InitiateReconnection("RefreshRemoteFolderListing SocketException", con, ex.ToString());
            }
            catch (ObjectDisposedException ex)
            {
                InitiateReconnection("RefreshRemoteFolderListing ObjectDisposedException", con, ex.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshRemoteFolderListing  " + ex.ToString());
            }
            App.IsWebSocketFreeDic[0] = true;
        }

        /// <summary>
        /// Filters double clicks on the remote grid before RightFolderListing_MouseDoubleClick
        /// opens anything. A right-button double click does nothing further; at the root it is also
        /// marked handled.
        /// </summary>
        private void RightList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
                {
                    if (RightHeader.Text.ToString() == "Computer")
                    {
                        e.Handled = true;
                    }
                    return;
                }
                // Hit-tests the click position against RightFolderListing and uses
                // VisualHelperClass.GetParentOfType on the hit visual to find the row, column
                // header and cell under the pointer.
                System.Windows.Point p = e.GetPosition(sender as IInputElement);
                System.Windows.Media.HitTestResult result = System.Windows.Media.VisualTreeHelper.HitTest(RightFolderListing as System.Windows.Media.Visual, p);
                System.Windows.Controls.DataGridRow dataGridRow = VisualHelperClass.GetParentOfType<System.Windows.Controls.DataGridRow>(result.VisualHit);
                System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = VisualHelperClass.GetParentOfType<System.Windows.Controls.Primitives.DataGridColumnHeader>(result.VisualHit);
                System.Windows.Controls.DataGridCell cell = VisualHelperClass.GetParentOfType<System.Windows.Controls.DataGridCell>(result.VisualHit);

                // While a cell is being edited, or when the click is not on a row, the grid only
                // takes focus, so double clicks on empty space or a column header open nothing.
                if ((RightCurrentCellEditMode) || dataGridRow == null)
                {
                    RightFolderListing.Focus();
                    return;
                }

                // A hit on a cell marks the event handled.
                if (cell != null)
                {
                    e.Handled = true;
                }
                if (dataGridRow == null && columnHeader == null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    RightFolderListing.SelectedItem = null;
                    return;
                }

                if (dataGridRow == null && columnHeader != null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    return;
                }

                // No folder is opened while a folder or file is in edit mode; a leftover rename
                // flag is cleared before opening.
                if (IsFolderAndFileInEditMode)
                    return;

                if (_isFolderInRename)
                    _isFolderInRename = false;

                // The flag is cleared only for the length of this call. The handler starts its
                // listing thread and returns, so the flag is true again at once, and
                // PopulateRemoteFolders manages it on that thread.
                App.IsWebSocketFreeDic[0] = false;
                RightFolderListing_MouseDoubleClick(sender, e);
                App.IsWebSocketFreeDic[0] = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightList_MoseDoubleClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the selected remote folder. _isRightFolderBusy makes further double clicks return
        /// at once until the open is finished; each path below clears it, on the listing thread
        /// when one is started.
        /// </summary>
        private void RightFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_isRightFolderBusy)
                return;
            _isRightFolderBusy = true;
            string path = "";
            try
            {
                RightEdit = false;
                Mouse.OverrideCursor = Cursors.Wait;
                if (RightFolderListing.SelectedItem != null)
                {
                    FolderItem item = new FolderItem();
                    item = RightFolderListing.SelectedItem as FolderItem;
                    if (item.isFolder)
                    {
                        // Encrypted drives are not opened: a message is shown and the pane is
                        // refreshed through RemoteRefresh_Click.
                        if (item.IsEncryptedDrive)
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                            RemoteRefresh_Click(null, null);
                            // _isRightFolderBusy is cleared before this return.
                            _isRightFolderBusy = false;
                            return;
                        }
                        // RightSourcePath is switched to the target before the listing starts, and
                        // the old value is kept in previouspath.
                        path = (RightFolderListing.SelectedItem as FolderItem).Path;
                        previouspath = RPCConstants.RightSourcePath;
                        RPCConstants.RightSourcePath = path;

                        // Without internet the no-internet grid is shown for 10 s and no listing
                        // starts; RightSourcePath keeps the new value set above.
                        if (!NetworkMonitor.GetInstance.IsInternetAvailable)
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                            _isRightFolderBusy = false;
                        }
                        else if (SocketCommunication.GetInstance.CheckIfConnected())
                        {
                            // The busy flag and cursor are reset on the listing thread after
                            // PopulateRemoteFolders returns, so the guard covers the whole
                            // listing.
                            Thread ThrPopulateRemoteFolders = new Thread(new ThreadStart(() =>
                            {
                                PopulateRemoteFolders(path, true, true);
                                Mouse.OverrideCursor = Cursors.Arrow;
                                _isRightFolderBusy = false;
                            }));
                            ThrPopulateRemoteFolders.SetApartmentState(ApartmentState.STA);
                            ThrPopulateRemoteFolders.Start();
                        }
                        else
                        {
                            // When not connected, reconnection is started and a background wait
                            // follows. The folder is opened only if the link is back afterwards;
                            // if not, _isRightFolderBusy is cleared.
                            InitiateReconnection("RightFolderListing_MouseDoubleClick", 0, "RightFolderListing_MouseDoubleClick is not connected");
                            // CheckForReconnection runs on a pool thread, off the UI thread; the
                            // connection is then checked again on the dispatcher before a listing
                            // thread is started.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                CheckForReconnection("RightFolderListing_MouseDoubleClick", 0);

                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    if (SocketCommunication.GetInstance.CheckIfConnected())
                                    {
                                        Thread ThrPopulateRemoteFolders = new Thread(new ThreadStart(() =>
                                        {
                                            PopulateRemoteFolders(path, true, true);
                                            Mouse.OverrideCursor = Cursors.Arrow;
                                            _isRightFolderBusy = false;
                                        }));
                                        ThrPopulateRemoteFolders.SetApartmentState(ApartmentState.STA);
                                        ThrPopulateRemoteFolders.Start();
                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                        _isRightFolderBusy = false;
                                    }
                                }));
                            });
                        }
                    }
                    else
                    {
                        // Double-clicking a file only logs it; files are not opened, and
                        // _isRightFolderBusy is cleared in this branch.
                        RPCFTLog.WriteLogFile(item.Path + " is a file");
                        Mouse.OverrideCursor = Cursors.Arrow;
                        _isRightFolderBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception resets the cursor and the busy flag, so the next double click is
                // accepted.
                RPCFTLog.WriteLogFile("E @ RightFolderListing_MouseDoubleClick : " + ex.ToString());
                Mouse.OverrideCursor = Cursors.Arrow;
                _isRightFolderBusy = false;
            }
        }

        #endregion

        #region RemoteRefresh

        /// <summary>
        /// Refreshes the remote pane without changing folder. At the root, RightSourcePath becomes
        /// "\\" and PopulateRemoteFolders("Computer") lists again, which also rebuilds the
        /// drop-down caches; the history is unchanged when "Computer" is already the current entry.
        /// Otherwise the header text becomes RightSourcePath and RefreshRemoteFolderListing lists
        /// it again without touching the header or history.
        /// </summary>
        private void RemoteRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The handler sets the wait cursor but never resets it itself; for the root case, the
            // final step of PopulateRemoteFolders puts the arrow back.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (RightHeader.Text.ToString() == "Computer")
                {
                    RPCConstants.RightSourcePath = "\\";
                    string RemotePath = RightHeader.Text.ToString();
                    Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                    {
                        PopulateRemoteFolders(RemotePath, true, true);
                    }));
                    ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                    ThrRefreshRemoteFolderListing.Start();
                }
                else
                {
                    RPCConstants.RightSourcePath = RightHeader.Text.ToString();
                    Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                    {
                        // RPCConstants.RightSourcePath is read when the thread runs, not captured
                        // when the button was clicked.
                        RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
                    }));
                    ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                    ThrRefreshRemoteFolderListing.Start();
                }

                // Edit mode and the selection are cleared at once on the UI thread, without
                // waiting for the listing thread.
                if (RightCurrentCellEditMode)
                {
                    RightCurrentCellEditMode = false;
                }
                RightFolderListing.UnselectAll();

                RPCFTLog.WriteLogFile("Remote Refreshed...Path :[" + RPCConstants.RightSourcePath + "]");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoteRefresh_Click : " + ex.ToString());
            }
        }
        /// <summary>
        /// The hand cursor is shown only when neither the window cursor nor the override cursor is
        /// the wait cursor, so a busy indicator is not replaced by hovering.
        /// </summary>
        private void RemoteRefresh_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait) && !Object.ReferenceEquals(Mouse.OverrideCursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteRefresh_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait) && !Object.ReferenceEquals(Mouse.OverrideCursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteRefresh_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteRefresh_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Home

        /// <summary>
        /// The root listing runs on its own STA thread so the UI thread stays free during the
        /// network request.
        /// </summary>
        private void RemoteHome_Click(object sender, RoutedEventArgs e)
        {
            Thread ThrRemoteHomeClickAsync = new Thread(new ThreadStart(() =>
            {
                RemoteHomeClickAsync();
            }));
            ThrRemoteHomeClickAsync.SetApartmentState(ApartmentState.STA);
            ThrRemoteHomeClickAsync.Start();
        }

        /// <summary>
        /// After the root listing returns, the home, up, new-folder and delete buttons are disabled
        /// and the progress display is reset with ("", 0). This also happens when
        /// PopulateRemoteFolders returned early from its connection check.
        /// </summary>
        private void RemoteHomeClickAsync()
        {
            try
            {
                PopulateRemoteFolders("Computer", true, true);
                this.Dispatcher.Invoke(() =>
                {
                    RemoteHome.IsEnabled = false;
                    RemoteHome.Opacity = 0.5;
                    RemoteFolderUp.IsEnabled = false;
                    RemoteFolderUp.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    RightTopPanelDeleteBtn.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    UpdateProgress("", 0);
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoteHomeClickAsync : " + ex.ToString());
            }
        }
        /// <summary>
        /// Unlike the refresh button, only the window cursor is checked here, not
        /// Mouse.OverrideCursor.
        /// </summary>
        private void RemoteHome_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, System.Windows.Input.Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteHome_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteHome_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteHome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Previous Folder
        /// <summary>
        /// Goes back one step in the history. The popped path "Computer" is accepted without
        /// asking; any other path is checked with the remote side first, and only a reply of 57
        /// counts as existing.
        /// </summary>
        private void RemoteFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            bool started = false;
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("", 0);
            try
            {
                string sPreviousPath = string.Empty;
                if (PreviousRemoteFolderPaths.Count > 0)
                {
                    sPreviousPath = PreviousRemoteFolderPaths.Pop();
                    if (!string.IsNullOrEmpty(sPreviousPath))
                    {
                        bool bPreviousPathExists = false;
                        if (sPreviousPath == "Computer")
                        {
                            bPreviousPathExists = true;
                        }
                        else
                        {
                            // Request framing: one byte 56, then the path's UTF-8 length as a
                            // 4-byte int in BitConverter byte order, then the path bytes. For
                            // example "D:\\Docs" is 7 UTF-8 bytes, so sizebytes carries 7.
                            byte[] request = new byte[1];
                            request[0] = 56;
                            byte[] folder = System.Text.Encoding.UTF8.GetBytes(sPreviousPath);
                            byte[] sizebytes = System.BitConverter.GetBytes(folder.Length);

                            SocketCommunication.GetInstance.Send(request, sizeof(byte), 0);
                            SocketCommunication.GetInstance.Send(sizebytes, sizeof(int), 0);
                            SocketCommunication.GetInstance.Send(folder, folder.Length, 0);

                            byte[] readbuffer = new byte[4];
                            // Exactly 4 reply bytes are read and turned into an int with
                            // BitConverter.ToInt32.
                            SocketCommunication.GetInstance.Receive(ref readbuffer, sizeof(int), 0, 0);
                            int Pathreturn = BitConverter.ToInt32(readbuffer, 0);
                            RPCFTLog.WriteLogFile("previous folder Receive : " + Pathreturn.ToString());
                            if (Pathreturn == 57)
                            {
                                bPreviousPathExists = true;
                            }
                        }

                        if (bPreviousPathExists)
                        {
                            // started hands the cursor and flag reset to PopulateRemoteFolders on
                            // the new thread. bUpdatePreviousPath is false, so the popped path is
                            // not pushed back onto the stack.
                            started = true;
                            Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                            {
                                PopulateRemoteFolders(sPreviousPath, true, false);
                            }));
                            ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                            ThrRefreshRemoteFolderListing.Start();
                        }
                        else
                        {
                            // For a path that is not there, a line goes to the transfer log and a
                            // message is shown, and the popped entry stays removed.
                            UpdateMultipleTransferLogsUI("Folder path " + sPreviousPath + " does not exist at remote computer");
                            CommonUtilityFunctions.ShowMsgBox(this, "'" + sPreviousPath + "' is unavaiable", 1, Strings.ERROR);
                        }
                    }
                }
                // The popped path becomes the current history entry. For example, with "C:\\" on
                // top and "C:\\Data" current, the current entry becomes "C:\\"; with an empty
                // stack it becomes the empty string.
                sPreviousRemoteQueuePath = sPreviousPath;
                UpdatePreviousRemoteFolderButtonUI();
                if (RightCurrentCellEditMode)
                {
                    RightCurrentCellEditMode = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderPrevious_Click " + ex.ToString());
            }
            // When no listing thread was started, the cursor and flag are restored here instead.
            if (!started)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        private void RemoteFolderPrevious_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderPrevious_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the back history. sPreviousRemoteQueuePath is the path now shown, and it is pushed
        /// only when a different non-empty path arrives. For example, with "C:\\" current, opening
        /// "C:\\Data" pushes "C:\\" and makes "C:\\Data" current, while refreshing "C:\\Data"
        /// pushes nothing. A null or empty argument leaves the history unchanged but still updates
        /// the back button.
        /// </summary>
        private void UpdatePreviousPathToRemoteQueue(string sFolderpath)
        {
            try
            {
                if (!string.IsNullOrEmpty(sFolderpath))
                {
                    if (sFolderpath != sPreviousRemoteQueuePath)
                    {
                        if (!string.IsNullOrEmpty(sPreviousRemoteQueuePath))
                        {
                            PreviousRemoteFolderPaths.Push(sPreviousRemoteQueuePath);
                        }
                        sPreviousRemoteQueuePath = sFolderpath;
                    }
                }
                UpdatePreviousRemoteFolderButtonUI();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousPathToRemoteQueue " + ex.ToString());
            }
        }

        /// <summary>
        /// Enables the back button when the stack has entries and dims it to 0.5 when the stack is
        /// empty. The button is touched only when its state must change. Dispatcher.Invoke makes
        /// this callable from the listing threads.
        /// </summary>
        private void UpdatePreviousRemoteFolderButtonUI()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (PreviousRemoteFolderPaths.Count > 0)
                    {
                        if (!RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = true;
                            RemoteFoldePrevious.Opacity = 1d;
                        }
                    }
                    else
                    {
                        if (RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = false;
                            RemoteFoldePrevious.Opacity = 0.5;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousRemoteFolderButtonUI " + ex.ToString());
            }
        }
        #endregion

        #region Up Folder

        /// <summary>
        /// Goes up one level from the path in the header. The parent is found by text alone,
        /// without a round trip to the remote side, and the listing then runs on its own thread.
        /// </summary>
        private void RemoteFolderUp_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            bool started = false;
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("", 0);
            try
            {
                // At the root (the localized Header_Computer text) there is nothing above, so
                // nothing starts and the cursor and flag are restored below.
                if (RightHeader.Text.ToString() != global::ObbeZa.Properties.strings.Header_Computer)
                {
                    string PathString = RightHeader.Text.ToString().TrimEnd(new char[] { '\\' });
                    string sParentPath = string.Empty;
                    // The parent is found after trimming trailing separators. "C:\\Data\\Logs\\"
                    // gives "C:\\Data", "C:\\Data" gives "C:", and "C:\\" trims to "C:", whose
                    // length of 2 gives "\\", which means the root.
                    if (PathString.Length > 2)
                    {
                        if (PathString.LastIndexOf("\\") > 0)
                        {
                            sParentPath = PathString.Substring(0, PathString.LastIndexOf("\\"));
                        }
                        else
                        {
                            sParentPath = "\\";
                        }
                    }
                    else
                    {
                        sParentPath = "\\";
                    }

                    string strRequiredPath = string.Empty;
                    // A separator is added when missing, so "C:" becomes "C:\\" and "C:\\Data"
                    // becomes "C:\\Data\\".
                    if (!sParentPath.EndsWith("\\"))
                    {
                        strRequiredPath = sParentPath + "\\";
                    }
                    else
                    {
                        strRequiredPath = sParentPath;
                    }
                    // When App.hostOsType is "4", the parent "storage\\emulated\\" is treated as
                    // the root.
                    if (App.hostOsType == "4" && strRequiredPath == "storage\\emulated\\")
                    {
                        strRequiredPath = "\\";
                    }

                    // From here the cursor and flag are reset by PopulateRemoteFolders on the new
                    // thread.
                    started = true;
                    Thread ThrRemoteFolderUpClickAsync = new Thread(new ThreadStart(() =>
                    {
                        RemoteFolderUpClickAsync(strRequiredPath);
                    }));
                    ThrRemoteFolderUpClickAsync.SetApartmentState(ApartmentState.STA);
                    ThrRemoteFolderUpClickAsync.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderUp_Click " + ex.ToString());
            }
            if (!started)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        /// <summary>
        /// "\\" is mapped to the localized root header text; any other path is listed as a folder.
        /// Exceptions are discarded.
        /// </summary>
        private void RemoteFolderUpClickAsync(string strRequiredPath)
        {
            try
            {
                if (strRequiredPath == "\\")
                {
                    PopulateRemoteFolders(global::ObbeZa.Properties.strings.Header_Computer, true, true);
                }
                else
                {
                    PopulateRemoteFolders(strRequiredPath, true, true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void RemoteFolderUp_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Object.ReferenceEquals(this.Cursor, Cursors.Wait))
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteFolderUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region RightHeader

        /// <summary>
        /// Pressing Enter in the header confirms a typed remote path. The path is checked with the
        /// remote side before anything is listed.
        /// </summary>
        private void RightHeader_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                App.IsWebSocketFreeDic[0] = false;
                bool started = false;
                try
                {
                    // "\\", or "computer" in any letter case, goes straight to the root listing
                    // with no remote check.
                    if (RightHeader.Text.ToString().Trim() != "\\" && RightHeader.Text.ToString().ToLower().Trim() != "computer")
                    {
                        // Same request framing as the back button: byte 56, 4-byte length, UTF-8
                        // path, then a 4-byte int reply.
                        RPCFTLog.WriteLogFile("Send 56");
                        byte[] request = new byte[1];
                        request[0] = 56;
                        byte[] folder = System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString());
                        byte[] sizebytes = System.BitConverter.GetBytes(folder.Length);

                        SocketCommunication.GetInstance.Send(request, sizeof(byte), 0);
                        SocketCommunication.GetInstance.Send(sizebytes, sizeof(int), 0);
                        SocketCommunication.GetInstance.Send(folder, folder.Length, 0);

                        byte[] readbuffer = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref readbuffer, sizeof(int), 0, 0);
                        int Pathreturn = BitConverter.ToInt32(readbuffer, 0);
                        RPCFTLog.WriteLogFile("Receive : " + Pathreturn.ToString());
                        // A reply of 57 lists the typed path as it is, with bUpdateFocus true so
                        // the caret returns to the end of the header.
                        if (Pathreturn == 57)
                        {
                            started = true;
                            string RemotePath = RightHeader.Text.ToString();
                            Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                            {
                                PopulateRemoteFolders(RemotePath, true, true, true);
                            }));
                            ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                            ThrRefreshRemoteFolderListing.Start();
                        }
                        else if (Pathreturn == 58)
                        {
                            // A reply of 58 lists the parent of the typed path instead, for
                            // example "C:\\Data\\notes.txt" gives "C:\\Data". The header is
                            // rewritten under bRemoteHeaderChangeFromListing so SelectionChanged
                            // ignores the change.
                            string dirPath = Path.GetDirectoryName(RightHeader.Text.ToString());
                            bRemoteHeaderChangeFromListing = true;
                            RightHeader.Text = dirPath;
                            bRemoteHeaderChangeFromListing = false;

                            started = true;
                            Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                            {
                                PopulateRemoteFolders(dirPath, true, true, true);
                            }));
                            ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                            ThrRefreshRemoteFolderListing.Start();
                        }
                        else
                        {
                            // Any other reply is logged and reported, then the header is reset to
                            // RightSourcePath. When RightSourcePath is empty or "\\", the header
                            // goes back to the root text instead.
                            UpdateMultipleTransferLogsUI("Folder path " + RightHeader.Text.ToString() + " does not exist at remote computer");
                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedRemotePathdoesnotexist, 1, Strings.ERROR);
                            if (!string.IsNullOrEmpty(RPCConstants.RightSourcePath) && RPCConstants.RightSourcePath != "\\")
                            {
                                RightHeader.Text = RPCConstants.RightSourcePath;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                            }
                            else
                            {
                                RightHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                                UpdateRightComboboxIcon(global::ObbeZa.Properties.strings.Header_Computer);
                            }
                        }
                    }
                    else
                    {
                        started = true;
                        Thread ThrRefreshRemoteFolderListing = new Thread(new ThreadStart(() =>
                        {
                            PopulateRemoteFolders("Computer", true, true, true);
                        }));
                        ThrRefreshRemoteFolderListing.SetApartmentState(ApartmentState.STA);
                        ThrRefreshRemoteFolderListing.Start();
                    }
                }
                catch (SocketException ex)
                {
                    // Socket errors are only logged; since no thread was started, the flag is
                    // restored below.
                    RPCFTLog.WriteLogFile("Error on remote path validation: " + ex.Message);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception on remote path validation: " + ex.Message);
                }

                if (!started)
                {
                    App.IsWebSocketFreeDic[0] = true;
                }
            }
        }
        /// <summary>
        /// Opens the folder picked from the header drop-down. Only changes made while the drop-down
        /// is open, and not code-driven ones, are handled. The path is found by DisplayName in
        /// RemoteDropDownDict, which the root listing builds.
        /// </summary>
        private void RightHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!bRemoteHeaderChangeFromListing && (sender as ComboBox).IsDropDownOpen)
                {
                    FolderItem item = (FolderItem)RightHeader.SelectedValue;
                    if (item == null)
                        return;
                    string selectedValue = item.DisplayName;
                    string selectedpath = string.Empty;
                    RemoteDropDownDict.TryGetValue(selectedValue, out selectedpath);
                    Thread ThrRightHeaderSelectionChangedAsync = new Thread(new ThreadStart(() =>
                    {
                        // The listing thread gets the looked-up path and leaves the header text as
                        // the combo box selection set it.
                        RightHeaderSelectionChangedAsync(selectedpath);
                    }));
                    ThrRightHeaderSelectionChangedAsync.SetApartmentState(ApartmentState.STA);
                    ThrRightHeaderSelectionChangedAsync.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightHeader_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Marking the preview press handled stops the press on an encrypted drive from reaching
        /// the item, so that drive is not selected and its message box is shown instead.
        /// </summary>
        private void RightHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var context = ((ComboBoxItem)sender).DataContext;
            if (((FolderItem)context).IsEncryptedDrive)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lists the selected path with bUpdateHeader false and a history update, then updates the
        /// combo box icon after the listing returns. Exceptions are discarded.
        /// </summary>
        private void RightHeaderSelectionChangedAsync(string selectedpath)
        {
            try
            {
                PopulateRemoteFolders(selectedpath, false, true);
                UpdateRightComboboxIcon(selectedpath);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
