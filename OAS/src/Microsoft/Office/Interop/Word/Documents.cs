/*
 * Projects Word's Documents collection COM interface. Deriving from IEnumerable lets callers loop
 * over it with foreach. Open loads a file and returns its Document.
 */
namespace Microsoft.Office.Interop.Word
{
  using System.Collections;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("0002096C-0000-0000-C000-000000000046")]
  [DefaultMember("Item")]
  [ComImport]
  public partial interface Documents : IEnumerable
  {
    /// <summary>
    /// Every argument is a ref object marshalled as a VARIANT. Only FileName lacks Optional, so it
    /// must be supplied. The others can be passed as System.Reflection.Missing.Value so that Word
    /// uses its own defaults for them.
    /// </summary>
    [DispId(19)]
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    Document Open([In, MarshalAs(UnmanagedType.Struct)] ref object FileName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ConfirmConversions, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ReadOnly, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object PasswordDocument, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object PasswordTemplate, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Revert, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object WritePasswordDocument, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object WritePasswordTemplate, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Format, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Visible, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object OpenAndRepair, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object DocumentDirection, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object NoEncodingDialog, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object XMLTransform);
  }
}
