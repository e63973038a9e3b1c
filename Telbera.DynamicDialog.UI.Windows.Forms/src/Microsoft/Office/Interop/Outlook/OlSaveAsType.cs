/*
 * Lists Outlook save formats with implicit values from zero in declared order, so olMSG is 3.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlSaveAsType
    {
        olTXT,
        olRTF,
        olTemplate,
        olMSG,
        olDoc,
        olHTML,
        olVCard,
        olVCal,
        olICal,
        olMSGUnicode,
        olMHTML
    }
}
