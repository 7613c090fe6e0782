/*
 * Event handlers for the file-transfer browser window. They cover hover and press feedback on the
 * toolbar buttons, the cursor, transfer progress, the cancel confirmation, shutdown on close,
 * keyboard shortcuts in the left and right folder listings, and tooltips for clipped computer
 * names. Every hover handler leaves the cursor alone while the window's own Cursor is Wait, so a
 * busy indicator is never replaced by Hand or Arrow. Progress updates are pushed onto the UI
 * thread with Dispatcher.Invoke. Both listings share the IsCtlPressed flag, which is set on Ctrl
 * key down, cleared on Ctrl key up and read by the PreviewKeyUp shortcut handlers.
 */
#region Includes

using Microsoft.Win32;
using Newtonsoft.Json;
using GongSolutions.Wpf.DragDrop;
using System;
using ObriTo;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Media;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using Visibility = System.Windows.Visibility;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using ColorConverter = System.Windows.Media.ColorConverter;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

#endregion

namespace ObbeZa
{    
    #region Public Methods

    ///<summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged
    {
        #region Mouse Event On Buttons and Search Box

        /// <summary>
        /// Highlights the local delete button's border in light blue. Mouse.OverrideCursor applies
        /// to the whole application, so the matching MouseLeave handler must set it back to Arrow
        /// or the hand cursor would stay everywhere.
        /// </summary>
        private void LeftTopPanelDeleteBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {           
            LocalDeleteborder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Puts back the white resting background and the arrow cursor, under the same Wait check
        /// as MouseEnter.
        /// </summary>
        private void LeftTopPanelDeleteBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LocalDeleteborder.Background = Brushes.White;
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Preview (tunnelling) events let the border show the pressed colour even when a child
        /// element handles the click itself.
        /// </summary>
        private void LocalRefresh_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LocalRefreshborder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2b72ae"));
        }

        /// <summary>
        /// The refresh button rests on #F7F7F7, not the white used by the delete buttons, so
        /// releasing restores that colour.
        /// </summary>
        private void LocalRefresh_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LocalRefreshborder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F7F7F7"));
        }

