/*
 * Reads a recipient's address from Outlook over COM, where the property is looked up by its
 * dispatch number rather than by its name.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Embedded Outlook recipient type, reduced to the address.
    /// </summary>
    [Guid("00063045-0000-0000-C000-000000000046")]
    [ComImport]
    public partial interface Recipient
    {
        /// <summary>
        /// The property and its getter carry the same DispId, and both must stay equal to each
        /// other.
        /// </summary>
        [DispId(12291)]
        string Address
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12291)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
