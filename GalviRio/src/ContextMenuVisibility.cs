using System;

namespace GalviRio
{
    /// <summary>
    /// Which items of the host context menu are shown, region by region; a separator shows when
    /// the region above it and some region below it both show an item.
    /// </summary>
    public class HostContextMenu : IDisposable
    {
        public HostMenuRegion1 contextMenuRegion1 { get; set; } = new HostMenuRegion1();
        public HostMenuRegion2 contextMenuRegion2 { get; set; } = new HostMenuRegion2();
        public HostMenuRegion3 contextMenuRegion3 { get; set; } = new HostMenuRegion3();
        public HostMenuRegion4 contextMenuRegion4 { get; set; } = new HostMenuRegion4();
        public HostMenuRegion5 contextMenuRegion5 { get; set; } = new HostMenuRegion5();
        public HostMenuRegion6 contextMenuRegion6 { get; set; } = new HostMenuRegion6();
        public HostMenuRegion7 contextMenuRegion7 { get; set; } = new HostMenuRegion7();

        private bool[] Regions
        {
            get
            {
                return new bool[] { contextMenuRegion1.IsVisible, contextMenuRegion2.IsVisible, contextMenuRegion3.IsVisible, contextMenuRegion4.IsVisible,
                    contextMenuRegion5.IsVisible, contextMenuRegion6.IsVisible, contextMenuRegion7.IsVisible };
            }
        }

        private bool IsSeparatorVisible(int region)
        {
            bool[] regions = Regions;
            if (!regions[region - 1])
            {
                return false;
            }
            for (int i = region; i < regions.Length; i++)
            {
                if (regions[i])
                {
                    return true;
                }
            }
            return false;
        }

        public bool Separator1 { get { return IsSeparatorVisible(1); } }
        public bool Separator2 { get { return IsSeparatorVisible(2); } }
        public bool Separator3 { get { return IsSeparatorVisible(3); } }
        public bool Separator4 { get { return IsSeparatorVisible(4); } }
        public bool Separator5 { get { return IsSeparatorVisible(5); } }
        public bool Separator6 { get { return IsSeparatorVisible(6); } }

        public bool IsContextMenuVisible
        {
            get { return Array.IndexOf(Regions, true) >= 0; }
        }

        public void Dispose()
        {
            contextMenuRegion1.Dispose();
        }
    }

    public class HostMenuRegion1 : IDisposable
    {
        public bool DisableNow { get; set; }
        public bool ClassicViewer { get; set; }
        public bool CommandLineViewer { get; set; }
        public bool IsVisible { get { return DisableNow || ClassicViewer || CommandLineViewer; } }

        public void Dispose()
        {
        }
    }

    public class HostMenuRegion2
    {
        public bool SelfPersonalKey { get; set; }
        public bool ShareComputer { get; set; }
        public bool ManageShare { get; set; }
        public bool EnableBackup { get; set; }
        public bool IsVisible { get { return SelfPersonalKey || ShareComputer || ManageShare || EnableBackup; } }
    }

    public class HostMenuRegion3
    {
        public bool Rename { get; set; }
        public bool Move { get; set; }
        public bool Comments { get; set; }
        public bool IsVisible { get { return Rename || Move || Comments; } }
    }

    public class HostMenuRegion4
    {
        public ContextMenuRegion4Sub DesktopShortcutRegion { get; set; } = new ContextMenuRegion4Sub();
        public bool DesktopShortcut { get { return DesktopShortcutRegion.IsRegionVisible; } }
        public bool IsVisible { get { return DesktopShortcut; } }
    }

    public class HostMenuRegion5
    {
        public bool Restart { get; set; }
        public bool RestartSafe { get; set; }
        public bool IsVisible { get { return Restart || RestartSafe; } }
    }

    public class HostMenuRegion6
    {
        public bool ClearCredentials { get; set; }
        public bool IsVisible { get { return ClearCredentials; } }
    }

    public class HostMenuRegion7
    {
        public bool Remove { get; set; }
        public bool IsVisible { get { return Remove; } }
    }

    /// <summary>The desktop shortcut submenu: remote access and file transfer shortcuts.</summary>
    public class ContextMenuRegion4Sub
    {
        public RemoteAccessShortcutRegion contextMenuRegion4Sub1 { get; set; } = new RemoteAccessShortcutRegion();
        public FileTransferShortcutRegion contextMenuRegion4Sub2 { get; set; } = new FileTransferShortcutRegion();
        public bool Region4SubSeparator { get { return contextMenuRegion4Sub1.IsVisible && contextMenuRegion4Sub2.IsVisible; } }
        public bool IsRegionVisible { get { return contextMenuRegion4Sub1.IsVisible || contextMenuRegion4Sub2.IsVisible; } }
    }

    public class RemoteAccessShortcutRegion
    {
        public bool CreateRemoteAccessShortcut { get; set; }
        public bool DeleteRemoteAccessShortcut { get; set; }
        public bool IsVisible { get { return CreateRemoteAccessShortcut || DeleteRemoteAccessShortcut; } }
    }

    public class FileTransferShortcutRegion
    {
        public bool CreateFileTransferShortcut { get; set; }
        public bool DeleteFileTransferShortcut { get; set; }
        public bool IsVisible { get { return CreateFileTransferShortcut || DeleteFileTransferShortcut; } }
    }

    /// <summary>Which items of the group context menu are shown.</summary>
    public class GroupContextMenu
    {
        public GroupMenuRegion1 contextMenuRegion1 { get; set; } = new GroupMenuRegion1();
        public GroupMenuRegion2 contextMenuRegion2 { get; set; } = new GroupMenuRegion2();
        public bool Separator1 { get { return (contextMenuRegion1.RenameGroup || contextMenuRegion1.DeleteGroup) && contextMenuRegion2.CreateGroup; } }
    }

    public class GroupMenuRegion1
    {
        public bool RenameGroup { get; set; }
        public bool DeleteGroup { get; set; }
    }

    public class GroupMenuRegion2
    {
        public bool CreateGroup { get; set; }
    }
}
