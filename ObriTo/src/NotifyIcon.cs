using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ObriTo
{
    /// <summary>
    /// The suite's tray icon and its menu. States (UpdateNotifyIcon): 0 remote access off,
    /// 1 remote access on, 2 someone is connected to this computer, 3 signed out, 4 remote access
    /// off after a desktop-icon sign-in. The menu entries raise the events the main window
    /// handles (Check updates: UpdateEvent, the version check); Upgrade opens the window's
    /// upgrade page; Add Computers has no handler in the window; the in-session entries signal
    /// the session's named events.
    /// </summary>
    public class NotifyIcon
    {
        public event EventHandler openEvent;
        public event EventHandler enableDisableRPCEvent;
        public event EventHandler PreferenceRPCEvent;
        public event EventHandler SendErrorRPCEvent;
        public event EventHandler closeEvent;
        public event EventHandler UpdateEvent;

        private readonly System.Windows.Forms.NotifyIcon trayIcon = new System.Windows.Forms.NotifyIcon();
        private readonly RemotePCSuit owner;
        private readonly ToolStripMenuItem openItem, enableDisableItem, addComputersItem, preferenceItem, sendErrorItem, updateItem, upgradeItem, endSessionItem, whiteboardItem, exitItem;
        private readonly ToolStripSeparator insessionSeparator = new ToolStripSeparator();
        private readonly ToolStripSeparator exitSeparator = new ToolStripSeparator();
        private int state;

        public NotifyIcon(int state, RemotePCSuit owner)
        {
            this.owner = owner;
            openItem = new ToolStripMenuItem("Open " + App.ProductName, null, (s, e) => openEvent?.Invoke(this, e));
            enableDisableItem = new ToolStripMenuItem("Enable Remote Access", null, (s, e) => enableDisableRPCEvent?.Invoke(this, e));
            addComputersItem = new ToolStripMenuItem("Add Computers");
            preferenceItem = new ToolStripMenuItem("Preferences", null, (s, e) => PreferenceRPCEvent?.Invoke(this, e));
            sendErrorItem = new ToolStripMenuItem("Send Error Report", null, (s, e) => SendErrorRPCEvent?.Invoke(this, e));
            updateItem = new ToolStripMenuItem(Properties.strings.String_CheckUpdates, null, (s, e) => UpdateEvent?.Invoke(this, e));
            upgradeItem = new ToolStripMenuItem("Upgrade", null, (s, e) => owner?.Upgrade_Click(owner, null));
            endSessionItem = new ToolStripMenuItem("End Session", null, (s, e) => SetEvent("Global\\RPCEndSessionEvent"));
            whiteboardItem = new ToolStripMenuItem("Whiteboard", null, (s, e) => SetEvent("Global\\RPCOpenWhiteBoardEvent"));
            exitItem = new ToolStripMenuItem("Exit", null, (s, e) => closeEvent?.Invoke(this, e));

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { openItem, enableDisableItem, addComputersItem, preferenceItem, sendErrorItem, updateItem, upgradeItem,
                insessionSeparator, endSessionItem, whiteboardItem, exitSeparator, exitItem });
            trayIcon.ContextMenuStrip = menu;
            trayIcon.DoubleClick += (s, e) => { App.IsDoubleClick = true; openEvent?.Invoke(this, e); };
            trayIcon.Icon = LoadIcon();
            addComputersItem.Visible = false;
            upgradeItem.Visible = false;
            HideInsessionMenuItems();
            UpdateNotifyIcon(state);
        }

        private static Icon LoadIcon()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RPCDesktopnew.ico");
                if (File.Exists(path))
                    return new Icon(path);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ NotifyIcon LoadIcon : " + ex.Message);
            }
            return SystemIcons.Application;
        }

        private static void SetEvent(string name)
        {
            try
            {
                using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, name))
                    handle.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ NotifyIcon SetEvent " + name + " : " + ex.Message);
            }
        }

        public void UpdateNotifyIcon(int state)
        {
            this.state = state;
            string status;
            switch (state)
            {
                case 1: status = "Remote access enabled"; break;
                case 2: status = "In session"; break;
                case 3: status = "Signed out"; break;
                default: status = "Remote access disabled"; break;
            }
            trayIcon.Text = App.ProductName + " - " + status;
            enableDisableItem.Text = (state == 1 || state == 2) ? "Disable Remote Access" : "Enable Remote Access";
            enableDisableItem.Visible = state != 3;
            if (state != 2)
                HideInsessionMenuItems();
        }

        public void ShowNotifyIcon() { trayIcon.Visible = true; }

        /// <summary>Collapsed hides the tray icon, Visible shows it.</summary>
        public System.Windows.Visibility Visibility
        {
            get { return trayIcon.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
            set { trayIcon.Visible = value == System.Windows.Visibility.Visible; }
        }

        public void HideSeparator() { exitSeparator.Visible = false; }
        public void HideNotifyIcon() { trayIcon.Visible = false; }

        /// <summary>After sign-out only open and exit stay.</summary>
        public void UpdateOnLogout()
        {
            HideAddComputers();
            HideUpgradeMenu();
            HidePreferenceMenuItem();
            HideInsessionMenuItems();
            UpdateNotifyIcon(3);
        }

        public void ShowOpenRemotePCButton() { openItem.Visible = true; }
        public void HideOpenRemotePCButton() { openItem.Visible = false; }
        public void ShowAddComputers() { addComputersItem.Visible = true; }
        public void HideAddComputers() { addComputersItem.Visible = false; }
        public void ShowPreferenceMenuItem() { preferenceItem.Visible = true; }
        public void HidePreferenceMenuItem() { preferenceItem.Visible = false; }
        public void ShowUpgradeMenu() { upgradeItem.Visible = true; }
        public void HideUpgradeMenu() { upgradeItem.Visible = false; }

        public void ShowInsessionMenuItems()
        {
            insessionSeparator.Visible = endSessionItem.Visible = whiteboardItem.Visible = true;
        }

        /// <summary>The Linux variant offers End Session only.</summary>
        public void ShowInsessionMenuItemsForLinux()
        {
            insessionSeparator.Visible = endSessionItem.Visible = true;
            whiteboardItem.Visible = false;
        }

        public void HideInsessionMenuItems()
        {
            insessionSeparator.Visible = endSessionItem.Visible = whiteboardItem.Visible = false;
        }
    }
}
