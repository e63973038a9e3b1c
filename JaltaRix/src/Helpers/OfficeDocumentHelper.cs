using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace JaltaRix
{
    public static class OfficeDocumentHelper
    {
        /// <summary>
        /// Opens a fresh copy of what the user works on, to be delivered anew: a copy of the mail when one is given,
        /// else a copy of the host's current document saved beside it in the temporary folder.
        /// </summary>
        public static void OpenBlankCopyOfCurrent(MailItem mail)
        {
            if (mail != null)
            {
                ((MailItem)mail.Copy()).Display(false);
                return;
            }
            var api = Globals.Instance.ApplicationApi;
            string current = api?.FileName();
            if (string.IsNullOrEmpty(current)) return;
            string copy = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(current) + " (2)" + Path.GetExtension(current));
            api.SaveCopy(copy);
            api.OpenDocument(copy);
        }
    }
}
