/*
 * Lets the user choose how this machine can be woken remotely: not at all, through chosen mediator
 * machines on the local network, or through a public IP address and port. The choice is saved per
 * user in the configuration INI file and sent to the service. On load the window rebuilds its
 * state from the WOLMID key, falling back to older keys, and fills two list views whose
 * ItemsSource are plain string lists of host names. Mediators move between the eligible and added
 * lists by reassigning fresh lists, and on OK those names are mapped back to machine IDs through
 * OnlineMachineList. The OK and Cancel buttons switch role by their displayed text, which the
 * Show/HideAddMediatorStackPanel methods set, so those texts and the handlers' comparisons must
 * stay in step.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ColorDialog = System.Windows.Forms.ColorDialog;
using Point = System.Drawing.Point;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for WakeOnLan.xaml
    /// </summary>
    /// 
    public partial class WakeOnLan : System.Windows.Window, IDisposable
    {
        #region Dispose
        private bool disposedValue;
        /// <summary>
        /// Both Dispose() and the finalizer route here, and the disposedValue flag makes the body
        /// run at most once, whichever caller comes first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~WakeOnLan()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the garbage collector not to run the finalizer, since disposal has already
            // gone through Dispose(bool).
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Online hosts captured on load, with status 1 or 2 and the self-computer marker
        /// collapsed. The save methods use it to turn host names from lvAddedMediator back into
        /// machine IDs, so a name not found in it is dropped when saving.
        /// </summary>
        private List<RemoteHostModel> OnlineMachineList = new List<RemoteHostModel>();
        /// <summary>
        /// Hosts restored from stored settings by PopulateCurrentMediatorsList; on load their host
        /// names are kept out of the eligible list. Later add and remove actions change only the
        /// list views, not this field.
        /// </summary>
        private List<RemoteHostModel> MediatorsList = new List<RemoteHostModel>();
        /// <summary>
        /// Cap on the added mediators list, enforced by HandleMediatorSelection through its
        /// remaining-slot count.
        /// </summary>
        private int MAXAllOWEDMEDIATORS = 5;//max 5 mediators we can add

        /// <summary>
        /// Value of the AllAdapterMacAddress setting, read on load and written as the second field
        /// of every non-empty WOLMID value.
        /// </summary>
        private string SystemEtherNetMacID = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public WakeOnLan()
        {
            // Rendering is forced to software for the whole process before the XAML is loaded; any
            // exception is logged and swallowed, so construction does not throw to the caller.
            try
            {
                // To render in software mode.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                InitializeComponent();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ WakeOnLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// OnLoad method of WakeOnLanWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WakeOnLanWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts on the configuration panel with the mode grids hidden; HandleWOLValue
                // reveals the right grid when a stored value is found.
                grdConfigureWakeOnLan.Visibility = Visibility.Visible;
                grdWakeOnLanLocalNetwork.Visibility = Visibility.Collapsed;
                grdWakeOnLanPublicIP.Visibility = Visibility.Collapsed;
                grdAddMediator.Visibility = Visibility.Collapsed;

                // Settings live in an INI section named after the user name read from
                // DesktopIconClick, so each user keeps separate Wake-on-LAN settings.
                string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string sWOLMID = ConfigurationIniFile.GetInstance.Read("WOLMID", sUsername);
                SystemEtherNetMacID = ConfigurationIniFile.GetInstance.Read("AllAdapterMacAddress", "General Settings");

                // WOLMID, which holds machine IDs, takes precedence, and the older WOL key,
                // matched by host names, is read only when WOLMID is empty. With neither present,
                // mode 0 is shown and the saved mediators and public address are still restored,
                // so they are ready if the user switches mode.
                if (!string.IsNullOrEmpty(sWOLMID))
                {
                    HandleWOLValue(sWOLMID, isMACIDMAP: true);
                }
                else
                {
                    string sWOLValue = ConfigurationIniFile.GetInstance.Read("WOL", sUsername);
                    if (!string.IsNullOrEmpty(sWOLValue))
                    {
                        HandleWOLValue(sWOLValue, isMACIDMAP: false);
                    }
                    else
                    {
                        cmbWOL.SelectedIndex = 0;
                        LoadPreviousMediatorsList();
                        LoadPreviousPublicIp();
                    }
                }

                // Keeps hosts with status 1 or 2 whose self-computer marker is collapsed; a null
                // CompleteHostList yields an empty list instead of throwing.
                OnlineMachineList = RemotePCMainUI.GetInstance.CompleteHostList?.Where(x => ((x.HostStatus == 1 || x.HostStatus == 2) && x.ShowSelfComputer == Visibility.Collapsed))?.ToList() ?? new List<RemoteHostModel>();

                // On a regular host the machine's own entry, matched by the ID setting, is also
                // removed so it cannot be offered as a mediator.
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    string sMACID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

                    RemoteHostModel hostWithMacId = OnlineMachineList.FirstOrDefault(x => x.MachineID == sMACID);
                    if (hostWithMacId != null)
                    {
                        OnlineMachineList.Remove(hostWithMacId);
                    }
                }

                // Relies on MediatorsList having been filled by the restore steps above, because
                // host names already added are left out. Example: online A, B and C with B
                // restored gives eligible A and C.
                List<string> onlineMachineListForAddingMediator = OnlineMachineList.Select(x => x.HostName).Where(hostmodel => !MediatorsList.Select(x => x.HostName).Contains(hostmodel)).ToList();

                lvEligibleMediator.ItemsSource = onlineMachineListForAddingMediator;

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ WakeOnLanWindow_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// AddMediatorButton_Click EventHandler method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddMediator_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvAddedMediator.SelectedItems.Count > MAXAllOWEDMEDIATORS)
                {
                    ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_Addcomputers, GalviRio.Properties.strings.String_YouCanError);
                }
                else
                {
                    // The add panel opens only when at least one eligible host remains, and its
                    // selection is cleared first so earlier picks are not carried in.
                    List<string> eligibleMediatorsList = GetEligibleMediatorsList();

                    if (eligibleMediatorsList.Count > 0)
                    {
                        lvEligibleMediator.SelectedItems.Clear();
                        ShowAddMediatorStackPanel();
                    }
                    else
                    {
                        ShowMessageBoxDialogWindow(String.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name), GalviRio.Properties.strings.String_Noavailable);
                    }
                }
                // Runs on every path, including after a message box, so a selection in the added
                // list does not survive the click.
                lvAddedMediator.SelectedItems.Clear();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ AddMediatorButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// RemoveMediatorButton_Click EventHandler method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveMediator_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works on copies of both lists and then rebinds them, since the plain string
                // lists behind ItemsSource raise no change notifications. Example: added [A, B],
                // eligible [C], removing B gives added [A] and eligible [C, B].
                List<string> selectedItemsFromAddedMediatorsList = GetAddedMediatorSelectedItems();

                List<string> addedMediatorsList = GetAddedMediatorsList();
                List<string> eligibleMediatorsList = GetEligibleMediatorsList();

                foreach(string removableItem in selectedItemsFromAddedMediatorsList)
                {
                    if (addedMediatorsList.Contains(removableItem))
                    {
                        addedMediatorsList.Remove(removableItem);
                    }

                    // The Contains checks keep a name from appearing twice in either list.
                    if (!eligibleMediatorsList.Contains(removableItem))
                    {
                        eligibleMediatorsList.Add(removableItem);
                    }
                }

                // Assigning new list objects makes the list views rebuild their items.
                // MediatorsList is not touched, because saving reads lvAddedMediator directly.
                lvEligibleMediator.ItemsSource = eligibleMediatorsList;
                lvAddedMediator.ItemsSource = addedMediatorsList;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ RemoveMediatorButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// WakeOnLanCancel_Click EventHandler method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button text tells which panel is showing. String_Cancel on the configuration
                // panel closes the window, while the String_Close text set by
                // ShowAddMediatorStackPanel only returns to the configuration panel.
                if (btnCancel.Content.ToString() == GalviRio.Properties.strings.String_Cancel)
                {
                    CloseWakeOnLanWindow();
                }
                else
                {
                    HideAddMediatorStackPanel();
                    lvAddedMediator.SelectedItems.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ WakeOnLanCancel_Click : " + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // String_OK or String170 means the configuration panel is active and the chosen
                // mode is applied. Any other text, such as String191 from
                // ShowAddMediatorStackPanel, means the add panel is showing and OK confirms the
                // mediator picks.
                if (btnOK.Content.ToString() == GalviRio.Properties.strings.String_OK || btnOK.Content.ToString() == GalviRio.Properties.strings.String170)
                {
                    // Each case saves the selected mode through its handler, which closes the
                    // window on success. It then stores the inputs of the other modes under their
                    // own keys, so reopening shows them again.
                    switch (cmbWOL.SelectedIndex)
                    {
                        case 0:
                            HandleNoWakeOnLanSelection();
                            StoreCurrentMediatorsList();
                            StoreCurrentPublicIp();
                            break;

                        case 1:
                            // If no mediators were added, this shows a message and leaves the
                            // window open, but the public address is still stored by the next
                            // call.
                            HandleWakeOnLanLocalNetworkSelection();
                            StoreCurrentPublicIp();
                            break;

                        case 2:
                            HandleWakeOnLanPublicIPSelection();
                            StoreCurrentMediatorsList();
                            break;
                    }
                }
                else
                {
                    HandleMediatorSelection();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ btnOK_Click : " + ex.ToString());
            }
        }


        /// <summary>
        /// WakeOnLanComboBox_SelectionChanged method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void cmbWOL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Changes raised before the window has loaded are ignored, which is why
                // HandleWOLValue sets grid visibility itself.
                if (this.IsLoaded)
                {
                    // Index 0 hides both mode grids, 1 shows the local-network grid and 2 shows
                    // the public-address grid; the same indexes pick the save path in btnOK_Click.
                    switch (cmbWOL.SelectedIndex)
                    {
                        case 0:
                            grdWakeOnLanLocalNetwork.Visibility = Visibility.Collapsed;
                            grdWakeOnLanPublicIP.Visibility = Visibility.Collapsed;
                            break;

                        case 1:
                            grdWakeOnLanLocalNetwork.Visibility = Visibility.Visible;
                            grdWakeOnLanPublicIP.Visibility = Visibility.Collapsed;
                            break;

                        case 2:
                            grdWakeOnLanLocalNetwork.Visibility = Visibility.Collapsed;
                            grdWakeOnLanPublicIP.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ cmbWOL_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Close button event handler method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseWakeOnLanWindow();
        }

        /// <summary>
        /// Validates input port text to accept only numbers for the port field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtWOLPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, and setting Handled cancels that typed
            // text, so typing "a" is dropped while "7" goes through. ValidatePort still checks the
            // final text when saving.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Handles existing Wake On Lan value and presents it to the user.
        /// </summary>
        /// <param name="localWOLValue"></param>
        private void HandleWOLValue(string localWOLValue, bool isMACIDMAP)
        {
            try
            {
                // WOLMID values are pipe-separated with the mode in the first field. They take the
                // form "1|<adapter value>|id1|id2..." or "2|<adapter value>|<ip>|<port>", as
                // written by HandleWakeOnLanLocalNetworkSelection and ProcessValidPublicIPInput;
                // any other first field changes nothing here.
                List<string> valueList = localWOLValue.Split('|').ToList();

                if (localWOLValue.StartsWith("1|"))
                {
                    // Mediators start at the third field, so a value with two fields or fewer
                    // restores no mediators.
                    if (valueList.Count > 2)
                    {
                        PopulateCurrentMediatorsList(valueList, isMACIDMAP);
                    }

                    cmbWOL.SelectedIndex = 1;
                    grdWakeOnLanLocalNetwork.Visibility = Visibility.Visible;
                    // The public address is loaded from its own key even in local mode, so
                    // switching to mode 2 shows the last saved address.
                    LoadPreviousPublicIp();
                }
                else if (localWOLValue.StartsWith("2|"))
                {
                    if (valueList.Count == 4)
                    {
                        txtWOLPublicIP.Text = valueList[2];
                        txtWOLPort.Text = valueList[3];
                        cmbWOL.SelectedIndex = 2;
                        grdWakeOnLanPublicIP.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cmbWOL.SelectedIndex = 1;
                        grdWakeOnLanLocalNetwork.Visibility = Visibility.Visible;
                    }

                    // In mode 2 the mediators come from their separate keys, loaded here so they
                    // reappear if the user switches to local mode.
                    LoadPreviousMediatorsList();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ HandleWOLValue : " + ex.ToString());
            }
        }

        /// <summary>
        /// Begins process of iterating through list and adding mediators to added mediators list.
        /// </summary>
        /// <param name="localWOLValues"></param>
        private void PopulateCurrentMediatorsList(List<string> localWOLValues, bool isMACIDMAP)
        {
            // The first two fields are skipped, so callers must pass at least two entries;
            // LoadPreviousMediatorsList adds two placeholders for this.
            List<string> mediatorMachineIds = localWOLValues.GetRange(2, localWOLValues.Count - 2);

            List<RemoteHostModel> mediators = new List<RemoteHostModel>();

            // With isMACIDMAP the entries are machine IDs, otherwise host names. Each is matched
            // against the full host list, not only online hosts; entries with no match are
            // dropped, and a repeated entry is added once per occurrence.
            if (isMACIDMAP)
            {
                foreach (string wolvalue in mediatorMachineIds)
                {
                    RemoteHostModel wolItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(hostmodel => hostmodel.MachineID == wolvalue);
                    if (wolItem != null)
                        mediators.Add(wolItem);
                }
            }
            else
            {
                foreach (string wolvalue in mediatorMachineIds)
                {
                    RemoteHostModel wolItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(hostmodel => hostmodel.HostName == wolvalue);
                    if (wolItem != null)
                        mediators.Add(wolItem);
                }
            }

            // Replaces the whole list, and the added list view is rebound to the matching host
            // names.
            MediatorsList = mediators;

            List<string> addedMediatorsList = MediatorsList.Select(x => x.HostName).ToList();

            lvAddedMediator.ItemsSource = addedMediatorsList;
        }

        /// <summary>
        /// Loads previously added mediators list.
        /// </summary>
        private void LoadPreviousMediatorsList()
        {
            // Prefers the "WOL Local MacID" key, holding machine IDs, and falls back to the "WOL
            // Local" key, holding host names.
            bool isMACIDMAP = true;

            string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string sWOLMID = ConfigurationIniFile.GetInstance.Read("WOL Local MacID", sUsername);

            if (string.IsNullOrEmpty(sWOLMID))
            {
                isMACIDMAP = false;
                sWOLMID = ConfigurationIniFile.GetInstance.Read("WOL Local", sUsername);
            }

            if (!string.IsNullOrEmpty(sWOLMID))
            {
                // StoreCurrentMediatorsList writes values like "|A1|B2", so the split begins with
                // an empty element that is looked up like any other entry.
                List<string> localWOLValues = sWOLMID.Split('|').ToList();

                // Two placeholder fields stand in for the mode and adapter fields, so GetRange(2,
                // ...) in PopulateCurrentMediatorsList lands on the stored entries. Example:
                // "|A1|B2" becomes [1, 1, empty, A1, B2], and the range taken is [empty, A1, B2].
                List<string> newWOLValueList = new List<string>();
                newWOLValueList.Add("1");
                newWOLValueList.Add("1");

                newWOLValueList.AddRange(localWOLValues);

                PopulateCurrentMediatorsList(newWOLValueList, isMACIDMAP);
            }
        }

        /// <summary>
        /// Loads previously added Public IP and Port.
        /// </summary>
        private void LoadPreviousPublicIp()
        {
            string sIP = string.Empty;
            // Port 9 is used when nothing is stored or the stored port field is empty; a stored
            // value without exactly two fields is ignored entirely.
            string sPort = "9";

            string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string sWOLPublic = ConfigurationIniFile.GetInstance.Read("WOL Public", sUsername); // Public IP  and Port
            if (!string.IsNullOrEmpty(sWOLPublic))
            {
                string[] wolPublic = sWOLPublic.Split('|');
                if (wolPublic.Length == 2)
                {
                    sIP = wolPublic[0];
                    sPort = wolPublic[1];
                }
            }

            if (string.IsNullOrEmpty(sPort))
            {
                sPort = "9";
            }

            txtWOLPublicIP.Text = sIP;
            txtWOLPort.Text = sPort;
        }

        /// <summary>
        /// Stores the machine IDs of the added mediators.
        /// </summary>
        private void StoreCurrentMediatorsList()
        {
            // Builds "|id1|id2" with a leading separator for each host found, leaving out host
            // names no longer in OnlineMachineList. With no mediators an empty string is written,
            // clearing the key.
            string wolvalue = string.Empty;

            List<string> addedMediatorsList = GetAddedMediatorsList();

            if (addedMediatorsList.Count > 0)
            {
                foreach (string machineName in addedMediatorsList)
                {
                    RemoteHostModel selectedMachine = OnlineMachineList.FirstOrDefault(x => x.HostName == machineName);

                    if (selectedMachine != null)
                    {
                        wolvalue = wolvalue + "|" + selectedMachine.MachineID;
                    }
                }
            }

            //To support with old code as a fallback option
            string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            ConfigurationIniFile.GetInstance.Write("WOL Local MacID", wolvalue, sUsername);

        }

        /// <summary>
        /// Store public IP Address and Port in the configuration file.
        /// </summary>
        private void StoreCurrentPublicIp()
        {
            // The trimmed text is saved without validation as "ip|port", which
            // LoadPreviousPublicIp splits back apart. Empty fields give "|", which loads back as
            // an empty address and port 9.
            string ipAddress = TrimInput(txtWOLPublicIP.Text);
            string port = TrimInput(txtWOLPort.Text);

            string wolValue = ipAddress + "|" + port;

            string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            ConfigurationIniFile.GetInstance.Write("WOL Public", wolValue, sUsername); // Public IP  and Port
        }

        /// <summary>
        /// Moves the selected eligible machines to the added mediators list.
        /// </summary>
        private void HandleMediatorSelection()
        {
            // Only free slots are filled: with 3 added and a cap of 5, two slots remain, so
            // selecting four hosts moves the first two in SelectedItems order and leaves the rest
            // eligible.
            if (lvEligibleMediator.SelectedItems.Count > 0)
            {
                int actualAccessLeftForAddingMediator = MAXAllOWEDMEDIATORS - GetAddedMediatorsList().Count;

                List<string> selectedItemsFromListView = GetEligibleMediatorSelectedItems();

                List<string> addedMediatorsList = GetAddedMediatorsList();
                List<string> eligibleMediatorsList = GetEligibleMediatorsList();

                foreach (string listViewItem in selectedItemsFromListView)
                {
                    if (actualAccessLeftForAddingMediator <= 0)
                    {
                        break;
                    }

                    if (eligibleMediatorsList.Contains(listViewItem))
                    {
                        eligibleMediatorsList.Remove(listViewItem);
                    }

                    if (!addedMediatorsList.Contains(listViewItem))
                    {
                        addedMediatorsList.Add(listViewItem);
                    }

                    // Counts down even when the name was already in the added list.
                    actualAccessLeftForAddingMediator--;
                }

                lvEligibleMediator.ItemsSource = eligibleMediatorsList;
                lvAddedMediator.ItemsSource = addedMediatorsList;

                // Returns to the configuration panel only after a move; with nothing selected the
                // add panel stays open behind the message.
                HideAddMediatorStackPanel();
            }
            else
            {
                ShowMessageBoxDialogWindow(String.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name), GalviRio.Properties.strings.String_SelectAError);
            }
        }

        /// <summary>
        /// Grant wake up access to selected machines over network to respond to wake up request sent from resource machine.
        /// </summary>
        private void HandleWakeOnLanLocalNetworkSelection()
        {
            // Writes two values: WOLMID as "1|<SystemEtherNetMacID>|id1|..." and the older "WOL
            // Local MacID" key as "|id1|...". Example: added A and B with IDs x and y and adapter
            // value M give "1|M|x|y" and "|x|y".
            List<string> addedMediatorsList = GetAddedMediatorsList();

            if (addedMediatorsList.Count > 0)
            {
                string wolvalue = string.Empty;
                string selfMacID = "1|" + SystemEtherNetMacID;

                foreach (string machineName in addedMediatorsList)
                {
                    RemoteHostModel selectedMachine = OnlineMachineList.FirstOrDefault(x => x.HostName == machineName);

                    if (selectedMachine != null)
                    {
                        wolvalue = wolvalue + "|" + selectedMachine.MachineID;
                        selfMacID = selfMacID + "|" + selectedMachine.MachineID;
                    }
                }

                ConfigurationIniFile.GetInstance.Write("WOLMID", selfMacID, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));

                //To support with old code as a fallback option
                ConfigurationIniFile.GetInstance.Write("WOL Local MacID", wolvalue, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));

                // The service receives the same string stored in WOLMID, and the window closes
                // only after both writes and the notification.
                EventsToService.GetInstance.NotifyWOLUpdateToService(selfMacID);

                CloseWakeOnLanWindow();
            }
            else
            {
                // With no mediators nothing is saved and the window stays open.
                ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_Addcomputers, GalviRio.Properties.strings.String_CompMediator);
            }
        }

        /// <summary>
        /// Disable Wake on LAN setting.
        /// </summary>
        private void HandleNoWakeOnLanSelection()
        {
            // Clears WOLMID and sends the service an empty value; on the next load the empty
            // WOLMID makes the window read the older WOL key instead.
            ConfigurationIniFile.GetInstance.Write("WOLMID", "", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            EventsToService.GetInstance.NotifyWOLUpdateToService("");
            CloseWakeOnLanWindow();
        }

        /// <summary>
        /// Grant wake up access to machine with the given Public IP Address and Port number from outside the local network.
        /// </summary>
        private void HandleWakeOnLanPublicIPSelection()
        {
            // Checks run in order: a non-empty address, resolution through CheckIsValidDomain,
            // IPv4 format of the resolved or typed address, then the port, where an empty port
            // becomes 9. Each failure shows a message and focuses the field without saving.
            string ipAddress = TrimInput(txtWOLPublicIP.Text);
            string port = TrimInput(txtWOLPort.Text);

            if (string.IsNullOrEmpty(ipAddress))
            {
                ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_InfoMissing, GalviRio.Properties.strings.String_EnterPublicIP);
                txtWOLPublicIP.Focus();
            }
            else
            {
                string outIPAddress = string.Empty;

                // A name that resolves replaces the typed text with the resolved address. When the
                // lookup fails inside CheckIsValidDomain, it still returns true with an empty
                // address, so the typed text itself must pass ValidateIPv4.
                if (CheckIsValidDomain(ipAddress, out outIPAddress))
                {
                    if (!string.IsNullOrEmpty(outIPAddress))
                    {
                        ipAddress = outIPAddress;
                    }

                    if (ValidateIPv4(ipAddress))
                    {
                        if (string.IsNullOrEmpty(port))
                        {
                            port = "9";
                        }
                        else
                        {
                            if (!ValidatePort(port))
                            {
                                ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_IncorrectInfo, GalviRio.Properties.strings.String_PortError);
                                txtWOLPort.Focus();
                                return;
                            }
                        }

                        // The third argument is the resolved address from CheckIsValidDomain, not
                        // the typed text, and is empty when nothing resolved.
                        ProcessValidPublicIPInput(ipAddress, port, outIPAddress);
                    }
                    else
                    {
                        ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_IncorrectInfo, GalviRio.Properties.strings.String_ValidPublicIP);
                        txtWOLPublicIP.Focus();
                    }
                }
                else
                {
                    ShowMessageBoxDialogWindow(GalviRio.Properties.strings.String_IncorrectInfo, GalviRio.Properties.strings.String_PublicIPError);
                    txtWOLPublicIP.Focus();
                }
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged, so callers still make their own IsNullOrEmpty
        /// checks.
        /// </summary>
        private string TrimInput(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Trim();
            }

            return input;
        }

        /// <summary>
        /// Stores the validated public IP address and port and notifies the service.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="domain"></param>
        private void ProcessValidPublicIPInput(string ipAddress, string port, string domain)
        {
            // WOLMID gets "2|<SystemEtherNetMacID>|<ip>|<port>", the four-field form
            // HandleWOLValue needs to restore mode 2. "WOL Public" gets the domain argument or the
            // IP plus the port, the two-field form LoadPreviousPublicIp reads.
            string selfMacID = "2|" + SystemEtherNetMacID + "|" + ipAddress + "|" + port;
            string selfWolValue = !string.IsNullOrEmpty(domain) ? domain + "|" + port : ipAddress + "|" + port;

            ConfigurationIniFile.GetInstance.Write("WOLMID", selfMacID, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            ConfigurationIniFile.GetInstance.Write("WOL Public", selfWolValue, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")); // Public IP  and Port

            EventsToService.GetInstance.NotifyWOLUpdateToService(selfMacID);

            CloseWakeOnLanWindow();
        }

        /// <summary>
        /// Gets the list of eligible mediators to which wake up access along with wake on lan request can be granted.
        /// </summary>
        /// <returns></returns>
        private List<string> GetEligibleMediatorsList()
        {
            return GetMediatorsItemsSourceList(lvEligibleMediator);
        }

        /// <summary>
        /// Gets the list of mediators, added to which the wake up access along with wake on lan request can be granted.
        /// </summary>
        /// <returns></returns>
        private List<string> GetAddedMediatorsList()
        {
            return GetMediatorsItemsSourceList(lvAddedMediator);
        }

        /// <summary>
        /// Gets the list of items from the list view control passed as parameter.
        /// </summary>
        /// <param name="listViewControl"></param>
        /// <returns></returns>
        private List<string> GetMediatorsItemsSourceList(System.Windows.Controls.ListView listViewControl)
        {
            List<string> mediatorsList = new List<string>();

            // Returns a copy, so callers must reassign ItemsSource for the view to change. An
            // unset or non-list ItemsSource gives an empty list, which callers treat as no
            // mediators.
            if (listViewControl.ItemsSource is IList mediatorItemsSource)
            {
                mediatorsList = mediatorItemsSource.Cast<string>().ToList();
            }

            return mediatorsList;
        }

        /// <summary>
        /// Get selected items from Eligible mediators list for adding them into added mediators list.
        /// </summary>
        /// <returns></returns>
        private List<string> GetEligibleMediatorSelectedItems()
        {
            return GetSelectedItemsFromList(lvEligibleMediator);
        }

        /// <summary>
        /// Get selected items from added mediators list for moving them to eligible mediators list.
        /// </summary>
        /// <returns></returns>
        private List<string> GetAddedMediatorSelectedItems()
        {
            return GetSelectedItemsFromList(lvAddedMediator);
        }

        /// <summary>
        /// Gets the selected items from the list view as a strings list.
        /// </summary>
        /// <param name="listViewControl"></param>
        /// <returns></returns>
        private List<string> GetSelectedItemsFromList(System.Windows.Controls.ListView listViewControl)
        {
            List<string> selectedItemsList = new List<string>();

            // SelectedItems is copied into a new list, so rebinding ItemsSource afterwards, which
            // can clear the selection, does not change the list already taken.
            if (listViewControl.SelectedItems is IList list)
            {
                selectedItemsList = list.Cast<string>().ToList();
            }

            return selectedItemsList;
        }

        /// <summary>
        /// Show the stackpanel to select mediators from an online machine list and hide other stackpanels.
        /// </summary>
        private void ShowAddMediatorStackPanel()
        {
            // Also sets the OK and Cancel texts that btnOK_Click and btnCancel_Click compare
            // against to decide what the buttons do.
            grdConfigureWakeOnLan.Visibility = Visibility.Collapsed;
            grdWakeOnLanLocalNetwork.Visibility = Visibility.Collapsed;
            grdAddMediator.Visibility = Visibility.Visible;
            tbWakeOnLanTitle.Text = GalviRio.Properties.strings.String_Addcomputers;
            btnOK.Content = GalviRio.Properties.strings.String191;
            btnCancel.Content = GalviRio.Properties.strings.String_Close;
        }

        /// <summary>
        /// Show the stackpanel to configure wake on lan access and hide other stackpanels.
        /// </summary>
        private void HideAddMediatorStackPanel()
        {
            // Restores String_OK and String_Cancel, the texts the click handlers treat as the
            // configuration panel, and shows the local-network grid again.
            grdConfigureWakeOnLan.Visibility = Visibility.Visible;
            grdWakeOnLanLocalNetwork.Visibility = Visibility.Visible;
            grdAddMediator.Visibility = Visibility.Collapsed;
            tbWakeOnLanTitle.Text = GalviRio.Properties.strings.String187;
            btnOK.Content = GalviRio.Properties.strings.String_OK;
            btnCancel.Content = GalviRio.Properties.strings.String_Cancel;
        }

        /// <summary>
        /// Shows the Customized message box window.
        /// </summary>
        /// <returns></returns>
        public bool ShowMessageBoxDialogWindow(string sTitle, string sDisplayMsg)
        {
            // Every message in this window goes through the shared message box with the
            // WOLSelectMediator operation, and its result is returned unchanged.
            return CommonMethods.GetInstance.ShowMessageBoxDialogWindow(sTitle, sDisplayMsg, RPCMessageBoxOperation.WOLSelectMediator);
        }

        /// <summary>
        /// Checks if the input domain name is valid.
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        private bool CheckIsValidDomain(string domainName, out string outIPAddress)
        {
            bool isValid = false;
            string ipAddress = string.Empty;

            try
            {
                // The DNS lookup runs on a worker task that is waited on for 2000 ms. A task that
                // finishes in time counts as valid, narrowed by CheckIsValidIPAddress if an
                // address came back; a timeout or an exception outside the task gives false.
                // Dns.GetHostAddresses also accepts a literal IP and returns it as itself, so
                // typed addresses pass through here too.
                if (Task<string>.Factory.StartNew(() =>
                {
                    try
                    {
                        // Only the first returned address is used, and it may be IPv6; such an
                        // address then fails CheckIsValidIPAddress.
                        IPAddress address = Dns.GetHostAddresses(domainName)[0];
                        ipAddress = address.ToString();
                        return address.ToString();

                    }
                    catch (Exception e)
                    {
                        Log.WriteLogFile("WakeOnLan : GetHostAddresses : " + e.ToString());
                        return string.Empty;
                    }
                }).Wait(2000))
                {
                    isValid = true;

                    if (!string.IsNullOrEmpty(ipAddress.ToString()))
                    {
                        isValid = CheckIsValidIPAddress(ipAddress.ToString());
                    }
                }
                else
                {
                    Log.WriteLogFile("WakeOnLan : WOL : Not a valid domain ");
                }
            }
            catch (Exception)
            {
                Log.WriteLogFile("WakeOnLan : WOL :Not a valid domain ");
            }

            // The address is handed back even when isValid is false, trimmed when non-empty.
            outIPAddress = ipAddress;

            if (!string.IsNullOrEmpty(outIPAddress))
            {
                outIPAddress = outIPAddress.Trim();
            }

            return isValid;
        }

        /// <summary>
        /// Checks if the input IP address is valid.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private bool CheckIsValidIPAddress(string ipAddress)
        {
            bool isValid = true;

            try
            {
                int ipAsNumber;
                bool isIntype = Int32.TryParse(ipAddress, out ipAsNumber);

                if (!isIntype)
                {
                    if (!ValidateIPv4(ipAddress))
                    {
                        if (ipAddress.ToString() != ".")
                        {
                            isValid = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isValid;
        }

        /// <summary>
        /// Validates IPv4 format.
        /// </summary>
        /// <param name="ipString"></param>
        /// <returns></returns>
        private bool ValidateIPv4(string ipString)
        {
            bool result = false;

            try
            {
                if (String.IsNullOrWhiteSpace(ipString))
                {
                    return false;
                }

                string[] splitValues = ipString.Split('.');
                if (splitValues.Length != 4)
                {
                    return false;
                }

                byte tempForParsing;
                result = splitValues.All(r => byte.TryParse(r, out tempForParsing));
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Validates port number range.
        /// </summary>
        /// <param name="portString"></param>
        /// <returns></returns>
        private bool ValidatePort(string portString)
        {
            try
            {
                // Non-numeric text or a value beyond Int32 throws and is caught as invalid.
                // Numbers from 0 to 65535 are accepted, so "9" passes and "70000" fails.
                int port = Convert.ToInt32(portString);

                if (port < 0 || port > 65535)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes WakeOnLanWindow window
        /// </summary>
        private void CloseWakeOnLanWindow()
        {
            try
            {
                // Every close started by this class's handlers, including after saving, sets
                // DialogResult to false, so the result alone does not tell a save from a cancel.
                // Any exception here is logged and swallowed.
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WakeOnLan : E @ CloseWakeOnLanWindow : " + ex.ToString());
            }
        }
    }
}
