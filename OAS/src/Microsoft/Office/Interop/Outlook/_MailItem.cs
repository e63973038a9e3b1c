/*
 * Projects the Outlook mail item COM interface. The Guid names the existing interface, each DispId
 * picks the dispatch member, and InternalCall hands every call to the COM runtime rather than to
 * managed code. Six members repeat _AppointmentItem's with identical dispatch ids, and the rest
 * are mail-specific.
 */
namespace Microsoft.Office.Interop.Outlook
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("00063034-0000-0000-C000-000000000046")]
  [ComImport]
  public partial interface _MailItem
  {
    [DispId(63509)]
    Attachments Attachments { [MethodImpl(MethodImplOptions.InternalCall), DispId(63509)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Despite its name, GetInspector is a read-only property rather than a method, and each read
    /// makes a COM call.
    /// </summary>
    [DispId(61502)]
    Inspector GetInspector { [MethodImpl(MethodImplOptions.InternalCall), DispId(61502)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(23)]
    OlImportance Importance { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] set; }

    [DispId(55)]
    string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [MethodImpl(MethodImplOptions.InternalCall), DispId(61606)]
    void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);

    /// <summary>
    /// BCC is marshalled as one BSTR string in both directions, not as a collection.
    /// </summary>
    [DispId(3586)]
    string BCC { [MethodImpl(MethodImplOptions.InternalCall), DispId(3586)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3586)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    /// <summary>
    /// HTMLBody is marshalled as a BSTR for both get and set.
    /// </summary>
    [DispId(62468)]
    string HTMLBody { [MethodImpl(MethodImplOptions.InternalCall), DispId(62468)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(62468)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(63508)]
    Recipients Recipients { [MethodImpl(MethodImplOptions.InternalCall), DispId(63508)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// To is a single BSTR string, declared apart from the Recipients collection, which crosses as
    /// an interface pointer.
    /// </summary>
    [DispId(3588)]
    string To { [MethodImpl(MethodImplOptions.InternalCall), DispId(3588)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3588)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    /// <summary>
    /// Both accessors pass the Account as a COM interface pointer.
    /// </summary>
    [DispId(64209)]
    Account SendUsingAccount { [MethodImpl(MethodImplOptions.InternalCall), DispId(64209)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(64209)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
  }
}
