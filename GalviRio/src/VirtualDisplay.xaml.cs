/*
 * Lets the user install or uninstall a virtual display driver and add or remove up to two virtual
 * monitors. All state lives in the "Virtual Monitor" section of the configuration INI file. Added
 * monitors are stored as a JSON list under "Added List", and their indices are stored under
 * "Monitor List". The window reads that list to fill its grid and rewrites it after each change.
 * Adding or removing a monitor runs VMDriver.exe with a Base64 JSON request and waits for its exit
 * code. Driver changes and some list changes are handed to another process by writing ModifyDriver
 * and RunVirtualMonitorApp and then setting a named global event.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for VirtualDisplay.xaml
    /// </summary>
    public partial class VirtualDisplay : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rows shown in VirtualDisplayList. LoadVirtualMonitorData replaces the whole collection
        /// rather than editing it in place.
        /// </summary>
        private ObservableCollection<ResolutionClass> _resolutionData;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a call on null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Setting this raises a change notification so bindings pick up the new collection;
        /// LoadVirtualMonitorData also assigns it straight to ItemsSource.
        /// </summary>
        public ObservableCollection<ResolutionClass> ResolutionData
        {
            get { return _resolutionData; }
            set
            {
                _resolutionData = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged("ResolutionData");
            }
        }

        #region Data
        /// <summary>
        /// Resolutions offered in DisplayDriverCombo, each as WIDTHxHEIGHT text that
        /// AddDisplayDriver_Click splits on 'x'. The constructor preselects position 5, which is
        /// "1920x1080".
        /// </summary>
        private List<string> MonitorList = new List<string>() { "3840x2160", "3840x1600", "2560x1440", "2560x1080", "1920x1200", "1920x1080", "1600x1200", "1600x900", "1440x900", "1400x1050", "1280x1024", "1280x960", "1280x800", "1280x720", "1024x768", "800x600" };
        #endregion

        public VirtualDisplay()
        {
            try
            {
                // ProcessRenderMode applies to every window in the process, not just this one.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                InitializeComponent();

                DisplayDriverCombo.ItemsSource = MonitorList;
                DisplayDriverCombo.SelectedIndex = 5;

                // The driver state must be applied before the monitor list, because
                // LoadVirtualMonitorData then overrides BoxBroder2, IndexBoxBroder3 and the
                // settings button style, which the state pass also sets.
                UpdateAddDisplayDriver();
                LoadVirtualMonitorData();
            }
            catch (Exception ess)
            {
                // Any failure is only logged, so the window still opens with whatever was set up
                // before the exception.
                Log.WriteLogFile("E @ VirtualDisplay : " + ess.ToString());
            }
        }

        /// <summary>
        /// Reads DriverInstallState and sets captions, enabled flags and styles to match it. "1"
        /// means installed: add is enabled, and remove stays off until a row is selected. "2" means
        /// installing and "3" means uninstalling, and both lock the controls while the change runs.
        /// Any other value, including empty, is treated as not installed.
        /// </summary>
        public void UpdateAddDisplayDriver()
        {
            try
            {
                var installState = ConfigurationIniFile.GetInstance.Read("DriverInstallState", "Virtual Monitor");
                if (installState == "1")
                {
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Uninstall_Driver;
                    ModifyVirtualDriver.IsEnabled = true;
                    InstallUninstallText.Text = GalviRio.Properties.strings.VM_Click_Uninstall_Driver;
                    DisplayDriverCombo.IsEnabled = true;
                    AddDisplayDriver.IsEnabled = true;
                    AddDisplayDriver.Style = (Style)this.Resources["AddMonitorButtonStyle"];
                    RemoveDisplayDriver.IsEnabled = false;
                    RemoveDisplayDriver.Style = (Style)this.Resources["DeleteButtonDisableStyle"];
                    VirtualDisplayList.IsEnabled = true;
                    IndexBoxBroder1.IsEnabled = true;
                    BoxBroder1.IsEnabled = true;
                    IndexBoxBroder2.IsEnabled = true;
                    // Once the driver is installed, steps 1 and 2 are active; step 3 waits for
                    // LoadVirtualMonitorData to find at least one monitor.
                    BoxBroder2.IsEnabled = false;
                    IndexBoxBroder3.IsEnabled = false;
                    WindowsDisplaySettingsButton.Style = (Style)Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                }
                else if (installState == "2")
                {
                    // The two busy states leave InstallUninstallText and the button styles as the
                    // previous state set them.
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Installing_Driver;
                    ModifyVirtualDriver.IsEnabled = false;
                    DisplayDriverCombo.IsEnabled = false;
                    AddDisplayDriver.IsEnabled = false;
                    RemoveDisplayDriver.IsEnabled = false;
                    VirtualDisplayList.IsEnabled = false;
                }
                else if (installState == "3")
                {
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Uninstalling_Driver;
                    ModifyVirtualDriver.IsEnabled = false;
                    DisplayDriverCombo.IsEnabled = false;
                    AddDisplayDriver.IsEnabled = false;
                    RemoveDisplayDriver.IsEnabled = false;
                    VirtualDisplayList.IsEnabled = false;
                }
                else
                {
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Install_Driver;
                    ModifyVirtualDriver.IsEnabled = true;
                    InstallUninstallText.Text = GalviRio.Properties.strings.VM_Click_Install_Driver;
                    DisplayDriverCombo.IsEnabled = false;
                    AddDisplayDriver.IsEnabled = false;
                    AddDisplayDriver.Style = (Style)this.Resources["AddMonitorDisableButtonStyle"];
                    RemoveDisplayDriver.IsEnabled = false;
                    RemoveDisplayDriver.Style = (Style)this.Resources["DeleteButtonDisableStyle"];
                    VirtualDisplayList.IsEnabled = false;
                    IndexBoxBroder1.IsEnabled = true;
                    BoxBroder1.IsEnabled = false;
                    IndexBoxBroder2.IsEnabled = false;
                    BoxBroder2.IsEnabled = false;
                    IndexBoxBroder3.IsEnabled = false;
                    WindowsDisplaySettingsButton.Style = (Style)Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                }
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ UpdateAddDisplayDriver : " + ess.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the grid from the stored JSON list. Only the first two entries are read. An
        /// entry with index 0 goes to the first row and any other index goes to the second, and
        /// empty rows are dropped. Example: a stored list holding only {index:1,
        /// MonitorRes:"1280x720"} yields one row, shown as Index "1" with 1280x720.
        /// </summary>
        public void LoadVirtualMonitorData()
        {
            try
            {
                var data = GetVirtualMonitorList();
                List<ResolutionClass> resList = new List<ResolutionClass>();

                if (!string.IsNullOrEmpty(data))
                {
                    // Malformed JSON throws here and goes to the outer catch, which leaves the
                    // grid and the button states as they were.
                    List<VirtualMonitorClass> vmList = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(data);
                    if (vmList != null)
                    {
                        ResolutionClass first = new ResolutionClass();
                        ResolutionClass second = new ResolutionClass();
                        if (vmList.Count > 0)
                        {
                            VirtualMonitorClass vm1 = vmList[0];
                            // If both entries carry the same index, the later one overwrites the
                            // earlier one in the same row.
                            if (vm1.index == 0) first.Resolution = vm1.MonitorRes;
                            else second.Resolution = vm1.MonitorRes;

                            if (vmList.Count > 1)
                            {
                                VirtualMonitorClass vm2 = vmList[1];
                                if (vm2.index == 0) first.Resolution = vm2.MonitorRes;
                                else second.Resolution = vm2.MonitorRes;
                            }
                        }

                        if (!string.IsNullOrEmpty(first.Resolution)) resList.Add(first);
                        if (!string.IsNullOrEmpty(second.Resolution)) resList.Add(second);

                        // Display numbers are 1-based positions in the shown list, not the stored
                        // index values.
                        for (int j = 0; j < resList.Count; j++)
                        {
                            resList[j].Index = (j + 1).ToString();
                        }
                    }
                }

                // Clearing the selection before swapping the source leaves no stale row selected.
                // Remove is then disabled below until the user picks a row again.
                VirtualDisplayList.SelectedItem = null;
                ResolutionData = new ObservableCollection<ResolutionClass>(resList);
                VirtualDisplayList.ItemsSource = ResolutionData;
                VirtualDisplayList.UpdateLayout();

                // Step 3, the display settings button, is made active only when at least one
                // virtual monitor exists.
                if (resList.Count > 0)
                {
                    BoxBroder2.IsEnabled = true;
                    IndexBoxBroder3.IsEnabled = true;
                    WindowsDisplaySettingsButton.Style = (Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                }
                else
                {
                    BoxBroder2.IsEnabled = false;
                    IndexBoxBroder3.IsEnabled = false;
                    WindowsDisplaySettingsButton.Style = (Style)Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                }

                RemoveDisplayDriver.IsEnabled = false;
                RemoveDisplayDriver.Style = (Style)this.Resources["DeleteButtonDisableStyle"];
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ LoadVirtualMonitorData : " + ess.ToString());
            }
        }

        /// <summary>
        /// Toggles the driver. The current caption decides whether to request an install
        /// ("Install"=1) or an uninstall ("Install"=0). Both stored lists are emptied and
        /// ModifyDriver=1 and RunVirtualMonitorApp=0 are written. The named event is then set so
        /// the other process acts on these values. The button is left disabled; within this class
        /// only UpdateAddDisplayDriver enables it again.
        /// </summary>
        private void ModifyVirtualDriver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("ModifyVirtualDriver_Click");
                ModifyVirtualDriver.IsEnabled = false;
                // This compares against the localized caption, so it depends on the text that
                // UpdateAddDisplayDriver or this handler put on the button.
                if (ModifyVirtualDriver.Content.ToString() == GalviRio.Properties.strings.VM_Install_Driver)
                {
                    ConfigurationIniFile.GetInstance.Write("Install", "1", "Virtual Monitor");
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Installing_Driver;
                    Log.WriteLogFile("ModifyVirtualDriver_Click : Installing driver");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("Install", "0", "Virtual Monitor");
                    ModifyVirtualDriver.Content = GalviRio.Properties.strings.VM_Uninstalling_Driver;
                    Log.WriteLogFile("ModifyVirtualDriver_Click : UnInstalling driver");
                }

                // Both stored lists are cleared before the event is set, so the other side sees no
                // monitors listed.
                WriteVirtualMonitorList("");
                WriteVirtualMonitorIndexList("");

                ConfigurationIniFile.GetInstance.Write("ModifyDriver", "1", "Virtual Monitor");
                ConfigurationIniFile.GetInstance.Write("RunVirtualMonitorApp", "0", "Virtual Monitor");
                SetRPCVirtualMonitorDriverModifyEvent();
                Log.WriteLogFile("ModifyVirtualDriver_Click : Event Sent to Viewer Service");
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ ModifyVirtualDriver_Click : " + ess.ToString());
            }
        }

        /// <summary>
        /// Adds one virtual monitor at the selected resolution, up to two in total. With no stored
        /// list, the first monitor gets index 0, driverindex 1, MonitorIndex 0 and index list "0".
        /// It also sets the event with RunVirtualMonitorApp=1. A second monitor gets index 1 and
        /// index list "2", and no event is sent. IgnoreResoltionChange is held at "1" for the whole
        /// call and for 500 ms after it.
        /// </summary>
        private void AddDisplayDriver_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("IgnoreResoltionChange", "1", "Virtual Monitor");
            try
            {
                // The two-monitor limit is enforced by the grid's row count, not by the stored
                // list.
                if (VirtualDisplayList.Items.Count < 2)
                {
                    if (DisplayDriverCombo.SelectedItem != null)
                    {
                        AddDisplayDriver.IsEnabled = false;

                        var selectedRes = DisplayDriverCombo.SelectedItem.ToString();
                        var res = GetVirtualMonitorList();
                        var selectedResIndex = DisplayDriverCombo.SelectedIndex;

                        bool isSendEvent = true;
                        bool addVirtualMonitor = false;
                        // Example: "1920x1080" splits into "1920" and "1080", giving width 1920
                        // and height 1080. If either part fails to parse, the request keeps width
                        // and height at 0, while the stored record takes whatever values were
                        // parsed.
                        var parts = selectedRes.Split('x').ToArray();
                        int width = 0;
                        int height = 0;
                        if (parts.Length > 0)
                        {
                            int.TryParse(parts[0], out width);
                        }
                        if (parts.Length > 1)
                        {
                            int.TryParse(parts[1], out height);
                        }
                        VirtualMonitorDataClass vmdataClassObj = new VirtualMonitorDataClass();
                        vmdataClassObj.Add = true;
                        vmdataClassObj.MonitorIndex = 0;
                        if (width > 0 && height > 0)
                        {
                            vmdataClassObj.MonitorWidth = width;
                            vmdataClassObj.MonitorHeight = height;
                        }

                        List<VirtualMonitorClass> vmList = new List<VirtualMonitorClass>();
                        string monitorIndexList = "0";

                        var virtualDisObj = CreateVirtualMonitorClassObject(selectedRes, width, height);
                        if (!string.IsNullOrEmpty(res))
                        {
                            // If the stored text fails to parse, vmList stays the empty list
                            // assigned above. The monitor is then still added: index 1 is set, but
                            // the index list stays "0" and the event is sent. If the text parses
                            // to null, nothing is added.
                            try
                            {
                                vmList = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(res);
                            }
                            catch (Exception) { }
                            if (vmList != null)
                            {
                                virtualDisObj.index = 1;
                                if (vmList.Count > 0)
                                {
                                    // When the existing monitor uses driver slot 1, the new one
                                    // takes slot 2 and MonitorIndex 1 in both the record and the
                                    // request. Otherwise it keeps the defaults of 1 and 0.
                                    if (vmList[0].driverindex == 1)
                                    {
                                        virtualDisObj.driverindex = 2;
                                        virtualDisObj.MonitorIndex = 1;
                                        vmdataClassObj.MonitorIndex = 1;
                                    }
                                    monitorIndexList = "2";
                                    isSendEvent = false;
                                    Log.WriteLogFile("AddDisplayDriver_Click : Ignore VMApp Launch for 2nd Monitor");
                                }
                                addVirtualMonitor = true;
                            }
                        }
                        else
                        {
                            addVirtualMonitor = true;
                        }

                        if (addVirtualMonitor)
                        {
                            Log.WriteLogFile("AddDisplayDriver_Click : Create Virtual Monitor");
                            CreateVirtualMonitorAndPopulateIniValues(vmdataClassObj, vmList, virtualDisObj, monitorIndexList);
                        }
                        else
                        {
                            Log.WriteLogFile("AddDisplayDriver_Click : Failed to Create Virtual Monitor");
                        }

                        // Only a first monitor sets the event, asking the other process to run the
                        // virtual monitor app rather than modify the driver.
                        if (isSendEvent)
                        {
                            ConfigurationIniFile.GetInstance.Write("ModifyDriver", "0", "Virtual Monitor");
                            ConfigurationIniFile.GetInstance.Write("RunVirtualMonitorApp", "1", "Virtual Monitor");
                            SetRPCVirtualMonitorDriverModifyEvent();
                            Log.WriteLogFile("AddDisplayDriver_Click : Event Sent to Viewer Service");
                        }

                        // The button is re-enabled whether or not creation succeeded.
                        AddDisplayDriver.IsEnabled = true;
                    }
                }
                else
                {
                    // Shown when the grid already holds two rows.
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GalviRio.Properties.strings.VM_Virtual_Display
                        , GalviRio.Properties.strings.VM_Only_Create_Up_To_2_Virtual_Displays
                        , RPCMessageBoxOperation.VirtualDisplay2Monitors);
                }

                RemotePCMainUI.ClearFocusFromElement(AddDisplayDriver);
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ AddDisplayDriver_Click : " + ess.ToString());
            }
            // The sleep blocks this thread for 500 ms before IgnoreResoltionChange is cleared, so
            // the flag stays set a little past the display change.
            System.Threading.Thread.Sleep(500);
            ConfigurationIniFile.GetInstance.Write("IgnoreResoltionChange", "0", "Virtual Monitor");
        }

        /// <summary>
        /// Removes the selected monitor by matching the row position to a stored index.
        /// VMDriver.exe is run with Add=false and that record's MonitorIndex. If one monitor
        /// remains, it is renumbered to index 0, its MonitorIndex becomes the index list, and no
        /// event is sent. If none remain, both lists are emptied and the event is sent with
        /// ModifyDriver=0 and RunVirtualMonitorApp=0.
        /// </summary>
        private void RemoveDisplayDriver_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("IgnoreResoltionChange", "1", "Virtual Monitor");
            try
            {
                if (VirtualDisplayList.SelectedItem != null)
                {
                    int currentIndex = VirtualDisplayList.SelectedIndex;
                    bool isSendEvent = true;
                    var res = GetVirtualMonitorList();
                    VirtualMonitorDataClass vmdataClassObj = new VirtualMonitorDataClass();
                    vmdataClassObj.Add = false;

                    if (!string.IsNullOrEmpty(res))
                    {
                        List<VirtualMonitorClass> vmList = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(res);
                        if (vmList != null)
                        {
                            // Row positions line up with stored index values because
                            // LoadVirtualMonitorData puts index 0 before any other. For example,
                            // selecting the second row (position 1) finds the record with index 1.
                            var remDisItem = vmList.FirstOrDefault(x => x.index == currentIndex);
                            if (remDisItem != null)
                            {
                                vmdataClassObj.MonitorIndex = remDisItem.MonitorIndex;
                                // The record is dropped from the stored list whatever exit code
                                // the tool returns.
                                RemoveVirtualMonitor(vmdataClassObj);

                                vmList.Remove(remDisItem);
                                string index0 = string.Empty;
                                string monitorIndexList = string.Empty;
                                if (vmList.Count > 0)
                                {
                                    // Example: removing index 0 when two monitors exist leaves the
                                    // former index-1 record, now index 0. If its MonitorIndex is
                                    // 1, the index list becomes "1".
                                    vmList[0].index = 0;
                                    monitorIndexList = vmList[0].MonitorIndex.ToString();
                                    index0 = JsonConvert.SerializeObject(vmList);
                                    isSendEvent = false;
                                    Log.WriteLogFile("RemoveDisplayDriver_Click : Ignore VMApp Launch for 2nd Monitor");
                                }
                                WriteVirtualMonitorList(index0);
                                WriteVirtualMonitorIndexList(monitorIndexList);

                                LoadVirtualMonitorData();
                            }
                        }
                    }
                    // This is also reached when nothing was stored or the selected row matched no
                    // record.
                    if (isSendEvent)
                    {
                        ConfigurationIniFile.GetInstance.Write("ModifyDriver", "0", "Virtual Monitor");
                        ConfigurationIniFile.GetInstance.Write("RunVirtualMonitorApp", "0", "Virtual Monitor");
                        SetRPCVirtualMonitorDriverModifyEvent();
                        Log.WriteLogFile("RemoveDisplayDriver_Click : Event Sent to Viewer Service");
                    }
                }

                RemotePCMainUI.ClearFocusFromElement(RemoveDisplayDriver);
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ RemoveDisplayDriver_Click : " + ess.ToString());
            }
            System.Threading.Thread.Sleep(500);
            ConfigurationIniFile.GetInstance.Write("IgnoreResoltionChange", "0", "Virtual Monitor");
        }

        /// <summary>
        /// Only enables Remove. A cleared selection does not disable it here;
        /// LoadVirtualMonitorData does that.
        /// </summary>
        private void VirtualDisplayList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (VirtualDisplayList.SelectedItem != null)
                {
                    RemoveDisplayDriver.IsEnabled = true;
                    RemoveDisplayDriver.Style = (Style)this.Resources["DeleteButtonStyle"];
                }
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ VirtualDisplayList_SelectionChanged : " + ess.ToString());
            }
        }

        private void btnVirtualDisplayClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("RPC VMD : E @ btnVirtualDisplayClose_Click : " + ess.ToString());
            }
        }

        private void WindowsDisplaySettingsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Open Windows Display Settings");
                // ms-settings: URIs need shell execution to open the Settings app.
                System.Diagnostics.Process.Start(new ProcessStartInfo("ms-settings:display") { UseShellExecute = true });
                Log.WriteLogFile("Launched Windows Display Settings");
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ WindowsDisplaySettingsButton_Click : " + ess.ToString());
            }
        }

        /// <summary>
        /// Marks left-button mouse moves over the header as handled in the preview phase, so those
        /// drags do not reach the header's own handling.
        /// </summary>
        private void GridViewHeader_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the raw JSON list of added monitors, which is empty when none are stored.
        /// </summary>
        private string GetVirtualMonitorList()
        {
            return ConfigurationIniFile.GetInstance.Read("Added List", "Virtual Monitor");
        }

        private void WriteVirtualMonitorList(string displayMonitorList)
        {
            Log.WriteLogFile("WriteVirtualMonitorList : " + displayMonitorList);
            ConfigurationIniFile.GetInstance.Write("Added List", displayMonitorList, "Virtual Monitor");
        }

        /// <summary>
        /// Holds "0" after a first add, "2" after a second add, the remaining MonitorIndex after a
        /// removal, and an empty value after clearing.
        /// </summary>
        private void WriteVirtualMonitorIndexList(string indexList)
        {
            Log.WriteLogFile("WriteVirtualMonitorIndexList : " + indexList);
            ConfigurationIniFile.GetInstance.Write("Monitor List", indexList, "Virtual Monitor");
        }

        /// <summary>
        /// Opens the named event by name and sets it. If no process has created the event,
        /// OpenExisting throws and the failure is only logged.
        /// </summary>
        private void SetRPCVirtualMonitorDriverModifyEvent()
        {
            try
            {
                System.Threading.EventWaitHandle.OpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE).Set();
                Log.WriteLogFile("SetRPCVirtualMonitorDriverModifyEvent : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE);
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ SetRPCVirtualMonitorDriverModifyEvent " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE + " : " + ess.ToString());
            }
        }

        /// <summary>
        /// The defaults describe a first monitor; AddDisplayDriver_Click adjusts index, driverindex
        /// and MonitorIndex for a second one.
        /// </summary>
        private VirtualMonitorClass CreateVirtualMonitorClassObject(string selectedRes, int width, int height)
        {
            return new VirtualMonitorClass()
            {
                index = 0,
                driverindex = 1,
                MonitorIndex = 0,
                MonitorRes = selectedRes,
                MonitorWidth = width,
                MonitorHeight = height
            };
        }

        /// <summary>
        /// On success, stores the device name the tool reported, appends the record and writes both
        /// lists; on failure, it leaves them untouched. The grid is reloaded in either case.
        /// </summary>
        private void CreateVirtualMonitorAndPopulateIniValues(VirtualMonitorDataClass vmdcObj, List<VirtualMonitorClass> vmList, VirtualMonitorClass virtualDisObj, string monitorIndexList)
        {
            string deviceName = string.Empty;
            if (CreateVirtualMonitor(vmdcObj, ref deviceName))
            {
                virtualDisObj.DeviceName = deviceName;
                vmList.Add(virtualDisObj);
                var json = JsonConvert.SerializeObject(vmList);
                WriteVirtualMonitorList(json);
                WriteVirtualMonitorIndexList(monitorIndexList);
            }
            else
            {
                Log.WriteLogFile("CreateVirtualMonitorAndPopulateIniValues : Failed to Create Virtual Monitor");
            }
            LoadVirtualMonitorData();
        }

        /// <summary>
        /// Returns the tool's result but reads CurrentDeviceName in every case, so on failure
        /// deviceName is whatever the INI already held.
        /// </summary>
        private bool CreateVirtualMonitor(VirtualMonitorDataClass vmdcObj, ref string deviceName)
        {
            string json = JsonConvert.SerializeObject(vmdcObj);
            Log.WriteLogFile("CreateVirtualMonitorDriver json : " + json);
            bool isSuccess = LaunchVMDriverExe(json);
            deviceName = ConfigurationIniFile.GetInstance.Read("CurrentDeviceName", "Virtual Monitor");
            Log.WriteLogFile("CreateVirtualMonitorDriver deviceName : " + deviceName);
            return isSuccess;
        }

        private void RemoveVirtualMonitor(VirtualMonitorDataClass vmdcObj)
        {
            string json = JsonConvert.SerializeObject(vmdcObj);
            Log.WriteLogFile("RemoveVirtualMonitor json : " + json);
            LaunchVMDriverExe(json);
        }

        /// <summary>
        /// Starts VMDriver.exe from this assembly's folder with "virtualmonitordriver" followed by
        /// the request JSON as UTF-8 Base64, then waits up to 30 s. Only exit code 1 counts as
        /// success. A failed start, any other exit code or an exception gives false.
        /// </summary>
        private bool LaunchVMDriverExe(string virtualMonitorJson)
        {
            try
            {
                string pwd = Assembly.GetExecutingAssembly().Location.ToString();
                // Everything up to and including the last backslash is the folder; for example,
                // C:\App\GalviRio.exe gives C:\App\VMDriver.exe.
                string appPath = pwd.Substring(0, pwd.LastIndexOf('\\') + 1) + "VMDriver.exe";
                string vmdEncData = Convert.ToBase64String(Encoding.UTF8.GetBytes(virtualMonitorJson));
                string cmdLine = "virtualmonitordriver " + vmdEncData;
                var process = Process.Start(new ProcessStartInfo(appPath, cmdLine));

                Log.WriteLogFile("RPC VMD : VMDriver Launched with Cmd : " + cmdLine);

                if (process != null)
                {
                    // If the tool is still running after 30 s, reading ExitCode throws and the
                    // catch makes the method return false.
                    process.WaitForExit(30000);
                    int exitCode = process.ExitCode;
                    Log.WriteLogFile("RPC VMD : VMDriver exited with code: " + exitCode.ToString());
                    if (exitCode == 1)
                    {
                        Log.WriteLogFile("RPC VMD : VMDriver executed successfully.");
                        return true;
                    }
                    else
                    {
                        Log.WriteLogFile("RPC VMD : VMDriver failed with exit code: " + exitCode.ToString());
                    }
                }
                else
                {
                    Log.WriteLogFile("RPC VMD : VMDriver failed to start.");
                }
            }
            catch (Exception ess)
            {
                Log.WriteLogFile("E @ LaunchVMDriverExe : " + ess.ToString());
            }
            return false;
        }
    }
}
