/*
 * Document operations that workbook macros call on the workbook that was active when the object
 * was made. Each public operation clears Result, creates a new JaltaRix.DataAccess and reports
 * through Result.Success and Result.Message. Check-ins also go through Finish, which builds a
 * CheckInResult holding the revision's object keys. The workbook's link to its document revision
 * lives in the Welralin_Doc* custom properties. WorkbookDocument reads them, and MarkWorkbook
 * writes them after a new check-in.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Office;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using ZenviVio.Properties;

namespace ZenviVio.DocMan
{
    /// <summary>
    /// Document management of the active workbook for workbook macros: check in, check out and release of the ERP
    /// document the workbook holds (its Welralin_Doc* properties), the class and format lists, copies of documents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A0CE3781-0ABA-4891-8FBB-C00B4D516E89")]
    [ComSourceInterfaces(typeof(IDocMan))]
    public sealed class DocMan : PowerToolsBaseExcel, IDocMan, IComInterface
    {
        /// <summary>
        /// Created once in the constructor and used by the operations that save or close the
        /// workbook.
        /// </summary>
        private readonly IApplicationApi _api;

        public DocMan()
        {
            // Throws unless the API is the Excel one. The workbook is captured here, so later
            // calls act on it even if another workbook becomes active.
            _api = Globals.Instance.CreateApplicationApi(MsExcelApplication);
            if (!(_api is ExcelApi))
                throw new WelralinException("PowerTools can be used in Excel only.");
            MsExcelDocument = (Workbook)_api.CurrentDocument();
        }

        public CheckInResult CheckInExistingDocument(bool closeAfterCheckIn = true, bool showWindow = false)
        {
            Result.Clear();
            _api.CurrentDocumentInfo();
            _api.EnsureSaved(MsExcelDocument, true);
            // The document is read from the open workbook's properties before the workbook may be
            // closed.
            var doc = WorkbookDocument();
            if (closeAfterCheckIn)
                _api.Close(MsExcelDocument);
            var da = new JaltaRix.DataAccess();
            // Counts as done only when the call returns true and the user did not cancel.
            bool ok = da.CheckInExisting(doc, string.Empty, closeAfterCheckIn, out bool canceled) && !canceled;
            return Finish(doc, ok, da, showWindow, Resources.CheckInComplete);
        }

        public CheckInResult CheckInNewDocument(string docClass, string docFormat, string title,
            bool closeAfterCheckIn = true, bool showWindow = false, bool forceIfs = false)
        {
            Result.Clear();
            var da = new JaltaRix.DataAccess();
            _api.CurrentDocumentInfo();
            _api.OriginalFileName = title;
            _api.EnsureSaved(MsExcelDocument, true);
            var doc = FileDocument(MsExcelDocument.FullName);
            doc.Class = docClass;
            doc.FormatSize = docFormat;
            doc.Title = title;
            doc.LuName = "DocTitle";
            // New documents are created under the DocTitle object with the initial state
            // PRELIMINARY.
            bool ok = da.CreateAndCheckInDocument(doc, "PRELIMINARY", string.Empty, out bool canceled) && !canceled;
            // Properties are written only after a successful check-in, and before the workbook is
            // closed, because MarkWorkbook needs it open.
            if (ok)
                MarkWorkbook(doc);
            if (ok && closeAfterCheckIn)
                _api.Close(MsExcelDocument);
            return Finish(doc, ok, da, showWindow, string.Format(Resources.msgDocID_Text, doc.No));
        }

        public void CheckOutDocument()
        {
            Result.Clear();
            var doc = WorkbookDocument();
            var da = new JaltaRix.DataAccess();
            Result.Success = da.CheckOut(ref doc);
            // The message is always the last error text, even on success.
            Result.Message = da.GetLastError();
        }

        /// <summary>Releases the workbook's revision in the ERP; a revision checked out must be checked in first.</summary>
        public void ReleaseDocument()
        {
            Result.Clear();
            var doc = WorkbookDocument();
            var da = new JaltaRix.DataAccess();
            // A revision checked out to the current user is not released. Success stays false from
            // the Clear above.
            if (da.IsCheckedOutToMe(doc))
            {
                Result.Message = Resources.msgCannotRelease;
                return;
            }
            Result.Success = da.ReleaseDocument(doc);
            Result.Message = Result.Success ? Resources.msgDocReleased : Resources.msgDocNotReleased + Environment.NewLine + da.GetLastError();
        }

        /// <summary>
        /// Both lists are wrapped in ArrayList so COM callers can loop over them.
        /// </summary>
        public ArrayList GetDocFormats() =>
            new ArrayList(new JaltaRix.DataAccess().GetDocFormats().Select(f => new DocFormat(f.Value, f.Description, f.DocClass)).ToList());

        public ArrayList GetDocClasses() =>
            new ArrayList(new JaltaRix.DataAccess().GetDocClasses().Select(c => new DocClass(c.Value, c.Description)).ToList());

        /// <summary>Saves the workbook as .xlsx beside itself and, when asked, deletes the file it was saved as before.</summary>
        public void SaveWorkbookWithoutMacros(bool supressWarning, bool removeOldFile)
        {
            Result.Clear();
            // For example, C:\a\Book.xlsm becomes C:\a\Book.xlsx.
            string oldFile = MsExcelDocument.FullName, newFile = Path.ChangeExtension(oldFile, ".xlsx");
            bool alerts = MsExcelApplication.DisplayAlerts;
            MsExcelApplication.DisplayAlerts = !supressWarning;
            try
            {
                MsExcelDocument.SaveAs(newFile, XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            finally
            {
                // Restored even when SaveAs fails, so Excel's alerts are not left switched off.
                MsExcelApplication.DisplayAlerts = alerts;
            }
            // Deletes the old file only when its name differs, ignoring case. A workbook already
            // saved as .xlsx is never deleted.
            if (removeOldFile && !string.Equals(oldFile, newFile, StringComparison.OrdinalIgnoreCase) && File.Exists(oldFile))
                File.Delete(oldFile);
            Result.Success = true;
        }

        /// <summary>
        /// CheckExist: whether the document exists. View and GetCopy write the view copy or the original of its latest
        /// revision to path (the temp folder when empty); View then opens it.
        /// </summary>
        public bool ViewDocument(string docNo, string docClass, ViewCommand command = ViewCommand.CheckExist, string path = "")
        {
            Result.Clear();
            var da = new JaltaRix.DataAccess();
            if (command == ViewCommand.CheckExist)
                return Result.Success = da.GetFileTitle(docClass, docNo) != string.Empty;
            var doc = LatestRevision(da, docClass, docNo);
            // Fails when no revision exists; Result.Message stays as Clear left it.
            if (doc == null)
                return false;
            // View fetches the view copy; any other command fetches the original.
            doc.Type = command == ViewCommand.View ? "VIEW" : "ORIGINAL";
            doc.LocalPath = path;
            Result.Success = da.GetDocument(ref doc);
            Result.Message = Result.Success ? doc.FullFileName : da.GetLastError();
            if (Result.Success && command == ViewCommand.View)
                System.Diagnostics.Process.Start(doc.FullFileName);
            return Result.Success;
        }

        public CheckInResult CheckInFileAsNewRevision(string docNo, string docClass, string docSheet, string filename,
            string docRevision, string revisionText = "", string title = "", string docNewRevision = "",
            string docExtraAttributes = "", bool toRelease = false)
        {
            Result.Clear();
            var doc = FileDocument(filename);
            doc.Class = docClass;
            doc.No = docNo;
            doc.Sheet = docSheet;
            doc.Rev = docRevision;
            doc.Title = title;
            var da = new JaltaRix.DataAccess();
            bool ok = da.CheckinNewRevisionFile(ref doc, docNewRevision, revisionText, out bool canceled, docExtraAttributes, toRelease) && !canceled;
            // No message window is shown. With a null done message, Result.Message is empty on
            // success.
            return Finish(doc, ok, da, false, null);
        }

        /// <summary>
        /// FileExt is upper case without a dot: "Book.xlsx" gives "XLSX", and a name without an
        /// extension gives "".
        /// </summary>
        private static WelralinDocumentInfo FileDocument(string fileName) => new WelralinDocumentInfo
        {
            LocalPath = Path.GetDirectoryName(fileName),
            LocalFileName = Path.GetFileName(fileName),
            OriginalFileName = Path.GetFileName(fileName),
            FileExt = Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant(),
            Type = "ORIGINAL",
        };

        /// <summary>The ERP revision the workbook holds, with the workbook's file.</summary>
        private WelralinDocumentInfo WorkbookDocument()
        {
            var properties = new WelralinDocument(MsExcelApplication);
            var doc = FileDocument(MsExcelDocument.FullName);
            doc.Class = properties.GetCustomProperty(MsExcelDocument, "Welralin_DocClass");
            doc.No = properties.GetCustomProperty(MsExcelDocument, "Welralin_DocNo");
            doc.Sheet = properties.GetCustomProperty(MsExcelDocument, "Welralin_DocSheet");
            doc.Rev = properties.GetCustomProperty(MsExcelDocument, "Welralin_DocRevision");
            return doc;
        }

        /// <summary>Records on the workbook the revision it was checked in as.</summary>
        private void MarkWorkbook(WelralinDocumentInfo doc)
        {
            var properties = new WelralinDocument(MsExcelApplication);
            object workbook = MsExcelDocument;
            properties.SetCustomProperty(ref workbook, "Welralin_DocClass", doc.Class);
            properties.SetCustomProperty(ref workbook, "Welralin_DocNo", doc.No);
            properties.SetCustomProperty(ref workbook, "Welralin_DocSheet", doc.Sheet);
            properties.SetCustomProperty(ref workbook, "Welralin_DocRevision", doc.Rev);
        }

        /// <summary>
        /// Logs on and resets the shared parameter list before binding class and number. The rows
        /// are ordered by rev_no descending, so the first row is the highest revision. Returns null
        /// for no rows or no table.
        /// </summary>
        private static WelralinDocumentInfo LatestRevision(JaltaRix.DataAccess da, string docClass, string docNo)
        {
            da.LogOn();
            da.Ada.Parameters.Clear();
            da.Ada.Parameters.Add(new DBSQLParameter("DOC_CLASS", docClass));
            da.Ada.Parameters.Add(new DBSQLParameter("DOC_NO", docNo));
            using (var table = da.Ada.RunSQLQuery("SELECT doc_sheet, doc_rev FROM &AO.DOC_ISSUE WHERE doc_class = :DOC_CLASS AND doc_no = :DOC_NO ORDER BY rev_no DESC", true))
                return table == null || table.Rows.Count == 0 ? null
                    : new WelralinDocumentInfo { Class = docClass, No = docNo, Sheet = table.Rows[0][0].ToString(), Rev = table.Rows[0][1].ToString() };
        }

        /// <summary>Reports the check-in through Result and the returned CheckInResult, in a message box when showWindow.</summary>
        private CheckInResult Finish(WelralinDocumentInfo doc, bool ok, JaltaRix.DataAccess da, bool showWindow, string doneMessage)
        {
            Result.Success = ok;
            // On success, the done message is used, or "" when it is null. On failure, the last
            // error is formatted into the check-in message.
            Result.Message = ok ? doneMessage ?? string.Empty : string.Format(Resources.msgCheckIn_Text, da.GetLastError());
            if (showWindow)
                Show(Result.Message);
            // Keys are read only after a successful check-in. A result such as
            // "OBJID=AB&OBJVERSION=3" splits into ObjId "AB" and ObjVersion "3". Any other number
            // of parts leaves both fields empty.
            string[] keys = ok ? da.GetIssueObjectKeys(doc.Class, doc.No, doc.Sheet, doc.Rev).Split('&') : new string[0];
            return new CheckInResult
            {
                CheckedIn = ok, Class = doc.Class ?? string.Empty, FileExt = doc.FileExt ?? string.Empty,
                LocalFileName = doc.LocalFileName ?? string.Empty, LocalPath = doc.LocalPath ?? string.Empty,
                No = doc.No ?? string.Empty, Rev = doc.Rev ?? string.Empty, Sheet = doc.Sheet ?? string.Empty,
                Title = doc.Title ?? string.Empty, Type = doc.Type ?? string.Empty,
                ObjId = keys.Length == 2 ? keys[0].Substring("OBJID=".Length) : string.Empty,
                ObjVersion = keys.Length == 2 ? keys[1].Substring("OBJVERSION=".Length) : string.Empty,
                ErrorMessage = ok ? string.Empty : da.GetLastError(),
            };
        }

        /// <summary>
        /// Shown without an owner window.
        /// </summary>
        private static void Show(string message) =>
            OfficeDialog.ShowMessage(message, Resources.CheckInTitle, System.Windows.MessageBoxButton.OK, (System.Windows.Window)null);
    }
}
