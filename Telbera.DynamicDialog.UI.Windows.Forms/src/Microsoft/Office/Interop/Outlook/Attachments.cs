/*
 * Declares the COM-imported Outlook attachments collection, enumerable through IEnumerable, with a
 * count and a default indexer bound to DispId 0.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006303C-0000-0000-C000-000000000046")]
    [ComImport]
    public partial interface Attachments : IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(80)]
            get;
        }

        /// <summary>
        /// Index is marshalled as a VARIANT, so the caller passes any boxed value the COM side
        /// accepts.
        /// </summary>
        [DispId(0)]
        Attachment this[[MarshalAs(UnmanagedType.Struct), In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
