/*
 * Keeps the grouped computer list in step with group add, rename and delete, and decides which
 * groups and computers pass the current filter. Two collections are kept:
 * ClonedObsColGrpHostListData holds each group with all its computers, while
 * Ent_ObsColGrpHostListData holds copies trimmed by Searchtext and by the "List" value in the
 * "General Settings" section of ini. The add, rename and delete methods run on the application
 * dispatcher and follow one order: update lstGroupNameID, then the full list, then the filtered
 * list. Rename and delete then call UpdateEmptyAndGroupList when every named panel is collapsed.
 * The filter helpers share one rule: with an empty search and a "List" value of "0", everything
 * passes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region OBS-UI-Drag N Drop implementation

        /// <summary>
        /// Returns a computer's position in a flat count over every child of every group, or -1
        /// when nothing matches or an error is logged. Example: with groups holding 2 and 3
        /// children, the second child of the second group gives 3. On a duplicate match the last
        /// one wins, because returnindex is overwritten on each hit.
        /// </summary>
        private int GetIndexOfHostItem(string MachineID, string UserTopic, string CurrentGroupName)
        {
            // Starts at -1 so that the first child visited increments it to position 0.
            int index = -1;
            int returnindex = -1;
            try
            {
                // In user mode the match also needs UserTopic, and groups are walked in collection
                // order rather than by index.
                if (App.IsUser)
                {
                    ClonedObsColGrpHostListData.ForEach(x =>
                    {
                        x.Children.ToList().ForEach(y =>
                        {
                            index++;
                            if (y.MachineID == MachineID && y.CurrentGroupName == CurrentGroupName && y.UserTopic == UserTopic)
                            {
                                returnindex = index;
                            }

                        });
                    });
                }
                else
                {
                    // OrderBy is a stable sort, so groups with equal index keep their collection
                    // order in the count.
                    ClonedObsColGrpHostListData.OrderBy(a => a.index).ToList().ForEach(x =>
                    {
                        x.Children.ToList().ForEach(y =>
                        {
                            index++;
                            if (y.MachineID == MachineID && y.CurrentGroupName == CurrentGroupName)
                            {
                                returnindex = index;
                            }

                        });
                    });
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetIndexOfHostItem : " + ex.ToString());
            }
            return returnindex;
        }

        /// <summary>
        /// Decides whether one computer passes the current filter. With an empty search it checks
        /// only the status setting. With a search it checks group and machine names, plus the
        /// status when the setting is not "0". Example: with search "Lab", setting "0", machine
        /// "Lab-PC" in group "Office", the lowercased pattern "lab" is found in the machine name
        /// and the result is true. A thrown exception is logged and gives false.
        /// </summary>
        public bool IsHostMatchWithEntCollection(string MachineName, string CurrentGroupName, int MachineStatus)
        {
            try
            {
                // Searchtext is read once so that every check in this call uses the same pattern.
                string searchpattern = Searchtext;
                string type = ini.Read("List", "General Settings");
                if (string.IsNullOrEmpty(searchpattern))
                {
                    if (type == "0")
                    {
                        return true;
                    }
                    else
                    {
                        return IsHostMatchMachineStatus(type, MachineStatus);
                    }
                }
                else
                {
                    // The pattern is lowercased only here; IsHostMatchSearch lowercases just the
                    // names, so it depends on this step.
                    searchpattern = searchpattern.ToLower();
                    if (type == "0")
                    {
                        return IsHostMatchSearch(searchpattern, CurrentGroupName, MachineName);
                    }
                    else
                    {
                        return (IsHostMatchMachineStatus(type, MachineStatus) && IsHostMatchSearch(searchpattern, CurrentGroupName, MachineName));
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ QueryGroupsAndMachinces [" + ex.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Decides whether a group header passes the filter. When a search is set, a group passes
        /// if its name holds the pattern or it has any children; its children are not tested
        /// against the pattern here. With an empty search and a setting other than "0", only groups
        /// that have children pass. Every other path, including a logged exception, ends at false.
        /// </summary>
        public bool IsGroupMatchWithEntCollection(GroupListDataModel sGroupItem)
        {
            try
            {
                string searchpattern = Searchtext;
                string type = ini.Read("List", "General Settings");
                if (string.IsNullOrEmpty(searchpattern))
                {
                    if (type == "0")
                    {
                        return true;
                    }
                    else
                    {
                        if (sGroupItem.Children.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    searchpattern = searchpattern.ToLower();

                    if (sGroupItem.CurrentGroupName.ToLower().Contains(searchpattern))
                    {
                        return true;

                    }
                    if (sGroupItem.Children.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ QueryGroupsAndMachinces [" + ex.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// A negative value from GetMachinceIType never matches. Otherwise MachineStatus must equal
        /// it exactly.
        /// </summary>
        private bool IsHostMatchMachineStatus(string type, int MachineStatus)
        {
            int itype = GetMachinceIType(type);
            if (itype >= 0)
            {
                if (MachineStatus == itype)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Either name being null throws on ToLower. In IsHostMatchWithEntCollection that exception
        /// is caught, logged and turned into false.
        /// </summary>
        private bool IsHostMatchSearch(string searchpattern, string CurrentGroupName, string MachineName)
        {
            if (CurrentGroupName.ToLower().Contains(searchpattern) || MachineName.ToLower().Contains(searchpattern))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the recently accessed entries. It takes CompleteHostList items whose
        /// HostRecentAccessTime is set, puts them newest first and cuts them to
        /// GetGroupDisplayCount(). Each one is then copied through Host_DeepCopy under the
        /// RECENTLY_ACCESSED name. A failure on one item is logged and only that item is skipped. A
        /// failure in the query itself returns the list built so far.
        /// </summary>
        private System.Collections.Generic.List<GroupListDataModel> GetRecentHostListDeepCopy()
        {
            System.Collections.Generic.List<ObriTo.GroupListDataModel> lstRecentGroupitems = new System.Collections.Generic.List<ObriTo.GroupListDataModel>();
            System.Collections.Generic.List<ObriTo.GroupListDataModel> lstRecentToDisplay = new System.Collections.Generic.List<ObriTo.GroupListDataModel>();
            try
            {
                // Distinct runs after Take, so removing duplicates can leave fewer items than the
                // display count.
                lstRecentToDisplay = (from x in CompleteHostList.Where(x => x != null && x.HostRecentAccessTime != default(DateTime))
                                      orderby x.HostRecentAccessTime descending
                                      select x).Take(GetGroupDisplayCount()).Distinct().ToList();
                if (lstRecentToDisplay != null && lstRecentToDisplay.Count > 0)
                {
                    foreach (var item in lstRecentToDisplay)
                    {
                        try
                        {
                            // Group users skip items whose group_info is "-1"; those items get no
                            // recent entry.
                            if (App.IsGroupUser && item.group_info == "-1")
                            {
                                continue;
                            }
                            var newHostItem = item.Host_DeepCopy(ObriTo.Properties.strings.RECENTLY_ACCESSED);
                            if (newHostItem != null)
                            {
                                lstRecentGroupitems.Add(newHostItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Error in Deep copy , Error : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error in Creating deepcopy of recently accessed list,Error : " + ex.ToString());
            }
            return lstRecentGroupitems;
        }


        /// <summary>
        /// Invoke blocks until the dispatcher has run the body. Any exception inside it is
        /// swallowed without logging. When lstGroupNameID is empty, the first group triggers a full
        /// rebuild. Otherwise the group is appended to both lists.
        /// </summary>
        private void AddNewGroupToObsCollection(GroupObject rootObject)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    if (lstGroupNameID.Count == 0)
                    {
                        //add default group                            
                        GroupNameID sDefaultGroup = new GroupNameID();
                        sDefaultGroup.team_id = rootObject.team_id;
                        sDefaultGroup.team_name = rootObject.team_name;
                        sDefaultGroup.team_user = rootObject.team_user;
                        sDefaultGroup.team_computer = rootObject.team_computer;
                        lstGroupNameID.Add(sDefaultGroup);
                        lstGroupNameID = lstGroupNameID;
                        System.Collections.Generic.List<GroupListDataModel> ExpandedViewListitems = new System.Collections.Generic.List<GroupListDataModel>();
                        // Expanded groups are captured before MapComputersToGroups replaces the
                        // collection, and are re-expanded by CurrentGroupName afterwards, so a
                        // user's open groups stay open across the rebuild.
                        var lstIsExpandedItems = ClonedObsColGrpHostListData.Where(x => x.IsExpanded).ToList();
                        ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);
                        // After the rebuild, each group with index 0 is marked selected.
                        ClonedObsColGrpHostListData.Where(x => x.index == 0).ToList().ForEach(y =>
                        {
                            y.IsSelected = true;
                        });
                        lstIsExpandedItems.ForEach(x =>
                        {
                            ClonedObsColGrpHostListData.Where(y => y.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(z =>
                            {
                                z.IsExpanded = true;
                            });
                        });
                        if (App.ProductName == "RemotePC")
                        {
                            SetupUAccessForNoHost.Visibility = System.Windows.Visibility.Collapsed;
                            SetupUAccessForNoHostGroup.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        QueryGroupsAndMachinces(true, false, false);

                    }
                    else
                    {
                        // The duplicate check below relies on how GroupNameID compares for
                        // equality, because newGrp is a fresh object.
                        GroupNameID newGrp = GroupObjectToID(rootObject);
                        if (!lstGroupNameID.Contains(newGrp))
                        {
                            lstGroupNameID.Add(newGrp);
                            lstGroupNameID = lstGroupNameID;
                            GroupListDataModel newGroup = ConstructNewGroup(rootObject);
                            if (!ClonedObsColGrpHostListData.Contains(newGroup))
                            {
                                ClonedObsColGrpHostListData.Add(newGroup);
                            }
                            GroupListDataModel deepCopyEntNewGroup = new GroupListDataModel();
                            // The filtered list receives the object returned by Host_DeepCopy
                            // instead of newGroup itself, which stays in
                            // ClonedObsColGrpHostListData.
                            deepCopyEntNewGroup = newGroup.Host_DeepCopy(newGroup.CurrentGroupName);
                            if (IsGroupMatchWithEntCollection(deepCopyEntNewGroup) && !Ent_ObsColGrpHostListData.Contains(deepCopyEntNewGroup))
                            {
                                // GetTopIndex places the new group after the entries that have a
                                // negative index.
                                Ent_ObsColGrpHostListData.Insert(GetTopIndex(), deepCopyEntNewGroup);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }


        /// <summary>
        /// Copies the four team fields of a server group object into a GroupNameID.
        /// </summary>
        private static GroupNameID GroupObjectToID(GroupObject rootObject)
        {
            return new GroupNameID()
            {
                team_id = rootObject.team_id,
                team_name = rootObject.team_name,
                team_user = rootObject.team_user,
                team_computer = rootObject.team_computer
            };
        }

        /// <summary>
        /// Builds an empty group header with index 0 and IsGroup set. Sub users, whose "SubUser"
        /// key for Username reads "1", get a collapsed edit button. Other groups get a visible
        /// button unless they carry the RECENTLY_ACCESSED name, in which case EditButtonVisibility
        /// keeps its default.
        /// </summary>
        private GroupListDataModel ConstructNewGroup(GroupObject rootObject)
        {
            GroupListDataModel newGroup = new GroupListDataModel();
            System.Collections.Generic.List<GroupListDataModel> dummyGrpchild = new System.Collections.Generic.List<GroupListDataModel>();
            newGroup.group_name = rootObject.team_name;
            newGroup.CurrentGroupName = rootObject.team_name;
            newGroup.index = 0;
            newGroup.IsGroup = true;
            try
            {
                // If conversion throws, the exception is swallowed and Groupinfonumber keeps its
                // default.
                newGroup.Groupinfonumber = Convert.ToInt32(rootObject.team_id);
            }
            catch (Exception)
            {
            }
            newGroup.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(dummyGrpchild);
            if (ini.Read("SubUser", Username) == "1")
            {
                newGroup.EditButtonVisibility = System.Windows.Visibility.Collapsed;
            }
            else if (newGroup?.group_name != ObriTo.Properties.strings.RECENTLY_ACCESSED)
            {
                newGroup.EditButtonVisibility = System.Windows.Visibility.Visible;
            }
            // The new group has no children, so this always yields " (0)".
            newGroup.HostListCount = " (" + newGroup.Children.Count.ToString() + ")";
            return newGroup;
        }

        /// <summary>
        /// Renames a group in all three places. lstGroupNameID entries with the old name are
        /// replaced by one new entry. In the filtered list the old header is removed and its
        /// selected and expanded state is carried to a freshly filtered copy of the full-list
        /// group. Entries in the full list are then renamed in place and selected.
        /// </summary>
        private void RenameGroupFromObsCollection(GroupObject rootObject)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                System.Collections.Generic.List<GroupNameID> toRemove = new System.Collections.Generic.List<GroupNameID>();
                lstGroupNameID.Where(x => x.team_name == rootObject.team_oldname).ToList().ForEach(x =>
                {
                    if (lstGroupNameID.Contains(x))
                    {
                        lstGroupNameID.Remove(x);
                    }
                });
                GroupNameID newGrp = GroupObjectToID(rootObject);
                lstGroupNameID.Add(newGrp);
                lstGroupNameID = lstGroupNameID;


                bool isExpanded = false;
                bool isselected = false;

                GroupListDataModel OldEntGroupItem = null;
                // If several headers carry the old name, the last one found is removed and the
                // others stay.
                Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == rootObject.team_oldname && x.CurrentGroupName != null).ToList().ForEach(a =>
                {
                    OldEntGroupItem = a;
                });
                if (OldEntGroupItem != null)
                {
                    Ent_ObsColGrpHostListData.Remove(OldEntGroupItem);
                    isselected = OldEntGroupItem.IsSelected;
                    isExpanded = OldEntGroupItem.IsExpanded;

                }
                else
                {
                    // With no old header, the new one is expanded only when the filter lets every
                    // computer through.
                    if (IsEntListAllComputers())
                        isExpanded = true;
                }
                GroupListDataModel OldCloneGroupItem = null;
                // The copy must be taken here, while the full list still holds the old name. The
                // in-place rename further down would make this lookup by team_oldname find
                // nothing.
                ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == rootObject.team_oldname && x.CurrentGroupName != null).ToList().ForEach(a =>
                {
                    OldCloneGroupItem = a.Host_DeepCopy(a.CurrentGroupName);
                });
                if (OldCloneGroupItem != null)
                {
                    OldCloneGroupItem.group_name = rootObject.team_name;
                    OldCloneGroupItem.CurrentGroupName = rootObject.team_name;
                    OldCloneGroupItem.index = 0;
                    OldCloneGroupItem.Groupinfonumber = Convert.ToInt32(rootObject.team_id);
                    OldCloneGroupItem.Children.ToList().ForEach(a =>
                    {
                        a.CurrentGroupName = rootObject.team_name;
                    });
                    // GetMatchedGroupWithChild returns null when no child passes the filter, and
                    // the renamed group then stays out of the filtered list.
                    OldCloneGroupItem = GetMatchedGroupWithChild(OldCloneGroupItem);
                    if (OldCloneGroupItem != null)
                    {
                        OldCloneGroupItem.IsSelected = isselected;
                        OldCloneGroupItem.IsExpanded = isExpanded;
                        Ent_ObsColGrpHostListData.Insert(GetTopIndex(), OldCloneGroupItem);
                    }
                }
                System.Collections.Generic.List<GroupListDataModel> ForUpdateNotificationClonedObjCol = new System.Collections.Generic.List<GroupListDataModel>();
                // Matching is by the old name, so each full-list group that still carries it gets
                // the new name, index 0 and the new Groupinfonumber, and its children follow.
                ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == rootObject.team_oldname && x.CurrentGroupName != null).ToList().ForEach(x =>
                {
                    int indx = ClonedObsColGrpHostListData.IndexOf(x);
                    if (indx != -1)
                    {
                        ClonedObsColGrpHostListData[indx].group_name = rootObject.team_name;
                        ClonedObsColGrpHostListData[indx].CurrentGroupName = rootObject.team_name;
                        ClonedObsColGrpHostListData[indx].index = 0;
                        ClonedObsColGrpHostListData[indx].Groupinfonumber = Convert.ToInt32(rootObject.team_id);
                        ClonedObsColGrpHostListData[indx].Children.ToList().ForEach(a =>
                        {
                            a.CurrentGroupName = rootObject.team_name;
                        });
                        ClonedObsColGrpHostListData[indx].IsSelected = true;
                    }
                });
                // The list is refreshed only while all seven of these panels are collapsed.
                if (ConfigurePromptGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed)
                {
                    var SerachText = Searchtext;
                    UpdateEmptyAndGroupList(Ent_ObsColGrpHostListData, SerachText);
                }
            }));
        }

        /// <summary>
        /// Counts the entries with a negative index. Example: two such entries give 2, so an insert
        /// lands third. The count equals the right insert position only while those entries sit at
        /// the front.
        /// </summary>
        private int GetTopIndex()
        {
            return Ent_ObsColGrpHostListData.Where(x => x.index < 0).Count();
        }

        /// <summary>
        /// Returns GroupItem with its Children replaced by the filtered set, or null. Callers pass
        /// copies because the change is made in place. A null result comes when no child survives,
        /// when GetMachinceIType is negative, or when an exception is logged. Example: with search
        /// "dev", setting "0" and group "Office" holding "Dev-1" and "HR-2", the name test fails,
        /// so only Dev-1 is kept.
        /// </summary>
        public GroupListDataModel GetMatchedGroupWithChild(GroupListDataModel GroupItem)
        {
            try
            {
                string searchpattern = Searchtext;
                string type = ini.Read("List", "General Settings");
                if (string.IsNullOrEmpty(searchpattern))
                {
                    if (type == "0")
                    {
                        // An empty search with setting "0" returns the group unchanged, including
                        // a group with no children.
                        return GroupItem;
                    }
                    else
                    {
                        int itype = GetMachinceIType(type);
                        if (itype >= 0)
                        {
                            System.Collections.Generic.List<GroupListDataModel> matchedchild = new System.Collections.Generic.List<GroupListDataModel>();
                            matchedchild = GroupItem.Children.ToList().Where(y => y.MachineStatus == itype).ToList();
                            if (matchedchild.Count > 0)
                            {
                                GroupItem.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(matchedchild);
                                return GroupItem;
                            }
                        }
                    }
                }
                else
                {
                    searchpattern = searchpattern.ToLower();
                    if (type == "0")
                    {
                        // A group whose name matches keeps all its children.
                        if (GroupItem.CurrentGroupName.ToLower().Contains(searchpattern))
                        {
                            return GroupItem;
                        }
                        else
                        {
                            System.Collections.Generic.List<GroupListDataModel> matchedchild = new System.Collections.Generic.List<GroupListDataModel>();
                            matchedchild = GroupItem.Children.ToList().Where(y => y.MachineName.ToLower().Contains(searchpattern)).ToList();
                            if (matchedchild.Count > 0)
                            {
                                GroupItem.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(matchedchild);
                                return GroupItem;
                            }
                        }
                    }
                    else
                    {
                        int itype = GetMachinceIType(type);
                        if (itype >= 0)
                        {
                            // When a status setting is active, a matching group name lifts only
                            // the name test; its children must still match the status.
                            if (GroupItem.CurrentGroupName.ToLower().Contains(searchpattern))
                            {
                                System.Collections.Generic.List<GroupListDataModel> matchedchild = new System.Collections.Generic.List<GroupListDataModel>();
                                matchedchild = GroupItem.Children.ToList().Where(y => y.MachineStatus == itype).ToList();
                                if (matchedchild.Count > 0)
                                {
                                    GroupItem.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(matchedchild);
                                    return GroupItem;
                                }
                            }
                            else
                            {
                                System.Collections.Generic.List<GroupListDataModel> matchedchild = new System.Collections.Generic.List<GroupListDataModel>();
                                // With a search set and a name that does not match, each child
                                // must pass both the name test and the status test.
                                matchedchild = GroupItem.Children.ToList().Where(y => y.MachineName.ToLower().Contains(searchpattern) && y.MachineStatus == itype).ToList();
                                if (matchedchild.Count > 0)
                                {
                                    GroupItem.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(matchedchild);
                                    return GroupItem;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetMatchedGroupWithChild [" + ex.ToString() + "]");
            }
            return null;
        }


        /// <summary>
        /// Removes a group from lstGroupNameID, the full list and the filtered list, and moves its
        /// computers into the DEFAULT group. In the full list, the deleted group's children are
        /// merged into every DEFAULT group and sorted there. In the filtered list, a renamed and
        /// filtered copy of DEFAULT supplies the computers to add to the DEFAULT header, which is
        /// created if absent.
        /// </summary>
        private void DeleteGroupFromObsCollection(string team_name)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                System.Collections.Generic.List<GroupNameID> toRemove = new System.Collections.Generic.List<GroupNameID>();
                lstGroupNameID.Where(x => x.team_name == team_name).ToList().ForEach(x =>
                {
                    if (lstGroupNameID.Contains(x))
                    {
                        lstGroupNameID.Remove(x);
                    }
                });
                lstGroupNameID = lstGroupNameID;

                System.Collections.Generic.List<GroupListDataModel> deletedGroupitems = new System.Collections.Generic.List<GroupListDataModel>();

                deletedGroupitems = ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == team_name).ToList();
                GroupListDataModel OldCloneGroupItem = null;
                // The default group is copied here, and copied again after the merge below, so
                // the copy merged into the display list also holds the deleted group's computers.
                ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.DEFAULT && x.CurrentGroupName != null).ToList().ForEach(a =>
                {
                    OldCloneGroupItem = a.Host_DeepCopy(a.CurrentGroupName);
                });
                deletedGroupitems.ForEach(x =>
                {
                    if (ClonedObsColGrpHostListData.Contains(x))
                    {
                        ClonedObsColGrpHostListData.Remove(x);
                        // The deleted group's children join DEFAULT's children, are sorted by
                        // SortMachincesList, and then CheckSelfMachine runs on the updated group.
                        ClonedObsColGrpHostListData.Where(y => y.CurrentGroupName == ObriTo.Properties.strings.DEFAULT).ToList().ForEach(z =>
                        {
                            System.Collections.Generic.List<GroupListDataModel> defaultchidren = new System.Collections.Generic.List<GroupListDataModel>();
                            System.Collections.Generic.List<GroupListDataModel> delchidren = new System.Collections.Generic.List<GroupListDataModel>();
                            defaultchidren = z.Children.ToList();
                            delchidren = x.Children.ToList();
                            defaultchidren.AddRange(delchidren);
                            defaultchidren = SortMachincesList(defaultchidren);
                            z.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(defaultchidren);
                            z.CheckSelfMachine();
                            OldCloneGroupItem = z.Host_DeepCopy(z.CurrentGroupName);
                        });
                    }
                });

                // If several headers carry the name, only the last one found is removed.
                GroupListDataModel DeleteGroupItem = null;
                Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == team_name).ToList().ForEach(y =>
                {
                    DeleteGroupItem = y;
                });

                if (DeleteGroupItem != null)
                {
                    Ent_ObsColGrpHostListData.Remove(DeleteGroupItem);
                }
                if (OldCloneGroupItem != null)
                {
                    // The copy is forced to the DEFAULT name with index 0 and Groupinfonumber -1,
                    // and its children are renamed too. This way, name matching in
                    // GetMatchedGroupWithChild tests DEFAULT rather than any earlier name.
                    OldCloneGroupItem.group_name = ObriTo.Properties.strings.DEFAULT;
                    OldCloneGroupItem.CurrentGroupName = ObriTo.Properties.strings.DEFAULT;
                    OldCloneGroupItem.index = 0;
                    OldCloneGroupItem.Groupinfonumber = -1;
                    OldCloneGroupItem.Children.ToList().ForEach(a =>
                    {
                        a.CurrentGroupName = ObriTo.Properties.strings.DEFAULT;
                    });

                    OldCloneGroupItem = GetMatchedGroupWithChild(OldCloneGroupItem);
                    if (OldCloneGroupItem != null)
                    {
                        // When the filtered list has no DEFAULT header, one is made from
                        // Ent_DeepCopy with its children emptied and set expanded. The loop below
                        // then fills it.
                        if (Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.DEFAULT).Count() == 0)
                        {
                            //add group if not exist
                            GroupListDataModel grouptobeadded = null;
                            ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.DEFAULT).ToList().ForEach(y =>
                            {
                                grouptobeadded = y.Ent_DeepCopy(y.CurrentGroupName);
                            });
                            if (grouptobeadded != null)
                            {
                                grouptobeadded.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>();
                                grouptobeadded.IsExpanded = true;
                                //Sorting The List based on index
                                System.Collections.Generic.List<int> data = Ent_ObsColGrpHostListData.Select(x => x.index).ToList();
                                // Example: existing indexes -1, 0 and 2 plus the new header's 0
                                // sort to -1, 0, 0, 2. IndexOf returns 1, so the header goes to
                                // position 1. This holds only if the filtered list is already
                                // ordered by index.
                                data.Add(grouptobeadded.index);
                                data.Sort();
                                int indx = data.IndexOf(grouptobeadded.index);
                                Ent_ObsColGrpHostListData.Insert(indx, grouptobeadded);
                            }
                        }


                        Ent_ObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.DEFAULT).ToList().ForEach(y =>
                        {
                            System.Collections.Generic.List<GroupListDataModel> childerns = new System.Collections.Generic.List<GroupListDataModel>();
                            childerns = y.Children.ToList();
                            OldCloneGroupItem.Children.ToList().ForEach(x =>
                            {
                                // Children already present by Contains are not added twice.
                                if (!childerns.Contains(x))
                                {
                                    childerns.Add(x);
                                }
                            });
                            childerns = SortMachincesList(childerns);
                            y.Children = new System.Collections.ObjectModel.ObservableCollection<GroupListDataModel>(childerns);
                            y.CheckSelfMachine();
                        });
                    }
                }
                //if this is last group being deleted and recently accessed does not have any  items
                if (lstGroupNameID.Count == 0 && CompleteHostList.Count == 0)
                {
                    // Both lists are emptied so that no DEFAULT or recent entry is left behind
                    // once nothing remains.
                    ClonedObsColGrpHostListData.Clear();
                    Ent_ObsColGrpHostListData.Clear();
                }

                if (ConfigurePromptGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed)
                {
                    var SerachText = Searchtext;
                    UpdateEmptyAndGroupList(Ent_ObsColGrpHostListData, SerachText);
                }
            }));
        }

        /// <summary>
        /// Returns true only when the search is empty and the "List" setting is "0"; a logged
        /// exception gives false.
        /// </summary>
        public bool IsEntListAllComputers()
        {
            try
            {
                string searchpattern = Searchtext;
                string type = ini.Read("List", "General Settings");
                if (string.IsNullOrEmpty(searchpattern))
                {
                    if (type == "0")
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsEntListAllComputers [" + ex.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Swaps in HostMachine when it refers to the same computer as the held context item, so
        /// later actions see the newer object. In user mode UserTopic must also match, as in
        /// GetIndexOfHostItem. A null context item leaves everything unchanged.
        /// </summary>
        private void EditContextMenuClickedItem(GroupListDataModel HostMachine)
        {
            if (ContextMenuClickedItem != null)
            {
                if (App.IsUser)
                {
                    if ((HostMachine.MachineID == ContextMenuClickedItem.MachineID) && (HostMachine.UserTopic == ContextMenuClickedItem.UserTopic))
                    {
                        ContextMenuClickedItem = HostMachine;

                    }
                }
                else
                {
                    if (HostMachine.MachineID == ContextMenuClickedItem.MachineID)
                    {
                        ContextMenuClickedItem = HostMachine;
                    }
                }
            }
        }

        /// <summary>
        /// Rename replaces the header object in Ent_ObsColGrpHostListData, so a held reference can
        /// point at a removed entry. The lookup by Groupinfonumber re-points it at the current
        /// entry and refreshes GroupName. If several match, the last one wins; if none match,
        /// nothing changes.
        /// </summary>
        private void EditContextMenuClickedGroup()
        {
            if (ContextMenuClickedGroup != null)
            {
                Ent_ObsColGrpHostListData.Where(x => x.Groupinfonumber == ContextMenuClickedGroup.Groupinfonumber).ToList().ForEach(y =>
                {
                    ContextMenuClickedGroup = y;
                    GroupName = y.CurrentGroupName;

                });
            }
        }
        #endregion
    }
}
