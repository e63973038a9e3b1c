using System;
using System.IO;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;

namespace JaltaRix
{
    /// <summary>
    /// Documents of the SharePoint URL groups: new files pass through the copy-cache folder that the ERP's SharePoint
    /// check-in page files from (registry SharePoint\CopyCacheFolder, else %TEMP%\SppCopyCache), and their revisions
    /// are checked out, undone, checked in and released in the ERP.
    /// </summary>
    public static class SharePointApi
    {
        public static string CopyCacheFolder
        {
            get
            {
                string folder = WelralinRegistry.ReadCurrentUser("SharePoint", "CopyCacheFolder", Path.Combine(Path.GetTempPath(), "SppCopyCache"), true);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string Cached(string path) => Path.Combine(CopyCacheFolder, Path.GetFileName(path));

        /// <summary>Whether a file of that name waits in the copy cache.</summary>
        public static bool DocumentExists(string path) => File.Exists(Cached(path));

        /// <summary>Puts the file into the copy cache under its own name.</summary>
        public static void SaveDocument(string path) => File.Copy(path, Cached(path), true);

        /// <summary>Puts the source file into the copy cache under the name of path.</summary>
        public static void CopyDocument(string source, string path) => File.Copy(source, Cached(path), true);

        /// <summary>Checks the revision out into the check-out folder; the local file, or empty when the check-out failed.</summary>
        public static string CheckoutDocument(WelralinDocumentInfo doc)
        {
            var da = new DataAccess();
            doc.LocalPath = WelralinRegistry.IFSCheckOutFolder(false);
            doc.LocalFileName = da.GetCheckOutFileName(doc);
            return !string.IsNullOrEmpty(doc.LocalFileName) && da.CheckOut(ref doc, true) ? Path.Combine(doc.LocalPath, doc.LocalFileName) : string.Empty;
        }

        /// <summary>The revision's OBJID and OBJVERSION as "OBJID=…&amp;OBJVERSION=…", or why it is not found.</summary>
        public static string GetSppDocumentUrl(string docClass, string docNo, string docSheet, string docRev) =>
            new DataAccess().GetIssueObjectKeys(docClass, docNo, docSheet, docRev);

        /// <summary>Undoes the check-out of the revision whose file is named before the '&amp;'; "Exception: …" when it fails.</summary>
        public static string UndoCheckoutSppDocument(string request)
        {
            try
            {
                string fileName = Path.GetFileName(request.Substring(0, request.LastIndexOf('&')));
                var da = new DataAccess();
                WelralinDocumentInfo doc = da.GetDocumentOfFile(fileName);
                if (doc == null) return "Exception: no document revision has the file " + fileName;
                return da.UndoCheckOut(ref doc) ? "OK" : "Exception: " + da.GetLastError();
            }
            catch (Exception ex)
            {
                return "Exception: " + ex.Message;
            }
        }

        /// <summary>True where the ERP itself archives the class's documents on release (ARCHIVING_TYPE AUTOMATIC); else the archive page does it.</summary>
        public static bool GetDocumentArchivingType(string docClass) =>
            string.Equals(new DataAccess().GetArchivingType(docClass), "AUTOMATIC", StringComparison.OrdinalIgnoreCase);

        /// <summary>Whether the revision may be released: "TRUE" (preliminary), "3" (approved), "6" (already released), else its state.</summary>
        public static string IsReleasePossibleUsingKeys(WelralinDocumentInfo doc)
        {
            string state = new DataAccess().GetDocumentState(doc) ?? string.Empty;
            switch (state.ToUpperInvariant())
            {
                case "PRELIMINARY": return "TRUE";
                case "APPROVED": return "3";
                case "RELEASED": return "6";
                default: return state;
            }
        }

        public static void ReleaseDocument(WelralinDocumentInfo doc)
        {
            var da = new DataAccess();
            if (!da.ReleaseDocument(doc)) throw new Exception(da.GetLastError());
        }

        /// <summary>Checks the revision's local file in; "OK", or empty when the check-in failed or was cancelled.</summary>
        public static string CheckInDocument(WelralinDocumentInfo doc) =>
            new DataAccess().CheckInExisting(doc, string.Empty, false, out bool canceled) && !canceled ? "OK" : string.Empty;
    }
}
