/*
 * Turns the server's group list and the window's full host list into the grouped machine tree the
 * list view shows, and keeps this computer's entry, the hover cursors and icons, and list
 * virtualization in step. FetchGroupsWithHostList sends an encrypted GET for the user's groups and
 * returns them as GroupNameID items numbered by server order. MapComputersToGroups takes those
 * items, pulls the matching hosts out of CompleteHostList, orders each group with
 * SortMachincesList, adds the default, recently accessed and shared groups, and sorts them all by
 * index. The mapping runs under _grouplockObject and writes into CompleteHostList entries and
 * GroupNamesList, which other code shares. RefreshConnectedMachineList polls the ini file for
 * connected viewers and fills the viewer panels on this computer's entry, then on its copy in the
 * recently accessed group, while the two virtualization methods switch the group list's
 * virtualizing flag for the enterprise plan only.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using GalviRio;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Restores the share icon and clears DisableContextMenu when the pointer leaves. The
        /// cursor goes back to Arrow only while the window's own Cursor is not Wait, so a busy
        /// cursor set elsewhere is not overwritten.
        /// </summary>
        private void ManageShareBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableContextMenu = false;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/GridIcons/sharemanage.png", UriKind.Relative));
            }

            if (Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Hovering the chat icon sets DisableContextMenu, swaps in the hover image and shows a
        /// hand cursor; ChatBorder_MouseLeave below undoes all three.
        /// </summary>
        private void ChatBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableContextMenu = true;
            // The image swap only happens when the sender is an Image; for any other element the
            // flag and the cursor still change.
            if (sender is Image)
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/GridIcons/chat-hover@1x.png", UriKind.Relative));
            // Compares the window's Cursor, not Mouse.OverrideCursor, so a Wait cursor set on the
            // window blocks the hand cursor.
            if (Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Undoes ChatBorder_MouseEnter: clears the flag, restores the plain chat image and returns
        /// to the Arrow cursor unless the window is in Wait.
        /// </summary>
        private void ChatBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DisableContextMenu = false;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/GridIcons/chat@1x.png", UriKind.Relative));
            }

            if (Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// The hand cursor is offered only while the instant-access grid or the remote-computer
        /// grid is visible; otherwise hovering leaves the cursor as it is.
        /// </summary>
        private void LoggedInListViewSelect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ProvideInstantAccessGrid.Visibility == Visibility.Visible || AccessRemoteComputerGrid.Visibility == Visibility.Visible)
            {
                if (Cursor != System.Windows.Input.Cursors.Wait)
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Resets to Arrow whichever grid is showing, so a hand cursor set by the enter handler
        /// does not linger after the pointer leaves.
        /// </summary>
        private void LoggedInListViewSelect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Fetches the user's groups from the server and returns them as GroupNameID items whose
        /// index is their position in the reply; a missing serverComm is created here. Returns an
        /// empty list when the reply is NO INTERNET, cannot be parsed, has a status other than OK,
        /// or the call fails. bGroupApiSuccess is set to true only on an OK reply and is not
        /// cleared by this method.
        /// </summary>
        public List<GroupNameID> FetchGroupsWithHostList(string sUserName, bool bFromInternetFlucation = false, ServerCommunicator serverComm = null)
        {
            RPCSuiteLog.WriteLogFile("FetchGroupsWithHostList Start");

            if (serverComm == null)
                serverComm = new ServerCommunicator();

            List<GroupNameID> lstGroupListdata = new List<GroupNameID>();
            // Result list; it stays empty unless an OK reply is parsed.
            List<GroupNameID> lstGroupNameID = new List<GroupNameID>();

            string hostinfo = string.Empty;
            // Counts attempts that failed with a general exception and drives the retry limit in
            // the last catch.
            int icount = 0;
            // Loops only to retry: every path ends at the break at the bottom except the
            // general-exception catch, which continues while fewer than five such failures have
            // occurred.
            while (true)
            {
                try
                {
                    // Builds the encrypted request body from the user name and the GroupDetails
                    // action; the other arguments are empty or zero.
                    string enc_data2 = serverComm.GetAESGCMEncryption("", sUserName, "", "", "GroupDetails", "", 0, "", "");
                    RPCSuiteLog.WriteLogFile("******Before calling GroupList");
                    // HTTPHelper writes the response body into hostinfo through the ref argument;
                    // a WebException it throws is handled by the first catch below.
                    HTTPHelper("https://api.service.example/rpcnew/api/v1/computer/groups", "GET", enc_data2, ref hostinfo);
                    RPCSuiteLog.WriteLogFile("******After calling GroupList");

                    // The NO INTERNET text marks a connection failure; that case is only logged
                    // and, since nothing is thrown, is not retried.
                    if (hostinfo != "NO INTERNET")
                    {
                        JavaScriptSerializer jsnSearial = new JavaScriptSerializer();
                        // Lifts the serializer's length cap so a long group list does not exceed
                        // the default limit.
                        jsnSearial.MaxJsonLength = Int32.MaxValue;
                        GroupsDetailsJson grpListDetails = null;

                        // A parse failure is swallowed and leaves grpListDetails null, which the
                        // check below treats like a non-OK reply.
                        try
                        {
                            grpListDetails = jsnSearial.Deserialize<GroupsDetailsJson>(hostinfo);
                        }
                        catch (Exception ex)
                        {
                        }

                        if (grpListDetails != null && grpListDetails.status == "OK")
                        {
                            // Copies each server group into a GroupNameID and stamps index with
                            // its position, so the third group gets 2; MapComputersToGroups later
                            // orders groups by this index. The first Select passes items through
                            // unchanged.
                            lstGroupNameID = grpListDetails.message.Select(eachGroup => eachGroup).Select((eachGroup, i) => new GroupNameID()
                            {
                                team_id = eachGroup.team_id,
                                team_computer = eachGroup.team_computer,
                                team_user = eachGroup.team_user,
                                team_name = eachGroup.team_name,
                                index = i,
                            }
                               ).ToList();

                            bGroupApiSuccess = true;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("FetchGroupsWithHostList  Result [" + hostinfo + "]");
                    }
                }
                catch (System.Net.WebException a)
                {
                    // Only a WebException that carries a response is examined; one without a
                    // response is dropped with no log and no retry.
                    if (a.Response != null)
                    {
                        using (System.IO.Stream stream = a.Response.GetResponseStream())
                        using (System.IO.StreamReader sReader = new System.IO.StreamReader(stream))
                        {
                            string sv = string.Empty;
                            string sdes = string.Empty;
                            try
                            {
                                // Reads the whole error body and logs it before trying to
                                // interpret it.
                                var sres = sReader.ReadToEnd();
                                RPCSuiteLog.WriteLogFile("exeption: FGWH Result @  [" + sres.ToString() + "]");


                                var serializer = new JavaScriptSerializer();
                                serializer.MaxJsonLength = Int32.MaxValue;
                                // The body is parsed loosely first to see whether it holds a
                                // status key. A body that is not a JSON object makes the cast or
                                // the lookup throw; the catch below logs it and sv stays empty, so
                                // the switch takes its default branch.
                                System.Collections.ICollection res = serializer.DeserializeObject(sres) as System.Collections.ICollection;
                                var obj = new object();
                                if (((Dictionary<string, object>)res).TryGetValue("status", out obj))
                                {
                                    sv = obj.ToString();
                                    // Only when status is present is the body parsed again as
                                    // Login2FAuthentication.RootObject to take the first error's
                                    // description; an empty errors list gives an empty
                                    // description.
                                    var oError = serializer.Deserialize<Login2FAuthentication.RootObject>(sres);
                                    sdes = oError.errors.FirstOrDefault()?.description ?? string.Empty;
                                }
                            }
                            catch (Exception e)
                            {
                                RPCSuiteLog.WriteLogFile("[FGWH] : Exception at WebException(Suite) " + e);
                            }

                            // Maps the lower-cased status to a log line; only unauthorized can
                            // lead to further action.
                            switch (sv.ToLower())
                            {
                                case "forbidden":
                                    RPCSuiteLog.WriteLogFile("^^^forbidden : FGWH " + sdes);
                                    break;
                                case "unauthorized":
                                    // Accepts both spellings of cancelled, with or without an
                                    // error: prefix, compared case-insensitively. Any other
                                    // unauthorized description is ignored without a log line.
                                    if (sdes.ToLower() == "cancelled user" || sdes.ToLower() == "canceled user" || sdes.ToLower() == "error: cancelled user" || sdes.ToLower() == "error: canceled user")
                                    {
                                        RPCSuiteLog.WriteLogFile("^^^unauthorized : FGWH" + sdes);
                                        // HandleAccountCancelMsg runs on its own thread, so this
                                        // method returns its empty list without waiting for it.
                                        Thread CancelUserThread = new Thread(HandleAccountCancelMsg);
                                        CancelUserThread.Start();
                                    }
                                    break;
                                case "internal_server_error":
                                    RPCSuiteLog.WriteLogFile("^^^internal_server_error : FGWH" + sdes);
                                    break;
                                case "bad_request":
                                    RPCSuiteLog.WriteLogFile("^^^bad_request : FGWH" + sdes);
                                    break;
                                default:
                                    RPCSuiteLog.WriteLogFile("^^^FGWH : An error occurred. Try again");
                                    break;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Example: the first four failures each sleep five seconds and retry; the
                    // fifth, or the first one when bFromInternetFlucation is true, falls through
                    // to the break, so there are at most five attempts and twenty seconds of
                    // waiting.
                    icount++;
                    RPCSuiteLog.WriteLogFile("Exception @ FetchGroupsWithHostList [" + e.ToString() + "]");
                    RPCSuiteLog.WriteLogFile("FetchGroupsWithHostList  Result [" + hostinfo + "]");
                    if (icount < 5 && bFromInternetFlucation == false)
                    {
                        // Thread.Sleep blocks the calling thread for the whole wait.
                        Thread.Sleep(5000);
                        continue;
                    }
                }
                break;
            }
            RPCSuiteLog.WriteLogFile("FetchGroupsWithHostList End");
            // Returns what the last attempt produced; because lstGroupNameID starts empty, every
            // failure path yields an empty list rather than null.
            return lstGroupNameID;
        }

        /// <summary>
        /// Builds the grouped tree for the list view: one node per server group holding its sorted
        /// hosts, then, depending on the user's ini flags, a default group of ungrouped hosts, a
        /// recently accessed group and a shared-computer group, all ordered by index. The whole
        /// build holds _grouplockObject, so two builds cannot interleave their writes to
        /// CompleteHostList entries and GroupNamesList.
        /// </summary>
        public List<GroupListDataModel> MapComputersToGroups(List<GroupNameID> lstGroupNameID)
        {
            try
            {
                lock (_grouplockObject)
                {
                    var MachinesList = new List<GroupListDataModel>();

                    // This value names the ini section that holds the user's SubUser and
                    // GroupSubAdmin flags read below.
                    string username = ini.Read("Username", "DesktopIconClick");

                    lstGroupNameID.ForEach(item =>
                    {

                        GroupListDataModel gllclslv = new GroupListDataModel();
                        List<GroupListDataModel> listobj = new List<GroupListDataModel>();

                        // Matches hosts whose group_info, lower-cased, equals the group's team_id;
                        // hosts with null group_info are skipped here and may land in the default
                        // group later.
                        listobj = CompleteHostList.Where(a => a.group_info != null && a.group_info.ToLower() == item.team_id).ToList();
                        // CurrentGroupName is written onto the shared host objects themselves, so
                        // a host in CompleteHostList carries the name of the last group it
                        // matched.
                        listobj.ForEach(a =>
                        {
                            a.CurrentGroupName = item.team_name;
                        });
                        listobj = SortMachincesList(listobj);
                        gllclslv.Children = new ObservableCollection<GroupListDataModel>(listobj);
                        gllclslv.group_name = item.team_name;
                        gllclslv.CurrentGroupName = item.team_name;
                        gllclslv.index = item.index;
                        gllclslv.IsGroup = true;

                        try
                        {
                            // A team_id that is not a whole number leaves Groupinfonumber at its
                            // default instead of failing the whole group.
                            gllclslv.Groupinfonumber = Convert.ToInt32(item.team_id);
                        }
                        catch (Exception e)
                        {
                        }

                        // Sub-users never get the edit button; for others it is shown on every
                        // group except the recently accessed one, which keeps whatever the model
                        // defaults to.
                        if (ini.Read("SubUser", username) == "1")
                        {
                            gllclslv.EditButtonVisibility = Visibility.Collapsed;
                        }
                        else if (gllclslv?.group_name != ObriTo.Properties.strings.RECENTLY_ACCESSED)
                        {
                            gllclslv.EditButtonVisibility = Visibility.Visible;
                        }

                        gllclslv.CheckSelfMachine();

                        MachinesList.Add(gllclslv);

                        // GroupNamesList only grows here: each name is appended once and never
                        // removed.
                        if (!GroupNamesList.Contains(gllclslv.group_name))
                            GroupNamesList.Add(gllclslv.group_name);
                    });

                    //if subuser, remove empty groups
                    if (ini.Read("SubUser", username) == "1")
                    {
                        // Sub-users see only server groups that contain at least one host.
                        MachinesList = MachinesList.Where(x => x.Children.ToList().Count > 0).ToList();
                    }

                    // Hosts whose shared-by context menu is hidden, other than this computer, are
                    // retagged with group_info -2. This runs after the server groups are filled,
                    // so on this pass it only keeps them out of the default group built next,
                    // which takes -1 or empty.
                    CompleteHostList.Where(x => x.SharedByHideContextMenu == Visibility.Collapsed && x.SelfComputer != Visibility.Visible)
                        .ToList().ForEach(x => x.group_info = "-2");


                    // The default group is built only when the GroupSubAdmin flag is not 1.
                    if (ini.Read("GroupSubAdmin", username) != "1") //not groupadmin
                    {
                        List<GroupListDataModel> hlstLocallstdata = new List<GroupListDataModel>();
                        hlstLocallstdata = CompleteHostList.Where(x => x.group_info == "-1" || string.IsNullOrEmpty(x.group_info)).ToList();

                        string sGroupName = string.Empty;

                        // Picks the default group's label: the DEFAULT string when groups are
                        // available, otherwise the singular or plural my-computer string by host
                        // count. Example: no group access and three ungrouped hosts gives the
                        // plural label; zero or one gives the singular.
                        if (CanAccessGroups())
                        {
                            sGroupName = ObriTo.Properties.strings.DEFAULT;
                        }
                        else
                        {

                            if (hlstLocallstdata.Count == 1 || hlstLocallstdata.Count == 0)
                            {
                                sGroupName = ObriTo.Properties.strings.String_MyComputer;
                            }
                            else if (hlstLocallstdata.Count > 1)
                            {
                                sGroupName = ObriTo.Properties.strings.String_MyComputers;
                            }
                        }

                        hlstLocallstdata.ForEach(a =>
                        {
                            a.CurrentGroupName = sGroupName;
                        });

                        hlstLocallstdata = SortMachincesList(hlstLocallstdata);

                        GroupListDataModel groupDataForOffline = new GroupListDataModel();
                        // Index -1 places this group ahead of the server groups, which are
                        // numbered from 0, in the final OrderBy.
                        groupDataForOffline.index = -1;
                        groupDataForOffline.group_name = sGroupName;
                        groupDataForOffline.CurrentGroupName = sGroupName;
                        groupDataForOffline.GroupFontSize = 14;
                        groupDataForOffline.EditButtonVisibility = Visibility.Collapsed;
                        groupDataForOffline.IsGroup = true;
                        // Groupinfonumber -1 matches the -1 group_info tag that places hosts in
                        // this group.
                        groupDataForOffline.Groupinfonumber = -1;
                       

                        // Holds the ungrouped hosts already sorted by SortMachincesList above.
                        groupDataForOffline.Children = new ObservableCollection<GroupListDataModel>(hlstLocallstdata);
                        groupDataForOffline.CheckSelfMachine();

                        // Sub-users get the default group only when it has hosts; everyone else
                        // always gets it, even when empty.
                        if (ini.Read("SubUser", username) == "1")
                        {
                            if (groupDataForOffline.Children.Any())
                            {
                                MachinesList.Add(groupDataForOffline);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Not Adding Default Group to List for SubUser without any machines in Default Group");
                            }
                        }
                        else
                            MachinesList.Add(groupDataForOffline);

                        // The DEFAULT name is registered even when the label chosen above was one
                        // of the my-computer strings.
                        if (!GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                            GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);
                    }

                    // Appended after the other groups; where it lands after sorting depends on the
                    // index GetRecentAccessGroup gives it.
                    GroupListDataModel candidateRecent = GetRecentAccessGroup();
                    if (candidateRecent != null)
                        MachinesList.Add(candidateRecent);

                    // The shared-computer group is added only without group access, the same
                    // condition that picks a my-computer label above.
                    if (!CanAccessGroups())
                    {
                        GroupListDataModel candidateSharePc = GetShareComputerGroup();
                        if (candidateSharePc != null)
                            MachinesList.Add(candidateSharePc);
                    }

                    MapSelectedGroups(MachinesList);
                    // OrderBy is a stable sort, so groups with equal index keep the order in which
                    // they were added.
                    MachinesList = MachinesList.OrderBy(x => x.index).ToList();

                    return MachinesList;
                }
            }
            catch (Exception e)
            {
                // Any exception discards the partial tree and returns an empty list without a log
                // entry, so callers see it the same as having no groups.
                return new List<GroupListDataModel>();
            }
        }

        /// <summary>
        /// Returns a new list ordered for display and removes some entries from the list passed in.
        /// When App.ProductName matches the name checked below, entries with status 1 or 2 that are
        /// not this computer move to the front in their current order; the rest follow as status 2,
        /// then 1, then 0, each by MachineName. Entries with any other status are left out.
        /// </summary>
        public List<GroupListDataModel> SortMachincesList(List<GroupListDataModel> MachincesList)
        {
            List<GroupListDataModel> machines = new List<GroupListDataModel>();
            try
            {
                // An empty input returns an empty list.
                if (MachincesList.Count > 0)
                {
                    if (App.ProductName == "RemotePC")
                    {
                        // Iterates a ToList copy, so removing from MachincesList inside the loop
                        // is allowed; removed entries cannot appear again in the tiers below.
                        MachincesList.Where(x => x.SelfComputer != Visibility.Visible && (x.MachineStatus == 1 || x.MachineStatus == 2)).ToList().ForEach(x =>
                        {
                            if (MachincesList.Contains(x))
                                MachincesList.Remove(x);

                            if (!machines.Contains(x))
                                machines.Add(x);
                        });
                    }
                    var ListforTop = new List<GroupListDataModel>();
                    var ListforMiddle = new List<GroupListDataModel>();
                    var ListforLower = new List<GroupListDataModel>();

                    // Example: with the product match, input [A status 0, B status 2, C status 1
                    // and this computer] gives B first, then C from the status-1 tier, then A.
                    ListforTop = MachincesList.Where(x => x.MachineStatus == 2).OrderBy(x => x.MachineName).ToList();
                    ListforMiddle = MachincesList.Where(x => x.MachineStatus == 1).OrderBy(x => x.MachineName).ToList();
                    ListforLower = MachincesList.Where(x => x.MachineStatus == 0).OrderBy(x => x.MachineName).ToList();

                    machines.AddRange(ListforTop);
                    machines.AddRange(ListforMiddle);
                    machines.AddRange(ListforLower);
                }
            }
            catch (Exception e)
            {
                // On an exception the entries gathered so far are returned, which may be only part
                // of the input.
                RPCSuiteLog.WriteLogFile("Execption @ SortMachincesList, ex: " + e.ToString());
            }
            return machines;
        }

        /// <summary>
        /// Updates the viewer panels on this computer's entry in CompleteHostList, then on its
        /// entry in the recently accessed group. An entry is touched only when its MachineStatus is
        /// 2 and App.ProductName matches.
        /// </summary>
        private void RefreshConnectedMachineList(object sender, EventArgs e)
        {
            try
            {
                string[] Viewernames = null;
                try
                {
                    // The match is on the exact status text, including its typographic apostrophe;
                    // any other spelling matches nothing and leaves the panels unchanged.
                    CompleteHostList.Where(x => x.ConnectionStatus == "You’re on this computer!").ToList().ForEach(x =>
                    {
                        if (x.MachineStatus == 2 && "RemotePC" == App.ProductName)
                        {
                            try
                            {
                                // Polls up to three times, one second apart: it stops at once when
                                // count is 0 or when ConnectedViewerNames returns a non-null
                                // array, otherwise after the third pass, so at most two seconds of
                                // sleep on the calling thread.
                                int loopCount = 0;
                                var count = string.Empty;
                                do
                                {
                                    // Reads the value under count in the multiple_conn section; an
                                    // empty or 0 value means nothing is shown.
                                    count = ini.Read("count", "multiple_conn");
                                    if (count != "0" && !string.IsNullOrEmpty(count))
                                    {
                                        Viewernames = ConnectedViewerNames();
                                    }
                                    loopCount++;
                                    if (count == "0" || Viewernames != null || loopCount >= 3) { break; }
                                    Thread.Sleep(1000);
                                }
                                while (true);
                                // With count 0 or empty the entry is left as it was, so panels
                                // shown by an earlier refresh are not hidden here.
                                if (count != "0" && !string.IsNullOrEmpty(count))
                                {
                                    switch (count)
                                    {
                                        // One viewer: shows only panel 1 with the name; if no name
                                        // came back, the entry is left unchanged.
                                        case "1":
                                            {
                                                string Viewername = string.Empty;
                                                if (null != Viewernames)
                                                {
                                                    Viewername = Viewernames[0] ?? string.Empty;
                                                }

                                                if (string.IsNullOrEmpty(Viewername))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:1");
                                                    break;
                                                }

                                                x.ViewerMachine1 = Viewername;
                                                x.ViewerComputerPanel1 = Visibility.Visible;
                                                x.ViewerComputerPanel2 = Visibility.Collapsed;
                                                x.ViewerComputerPanel3 = Visibility.Collapsed;
                                                x.SelfComputerGridHeight = 85;
                                                x.SelfComputerOuterGridHeight = 90;
                                                x.GridHeight = 64;
                                                break;
                                            }
                                        // Two viewers: each non-empty name fills and shows its
                                        // panel, a missing name leaves that panel's earlier text
                                        // and visibility as they were, and panel 3 is hidden.
                                        case "2":
                                            {
                                                string Viewername1 = string.Empty;
                                                string Viewername2 = string.Empty;
                                                if (null != Viewernames)
                                                {
                                                    Viewername1 = Viewernames[0] ?? string.Empty;
                                                    Viewername2 = Viewernames[1] ?? string.Empty;
                                                }
                                                if (string.IsNullOrEmpty(Viewername2))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer2 value is empty:2");
                                                }

                                                if (string.IsNullOrEmpty(Viewername1))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:2");
                                                }

                                                if (!string.IsNullOrEmpty(Viewername1))
                                                {
                                                    x.ViewerMachine1 = Viewername1;
                                                    x.ViewerComputerPanel1 = Visibility.Visible;
                                                }

                                                if (!string.IsNullOrEmpty(Viewername2))
                                                {
                                                    x.ViewerMachine2 = Viewername2;
                                                    x.ViewerComputerPanel2 = Visibility.Visible;
                                                }
                                                x.ViewerComputerPanel3 = Visibility.Collapsed;
                                                x.SelfComputerGridHeight = 85;
                                                x.SelfComputerOuterGridHeight = 90;
                                                // The grid is 90 high in this layout and 64 in the
                                                // one-viewer and count-only layouts.
                                                x.GridHeight = 90;
                                                break;
                                            }
                                        // Any other count, such as 3, is shown as text in
                                        // ViewerMachine3 with only panel 3 visible; the value is
                                        // not checked to be a number.
                                        default:
                                            {
                                                string connectedcount = string.Empty;
                                                connectedcount = count.ToString();
                                                x.ViewerMachine3 = connectedcount;
                                                x.ViewerComputerPanel1 = Visibility.Collapsed;
                                                x.ViewerComputerPanel2 = Visibility.Collapsed;
                                                x.ViewerComputerPanel3 = Visibility.Visible;
                                                x.SelfComputerGridHeight = 85;
                                                x.SelfComputerOuterGridHeight = 90;
                                                x.GridHeight = 64;

                                                break;
                                            }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Error in connectedviewer3 @ Getgroups2: " + ex.ToString());
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Error in connectedviewer1 @ Getgroups2: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error in connectedviewer2 @ Getgroups2: " + ex.ToString());
            }

            // Runs in its own try, so a failure above does not stop the recently accessed entry
            // from being refreshed.
            try
            {
                RefreshRecentlyAccessMachineList();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Refresh: " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the same polling and panel layout to this computer's entry inside the recently
        /// accessed group of Ent_ObsColGrpHostListData, so that entry matches even when it is a
        /// separate object from the one updated in CompleteHostList. It polls the ini file again,
        /// adding up to another two seconds.
        /// </summary>
        private void RefreshRecentlyAccessMachineList()
        {
            try
            {
                string[] Viewernames = null;

                // The group is found by its display name; without it nothing changes.
                var grpItem = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED);
                if (grpItem != null)
                {
                    // Takes the first child marked as this computer; the status and product checks
                    // follow as in RefreshConnectedMachineList.
                    var model = grpItem?.Children.ToList()?.FirstOrDefault(x => x.SelfComputer == Visibility.Visible);
                    if (model != null && model.MachineStatus == 2 && "RemotePC" == App.ProductName)
                    {
                        try
                        {
                            {
                                int loopCount = 0;
                                var count = string.Empty;
                                do
                                {
                                    count = ini.Read("count", "multiple_conn");
                                    if (count != "0" && !string.IsNullOrEmpty(count))
                                    {
                                        Viewernames = ConnectedViewerNames();
                                    }
                                    loopCount++;
                                    if (count == "0" || Viewernames != null || loopCount >= 3) { break; }
                                    Thread.Sleep(1000);
                                }
                                while (true);
                                // As above, a count of 0 or empty leaves the entry unchanged.
                                if (count != "0" && !string.IsNullOrEmpty(count))
                                {
                                    switch (count)
                                    {
                                        case "1":
                                            {
                                                string Viewername = string.Empty;
                                                if (null != Viewernames)
                                                {
                                                    Viewername = Viewernames[0] ?? string.Empty;
                                                }

                                                if (string.IsNullOrEmpty(Viewername))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:1");
                                                    break;
                                                }

                                                model.ViewerMachine1 = Viewername;
                                                model.ViewerComputerPanel1 = Visibility.Visible;
                                                model.ViewerComputerPanel2 = Visibility.Collapsed;
                                                model.ViewerComputerPanel3 = Visibility.Collapsed;
                                                model.SelfComputerGridHeight = 85;
                                                model.SelfComputerOuterGridHeight = 90;
                                                model.GridHeight = 64;
                                                break;
                                            }
                                        case "2":
                                            {
                                                string Viewername1 = string.Empty;
                                                string Viewername2 = string.Empty;
                                                if (null != Viewernames)
                                                {
                                                    Viewername1 = Viewernames[0] ?? string.Empty;
                                                    Viewername2 = Viewernames[1] ?? string.Empty;
                                                }
                                                if (string.IsNullOrEmpty(Viewername2))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer2 value is empty:2");
                                                }

                                                if (string.IsNullOrEmpty(Viewername1))
                                                {
                                                    RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:2");
                                                }

                                                if (!string.IsNullOrEmpty(Viewername1))
                                                {
                                                    model.ViewerMachine1 = Viewername1;
                                                    model.ViewerComputerPanel1 = Visibility.Visible;
                                                }

                                                if (!string.IsNullOrEmpty(Viewername2))
                                                {
                                                    model.ViewerMachine2 = Viewername2;
                                                    model.ViewerComputerPanel2 = Visibility.Visible;
                                                }
                                                model.ViewerComputerPanel3 = Visibility.Collapsed;
                                                model.SelfComputerGridHeight = 85;
                                                model.SelfComputerOuterGridHeight = 90;
                                                model.GridHeight = 90;
                                                break;
                                            }
                                        default:
                                            {
                                                string connectedcount = string.Empty;
                                                connectedcount = count.ToString();
                                                model.ViewerMachine3 = connectedcount;
                                                model.ViewerComputerPanel1 = Visibility.Collapsed;
                                                model.ViewerComputerPanel2 = Visibility.Collapsed;
                                                model.ViewerComputerPanel3 = Visibility.Visible;
                                                model.SelfComputerGridHeight = 85;
                                                model.SelfComputerOuterGridHeight = 90;
                                                model.GridHeight = 64;

                                                break;
                                            }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Error in connectedviewer3 @ Getgroups2: " + ex.ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Refresh recently access machine list " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the sessionSettings list from the JSON settings read by
        /// PerformanceCodecJson.Instance; the out flag is ignored. Any exception, including a null
        /// settings object, is logged and gives null, so callers must check for null.
        /// </summary>
        public static List<PerformanceViewerSessionSettingsDetails> GetSessionSettingsList()
        {
            try
            {
                bool bIsUsePCJosnPath = false;
                var sessionSettingsData = PerformanceCodecJson.Instance.ReadJsonSettingsFile(out bIsUsePCJosnPath);
                return sessionSettingsData.sessionSettings;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetSessionSettingsList [" + ex.ToString() + "]");
                return null;
            }
        }

        /// <summary>
        /// Turns on virtualization for GroupHostListView for enterprise-plan users only, then
        /// applies SetScrollUnitPropertyAsItem.
        /// </summary>
        private void EnableVirtualization()
        {
            try
            {
                // This early return also skips SetScrollUnitPropertyAsItem at the end, so other
                // plans get neither change.
                if (GetUserPlanTye() != "enterprise")
                {
                    return;
                }

                // Dispatcher.Invoke runs the change synchronously on the UI thread, so callers on
                // a worker thread wait for it; with no current Application the step is skipped.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (!(bool)GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
                    {
                        GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
                    }
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Error in {MethodBase.GetCurrentMethod().Name}, Error : " + ex?.Message);
            }
            // Sits after the try, so it still runs when setting the flag threw.
            SetScrollUnitPropertyAsItem();
        }

        /// <summary>
        /// Turns virtualization off for enterprise users with fewer than 1000 hosts and on for 1000
        /// or more. Example: 999 hosts turns it off, 1200 turns it on.
        /// </summary>
        private void DisableVirtualization()
        {
            try
            {
                if (GetUserPlanTye() != "enterprise")
                {
                    return;
                }

                if (CompleteHostList.Count >= 1000)
                {
                    // Delegating to EnableVirtualization also applies its scroll-unit setting; the
                    // off path below does not touch the scroll unit.
                    EnableVirtualization();
                    return;
                }

                // The property is written only when it is currently on, so repeated calls make no
                // change.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if ((bool)GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
                    {
                        GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, false);
                    }
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Error in {MethodBase.GetCurrentMethod().Name}, Error : " + ex?.Message);
            }
        }
    }
}
