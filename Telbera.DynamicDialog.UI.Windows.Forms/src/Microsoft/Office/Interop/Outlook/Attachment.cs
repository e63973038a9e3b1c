/*
 * Declares the COM-imported Outlook attachment interface. Its members are bound by DispId and
 * marshalled as IDispatch or BSTR, and they give access to the owning object, the file name and
 * saving the attachment to a file.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063007-0000-0000-C000-000000000046")]
    [ComImport]
    public partial interface Attachment
    {
        [DispId(113)]
        object Parent
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(113)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [DispId(14084)]
        string FileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Writes the attachment to the given path through the COM object; the path crosses as a
        /// BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void SaveAsFile([MarshalAs(UnmanagedType.BStr), In] string Path);
    }
}