        /// <summary>
        /// Same hover behaviour as the local delete button, applied to the remote side's border.
        /// </summary>
        private void RightTopPanelDeleteBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RemoteDeleteBoreder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void RightTopPanelDeleteBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RemoteDeleteBoreder.Background = Brushes.White;
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Pressed colour for the remote delete button, matching the local refresh button.
        /// </summary>
        private void RightTopPanelDeleteBtn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RemoteDeleteBoreder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2b72ae"));
        }

        /// <summary>
        /// On release the remote delete button goes back to white, its resting colour, rather than
        /// keeping the hover colour.
        /// </summary>
        private void RightTopPanelDeleteBtn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RemoteDeleteBoreder.Background = Brushes.White;
        }

        /// <summary>
        /// Only the cursor changes on hover here; no background brush is touched.
        /// </summary>
        private void viewerToHost_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void viewerToHost_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        #endregion
       
        #region Refresh And Progressbar Related Definition

        /// <summary>
        /// For refreshing the UI
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            // Posts an empty delegate at ApplicationIdle priority and returns at once, because
            // BeginInvoke does not wait. Calling it from inside a Dispatcher.Invoke callback
            // therefore cannot block the UI thread.
            obj.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate { return; }));
        }       

        /// <summary>
        /// Shows one progress step. rate drives the bar, strPercentage is the text shown beside it,
        /// and con picks the filename label: 0 writes TransferredFilename and any other value
        /// writes TransferredFilename2. Each UI change runs through Dispatcher.Invoke so it happens
        /// on the UI thread. Exceptions are logged and never reach the caller.
        /// </summary>
        public void OnProgressBarStatusChanged(string currentpath, Int64 rate, string strPercentage, int con)
        {
            try
            {
                try
                {
                    // rate is an integer, so this holds only for 0 or below. For example, rate 0
                    // resets both labels and the bar and shows the acquiring-details text, while
                    // rate 1 takes the normal update path.
                    if (rate <= 0.05)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            TransferredFilename.Text = "";
                            TransferredFilename2.Text = "";
                            Refresh(TransferredRate);
                            ProgressBarValue.Value = 0;
                            Refresh(ProgressBarValue);
                            TransferredRate.Text = global::ObbeZa.Properties.strings.Text_Acquiringfiledetails + "...";
                            Refresh(TransferredRate);
                            return;
                        });
                    }
                    else
                    {
                        if (con == 0)
                        {
                            string showtext = currentpath;
                            // Paths of 63 characters or more are cut to their first 60 characters
                            // plus "...". An 80-character path is shown as 63 characters with the
                            // full path in the tooltip, while a 62-character path is shown whole.
                            if (showtext.Length >= 63)
                            {
                                showtext = showtext.Substring(0, 60);
                                showtext += "...";
                                this.Dispatcher.Invoke(() =>
                                {
                                    TransferredFilename.ToolTip = currentpath;
                                    return;
                                });

                            }
                            this.Dispatcher.Invoke(() =>
                            {
                                TransferredFilename.Text = showtext;
                                Refresh(TransferredFilename);
                                return;
                            });
                        }
                        else
                        {
                            // Second label, used for any nonzero con, with the same 60-character
                            // truncation and tooltip rule as the first.
                            string showtext = currentpath;
                            if (showtext.Length >= 63)
                            {
                                showtext = showtext.Substring(0, 60);
                                showtext += "...";
                                this.Dispatcher.Invoke(() =>
                                {
                                    TransferredFilename2.ToolTip = currentpath;
                                    return;
                                });
                            }
                            this.Dispatcher.Invoke(() =>
                            {
                                TransferredFilename2.Text = showtext;
                                Refresh(TransferredFilename2);
                                return;
                            });
                        }

                        // The bar and percentage text are updated after the filename, in one
                        // Invoke call, for either label choice.
                        this.Dispatcher.Invoke(() =>
                        {
                            // Convert.ToInt32 throws OverflowException for an Int64 outside the
                            // int range. The inner catch then logs it, and the bar keeps its
                            // previous value.
                            ProgressBarValue.Value = Convert.ToInt32(rate);
                            Refresh(ProgressBarValue);
                            TransferredRate.Text = strPercentage;
                            Refresh(TransferredRate);
                            return;
                        });
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged inner" + ex.ToString());
                }
            }
            catch (Exception outerEx)
            {
                RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged Outer" + outerEx.ToString());
            }
        }

        /// <summary>
        /// Confirms cancelling a running transfer. The flow is Cancel_Click showing the
        /// confirmation grid, then Yes signalling the stop and hiding the progress panel, or No
        /// just returning to the cancel button.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            //Set the stop FileTransfer Flag to stop the transfer
            EventWaitHandle dis = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\StopFileTransfer" + App.uniqueid);
            // The named event is "Global\StopFileTransfer" plus App.uniqueid, so any thread or
            // process that opens the same name sees the signal. It is manual-reset, so it stays
            // signalled until something resets it.
            dis.Set();
            // Blocks the UI thread for half a second before the grids change.
            Thread.Sleep(500);
            ConfirmationGrid.Visibility = System.Windows.Visibility.Collapsed;
            CancelGrid.Visibility = System.Windows.Visibility.Visible;
            FTProgress.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Yes_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Yes_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void No_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void No_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Leaves the transfer running and the progress panel visible; only the confirmation is
        /// dismissed.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationGrid.Visibility = System.Windows.Visibility.Collapsed;
            CancelGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationGrid.Visibility = System.Windows.Visibility.Visible;
            CancelGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Cancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Cancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        #endregion

        #region ObbeZa_Closed
        /// <summary>
        /// Runs the shutdown steps in order: stop an active transfer, save the directory, write the
        /// settings entry, record the session end time, reset the cursor, then call UserClose. Any
        /// exception skips the remaining steps and is only logged.
        /// </summary>
        private void ObbeZa_Closed(object sender, EventArgs e)
        {
            try
            {
                RPCFTLog.WriteLogFile("Start Closed");

                // The progress bar is stopped only when App.stopFT is false and a transfer is
                // active in either direction.
                if (!App.stopFT)
                {
                    if (Browser.ViewerToHost || HostToViewer)
                    {
                        RPCFTLog.WriteLogFile("Transfer In Progress");
                        StopFileTransferProgressbar();
                    }
                }             
                SaveDirectory();
                IniFile ini = new IniFile("RPCSettings.ini");
                // Writes an empty FtPid value to RPCSettings.ini, passing App.hostMacID as the
                // third argument.
                ini.Write("FtPid", "",App.hostMacID);
                // The session end time is recorded only when VersionCheckForSessionId returns zero
                // or more and the window was started from the suite.
                if (VersionCheckForSessionId() >= 0 && App.suiteLaunch)
                {
                    UpdateSessionEndTime(false);
                }
                // OverrideCursor is application-wide, so it is reset here in case a hover handler
                // left it as Hand.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                UserClose();
                RPCFTLog.WriteLogFile("End Closed");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ObbeZa_Closed : " + ex.ToString());
            }
        }
        #endregion

        private void StackPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Turns the dropdown's selected display name into a path through localDropDownDict. If the
        /// name is missing, TryGetValue sets path to null and EnumerateFolder receives null.
        /// IsPathChangedFromDropDown is set before EnumerateFolder runs.
        /// </summary>
        private void LeftHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FolderItem item = (FolderItem)LeftHeader.SelectedValue;
            if (item == null) return;
            string name = item.DisplayName;
            string path = string.Empty;
            localDropDownDict.TryGetValue(name, out path);
            IsPathChangedFromDropDown = true;
            EnumerateFolder(path);
        }

        /// <summary>
        /// Marking Ctrl+Up as handled stops the listing from moving its selection; the navigation
        /// itself happens in PreviewKeyUp. Outside edit mode, R is passed to FolderListingSearch
        /// and marked handled, while Space is passed on but still reaches the listing.
        /// </summary>
        private void LeftFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
           
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = true;
            }
            if (e.Key == Key.Up && IsCtlPressed)
            {
                e.Handled = true;
            }
            if (e.Key == Key.R && !LeftEdit)
            {
                e.Handled = true;
                FolderListingSearch("R", "left");
            }
            if (e.Key == Key.Space && !LeftEdit)
            {
                FolderListingSearch(" ", "left");
            }
        }

        /// <summary>
        /// Clears the shared Ctrl flag. If Ctrl is released before Up or Backspace, the
        /// PreviewKeyUp shortcuts no longer fire.
        /// </summary>
        private void LeftFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = false;
            }
        }

        /// <summary>
        /// Preview key up runs while Ctrl is still held, so the flag is still true. Ctrl+Backspace
        /// goes to the local home folder and Ctrl+Up to the parent folder.
        /// </summary>
        private void LeftFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back && IsCtlPressed)
            {
                LocalHome_Click(sender, e);
            }
            if (e.Key == Key.Up && IsCtlPressed)
            {
                LocalFolderUp_Click(sender, e);
            }
        }

        /// <summary>
        /// Mirrors the left listing's key-down handling, using RightEdit and the "right" target for
        /// search.
        /// </summary>
        private void RightFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = true;
            }
            if (e.Key == Key.Up && IsCtlPressed)
            {
                e.Handled = true;
            }
            
            if (e.Key == Key.R && !RightEdit)
            {
                e.Handled = true;
                FolderListingSearch("R", "right");
            }
            if (e.Key == Key.Space && !RightEdit)
            {
                FolderListingSearch(" ", "right");
            }
        }

        /// <summary>
        /// Backspace without Ctrl does nothing. Up is checked only when the key is not Backspace,
        /// which gives the same result as the left listing's two separate checks.
        /// </summary>
        private void RightFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                if (IsCtlPressed)
                {
                    RemoteHome_Click(sender, e);
                }
            }
            else if (e.Key == Key.Up && IsCtlPressed)
            {
                RemoteFolderUp_Click(sender, e);
            }
        }

        /// <summary>
        /// Clears the same IsCtlPressed flag the left listing uses, so Ctrl released in either
        /// listing resets it for both.
        /// </summary>
        private void RightFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = false;
            }
        }

        /// <summary>
        /// Measuring with infinite space makes DesiredSize the unclipped text width. The tooltip
        /// shows the full name only when the displayed width is smaller, that is when the name is
        /// cut off; otherwise setting Handled cancels the tooltip.
        /// </summary>
        private void LocalComputerName_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            LocalComputerName.Measure(
                    new System.Windows.Size(double.PositiveInfinity,
                    double.PositiveInfinity));
            var desiredWidth =
                LocalComputerName.DesiredSize.Width;
            if (LocalComputerName.ActualWidth < desiredWidth)
                LocalComputerName.ToolTip = LocalComputerName.Text;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Same clipped-text test as the local name, applied to the remote computer name.
        /// </summary>
        private void RemoteComputerName_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            RemoteComputerName.Measure(
                    new System.Windows.Size(double.PositiveInfinity,
                    double.PositiveInfinity));
            var desiredWidth =
                RemoteComputerName.DesiredSize.Width;
            if (RemoteComputerName.ActualWidth < desiredWidth)
                RemoteComputerName.ToolTip = RemoteComputerName.Text;
            else
                e.Handled = true;
        }

        #endregion
    }
}
