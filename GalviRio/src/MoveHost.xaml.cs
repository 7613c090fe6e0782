/*
 * Shows a WPF dialog where the user picks a destination group for one or more selected remote
 * hosts, then posts a move request to a web endpoint. The constructor builds the list of target
 * groups from the main UI's groups. It then fills the header and the wrapped summary of selected
 * hosts, and preselects the first group. Clicking OK runs MoveOperation on an STA worker thread,
 * which calls MoveOperationPostRequest to build and send form-encoded data. All UI changes are
 * sent back through the dispatcher, either closing the dialog or showing a mapped error message.
 * The search box filters GroupsToDisplay into new lists without changing it, and two small
 * converters turn strings and visibilities into Visibility values for bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static GalviRio.RemotePCMainUI;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for MoveHost.xaml
    /// </summary>
    public partial class MoveHost : Window
    {
        const double LineHeight = 18.0;

        /// <summary>
        /// Entries of the form "HostName (GroupName)", rebuilt by DisplaySelectedComputerList and
        /// bound to lstSelectedHosts.
        /// </summary>
        public List<string> SelectedComputers { get; set; }
        /// <summary>
        /// Distinct MachineID values of the selection; filled by PopulateGroupsToDisplay and sent
        /// as the hosts to move.
        /// </summary>
        private List<string> SelectedHostMACID = new List<string>();
        /// <summary>
        /// Full, unfiltered list of destination group names; search results are new lists built
        /// from it, and a group the server reports as deleted is removed from a fresh copy.
        /// </summary>
        private List<string> GroupsToDisplay = new List<string>();
        /// <summary>
        /// Number of summary entries that fit in two lines; SetItemsTextAndCount updates it only
        /// when a candidate fits, so it keeps 2 if even the first entry overflows.
        /// </summary>
        int visibleCount = 2;

        /// <summary>
        /// Comma-space joined summary that DisplaySelectedComputerList later splits back into
        /// entries.
        /// </summary>
        string sSectedItems = string.Empty;
        string sMoreLinkText = string.Empty;

        public MoveHost(List<RemoteHostModel> selectedItems)
        {
            try
            {
                // ProcessRenderMode applies to the whole process, not just this window, and is set
                // before the visual tree is created.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                InitializeComponent();

                // Must run before AssignGroupsToListView, because it fills GroupsToDisplay and
                // SelectedHostMACID.
                PopulateGroupsToDisplay(selectedItems);

                // Distinct host names, so the same host selected twice counts once in the header.
                PopulateMoveHeader(selectedItems.Select(x => x.HostName ).Distinct().ToList());

                AssignGroupsToListView(GroupsToDisplay, true);

                // The error line stays hidden until a failed move shows it.
                txtMoveHostError.Visibility = Visibility.Collapsed;

                DisplaySelectedComputerList(selectedItems);
            }
            catch (Exception Ex)
            {
                // A failure in any step is only logged; the window still opens with whatever was
                // set up before the exception.
                Log.WriteLogFile("MoveHost : E @ MoveHost : " + Ex.ToString());
            }
        }

        private void DisplaySelectedComputerList(List<RemoteHostModel> selectedItems)
        {
            try
            {
                // Hosts shown under the recently-accessed view are labelled with their original
                // group from GetOrginalGroupNameFromRA. Distinct removes identical labels, so the
                // same host listed twice in one group becomes a single entry.
                sSectedItems = string.Join(", ", selectedItems.Select(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED ? x.HostName + " (" + RemotePCMainUI.GetInstance.GetOrginalGroupNameFromRA(x) + ")" : x.HostName + " (" + x.CurrentGroupName + ")").Distinct());
                SelectedComputers = new List<string>();
                // Splits the joined labels back on ", ", and RemoveEmptyEntries drops empty
                // pieces.
                foreach (string sHostItem in sSectedItems.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SelectedComputers.Add(sHostItem);
                }
                lstSelectedHosts.ItemsSource = SelectedComputers;

                // A second split of the same string gives the list used for the two-line summary.
                List<string> itemsList = sSectedItems.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ToList();

                SetItemsTextAndCount(itemsList);

            }
            catch (Exception ex) {
                Log.WriteLogFile("Ex @ DisplaySelectedComputerList ["+ex.ToString()+"]"); }
        }

        private void SetItemsTextAndCount(List<string> items)
        {
            // Shortest labels come first, so the prefix that fits in two lines holds as many
            // entries as possible.
            items = items.OrderBy(x => x.Length).ToList();

            double maxWidth = ItemsText.Width; ;
            double fontSize = ItemsText.FontSize;
            string fontFamilySource = ItemsText.FontFamily.Source;

            int maxLines = 2;
            string separator = ", ";
            var typeface = new Typeface(new FontFamily(fontFamilySource),
                FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

            string displayText = "";

            // A single entry goes to GrdItemsText and wpItems is hidden; the return skips the
            // width fitting entirely.
            if (items.Count == 1)
            {
                displayText = items[0];
                wpItems.Visibility = Visibility.Collapsed;
                GrdItemsText.Text = displayText;
                return;
            }
            else
            {
                wpItems.Visibility = Visibility.Visible;
            }

            for (int i = 1; i <= items.Count; i++)
            {
                string candidate = string.Join(separator, items.Take(i));

                var formatted = new FormattedText(
                    candidate,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontSize,
                    Brushes.Black)
                {
                    MaxTextWidth = maxWidth
                };

                // The 1.5 factor lets a line be taller than the font size before the two-line
                // budget is exceeded.
                if (formatted.Height > fontSize * maxLines * 1.5)
                    break;

                visibleCount = i;
                displayText = candidate;
            }

            // For example, 5 entries with 3 fitting gives extraCount 2, shown as "+2 selected".
            int extraCount = items.Count - visibleCount;
            if (extraCount > 0)
            {
                // A trailing separator is appended when entries are hidden, so the visible text
                // ends with ", ".
                displayText = string.Join(separator, items.Take(visibleCount)) + separator;
            }

            ItemsText.Text = displayText;

            if (extraCount > 0)
            {
                MoreLinkText.Text = $"+{extraCount} selected";
                MoreLink.Visibility = Visibility.Visible;
            }
            else
            {
                MoreLink.Visibility = Visibility.Collapsed; // hide if no extra
            }            
        }

      /// <summary>
      /// Returns the text unchanged if it fits on one line. Otherwise it drops one trailing
      /// character at a time until the rest plus "..." fits, building one FormattedText per removed
      /// character.
      /// </summary>
      public string TrimToWidth(string text, double maxWidth, double fontSize, string fontFamily = "Segoe UI")
      {
    // The typeface is built from the family name alone, with the default style, weight and
    // stretch.
    var typeface = new Typeface(fontFamily);

    // create initial formatted text
    FormattedText formatted = new FormattedText(
        text,
        System.Globalization.CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight,
        typeface,
        fontSize,
        Brushes.Black);

    // if already fits, return original
    if (formatted.Width <= maxWidth)
        return text;

    // The ellipsis width is included in every test, so the result including "..." never exceeds
    // maxWidth once a fit is found.
    string ellipsis = "...";
    string trimmed = text;

    // remove chars until it fits
    while (trimmed.Length > 0)
    {
        trimmed = trimmed.Substring(0, trimmed.Length - 1); // cut one char
        var test = new FormattedText(
            trimmed + ellipsis,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            Brushes.Black);

        if (test.Width <= maxWidth)
            return trimmed + ellipsis;
    }

    // Reached only when even "..." alone (the last loop test, with trimmed empty) is wider than
    // maxWidth.
    return ellipsis; // safety fallback
}

        /// <summary>
        /// Does not call InitializeComponent, so none of the named controls exist on an instance
        /// built this way.
        /// </summary>
        public MoveHost()
        {
        }

        private void MoreLink_Click(object sender, RoutedEventArgs e)
        {
            // Opened from the "+N selected" link, which SetItemsTextAndCount shows only when
            // entries are hidden.
            SelectedPopup.IsOpen = true;            
        }

        private void PopulateGroupsToDisplay(List<RemoteHostModel> selectedItems)
        {
            try
            {
                // Machine IDs are de-duplicated here and de-duplicated again when the post data is
                // built.
                SelectedHostMACID = selectedItems.Select(x => x.MachineID).Distinct().ToList();

                // Groups whose TeamId is "-1" are left out; a null GroupsList gives an empty list
                // instead of throwing.
                GroupsToDisplay = RemotePCMainUI.GetInstance.GroupsList?.Where(x => x.TeamId != "-1").Select(y => y.TeamName)?.ToList() ?? new List<string>();

                // The localized DEFAULT label goes on top unless the user is a group user;
                // btnMoveOK_Click maps it back to "Default" before sending.
                if (!RemotePCMainUI.GetInstance.ObjUt.GroupUser)
                {
                    GroupsToDisplay.Insert(0, Properties.strings.DEFAULT);
                }

                // This is use to remove the group name from the MoveGroup, If all computer GroupNmae is same
                // If Selected computer GroupName is All are Same and when we click move, We have to remove the Same Group name from the MoveGroupList
                List<string> lstSelectedItemsCurrentGrpNames = selectedItems.Where(x => x.CurrentGroupName != Properties.strings.RECENTLY_ACCESSED).Select(x => x.CurrentGroupName).ToList();
                // Recently-accessed hosts count toward their original group, so they don't hide a
                // shared group.
                List<string> lstOriginalGrpNames = selectedItems.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).Select(y => RemotePCMainUI.GetInstance.GetOrginalGroupNameFromRA(y)).ToList();
                lstSelectedItemsCurrentGrpNames.AddRange(lstOriginalGrpNames);

                // Empty names are dropped after Distinct. For example, hosts in "Sales" plus a
                // recently-accessed host originally in "Sales" leave one name, so "Sales" is
                // removed from the targets; hosts in "Sales" and "HR" leave two, so nothing is
                // removed.
                lstSelectedItemsCurrentGrpNames = lstSelectedItemsCurrentGrpNames.Distinct().Where(x => !string.IsNullOrEmpty(x)).ToList();
                if (lstSelectedItemsCurrentGrpNames.Count == 1)
                {
                    GroupsToDisplay = GroupsToDisplay.Except(lstSelectedItemsCurrentGrpNames).ToList();
                }
                
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ PopulateGroupsToDisplay : " + Ex.ToString());
            }
        }

        private void PopulateMoveHeader(List<string> selectedItemsNames)
        {
            try
            {
                // An empty list makes selectedItemsNames[0] throw, which the catch only logs.
                if (selectedItemsNames.Count == 1)
                {
                    var displayText = " " + selectedItemsNames[0];
                    
                    var displayToolTip = selectedItemsNames[0];

                    txtMoveHostsName.Text = displayText;
                    txtMoveHostsName.ToolTip = displayToolTip;

                    txtMoveCount.Visibility = Visibility.Collapsed;
                }
                else
                {
                    var displayText = " " + selectedItemsNames[0];
                    var displayToolTip = selectedItemsNames[0];

                    // Later names are added to the text with spaces and to the tooltip one per
                    // line, so the tooltip lists every name.
                    selectedItemsNames.GetRange(1, selectedItemsNames.Count - 1).ForEach(MachineName =>
                    {
                        displayText = displayText + " " + MachineName;
                        displayToolTip = displayToolTip + System.Environment.NewLine + MachineName;
                    });

                    txtMoveHostsName.Text = displayText;
                    txtMoveHostsName.ToolTip = displayToolTip;

                    // The count excludes the first name; for example, 3 names give " + 2 more.",
                    // though the header text still holds all three.
                    txtMoveCount.Text = " + " + (selectedItemsNames.Count - 1).ToString() + " more.";
                    txtMoveCount.ToolTip = displayToolTip;
                    txtMoveCount.Visibility = Visibility.Visible;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ PopulateMoveHeader : " + Ex.ToString());
            }
        }

        private void AssignGroupsToListView(List<string> groupstodisplaylist, bool isAssignSelectedItem)
        {
            try
            {
                lstGroupNames.ItemsSource = groupstodisplaylist;

                // True on open or after a deleted group is removed: the first group is selected
                // and focused. An empty list falls to the else branch and gets the disabled style.
                if (isAssignSelectedItem && groupstodisplaylist.Count > 0)
                {
                    // Guards against a null first entry, which would leave nothing to select.
                    if (groupstodisplaylist.FirstOrDefault() != null)
                    {
                        lstGroupNames.SelectedItem = groupstodisplaylist.FirstOrDefault();
                        lstGroupNames.SelectedValue = groupstodisplaylist.FirstOrDefault();
                        lstGroupNames.Focus();

                        // Only the Style changes; IsEnabled is untouched, which is why
                        // btnMoveOK_Click checks SelectedItem itself.
                        btnMoveOK.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"];
                    }
                }
                else
                {
                    // After a search replaces ItemsSource, the style follows whether a selection
                    // survived the new list.
                    if (lstGroupNames.SelectedItem == null)
                    {
                        btnMoveOK.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                    }
                    else
                    {
                        lstGroupNames.ScrollIntoView(lstGroupNames.SelectedItem);

                        btnMoveOK.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"];
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ AssignGroupsToListView : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread started by btnMoveOK_Click; every control access goes through
        /// Dispatcher.Invoke, which blocks this thread until the UI thread finishes.
        /// </summary>
        private void MoveOperation(string groupName, List<string> machineIDs)
        {
            try
            {
                string errorMsg = string.Empty;

                if (MoveOperationPostRequest(groupName, machineIDs, ref errorMsg))
                {
                    // The target group is looked up before closing so it can be expanded in the
                    // main view afterwards.
                    var groupToExpand = RemotePCMainUI.GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupName == groupName);
                    var customMessage = Properties.strings.String_ComputerMoved + " " + groupName;

                    CommonMethods.GetInstance.DisplayNotification(customMessage, true, 5);

                    System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                    {
                        if (groupToExpand != null)
                        {
                            groupToExpand.IsGroupExpanded = true;
                        }

                        Mouse.OverrideCursor = null;
                        this.DialogResult = true;
                        this.Close();
                    });
                }
                else
                {
                    // Server error texts are compared exactly as returned by
                    // MoveOperationPostRequest.
                    if (errorMsg == "Group does not exit to move computer")
                    {
                        errorMsg = Properties.strings.String_Group + groupName + " " + Properties.strings.String_HasBeenDeleted;

                        if (GroupsToDisplay.Contains(groupName))
                        {
                            // Copies before removing, so the list bound as ItemsSource is not
                            // changed under the ListView; the new list is then rebound, which
                            // selects the next first group.
                            GroupsToDisplay = new List<string>(GroupsToDisplay);
                            GroupsToDisplay.Remove(groupName);
                            System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                            {
                                AssignGroupsToListView(GroupsToDisplay, true);
                            });
                        }
                    }
                    else if (errorMsg == "Please re-login and try again.")
                    {
                        errorMsg = Properties.strings.String_PleaseReloginTry;
                        CommonMethods.GetInstance.DisplayNotification(errorMsg, true, 5);
                    }
                    else if (errorMsg == "The operation has timed out")
                    {
                        // Reaching here means no host was yet seen in the target group; the dialog
                        // still closes with DialogResult true, and the return skips the shared
                        // error display below.
                        System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                        {
                            Mouse.OverrideCursor = null;
                            this.DialogResult = true;
                            this.Close();
                        });

                        return; 
                    }
                    else if (errorMsg == Properties.strings.Strings_NoTokenFound)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                        {
                            Mouse.OverrideCursor = null;
                        });

                        // Called on this worker thread, between two dispatcher calls.
                        RemotePCMainUI.GetInstance.LogoutApplicationIncaseOfInvalidTokenValidation(false, "");                        

                        System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                        {
                            this.Close();
                        });
                    }
                    else if (errorMsg == "Computers move failed.")
                    {
                        // The server's failure text is shown unchanged.
                        CommonMethods.GetInstance.DisplayNotification(errorMsg, true, 5);
                    }
                    else
                    {
                        // Any other error is replaced by a generic localized message, both in the
                        // notification and inline.
                        errorMsg = Properties.strings.String_TemporaryIssueTry;
                        CommonMethods.GetInstance.DisplayNotification(errorMsg, true, 5);
                    }

                    System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                    {
                        // Restores the buttons and cursor set by btnMoveOK_Click, and shows the
                        // mapped message under the list.
                        btnMoveOK.IsEnabled = true;
                        btnMoveCancel.IsEnabled = true;
                        txtMoveHostError.Text = errorMsg;
                        txtMoveHostError.Visibility = Visibility.Visible;
                        Mouse.OverrideCursor = null;
                    });
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ MoveOperation : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Returns true only when the response's message field holds nested JSON whose machine_desc
        /// equals the success text, or, after a timeout, when a host already appears in the target
        /// group. errorMsg is set only when the post itself fails.
        /// </summary>
        public bool MoveOperationPostRequest(string groupName, List<string> machineIDs, ref string errorMsg)
        {
            bool success = false;
            try
            {
                string strPostdata = GetPostDataForMoveOperation(groupName, machineIDs);

                Log.WriteLogFile("MoveHost : MoveOperationPostRequest group : " + groupName);

                // Empty post data means building it failed, so no request is sent and false is
                // returned.
                if (!string.IsNullOrEmpty(strPostdata))
                {
                    bool result = false;
                    string responseString = string.Empty;
                    string sErrorMsg = string.Empty;

                    using (WEBAPI objWebApi = new WEBAPI(12000))
                    {
                        // responseString and sErrorMsg receive the response body and the transport
                        // error.
                        result = objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.MoveComputer), strPostdata, ref responseString, ref sErrorMsg, true, RemotePCMainUI.SubscribeBy.MoveOperation);
                    }

                    if (result)
                    {
                        Log.WriteLogFile("MoveHost : Move Computers : " + responseString);

                        MoveComputerClass objHostdetails = null;
                        try
                        {
                            // Parse failures are swallowed and leave objHostdetails null, so the
                            // method returns false without setting errorMsg.
                            objHostdetails = Newtonsoft.Json.JsonConvert.DeserializeObject<MoveComputerClass>(responseString);
                        }
                        catch (Exception) { }

                        if (objHostdetails != null && !string.IsNullOrEmpty(objHostdetails.message))
                        {
                            MoveComputerMessageClass objError = null;

                            try
                            {
                                // The message field is itself a JSON string and is deserialized
                                // separately.
                                objError = Newtonsoft.Json.JsonConvert.DeserializeObject<MoveComputerMessageClass>(objHostdetails.message);
                            }
                            catch (Exception) { }

                            if (objError != null)
                            {
                                if (objError.machine_desc == "Computers moved successful")
                                {
                                    success = true;

                                    // Machine IDs are mapped back to host names through
                                    // CompleteHostList, unknown IDs are dropped, and the names are
                                    // comma-joined for the email alert.
                                    string hostNames = string.Join(",", machineIDs.Select(y => RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == y)?.HostName).Where(name => !string.IsNullOrEmpty(name)) ?? Enumerable.Empty<string>());
                                    CommonMethods.GetInstance.MoveComputerEmailAlert(hostNames, groupName);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Falls back to the response body when there is no transport error text.
                        errorMsg = sErrorMsg;
                        if (string.IsNullOrEmpty(sErrorMsg))
                        {
                            errorMsg = responseString;
                            Log.WriteLogFile("MoveHost : Operation Failed Result: " + responseString);
                        }
                        Log.WriteLogFile("MoveHost : Operation Failed : " + sErrorMsg);

                        if (errorMsg == "The operation has timed out")
                        {
                            // on time out, check whether the hosts already show up in the target group
                            foreach (var hostMachineID in machineIDs)
                            {
                                // One host already in the target group is enough to count the
                                // whole move as successful; a null CompleteHostList throws here,
                                // and the outer catch turns that into false.
                                var completehost = RemotePCMainUI.GetInstance.CompleteHostList.FirstOrDefault(x => x.MachineID == hostMachineID && x.CurrentGroupName == groupName);
                                if (completehost != null)
                                {
                                    Log.WriteLogFile("MoveHost : Operation Success after Time Out");

                                    success = true;
                                    return success;
                                }
                            }

                            Log.WriteLogFile("MoveHost : Operation Failed Due to Time Out");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ MoveOperationPostRequest : " + Ex.ToString());
            }
            return success;
        }

        private string GetPostDataForMoveOperation(string groupName, List<string> machineIDs)
        {
            string strPostdata = string.Empty;
            try
            {
                // The username read first is the key used to find the proxy topic in the "AT"
                // section.
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string proxyTopic = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string viewerAccessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                StringBuilder stringBuilder = new StringBuilder();
                // Comma-joins the distinct IDs and removes the final comma, for example
                // ["a","b","a"] gives "a,b".
                foreach (var mchHost in machineIDs.Distinct())
                {
                    stringBuilder.Append(mchHost);
                    stringBuilder.Append(",");
                }
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }

                // Each key and value is URL-encoded, so the commas in mch are sent as %2C; the
                // product-code suffix is appended exactly as AppendProductCode returns it. On any
                // exception an empty string is returned, and the caller skips the request.
                strPostdata = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAccessToken) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupName) + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(stringBuilder.ToString()) + SetupProductTypeMapping.GetInstance.AppendProductCode();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ GetPostDataForMoveOperation : " + Ex.ToString());
            }
            return strPostdata;
        }

        private void btnMoveClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DialogResult false tells the caller that nothing was moved.
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ btnMoveClose_Click : " + Ex.ToString());
            }
        }

        private void txtMoveSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string groupSearch = txtMoveSearch.Text.Trim();

                if (string.IsNullOrEmpty(groupSearch))
                {
                    // An empty query rebinds the full GroupsToDisplay.
                    AssignGroupsToListView(GroupsToDisplay, false);
                }
                else
                {
                    // Case-insensitive substring match on a new filtered list; passing false keeps
                    // any selection that is still in the results.
                    AssignGroupsToListView(GroupsToDisplay.Where(x => x.ToLower().Contains(groupSearch.ToLower())).ToList(), false);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ txtMoveSearch_TextChanged : " + Ex.ToString());
            }
        }

        private void btnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the text raises TextChanged, which rebinds the full group list.
                txtMoveSearch.Text = string.Empty;
                txtMoveSearch.Focus();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ btnClearSearch_Click : " + Ex.ToString());
            }
        }

        private void lstGroupNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (lstGroupNames.SelectedItem != null)
                {
                    // Only the enabled style is set here; the disabled style comes from
                    // AssignGroupsToListView.
                    btnMoveOK.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"];
                }

                //hide error
                if (txtMoveHostError.Visibility == Visibility.Visible)
                {
                    // A new choice hides the previous move error.
                    txtMoveHostError.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ GroupNamesListView_SelectionChanged : " + Ex.ToString());
            }
        }

        private void btnMoveOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the network check returns false, nothing is sent and the dialog stays as it
                // is.
                if (NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow() == false)
                {
                    return;
                }

                if (lstGroupNames.SelectedItem != null)
                {
                    // The wait cursor and disabled buttons stay until MoveOperation restores them
                    // or closes the window.
                    Mouse.OverrideCursor = Cursors.Wait;
                    btnMoveOK.IsEnabled = false;
                    btnMoveCancel.IsEnabled = false;

                    string selectedGroup = lstGroupNames.SelectedItem as string;

                    if (selectedGroup == Properties.strings.DEFAULT)
                    {
                        // The server receives the literal "Default" rather than the localized
                        // label.
                        selectedGroup = "Default";
                    }

                    // The worker captures SelectedHostMACID and the chosen group, keeping the
                    // blocking post off the UI thread.
                    System.Threading.Thread thread = new System.Threading.Thread(() => MoveOperation(selectedGroup, SelectedHostMACID));
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("MoveHost : E @ MoveButtonOK_Click : " + Ex.ToString());
            }
        }
    }

    /// <summary>
    /// Returns Visible for an empty string and Collapsed otherwise; a null value throws from
    /// value.ToString().
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (String.IsNullOrEmpty(value.ToString()))
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, so bindings must not write back through it.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Any value other than Visible, including Hidden, becomes Visible; a value that is not a
    /// Visibility throws on the cast.
    /// </summary>
    public class InverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Visibility)value == Visibility.Visible)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, like StringToVisibilityConverter.
            throw new NotImplementedException();
        }
    }
}
