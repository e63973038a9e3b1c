/*
 * Projects the Outlook appointment item COM interface into .NET so that calls go straight to
 * Outlook. ComImport with the Guid binds the interface to that existing COM interface ID. Each
 * member's DispId names the dispatch member it reaches. InternalCall means no managed body exists,
 * so the runtime forwards every call across COM. The members shared with _MailItem carry the same
 * dispatch ids in both interfaces.
 */
namespace Microsoft.Office.Interop.Outlook
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("00063033-0000-0000-C000-000000000046")]
  [ComImport]
  public partial interface _AppointmentItem
  {
    [DispId(63509)]
    Attachments Attachments { [MethodImpl(MethodImplOptions.InternalCall), DispId(63509)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(61502)]
    Inspector GetInspector { [MethodImpl(MethodImplOptions.InternalCall), DispId(61502)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(23)]
    OlImportance Importance { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] set; }

    [DispId(55)]
    string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(55)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    /// <summary>
    /// Modal is optional and crosses as a VARIANT, so callers may leave it out.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(61606)]
    void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);

    /// <summary>
    /// End crosses COM as a DATE value, which the runtime converts to and from DateTime.
    /// </summary>
    [DispId(33294)]
    DateTime End { [MethodImpl(MethodImplOptions.InternalCall), DispId(33294)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33294)] [param: In] set; }

    [DispId(33288)]
    string Location { [MethodImpl(MethodImplOptions.InternalCall), DispId(33288)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33288)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(33303)]
    OlMeetingStatus MeetingStatus { [MethodImpl(MethodImplOptions.InternalCall), DispId(33303)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33303)] [param: In] set; }

    [DispId(63508)]
    Recipients Recipients { [MethodImpl(MethodImplOptions.InternalCall), DispId(63508)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Start is marshalled the same way as End, as a COM DATE that the runtime converts to and from
    /// DateTime.
    /// </summary>
    [DispId(33293)]
    DateTime Start { [MethodImpl(MethodImplOptions.InternalCall), DispId(33293)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(33293)] [param: In] set; }

    [DispId(64253)]
    PropertyAccessor PropertyAccessor { [MethodImpl(MethodImplOptions.InternalCall), DispId(64253)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Typed as object because it is marshalled as a VARIANT, so callers must know what the variant
    /// holds before casting it.
    /// </summary>
    [DispId(64644)]
    object RTFBody { [MethodImpl(MethodImplOptions.InternalCall), DispId(64644)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(64644)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
  }
}
