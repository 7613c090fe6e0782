/*
 * Controls which action buttons a host row in the grouped host list shows, and which context-menu
 * entries and desktop shortcuts apply to that host. Grid_MouseEnter and Grid_MouseLeave recover
 * the hovered GroupListDataModel from the event source. They then call PopuplatHostGrid to switch
 * its buttons on, or CollaspeHostGrid to collapse them; when the hovered row is already selected,
 * every row in both Ent_ObsColGrpHostListData and ClonedObsColGrpHostListData is collapsed first.
 * PopuplatHostGrid combines Is...Visible predicates that test machine status, OS, host version,
 * account role, plan type and per-user values read through the shared ini field. The context-menu
 * and shortcut helpers apply the same kind of checks, and the shortcut ones also parse
 * '|'-separated info read from .lnk files on the desktop. The small mouse handlers switch the
 * application-wide override cursor between hand and arrow.
 */
#region Using directives

using Microsoft.CSharp;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.RightsManagement;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using ObriTo.Common;
using Newtonsoft.Json;
using GalviRio;
using Microsoft.Web.WebView2.Wpf;
using System.Web;
using System.Windows.Media.Media3D;
using StackPanel = System.Windows.Controls.StackPanel;

#endregion

namespace ObriTo
{
    using HostMachineStatus = MachineStatus;

    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Right click menu events

