/*
 * Declares just enough of the Windows Shell automation objects to open a folder, walk its items
 * and read shortcut details. Shell.NameSpace gives a Folder, Folder.Items gives FolderItems, Item
 * or foreach gives each FolderItem, and when IsLink is true GetLink returns an object that can be
 * cast to ShellLinkObject. Every interface is IDispatch-only, so calls go by DispId and only those
 * IDs must match the shell's type library.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32 {
    /// <summary>
    /// TypeIdentifier lets this embedded declaration stand for the shell's own interface, matched
    /// by its GUID.
    /// </summary>
    [ComImport, Guid("744129E0-CBE5-11CE-8350-444553540000"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems : System.Collections.IEnumerable {
        /// <summary>
        /// The optional index goes as a VARIANT, so an int position is passed boxed as object.
        /// </summary>
        [DispId(0x60020003)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem Item([In, MarshalAs(UnmanagedType.Struct), Optional] object index);
    }

    [ComImport, DefaultMember("Name"), Guid("FAC32C80-CBE4-11CE-8350-444553540000"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem {
        [DispId(0x00000000)]
        string Name {
            [DispId(0x00000000), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x00000000)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Hands back a bare IDispatch; for a shortcut it is the link object, read through
        /// ShellLinkObject.
        /// </summary>
        [DispId(0x60020005)]
        object GetLink {
            [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(0x60020007)]
        bool IsLink {
            [DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), TypeIdentifier, DefaultMember("Title"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder {
        [DispId(0x00000000)]
        string Title {
            [DispId(0x00000000), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The returned FolderItems also implements IEnumerable, so foreach can walk the items.
        /// </summary>
        [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }

    /// <summary>
    /// The Shell object (IShellDispatch), reached through IDispatch: NameSpace gives the folder of
    /// a path.
    /// </summary>
    [ComImport, Guid("D8F015C0-C278-11CE-A49E-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shell {
        /// <summary>
        /// vDir is marshalled as a VARIANT, so a folder path string is passed as object.
        /// </summary>
        [DispId(0x60020002)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder NameSpace([In, MarshalAs(UnmanagedType.Struct)] object vDir);
    }

    /// <summary>
    /// A shortcut's link data (IShellLinkDual), reached through IDispatch.
    /// </summary>
    [ComImport, Guid("88A05C00-F000-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject {
        /// <summary>
        /// All four members are getters only, so this declaration can read a shortcut but not
        /// change it.
        /// </summary>
        [DispId(0x60020000)]
        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x60020002)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x60020004)]
        string WorkingDirectory { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x60020006)]
        string Arguments { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
