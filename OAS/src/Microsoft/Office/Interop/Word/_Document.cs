/*
 * Projects Word's document COM interface. Through it, callers reach the owning Application, read
 * custom properties, save under a new name and close. Members dispatch by DispId through the COM
 * runtime and have no managed bodies.
 */
namespace Microsoft.Office.Interop.Word
{
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("0002096B-0000-0000-C000-000000000046")]
  [DefaultMember("Name")]
  [ComImport]
  public partial interface _Document
  {
    /// <summary>
    /// Like _Application.Name, this has DispId 0, the COM default-value id named by DefaultMember.
    /// </summary>
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(1)]
    Application Application { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Returned as a bare IDispatch object, so its entries can only be reached through late binding
    /// such as dynamic or reflection.
    /// </summary>
    [DispId(2)]
    object CustomDocumentProperties { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

    /// <summary>
    /// Close shares DispId 1105 with _Application.Quit and takes the same three optional VARIANT
    /// arguments, because dispatch ids are only unique within one interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(1105)]
    void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);

    /// <summary>
    /// Every argument is optional. FileName and FileFormat decide the target path and format, and
    /// any argument passed as Missing.Value keeps Word's default.
    /// </summary>
    [DispId(376)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SaveAs([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object FileName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object FileFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object LockComments, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object WritePassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object EmbedTrueTypeFonts, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object SaveNativePictureFormat, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object SaveFormsData, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object SaveAsAOCELetter, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object InsertLineBreaks, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object AllowSubstitutions, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object LineEnding, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object AddBiDiMarks);
  }
}