        /// <summary>
        /// Each enter/leave handler here sets Mouse.OverrideCursor, which applies to the whole
        /// application rather than one element: Hand on enter and Arrow on leave. The handler does
        /// nothing while the window's own Cursor is Wait, so a busy window gets no hand or arrow
        /// override from hovering.
        /// </summary>
        private void RenameHost_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hover rule as the other handlers: Hand while over the remote-control radio, skipped
        /// while the window cursor is Wait.
        /// </summary>
        private void RadioRemoteControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void RadioRemoteControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        /// <summary>
        /// Hand while over the border, with the same Wait-cursor guard as the other hover handlers.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hand-on-enter rule for the remove check, skipped while the window shows the Wait
        /// cursor.
        /// </summary>
        private void removeWPCheck_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void removeWPCheck_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hand-on-enter rule for TB, skipped while the window shows the Wait cursor.
        /// </summary>
        private void TB_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void TB_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// This function is used to populate the host which is hovered
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The row's model is sought in up to four attempts, each in its own try. A failed 'as'
            // cast followed by a member access only skips that attempt, and later attempts run
            // only while heldItem is still null, so the first non-null GroupListDataModel wins.
            try
            {
                GroupListDataModel heldItem = null;

                try
                {
                    if (sender != null)
                    {
                        // The data context is taken from sender only when sender is a
                        // KeyEventArgs; for any other sender baseObject is null and resolution
                        // moves on to e.OriginalSource.
                        KeyEventArgs baseObject = sender as KeyEventArgs;

                        if (baseObject != null)
                        {
                            heldItem = (baseObject.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (heldItem == null)
                    {
                        // OriginalSource is the innermost element the event started from, such as
                        // a TextBlock or Border inside the row template; WPF inherits DataContext
                        // down the tree, so such an element still resolves to the row's model.
                        heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        if (heldItem == null)
                        {
                            // Text elements such as Run derive from FrameworkContentElement rather
                            // than FrameworkElement, so they need this second cast; if
                            // OriginalSource is neither, the null dereference throws and the empty
                            // catch moves on.
                            heldItem = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                        }
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (heldItem == null)
                    {
                        heldItem = (e.OriginalSource as Grid).DataContext as GroupListDataModel;
                    }

                }
                catch (Exception)
                {

                }

                // Nothing is shown while the right button is held, so opening a context menu on a
                // row does not repopulate it. A selected row first collapses every row in both
                // collections, so that only the hovered row ends up with buttons.
                if (Mouse.RightButton != MouseButtonState.Pressed && null != heldItem)
                {
                    if (heldItem.IsSelected)
                    {
                        HideAllSelectedHostGrid();
                    }
                    PopuplatHostGrid(heldItem);
                }
                try
                {
                    // Forces a full garbage collection on every hover; any exception from it is
                    // swallowed.
                    System.GC.Collect();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, so a hover never raises an exception into the
                // dispatcher.
                RPCSuiteLog.WriteLogFile("E @ Grid_MouseEnter: " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to collapse the host grid if mouse is away from the cursor.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Resolves the row's model the same way as Grid_MouseEnter, plus an extra attempt
                // with a direct (Grid) cast. That cast throws InvalidCastException for non-Grid
                // sources, which is logged as ML 3 before the 'as' attempt runs.
                GroupListDataModel heldItem = null;
                try
                {
                    if (sender != null)
                    {
                        KeyEventArgs baseObject = sender as KeyEventArgs;
                        if (baseObject != null)
                        {
                            heldItem = (baseObject.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        }
                        if (heldItem != null)
                        {
                            // A model that comes from a KeyEventArgs sender is unselected here, so
                            // the IsSelected == false test below collapses it.
                            heldItem.IsSelected = false;
                        }

                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ ML 1 [" + ex.ToString() + "]");
                }
                try
                {
                    if (heldItem == null)
                    {
                        heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        if (heldItem == null)
                        {
                            heldItem = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                        }
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (heldItem == null)
                    {
                        heldItem = ((Grid)e.OriginalSource).DataContext as GroupListDataModel;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ ML 3 [" + ex.ToString() + "]");
                }
                try
                {
                    if (heldItem == null)
                    {
                        heldItem = (e.OriginalSource as Grid).DataContext as GroupListDataModel;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ ML 4 [" + ex.ToString() + "]");
                }
                if (null != heldItem)
                {
                    // An unselected row collapses as soon as the pointer leaves; a selected row
                    // keeps its buttons unless the multi-selection check below applies.
                    if (heldItem.IsSelected == false)
                    {
                        CollaspeHostGrid(heldItem);
                    }
                    // Counts selected host rows across every group of Ent_ObsColGrpHostListData
                    // only; rows in the cloned collection are not counted.
                    int HeldItemSelectedNodesCount = 0;
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().Where(y => y.IsSelected).ToList().ForEach(z =>
                        {
                            HeldItemSelectedNodesCount++;
                        });
                    });

                    // Collapses even a selected row when the selection covers more than one host.
                    // Example: with hosts A and B both selected, the count is 2 > 1, so the row
                    // under the pointer collapses. With only A selected, the count is 1, and if
                    // SelectedNodes also holds one distinct MachineID, A keeps its buttons.
                    if (SelectedNodes.ToList().Select(x => x.MachineID).ToList().Distinct().ToList().Count > 1 || HeldItemSelectedNodesCount > 1)
                    {
                        CollaspeHostGrid(heldItem);
                    }
                }
                else if(heldItem == null)
                {
                    // When no model can be found, every unselected host row in
                    // Ent_ObsColGrpHostListData is collapsed instead, so leaving through an
                    // unrecognised element still clears hover buttons; selected rows keep theirs.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().Where(y => y.IsSelected == false).ToList().ForEach(z =>
                        {
                            CollaspeHostGrid(z);
                        });
                       
                    });

                }
                try
                {
                    System.GC.Collect();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ ML 4 [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Grid_MouseLeave: " + ex.ToString());
            }
        }

        /// <summary>
        /// Collapses the eight hover buttons that PopuplatHostGrid can switch on, and hands the
        /// backup button to HideBackupButtonOnMouseOver. ShowOldEndSession and ShowConnectionStatus
        /// are not touched here, so they keep whatever PopuplatHostGrid last set. A null heldItem
        /// throws, and the exception is only logged.
        /// </summary>
        private void CollaspeHostGrid(GroupListDataModel heldItem)
        {
            try
            {
                heldItem.ShowConnectButton = Visibility.Collapsed;
                heldItem.ShowFTButton = Visibility.Collapsed;
                heldItem.ShowKeyButton = Visibility.Collapsed;
                heldItem.ShowSelfKeyButton = Visibility.Collapsed;
                heldItem.ContextMenuArrowButton = Visibility.Collapsed;
                heldItem.ShowShareButton = Visibility.Collapsed;
                heldItem.ShowShareManageButton = Visibility.Collapsed;
                heldItem.ShowChatButton = Visibility.Collapsed;
                HideBackupButtonOnMouseOver(heldItem);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CollaspeHostGrid: " + ex.ToString());
            }
        }
        /// <summary>
        /// Computes nine visibility flags, all starting false, and writes every one of them at the
        /// end through BoolToVisibility. Each of the nine properties is therefore reassigned on
        /// every call that gets past the name check, and a flag left false in the chosen branch is
        /// written as false.
        /// </summary>
        private void PopuplatHostGrid(GroupListDataModel heldItem)
        {
            try
            {
                // A row without a machine name is left exactly as it is; no property changes.
                if (string.IsNullOrEmpty(heldItem.MachineName))
                    return;

                bool bIsConnectButtonVisible = false;
                bool IsOldconnect = false;
                bool IsFTVisible = false;
                bool IsContextMenuArrowButtonVisible = false;
                bool IsKeyIconVisible = false;
                bool IsSelfKeyIconVisible = false;
                bool IsShareButtonVisible = false;
                bool IsShareManagevisible = false;
                bool IsChatVisible = false;

                // Buttons are computed only when the row has no status text or shows the
                // self-computer message. Any other status text means the row displays that status
                // instead, which the else branch handles.
                if (string.IsNullOrEmpty(heldItem.ConnectionStatus) || heldItem.ConnectionStatus == "You’re on this computer!")
                {
                    string sUserPlanTye = GetUserPlanTye();

                    if (heldItem.ConnectionStatus == "Enter a valid key")
                    {
                        heldItem.ConnectionStatus = string.Empty;
                    }

                    // In this branch the backup button is shown on hover only for the two offline
                    // statuses; other statuses leave it as it was.
                    if (heldItem.MachineStatus == (int)MachineStatus.o2o_offline || heldItem.MachineStatus == (int)MachineStatus.o2m_offline)
                    {
                        ShowBackupButtonOnMouseOver(heldItem);
                    }

                    if (heldItem.SelfComputer != Visibility.Visible)
                    {
                        // An older host in o2m_offline state gets the old end-session button
                        // instead of connect and file transfer. Example: a Windows host at version
                        // 7662 fails VersionCheckForM2OInGridMouseEnter, so in o2m_offline it sets
                        // IsOldconnect. At 7663 the check passes and the connect and FT predicates
                        // decide. An older host in any other status also takes the else path.
                        if (VersionCheckForM2OInGridMouseEnter(heldItem.iHostVersion,
                                                                heldItem.MachineOS) == false
                                                                && heldItem.MachineStatus == (int)MachineStatus.o2m_offline)
                        {

                            IsOldconnect = true;
                        }
                        else
                        {
                            bIsConnectButtonVisible = IsConnectButtonVisible(
                                                                            heldItem
                                                                            );
                            IsFTVisible = IsFTButtonVisible(
                                                             heldItem
                                                              );
                        }
                        // Key and chat icons are evaluated for every non-self row, whichever way
                        // the version branch above went.
                        IsKeyIconVisible = IsPKIconVisible(
                                                            heldItem,
                                                            sUserPlanTye
                                                            );


                        IsChatVisible = IsChatButtonVisible(heldItem.MachineStatus, heldItem.MachineOS,
                                                                        heldItem.iHostVersion);
                    }
                    else
                    {
                        // The self computer can get only the self key icon here; its connect, FT,
                        // key and chat flags stay false.
                        IsSelfKeyIconVisible = IsSelfPKIconVisible(
                                                heldItem,
                                                sUserPlanTye,
                                                heldItem.group_info
                                                );
                    }

                    // The context-menu arrow is shown for every row that reaches this branch;
                    // IsContextMenuArrowVisible is not consulted.
                    IsContextMenuArrowButtonVisible = true;

                    // Share and share-manage never both turn on: when ShowShareLabel is Visible
                    // the manage button is offered, otherwise the share button.
                    if (IsShareComputerVisible(heldItem.MachineStatus, heldItem.group_info))
                    {
                        if (heldItem.ShowShareLabel == Visibility.Visible)
                        {
                            IsShareManagevisible = true;
                        }
                        else
                        {
                            IsShareButtonVisible = true;
                        }
                    }
                }
                else
                {
                    // A non-self row with status text shows that text and hides the backup button.
                    // All nine flags stay false, so every hover button is written from false
                    // below. A self row with other status text gets the same false flags without
                    // its status being shown.
                    if (!string.IsNullOrEmpty(heldItem.ConnectionStatus) && heldItem.SelfComputer != Visibility.Visible)
                    {
                        heldItem.ShowConnectionStatus = Visibility.Visible;
                        HideBackupButtonOnMouseOver(heldItem);
                    }
                }

                heldItem.ShowConnectButton = BoolToVisibility(bIsConnectButtonVisible);
                heldItem.ShowFTButton = BoolToVisibility(IsFTVisible);
                heldItem.ShowOldEndSession = BoolToVisibility(IsOldconnect);
                heldItem.ContextMenuArrowButton = BoolToVisibility(IsContextMenuArrowButtonVisible);
                heldItem.ShowKeyButton = BoolToVisibility(IsKeyIconVisible);
                heldItem.ShowSelfKeyButton = BoolToVisibility(IsSelfKeyIconVisible);
                heldItem.ShowShareButton = BoolToVisibility(IsShareButtonVisible);
                heldItem.ShowShareManageButton = BoolToVisibility(IsShareManagevisible);
                heldItem.ShowChatButton = BoolToVisibility(IsChatVisible);

                // On the enterprise plan, a visible enable-backup button gets a right margin of
                // 135; other plans leave the margin unchanged.
                if (heldItem.ShowEnableBackupButton == Visibility.Visible)
                {
                    if (GetUserPlanTye() == "enterprise")
                    {
                        heldItem.EnableBackupButtonMargin = new Thickness(0, 0, 135, 0); ;
                    }
                }

                try
                {
                    System.GC.Collect();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ PopuplatHostGrid: " + ex.ToString());
            }
        }
        /// <summary>
        /// To determine if the host is already present in the selected node
        /// </summary>
        /// <param name="SelectedItem"></param>
        /// <returns></returns>
        private bool SelectedNodesIsPresent(GroupListDataModel SelectedItem)
        {
            // A node counts as present only when both MachineID and CurrentGroupName match, so the
            // same machine listed in two groups is tracked once per group. Any exception, such as
            // from a null SelectedItem when the list is not empty, results in false.
            try
            {
                List<GroupListDataModel> currentNodes = SelectedNodes.ToList();
                List<GroupListDataModel> claimedNodes = new List<GroupListDataModel>();
                claimedNodes = currentNodes.Where(x => x.MachineID == SelectedItem.MachineID && x.CurrentGroupName == SelectedItem.CurrentGroupName).ToList();
                if (claimedNodes.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// This function is used to collapse all the host grids
        /// </summary>
        private void HideAllSelectedHostGrid()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("@@@ Start HideAllSelectedHostGrid");
                // Walks both the live list and the cloned copy, so rows in either collection lose
                // their hover buttons; ToList takes a snapshot of each Children collection before
                // iterating it.
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                {
                    x.Children.ToList().ForEach(y =>
                    {
                        CollaspeHostGrid(y);
                    });
                });
                ClonedObsColGrpHostListData.ForEach(x =>
                {
                    x.Children.ToList().ForEach(y =>
                    {
                        CollaspeHostGrid(y);
                    });
                });
                RPCSuiteLog.WriteLogFile("@@@ End HideAllSelectedHostGrid");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ HideAllSelectedHostGrid: " + ex.ToString());
            }
        }

        /// <summary>
        /// This function is used to unselect all the groups and hosts
        /// </summary>
        private void UnSelectAllHostGridItems()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("Started UnSelectAllHostGridItems");
                // Clears IsSelected on every group header and on every selected child, in the live
                // collection and in the cloned one; the a.IsSelected filter only limits which
                // children are written.
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                {
                    x.IsSelected = false;
                    x.Children.ToList().Where(a => a.IsSelected).ToList().ForEach(y =>
                    {
                        y.IsSelected = false;
                    });
                });


                ClonedObsColGrpHostListData.ForEach(x =>
                {
                    x.IsSelected = false;
                    x.Children.ToList().Where(a => a.IsSelected).ToList().ForEach(y =>
                    {
                        y.IsSelected = false;
                    });
                });
                RPCSuiteLog.WriteLogFile("End UnSelectAllHostGridItems");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UnSelectAllHostGridItems: " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns true only for Windows at 7663 or above, Mac at 7710 or above, and Linux at 460
        /// or above; any other OS value gives false whatever its version. Example: (7700, mac)
        /// gives false and (7710, mac) gives true.
        /// </summary>
        private bool VersionCheckForM2OInGridMouseEnter(int HostVersion, int HostMachineOS)
        {
            return ((HostMachineOS == (int)OS.win && HostVersion >= 7663) ||
                (HostMachineOS == (int)OS.mac && HostVersion >= 7710) ||
                (HostMachineOS == (int)OS.lin && HostVersion >= 460));
        }
        /// <summary>
        /// decides whether the connect button is visible or not
        /// </summary>
        /// <param name="heldItem"></param>
        /// <returns></returns>
        private bool IsConnectButtonVisible(GroupListDataModel heldItem)
        {
            // A HostOSDetail containing "-cb" hides the connect button before any other test. A
            // null HostOSDetail throws here with no local catch, so the exception reaches the
            // caller's handler.
            if (heldItem.HostOSDetail.Contains("-cb"))
            {
                return false;
            }
            // The concurrent-session setting is read per stored username, so each account has its
            // own value.
            string ConcurrentRemoteSessions = ini.Read("concurrent_remote_sessions", ini.Read("Username", "DesktopIconClick"));
            // No connect button while the host is m2o_online, or while the row's own checks report
            // an existing regular or performance connection.
            if (heldItem.MachineStatus == (int)MachineStatus.m2o_online || heldItem.CheckRegularConnectedORNotExists() || heldItem.CheckPerfConnectedORNotExists())
            {
                return false;
            }
            else if (ConcurrentRemoteSessions == "0" && heldItem.MachineStatus == (int)MachineStatus.o2m_offline)
            {
                RPCSuiteLog.WriteLogFile("Concurrent Sessions are disabled, so not showing connect buttons");
                return false;
            }
            // Every other case shows the button, including an empty concurrent setting, or "0"
            // with any status other than o2m_offline.
            return true;
        }
        /// <summary>
        /// this function is used to check whether the host
        /// has file transfer feature or not
        /// </summary>
        /// <param name="heldItem"></param>
        /// <returns></returns>
        private bool IsFTButtonVisible(GroupListDataModel heldItem)
        {
            try
            {
                // Only the two offline statuses with no performance file-transfer session qualify;
                // the rest of the decision, the account setting plus OS and version, is left to
                // IsFTEnabledForHost.
                if ((heldItem.MachineStatus == (int)MachineStatus.o2o_offline || heldItem.MachineStatus == (int)MachineStatus.o2m_offline) && (!heldItem.CheckPerfFTConnectedORNotExists()))
                {
                    return IsFTEnabledForHost(heldItem);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsFTButtonVisible [" + ex.ToString() + "]");
            }
            return false;
        }
        /// <summary>
        /// Also called by IsShortCutVisible. It opens RPCSettings.ini itself instead of using the
        /// ini field, reads FTAllowed for the stored username, and treats "1" or a missing value as
        /// allowed; any other value returns false.
        /// </summary>
        public bool IsFTEnabledForHost(GroupListDataModel heldItem)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string username = ini.Read("Username", "DesktopIconClick");
                string sFTAllowed = string.Empty;
                sFTAllowed = ini.Read("FTAllowed", username);

                if (sFTAllowed == "1" || string.IsNullOrEmpty(sFTAllowed))
                {
                    // Every OS other than Linux passes once FTAllowed allows it. A Linux host
                    // needs version 460 or above and no "-cli" in HostOSDetail. Example: Linux at
                    // 460 with a detail lacking "-cli" gives true; the same host at 459 gives
                    // false.
                    if ((heldItem.MachineOS == (int)OS.lin && ((!heldItem.HostOSDetail.Contains("-cli") && heldItem.iHostVersion >= 460)
                                        || (heldItem.MachineOS == (int)OS.pi && heldItem.iHostVersion >= 106))) || (heldItem.MachineOS != (int)OS.lin))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsFTEnabledForHost [" + ex.ToString() + "]");
            }
            return false;
        }


        /// <summary>
        /// Chat is offered only for offline statuses on Windows 7669+, Mac 7720+ or Linux 4123+,
        /// and only when video_chat_presession for the stored username is missing or "1". The
        /// parameter named MachineStatus hides the enum of the same name inside this method, so the
        /// comparisons use the HostMachineStatus alias.
        /// </summary>
        private bool IsChatButtonVisible(int MachineStatus, int MachineOS,
                                           int iHostVersion)
        {
            if ((MachineStatus == (int)HostMachineStatus.o2o_offline) ||
                (MachineStatus == (int)HostMachineStatus.o2m_offline))
            {
                if ((MachineOS == (int)OS.win && iHostVersion >= 7669) ||
                    (MachineOS == (int)OS.mac && iHostVersion >= 7720)
                     || (MachineOS == (int)OS.lin && iHostVersion >= 4123))
                {
                    string video_chat_presession = string.Empty;
                    video_chat_presession = ini.Read
                        ("video_chat_presession",
                        ini.Read("Username", "DesktopIconClick"));
                    if (string.IsNullOrEmpty(video_chat_presession) || video_chat_presession == "1")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The remote key icon needs an offline status, AllowPasswordChange exactly "1", and the
        /// plan type "enterprise"; all three must hold.
        /// </summary>
        private bool IsPKIconVisible(GroupListDataModel heldItem, string UserPlanType)
        {
            if ((heldItem.MachineStatus == (int)MachineStatus.o2o_offline) ||
                (heldItem.MachineStatus == (int)MachineStatus.o2m_offline))
            {
                if (heldItem.AllowPasswordChange == "1" && UserPlanType == "enterprise")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes true as IsSelfComputer, so the personal-key rule reduces to "not in session and
        /// group_info not "-2"". The same password-change and enterprise checks as IsPKIconVisible
        /// then apply.
        /// </summary>
        private bool IsSelfPKIconVisible(GroupListDataModel heldItem, string UserPlanType, string group_info)
        {
            if (IsPersonalKeyVisibile(true, heldItem.MachineStatus, group_info) == true)
            {
                if (heldItem.AllowPasswordChange == "1" && UserPlanType == "enterprise")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Determines whether the context button is visible or not
        /// </summary>
        /// <param name="HostItem"></param>
        /// <param name="UserPlanTye"></param>
        /// <returns></returns>
        private bool IsContextMenuArrowVisible(GroupListDataModel HostItem, string UserPlanTye)
        {
            try
            {
                bool IsSelfComputer = IsSelfComputerVisible(HostItem.SelfComputer);
                int MachineStatus = HostItem.MachineStatus;
                int MachineOS = HostItem.MachineOS;
                int HostVersion = HostItem.iHostVersion;
                string MachineName = HostItem.MachineName;
                string MachineID = HostItem.MachineID;
                string group_info = HostItem.group_info;
                int OSVersion = 0;
                if (MachineOS == (int)OS.win)
                {
                    try
                    {
                        // For Windows, the OS version is HostOSDetail with its dots removed,
                        // parsed as an integer: "6.1" becomes 61 and "10.0" becomes 100. A detail
                        // that does not parse leaves 0, which fails the >= 61 tests in the reboot
                        // checks; other OSes always pass 0.
                        OSVersion = System.Convert.ToInt32((HostItem.HostOSDetail.Replace(".", "")));
                    }
                    catch (Exception)
                    {

                    }
                }
                string HostOSDetails = HostItem.HostOSDetail;
                // The arrow is needed when at least one menu entry would show. || stops at the
                // first true predicate, so later checks and their ini reads are skipped.
                return (
                    IsPersonalKeyVisibile(IsSelfComputer, HostItem.MachineStatus, group_info) ||
                    IsRenameVisibile(IsSelfComputer, MachineStatus, MachineOS, group_info) ||
                    IsRemoveVisibile(IsSelfComputer, MachineStatus, MachineOS, group_info) ||
                    IsRebootVisibile(IsSelfComputer, MachineStatus, MachineOS, HostVersion, OSVersion, HostOSDetails) ||
                    IsSafeRebootVisibile(IsSelfComputer, MachineStatus, MachineOS, HostVersion, OSVersion) ||
                    IsMoveVisibile(UserPlanTye, group_info) ||
                    IsClearCredVisibile(IsSelfComputer, MachineName, MachineID) ||
                    IsDisableNowVisibile(IsSelfComputer, MachineStatus));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsContextMenuArrowVisible: " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Determines whether the self machine is true or false
        /// </summary>
        private bool IsSelfComputerVisible(Visibility SelfComputer)
        {
            // Only Visibility.Visible counts as the self computer; Hidden and Collapsed both give
            // false.
            if (SelfComputer == Visibility.Visible)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// provide visibilty for personal key menu
        /// </summary>
        /// <param name="IsSelfComputer"></param>
        /// <returns></returns>
        private bool IsPersonalKeyVisibile(bool IsSelfComputer, int MachineStatus, string group_info)
        {
            try
            {
                // The personal-key entry is only for the self computer while it is not in a
                // session and its group_info is not "-2"; remote hosts always get false.
                if (IsSelfComputer == true)
                {
                    if (!IsSelfComputerInsession(MachineStatus) && group_info != "-2")
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsPersonalKeyVisibile: " + ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// True only for the self computer when its status is anything but m2o_online; remote hosts
        /// always get false. The parameter hides the MachineStatus enum here too, hence the alias.
        /// </summary>
        private bool IsDisableNowVisibile(bool IsSelfComputer, int MachineStatus)
        {
            try
            {
                if (IsSelfComputer == true)
                {
                    if (MachineStatus != (int)HostMachineStatus.m2o_online)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsDisableNowVisibile: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sets the header by role. Super admins see edit when AllowPasswordChange is "1" and
        /// set-key otherwise, plain users see change-key, and any other role keeps the caller's
        /// ItemHeader. The super-admin headers carry a leading space that counts toward the limit.
        /// Headers over 29 characters are cut to their first 29 plus "...", and the full text moves
        /// to ItemToolTip; for example, a 40-character header becomes 32 characters. Shorter
        /// headers leave ItemToolTip untouched.
        /// </summary>
        void GetPersonalKeyHeader(string AllowPasswordChange, ref string ItemHeader, ref string ItemToolTip)
        {
            if (App.IsSuperAdmin == true)
            {
                if (AllowPasswordChange == "1")
                {
                    ItemHeader = " " + Properties.strings.String_EditKey;
                }
                else
                {
                    ItemHeader = " " + Properties.strings.String_SetPersonalKey;
                }
            }
            else if (App.IsUser == true)
            {
                ItemHeader = Properties.strings.String_ChangePK;
            }

            if (ItemHeader.Length > 29)
            {
                ItemToolTip = ItemHeader;
                ItemHeader = ItemHeader.Substring(0, 29) + "...";
            }
        }
        /// <summary>
        /// decides whether the rename button has to shown or not
        /// </summary>
        /// <param name="IsSelfComputer"></param>
        /// <param name="MachineStatus"></param>
        /// <param name="MachineOS"></param>
        /// <returns></returns>
        private bool IsRenameVisibile(bool IsSelfComputer, int MachineStatus, int MachineOS, string group_info)
        {
            try
            {
                // Sub-users never see rename. For others, the host must be o2o_offline with
                // group_info other than "-2", and the self computer must also not be in a session.
                if (!App.IsSubUser)
                {
                    if (IsSelfComputer == false || IsSelfComputerInsession(MachineStatus) == false)
                    {
                        if (MachineStatus == (int)HostMachineStatus.o2o_offline && group_info != "-2")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsRenameVisibile: " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// decides whether to show remove button or not
        /// </summary>
        /// <param name="IsSelfComputer"></param>
        /// <param name="MachineStatus"></param>
        /// <param name="MachineOS"></param>
        /// <returns></returns>
        private bool IsRemoveVisibile(bool IsSelfComputer, int MachineStatus, int MachineOS, string group_info)
        {
            try
            {
                // Remove is gated by account permission from IsRemoveSupportforthisaccount rather
                // than by status. A remote host passes whenever group_info is not "-2", while the
                // self computer must also not be in a session.
                if (IsRemoveSupportforthisaccount())
                {
                    if (IsSelfComputer == false || IsSelfComputerInsession(MachineStatus) == false)
                    {
                        if (group_info != "-2")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsRemoveVisibile: " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Super admins and users may always remove. Sub-admins need delete_computer for the stored
        /// username to read "true" in any letter case. An account with none of the three flags set
        /// gets false.
        /// </summary>
        private bool IsRemoveSupportforthisaccount()
        {
            if (App.IsSuperAdmin == true || App.IsUser == true)
            {
                return true;
            }
            else if (App.IsSubAdmin == true)
            {
                string username = ini.Read("Username", "DesktopIconClick");
                if (ini.Read("delete_computer", username).ToLower() == "true")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// decides whether to show reboot button or not
        /// </summary>
        /// <param name="IsSelfComputer"></param>
        /// <param name="MachineStatus"></param>
        /// <param name="MachineOS"></param>
        /// <returns></returns>
        private bool IsRebootVisibile(bool IsSelfComputer, int MachineStatus,
                                      int MachineOS, int HostVersion,
                                      int HostOSVersion, string HostOSDetails)
        {
            try
            {
                // Reboot needs three things in order: a remote host in o2o_offline state, an OS
                // and version gate, and a RemoteReboot setting for the stored username that is
                // missing or "1".
                if ((IsSelfComputer == false) && (MachineStatus == (int)HostMachineStatus.o2o_offline))
                {
                    // Version gates: Mac above 769; Windows above 7614 with an OS version of 61 or
                    // more; Linux at 4102 or above whose HostOSDetail contains neither "cli" nor
                    // "pi". Example: a Windows host at 7615 with detail "6.1" (61) passes, the
                    // same host with "6.0" (60) does not, and host version 7614 fails because the
                    // test is strictly greater.
                    if ((MachineOS == (int)OS.mac && HostVersion > 769) ||
                        (MachineOS == (int)OS.win && HostVersion > 7614 && HostOSVersion >= 61)
                        || (MachineOS == (int)OS.lin && HostVersion >= 4102 && !HostOSDetails.Contains("cli")
                                && !HostOSDetails.Contains("pi")))
                    {
                        string backup = string.Empty;
                        backup = ini.Read("RemoteReboot",
                             ini.Read("Username", "DesktopIconClick"));
                        if (string.IsNullOrEmpty(backup) || backup == "1")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsRebootVisibile: " + ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// decides whether to show safereboot button or not
        /// </summary>
        /// <param name="IsSelfComputer"></param>
        /// <param name="MachineStatus"></param>
        /// <param name="MachineOS"></param>
        /// <returns></returns>
        private bool IsSafeRebootVisibile(bool IsSelfComputer, int MachineStatus,
                                      int MachineOS, int HostVersion,
                                      int HostOSVersion)
        {
            try
            {
                if ((IsSelfComputer == false) && (MachineStatus == (int)HostMachineStatus.o2o_offline))
                {
                    // This is the reboot rule narrowed to Windows: host version above 7614 and OS
                    // version 61 or more, with the same RemoteReboot setting. Mac and Linux hosts
                    // never get safe reboot.
                    if (HostOSVersion >= 61 && (MachineOS == (int)OS.win && HostVersion > 7614))
                    {
                        string backup = string.Empty;
                        backup = ini.Read("RemoteReboot",
                        ini.Read("Username", "DesktopIconClick"));
                        if (string.IsNullOrEmpty(backup) || backup == "1")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsSafeRebootVisibile: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Checks whether the shortcut belongs to the logged in account
        /// </summary>
        /// <param name="ini"></param>
        /// <param name="ExistedshortCutLinkFilePath"></param>
        /// <returns></returns>
        private bool IsItlinkBelongsToLoggedinAccount(IniFile ini, string ExistedshortCutLinkFilePath)
        {
            bool bReturn = false;
            try
            {
                string shortcutInfo = string.Empty;
                GetShortcutInfo(ExistedshortCutLinkFilePath, out shortcutInfo, string.Empty);
                if (!string.IsNullOrEmpty(shortcutInfo))
                {
                    // The shortcut info is '|'-separated, and its third field is compared with the
                    // value read for the stored username under "AT". Empty info gives false, and
                    // info with fewer than three fields throws IndexOutOfRangeException, which is
                    // caught as false.
                    string[] shortcutarr = shortcutInfo.Split('|');
                    string acid = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                    if (shortcutarr[2] == acid)
                    {
                        bReturn = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return bReturn;
        }
        /// <summary>
        /// Checks whether the shortcut is already exists in the destination
        /// and if it exists, we are checking whether the shortcut is pointing to the
        /// correct computer or not
        /// If the shortcut belongs to the another machine, then we are not showing the 
        /// available word
        /// </summary>
        /// <param name="Macid"></param>
        /// <param name="LinkType"></param>
        /// <param name="bExisted"></param>
        /// <param name="bExistedButNotSameAccount"></param>
        /// <param name="Shortcutname"></param>
        private void CheckAnylnkFileExistedWithSameMacid(string Macid, string LinkType,
            out bool bExisted, out bool bExistedButNotSameAccount, out string Shortcutname)
        {
            bExisted = false;
            bExistedButNotSameAccount = false;
            Shortcutname = string.Empty;
            try
            {
                // Lists *.lnk files in the DesktopDirectory folder, but builds each path from the
                // Desktop special folder plus eachFile. GetShortcutInfo receives LinkType as its
                // third argument.
                var shortCutsDestinationPath = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                DirectoryInfo LstShortcutDir = new DirectoryInfo(shortCutsDestinationPath);
                foreach (FileInfo eachFile in LstShortcutDir.GetFiles("*.lnk"))
                {
                    string shortcutFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" + eachFile;

                    string shortcutInfo = string.Empty;
                    GetShortcutInfo(shortcutFilePath, out shortcutInfo, LinkType);
                    if (!string.IsNullOrEmpty(shortcutInfo))
                    {
                        // Two layouts are accepted. With five fields: [0] machine id, [2] account
                        // value, [3] link type, [4] shortcut name. With six fields, the link type
                        // moves to [4] and the name to [5]. Any other count is logged and the file
                        // is skipped.
                        string[] shortcutarr = shortcutInfo.Split('|');
                        if (shortcutarr.Count() == 5)
                        {
                            // Shortcutname is assigned before the match test, so when no file
                            // matches it holds the name from the last five- or six-field file
                            // scanned.
                            Shortcutname = shortcutarr[4].ToString();
                            string acid = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                            // The first file with the same machine id and link type ends the scan:
                            // bExisted when its account field equals the current one,
                            // bExistedButNotSameAccount otherwise. At most one of the two becomes
                            // true.
                            if (shortcutarr[0] == Macid && shortcutarr[2] == acid && shortcutarr[3] == LinkType)
                            {
                                bExisted = true;
                                break;
                            }
                            else if (shortcutarr[0] == Macid && shortcutarr[2] != acid && shortcutarr[3] == LinkType)
                            {
                                //This is for if we are switching the account, it should create one more shortcut
                                //So for a same computer there can be another shortcut
                                bExistedButNotSameAccount = true;
                                break;
                            }
                        }
                        else
                        {
                            //For version 7618
                            if (shortcutarr.Count() == 6)
                            {
                                Shortcutname = shortcutarr[5].ToString();
                                string acid = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                                if (shortcutarr[0] == Macid && shortcutarr[2] == acid && shortcutarr[4] == LinkType)
                                {
                                    bExisted = true;
                                    break;
                                }
                                else if (shortcutarr[0] == Macid && shortcutarr[2] != acid && shortcutarr[4] == LinkType)
                                {
                                    //This is for if we are switching the account, it should create one more shortcut
                                    //So for a same computer there can be another shortcut
                                    bExistedButNotSameAccount = true;
                                    break;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Not a valid shortcut info count [" + Enumerable.Count(shortcutarr) + "]");
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CheckAnylnkFileExistedWithSameMacid [" + ex.ToString() + "]");
            }
        }

        private void IsShortCutVisible(GroupListDataModel ContextMenuClickedItem,
            bool bIsSelfMachine, int iMachineStatus,
            out bool bIsShortcutCreateVisible,
            out bool bIsShortcutDeleteVisible,
            out bool bIsShortcutFTCreateVisible,
            out bool bIsShortcutFTDeleteVisible)
        {
            // Both feature flags start true, so a remote host gets remote-access and file-transfer
            // shortcut entries unless a check below turns them off.
            bool IsFTEnabled = true;

            bool IsbackupbuttonEnabled = true;

            // All four outputs default to false, and for the self machine they all stay false.
            bIsShortcutCreateVisible = false;
            bIsShortcutDeleteVisible = false;
            bIsShortcutFTCreateVisible = false;
            bIsShortcutFTDeleteVisible = false;

            if (bIsSelfMachine == false)
            {
                // Only sub-users and sub-admins are limited by IsFTEnabledForHost; other roles
                // keep file-transfer shortcuts regardless of FTAllowed, OS or version.
                if (App.IsSubUser || App.IsSubAdmin)
                {
                    IsFTEnabled = IsFTEnabledForHost(ContextMenuClickedItem);
                }

                // A "-cb" host loses the remote-access shortcut pair; the same marker hides its
                // connect button in IsConnectButtonVisible.
                if (ContextMenuClickedItem.HostOSDetail.Contains("-cb"))
                {
                    IsbackupbuttonEnabled = false;
                }

                bool bFTShortCutExisting = false;
                bool bShortCutExisting = false;
                bool bonSameAccountID = false;
                bool bFTonSameAccountID = false;

                string startupPath = Environment.GetFolderPath(
                                       Environment.SpecialFolder.Desktop);

                if (IsbackupbuttonEnabled)
                {
                    // For each enabled type, exactly one of create or delete is offered: delete
                    // when ChecklnkFileExisted reports a shortcut on the same account, create
                    // otherwise.
                    ChecklnkFileExisted(ContextMenuClickedItem.MachineID, "RA", out bonSameAccountID, out bShortCutExisting);
                    if (bonSameAccountID)
                    {
                        bIsShortcutDeleteVisible = true;
                    }
                    else
                    {
                        bIsShortcutCreateVisible = true;
                    }
                }

                if (IsFTEnabled)
                {
                    ChecklnkFileExisted(ContextMenuClickedItem.MachineID, "FT",
                                           out bFTonSameAccountID, out bFTShortCutExisting);

                    if (bFTonSameAccountID)
                    {
                        bIsShortcutFTDeleteVisible = true;
                    }
                    else
                    {
                        bIsShortcutFTCreateVisible = true;
                    }
                }
            }
        }
    }
}
