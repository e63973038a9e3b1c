/*
 * Declares part of the Outlook mail item COM interface, bound by DispId. It covers a read-write
 * categories string, the sender name, and calls that save the item in place or to a file path.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public partial interface _MailItem
    {
        [DispId(36865)]
        string Categories
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(36865)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(36865)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61512)]
        void Save();

        /// <summary>
        /// Type is an optional VARIANT argument, so a boxed OlSaveAsType member can be passed to
        /// pick the format.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61521)]
        void SaveAs([MarshalAs(UnmanagedType.BStr), In] string Path, [MarshalAs(UnmanagedType.Struct), Optional, In] object Type);

        [DispId(3098)]
        string SenderName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3098)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
