/*
 * Declares a COM interface for a shortcut object, so managed code can read its full name, set its
 * description, icon location, target path and working directory through dispatch IDs, and then
 * call Save. Every string crosses the COM boundary as a BSTR.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// ComImport with this GUID binds the interface to an existing COM interface, and
    /// TypeIdentifier marks it as an embedded interop type that the runtime treats as equivalent to
    /// other definitions with the same GUID.
    /// </summary>
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [TypeIdentifier]
    public interface IWshShortcut
    {
        /// <summary>
        /// Dispatch ID 0 is the COM default member, which is why DefaultMember names FullName; it
        /// has a getter only.
        /// </summary>
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x3e9)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3e9)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3e9)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3eb)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3eb)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3eb)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3ed)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x3ed)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ef)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ef)]
            [param: In] [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x7d1)]
        void Save();
    }
}
