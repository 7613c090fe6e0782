// Stand-in for Etier.IconHelper's IconReader, a source-only shell-icon helper that no registry serves.
// It asks the shell (SHGetFileInfo) for the icon of a file or folder and hands it back as a WPF image.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Etier.IconHelper
{
    public static class IconReader
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1,
        }

        public enum FolderType
        {
            Open = 0,
            Closed = 1,
        }

        public static ImageSource GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;
            if (linkOverlay) flags |= SHGFI_LINKOVERLAY;
            return GetIcon(name, FILE_ATTRIBUTE_NORMAL, flags, size);
        }

        public static ImageSource GetFolderIcon(string name, IconSize size, FolderType folderType)
        {
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;
            if (folderType == FolderType.Open) flags |= SHGFI_OPENICON;
            return GetIcon(name, FILE_ATTRIBUTE_DIRECTORY, flags, size);
        }

        private static ImageSource GetIcon(string name, uint attributes, uint flags, IconSize size)
        {
            flags |= size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON;
            SHFILEINFO info = new SHFILEINFO();
            try
            {
                if (SHGetFileInfo(name, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (info.hIcon != IntPtr.Zero) DestroyIcon(info.hIcon);
            }
        }

        private const uint SHGFI_ICON = 0x100, SHGFI_LARGEICON = 0x0, SHGFI_SMALLICON = 0x1, SHGFI_OPENICON = 0x2,
            SHGFI_USEFILEATTRIBUTES = 0x10, SHGFI_LINKOVERLAY = 0x8000;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10, FILE_ATTRIBUTE_NORMAL = 0x80;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
