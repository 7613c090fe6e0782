/*
 * Native interop declarations for reading process token elevation, a delegate for raw key events,
 * and Shell32 COM interfaces. The Shell32 interfaces are bound by GUID and dispatch id: a Folder
 * yields its FolderItems, which can be indexed or enumerated into FolderItem objects. None of
 * these types holds state or logic of its own. Their shapes, numeric values and attributes must
 * match the native definitions, or marshalling reads wrong fields.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObriTo.Common
{
    /// <summary>
    /// Counting starts at 1, so Full is 2 and Limited is 3.
    /// </summary>
    internal enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    /// <summary>
    /// Values come from declaration order (0 to 3), so reordering members changes what is passed
    /// natively.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    internal struct TOKEN_MANDATORY_LABEL
    {
        public SID_AND_ATTRIBUTES Label;
    }

    internal struct SID_AND_ATTRIBUTES
    {
        /// <summary>
        /// Holds a pointer to the SID, not the SID bytes themselves.
        /// </summary>
        public IntPtr Sid;
        public int Attributes;
    }

    internal struct TOKEN_ELEVATION
    {
        /// <summary>
        /// Declared as int, not bool, to keep the native four-byte field; nonzero means elevated.
        /// </summary>
        public int TokenIsElevated;
    }

    /// <summary>
    /// This type is for transmitting the information that there is a raw input event i.e. RawKeyEventArgs object.
    /// </summary>
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}

namespace Shell32
{
    /// <summary>
    /// TypeIdentifier with the GUID lets this local declaration stand in, by type equivalence, for
    /// the Shell32 interface without a referenced interop assembly.
    /// </summary>
    [ComImport, DefaultMember("Title"), Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), TypeIdentifier]
    public interface Folder
    {
        [DispId(0)]
        string Title
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(0x60020004)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }

    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), DefaultMember("Name"), TypeIdentifier]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The new name is marshalled in as a BSTR.
            [param: MarshalAs(UnmanagedType.BStr), In]
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x60020005)]
        object GetLink
        {
            // Returned as a late-bound IDispatch object, so callers must cast or bind it
            // themselves.
            [DispId(0x60020005)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(0x60020007)]
        bool IsLink
        {
            [DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    /// <summary>
    /// Deriving from IEnumerable lets foreach walk the items.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("744129E0-CBE5-11CE-8350-444553540000")]
    public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// The index is marshalled as a VARIANT and may be omitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020003)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem Item([In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
