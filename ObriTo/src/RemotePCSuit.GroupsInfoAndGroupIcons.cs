/*
 * Builds the data behind the grouped host tree and handles its group-related UI events.
 * GetAllGroupsInfo and its online, in-session and offline variants filter a host list by machine
 * name and pass it to GetFinalDic. GetFinalDic buckets the hosts into a dictionary keyed by group
 * id, the DEFAULT name or the ShareComputer name. GetRecentAccessGroup and GetShareComputerGroup
 * build extra group objects from CompleteHostList. MapDefaultGroupName and MapSelectedGroups
 * adjust an already sorted group list: they rename the default group, drop Recently Accessed for
 * free users and carry the earlier selection over. The rest covers icon hover images, expand and
 * collapse, the add-group dialog, JSON host loading, a GET request helper and a background
 * add-computer email alert.
 */
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit
    {
        #region Grouping Logic
        /// <summary>
        ///  Note : This function is used to maintain child nodes in selected node , until collapsed. 
        ///  IsSelected changes when orgnizing sortedgroups.
        /// </summary>
        /// <param name="_sortedGroups"></param>
        private void MapSelectedGroups(List<GroupListDataModel> _sortedGroups)
        {
            // For each selected node, looks up groups in _sortedGroups with the same
            // CurrentGroupName, then the child with the same MachineName, and marks that child
            // selected. Group nodes with no matching host are dropped from SelectedNodes, but host
            // nodes with no match stay. When exactly one node is selected, the host grid is filled
            // from the match. Any exception is logged and the rest of the mapping is abandoned.
            try
            {
                // take the existing collection and get matching host from sortedgroups'
                if (SelectedNodes != null && SelectedNodes.ToList().Count > 0)
                {
                    // A copy is iterated so that entries can be removed from SelectedNodes inside
                    // the loop without altering the sequence being walked.
                    var nodesToRemove = SelectedNodes.ToList();
                    foreach (var node in nodesToRemove)
                    {
                        // Null entries are dropped from the selection and never matched.
                        if (node == null)
                        {
                            SelectedNodes.Remove(node);
                            continue;
                        }
                        // get matching group, notice that we are "ToList" 
                        var matchingSortedGroups = _sortedGroups
                                                .Where(x => x.CurrentGroupName == node.CurrentGroupName)
                                                .ToList();

                        // Several sorted groups may share the CurrentGroupName, so every one is
                        // searched; an empty match list simply skips this block.
                        if (matchingSortedGroups != null)
                        {
                            foreach (var matchingSortedGroup in matchingSortedGroups)
                            {
                                // Within a group only MachineName is compared, and the first hit
                                // is used.
                                var host = matchingSortedGroup
                                            .Children
                                            .ToList()
                                            .Where(x => x.MachineName == node.MachineName)
                                            .FirstOrDefault();
                                if (host != null)
                                {
                                    // The flag is set on the object from _sortedGroups, so the
                                    // selection carries over to the new list rather than staying
                                    // on the old node.
                                    host.IsSelected = true;
                                }
                                else if (node != null && node.IsGroup)
                                {
                                    // If Matching group does not contain selected node then remove host from selected node                                    
                                    SelectedNodes.Remove(node);
                                }
                            }

                            // if multiple group select then no need to maintain group list
                            if (SelectedNodes.Count == 1)
                            {
                                // SelectedNodes.Count is read after this node's removals. With one
                                // node left, PopuplatHostGrid runs once for each matching group
                                // that holds the host.
                                foreach (var matchingSortedGroup in matchingSortedGroups)
                                {
                                    var host = matchingSortedGroup
                                                  .Children
                                                  .ToList()
                                                  .Where(x => x.MachineName == node.MachineName)
                                                  .FirstOrDefault();
                                    if (host != null)
                                    {
                                        PopuplatHostGrid(host);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Mapping Selection Error " + exp?.Message);

            }
        }
        /// <summary>
        /// Change group Name "Default" in to My Computer/My Computer(s).
        /// </summary>
        /// <param name="sortedGroups"></param>
        private void MapDefaultGroupName(List<GroupListDataModel> sortedGroups)
        {
            // Works on the list passed in and on its items, so the caller sees the changes. The
            // group named DEFAULT gets its display name from GetNameForDefaultGroup and a count
            // label from its children; for example, three children give " (3)". A null list finds
            // nothing and changes nothing.
            try
            {
                GroupListDataModel DefaultGroup = sortedGroups != null ? sortedGroups.Where(x => {
                                                                    return x.group_name == ObriTo.Properties.strings.DEFAULT;
                                                                }).FirstOrDefault() : null;
                if (DefaultGroup != null)
                {
                    // Once renamed, the group no longer matches DEFAULT unless
                    // GetNameForDefaultGroup returned DEFAULT itself. Calling this again on the
                    // same list therefore does not rename it twice.
                    DefaultGroup.group_name = GetNameForDefaultGroup();
                    DefaultGroup.HostListCount = " (" + DefaultGroup.Children.Count.ToString() + ")";
                }
                // For free users the Recently Accessed group is removed from the list itself, so
                // the caller's list no longer holds it.
                if (IsFreeUser())
                {
                    GroupListDataModel RecentlyAccessedChildExists = sortedGroups != null ? sortedGroups.Where(x =>
                    {
                        return x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED;
                    }).FirstOrDefault() : null;
                    if (RecentlyAccessedChildExists != null)
                    {
                        sortedGroups.Remove(RecentlyAccessedChildExists);
                    }
                }

            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Exception at MapDefaultGroupName for default group [" + exp.ToString() + "]");
            }

        }
        /// <summary>
        /// Identify and Assign the name as 'My Computer' or 'My Computers'
        /// </summary>
        /// <returns></returns>
        private string GetNameForDefaultGroup()
        {
            // DEFAULT is kept unless the plan is one of the five listed. Those plans pick the name
            // by the size of CompleteHostList, not by the default group's children: two or more
            // hosts give String_MyComputers, one gives String_MyComputer, and zero keeps DEFAULT.
            // Errors are logged, and DEFAULT or any name already chosen is returned.
            string groupname = ObriTo.Properties.strings.DEFAULT;
            try
            {
                var plantype = GetUserPlanTye();
                if (!string.IsNullOrEmpty(plantype))
                {
                    var plantypeLower = plantype.ToLower();
                    // The plan is compared lowercased, so "Team" from the settings becomes "team"
                    // and matches; with three hosts it yields String_MyComputers.
                    if (plantypeLower == "consumer/soho" || plantypeLower == "consumer" || plantypeLower == "soho" || plantypeLower == "team" || plantypeLower == "free")
                    {
                        // In these plans, "My Computers" is displayed when the user has two or more computers
                        if (CompleteHostList.Count > 1)
                            groupname = ObriTo.Properties.strings.String_MyComputers;
                        else if (CompleteHostList.Count == 1)
                            groupname = ObriTo.Properties.strings.String_MyComputer;

                    }

                }
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Exception at Getname for default group [" + exp.ToString() + "]");
            }
            return groupname;

        }
        /// <summary>
        /// User Plan typr
        /// </summary>
        /// <returns></returns>
        private string GetUserPlanTye()
        {
            // The username saved under DesktopIconClick names the settings section that holds
            // plan_desc. A null read becomes an empty string, which GetNameForDefaultGroup treats
            // as no plan.
            string emailId = ini.Read("Username", "DesktopIconClick");
            return ini.Read("plan_desc", emailId)?.ToLower() ?? string.Empty;
        }
        /// <summary>
        ///  Note: Get hosts for recently accessed group by filtering the most recently accessed hosts.
        /// </summary>
        /// <returns></returns>
        private List<GroupListDataModel> GetRecentHostList()
        {
            // Hosts with no recorded access time (the default DateTime) are excluded, and the rest
            // are ordered newest first and cut to GetGroupDisplayCount. For example, with a count
            // of 5 and eight accessed hosts, the five newest are kept. Each kept host goes through
            // Ent_DeepCopy with the RECENTLY_ACCESSED name, and the results are collected. On an
            // outer failure the list built so far is returned.
            List<GroupListDataModel> recentAccessedhosts = new List<GroupListDataModel>();
            List<GroupListDataModel> RecentlyAccessedHosts = new List<GroupListDataModel>();
            try
            {
                // Distinct runs after Take, so if it removes anything the list holds fewer hosts
                // than the display count.
                RecentlyAccessedHosts = CompleteHostList.Where(x => x != null && x.HostRecentAccessTime != default(DateTime)).OrderByDescending(x => x.HostRecentAccessTime)
                                                                                                              .Take(GetGroupDisplayCount()).Distinct().ToList();

                if (RecentlyAccessedHosts != null && RecentlyAccessedHosts.Count > 0)
                {
                    foreach (GroupListDataModel host in RecentlyAccessedHosts)
                    {
                        try
                        {
                            // For group users, hosts whose group_info is "-1" are left out of the
                            // recent list. That is the value GetFinalDic places in the default
                            // group.
                            if (App.IsGroupUser && host.group_info == "-1")
                                continue;
                            //work for Deep copy object
                            GroupListDataModel deepcopy = host.Ent_DeepCopy(ObriTo.Properties.strings.RECENTLY_ACCESSED);
                            // A null copy is skipped, and a failure on one host is logged without
                            // stopping the others.
                            if (deepcopy != null)
                                recentAccessedhosts.Add(deepcopy);
                        }
                        catch (Exception exp)
                        {
                            RPCSuiteLog.WriteLogFile("Error in Deep copy , Error : " + exp.ToString());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Error in Creating deepcopy of recently accessed list,Error : " + exp.ToString());
            }

            return recentAccessedhosts;
        }
        /// <summary>
        ///  Note : This method is used to get only RECENTLY Accessed Group in all manner.
        /// </summary>
        /// <returns></returns>
        public GroupListDataModel GetRecentAccessGroup()
        {
            // Returns null when there are no recent hosts, so callers must check for it. Each
            // child's CurrentGroupName is set to RECENTLY_ACCESSED, matching the group's own name.
            // That is the value MapSelectedGroups compares when it carries a selection into this
            // group.
            List<GroupListDataModel> recentAccessedhosts = new List<GroupListDataModel>();
            GroupListDataModel RecentlyAccessedGrouplist = new GroupListDataModel();
            recentAccessedhosts = GetRecentHostList();
            recentAccessedhosts.ForEach(a => a.CurrentGroupName = ObriTo.Properties.strings.RECENTLY_ACCESSED);
            if (recentAccessedhosts.Count > 0)
            {
                RecentlyAccessedGrouplist.group_name = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                RecentlyAccessedGrouplist.CurrentGroupName = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                RecentlyAccessedGrouplist.index = -2;
                RecentlyAccessedGrouplist.EditButtonVisibility = Visibility.Collapsed;//- Because it should not have an option to rename
                RecentlyAccessedGrouplist.Children = new ObservableCollection<GroupListDataModel>(recentAccessedhosts);
                RecentlyAccessedGrouplist.IsGroup = true;
                // The count label uses the same " (n)" format as the default group.
                RecentlyAccessedGrouplist.HostListCount = " (" + recentAccessedhosts.Count.ToString() + ")";
                return RecentlyAccessedGrouplist;

            }
            else
            {
                return null;
            }

        }
        /// <summary>
        ///  Note : This method is used to get only Sharecomputer Group in all manner.
        /// </summary>
        /// <returns></returns>
        public GroupListDataModel GetShareComputerGroup()
        {
            // Builds the shared-computers group the same way as the recently accessed one,
            // returning null when no host matches. The children come straight from
            // CompleteHostList with no copy step. Setting CurrentGroupName here therefore also
            // changes those host objects in the complete list.
            List<GroupListDataModel> shareAccessedhosts = new List<GroupListDataModel>();
            GroupListDataModel shareAccessedGroup = new GroupListDataModel();
            shareAccessedhosts = GetShareComputerHostList();
            shareAccessedhosts.ForEach(a => a.CurrentGroupName = ObriTo.Properties.strings.ShareComputer);
            if (shareAccessedhosts.Count > 0)
            {
                shareAccessedGroup.group_name = ObriTo.Properties.strings.ShareComputer;
                shareAccessedGroup.CurrentGroupName = ObriTo.Properties.strings.ShareComputer;
                shareAccessedGroup.index = 0;
                shareAccessedGroup.EditButtonVisibility = Visibility.Collapsed;
                shareAccessedGroup.Children = new ObservableCollection<GroupListDataModel>(shareAccessedhosts);
                shareAccessedGroup.IsGroup = true;
                shareAccessedGroup.HostListCount = " (" + shareAccessedhosts.Count.ToString() + ")";
                shareAccessedGroup.Groupinfonumber = -2;
                return shareAccessedGroup;

            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// Get hosts shared with the user
        /// </summary>
        /// <returns></returns>
        private List<GroupListDataModel> GetShareComputerHostList()
        {
            List<GroupListDataModel> shareAccessedhosts = new List<GroupListDataModel>();
            try
            {
                // A host counts as shared when SharedByHideContextMenu is Collapsed and
                // SelfComputer is not Visible, the same test GetFinalDic uses. On an exception the
                // empty list is returned.
                shareAccessedhosts = CompleteHostList.Where(x => x.SharedByHideContextMenu == Visibility.Collapsed && x.SelfComputer != Visibility.Visible).ToList();
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Error in Creating deepcopy of recently accessed list,Error : " + exp.ToString());
            }
            return shareAccessedhosts;

        }
        /// <summary>
        /// To apply Search to online list
        /// </summary>
        /// <param name="SearchPattern">Search pattern</param>
        /// <returns></returns>
        private Dictionary<string, List<GroupListDataModel>> GetOnlineGroupsInfo(string SearchPattern)
        {
            // An empty or null pattern takes the whole online list. Otherwise machine names are
            // lowercased before Contains but the pattern is used as given, so it must be lowercase
            // to match names with capitals. Distinct runs before the list goes to GetFinalDic.
            // Exceptions are swallowed and the empty dictionary is returned.
            Dictionary<string, List<GroupListDataModel>> templist = new Dictionary<string, List<GroupListDataModel>>();
            try
            {
                if (String.IsNullOrEmpty(SearchPattern))
                {
                    templist = GetFinalDic(OnlineList.Distinct().ToList());
                }
                else
                {
                    var list = new List<GroupListDataModel>();
                    list = OnlineList.Where(a => a.MachineName.ToLower().Contains(SearchPattern)).ToList();
                    templist = GetFinalDic(list.Distinct().ToList());
                }
            }
            catch (Exception)
            {

            }
            return templist;
        }
        /// <summary>
        /// To apply Search to insession list
        /// </summary>
        /// <param name="SearchPattern">Search pattern</param>
        /// <returns></returns>
        private Dictionary<string, List<GroupListDataModel>> GetInsessionGroupsInfo(string SearchPattern)
        {
            // Same filtering as GetOnlineGroupsInfo, applied to InsessionList.
            Dictionary<string, List<GroupListDataModel>> templist = new Dictionary<string, List<GroupListDataModel>>();
            try
            {
                if (String.IsNullOrEmpty(SearchPattern))
                {
                    templist = GetFinalDic(InsessionList.Distinct().ToList());
                }
                else
                {
                    var list = new List<GroupListDataModel>();
                    list = InsessionList.Where(a => a.MachineName.ToLower().Contains(SearchPattern)).ToList();
                    templist = GetFinalDic(list.Distinct().ToList());
                }
            }
            catch (Exception)
            {

            }
            return templist;
        }
        /// <summary>
        /// To apply Search to offline list
        /// </summary>
        /// <param name="SearchPattern">Search pattern</param>
        /// <returns></returns>
        private Dictionary<string, List<GroupListDataModel>> GetOfflineGroupsInfo(string SearchPattern)
        {
            // Same filtering as GetOnlineGroupsInfo, applied to OfflineList.
            Dictionary<string, List<GroupListDataModel>> templist = new Dictionary<string, List<GroupListDataModel>>();
            try
            {
                if (String.IsNullOrEmpty(SearchPattern))
                {
                    templist = GetFinalDic(OfflineList.Distinct().ToList());
                }
                else
                {
                    var list = new List<GroupListDataModel>();
                    list = OfflineList.Where(a => a.MachineName.ToLower().Contains(SearchPattern)).ToList();
                    templist = GetFinalDic(list.Distinct().ToList());
                }
            }
            catch (Exception)
            {

            }
            return templist;
        }
        /// <summary>
        /// Get groups
        /// -1 : default
        /// -2 : shared by me
        /// </summary>
        /// <param name="ComputersList">Hostlist </param>
        /// <returns></returns>
        private Dictionary<string, List<GroupListDataModel>> GetFinalDic(List<GroupListDataModel> ComputersList)
        {
            // Sorts hosts into buckets: a real group id goes under that id, "-1" or an empty
            // group_info goes under DEFAULT, and shared hosts go under ShareComputer. For example,
            // A with "12", B with "-1", C with "" and shared D give {"12": [A], DEFAULT: [B, C],
            // ShareComputer: [D]}. The input hosts are changed, because shared ones get group_info
            // "-2". Any exception is logged and whatever was built is returned.
            Dictionary<string, List<GroupListDataModel>> tempList = new Dictionary<string, List<GroupListDataModel>>();
            try
            {
                // Shared hosts are tagged "-2" before the group filters run. This keeps them out
                // of both the group-id and the default lists, whatever their earlier group_info
                // was.
                List<GroupListDataModel> ShareComputers = ComputersList.Where(x => x.SharedByHideContextMenu == Visibility.Collapsed && x.SelfComputer != Visibility.Visible).ToList();
                ShareComputers.ForEach(x => x.group_info = "-2");
                ComputersList.Where(x => x.SharedByHideContextMenu == Visibility.Collapsed && x.SelfComputer != Visibility.Visible).ToList().
                                                        ForEach(x => x.group_info = "-2");
                // The "-2" test trims first, so a value like " -2" is also left out of the
                // group-id buckets. Being neither "-1" nor empty, it lands in no bucket unless the
                // host is shared. A null group_info fails at Trim, and the outer catch logs it.
                var SelectedComputers = ComputersList.Where(x => (x.group_info != "-1" && x.group_info != string.Empty && x.group_info.Trim() != "-2")).ToList();
                List<GroupListDataModel> DefaultList = new List<GroupListDataModel>();
                DefaultList = ComputersList.Where(x => ((x.group_info == "-1") || ((x.group_info == string.Empty) && (x.group_info.Trim() != "-2")))).ToList();
                foreach (var host in SelectedComputers)
                {
                    // group_info is used untrimmed as the key, so "12" and "12 " make separate
                    // buckets.
                    if (!string.IsNullOrEmpty(host.group_info))
                    {
                        if (tempList.ContainsKey(host.group_info))
                        {
                            tempList[host.group_info].Add(host);
                        }
                        else
                        {
                            List<GroupListDataModel> tempHostlist = new List<GroupListDataModel>();
                            tempHostlist.Add(host);
                            tempList.Add(host.group_info, tempHostlist);
                        }
                    }
                }
                if (DefaultList.Count > 0)
                {
                    foreach (var host in DefaultList)
                    {
                        if (!string.IsNullOrEmpty(ObriTo.Properties.strings.DEFAULT))
                        {
                            if (tempList.ContainsKey(ObriTo.Properties.strings.DEFAULT))
                            {
                                tempList[ObriTo.Properties.strings.DEFAULT].Add(host);
                            }
                            else
                            {
                                List<GroupListDataModel> tempHostlist = new List<GroupListDataModel>();
                                tempHostlist.Add(host);
                                tempList.Add(ObriTo.Properties.strings.DEFAULT, tempHostlist);
                            }
                        }
                    }
                }
                else
                {
                    // When no host falls into the default group, an empty DEFAULT entry is still
                    // added, but only while Searchtext is empty and the List setting under General
                    // Settings is "0". Otherwise the key is absent.
                    if (string.IsNullOrEmpty(Searchtext.ToLower()) && ini.Read("List", "General Settings") == "0")
                    {
                        List<GroupListDataModel> tempHostlist = new List<GroupListDataModel>();
                        tempList.Add(ObriTo.Properties.strings.DEFAULT, tempHostlist);
                    }

                }
                if (ShareComputers.Count > 0)
                {
                    foreach (var host in ShareComputers)
                    {
                        if (tempList.ContainsKey(ObriTo.Properties.strings.ShareComputer))
                        {
                            tempList[ObriTo.Properties.strings.ShareComputer].Add(host);
                        }
                        else
                        {
                            List<GroupListDataModel> tempHostlist = new List<GroupListDataModel>();
                            tempHostlist.Add(host);
                            tempList.Add(ObriTo.Properties.strings.ShareComputer, tempHostlist);
                        }
                    }
                }
                else
                {
                    // The ShareComputer entry follows the same rule: an empty list is added only
                    // with no search text and a List setting of "0".
                    if (string.IsNullOrEmpty(Searchtext.ToLower()) && ini.Read("List", "General Settings") == "0")
                    {
                        List<GroupListDataModel> tempHostlist = new List<GroupListDataModel>();
                        tempList.Add(ObriTo.Properties.strings.ShareComputer, tempHostlist);
                    }

                }
                try
                {
                    // Dispatcher.Invoke runs this on the UI thread and waits for it, so
                    // bShowDefaultGroup is set before the dictionary is returned. The flag is
                    // cleared only when all of these hold: no group-id or default hosts, the
                    // Always-ON list is selected, the search box is empty, and this is a fresh
                    // login. In every other case it is set.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        if (SelectedComputers.Count == 0 && DefaultList.Count == 0)
                        {
                            if (SelectedListName.Text == "Always - ON Remote Access" || SelectedListName.Text == ObriTo.Properties.strings.String_AlwaysOnRemote)
                            {
                                if (string.IsNullOrEmpty(treeSearchBox.Text) && treeSearchBox.Text.Length == 0 && App.isFreshLogin)
                                {
                                    bShowDefaultGroup = false;
                                    return;
                                }
                            }
                        }
                        bShowDefaultGroup = true;
                    }));
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception while changing empty list arrow display" + e.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in  Get final Dictionary" + ex.ToString());
            }
            return tempList;

        }
        /// <summary>
        /// To apply Search to all groups list
        /// </summary>
        /// <param name="SearchPattern"></param>
        /// <returns></returns>
        private Dictionary<string, List<GroupListDataModel>> GetAllGroupsInfo(string SearchPattern)
        {
            // Unlike the online, in-session and offline variants, no Distinct is applied. With no
            // pattern, CompleteHostList itself goes to GetFinalDic, so the "-2" tagging lands
            // directly on its hosts. The pattern is matched as given against lowercased machine
            // names.
            Dictionary<string, List<GroupListDataModel>> templist = new Dictionary<string, List<GroupListDataModel>>();
            try
            {
                if (String.IsNullOrEmpty(SearchPattern))
                {
                    templist = GetFinalDic(CompleteHostList);
                }
                else
                {
                    var list = new List<GroupListDataModel>();
                    list = CompleteHostList.Where(a => a.MachineName.ToLower().Contains(SearchPattern)).ToList();
                    templist = GetFinalDic(list);
                }
            }
            catch (Exception)
            {

            }
            return templist;
        }


        #endregion

        /// <summary>
        /// To load host, group content from json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static IList<GroupListDataModel> LoadJsonFile(string json)
        {
            // Deserializes the whole JSON text into JsonObject and returns only host_details.
            // Parse errors are rethrown unchanged to the caller.
            JavaScriptSerializer _serializer = new JavaScriptSerializer();
            JsonObject jsonObject;
            try
            {
                jsonObject = _serializer.Deserialize<JsonObject>(json);
            }
            catch (Exception)
            {
                throw;
            }
            return jsonObject.host_details;
        }
        /// <summary>
        /// To send http GET request
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="method">method</param>
        /// <param name="postData">post data</param>
        /// <param name="result">result var to hold response</param>
        /// <returns></returns>
        public static HttpWebResponse HTTPHelper(string url, string method, string postData, ref string result)
        {
            // Always sends a GET: the method argument is not read, and postData is appended as a
            // query string, so url "U" with postData "a=1" requests "U?a=1". The TLS setting
            // applies process-wide and replaces the protocol list for every later request in the
            // app. Exceptions are rethrown, including the WebException that GetResponse throws for
            // error statuses.
            JavaScriptSerializer _serializer = new JavaScriptSerializer();
            try
            {
                //Support for Tls Version reduciton
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                string postUrl = url + "?" + postData;
                HttpWebRequest _hwrequest = (HttpWebRequest)WebRequest.Create(postUrl);
                // Timeout is in milliseconds, so a request waits up to 60 seconds for a response.
                _hwrequest.Timeout = 60000;
                _hwrequest.Method = "GET";
                _hwrequest.UserAgent = "CalvaBex Windows:" + App.Version;
                _hwrequest.ContentType = "application/x-www-form-urlencoded";
                using (HttpWebResponse response = (HttpWebResponse)_hwrequest.GetResponse())
                {
                    // The body is written to result only for status 200. Any other status that
                    // gets this far sets result to "NO INTERNET".
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream dataStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(dataStream);
                        result = reader.ReadToEnd();
                        response.Close();
                        reader.Close();
                    }
                    else
                    {
                        result = "NO INTERNET";
                    }
                    // The using block closes the response before it reaches the caller, so callers
                    // must take the body from result rather than from the response.
                    return response;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

        }
        /// <summary>
        /// Add hostlist mouse enter handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void AddGroupIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the leave handler resets
            // it. Both handlers leave it alone while the window's cursor is Wait, and only an
            // Image sender gets its picture swapped.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri("/Resources/Addcomputer-hover.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// add hover effect for plus icon
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void AddGroupIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            // Puts back the arrow cursor and the plain add icon after the hover state set on
            // enter.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri("/Resources/Addcomputer.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// Rename group icon hover handler 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void EditGroupIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only the image changes here; the cursor is not touched.
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri("/Resources/editicon-hover.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// Rename group icon hover handler 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void EditGroupIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri("/Resources/editicon.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// To stop scrolling  while expanding the groupnames(If not stopped , scrolling)
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // HandleRequestToBringIntoView works as a one-shot switch. When it is set, the next
            // bring-into-view request is marked handled so the tree does not scroll. The flag is
            // then cleared whether or not it was set. If anything throws, the request is
            // suppressed as well.
            try
            {
                if (HandleRequestToBringIntoView)
                {
                    e.Handled = true;
                }
                HandleRequestToBringIntoView = false;
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Group expanded handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void GroupHostListView_Expanded(object sender, RoutedEventArgs e)
        {
            // Expansion signalled by App.IfExpandCollapseClick skips the per-group work. Otherwise
            // the expanded TreeViewItem's header is read as a group and its name is passed to
            // ExpandGroups. A header of another type throws, and the exception is swallowed. An
            // empty name returns from the handler before the icon check below.
            if (!App.IfExpandCollapseClick)
            {
                try
                {
                    String groupname = string.Empty;
                    if (e != null && e.OriginalSource != null && e.OriginalSource is System.Windows.Controls.TreeViewItem)
                    {
                        groupname = ((GroupListDataModel)((System.Windows.Controls.TreeViewItem)e.OriginalSource).Header)?.group_name;
                        if (String.IsNullOrEmpty(groupname))
                            return;
                        ExpandGroupName = groupname;
                        ExpandGroups(groupname);
                        // ExpandGroupName is assigned both before and after ExpandGroups, so the
                        // field ends up holding this group's name whatever that call does to it.
                        ExpandGroupName = groupname;
                    }
                }
                catch (Exception)
                {

                }
            }
            // When every group is expanded, the expand/collapse icon switches to its collapse
            // state; nothing here switches it back.
            if (Ent_ObsColGrpHostListData != null && Ent_ObsColGrpHostListData.Count > 0)
            {
                if (Ent_ObsColGrpHostListData.ToList().TrueForAll(x => x.IsExpanded == true))
                {
                    UpdateGroupExpandCollaspeIcons();
                }
            }
        }
        /// <summary>
        ///  Update the expand groups icon
        /// </summary>
        private void UpdateGroupExpandCollaspeIcons()
        {
            try
            {
                // Records the all-expanded state in App.IfGroupIsExpanded and shows the collapse
                // image and tooltip; failures are logged with the method name.
                App.IfGroupIsExpanded = true;
                ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile(string.Format("Error in {0} ,Error : {1}", MethodBase.GetCurrentMethod().Name, exp?.Message));
            }

        }

        /// <summary>
        /// Click event for Adding group in grouping window
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arg</param>
        private void AddGroupButton_Click(object sender, MouseButtonEventArgs e)
        {
            // Shows the create-group dialog only when three things hold: the network check passes,
            // the account status is not "S", and the trial days read for the current user are not
            // "0". For example, status "A" with "5" days opens the dialog. Status "A" with "0"
            // days, or status "S", opens UpgradeBox instead, unless bPopupOpned is set. A missing
            // FreeTrailDays value is not "0", so it also opens the dialog. Exceptions are
            // swallowed.
            try
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                // TobeRenamedList is cleared on every path past the network check, even when only
                // the upgrade box follows.
                TobeRenamedList.Clear();
                String acc_status = string.Empty;
                acc_status = ini.Read("AccountStatus", "General Settings");
                String FreeTrailDays = string.Empty;
                // FreeTrailDays is read from the section named by the stored username, the same
                // lookup GetUserPlanTye uses for plan_desc.
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                if (acc_status != "S" || String.IsNullOrEmpty(acc_status))
                {
                    if (FreeTrailDays != "0")
                    {
                        // CreateGroup receives the team names from lstGroupNameID and this window.
                        var groupObj = new CreateGroup(lstGroupNameID.Select(x => x.team_name).ToList(), String.Empty, this);
                        // When the window is minimized the dialog is centred on the screen rather
                        // than on the owner; both branches dim this window to 30 percent opacity.
                        if (this.WindowState == WindowState.Minimized)
                        {
                            groupObj.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            groupObj.Owner = this;
                            this.Opacity = 0.3;
                        }
                        else
                        {
                            groupObj.Owner = this;
                            groupObj.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = 0.3;
                        }
                        // ShowDialog blocks until the dialog closes. Afterwards the window's
                        // opacity is restored and it is refreshed. Topmost is then set and cleared
                        // to raise the window above others without leaving it pinned.
                        groupObj.ShowDialog();
                        this.Opacity = 1;
                        Refresh(this);
                        this.Topmost = true;
                        this.Topmost = false;
                        e.Handled = true;
                    }
                    else
                    {
                        if (!bPopupOpned)
                        {
                            UpgradeBox upgradetrailbox = new UpgradeBox(this);
                            upgradetrailbox.Owner = this;
                            upgradetrailbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = 0.3;
                            upgradetrailbox.ShowDialog();
                            upgradetrailbox.Opacity = 1;
                            this.Opacity = 1;
                        }
                    }
                    return;
                }
                else
                {
                    if (!bPopupOpned)
                    {
                        UpgradeBox upgradebox = new UpgradeBox(this);
                        upgradebox.Owner = this;
                        upgradebox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        upgradebox.ShowDialog();
                        upgradebox.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Group header mouse enter handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void GroupHeader_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Group selected handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void GroupHostListView_Selected(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// To handle expand and collapse of group content on click to group
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void GroupHostListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext decides the target: a group toggles its
            // IsExpanded, and anything else leaves ContextMenuClickedGroup null with no change.
            // The field is overwritten on every click.
            ContextMenuClickedGroup = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
            if (ContextMenuClickedGroup != null)
            {
                if (ContextMenuClickedGroup.IsExpanded)
                {
                    ContextMenuClickedGroup.IsExpanded = false;
                }
                else
                {
                    ContextMenuClickedGroup.IsExpanded = true;
                }
            }


        }
        /// <summary>
        /// To handle group selection change in the group combobox
        /// </summary>
        /// <param name="sender"> sender</param>
        /// <param name="e">event args</param>
        private void GroupCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection makes UpdateGroupComboBox run; a real selection is kept in
                // SelectedGrop.
                var SelectedText = GroupCombobox.SelectedItem as GroupNameID;
                if (SelectedText == null)
                {
                    UpdateGroupComboBox();
                }
                else
                {
                    SelectedGrop = SelectedText;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// To handle selectionchanged over the group list data.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void HostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Function to send add computer request 
        /// </summary>
        /// <param name="machineName">machine name</param>
        public void SendAddEmailAlert(string machineName)
        {
            // Returns at once for an empty name; otherwise the request runs on a new STA thread so
            // the caller is not blocked. The thread is not marked background, so it keeps the
            // process alive until it finishes. This catch covers only creating and starting the
            // thread; errors in the request itself are handled in SendAddEmailAlertRequest.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            try
            {
                Thread emlthrd = new Thread(delegate ()
                {
                    SendAddEmailAlertRequest(machineName);
                });
                emlthrd.SetApartmentState(ApartmentState.STA);
                emlthrd.Start();
            }

            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Error While Sending add computer email alert. Exception : " + exp);
            }
        }
        /// <summary>
        /// Function to process the add email request
        /// </summary>
        /// <param name="machineName">machine name</param>
        private void SendAddEmailAlertRequest(string machineName)
        {
            // Success needs both a true result from AddComputer and a non-empty response, and the
            // response is logged either way. Exceptions are logged rather than thrown, since
            // nothing on this thread would catch them.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            String response = string.Empty;
            try
            {
                EmailAlerts obj = new EmailAlerts();
                if (obj.AddComputer(machineName, ref response) && !string.IsNullOrEmpty(response))
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status for add computer alert  ,Result : " + response);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for add computer alert ,Result : " + response);
                }
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Error while sending email alert for add computer alert, Error : " + exp.ToString());
            }
        }
    }
}
