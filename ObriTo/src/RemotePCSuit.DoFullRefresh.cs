/*
 * Refreshes the remote-computer list from a JSON payload and brings the rest of the window into
 * line with it. It also provides gzip helpers for byte arrays and Base64 text. DoFullRefresh hands
 * the JSON to m_rpcViewer.AutoRefreshjson, which fills the online, in-session, offline and
 * complete host lists plus a change dictionary by reference. The method then updates the tray
 * icon, rebuilds the grouped tree held in ClonedObsColGrpHostListData, toggles the no-host setup
 * panels, queues change notifications and sets the upgrade menu. Group expansion and selection are
 * captured before the tree is rebuilt and reapplied after QueryGroupsAndMachinces runs, so that
 * order matters. App.isRefreshActive is raised while the work runs and cleared afterwards, and
 * panel visibility changes go through the application dispatcher.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ObriTo.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;


namespace ObriTo
{
    public partial class RemotePCSuit : INotifyPropertyChanged
    {
        #region Function

                     
        /// <summary>
        /// Runs one full refresh cycle. While App.HasPasswordChanged is false it parses the JSON
        /// into the host lists and redraws the tree; otherwise it only calls
        /// GeneralRefreshForXaml(false). The steps after that branch run in both cases: the
        /// fresh-login expansion, QueryGroupsAndMachinces, restoring expanded groups and the
        /// context-menu check. Any exception that gets past the inner handlers is logged by the
        /// outermost catch and not rethrown, so callers get no exception back.
        /// </summary>
        public void DoFullRefresh(string json)
        {
            try
            {
                HandleRequestToBringIntoView = true;
                // Marks a refresh as in progress. It is cleared at the connection-failure return
                // and again once the tree has been restored.
                App.isRefreshActive = true;

                // These snapshots hold the groups that were expanded in the
                // Ent_ObsColGrpHostListData and ClonedObsColGrpHostListData trees before the
                // rebuild, and are used at the end to re-expand groups with the same names. They
                // stay empty when there are no hosts or the password has changed, so nothing is
                // re-expanded in those cases.
                List<GroupListDataModel> RAEmptySelectedList = new List<GroupListDataModel>();
                List<GroupListDataModel> RASingleSelectedList = new List<GroupListDataModel>();
                // Cleared when a change entry has equal key and value, which suppresses every
                // queued notification for this refresh.
                Boolean bNotification = true;
                if (App.HasPasswordChanged == false)
                {

                    // Queued asynchronously at DataBind priority, so the wait cursor is requested
                    // without blocking this call; the finally block below queues the reset at the
                    // same priority.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                    {
                        Cursor = System.Windows.Input.Cursors.Wait;
                    });

                    try
                    {
                        // Filled by AutoRefreshjson. Each key is shown as a computer name in a
                        // notification and its value is appended after Strings_Is as the new
                        // state.
                        Dictionary<string, string> dictChange = new Dictionary<string, string>();
                        if (m_rpcViewer != null)
                        {
                            try
                            {

                                bool IsForSelfCall = false;

                                List<GroupListDataModel> CompleteHostListRefresh = new List<GroupListDataModel>();

                                // Parses the payload and writes the refreshed lists, the change
                                // dictionary and the local machine's online and in-session flags
                                // back through the ref parameters. If it throws, the catch below
                                // treats the server as unreachable and leaves the method.
                                m_rpcViewer.AutoRefreshjson(json, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostListRefresh, ref IsForSelfCall, ref dictChange, ref bSelfCompterOnline, ref bSelfComputerInsession);

                                // Replaces the list reference with the freshly parsed list instead
                                // of merging into the old one.
                                CompleteHostList = CompleteHostListRefresh;


                                RPCSuiteLog.WriteLogFile("Do auto refresh complete - DofullRefresh.");

                                // Tray and sticky-note handling runs only when the local machine
                                // reports online.
                                if (bSelfCompterOnline)
                                {
                                    try
                                    {
                                        if (notifyIcon != null)
                                        {
                                            // ServiceType "2" or "3" together with ServiceStarted
                                            // "1" sets icon state 1, and any other combination
                                            // sets state 0. In every branch the icon is then
                                            // hidden when MinimizeTray is "1" and shown otherwise,
                                            // but only while ShowHidechkBox is enabled.
                                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            {
                                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                {
                                                    // If updating the icon throws, the catch recreates
                                                    // it with LaunchNotifyIconForTray and repeats the
                                                    // same update and visibility step once.
                                                    try
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(1);
                                                        // ShowHidechkBox is a UI element, so its IsEnabled
                                                        // check and the show or hide call are run through
                                                        // the application dispatcher.
                                                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            if (ShowHidechkBox.IsEnabled)
                                                            {
                                                                if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                                {
                                                                    notifyIcon.HideNotifyIcon();
                                                                }
                                                                else
                                                                {
                                                                    notifyIcon.ShowNotifyIcon();
                                                                }
                                                            }
                                                        }));
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // Here the icon is relaunched on the calling thread,
                                                        // while the two catches below relaunch it inside the
                                                        // dispatcher call.
                                                        LaunchNotifyIconForTray(this);
                                                        notifyIcon.UpdateNotifyIcon(1);
                                                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            if (ShowHidechkBox.IsEnabled)
                                                            {
                                                                if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                                {
                                                                    notifyIcon.HideNotifyIcon();
                                                                }
                                                                else
                                                                {
                                                                    notifyIcon.ShowNotifyIcon();
                                                                }
                                                            }
                                                        }));
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            if (ShowHidechkBox.IsEnabled)
                                                            {
                                                                if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                                {
                                                                    notifyIcon.HideNotifyIcon();
                                                                }
                                                                else
                                                                {
                                                                    notifyIcon.ShowNotifyIcon();
                                                                }
                                                            }
                                                        }));
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Logs the failure, then rebuilds the icon and
                                                        // reapplies state 0 and the visibility choice on the
                                                        // UI thread.
                                                        RPCSuiteLog.WriteLogFile("Exception @ DoAutoRefresh, Manupulating tray operation [" + ex.ToString() + "]");

                                                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                        {

                                                            LaunchNotifyIconForTray(this);
                                                            notifyIcon.UpdateNotifyIcon(0);
                                                            
                                                            if (ShowHidechkBox.IsEnabled)
                                                            {
                                                                if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                                {
                                                                    notifyIcon.HideNotifyIcon();
                                                                }
                                                                else
                                                                {
                                                                    notifyIcon.ShowNotifyIcon();
                                                                }
                                                            }
                                                        }));


                                                    }
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // A ServiceType other than "2" or "3" shows icon
                                                    // state 0 whatever ServiceStarted holds.
                                                    notifyIcon.UpdateNotifyIcon(0);
                                                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        if (ShowHidechkBox.IsEnabled)
                                                        {
                                                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                            {
                                                                notifyIcon.HideNotifyIcon();
                                                            }
                                                            else
                                                            {
                                                                notifyIcon.ShowNotifyIcon();
                                                            }
                                                        }
                                                    }));
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Exception @ DoAutoRefresh, Manupulating tray operation [" + ex.ToString() + "]");
                                                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                                    {

                                                        LaunchNotifyIconForTray(this);
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                       
                                                        if (ShowHidechkBox.IsEnabled)
                                                        {
                                                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                            {
                                                                notifyIcon.HideNotifyIcon();
                                                            }
                                                            else
                                                            {
                                                                notifyIcon.ShowNotifyIcon();
                                                            }
                                                        }
                                                    }));


                                                }
                                            }
                                        }

                                        if (stickyNote != null)
                                        {
                                            // Ends any sticky-note edit in progress whenever the
                                            // local machine is online, after the tray update.
                                            stickyNote.StopEditing();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception in - DoAutoRefresh  [" + ex.ToString() + "]");
                                    }
                                }

                            }
                            catch (Exception e)
                            {

                                // On a connection failure the close timer is created on first use
                                // and reused on later failures, then started with a 7000 ms
                                // interval to raise Timer_TickViewerClose.
                                if (timerViewerClose == null)
                                {
                                    timerViewerClose = new System.Windows.Threading.DispatcherTimer();
                                }

                                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                                timerViewerClose.IsEnabled = true;
                                timerViewerClose.Tick += Timer_TickViewerClose;
                                RPCSuiteLog.WriteLogFile("Error in Refresh: " + e.Message.ToString());
                                // The message runs on its own STA thread, the apartment WPF
                                // requires for any window created on it, so this refresh does not
                                // wait for it.
                                Thread tNwErrorCheck = new Thread(() => DisplayErrorMessageThread("Unable to connect to RemotePC server. Try again."));
                                tNwErrorCheck.SetApartmentState(ApartmentState.STA);
                                tNwErrorCheck.Start();
                                // Returns before the tree, notification, menu and expansion work.
                                // The enclosing finally block still restores the cursor.
                                App.isRefreshActive = false;
                                return;
                            }
                        }

                        // Adjusts the parsed host rows for a free user. Rows with the
                        // computer-dropdown arrow icon and MachineStatus 1 are labelled Online,
                        // and the row for the local machine has its state hidden.
                        if (App.IsUser)
                        {
                        if (IsFreeUser())
                        {
                            CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                            {
                                if (x.MachineStatus == 1)
                                {
                                    x.DisplayState = "Online";
                                }
                            });

                            CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                            {
                                if (x.ConnectionStatus == "You’re on this computer!")
                                {
                                    x.ShowState = Visibility.Collapsed;
                                }
                            });
                        }

                            
                        }

                        // All no-host placeholders are collapsed first; the RemotePC branch below
                        // may show the setup panels again.
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            EmptyList.Visibility = Visibility.Collapsed;
                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;


                        }));
                       
                        // With hosts present, the tree is rebuilt while keeping the selection. For
                        // example, if machines A and B were selected under the index -2 group,
                        // both are reselected after MapComputersToGroups. If only A was selected,
                        // A is also passed to PopuplatHostGrid.
                        if (CompleteHostList.Count > 0)
                        {
                            // Taken before ClonedObsColGrpHostListData is replaced, so these lists
                            // hold the previous tree's expanded groups.
                            RAEmptySelectedList = Ent_ObsColGrpHostListData.ToList().Where(x => x.IsExpanded == true).ToList();
                            RASingleSelectedList = ClonedObsColGrpHostListData.ToList().Where(x => x.IsExpanded == true).ToList();
                            if (App.IsUser)
                            {
                                // Users start from an empty selection; for other roles the earlier
                                // SelectedNodes are kept and only new ones are added.
                                SelectedNodes.Clear();
                            }
                            
                            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                            {
                                x.Children.ToList().Where(y => y.IsSelected == true).ToList().ForEach(z =>
                                {
                                    // Checks by MachineID, so a machine selected in two groups is
                                    // added only once.
                                    if (!SelectedNodes.ToList().Select(a => a.MachineID).ToList().Contains(z.MachineID))
                                    {
                                        SelectedNodes.Add(z);
                                    }
                                });
                            });
                            // If more than one group has index -2, only the last group's selected
                            // children are kept, because each pass replaces RASelectedList.
                            List<GroupListDataModel> RASelectedList = new List<GroupListDataModel>();
                            Ent_ObsColGrpHostListData.Where(x => x.index == -2).ToList().ForEach(y =>
                            {
                                RASelectedList = y.Children.ToList().Where(z => z.IsSelected == true).ToList();
                            });
                            // Only the IDs are kept, because the rebuild below creates new nodes
                            // that do not carry the old IsSelected flags.
                            List<String> RASelectedMacId = RASelectedList.Select(x => x.MachineID).ToList();
                            // Rebuilds the grouped tree from lstGroupNameID.
                            ClonedObsColGrpHostListData = MapComputersToGroups(this.lstGroupNameID);

                            ClonedObsColGrpHostListData.Where(x => x.index == -2).ToList().ForEach(y =>
                            {
                                y.Children.ToList().ForEach(z =>
                                {
                                    if (RASelectedMacId.Contains(z.MachineID))
                                    {
                                        z.IsSelected = true;
                                        // The detail grid is filled only when exactly one machine
                                        // was selected. With two or more, the machines are
                                        // reselected but no grid is populated.
                                        if (RASelectedMacId.Count == 1)
                                        {
                                            PopuplatHostGrid(z);
                                        }
                                    }
                                });
                            });
                        }
                        
                        else if (this.lstGroupNameID.Count > 0)
                        {

                            // With no hosts but some groups, the tree is rebuilt from the groups
                            // alone.
                            ClonedObsColGrpHostListData = MapComputersToGroups(this.lstGroupNameID);
                            if (App.ProductName == "RemotePC")
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                {
                                    
                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;

                                    
                                }));
                            }    

                        }
                        else
                        {
                            // With no hosts and no groups, the tree is left empty.
                            ClonedObsColGrpHostListData.Clear();
                        }

                        // Applies the setup-panel rules for the RemotePC product. With hosts or
                        // groups, both panels stay hidden. With neither, they are shown when
                        // AccountStatus is anything but "S", FTD is not "0", the caller is a user
                        // or super admin, and the service is not both type "2" or "3" and started.
                        // When the service is such a type and started, the panels stay hidden and
                        // ComputersLoadGrid is shown instead. Every other case leaves the panels
                        // collapsed from earlier.
                        if (App.ProductName == "RemotePC")
                        {
                            int nGroupsCount = 0;
                            // This count comes from GroupNamesList, not from the lstGroupNameID
                            // list used to build the tree above.
                            nGroupsCount = GroupNamesList.Count;

                            if (CompleteHostList.Count > 0 || nGroupsCount > 0)
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                {
                                    SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                }));
                            }
                            else
                            {
                                string strCountStatus = string.Empty;
                                strCountStatus = ini.Read("AccountStatus", "General Settings");
                                string FTD = string.Empty;
                                // The "FreeTrailDays" key is read from a section named by the
                                // stored Username in the DesktopIconClick section, so the value is
                                // looked up per user.
                                FTD = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (strCountStatus != "S" || string.IsNullOrEmpty(strCountStatus))
                                    {
                                        if (FTD != "0")
                                        {
                                            if (App.IsUser == true || App.IsSuperAdmin == true)
                                            {
                                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                                        ComputersLoadGrid.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                    }
                                                }
                                                else
                                                {
                                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                }

                                            }

                                        }
                                    }
                                }
                                ));

                            }
                        }
                        else
                        {
                            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            }));
                        }

                        // At most two notifications are built, because the counter breaks on the
                        // third entry. Names longer than 10 characters are cut to their first 9
                        // plus "...", so "Workstation01" becomes "Workstati..."; a name of exactly
                        // 10 characters is kept whole.
                        if ( dictChange.Count > 0 && (ini.Read("Notify", "General Settings") == "1"))
                        {
                            // Cleared first so that texts left over from an earlier refresh are
                            // not shown now.
                            ChangeListQueue.Clear();
                            int nCount = 0;
                            foreach (KeyValuePair<string, string> entry in dictChange)
                            {
                                nCount += 1;
                                if (nCount > 2) // max we show two notifications
                                {
                                    break;
                                }
                                string strCname = string.Empty;
                                // An entry whose key equals its value stops the loop and clears
                                // bNotification. None of the queued texts are then shown,
                                // including ones built before that entry.
                                if ((entry.Key.ToString() ?? string.Empty) == (entry.Value.ToString() ?? string.Empty))
                                {
                                    bNotification = false;
                                    break;
                                }
                                if (entry.Key.Length > 10)
                                {
                                    strCname = entry.Key.Substring(0, 9) + "...";
                                }
                                else
                                {
                                    strCname = entry.Key;
                                }
                                string text = strCname + Properties.strings.Strings_Is + entry.Value;
                                ChangeListQueue.Enqueue(text);
                            }

                            if(bNotification)
                            {
                                while (ChangeListQueue.Count > 0)
                                {
                                    string s = ChangeListQueue.Dequeue();
                                    // Each message gets its own thread, which marshals back to the
                                    // window dispatcher. Because s is declared inside the loop,
                                    // every thread displays its own text.
                                    Thread thread = new Thread(delegate () {
                                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                        {
                                            DisplayFeedbackResult(s, false, "");
                                        });
                                    });
                                    thread.Start();
                                }
                            }
                        }

                        // When noInternet is set, shows the message and starts the same 7000 ms
                        // close timer as the connection-failure path, but here the refresh carries
                        // on instead of returning.
                        if (noInternet == true)
                        {
                            Thread tNwErrorCheck = new Thread(() => DisplayErrorMessageThread("No Internet Connection."));
                            tNwErrorCheck.SetApartmentState(ApartmentState.STA);
                            tNwErrorCheck.Start();

                            if (timerViewerClose == null)
                            {
                                timerViewerClose = new System.Windows.Threading.DispatcherTimer();
                            }

                            timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                            timerViewerClose.IsEnabled = true;
                            timerViewerClose.Tick += Timer_TickViewerClose;
                        }


                    }


                    finally
                    {
                        // Runs on every exit from the try, including the early return after a
                        // connection failure, so the wait cursor set above is cleared.
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                       {
                           System.Windows.Input.Mouse.OverrideCursor = null;
                           Cursor = null;

                       }), System.Windows.Threading.DispatcherPriority.DataBind);
                    }
                    try
                    {
                        // The upgrade item is shown only for a "Free User" plan whose
                        // App.LAccountType() is "1" and whose DesktopIconClick Login value is
                        // "true"; when it is shown, the separator is left as it is. In every other
                        // case both the upgrade item and its separator are hidden.
                        String PlanType = "0";
                        if (ini.Read("PlanType", "General Settings") == "Free User")
                        {
                            PlanType = "1";
                        }

                        if (PlanType == "1" && App.LAccountType() == "1")
                        {
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                ShowUpgradeMenu();
                            }
                            else
                            {
                                HideUpgradeMenu();
                                HideSeparatorMenu();
                            }
                        }
                        else
                        {
                            HideUpgradeMenu();
                            HideSeparatorMenu();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception at Refresh Menu: " + ex.ToString());
                    }
                }
                else
                {
                    // With a changed password the host data is not parsed and only
                    // GeneralRefreshForXaml(false) runs on the UI thread. The steps after this
                    // branch still run.
                    RPCSuiteLog.WriteLogFile("Auto Refresh disabled as password has changed");
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                       
                        GeneralRefreshForXaml(false);
                      
                    }));
                }

            App.isRefreshActive = false;
            try
            {
                // The flag is captured and then cleared, so the fresh-login expansion below
                // happens only on the first refresh after a login.
                bool bIsFreshLoginTemp = IsFreshLogin;
                if(IsFreshLogin)
                {
                    IsFreshLogin = false;
                }
                if (ClonedObsColGrpHostListData.Count > 0)
                {
                    // On a fresh login the Recently Accessed group is expanded; if the tree has
                    // none, every group with index -1 is expanded instead.
                    if (bIsFreshLoginTemp == true)
                    {
                       
                        ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y =>
                        {
                            y.IsExpanded = true;
                        });

                        if (!ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).Any())
                        {
                            ClonedObsColGrpHostListData.Where(x => x.index == -1).ToList().ForEach(y =>
                            {
                                y.IsExpanded = true;
                                
                            });
                        }
                        
                    }
                }
                // The Ent_ObsColGrpHostListData expansion steps below come after this call, so
                // they act on that list as this call leaves it.
                QueryGroupsAndMachinces(true, false, false);

                if (bIsFreshLoginTemp == true)
                {
                    if (Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).ToList().Count == 0)
                    {
                        Ent_ObsColGrpHostListData.Where(x => x.index == -1).ToList().ForEach(y =>
                        {
                            y.IsExpanded = true;
                        });
                    }
                }
                // Re-expands groups by name from the snapshots taken before the rebuild. A group
                // renamed or removed since then is not matched.
                RAEmptySelectedList.ForEach(x =>
                {
                    Ent_ObsColGrpHostListData.Where(a => a.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(y =>
                    {
                        y.IsExpanded = true;
                    });
                });
                RASingleSelectedList.ForEach(x =>
                {
                    ClonedObsColGrpHostListData.Where(a => a.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(y =>
                    {
                        y.IsExpanded = true;
                    });
                });

                // For users, if any previously expanded group had Groupinfonumber -1, every group
                // with Groupinfonumber -1 in the current lists is expanded, whatever its name.
                if (App.IsUser)
                {

                    RAEmptySelectedList.Where(y => y.Groupinfonumber == -1).ToList().ForEach(x =>
                    {
                        Ent_ObsColGrpHostListData.Where(a => a.Groupinfonumber == x.Groupinfonumber).ToList().ForEach(y =>
                        {
                            y.IsExpanded = true;
                        });
                    });

                    RASingleSelectedList.Where(y => y.Groupinfonumber == -1).ToList().ForEach(x =>
                    {
                        ClonedObsColGrpHostListData.Where(a => a.Groupinfonumber == x.Groupinfonumber).ToList().ForEach(y =>
                        {
                            y.IsExpanded = true;
                        });
                    });

                }

                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                  
                    // Runs on the UI thread after all expansion states have been set.
                    ClosingContextMenuCheckWithGroupInfo();
                    
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ - DoFullRefresh 1() - last  [" + ex.ToString() + "]");
            }

            App.isRefreshActive = false;
            try
            {
                // Forces a full garbage collection after the old tree and host lists have been
                // replaced.
                System.GC.Collect();
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("E@ GC collect");
            }

        }
        catch (Exception ex)
            {
                // Logs and swallows anything the inner handlers let through.
                RPCSuiteLog.WriteLogFile("Exception @ DoFullrefresh [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Inflates a raw gzip stream that has no length prefix. It does not read Compress output
        /// directly, because Compress puts four length bytes before the gzip header.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }


        /// <summary>
        /// Writes the uncompressed length as 4 bytes in BitConverter's machine byte order, followed
        /// by the gzip data; DecompressString reads this layout back once it is Base64-encoded. For
        /// example, a 1000-byte input yields the four bytes for 1000 followed by the compressed
        /// body.
        /// </summary>
        public byte[] Compress(byte[] input)
        {
            using (var outputStream = new MemoryStream())
            {
                byte[] lengthBytes = BitConverter.GetBytes(input.Length);
                outputStream.Write(lengthBytes, 0, 4);
                // The gzip stream must be disposed before ToArray so its final block and footer
                // are written. MemoryStream.ToArray still returns the bytes after the gzip stream
                // has closed it.
                using (var gzipOutputStream = new GZipStream(outputStream, CompressionMode.Compress))
                {
                    gzipOutputStream.Write(input, 0, input.Length);
                    gzipOutputStream.Flush();
                }
                return (outputStream.ToArray());
            }
        }

        /// <summary>
        /// Reverses Compress after Base64 decoding: the first 4 bytes give the output size and the
        /// rest is gzip data. For example, a prefix of 1000 makes a 1000-byte buffer that the loop
        /// fills, and those bytes are returned as UTF-8 text.
        /// </summary>
        public string DecompressString(string compressedText)
        {
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                // Rewinds to the start so that the gzip reader sees the bytes just written.
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int offset = 0, read;
                    // A single Read may return fewer bytes than requested, so reading repeats
                    // until the buffer is full or the stream returns 0.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }

        #endregion
    }
}
