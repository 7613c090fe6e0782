/*
 * Lets the logged-in user choose how this computer can be woken remotely: through mediator
 * computers on the local network, through a public IP address or domain with a port, or not at
 * all. The constructor fills PotentialMachineDetailsList from the user's cached host list via
 * PopulateOnlineList. It then restores the saved choice from RPCSettings.ini into
 * SelectedMachineDetailsList and the form fields. The add, remove and picker handlers edit
 * SelectedMachineDetailsList, which LocalMachineList shows after each Items.Refresh. On OK the
 * choice is written back to the ini under keys scoped by the logged-in user name, a
 * HOST_DETAILS_UPDATE JSON message is stored beside it, and the named event Global\\RPCWolUpdate
 * is set.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for WakeOnLAN
    /// </summary>
    public partial class WakeOnLAN : Window
    {
        #region Data
        private bool _hideRequest;
        private UIElement _parent;
        /// <summary>
        /// Mediators chosen for local wake-up. This list is the ItemsSource of LocalMachineList,
        /// and because it is a plain List, every add or remove must be followed by
        /// LocalMachineList.Items.Refresh to show up. Entries are matched by MachineID,
        /// EthernetMacID or MachineName, depending on the path.
        /// </summary>
        List<WolMachineDetails> SelectedMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Online hosts that can still be offered as mediators, rebuilt from scratch on each
        /// PopulateOnlineList call. It backs the MediatorComp picker and is also the lookup table
        /// used to turn saved IDs or names back into entries.
        /// </summary>
        List<WolMachineDetails> PotentialMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Shared reader and writer for RPCSettings.ini. Most keys in this window are read or
        /// written with the logged-in user name as the second argument, so settings are kept per
        /// user; that name is itself read from Username under DesktopIconClick.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Upper bound on SelectedMachineDetailsList, enforced by AddMediator_Click before opening
        /// the picker and by WOLAdd_Click while adding.
        /// </summary>
        private int MAXAllOWEDMEDIATORS = 5;
        /// <summary>
        /// Read once in the constructor from AllAdapterMacAddress and placed as the second field of
        /// every WOLMID value built on OK, e.g. 1|&lt;mac&gt;|&lt;id&gt;.
        /// </summary>
        private string SystemEtherNetMacID = string.Empty;
        #endregion

        #region Main Functions
        /// <summary>
        /// Builds the window, loads the online host list and restores the saved wake-up mode. The
        /// order matters: PopulateOnlineList must run before the saved mediators are restored,
        /// because saved entries are found by looking them up in PotentialMachineDetailsList. At
        /// that point SelectedMachineDetailsList is still empty, so every online host that passes
        /// the filter lands in the potential list. Any exception that escapes is swallowed, leaving
        /// the window in whatever state was reached.
        /// </summary>
        public WakeOnLAN()
        {
            try
            {
                //Turn off HW acceleration 
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                InitializeComponent();
                // Hooked to SourceInitialized so that RemoveIcon runs once the native window has
                // been created.
                SourceInitialized += ObriTo.Common.WindowIconHelper.RemoveIcon;

                // Both lists are cleared and the configuration panel is shown before loading, so
                // the user first sees the main panel rather than the mediator picker.
                SelectedMachineDetailsList.Clear();
                ConfigureWOL.Visibility = Visibility.Visible;
                PotentialMachineDetailsList.Clear();

                // Binding to a plain List means later adds and removes appear only after
                // Items.Refresh.
                LocalMachineList.ItemsSource = SelectedMachineDetailsList;

                SystemEtherNetMacID = ini.Read("AllAdapterMacAddress", "General Settings");

                //get the latest online list
                PopulateOnlineList();

                //Update WOL UI from config file
                string WOLMacAddress = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim();

                // WOLMID is preferred. Only when it is empty and the WOL key holds something is
                // WOL parsed instead, and the WOL key is then deleted, so this branch runs at most
                // once per stored value. The two branches differ only in matching mediators by
                // MachineName here and by MachineID below.
                if (String.IsNullOrEmpty(WOLMacAddress) && !String.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
                {
                    WOLMacAddress = ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim();
                    // Values have the layout mode|mac|…. For example, 2|<mac>|<ip>|<port> splits
                    // into four parts, and 1|<mac>|n1|n2 splits into four parts whose entries from
                    // index 2 onward are mediators.
                    string[] WOLValues = WOLMacAddress.Split('|');

                    try
                    {
                        // Only the mode prefix is tested here; a 2| value needs exactly four parts
                        // for its IP and port to be shown.
                        if (WOLMacAddress.StartsWith("2|"))
                        {
                            if (WOLValues.Length == 4)
                            {
                                PublicIpAddress.Text = WOLValues[2];
                                Port.Text = WOLValues[3];
                                WOLCombo.SelectedIndex = (int)WOL.PublicWOL;
                            }
                            else
                            {
                                // A 2| value with any other number of parts still selects local
                                // wake-up, but no mediators are restored.
                                WOLCombo.SelectedIndex = (int)WOL.LocalWOL;
                            }
                        }
                        else if (WOLMacAddress.StartsWith("1|"))
                        {
                            //local wol
                            for (int index = 2; index < WOLValues.Length; index++)
                            {
                                // Names that are not in the freshly read online list are only
                                // logged, so mediators that are offline now drop out of the
                                // selection.
                                if (PotentialMachineDetailsList.Any(a => a.MachineName == WOLValues[index]))
                                {
                                    try
                                    {
                                        WolMachineDetails color = PotentialMachineDetailsList.Find(m => m.MachineName.Equals(WOLValues[index]));
                                        if (color != null)
                                        {
                                            SelectedMachineDetailsList.Add(color);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                                }
                            }
                            // The refresh is needed because SelectedMachineDetailsList is a plain
                            // List bound to LocalMachineList.
                            LocalMachineList.Items.Refresh();
                            WOLCombo.SelectedIndex = (int)WOL.LocalWOL;
                        }
                        else
                        {
                            // Any other value selects no preference.
                            WOLCombo.SelectedIndex = (int)WOL.NoPreferenceWOL;
                        }
                    }
                    catch (Exception ee)
                    {
                        // A parse failure falls back to no preference instead of leaving the combo
                        // unset.
                        RPCSuiteLog.WriteLogFile("Exception loading old WOL details " + ee.ToString());
                        WOLCombo.SelectedIndex = (int)WOL.NoPreferenceWOL;
                    }
                    // Deleted whether or not parsing succeeded, so a later open reads only WOLMID.
                    ini.DeleteKey("WOL", ini.Read("Username", "DesktopIconClick"));
                }
                else
                {
                    // WOLMID may be empty here; it then splits into one empty part, matches
                    // neither prefix and falls through to no preference.
                    string[] WOLValues = WOLMacAddress.Split('|');

                    try
                    {
                        if (WOLMacAddress.StartsWith("2|"))
                        {
                            if (WOLValues.Length == 4)
                            {
                                PublicIpAddress.Text = WOLValues[2];
                                Port.Text = WOLValues[3];
                                WOLCombo.SelectedIndex = (int)WOL.PublicWOL;
                            }
                            else
                            {
                                WOLCombo.SelectedIndex = (int)WOL.LocalWOL;
                            }
                        }
                        else if (WOLMacAddress.StartsWith("1|"))
                        {
                            //local wol
                            for (int index = 2; index < WOLValues.Length; index++)
                            {
                                // Saved mediators are matched by MachineID. For example,
                                // 1|<mac>|A|B restores the online hosts whose MachineID is A or B,
                                // in the saved order.
                                if (PotentialMachineDetailsList.Any(a => a.MachineID == WOLValues[index]))
                                {
                                    try
                                    {
                                        WolMachineDetails color = PotentialMachineDetailsList.Find(m => m.MachineID.Equals(WOLValues[index]));
                                        if (color != null)
                                        {
                                            SelectedMachineDetailsList.Add(color);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                                }
                            }
                            LocalMachineList.Items.Refresh();
                            WOLCombo.SelectedIndex = (int)WOL.LocalWOL;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = (int)WOL.NoPreferenceWOL;
                        }
                    }
                    catch (Exception ee)
                    {
                        RPCSuiteLog.WriteLogFile("Exception loading WOL details " + ee.ToString());
                        // As in the branch above, a parse failure selects no preference.
                        WOLCombo.SelectedIndex = (int)WOL.NoPreferenceWOL;
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion

        // @param1	: menu item click event
        // return	: none
        // function	: closes the WakeOnLAN window
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was not shown with ShowDialog; the catch
            // still closes the window in that case.
            try
            {
                DialogResult = false;
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }



        /// <summary>
        /// Add button Clicked
        /// Actions: goes to user machines and displays host that have cloud connection
        /// </summary>
        private void AddMediator_Click(object sender, RoutedEventArgs e)
        {
            // Opens the mediator picker only while fewer than MAXAllOWEDMEDIATORS mediators are
            // selected. The picker reuses this window by collapsing ConfigureWOL and retitling the
            // heading.
            try
            {
                if (SelectedMachineDetailsList.Count < MAXAllOWEDMEDIATORS)
                {
                    //Display a GUI allowing to choose from PotentialMachineDetailsList
                    MediatorComp.UnselectAll();
                    // Collapsing ConfigureWOL is what switches the window to the picker.
                    ConfigureWOL.Visibility = Visibility.Collapsed;
                    headingLabel.Content = strings.String_Addcomputers;
                    // The potential list is cleared and rebuilt so the picker reflects the current
                    // host file. Because SelectedMachineDetailsList is now filled,
                    // PopulateOnlineList leaves out hosts that are already chosen with the same
                    // name and ID.
                    PotentialMachineDetailsList.Clear();
                    MediatorComp.ItemsSource = PotentialMachineDetailsList;
                    PopulateOnlineList();
                    MediatorComp.Items.Refresh();
                    // The Visibility test avoids a second message when PopulateOnlineList has
                    // already shown one of its failure messages and made ConfigureWOL visible
                    // again.
                    if (PotentialMachineDetailsList.Count == 0 && ConfigureWOL.Visibility == Visibility.Collapsed)
                    {
                        RPCSuiteLog.WriteLogFile("No More Computers Available as mediator for WOL");
                        CommonUtilityFunctions.ShowMsgBox(this, strings.String_Noavailable, 1, "", 0, false);
                        // Restores the configuration panel and its heading, the same steps
                        // WOLClose_Click uses.
                        ConfigureWOL.Visibility = Visibility.Visible;
                        headingLabel.Content = strings.String187;
                    }
                }
                else
                {
                    // At the limit, e.g. five of five selected, only an information box is shown.
                    LocalMachineList.Items.Refresh();
                    CommonUtilityFunctions.ShowMsgBox(this, strings.String_YouCanError, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_Addcomputers);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Remove button Clicked
        /// Actions: Removes item selected from the machine list
        /// </summary>
        private void RemoveMediator_Click(object sender, RoutedEventArgs e)
        {
            // Removes every highlighted mediator from SelectedMachineDetailsList and from the name
            // list stored under WOL Local. WOLMID is rewritten only later, when OK is pressed.
            try
            {
                if (LocalMachineList.SelectedItems.Count > 0)
                {
                    foreach (WolMachineDetails item in LocalMachineList.SelectedItems)
                    {
                        try
                        {
                            // An item is matched first by EthernetMacID and, failing that, by
                            // MachineID. Both branches then do the same removal and ini rewrite.
                            if (SelectedMachineDetailsList.Any(a => a.EthernetMacID == item.EthernetMacID))
                            {
                                try
                                {
                                    WolMachineDetails color = SelectedMachineDetailsList.Find(m => m.EthernetMacID.Equals(item.EthernetMacID));
                                    if (color != null)
                                    {
                                        SelectedMachineDetailsList.Remove(color);
                                        // WOL Local holds |name1|name2 as written by WOLOK_Click,
                                        // so splitting it gives an empty first element.
                                        string RemoveMID = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(RemoveMID.Trim()))
                                            {
                                                string[] MediatorString1 = RemoveMID.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    // Drops every element equal to the removed entry's
                                                    // MachineName.
                                                    for (int index = 0; index < MediatorString1.Length; index++)
                                                    {
                                                        if (MediatorString1[index] == color.MachineName)
                                                        {
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[index]).ToArray();
                                                        }
                                                    }
                                                }
                                                // The remaining parts are joined with a trailing
                                                // separator. For example, |PC1|PC2 with PC1 removed
                                                // splits to "", PC1, PC2, filters to "", PC2 and is
                                                // written as |PC2|. Because the empty first element
                                                // survives the filter, the key is rewritten even
                                                // when the last name goes, becoming |.
                                                if (MediatorString1.Length > 0)
                                                {
                                                    RemoveMID = string.Empty;
                                                    foreach (string MediatorMID in MediatorString1)
                                                    {
                                                        RemoveMID = RemoveMID + MediatorMID + "|";
                                                    }
                                                    // Written back under the same per-user key it was
                                                    // read from.
                                                    ini.Write("WOL Local", RemoveMID, ini.Read("Username", "DesktopIconClick"));
                                                }
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            RPCSuiteLog.WriteLogFile("Couldn't remove from machine list" + ee.ToString());
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + item + " from machine list");
                                }
                            }
                            else if (SelectedMachineDetailsList.Any(a => a.MachineID == item.MachineID))
                            {
                                try
                                {
                                    WolMachineDetails color = SelectedMachineDetailsList.Find(m => m.MachineID.Equals(item.MachineID));
                                    if (color != null)
                                    {
                                        SelectedMachineDetailsList.Remove(color);
                                        string RemoveMID = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(RemoveMID.Trim()))
                                            {
                                                string[] MediatorString1 = RemoveMID.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    for (int index = 0; index < MediatorString1.Length; index++)
                                                    {
                                                        if (MediatorString1[index] == color.MachineName)
                                                        {
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[index]).ToArray();
                                                        }
                                                    }
                                                }
                                                if (MediatorString1.Length > 0)
                                                {
                                                    RemoveMID = string.Empty;
                                                    foreach (string MediatorMID in MediatorString1)
                                                    {
                                                        RemoveMID = RemoveMID + MediatorMID + "|";
                                                    }
                                                    ini.Write("WOL Local", RemoveMID, ini.Read("Username", "DesktopIconClick"));
                                                }
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            RPCSuiteLog.WriteLogFile("Couldn't remove from machine list" + ee.ToString());
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + item + " from machine list");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // The refresh runs even when nothing was highlighted.
                LocalMachineList.Items.Refresh();
            }
            catch (Exception ee)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Remove Mediator [" + ee.ToString() + "]");
            }
        }

        /// <summary>
        /// Called when an item in combobox is clicked
        /// Actions: update the panel for corresponding Selection
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the panel for the chosen mode and fills it from RPCSettings.ini only when the
            // form is still empty, so values restored by the constructor or typed by the user are
            // not replaced.
            try
            {
                if (WOLCombo.SelectedIndex == (int)WOL.LocalWOL)
                {
                    LocalMachineList.Items.Refresh();
                    WOLLocalNetwork.Visibility = Visibility.Visible;
                    WOLPublicIP.Visibility = Visibility.Collapsed;
                    // Only an empty selection is reloaded from WOL Local. Names are matched
                    // against the current online list, so PopulateOnlineList must have run first.
                    if (SelectedMachineDetailsList.Count == 0)
                    {
                        string LocalMachines = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                        if (!String.IsNullOrEmpty(LocalMachines.Trim()))
                        {
                            string[] MediatorString = LocalMachines.Split('|');
                            if (MediatorString.Length > 1)
                            {
                                // The loop starts at index 1 because the stored list begins with a
                                // separator. For example, |PC1|PC2 splits to "", PC1, PC2, and
                                // then PC1 and PC2 are looked up.
                                for (int index = 1; index < MediatorString.Length; index++)
                                {
                                    if (PotentialMachineDetailsList.Any(a => a.MachineName == MediatorString[index]))
                                    {
                                        try
                                        {
                                            WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName.Equals(MediatorString[index]));
                                            // The MachineID check keeps one host from being added
                                            // twice when two saved names resolve to the same
                                            // entry.
                                            if (existingDetail != null && !SelectedMachineDetailsList.Any(m => m.MachineID.Equals(existingDetail.MachineID)))
                                            {
                                                SelectedMachineDetailsList.Add(existingDetail);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            RPCSuiteLog.WriteLogFile("Couldn't get " + MediatorString[index] + " in latest online list");
                                        }
                                    }
                                    else
                                    {
                                        // Saved names that are not online now are logged and
                                        // skipped.
                                        RPCSuiteLog.WriteLogFile("Couldn't find " + MediatorString[index] + " in latest online list");
                                    }
                                }
                            }
                        }
                    }
                }
                else if (WOLCombo.SelectedIndex == (int)WOL.PublicWOL)
                {
                    WOLLocalNetwork.Visibility = Visibility.Collapsed;
                    WOLPublicIP.Visibility = Visibility.Visible;
                    // The fields are reloaded from WOL Public only when the IP box or the port box
                    // is blank.
                    if (String.IsNullOrEmpty(Port.Text.Trim()) || String.IsNullOrEmpty(PublicIpAddress.Text.Trim()))
                    {
                        string PublicDetails = ini.Read("WOL Public", ini.Read("Username", "DesktopIconClick"));
                        if (!String.IsNullOrEmpty(PublicDetails.Trim()))
                        {
                            string[] PublicWSplit = PublicDetails.Split('|');

                            // WOL Public is stored as ip|port. Any other shape leaves the IP box
                            // untouched and puts only the default port from strings.String_9 in
                            // the port box.
                            if (PublicWSplit.Length == 2)
                            {
                                PublicIpAddress.Text = PublicWSplit[0];
                                Port.Text = PublicWSplit[1];
                            }
                            else
                            {
                                Port.Text = strings.String_9;
                            }
                        }
                        else
                        {
                            Port.Text = strings.String_9;
                        }
                    }
                }
                else
                {
                    // No preference hides both detail panels.
                    WOLPublicIP.Visibility = Visibility.Collapsed;
                    WOLLocalNetwork.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called on clicking of OK button
        /// Actions: validates the selection made and updates the config file
        /// </summary>
        private void WOLOK_Click(object sender, RoutedEventArgs e)
        {
            // Validates the chosen mode, then persists it in per-user keys: WOLMID, the
            // mode-specific WOL Local or WOL Public, and WOL Updated holding the JSON message.
            // Only after these writes is the named event Global\\RPCWolUpdate set. The window
            // stays open when validation fails.
            try
            {
                if (WOLCombo.SelectedIndex == (int)WOL.LocalWOL)
                {
                    // Local mode needs at least one mediator; otherwise only a message is shown.
                    if (SelectedMachineDetailsList.Count > 0)
                    {
                        string WOLDetails = string.Empty;
                        string WOLDetails1 = string.Empty;
                        // Two strings are built in step: WOLDetails carries MachineIDs after the
                        // mode and MAC, and WOLDetails1 carries MachineNames. For mediators A
                        // (named PC1) and B (named PC2) they become 1|<mac>|A|B and |PC1|PC2.
                        WOLDetails = "1|" + SystemEtherNetMacID;
                        foreach (WolMachineDetails item in SelectedMachineDetailsList)
                        {
                            WOLDetails1 = WOLDetails1 + "|" + item.MachineName;
                            WOLDetails = WOLDetails + "|" + item.MachineID;
                        }
                        RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLDetails + "]");
                        //WOLMID = 1|<MacID>|<MachineID>|...
                        ini.Write("WOLMID", WOLDetails, ini.Read("Username", "DesktopIconClick"));
                        //WOL Local = |<MachineName>|...
                        ini.Write("WOL Local", WOLDetails1, ini.Read("Username", "DesktopIconClick"));
                        // The payload embeds WOLDetails as the wol value of a HOST_DETAILS_UPDATE
                        // message and is stored in WOL Updated rather than sent from here.
                        string PayloadMessage = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLDetails + "\"}}";
                        ini.Write("WOL Updated", PayloadMessage, ini.Read("Username", "DesktopIconClick"));
                        // A manual-reset event with this global name is opened or created
                        // unsignalled and then set. Being manual-reset, it stays signalled until
                        // some code resets it.
                        System.Threading.EventWaitHandle startHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                        startHandle.Set();
                        RPCSuiteLog.WriteLogFile("WOL Update for mentioned mediators : [" + WOLDetails1 + "]");
                        // DialogResult true tells the caller of ShowDialog that a change was
                        // saved.
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, strings.String_CompMediator, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_Addcomputers);
                    }
                }
                else if (WOLCombo.SelectedIndex == (int)WOL.PublicWOL)
                {
                    //validate the public ip address
                    string PublicIPorDomain = PublicIpAddress.Text;
                    // A blank IP or domain is rejected before any lookup.
                    if (String.IsNullOrEmpty(PublicIpAddress.Text))
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, strings.String_EnterPublicIP, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_InfoMissing);
                        // Focus moves back to the field that failed, here and in the other
                        // validation branches.
                        PublicIpAddress.Focus();
                    }
                    else
                    {
                        string OutIpAddress = string.Empty;
                        // CheckIsValidDomain resolves the text through DNS with a two-second
                        // limit. A literal IPv4 address also passes and comes back as itself in
                        // OutIpAddress.
                        if (!CheckIsValidDomain(PublicIpAddress.Text.ToString(), out OutIpAddress))
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_PublicIPError, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_IncorrectInfo);
                            PublicIpAddress.Focus();
                            // The early return keeps a failed lookup from reaching the IPv4 check
                            // below.
                            return;
                        }
                        //Resolve domain name
                        if (!String.IsNullOrEmpty(OutIpAddress))
                        {
                            PublicIPorDomain = OutIpAddress;
                        }

                        if (ValidateIPv4(PublicIPorDomain))
                        {
                            // A blank port gets the default strings.String_9 before saving. In
                            // this branch WOLMID keeps the typed text, so a domain name stays a
                            // name, while WOL Public stores the resolved address.
                            if (String.IsNullOrEmpty(Port.Text.Trim()))
                            {
                                Port.Text = strings.String_9;
                                string WOLDetails = string.Empty;
                                WOLDetails = "2|" + SystemEtherNetMacID + "|" + PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLDetails + "]");
                                string machinedetails = string.Empty;
                                if (!string.IsNullOrEmpty(OutIpAddress))
                                {
                                    machinedetails = OutIpAddress.Trim() + "|" + Port.Text.Trim();
                                }
                                else
                                {
                                    machinedetails = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                }
                                ini.Write("WOLMID", WOLDetails, ini.Read("Username", "DesktopIconClick"));
                                ini.Write("WOL Public", machinedetails, ini.Read("Username", "DesktopIconClick"));
                                string PayloadMessage = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLDetails + "\"}}";
                                ini.Write("WOL Updated", PayloadMessage, ini.Read("Username", "DesktopIconClick"));
                                System.Threading.EventWaitHandle startHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                                startHandle.Set();
                                RPCSuiteLog.WriteLogFile("WOL Update");
                                DialogResult = true;
                                Close();
                            }
                            else if (ValidatePort(Port.Text.Trim()))
                            {
                                string WOLDetails = string.Empty;
                                string machinedetails = string.Empty;
                                if (!string.IsNullOrEmpty(OutIpAddress))
                                {
                                    machinedetails = OutIpAddress.Trim() + "|" + Port.Text.Trim();
                                    WOLDetails = "2|" + SystemEtherNetMacID + "|" + OutIpAddress.Trim() + "|" + Port.Text.Trim();
                                }
                                else
                                {
                                    machinedetails = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                    WOLDetails = "2|" + SystemEtherNetMacID + "|" + OutIpAddress.Trim() + "|" + Port.Text.Trim();
                                }
                                RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLDetails + "]");
                                ini.Write("WOLMID", WOLDetails, ini.Read("Username", "DesktopIconClick"));
                                ini.Write("WOL Public", machinedetails, ini.Read("Username", "DesktopIconClick"));
                                string PayloadMessage = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLDetails + "\"}}";
                                ini.Write("WOL Updated", PayloadMessage, ini.Read("Username", "DesktopIconClick"));
                                System.Threading.EventWaitHandle startHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                                startHandle.Set();
                                RPCSuiteLog.WriteLogFile("WOL Update");
                                DialogResult = true;
                                Close();
                            }
                            else
                            {
                                // An out-of-range or non-numeric port keeps the window open with
                                // focus on the port box.
                                CommonUtilityFunctions.ShowMsgBox(this, strings.String_PortError, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_IncorrectInfo);
                                Port.Focus();
                            }
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_ValidPublicIP, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_IncorrectInfo);
                            PublicIpAddress.Focus();
                        }
                    }
                }
                else if (WOLCombo.SelectedIndex == (int)WOL.NoPreferenceWOL)
                {
                    // No preference clears WOLMID, stores a message with an empty wol value and
                    // signals the same event. The window then closes with DialogResult false, as
                    // Cancel does.
                    ini.Write("WOLMID", "", ini.Read("Username", "DesktopIconClick"));
                    string PayloadMessage = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", PayloadMessage, ini.Read("Username", "DesktopIconClick"));
                    System.Threading.EventWaitHandle startHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    startHandle.Set();
                    RPCSuiteLog.WriteLogFile("WOL Update");
                    // WOL Local is cleared but WOL Public is left as it is, so switching back to
                    // public mode later can refill those fields.
                    ini.Write("WOL Local", String.Empty, ini.Read("Username", "DesktopIconClick"));
                    try
                    {
                        DialogResult = false;
                        Close();
                    }
                    catch (Exception)
                    {
                        Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called on clicking of cancel button
        /// Actions: closes the window
        /// </summary>
        private void WOLCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything. The catch covers DialogResult being set on a window
            // that was not shown as a dialog.
            try
            {
                DialogResult = false;
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// called on choosing a machine by clicking on add button on the GUI
        /// Actions: sets it as a mediator
        /// </summary>
        private void WOLAdd_Click(object sender, RoutedEventArgs e)
        {
            // Moves the picker's highlighted hosts into SelectedMachineDetailsList up to the
            // number of free slots, skipping hosts already present by MachineID, then returns to
            // the configuration panel.
            try
            {
                if (MediatorComp.SelectedItems.Count > 0)
                {
                    // Free slots are counted before the loop and checked after every item. For
                    // example, with three selected and four highlighted, two are added and the
                    // loop stops. Items skipped as duplicates use no slot.
                    int availableitems = MAXAllOWEDMEDIATORS;
                    availableitems -= SelectedMachineDetailsList.Count;

                    //add the selected machines
                    foreach (WolMachineDetails machine in MediatorComp.SelectedItems)
                    {
                        if (!SelectedMachineDetailsList.Any(m => m.MachineID.Equals(machine.MachineID)))
                        {
                            SelectedMachineDetailsList.Add(machine);
                            availableitems--;
                        }
                        if (availableitems < 1)
                        {
                            break;
                        }
                    }

                    // Making ConfigureWOL visible again is what closes the picker.
                    ConfigureWOL.Visibility = Visibility.Visible;
                    headingLabel.Content = strings.String187;
                    LocalMachineList.Items.Refresh();
                }
                else
                {
                    // With nothing highlighted, the picker stays open.
                    CommonUtilityFunctions.ShowMsgBox(this, strings.String_SelectAError, (int)CommonUtilityFunctions.MessageBoxIcon.Info);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// called on choosing the close button
        /// Actions: returns to the configuration panel
        /// </summary>
        private void WOLClose_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the picker without adding anything.
            try
            {
                LocalMachineList.Items.Refresh();
                ConfigureWOL.Visibility = Visibility.Visible;
                headingLabel.Content = strings.String187;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Validate the IP address
        /// @param  IP Address 
        /// </summary>
        /// <returns>true if it is a valid IPv4 address</returns>
        private bool ValidateIPv4(string ipString)
        {
            bool bOutput = false;
            try
            {
                byte tempForParsing;

                // Null, empty or whitespace-only text fails at once.
                if (String.IsNullOrWhiteSpace(ipString))
                {
                    return false;
                }

                // Splitting keeps empty parts, so a trailing dot as in 1.2.3. gives four parts
                // whose last is empty, and that part fails the byte parse.
                string[] splitValues = ipString.Split('.');
                if (splitValues.Length != 4)
                {
                    return false;
                }

                bOutput = splitValues.All(r => byte.TryParse(r, out tempForParsing));
            }
            catch (Exception)
            {
            }
            return bOutput;
        }

        /// <summary>
        /// Validate the Port number
        /// @param  Port Number
        /// </summary>
        /// <returns>true if the port is in range</returns>
        private bool ValidatePort(string portString)
        {
            // Accepts ports from 0 to 65535 inclusive. Text that is not an integer or overflows
            // Int32 makes Convert.ToInt32 throw and ends up as false. For example, 8080 passes,
            // while 70000 and 80a fail.
            try
            {
                int portnumber = Convert.ToInt32(portString);
                if (portnumber >= 0 && portnumber <= 65535)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region UI Functions

        // @function	: Reads the latest host list of the logged in user from the .rpc file
        // @param1		: ListOfHosts - receives the host list
        // return		: true if a host list was read
        private bool GetLatestHostList(ref string ListOfHosts)
        {
            // Reads the logged-in user's host list file under App.dataPath, retrying failed reads,
            // and returns its raw JSON through ListOfHosts. Returns true only when a list was
            // found: either the file's text, or App.LastReadHostList when the file holds the
            // marker removed host. ListOfHosts is emptied first, so callers never see a previous
            // value when false is returned.
            int retrycount = 0;
            string username = string.Empty;
            // The user name is read once before the retry loop and reused on every attempt.
            username = ini.Read("Username", "DesktopIconClick");
            ListOfHosts = string.Empty;
            while (true)
            {
                try
                {
                    if (!string.IsNullOrEmpty(username))
                    {
                        // The file name is the Base64 form of the user name's UTF-8 bytes plus
                        // .rpc; e.g. the user name ab gives YWI=.rpc.
                        string createdhash = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                        RPCSuiteLog.WriteLogFile("Reading file for user - " + username);
                        if (File.Exists(ObriTo.App.dataPath + createdhash + ".rpc"))
                        {
                            string rpcText = string.Empty;
                            object _lockObjectForRPCFileReadAndWrite = CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite;
                            // The read holds the lock object shared through
                            // CommonUtilityFunctions, so it does not interleave with other code in
                            // this process that takes the same lock.
                            lock (_lockObjectForRPCFileReadAndWrite)
                            {
                                rpcText = File.ReadAllText(ObriTo.App.dataPath + createdhash + ".rpc");
                            }
                            if (string.IsNullOrEmpty(rpcText))
                            {
                                RPCSuiteLog.WriteLogFile("No hostlist to read from (empty) file");
                                // An empty file breaks out of the loop and falls through to the
                                // final return false.
                                break;
                            }
                            if (rpcText.Trim() == "removed host")
                            {
                                // For the removed host marker, the previously cached list stands
                                // in unless it is empty or has an empty host_details array.
                                if (!string.IsNullOrEmpty(ObriTo.App.LastReadHostList) && !ObriTo.App.LastReadHostList.Contains("host_details\":[]"))
                                {
                                    ListOfHosts = ObriTo.App.LastReadHostList;
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (rpcText.Trim() == "No Hosts" || rpcText.Contains("host_details\":[]"))
                            {
                                // No Hosts or an empty host_details array means there is nothing
                                // to offer.
                                return false;
                            }
                            else
                            {
                                ListOfHosts = rpcText;
                                return true;
                            }
                        }
                        else
                        {
                            // A missing file is not retried; only exceptions are.
                            return false;
                        }
                    }
                    else
                    {
                        // Reached only when no user name is stored.
                        RPCSuiteLog.WriteLogFile(".rpc file not found for user [" + username + "]");
                        return false;
                    }
                }
                catch (Exception ee)
                {
                    // Any exception, e.g. an IO error during the read, is retried after 10 ms up
                    // to three times, so there are at most four attempts before false is returned.
                    if (retrycount < 3)
                    {
                        System.Threading.Thread.Sleep(10);
                        retrycount++;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ee.Message);
                        return false;
                    }
                }
            }
            return false;
        }

        // @function	: Populate the machine list in the UI
        // @param1		: none
        // return		: none
        private void PopulateOnlineList()
        {
            // Rebuilds PotentialMachineDetailsList from the JSON that GetLatestHostList returns.
            // Only hosts with host_status 1 are considered, and each is compared against
            // SelectedMachineDetailsList so a chosen host is not offered twice; a chosen host that
            // now has a new name is renamed in the selection instead. When no list can be read, or
            // parsing throws ArgumentException, a message is shown and the configuration panel is
            // made visible again; other exceptions are swallowed.
            try
            {
                // Cleared first so a failed or rejected read leaves the picker empty rather than
                // stale.
                PotentialMachineDetailsList.Clear();
                string recordset = string.Empty;

                if (GetLatestHostList(ref recordset))
                {
                    if (!string.IsNullOrEmpty(recordset))
                    {
                        string LicId = "";
                        string HD = "";
                        string Flag5 = string.Empty;
                        // LicId and HD, together with CompareUser, feed the filter below that
                        // leaves one host out of the list.
                        LicId = ini.Read("Username", "RegSettings");
                        IniFileForUnicode hostDescFile = new IniFileForUnicode("HostDesc.ini");
                        HD = hostDescFile.ReadUnicodeData("Host Description", "RegSettings").Trim();

                        string CompareUser = ini.Read("Username", "DesktopIconClick");

                        try
                        {
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // JavaScriptSerializer turns a JSON object into a Dictionary<string,
                            // object> and a JSON array into object[], which the casts below rely
                            // on.
                            ICollection deserialized = serializer.DeserializeObject(recordset) as ICollection;
                            // The cached list is parsed as well; only its host_details value is
                            // looked up below.
                            ICollection LastCached = serializer.DeserializeObject(ObriTo.App.LastReadHostList) as ICollection;
                            object hostDetailObject = new object();
                            int HostDetailsCount = 0;

                            // Top-level keys are compared after ToLower. host_details supplies the
                            // host array, and requested_user is checked against the stored user
                            // value.
                            foreach (KeyValuePair<string, object> iValue in deserialized)
                            {
                                if ((iValue.Key.ToLower()) == "host_details")
                                {
                                    hostDetailObject = iValue.Value;
                                    // The cast to object[] relies on host_details being a JSON
                                    // array. Anything else throws InvalidCastException, which the
                                    // ArgumentException handler does not catch, so the outer catch
                                    // swallows it without a message.
                                    HostDetailsCount = ((object[])iValue.Value).Length;
                                }
                                else if ((iValue.Key.ToLower()) == "requested_user")
                                {
                                    //Check whether logged in user and user in host list are same
                                    string hostlistUser = iValue.Value.ToString();
                                    string loggedInUser = new IniFile("RPCSettings.ini")?.Read("Username", "DesktopIconClick");
                                    string RP_DP = new IniFile("RPCSettings.ini")?.Read(loggedInUser, "AT");
                                    // For users and super admins, a host list issued for a user
                                    // other than the AT value stored for the logged-in user is
                                    // ignored. The method returns with PotentialMachineDetailsList
                                    // still empty and shows no message.
                                    if (ObriTo.App.IsUser || ObriTo.App.IsSuperAdmin)
                                    {
                                        if (String.Compare(hostlistUser.Trim(), RP_DP.Trim()) != 0)
                                        {
                                            RPCSuiteLog.WriteLogFile("Logged in user and broker response user different - PopulateOnlineList [" + hostlistUser.Trim() + "][" + RP_DP.Trim() + "]");
                                            return;
                                        }
                                    }
                                }
                            }

                            object hostDetailObjectOldResponse = new object();
                            if (LastCached != null)
                            {
                                foreach (KeyValuePair<string, object> iValue in LastCached)
                                {
                                    if ((iValue.Key.ToLower()) == "host_details")
                                    {
                                        hostDetailObjectOldResponse = iValue.Value;
                                        break;
                                    }
                                }
                            }
                            // Each element of host_details is a dictionary. A host missing
                            // host_name, remotedata_status, machine_id, flag4 or host_status
                            // leaves that out value null; the following ToString throws, and the
                            // per-host catch skips just that host.
                            if (hostDetailObject != null && HostDetailsCount > 0)
                            {
                                for (int iHost = 0; iHost < HostDetailsCount; iHost++)
                                {
                                    try
                                    {
                                        object hostDetailsObject = ((object[])hostDetailObject)[iHost];
                                        var hostDetailsCount = ((Dictionary<string, object>)hostDetailsObject).Count;
                                        object flag5 = new object();
                                        Flag5 = string.Empty;
                                        if (((Dictionary<string, object>)hostDetailsObject).TryGetValue("flag5", out flag5))
                                        {
                                            if (flag5 != null)
                                            {
                                                Flag5 = flag5 != null ? flag5.ToString() : null;
                                            }
                                        }

                                        object flag6 = new object();
                                        string Flag6 = string.Empty;
                                        if (((Dictionary<string, object>)hostDetailsObject).TryGetValue("flag6", out flag6))
                                        {
                                            if (flag6 != null)
                                            {
                                                if (flag6 != null)
                                                    Flag6 = flag6.ToString();
                                            }
                                        }

                                        object flag7 = new object();
                                        string Flag7 = string.Empty;
                                        if (((Dictionary<string, object>)hostDetailsObject).TryGetValue("flag7", out flag7))
                                        {
                                            if (flag7 != null)
                                            {
                                                if (flag7 != null)
                                                    Flag7 = flag7.ToString();
                                            }
                                        }

                                        object flag8 = new object();
                                        string Flag8 = string.Empty;
                                        if (((Dictionary<string, object>)hostDetailsObject).TryGetValue("flag8", out flag8))
                                        {
                                            if (flag8 != null)
                                            {
                                                if (flag8 != null)
                                                    Flag8 = flag8.ToString();
                                            }
                                        }

                                        object hostname = new object();
                                        string host_name = string.Empty;
                                        ((Dictionary<string, object>)hostDetailsObject).TryGetValue("host_name", out hostname);

                                        // When flag5 is 1, the host_name value goes through
                                        // Utilities.ConvertFromBase64 before use; otherwise it is
                                        // used as given.
                                        if (Flag5 == "1")
                                        {
                                            host_name = Utilities.ConvertFromBase64(hostname.ToString(),
                                                "0");
                                        }
                                        else
                                        {
                                            host_name = hostname.ToString();
                                        }

                                        object remoteStatus = new object();
                                        string remote_data_status = string.Empty;
                                        ((Dictionary<string, object>)hostDetailsObject).TryGetValue("remotedata_status", out remoteStatus);
                                        remote_data_status = remoteStatus.ToString();

                                        object macid = new object();
                                        string MID = string.Empty;
                                        ((Dictionary<string, object>)hostDetailsObject).TryGetValue("machine_id", out macid);
                                        MID = macid.ToString();

                                        object flag4 = new object();
                                        string s_EhternetMacId = string.Empty;
                                        ((Dictionary<string, object>)hostDetailsObject).TryGetValue("flag4", out flag4);
                                        s_EhternetMacId = flag4.ToString();

                                        object status = new object();
                                        ((Dictionary<string, object>)hostDetailsObject).TryGetValue("host_status", out status);

                                        // Only hosts reporting host_status 1 are considered.
                                        if ((status.ToString().Trim()).Equals("1"))
                                        {
                                            // && binds tighter than ||, so a host is kept when
                                            // ServiceType is neither 2 nor 3. It is also kept
                                            // unless all of these hold: ServiceStarted is 1, the
                                            // RegSettings user equals the logged-in user, and
                                            // host_name equals the Host Description from
                                            // HostDesc.ini. The only host dropped is the one whose
                                            // name matches that stored description while the
                                            // service is started under service type 2 or 3 for
                                            // that user.
                                            if (!(((String)(ini.Read("ServiceType", "General Settings").Trim())).Equals("2"))
                                                    && !(((String)(ini.Read("ServiceType", "General Settings").Trim())).Equals("3")) || !((((String)(ini.Read("ServiceStarted", "General Settings").Trim())).Equals("1")) && ((((String)(LicId.Trim())).Equals((String)(CompareUser.Trim())) && (((String)(HD.Trim())).Equals((String)(host_name.Trim())))))))
                                            {

                                                // The host is checked against the current selection
                                                // in three cases. If no selected entry shares its
                                                // MAC, it is offered; otherwise, if none shares its
                                                // MachineID, it is offered. Otherwise, if no
                                                // selected entry has both this name and this
                                                // MachineID, that selected entry is replaced by one
                                                // carrying the new name. A host already selected
                                                // with the same name and ID is neither offered nor
                                                // changed.
                                                if (!SelectedMachineDetailsList.Any(a => a.EthernetMacID == s_EhternetMacId))
                                                {
                                                    WolMachineDetails det = new WolMachineDetails();
                                                    det.MachineID = MID;
                                                    det.MachineName = host_name;
                                                    det.EthernetMacID = s_EhternetMacId;
                                                    PotentialMachineDetailsList.Add(det);
                                                }
                                                else if (!SelectedMachineDetailsList.Any(a => a.MachineID == MID))
                                                {
                                                    WolMachineDetails det = new WolMachineDetails();
                                                    det.MachineID = MID;
                                                    det.MachineName = host_name;
                                                    det.EthernetMacID = s_EhternetMacId;
                                                    PotentialMachineDetailsList.Add(det);
                                                }
                                                else if (!SelectedMachineDetailsList.Any(a => a.MachineName == host_name && a.MachineID == MID))
                                                {
                                                    //replace Machine name here with New name
                                                    try
                                                    {
                                                        // SingleOrDefault throws when two selected entries
                                                        // share the MachineID; the catch logs it and leaves
                                                        // the selection unchanged.
                                                        WolMachineDetails oldMachine = SelectedMachineDetailsList.SingleOrDefault(r => r.MachineID == MID);
                                                        if (oldMachine != null)
                                                        {
                                                            SelectedMachineDetailsList.Remove(oldMachine);
                                                        }
                                                        WolMachineDetails det = new WolMachineDetails();
                                                        det.MachineID = MID;
                                                        det.MachineName = host_name;
                                                        det.EthernetMacID = s_EhternetMacId;
                                                        // The renamed entry goes to the end of the
                                                        // selection, not back to its old position.
                                                        SelectedMachineDetailsList.Add(det);
                                                    }
                                                    catch (Exception ee)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Exception updating host name for UI - WOL: " + ee.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (ArgumentException ee)
                        {
                            // JavaScriptSerializer reports malformed JSON with an
                            // ArgumentException, which lands here.
                            RPCSuiteLog.WriteLogFile("Exception for WOL: " + ee.ToString());
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_UnableToFetchLatestOnlineListMessage, (int)CommonUtilityFunctions.MessageBoxIcon.Info);
                            ConfigureWOL.Visibility = Visibility.Visible;
                            headingLabel.Content = strings.String187;
                        }
                    }
                }
                else
                {
                    // No readable host list: the user is told, and the configuration panel is
                    // restored, which AddMediator_Click checks to avoid a second message.
                    RPCSuiteLog.WriteLogFile("No hosts found for WOL");
                    CommonUtilityFunctions.ShowMsgBox(this, strings.String_UnableToFetchOnlineComputersListMessage, (int)CommonUtilityFunctions.MessageBoxIcon.Info, strings.String_Addcomputers);
                    ConfigureWOL.Visibility = Visibility.Visible;
                    headingLabel.Content = strings.String187;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Called on port text preview
        /// Actions : only accept ints
        /// </summary>
        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that is not a whole number by marking the event handled, so it
            // never reaches the port box.
            try
            {
                CheckIsNumeric(e);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Called on port text preview
        /// Actions : only accept ints
        /// </summary>
        private void CheckIsNumeric(TextCompositionEventArgs e)
        {
            try
            {
                int x;
                // e.Text is the text being typed. A digit such as 7 parses and passes, while a
                // letter or a lone minus sign fails and is blocked.
                if (!int.TryParse(e.Text, out x))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves domainName with Dns.GetHostAddresses on a task and waits at most 2000 ms. The
        /// first returned address becomes outIPAddress and must pass CheckIsValidIPAddress. A
        /// timeout returns false. A lookup failure or an empty address array surfaces from Wait as
        /// an exception, is logged, and also returns false.
        /// </summary>
        private bool CheckIsValidDomain(string domainName, out string outIPAddress)
        {
            bool isValidDomain = false;
            string IPAddress = string.Empty;
            try
            {
               if( Task.Factory.StartNew(() => 
                    {
                        var ipTest = Dns.GetHostAddresses(domainName)[0];
                        IPAddress = ipTest.ToString();
                        return ipTest.ToString();
                    }).Wait(2000))
                {
                    isValidDomain = true;
                    // IPAddress was set inside the task, which has completed by this point.
                    if (!string.IsNullOrEmpty(IPAddress.ToString()))
                    {
                        isValidDomain = CheckIsValidIPAddress(IPAddress.ToString());
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("WOL : Not a valid domain ");
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("WOL :Not a valid domain ");
            }
            
            outIPAddress = IPAddress;
            return isValidDomain;
        }

        private bool CheckIsValidIPAddress(string IpAddress)
        {
            bool validAddress = true;
            try
            {
                int x;
                if (!int.TryParse(IpAddress, out x) && !ValidateIPv4(IpAddress) && !(IpAddress.ToString() == "."))
                {
                    validAddress = false;
                }
            }
            catch (Exception)
            {
            }

            return validAddress;
        }

        /// <summary>
        /// Called on Public IP text preview
        /// Actions : only accept digits and dots
        /// </summary>
        private void CheckIsValidIP(TextCompositionEventArgs e)
        {
            // Blocks a piece of typed text unless it is a whole number, a complete IPv4 address or
            // a single dot. For example, 1 and . pass, while a letter such as a is blocked.
            try
            {
                int x;
                if (!int.TryParse(e.Text, out x) && !ValidateIPv4(e.Text) && !(e.Text == "."))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called on Public IP text preview
        /// Actions : only accept digits and dots
        /// </summary>
        private void PublicIpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsValidIP(e);
        }
        /// <summary>
        /// These enter and leave handlers switch the application-wide Mouse.OverrideCursor between
        /// hand and arrow over the buttons, but leave it alone while the window's own Cursor is
        /// Wait.
        /// </summary>
        private void AddMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void AddMediator_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void RemoveMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void RemoveMediator_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void WOLOK_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void WOLOK_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void WOLCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void WOLCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void WOLAdd_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void WOLAdd_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void WOLClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void WOLClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
