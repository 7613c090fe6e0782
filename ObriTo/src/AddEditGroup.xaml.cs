/*
 * A window that creates a computer group, renames or deletes it, and moves computers between that
 * group and other groups, with each change posted to a web service as a URL-encoded form. The
 * editing constructor picks add or edit mode from whether a group name is given. In add mode the
 * lists stay disabled until AddPostRequest succeeds and turns the window into edit mode for the
 * new group. Selection handlers fill several shared lists of picked machines, which LeftMove_Click
 * and RightMove_Click reduce to de-duplicated machine ID lists for MoveComputerToGroup. Successful
 * add, rename and delete replies update the group lists held by the RemotePCSuit instance and set
 * a named system-wide event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Web;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for AddEditGroup.xaml
    /// </summary>
    public partial class AddEditGroup : Window, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Owner of the shared group data (lstGroupNameID, GroupNamesList,
        /// OriginalObsColGrpHostListData, GroupCombobox); only the editing constructor sets it, so
        /// every member that touches it needs that constructor to have run first.
        /// </summary>
        private RemotePCSuit rpcSuite;
        private bool _hideRequest;
        /// <summary>
        /// Settings file that supplies the stored user name and the two access tokens placed in
        /// every request body; AddPostRequest also writes to it.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        UIElement _parent;

        private Dictionary<string, ObservableCollection<GroupListDataModel>> groupDr = new Dictionary<string, ObservableCollection<GroupListDataModel>>();
        /// <summary>
        /// Machines picked in the tree or the left list that LeftMove_Click moves into the group
        /// being edited; filled by both HostListView_SelectionChanged overloads and
        /// SelectedNodes_CollectionChanged, and cleared after each left move and on exit.
        /// </summary>
        private List<GroupListDataModel> hostListForMovingToEditGroup = new List<GroupListDataModel>();
        /// <summary>
        /// Machines selected in SelectedHostListView, the list of the edited group's members;
        /// RightMove_Click sends these to the group chosen on the right.
        /// </summary>
        private List<GroupListDataModel> hostListForMovingToSelectedGroup = new List<GroupListDataModel>();
        /// <summary>
        /// Scratch list shared by SelectedHostListView_SelectionChanged, where it keeps the
        /// previous selection, and LeftMove_Click, where it holds de-duplicated right-hand picks;
        /// each of them clears it before use, so its contents only hold until the next call of
        /// either one.
        /// </summary>
        private List<GroupListDataModel> hostListForMovingToSelectedGroupCopy = new List<GroupListDataModel>();
        /// <summary>
        /// Items currently selected in RightSideSelectedHostListView, rebuilt on every selection
        /// change there and moved into the edited group by LeftMove_Click.
        /// </summary>
        private List<GroupListDataModel> RightSideSelectedListViewItems = new List<GroupListDataModel>();
        private List<GroupListDataModel> RighthandMovedList = new List<GroupListDataModel>();
        /// <summary>
        /// Name of the group being edited; empty in add mode until AddPostRequest gets a reply, set
        /// to the new name after a rename, and used trimmed as the target of left moves.
        /// </summary>
        private string editGroupName = string.Empty;
        private string _selectedGroupname = string.Empty;
        ObservableCollection<GroupListDataModel> WithoutSelectedgroup;
        ObservableCollection<GroupListDataModel> ModifiedList;
        DispatcherTimer Timer;

        /// <summary>
        /// "L" or "R", set by the arrow that was clicked last.
        /// </summary>
        private string MoveDirection = string.Empty;
        /// <summary>
        /// Name captured when rename mode starts in EditGroup_MouseDown; SaveButton_Click compares
        /// it with Newgroupname to decide whether a rename is needed.
        /// </summary>
        private string Oldgroupname = string.Empty;
        /// <summary>
        /// Latest text of EditGroupNameBox while it holds 1 to 20 characters, kept current by
        /// EditGroup_TextChanged.
        /// </summary>
        private string Newgroupname = string.Empty;
        /// <summary>
        /// Target group of right moves; as a field it keeps its value between RightMove_Click
        /// calls, so the last target is used again when no new group is chosen, and Exit_Click
        /// resets it.
        /// </summary>
        private string groupName = string.Empty;

        /// <summary>
        /// Static, so every window instance shares the latest connectivity result; it starts true
        /// so no warning appears before the first timer tick.
        /// </summary>
        public static bool bInternet = true;
        ObservableCollection<TreeItemViewModel> _SelectedNodes;


        #endregion

        #region Events


        /// <summary>
        /// Raised by NotifyPropertyChanged for SelectedGroupname and SelectedNodes so bindings in
        /// the XAML reread those values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event while no binding or handler has subscribed.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AddEditGroup"/> class.
        /// </summary>
        public AddEditGroup()
        {
            try
            {
                InitializeComponent();

                // Only this constructor starts the connectivity timer; a DispatcherTimer ticks on
                // the UI thread, which is why IsConnectedtoInternet can set ResultDes without
                // marshalling.
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(5);
                Timer.Tick += IsConnectedtoInternet;
                Timer.Start();
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, so the window can still appear with partly
                // built state.
                RPCSuiteLog.WriteLogFile("Exception @ AddEditGroup [" + ex.ToString() + "]");
            }
            
        }

        /// <summary>
        /// Windows Internet API call that reports whether the machine has a network connection; the
        /// flags it returns are not examined here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private extern static bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        void IsConnectedtoInternet(object sender, EventArgs e)
        {
            // Hides the message area first and shows it again in red only when the check fails, so
            // a restored connection clears the warning on the next tick; every tick also hides
            // whatever other message ResultDes held.
            ResultDes.Visibility = System.Windows.Visibility.Collapsed;
            int desc;
            bInternet = InternetGetConnectedState(out desc, 0);
            if (!bInternet)
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text = Properties.strings.String_NoInternetConnection;
                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Editing constructor: rpc supplies the shared group data, Selectedgroup supplies the
        /// members listed in edit mode, and an empty or null Editgroupname selects add mode.
        /// </summary>
        public AddEditGroup(Window parent, RemotePCSuit rpc, GroupListData Selectedgroup, string Editgroupname)
        {
            InitializeComponent();
            // SelectedNodes is created and subscribed before the try block, so tree selection
            // handling works even if later setup throws.
            SelectedNodes = new ObservableCollection<TreeItemViewModel>();
            SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;
            try
            {
                rpcSuite = rpc;

                var result = rpcSuite.OriginalObsColGrpHostListData.Any(x => x.Children.Count > 1000);
                // Blue feedback colour (ARGB 255, 0, 113, 188) used for normal messages; error
                // paths switch the same text block to red.
                ResultDes.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));
                ResultDes.Visibility = Visibility.Collapsed;
                ResultDes.Text = string.Empty;
                editGroupName = Editgroupname;
                // Both arrows start with their disabled images; the selection handlers swap in the
                // active ones once something is picked.
                this.Visibility = Visibility.Visible;
                this.LeftMove.Visibility = Visibility.Collapsed;
                this.LeftDisabledMove.Visibility = Visibility.Visible;
                this.RightMove.Visibility = Visibility.Collapsed;
                this.RightDisabledMove.Visibility = Visibility.Visible;
                GroupListData g = new GroupListData();
                {
                    g.group_name = "All groups";
                };

                // A non-empty name means edit mode: the name box is locked and greyed, Save is
                // hidden until rename mode, and the group's members are listed.
                if (!string.IsNullOrEmpty(Editgroupname))
                {
                    AddGroupGrid.Opacity = 1;
                    OperationType.Text = Properties.strings.String_EditGroup;
                    EditAddInformation.Text = Properties.strings.String_AddRemoveComputersFromGroup;

                    #region Code to load List of computers in Selectedgroup and Groupname combobox 
                    EditGroupNameBox.Text = Editgroupname;
                    EditGroupNameBox.IsEnabled = false;
                    SaveButton.Visibility = Visibility.Collapsed;
                    //editgroup name textbox disable background 
                    EditGroupNameBox.Background = new SolidColorBrush(Color.FromRgb(214, 222, 228));
                    EditGroupNameBox.BorderBrush = new SolidColorBrush(Color.FromRgb(203, 220, 232));
                    EditGroupImage.BorderBrush = new SolidColorBrush(Color.FromRgb(203, 220, 232));
                    RightDisabledMove.Visibility = Visibility.Visible;
                    RightMove.Visibility = Visibility.Collapsed;
                    LeftDisabledMove.Visibility = Visibility.Visible;
                    LeftMove.Visibility = Visibility.Collapsed;


                    // The default group can't be renamed or deleted, so its edit and delete icons
                    // are hidden and disabled; any other group gets both, and IsDefault lets Enter
                    // trigger the edit icon.
                    if (Editgroupname != Properties.strings.DEFAULT)
                    {
                        EditGroupImage.IsDefault = true;
                        EditGroupImage.IsEnabled = true;
                        DeleteGroupImage.IsEnabled = true;
                        EditGroupImage.Visibility = Visibility.Visible;
                        DeleteGroupImage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        EditGroupImage.IsDefault = false;
                        EditGroupImage.IsEnabled = false;
                        DeleteGroupImage.IsEnabled = false;
                        EditGroupImage.Visibility = Visibility.Collapsed;
                        DeleteGroupImage.Visibility = Visibility.Collapsed;
                    }

                    // Members are shown sorted by status and then name, while ModifiedList keeps a
                    // separate copy in the group's original order.
                    SelectedHostListView.ItemsSource = OrderByStatusHostListData(Selectedgroup.Children.ToList());
                    ModifiedList = new ObservableCollection<GroupListDataModel>(Selectedgroup.Children);
                    AddButton.Visibility = Visibility.Collapsed;
                    // Passing false enables the lists and combo box (see DisableEnableGrid),
                    // because an existing group can take members straight away.
                    DisableEnableGrid(false);
                    // If this changes the selection it raises GroupNameComboBox_SelectionChanged,
                    // which lays out the right-hand side for the first entry.
                    GroupNameComboBox.SelectedIndex = 0;
                    #endregion
                }
                else
                {
                    // Add mode: only the name box and Add button are usable, and the group grid is
                    // faded to half opacity until the group exists on the server.
                    EditAddInformation.Text = Properties.strings.String_SelectAddComputersToGroup;
                    OperationType.Text = Properties.strings.String_CreateGroup;
                    AddButton.Visibility = Visibility.Visible;
                    // IsDefault lets the Enter key press Add, so typing a name and pressing Enter
                    // submits it.
                    AddButton.IsDefault = true;
                    EditGroupImage.Visibility = Visibility.Collapsed;
                    DeleteGroupImage.Visibility = Visibility.Collapsed;
                    SaveButton.Visibility = Visibility.Collapsed;
                    SaveButton.IsDefault = true;
                    EditGroupImage.IsEnabled = false;
                    EditGroupNameBox.Text = "";
                    EditGroupNameBox.IsReadOnly = false;
                    AddButton.IsEnabled = true;
                    AddGroupGrid.Opacity = 0.5;

                    List<GroupListData> resultList = new List<GroupListData>();

                    resultList = resultList.Select(i =>
                        {
                            i.Children = new ObservableCollection<GroupListDataModel>(i.Children.OrderBy(y => y.MachineName).ToList());
                            i.Children = new ObservableCollection<GroupListDataModel>(i.Children.OrderBy(y => y.MachineStatus).ToList());
                            i.Children = new ObservableCollection<GroupListDataModel>(i.Children.Reverse().ToList());
                          
                            return i;
                        }).ToList();

                   

                    var resultlist2 = resultList.Where(x => x.group_name == Properties.strings.DEFAULT).ToList();
                    if (resultlist2 != null)
                    {
                        if (resultlist2.Count > 0)
                        {
                            if (resultList.Contains(resultlist2[0]))
                            {
                                resultList.Remove(resultlist2[0]);
                            }
                            resultList.Insert(0, resultlist2[0]);
                        }
                        else
                        {
                            GroupListData g1 = new GroupListData();
                            {
                                g1.group_name = ObriTo.Properties.strings.DEFAULT;
                                g1.EditButtonVisibility = Visibility.Collapsed;
                            };
                            resultList.Insert(0, g1);
                        }
                    }

                    //Disable Left And Right Grids
                    EditGroupNameBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    // Passing true disables and greys the lists and combo box until AddPostRequest
                    // succeeds and calls DisableEnableGrid(false).
                    DisableEnableGrid(true);
                    EditGroupNameBox.IsEnabled = true;
                    // Focus goes to the name box, both as element focus and keyboard focus, so the
                    // user can type the new name at once.
                    EditGroupNameBox.Focus();
                    Keyboard.Focus(EditGroupNameBox);
                }


            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AddEditgroup [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sorts the Children of every group in place, in the same order as
        /// OrderByStatusHostListData, and returns the collection it was given; a null argument ends
        /// in the empty catch and null is returned.
        /// </summary>
        private ObservableCollection<GroupListData> SorteByStatus(ObservableCollection<GroupListData> _withoutSelectedgroup)
        {
            try
            {
                    foreach (var grp in _withoutSelectedgroup != null ? _withoutSelectedgroup.ToList() : null)
                    {
                        // Groups without children are left as they are.
                        if (grp != null && grp?.Children.Count > 0)
                        {
                            grp.Children = new ObservableCollection<GroupListDataModel>(grp.Children?.OrderBy(x => x.MachineName).ToList());
                            // The second sort runs over the name-sorted list, and LINQ ordering is
                            // stable, so names stay alphabetical within each status band.
                            grp.Children = new ObservableCollection<GroupListDataModel>(grp.Children?.OrderByDescending(x => x.MachineStatus == 1).ThenByDescending(x => x.MachineStatus == 2).ThenByDescending(x => x.MachineStatus == 0).ToList());
                        }
                    }
            }
            catch (Exception ex)
            {
            }

            return _withoutSelectedgroup;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Last group node picked in the tree, set by SelectedNodes_CollectionChanged;
        /// RightMove_Click falls back to it when the combo box names no usable group.
        /// </summary>
        public string LastSelectedGroupName { get; set; }

        /// <summary>
        /// Name of the group chosen in GroupNameComboBox; change notification is raised only when
        /// the value really differs.
        /// </summary>
        public string SelectedGroupname
        {
            get { return _selectedGroupname; }
            set
            {
                if (value != _selectedGroupname)
                {
                    _selectedGroupname = value;
                    this.NotifyPropertyChanged("SelectedGroupname");
                }
            }
        }

        /// <summary>
        /// Hides rather than closes the window, so the same instance and its state can be shown
        /// again.
        /// </summary>
        private void HideEditGroup()
        {
            _hideRequest = true;
            this.Visibility = Visibility.Hidden;
        }



        /// <summary>
        /// Clears the selection lists and the edited group's list source, rebinds the main window's
        /// group combo box to GroupNamesList so added, renamed or deleted names show there, then
        /// closes; Window_Closed and DeletePostRequest call it with null arguments.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            groupName = string.Empty;
            SelectedHostListView.ItemsSource = null;
            hostListForMovingToSelectedGroup.Clear();
            hostListForMovingToEditGroup.Clear();
            RightSideSelectedListViewItems.Clear();
            this.rpcSuite.GroupCombobox.ItemsSource = rpcSuite.GroupNamesList;
            if (ModifiedList != null)
            {
                ModifiedList.Clear();
            }

            this.Close();
        }

        private void EditGroupIconButton_Click(object sender, RoutedEventArgs e)
        {

        }


        private void GroupNameComboBox_Loaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Runs when the right-hand group choice changes: it reads the chosen name, drops any
        /// right-hand picks, and shows either the tree of all groups or a flat member list of the
        /// chosen group; each stage has its own try so one failure doesn't skip the rest.
        /// </summary>
        private void GroupNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so a failed read below leaves an empty name, which the third block
            // treats as having no selection.
            SelectedGroupname = string.Empty;
            try
            {
                // Items in the combo box are GroupListData, so the selected value is cast to read
                // its group_name.
                if (((ComboBox)sender).SelectedValue != null)
                {
                    SelectedGroupname = ((GroupListData)((ComboBox)sender).SelectedValue).group_name;
                   
                }
                else
                {
                    // With nothing selected the box falls back to index 0, which raises this
                    // handler again with that entry.
                    GroupNameComboBox.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
            }

            try
            {
                // Right-hand picks belong to the group shown before, so they are dropped and the
                // left arrow disabled.
                RightSideSelectedListViewItems?.Clear();
                LeftMove.Visibility = Visibility.Collapsed;
                LeftDisabledMove.Visibility = Visibility.Visible;
                SelectedNodes?.Clear();
            }
            catch (Exception ex)
            {
            }
            
            try
            {
                if (!string.IsNullOrEmpty(SelectedGroupname))
                {
                   
                    // "All groups" shows the tree so machines or a group node can be picked there;
                    // the right arrow stays disabled until a tree group gives a target.
                    if (((GroupListData)GroupNameComboBox.SelectedValue).group_name== "All groups")
                    {
                        this.GroupGrid.Visibility = Visibility.Visible;
                        this.RightSideSelectedListGrid.Visibility = Visibility.Collapsed;
                        RightMove.Visibility = Visibility.Collapsed;
                        RightDisabledMove.Visibility = Visibility.Visible;
                        RightSideSelectedListViewItems.Clear();
                    }
                    else
                    {
                        this.GroupGrid.Visibility = Visibility.Collapsed;
                        this.RightSideSelectedListGrid.Visibility = Visibility.Visible;


                        // Members are sorted by name, repeats dropped with Distinct using the
                        // model's equality, then ordered by status through
                        // OrderByStatusHostListData.
                        RightSideSelectedHostListView.ItemsSource =
                            OrderByStatusHostListData(((GroupListData)GroupNameComboBox.SelectedValue).Children.OrderBy(x => x.MachineName).ToList().Distinct().ToList());
                        // If members of the edited group were already selected, a concrete target
                        // now exists, so the right arrow is enabled.
                        if (hostListForMovingToSelectedGroup.Count > 0)
                        {
                            RightMove.Visibility = Visibility.Visible;
                            RightDisabledMove.Visibility = Visibility.Collapsed;
                        }
                       
                    }

                }
                else
                {
                    this.GroupGrid.Visibility = Visibility.Visible;
                    this.RightSideSelectedListGrid.Visibility = Visibility.Collapsed;
                    // With no usable name the window resets to the tree view, the
                    // available-computers header and the first entry.
                    this.RightSideHeader.Text = Properties.strings.String_AvailableComputers;
                    GroupNameComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex) 
            {
                // On failure the same reset as the empty-name branch runs and the exception is
                // logged.
                this.GroupGrid.Visibility = Visibility.Visible;
                this.RightSideSelectedListGrid.Visibility = Visibility.Collapsed;
                this.RightSideHeader.Text = Properties.strings.String_AvailableComputers;
                GroupNameComboBox.SelectedIndex = 0;
                RPCSuiteLog.WriteLogFile("Exception @ GroupNameComboBox_SelectionChanged [" + ex.ToString() + "]");
            }
        }

      
        private void GroupDeleteBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover swaps in the highlighted delete icon; GroupDeleteBorder_MouseLeave restores
            // the normal one.
            DeleteGroupImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/delete-icon@1x-hover.png", UriKind.Relative));
        }

        private void GroupDeleteBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            DeleteGroupImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/delete-icon@1x.png", UriKind.Relative));
        }

        private void EditGroupBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            // Only Image senders get the icon swap; any other sender is ignored, which lets the
            // handler be attached to different elements.
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/editgroup-icon-hover.png", UriKind.Relative));
        }

        private void EditGroupBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/editgroup-icon.png", UriKind.Relative));
        }

        private void HostListView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RightMove_MouseEnter(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/right-icon-hover.png", UriKind.Relative));
        }

        private void RightMove_MouseLeave(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/right-icon.png", UriKind.Relative));
        }

        private void LeftMove_MouseEnter(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/left-icon-hover.png", UriKind.Relative));
        }

        private void LeftMove_MouseLeave(object sender, MouseEventArgs e)
        {
            var tbx = sender;
            if (tbx is System.Windows.Controls.Image)
                ((Image)tbx).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/left-icon.png", UriKind.Relative));
        }


        /// <summary>
        /// Left Move_s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void LeftMove_Click(object sender, MouseButtonEventArgs e)
        {
            // Moves the picked machines into the edited group: IDs from the left picks and the
            // right-hand picks are merged without repeats, their selection marks are cleared, and
            // the list goes to MoveComputerToGroup with the trimmed group name.
            MoveDirection = "L";

            ResultDes.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));

            string groupName = editGroupName;
            if (!string.IsNullOrEmpty(groupName))
            {
                // Leading and trailing spaces are removed so the name sent matches the group even
                // if the stored name has spaces around it.
                groupName = groupName.TrimStart();
                groupName = groupName.TrimEnd();
            }

            List<string> MoveMachineID = new List<string>();
            List<GroupListDataModel> ListIDs = new List<GroupListDataModel>();

            if (hostListForMovingToEditGroup.Count > 0)
            {
                foreach (var hostListToMove in hostListForMovingToEditGroup)
                {
                    // The Contains check keeps each machine once; picks with IDs A, B, A give [A,
                    // B].
                    if (!MoveMachineID.Contains(hostListToMove.MachineID))
                    {
                        MoveMachineID.Add(hostListToMove.MachineID);
                    }

                    if (hostListToMove.IsItemSelected)
                    {
                        hostListToMove.IsItemSelected = false;
                    }
                }
                ListIDs = hostListForMovingToEditGroup;
            }
            // Right-hand picks are added after the left ones, and an ID already taken from the
            // left list is skipped, so every ID is sent once.
            if (RightSideSelectedListViewItems.Count > 0)
            {
                hostListForMovingToSelectedGroupCopy.Clear();
                foreach (var movingBack in this.RightSideSelectedListViewItems)
                {
                    if (!MoveMachineID.Contains(movingBack.MachineID))
                    {
                        MoveMachineID.Add(movingBack.MachineID);
                        hostListForMovingToSelectedGroupCopy.Add(movingBack);
                    }
                    if (movingBack.IsItemSelected)
                    {
                        movingBack.IsItemSelected = false;
                    }
                }
                // When both lists had items, ListIDs ends up pointing at the right-hand copy.
                ListIDs = hostListForMovingToSelectedGroupCopy;
            }

            // MoveComputerToGroup clears the list it receives as well as building its form fields
            // from it.
            MoveComputerToGroup(groupName, MoveMachineID);

            MoveMachineID.Clear();

            if (ListIDs.Any())
            {
                string s = this.ResultDes.Text?.ToString();
            }

            // Left picks are dropped after each move, so another move needs a fresh selection.
            hostListForMovingToEditGroup.Clear();

            // The left picks were just cleared, so this condition holds every time and the left
            // arrow returns to its disabled image.
            if (hostListForMovingToEditGroup.Count == 0 || RightSideSelectedListViewItems.Count == 0)
            {
                LeftMove.Visibility = Visibility.Collapsed;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Toggles the clicked host in the left picks: a model already present is removed,
        /// otherwise added; clicking host A twice leaves the list empty and disables the left
        /// arrow.
        /// </summary>
        private void HostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The clicked element's DataContext is the host model, so it is read from
            // OriginalSource rather than from the list control.
            var selectedlist = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            if (hostListForMovingToEditGroup.Contains(selectedlist))
            {
                hostListForMovingToEditGroup.Remove(selectedlist);
            }
            else
            {
                hostListForMovingToEditGroup.Add(selectedlist);
            }

            if (hostListForMovingToEditGroup.Count > 0)
            {
                LeftMove.Visibility = Visibility.Visible;
                LeftDisabledMove.Visibility = Visibility.Collapsed;
            }
            else
            {
                LeftMove.Visibility = Visibility.Collapsed;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds hostListForMovingToSelectedGroup from the list's current SelectedItems after
        /// saving the previous picks in the copy list; the right arrow is enabled while any item is
        /// selected.
        /// </summary>
        private void SelectedHostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection the loop below adds nothing, so this branch is the only place here
            // that disables the right arrow.
            if (SelectedHostListView.SelectedItems.Count == 0)
            {
                RightMove.Visibility = Visibility.Collapsed;
                RightDisabledMove.Visibility = Visibility.Visible;
            }


            hostListForMovingToSelectedGroupCopy.Clear();

            foreach (var h in hostListForMovingToSelectedGroup)
            {
                hostListForMovingToSelectedGroupCopy.Add(h);
            }

            hostListForMovingToSelectedGroup.Clear();

            foreach (var obj in SelectedHostListView.SelectedItems)
            {
                // The Contains check skips an item listed twice; the as-cast gives null for any
                // item that is not a GroupListDataModel.
                if (!hostListForMovingToSelectedGroup.Contains(obj as GroupListDataModel))
                {
                    hostListForMovingToSelectedGroup.Add(obj as GroupListDataModel);
                }

                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the delete form body from the two tokens in the settings file and the group name,
        /// each URL-encoded, and hands it to DeletePostRequest, which sends it and handles the
        /// reply.
        /// </summary>
        private void Deletegroup(string Groupname)
        {
            String urlString = "https://www.service.example/rpcnew/api/v1/computer/deleteGroup";
            // The stored user name chooses which settings entry holds this user's AT token.
            String user_name = ini.Read("Username", "DesktopIconClick");
            String at = ini.Read(user_name, "AT");
            String viewer_at = ini.Read("ViewerAT", "AT");

            string machineIDs = string.Empty;
            // With token abc, proxy_topic xyz and group "My Lab", the body is
            // token=abc&proxy_topic=xyz&group_name=My+Lab, since UrlEncode turns spaces into plus
            // signs.
            String sParameters = HttpUtility.UrlEncode("token") + '=' + HttpUtility.UrlEncode(viewer_at) + '&' +
                                                    HttpUtility.UrlEncode("proxy_topic") + '=' + HttpUtility.UrlEncode(at) + '&' +
                                                    HttpUtility.UrlEncode("group_name") + '=' + HttpUtility.UrlEncode(Groupname);

            DeletePostRequest(urlString, sParameters, Groupname);
        }

        /// <summary>
        /// Posts the delete request synchronously on the UI thread; an OK 200 reply removes the
        /// group from the shared lists and signals the refresh event, while an HTTP error reply
        /// shows the server's description in red.
        /// </summary>
        private void DeletePostRequest(string url, string postData, string Groupname)
        {
            // Timeout of 12,000 ms, so opening the request stream and waiting for the response
            // each give up after 12 seconds.
            int intTimeoutSendResponse = 1000 * 12;
            string strRetValue = string.Empty;
            ServerCommunicator sc = new ServerCommunicator();
            HttpWebRequest hrw = (HttpWebRequest)WebRequest.Create(url);
            hrw.Timeout = intTimeoutSendResponse;

            hrw.Method = "POST";

            // The request's default proxy gets the credentials from Utilities; if
            // ServerCommunicator reports a local proxy, PopulateLocalProxy is then applied to the
            // request with that proxy's name and port.
            IWebProxy proxy = hrw.Proxy;
            string strUserName = string.Empty;
            string strPassword = string.Empty;
            Utilities.GetProxyCredentials(ref strUserName, ref strPassword);
            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + strUserName);
            proxy.Credentials = new NetworkCredential(strUserName, strPassword);
            hrw.Proxy = proxy;
            if (sc.CheckIfThereIsLocalProxy(ref sc.m_proxyName, ref sc.m_proxyPort, ref sc.m_proxyUsername, ref sc.m_proxyPwd))
                sc.PopulateLocalProxy(ref hrw, sc.m_proxyName, sc.m_proxyPort);

            // URL-encoded text is plain ASCII, so ASCII bytes carry it exactly; ContentLength is
            // taken from this buffer and has to be set before the request stream is opened.
            byte[] buffer = Encoding.ASCII.GetBytes(postData);

            hrw.ContentType = "application/x-www-form-urlencoded";
            hrw.ContentLength = buffer.Length;

            // The request stream is opened inside the try, so connection failures at this point
            // reach the WebException handler instead of the caller.
            try
            {
                System.IO.Stream stream = hrw.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                HttpWebResponse response = (HttpWebResponse)hrw.GetResponse();
                System.IO.Stream resStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(resStream, Encoding.Default);
                strRetValue = reader.ReadToEnd();
                reader.Close();
                resStream.Close();
                response.Close();
                // An empty reply body leaves the shared lists and the window as they were.
                if (!string.IsNullOrEmpty(strRetValue))
                {
                    try
                    {
                        string status = string.Empty;
                        string description = string.Empty;

                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        serializer.MaxJsonLength = Int32.MaxValue;
                        // JavaScriptSerializer turns a JSON object into a Dictionary<string,
                        // object>, which the cast below relies on; a body that is not a JSON
                        // object fails there and lands in the catch, which logs it.
                        var jsonResult = serializer.DeserializeObject(strRetValue) as System.Collections.ICollection;
                        object objResult = new object();
                        if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                        {
                            // The same text is read a second time into the typed MainObject to get
                            // status, code and group_info.
                            var ValidateResponseResult = serializer.Deserialize<MainObject>(strRetValue);

                            if (ValidateResponseResult.status == "OK" &&
                                ValidateResponseResult.code == 200)
                            {
                                GroupNameID g = new GroupNameID();
                                g.team_id = ValidateResponseResult.message.group_info.team_id;
                                g.team_name = ValidateResponseResult.message.group_info.team_name;
                                g.team_user = ValidateResponseResult.message.group_info.team_user;
                                g.team_computer = ValidateResponseResult.message.group_info.team_computer;

                                // Only the first entry whose team_name equals the deleted name is
                                // removed; with two entries named Lab, one stays.
                                var remove = rpcSuite.lstGroupNameID.Where(x => x.team_name == Groupname).ToList(); ;
                                if (remove != null)
                                {
                                    if (remove.Count > 0)
                                    {
                                        if (rpcSuite.lstGroupNameID.Contains(remove[0]))
                                        {
                                            rpcSuite.lstGroupNameID.Remove(remove[0]);
                                        }
                                    }
                                }

                                // The name also leaves the list behind the main window's group
                                // combo box, which Exit_Click rebinds below.
                                rpcSuite.GroupNamesList.Remove(Groupname);

                                RPCSuiteLog.WriteLogFile("Group deleted Successfully");
                                // Signal global event to refresh clients who are in the same account
                                System.Threading.EventWaitHandle eventSignalMsgReceived = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefresh");
                                // A manual-reset named event stays set after Set until some code
                                // resets it, so any process waiting on that name sees the signal.
                                eventSignalMsgReceived.Set();
                            }
                            // This runs whenever the reply has a status field, OK or not, so the
                            // window closes after any parsed reply.
                            Exit_Click(null, null);
                            this.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while deleting group [" + ex.ToString() + "]");
                    }

                }

            }
            catch (WebException e)
            {
                //get response string
                try
                {
                    // e.Response is null when no HTTP reply arrived, such as on a timeout; the
                    // resulting exception reaches the outer catch, which shows the temporary-issue
                    // message.
                    using (var errorStream = e.Response.GetResponseStream())
                    using (var reader = new StreamReader(errorStream))
                    {
                        string status = string.Empty;
                        string description = string.Empty;
                        try
                        {
                            // The error body is read as a JSON object with a status field and an
                            // errors array; the first entry's description becomes the message.
                            string jsonString = reader.ReadToEnd();
                            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            var jsonResult =
                                serializer.DeserializeObject(jsonString) as System.Collections.ICollection;
                            object objResult = new object();
                            if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                            {
                                status = objResult.ToString();
                                var ValidateResponseResult =
                                    serializer.Deserialize<Login2FAuthentication.RootObject>(jsonString);
                                description = ValidateResponseResult.errors.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile($"Deletegroup : Exception at WebException(Suite) {ex}");
                        }

                        // Every branch shows the description in red and they differ mainly in the
                        // log line; if parsing failed, status is still empty, so the default
                        // branch runs with an empty description and also shows the Add button.
                        switch (status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite 1: " + description);
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite 2: " + description);
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            case "UNAUTHORIZED":
                                RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite 3: " + description);

                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite 4: Unknown");
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while Deletegroup group: " + ex.Data.ToString());
                    // Any failure while reading the error reply ends with a generic try-again
                    // message instead of the server's text.
                    ResultDes.Text = Properties.strings.String_TemporaryIssueTry;
                    ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                    ResultDes.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Builds the rename form body with the old name, the new name and an mch field, which is
        /// empty because machineIDs stays empty here, then posts it through RenamePostRequest.
        /// </summary>
        private void Renamegroup(string OldGroupname, string NewGroupname)
        {
            String urlString = "https://web1.service.example/rpcnew/api/v1/computer/renameGroup";
            String user_name = ini.Read("Username", "DesktopIconClick");
            String at = ini.Read(user_name, "AT");
            String viewer_at = ini.Read("ViewerAT", "AT");

            string machineIDs = string.Empty;
            String sParameters = HttpUtility.UrlEncode("token") + '=' + HttpUtility.UrlEncode(viewer_at) + '&'+
                                                    HttpUtility.UrlEncode("proxy_topic") + '=' + HttpUtility.UrlEncode(at) + '&' +
                                                    HttpUtility.UrlEncode("oldgroup_name") + '=' + HttpUtility.UrlEncode(OldGroupname) + '&' +
                                                    HttpUtility.UrlEncode("newgroup_name") + '=' + HttpUtility.UrlEncode(NewGroupname) + '&' +
                                                    HttpUtility.UrlEncode("mch") + '=' + HttpUtility.UrlEncode(machineIDs.ToString());

            RenamePostRequest(urlString, sParameters, OldGroupname, NewGroupname);
        }

        /// <summary>
        /// Same request steps as DeletePostRequest; an OK 200 reply replaces the group's entry in
        /// lstGroupNameID, shows a rename message when the server's desc confirms it, locks the
        /// name box again and updates GroupNamesList.
        /// </summary>
        private void RenamePostRequest(string url, string postData, string OldGroupname, string NewGroupname)
        {
            int intTimeoutSendResponse = 1000 * 12;
            string strRetValue = string.Empty;
            ServerCommunicator sc = new ServerCommunicator();
            HttpWebRequest hrw = (HttpWebRequest)WebRequest.Create(url);
            hrw.Timeout = intTimeoutSendResponse;

            hrw.Method = "POST";

            IWebProxy proxy = hrw.Proxy;
            string strUserName = string.Empty;
            string strPassword = string.Empty;
            Utilities.GetProxyCredentials(ref strUserName, ref strPassword);
            proxy.Credentials = new NetworkCredential(strUserName, strPassword);
            hrw.Proxy = proxy;
            if (sc.CheckIfThereIsLocalProxy(ref sc.m_proxyName, ref sc.m_proxyPort, ref sc.m_proxyUsername, ref sc.m_proxyPwd))
                sc.PopulateLocalProxy(ref hrw, sc.m_proxyName, sc.m_proxyPort);

            byte[] buffer = Encoding.ASCII.GetBytes(postData);

            hrw.ContentType = "application/x-www-form-urlencoded";
            hrw.ContentLength = buffer.Length;

            // Opening the stream sits inside the try, so connection failures go to the
            // WebException handler below instead of the caller.
            try
            {
                System.IO.Stream stream = hrw.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                HttpWebResponse response = (HttpWebResponse)hrw.GetResponse();
                System.IO.Stream resStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(resStream, Encoding.Default);
                strRetValue = reader.ReadToEnd();
                reader.Close();
                resStream.Close();
                response.Close();
                if (!string.IsNullOrEmpty(strRetValue))
                {
                    try
                    {
                        string status = string.Empty;
                        string descriptionduplicate = string.Empty;

                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        serializer.MaxJsonLength = Int32.MaxValue;
                        var jsonResult = serializer.DeserializeObject(strRetValue) as System.Collections.ICollection;
                        object objResult = new object();
                        if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                        {
                            var ValidateResponseResult = serializer.Deserialize<MainObject>(strRetValue);

                            // Both the status text and the numeric code have to match; any other
                            // reply leaves the lists and the name box unchanged.
                            if (ValidateResponseResult.status == "OK" &&
                                ValidateResponseResult.code == 200)
                            {
                                GroupNameID g = new GroupNameID();
                                g.team_id = ValidateResponseResult.message.group_info.team_id;
                                g.team_name = ValidateResponseResult.message.group_info.team_name;
                                g.team_user = ValidateResponseResult.message.group_info.team_user;
                                g.team_computer = ValidateResponseResult.message.group_info.team_computer;

                                // The first entry with the old name is removed and the entry built
                                // from the server's group_info is added in its place.
                                var remove = rpcSuite.lstGroupNameID.Where(x => x.team_name == OldGroupname).ToList(); ;
                                if (remove != null)
                                {
                                    if (remove.Count > 0)
                                    {
                                        if (rpcSuite.lstGroupNameID.Contains(remove[0]))
                                        {
                                            rpcSuite.lstGroupNameID.Remove(remove[0]);
                                        }
                                    }
                                }
                                
                                rpcSuite.lstGroupNameID.Add(g);

                                // desc has to contain this exact text for the message to be built;
                                // otherwise ResultDes is set to an empty string below.
                                if (ValidateResponseResult.message.desc.Contains("Group rename successful"))
                                {
                                    descriptionduplicate = "Group " + OldGroupname + " has been renamed to " + NewGroupname;
                                }

                                // Signal global event to refresh clients who are in the same account
                                System.Threading.EventWaitHandle eventSignalMsgReceived = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefresh");
                                eventSignalMsgReceived.Set();
                                ResultDes.Text = descriptionduplicate;
                                ResultDes.Visibility = System.Windows.Visibility.Visible;
                                // Ends rename mode: Save is hidden, the edit and delete icons come
                                // back, and the name box returns to read-only grey.
                                SaveButton.Visibility = System.Windows.Visibility.Collapsed;
                                EditGroupImage.Visibility = System.Windows.Visibility.Visible;
                                DeleteGroupImage.Visibility = System.Windows.Visibility.Visible;
                                EditGroupNameBox.IsReadOnly = true;
                                EditGroupNameBox.IsEnabled = false;
                                EditGroupNameBox.Background = new SolidColorBrush(Color.FromRgb(214, 222, 228));
                                if (rpcSuite.GroupNamesList.Contains(Oldgroupname))
                                {
                                    rpcSuite.GroupNamesList.Remove(Oldgroupname);
                                }
                                rpcSuite.GroupNamesList.Add(NewGroupname);
                                // Later left moves use editGroupName as their target, so they go
                                // to the renamed group.
                                editGroupName = Newgroupname;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }

            }
            catch (WebException e)
            {
                //get response string
                try
                {
                    using (var errorStream = e.Response.GetResponseStream())
                    using (var reader = new StreamReader(errorStream))
                    {
                        string status = string.Empty;
                        string description = string.Empty;
                        try
                        {
                            string jsonString = reader.ReadToEnd();
                            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            var jsonResult =
                                serializer.DeserializeObject(jsonString) as System.Collections.ICollection;
                            object objResult = new object();
                            if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                            {
                                status = objResult.ToString();
                                var ValidateResponseResult =
                                    serializer.Deserialize<Login2FAuthentication.RootObject>(jsonString);
                                description = ValidateResponseResult.errors.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile($"Addgroup : Exception at WebException(Suite) {ex}");
                        }
                        switch (status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 1: " + description);
                                strRetValue = string.Empty;

                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 2: " + description);
                                strRetValue = string.Empty;
                                // The server's duplicate-name text is replaced by the localized
                                // already-exists message; other descriptions are shown as sent.
                                if (description == "New Group is exist")
                                description = Properties.strings.String_GroupAlreadyExists;

                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            case "UNAUTHORIZED":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 3: " + description);
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 4 :" + " Unknown");
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;                               
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + ex.Data.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the add form body with the new name and an empty mch field, then posts it through
        /// AddPostRequest.
        /// </summary>
        private void AddGroup(string groupName)
        {
            String urlString = "https://web1.service.example/rpcnew/api/v1/computer/addGroup";
            String user_name = ini.Read("Username", "DesktopIconClick");
            String at = ini.Read(user_name, "AT");
            String viewer_at = ini.Read("ViewerAT", "AT");

            string machineIDs = string.Empty;
            String sParameters = HttpUtility.UrlEncode("token") + '=' + HttpUtility.UrlEncode(viewer_at) + '&'+
                                                    HttpUtility.UrlEncode("proxy_topic") + '=' + HttpUtility.UrlEncode(at) + '&' +
                                                    HttpUtility.UrlEncode("group_name") + '=' + HttpUtility.UrlEncode(groupName) + '&' +
                                                    HttpUtility.UrlEncode("mch") + '=' + HttpUtility.UrlEncode(machineIDs.ToString());

            AddPostRequest(urlString, sParameters, groupName);
        }

        /// <summary>
        /// Joins the distinct IDs with commas, so [m1, m2, m1] gives "m1,m2", and places the
        /// tokens, group name and that string in a form field dictionary keyed like the other
        /// request bodies; it then clears the list the caller passed in.
        /// </summary>
        private void MoveComputerToGroup(string groupName, List<string> machineIDs)
        {
            String user_name = ini.Read("Username", "DesktopIconClick");
            String at = ini.Read(user_name, "AT");
            String val_ViewerAT = ini.Read("ViewerAT", "AT");

            StringBuilder uniueMachineString = new StringBuilder();
            foreach (var machine in machineIDs.Distinct())
            {
                uniueMachineString.Append(machine);
                uniueMachineString.Append(",");
            }
            // Drops the trailing comma; an empty ID list leaves an empty string.
            if (uniueMachineString.Length > 0)
                uniueMachineString.Remove(uniueMachineString.Length - 1, 1);

            Dictionary<string, string> replaceWith = new Dictionary<string, string>()
            {
                { "token", val_ViewerAT },
                { "proxy_topic", at },
                { "group_name", groupName },
                { "mch", uniueMachineString.ToString() }
            };
            machineIDs.Clear();
        }

        /// <summary>
        /// Same request steps as DeletePostRequest; an OK 200 reply adds the new group to
        /// lstGroupNameID and GroupNamesList, signals the refresh event and turns the window into
        /// edit mode for that group.
        /// </summary>
        private void AddPostRequest(string url, string postData, string groupname)
        {
            int intTimeoutSendResponse = 1000 * 12;
            string strRetValue = string.Empty;
            ServerCommunicator sc = new ServerCommunicator();
            HttpWebRequest hrw = (HttpWebRequest)WebRequest.Create(url);
            hrw.Timeout = intTimeoutSendResponse;

            hrw.Method = "POST";

            IWebProxy proxy = hrw.Proxy;
            string strUserName = string.Empty;
            string strPassword = string.Empty;
            Utilities.GetProxyCredentials(ref strUserName, ref strPassword);
            proxy.Credentials = new NetworkCredential(strUserName, strPassword);
            hrw.Proxy = proxy;
            if (sc.CheckIfThereIsLocalProxy(ref sc.m_proxyName, ref sc.m_proxyPort, ref sc.m_proxyUsername, ref sc.m_proxyPwd))
                sc.PopulateLocalProxy(ref hrw, sc.m_proxyName, sc.m_proxyPort);

            byte[] buffer = Encoding.ASCII.GetBytes(postData);

            hrw.ContentType = "application/x-www-form-urlencoded";
            hrw.ContentLength = buffer.Length;

            try
            {
                System.IO.Stream stream = hrw.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                HttpWebResponse response = (HttpWebResponse)hrw.GetResponse();
                System.IO.Stream resStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(resStream, Encoding.Default);
                strRetValue = reader.ReadToEnd();
                reader.Close();
                resStream.Close();
                response.Close();
                if (!string.IsNullOrEmpty(strRetValue))
                {
                    try
                    {
                        string status = string.Empty;
                        string descriptionduplicate = string.Empty;

                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        serializer.MaxJsonLength = Int32.MaxValue;
                        var jsonResult = serializer.DeserializeObject(strRetValue) as System.Collections.ICollection;
                        object objResult = new object();
                        if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                        {
                            var ValidateResponseResult = serializer.Deserialize<MainObject>(strRetValue);

                            // Both the status text and the numeric code have to match; any other
                            // reply keeps the window in add mode.
                            if (ValidateResponseResult.status == "OK" &&
                                ValidateResponseResult.code == 200)
                            {
                                GroupNameID g = new GroupNameID();
                                g.team_id = ValidateResponseResult.message.group_info.team_id;
                                g.team_name = ValidateResponseResult.message.group_info.team_name;
                                g.team_user = ValidateResponseResult.message.group_info.team_user;
                                g.team_computer = ValidateResponseResult.message.group_info.team_computer;
                                rpcSuite.lstGroupNameID.Add(g);

                                string s = String.Empty;
                                // Records ShowDefaultGroup as True in the settings file, together
                                // with the user name stored there.
                                ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));

                                // Signal global event to refresh clients who are in the same account
                                System.Threading.EventWaitHandle eventSignalMsgReceived = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefresh");
                                eventSignalMsgReceived.Set();

                                // Full opacity together with DisableEnableGrid(false) below opens
                                // the lists, so machines can be added to the new group straight
                                // away.
                                AddGroupGrid.Opacity = 1;
                                descriptionduplicate = "Group " + groupname + " has been created";
                                ResultDes.Text = descriptionduplicate;
                                ResultDes.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));

                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Collapsed;
                                EditGroupImage.Visibility = Visibility.Visible;
                                DeleteGroupImage.Visibility = Visibility.Visible;
                                EditGroupImage.IsEnabled = true;
                                EditGroupImage.IsDefault = true;
                                EditGroupNameBox.IsEnabled = false;
                                // Later left moves target this name, and the new name joins the
                                // main window's group list.
                                editGroupName = groupname;
                                rpcSuite.GroupNamesList.Add(groupname);
                                OperationType.Text = Properties.strings.String_EditGroup;
                                EditAddInformation.Text = Properties.strings.String_AddRemoveComputersFromGroup;
                                DisableEnableGrid(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }

            }
            catch (WebException e)
            {
                //get response string
                try
                {
                    using (var errorStream = e.Response.GetResponseStream())
                    using (var reader = new StreamReader(errorStream))
                    {
                        string status = string.Empty;
                        string description = string.Empty;
                        try
                        {
                            string jsonString = reader.ReadToEnd();
                            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            var jsonResult =
                                serializer.DeserializeObject(jsonString) as System.Collections.ICollection;
                            object objResult = new object();
                            if (((Dictionary<string, object>)jsonResult).TryGetValue("status", out objResult))
                            {
                                status = objResult.ToString();
                                var ValidateResponseResult =
                                    serializer.Deserialize<Login2FAuthentication.RootObject>(jsonString);
                                description = ValidateResponseResult.errors.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile($"Addgroup : Exception at WebException(Suite) {ex}");
                        }
                        editGroupName = groupname;
                        switch (status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 1: " + description);
                                strRetValue = string.Empty;

                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 2: " + description);
                                strRetValue = string.Empty;

                                ResultDes.Text = description;
                                // The server's duplicate-name text is replaced by the localized
                                // already-exists message.
                                if (description == "Group name already exists")
                                    ResultDes.Text = Properties.strings.String_GroupAlreadyExists;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                            case "UNAUTHORIZED":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite 3: " + description);
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                strRetValue = string.Empty;
                                ResultDes.Text = description;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;//If error occured make Add button visible so that user can re-try again
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + ex.Data.ToString());
                }
            }
        }

        /// <summary>
        /// Sorts hosts by name, then by status with 1 first, 2 next, 0 after and any other value
        /// last; LINQ sorting is stable, so names stay alphabetical inside each band. For example
        /// [B:0, A:2, C:1, D:1] gives C, D, A, B. If a sort throws, the list is returned in
        /// whatever order it had reached.
        /// </summary>
        private ObservableCollection<GroupListDataModel> OrderByStatusHostListData(IEnumerable<GroupListDataModel> _modifiedList)
        {
            try
            {
                _modifiedList = (_modifiedList.OrderBy(x => x.MachineName).ToList());
                _modifiedList = (_modifiedList.OrderByDescending(x => x.MachineStatus == 1).ThenByDescending(x => x.MachineStatus == 2).ThenByDescending(x => x.MachineStatus == 0).ToList());

            }
            catch (Exception ex)
            {
            }

            return new ObservableCollection<GroupListDataModel>(_modifiedList);
        }

        /// <summary>
        /// Moves machines selected in the edited group's list to another group: the target is
        /// SelectedGroupname unless it is empty or "All groups", then the last group node picked in
        /// the tree; with no target at all a red prompt is shown instead.
        /// </summary>
        private void RightMove_Click(object sender, MouseButtonEventArgs e)
        {
            MoveDirection = "R";
            GroupListData SelectedGroupListData = null;

            if (SelectedGroupListData != null)
            {
                groupName = SelectedGroupListData.group_name;
            }
            else if (!string.IsNullOrEmpty(SelectedGroupname) && SelectedGroupname != "All groups")
            {
                groupName = SelectedGroupname;
            }
            else if (!string.IsNullOrEmpty(LastSelectedGroupName))
            {
                groupName = LastSelectedGroupName;
            }

            ResultDes.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));

            List<string> MoveMachineID = new List<string>();
            // Distinct and the Contains check together keep one entry per machine ID, even when
            // two models share the same ID.
            foreach (var hostListToMove in hostListForMovingToSelectedGroup.Distinct())
            {
                if (!MoveMachineID.Contains(hostListToMove.MachineID))
                {
                    MoveMachineID.Add(hostListToMove.MachineID);
                }
            }

            // groupName is a field, so when nothing new was chosen the previous target is used
            // again.
            if (!string.IsNullOrEmpty(groupName) && groupName != "All groups")
            {
                MoveComputerToGroup(groupName, MoveMachineID);
            }
            else
            {
                // The prompt text is set but its visibility is not changed here, so it appears
                // only if the message area is already visible.
                ResultDes.Foreground = Brushes.Red;
                this.ResultDes.Text = Properties.strings.String_PleaseSelectGroup;
            }
            MoveMachineID.Clear();
        }



        /// <summary>
        /// Passing false enables the combo box, tree, lists and member list with white backgrounds;
        /// passing true disables them, greys them (RGB 243, 243, 243) and hides the member list;
        /// Cancel stays visible either way.
        /// </summary>
        public void DisableEnableGrid(bool value = false)
        {
            if (value==false)
            {
                this.CancelButton.Visibility = Visibility.Visible;
                this.GroupNameComboBox.Background = new SolidColorBrush(Colors.White);
                this.SelectedHostListView.Visibility = Visibility.Visible;
                this.AddGroupGrid.IsEnabled = true;
                this.SelectedListGrid.IsEnabled = true;
                this.SelectedListGrid.Background = new SolidColorBrush(Colors.White);
                this.GroupGrid.IsEnabled = true;
                this.GroupGrid.Background = new SolidColorBrush(Colors.White);
                this.GroupNameComboBox.IsEnabled = true;
                NewTreeView.IsEnabled = true;
                NewTreeView.Background = new SolidColorBrush(Colors.White);
            }
            else
            {
                this.CancelButton.Visibility = Visibility.Visible;
                this.GroupNameComboBox.Background = new SolidColorBrush(Color.FromRgb(243, 243, 243));
                this.SelectedHostListView.Visibility = Visibility.Collapsed;
                this.AddGroupGrid.IsEnabled = false;
                this.SelectedListGrid.IsEnabled = false;
                this.SelectedListGrid.Background = new SolidColorBrush(Color.FromRgb(243, 243, 243));
                this.GroupGrid.IsEnabled = false;
                this.GroupGrid.Background = new SolidColorBrush(Color.FromRgb(243, 243, 243));
                this.GroupNameComboBox.IsEnabled = false;
                NewTreeView.IsEnabled = false;
                NewTreeView.Background = new SolidColorBrush(Color.FromRgb(243, 243, 243));
            }
        }

        /// <summary>
        /// Keeps Newgroupname in step with the box while the text has 1 to 20 characters; 21
        /// characters disable Add and show the invalid-name text, and an empty box disables Add
        /// with no message.
        /// </summary>
        private void EditGroup_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EditGroupNameBox.Text.Length >= 1 && EditGroupNameBox.Text.Length <= 20)
            {
                 Newgroupname = EditGroupNameBox.Text;
                AddButton.IsEnabled = true;
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
            }
            else 
            {
                AddButton.IsEnabled = false;
                if (EditGroupNameBox.Text.Length == 0)
                {
                    ResultDes.Visibility = System.Windows.Visibility.Collapsed;
                    ResultDes.Text = string.Empty;
                }
                else
                {
                    ResultDes.Visibility = System.Windows.Visibility.Visible;
                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Text = Properties.strings.String_EnterValidGroupName;
                }
            }

        }

        /// <summary>
        /// Checks the name in order: blank or whitespace, then the reserved system names compared
        /// without case (a differently cased default name is refused too), then more than 20
        /// characters; only a name passing all three is sent.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ResultDes.Visibility = System.Windows.Visibility.Collapsed;
            string groupName = EditGroupNameBox.Text;

            // IsNullOrWhiteSpace alone covers both tests, including the empty string.
            if (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName))
            {
                ResultDes.Text = Properties.strings.String_GroupNameCannotBlank;
                ResultDes.Foreground = new SolidColorBrush(Colors.Red); ;
                ResultDes.Visibility = Visibility.Visible;
                return;
            }
            if (groupName.ToLower() == Properties.strings.DEFAULT.ToLower() || groupName.ToLower() == ObriTo.Properties.strings.RECENTLY_ACCESSED.ToLower())
            {
                ResultDes.Text = Properties.strings.String_UnableCreateGroupWithSystemGroup;
                ResultDes.Foreground = new SolidColorBrush(Colors.Red); ;
                ResultDes.Visibility = Visibility.Visible;
                return;
            }
            if (groupName.Length > 20)
            {
                ResultDes.Text = Properties.strings.String_GroupNameCannotMore20Char;
                ResultDes.Foreground = new SolidColorBrush(Colors.Red); ;
                ResultDes.Visibility = Visibility.Visible;
                return;
            }
            AddGroup(groupName);
        }


        /// <summary>
        /// Rebuilds the right-hand picks from SelectedItems and enables the left arrow while any
        /// item is selected; this handler never disables the arrow when the selection becomes
        /// empty.
        /// </summary>
        private void RightSideSelectedHostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RightSideSelectedListViewItems.Clear();
            foreach (var ob in RightSideSelectedHostListView.SelectedItems)
            {
                if (!RightSideSelectedListViewItems.Contains(ob as GroupListDataModel))
                {
                    RightSideSelectedListViewItems.Add(ob as GroupListDataModel);
                }

                LeftMove.Visibility = Visibility.Visible;
                LeftDisabledMove.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Rename path: the trimmed text must be non-empty and at most 20 characters, and the new
        /// name must differ from the one captured when rename mode began; Oldgroupname "Lab" with
        /// Newgroupname "Lab" shows the same-name error and sends nothing.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            ResultDes.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));
            // For trimmed text the two tests agree, so the else branch is reached only for blank
            // input.
            if (!string.IsNullOrEmpty(EditGroupNameBox.Text.Trim()) ||
                !string.IsNullOrWhiteSpace(EditGroupNameBox.Text.Trim()))
            {
                if (EditGroupNameBox.Text.Trim().Length > 20)
                {
                    ResultDes.Text = Properties.strings.String_GroupNameCannotMore20Char;
                    ResultDes.Foreground = new SolidColorBrush(Colors.Red); ;
                    ResultDes.Visibility = Visibility.Visible;
                    return;
                }
                // The comparison uses the fields set by EditGroup_MouseDown and
                // EditGroup_TextChanged, not the trimmed box text checked above.
                if (Oldgroupname != Newgroupname)
                {
                    Renamegroup(Oldgroupname, Newgroupname);
                }
                else
                {
                    ResultDes.Text = Properties.strings.String_GroupNameCannotSameExistingName;
                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Visibility = Visibility.Visible;
                }
            }

            else if (EditGroupNameBox.Text.Trim() == String.Empty)
            {
                ResultDes.Text = Properties.strings.String_GroupNameCannotBlank;
                ResultDes.Foreground = Brushes.Red;
                ResultDes.Visibility = Visibility.Visible;
            }
        }

        private void GroupDeleteBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marks each PreviewKeyDown as handled, so KeyDown handlers further along the route don't
        /// run for that key.
        /// </summary>
        private void EditGroupNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// A tree selection change enables the right arrow only if machines of the edited group are
        /// already selected.
        /// </summary>
        private void GroupHostListView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (hostListForMovingToSelectedGroup.Count > 0)
            {
                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keeps the right arrow in step with the edited group's list: enabled while anything is
        /// selected, disabled otherwise.
        /// </summary>
        private void GroupHostListView_SelectionChanged(object sender, EventArgs e)
        {
            if (SelectedHostListView.SelectedItems.Count == 0)
            {
                RightMove.Visibility = Visibility.Collapsed;
                RightDisabledMove.Visibility = Visibility.Visible;
            }
            else
            {
                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Collapsed;
            }
        }

        private void GroupHostListView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// The inner list would consume the wheel; marking the event handled and raising a fresh
        /// MouseWheel event on the parent passes the scroll outward so the enclosing view scrolls.
        /// </summary>
        private void HostListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        private void AddButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hand cursor only while Add is enabled and the window is not showing the wait cursor;
            // Mouse.OverrideCursor applies to the whole application until it is changed again.
            if (this.Cursor != Cursors.Wait && AddButton.IsEnabled == true)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void AddButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait && AddButton.IsEnabled == true)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Enters rename mode: shows Save, hides the edit and delete icons, enables the lists and
        /// the name box, and stores the current name in Oldgroupname, which must happen before any
        /// typing so SaveButton_Click can detect a change.
        /// </summary>
        private void EditGroup_MouseDown(object sender, RoutedEventArgs e)
        {
            SaveButton.Visibility = Visibility.Visible;
            EditGroupImage.Visibility = Visibility.Collapsed;
            DeleteGroupImage.Visibility = Visibility.Collapsed;
            DisableEnableGrid(false);
            Oldgroupname = EditGroupNameBox.Text;
            EditGroupNameBox.IsReadOnly = false;
            EditGroupNameBox.IsEnabled = true;
            EditGroupNameBox.Background = new SolidColorBrush(Colors.White);

        }

        /// <summary>
        /// Filters each typed piece: e.Text passes if it contains an ASCII letter or digit, so "a"
        /// or "7" is accepted, while "-" or "_" is blocked by setting Handled and also disables
        /// Add.
        /// </summary>
        private void EditGroupNameBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[a-zA-Z0-9]+");
            if (regex.IsMatch(e.Text))
            {
                AddButton.IsEnabled = true;
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
                ResultDes.Text = string.Empty;
            }
            else
            {
                e.Handled = true;
                AddButton.IsEnabled = false;
                if (EditGroupNameBox.Text.Length < 20)
                {
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Text = Properties.strings.String_GroupNameSpecialChar;
                }
            }
            // The length is read before the new input is inserted, so the warning appears when
            // typing at 20 or more characters; this check itself does not block the character.
            if (EditGroupNameBox.Text.Length >= 20)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Foreground = Brushes.Red;
                ResultDes.Text = Properties.strings.String_GroupNameError;
            }
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Closing the window by any route runs the same cleanup as the exit button.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Exit_Click(null,null);
        }

        /// <summary>
        /// Mouse version of the toggle: with Ctrl held the model comes from the sender and is
        /// toggled in the current picks; without Ctrl the picks are cleared first. A plain click on
        /// A then B gives [B], while a plain click on A and a Ctrl-click on B gives [A, B].
        /// </summary>
        private void HostListView_SelectionChanged(object sender, MouseButtonEventArgs e)
        {
            GroupListDataModel selectedlist;
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
            {
                selectedlist = (sender as FrameworkElement).DataContext as GroupListDataModel;
            }
            else
            {
                hostListForMovingToEditGroup.Clear();
                    selectedlist = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            }
            if (hostListForMovingToEditGroup.Contains(selectedlist))
            {
                hostListForMovingToEditGroup.Remove(selectedlist);
            }
            else
            {
                hostListForMovingToEditGroup.Add(selectedlist);
            }


            if (hostListForMovingToEditGroup.Count > 0)
            {
                LeftMove.Visibility = Visibility.Visible;
                LeftDisabledMove.Visibility = Visibility.Collapsed;
            }
            else
            {
                LeftMove.Visibility = Visibility.Collapsed;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// The tooltip shows the full group name, which may be cut off inside the box.
        /// </summary>
        private void GroupNameComboBox_MouseEnter(object sender, MouseEventArgs e)
        {
            GroupNameComboBox.ToolTip = SelectedGroupname;
        }


        /// <summary>
        /// Tree nodes selected through binding; the constructor subscribes
        /// SelectedNodes_CollectionChanged to the collection it creates, so a collection assigned
        /// later through this setter has no such handler.
        /// </summary>
        public ObservableCollection<TreeItemViewModel> SelectedNodes
        {
            get { return _SelectedNodes; }
            set
            {

                _SelectedNodes = value;
                NotifyPropertyChanged("SelectedNodes");

            }
        }

        /// <summary>
        /// Rebuilds the left picks from the machine nodes in SelectedNodes; when a group node is
        /// selected its name becomes LastSelectedGroupName, every node is deselected, and the right
        /// arrow is enabled only if the edited group's list also has a selection.
        /// </summary>
        private void SelectedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (SelectedNodes.Any())
                {
                    hostListForMovingToEditGroup.Clear();
                    // ToList gives a snapshot, so the loop is unaffected if SelectedNodes changes
                    // while it runs.
                    foreach (var item in SelectedNodes.ToList())
                    {
                        if (item != null && item != null)
                        {
                            if (!item.IsGroup)
                            {
                                GroupListDataModel host = item.MachineData as GroupListDataModel;
                                if (host != null)
                                {
                                    hostListForMovingToEditGroup.Add(host);
                                    LeftMove.Visibility = Visibility.Visible;
                                    LeftDisabledMove.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {

                                // A group node disables the left arrow; nodes are visited in
                                // order, so the last node decides the arrow state.
                                LeftMove.Visibility = Visibility.Collapsed;
                                LeftDisabledMove.Visibility = Visibility.Visible;

                            }

                        }
                    }
                    if (SelectedNodes != null && SelectedNodes.Count > 0)
                    {
                        if (SelectedNodes.Any(x => x != null && x.IsSelected && x.IsGroup == true))
                        {
                            // Takes the first selected group node; its GroupData must be a
                            // GroupListData for its name to be recorded.
                            object itemtolook = SelectedNodes.ToList().FirstOrDefault(x => x != null && x.IsGroup == true && x.IsSelected == true)?.GroupData;
                            if (itemtolook != null && itemtolook is GroupListData)
                            {
                                this.LastSelectedGroupName = (itemtolook as GroupListData)?.group_name;
                                LeftMove.Visibility = Visibility.Collapsed;
                                LeftDisabledMove.Visibility = Visibility.Visible;
                            }
                            var ss = SelectedNodes.ToList();
                            foreach (var item in ss)
                            {
                                item.IsSelected = false;
                            }

                            // The null-conditional makes the test false when the list is missing,
                            // which disables the right arrow.
                            if (SelectedHostListView?.SelectedItems.Count > 0 && !string.IsNullOrEmpty(this.LastSelectedGroupName))
                            {
                                RightMove.Visibility = Visibility.Visible;
                                RightDisabledMove.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                RightMove.Visibility = Visibility.Collapsed;
                                RightDisabledMove.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        private void NewTreeView_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        
        /// <summary>
        /// Dragging on the window moves it; DragMove throws InvalidOperationException when the left
        /// button is no longer down, so any error here is ignored.
        /// </summary>
        private void AddEditGroupWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
