/*
 * Projects Word's application COM interface, exposing its name, its open documents, its window
 * visibility and Quit.
 */
namespace Microsoft.Office.Interop.Word
{
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("00020970-0000-0000-C000-000000000046")]
  [DefaultMember("Name")]
  [ComImport]
  public partial interface _Application
  {
    /// <summary>
    /// DispId 0 is the COM default-value id, which matches the DefaultMember attribute on the
    /// interface.
    /// </summary>
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(6)]
    Documents Documents { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(23)]
    bool Visible { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] set; }

    /// <summary>
    /// All three arguments are optional VARIANTs passed by ref. SaveChanges decides whether open
    /// documents are saved before Word exits.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(1105)]
    void Quit([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);
  }
}
