/*
 * Connects an Excel interop Application to the add-in's document records: it keeps one
 * DocumentInfo (_infoCurrent) for the active workbook and forwards Excel's sheet events to
 * Events.Instance. On each window activation it compares the open-workbook count with the count
 * seen last time to decide whether a workbook closed, opened or was only switched to. Workbooks
 * are tied to records through the Welralin_DocID custom property, which is stripped whenever it
 * cannot belong to a record of this session. On close, a document checked out to the current user
 * can be saved, closed and checked in, or reopened from its original file. Save As on tracked
 * documents is watched by a background poll, and other members read and write workbook names and
 * custom properties for state, revision and approval values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals.UILibraryWpf.Controls;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using WelralinFndWPF.Notifications;
using Welralin.GUI.WPF.Forms.DialogO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using JaltaRix.Forms;
using JaltaRix.Library;
using JaltaRix.Properties;
using Application = Microsoft.Office.Interop.Excel.Application;
using Button = System.Windows.Forms.Button;
using FileDialog = Microsoft.Office.Interop.Excel.FileDialog;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;
using Task = System.Threading.Tasks.Task;
using Window = System.Windows.Window;
using XlFileDialogType = Microsoft.Office.Interop.Excel.XlFileDialogType;


namespace JaltaRix.ApplicationAPI
{
    public partial class ExcelApi : WelralinBaseApi, IApplicationApi
    {
        #region Properties

        /// <summary>
        /// Workbook count seen at the previous window activation. Comparing it with the live count
        /// is how opens and closes are detected. AppExcelWorkbookDeactivate sets it to 0.
        /// </summary>
        private int _documentsCount = 1;
        /// <summary>
        /// Record for the workbook being handled. It is null until a record is set, and
        /// InvokeOnDocumentClose nulls it again. AppExcelWorkbookBeforeClose may re-point it to the
        /// closing workbook's record.
        /// </summary>
        private DocumentInfo _infoCurrent;
        private string _infoText = String.Empty;
        private string _displayErrorMessage = String.Empty;
        /// <summary>
        /// May be null. The constructor and several members check for that before using it.
        /// </summary>
        private readonly Application _appExcel;
        /// <summary>
        /// Set once: either to the live count at the first window activation, or to 1 if a workbook
        /// deactivation happens first.
        /// </summary>
        private int? _workbooksCountOnStartUp;
        Dictionary<string, DataTable> docClassAndUdaCache = new Dictionary<string, DataTable>();
        /// <summary>
        /// Major Excel version parsed in the constructor. It stays 0 when no application is passed.
        /// </summary>
        private int _officeVersion;
        private string _docID = String.Empty;
        private Notification _notification;
        private readonly WelralinDocument _aDoc;
        private WelralinDataAccess _aData;
        private WelralinDocumentInfo _templateInfo;
        public WelralinDocumentInfo _templateInfoList;
        public List<DocClass> DocClasses { get; set; }
        public List<DocFormat> DocFormats { get; set; }
        private int _rowCount;
        private bool _silent = false;
        /// <summary>
        /// Set and cleared by GridQueriesExecutionStarted and GridQueriesExecutionFinished. While
        /// it is true, closing a tracked workbook first asks the user to confirm.
        /// </summary>
        private bool _isAnyGridQueryExecuting;
        private bool _isAnyQuickReportExecuting;
        public bool SaveOperation { get; set; }
        /// <summary>
        /// Full name captured when a Save As starts. Both the poll and its completion handler
        /// compare against it to tell whether the file was saved under a new name.
        /// </summary>
        private string _docFullName;
        private const string _errorFraction = "is not allowed to access the database object";
        private string _analysisNo;
        public string OriginalFileName { get; set; }
        static CultureInfo mainThreadCulture;
        private readonly UnSupportedObjectsService unSupportedObjectsService;
        #endregion

        public const string DocTitleName = "DOC_TITLE";
        public const string DocTitleInfoName = "DOC_TITLE_INFO";
        public const string DocLetterDate = "DOC_LETTER_DATE";

        #region Constructor

        /// <summary>
        /// A null application is accepted. The version is then left at 0, but any member that reads
        /// the Excel objects will fail or return early.
        /// </summary>
        public ExcelApi(Application application)
        {
            _appExcel = application;
            _notification = Globals.GetInfoNotification;
            _aDoc = new WelralinDocument(_appExcel);

            if (application != null)
            {
                using (new WelralinSwitchCulture())
                {
                    var version = application.Version;
                    // Takes the text before the first dot of Application.Version, so "16.0"
                    // becomes 16.
                    _officeVersion = Convert.ToInt32(version.Substring(0, version.IndexOf(".", StringComparison.Ordinal)));
                }
            }

            // Created last because it is handed the notification object assigned above.
            unSupportedObjectsService = new UnSupportedObjectsService(this, _notification);
            SaveOperation = false;
        }
        #endregion

        #region Events
        /// <summary>
        /// Resets every workbook except the active one: its stored ID is removed and its record
        /// rebuilt by SetDocumentInfo. The active workbook then goes through the normal activation
        /// handler, so it is processed last and by the same path as a user switch.
        /// </summary>
        public void InitializeAllDocuments()
        {
            var activeDocument = _appExcel.ActiveWorkbook;
            foreach (Workbook doc in _appExcel.Workbooks.Cast<Workbook>().Where(d => d != activeDocument))
            {
                // DeleteCustomProperty takes the document by ref as object, so the workbook is
                // first held in an object local.
                object d = doc;
                _aDoc.DeleteCustomProperty(ref d, "Welralin_DocID");
                SetDocumentInfo(doc);
            }
            AppExcelWindowActivate(activeDocument, _appExcel.ActiveWindow);
        }

        private void GridQueriesExecutionStarted()
        {
            _isAnyGridQueryExecuting = true;
        }

        private void GridQueriesExecutionFinished()
        {
            _isAnyGridQueryExecuting = false;
        }

        /// <summary>
        /// Reacts only when the Save As dialog is used, and only for IFS or SPP documents. cancel
        /// is never set, so Excel's save goes ahead while the worker polls for its outcome on
        /// another thread.
        /// </summary>
        private void AppExcelWorkbookBeforeSave(Workbook wb, bool saveAsUi, ref bool cancel)
        {
            if (saveAsUi)
            {
                if (_infoCurrent.IsIfsDocument || _infoCurrent.IsSppDocument)
                {
                    using (new WelralinSwitchCulture())
                    {
                        // Captured before the worker starts, so the poll can tell the old name
                        // from the new one.
                        _docFullName = wb.FullName;
                        using (var bw = new BackgroundWorker())
                        {
                            bw.DoWork += CheckSavedState;
                            bw.RunWorkerCompleted += SavingCompleted;
                            bw.RunWorkerAsync(wb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// e.Result holds the last full name the poll read. If it still equals the captured name,
        /// the file was not saved under a new name and nothing is refreshed.
        /// </summary>
        private void SavingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            using (new WelralinSwitchCulture())
            {
                var fullName = (string)e.Result;
                if (_docFullName == fullName)
                {
                    return;
                }
                // The new path is split into file name and folder for the state run. The record's
                // properties are then refreshed, and listeners are told to reload data.
                Globals.RunDocumentState(Path.GetFileName(fullName), Path.GetDirectoryName(fullName));
                UpdateDocumentState();
                InvokeOnWindowActivate(true);
            }
        }

        /// <summary>
        /// Polls every 400 ms until the workbook reports Saved and its FullName differs from the
        /// name captured before Save As, or until the workbook is closed. Exceptions thrown while
        /// Excel is busy are swallowed and the poll simply retries.
        /// </summary>
        private void CheckSavedState(object sender, DoWorkEventArgs e)
        {
            using (new WelralinSwitchCulture())
            {
                Workbook wb = (Workbook)e.Argument;
                // Seeded with the old name, so a poll that never reads the workbook reports no
                // rename to SavingCompleted.
                e.Result = _docFullName;
                bool saved = false;
                while (!saved)
                {
                    // The first check happens only after a 400 ms sleep, giving Excel time to
                    // start the save.
                    Thread.Sleep(400);
                    List<string> open = null;
                    try
                    {
                        // The open workbooks' names are read first.
                        open = _appExcel.Workbooks.Cast<Workbook>().Select(w => w.FullName).ToList();
                        e.Result = wb.FullName;
                        saved = wb.Saved;
                        // The workbook may already report Saved under its old name, but that does
                        // not end the poll; only a new name does.
                        if ((string)e.Result == _docFullName)
                        {
                            saved = false;
                        }
                    }
                    catch { }
                    // A workbook whose last name read is none of them, whether or not it could be
                    // read itself, has been closed, and the poll ends with that name.
                    if (!saved && open != null && !open.Contains((string)e.Result))
                        break;
                }
            }
        }

        /// <summary>
        /// This handler and the three below pass Excel's sheet events through unchanged to the
        /// Events.Instance singleton.
        /// </summary>
        private void AppExcelSheetActivate(object sh)
        {
            Events.Instance.InvokeOnSheetActivate(sh);
        }

        private void AppExcelSheetDeactivate(object sh)
        {
            Events.Instance.InvokeOnSheetDeactivate(sh);
        }

        private void AppExcel_SheetBeforeDoubleClick(object sh, Range target, ref bool cancel)
        {
            // cancel is passed by reference, so a subscriber can suppress Excel's default
            // double-click action.
            Events.Instance.InvokeOnSheetBeforeDoubleClick(sh, target, ref cancel);
        }

        private void AppEvents_SheetChange(object sh, Range target)
        {
            Events.Instance.InvokeOnSheetChange(sh, target);
        }

        public event Events.WindowActivateDelegate OnWindowActivate;

        /// <summary>
        /// Listeners are raised only when Globals.OasActivated is true. reloadData is true after a
        /// Save As rename and false after a plain window activation.
        /// </summary>
        private void InvokeOnWindowActivate(bool reloadData)
        {
            if (OnWindowActivate != null && Globals.OasActivated)
                OnWindowActivate(reloadData);
        }

        public event Events.DocumentCloseDelegate OnDocumentClose;

        /// <summary>
        /// The event carries the record's Guid and is raised before the record is removed from the
        /// global list. Clearing _infoCurrent afterwards makes the next activation build a fresh
        /// record.
        /// </summary>
        private void InvokeOnDocumentClose()
        {
            if (_infoCurrent == null)
            {
                WelralinDebug.Instance.WriteLine("Document info is null.", WELRALINTraceStatus.Error);
                return;
            }
            if (OnDocumentClose != null)
                OnDocumentClose(_infoCurrent.Guid);
            Globals.Instance.DocumentInfoList.Remove(_infoCurrent);
            _infoCurrent = null;
        }

        /// <summary>
        /// Run for every Excel window activation, and directly by InitializeAllDocuments. The steps
        /// are: bookkeeping of the workbook count, cleanup of the stored ID, record refresh, a
        /// pending revision update, and finally the check-in of a record flagged Closed.
        /// </summary>
        private void AppExcelWindowActivate(Workbook wb, Microsoft.Office.Interop.Excel.Window wn)
        {
            if (_appExcel == null)
            {
                WelralinDebug.Instance.WriteLine("Excel application is null.", WELRALINTraceStatus.Error);
                return;
            }

            if (_appExcel.ActiveWorkbook == null)
            {
                WelralinDebug.Instance.WriteLine("Excel active workbook is null.", WELRALINTraceStatus.Error);
                return;
            }

            // ??= keeps the first value, so the startup count is taken only once.
            _workbooksCountOnStartUp = _workbooksCountOnStartUp ?? _appExcel.Workbooks.Count;
            var prvCount = _documentsCount;
            _documentsCount = _appExcel.Workbooks.Count;

            #region Document handle

            // Example: the previous count was 2 and the live count is 1. A workbook has closed, so
            // the record still held from before is closed out. A live count of 3 means a workbook
            // has opened, and an equal count means a switch between workbooks.
            if (_documentsCount < prvCount)
                InvokeOnDocumentClose();
            else if (_documentsCount > prvCount)
            {
                // A workbook that was just opened loses any Welralin_DocID stored in its file, so
                // an ID saved earlier is never taken for one of this session's records.
                object d = _appExcel.ActiveWorkbook;
                _aDoc.DeleteCustomProperty(ref d, "Welralin_DocID");
            }
            else if (_documentsCount == prvCount)
            {
                // On a switch, an ID that matches no record in the global list is stale and is
                // deleted before SetDocumentInfo runs.
                string id = _aDoc.ReadCustomDocumentProperty(_appExcel.ActiveWorkbook, "Welralin_DocID");
                if (!String.IsNullOrEmpty(id) && Globals.Instance.DocumentInfoList.All(info => info.Guid != id))
                {
                    object d = _appExcel.ActiveWorkbook;
                    _aDoc.DeleteCustomProperty(ref d, "Welralin_DocID");
                }
            }

            #endregion

            // Listeners are notified only when SetDocumentInfo reports true.
            if (SetDocumentInfo())
                InvokeOnWindowActivate(false);
            // A revision change flagged on the record is applied once its workbook is active
            // again.
            if (_infoCurrent != null && _infoCurrent.UpdateRevision)
                UpdateDocumentRevision();

            // Closed is set by AppExcelWorkbookBeforeClose when the user chose check-in. This
            // branch retries that check-in on the next activation, after license and logon checks.
            if (_infoCurrent != null && _infoCurrent.Closed)
            {
                WelralinDebug.Instance.WriteLine("AppExcelWindowActivate: Document Closed!", WELRALINTraceStatus.Error);
                var isLicenseValid = Globals.AGlobal.License.ValidateLicense(string.Empty);
                if (isLicenseValid)
                {
                    Globals.AGlobal.License.ActiveProduct = WELRALINProducts.OASIFSClient;
                    var state = Globals.AGlobal.License.CheckLicenseState();
                    // A license that validates but is expired or suspended is treated as invalid,
                    // so neither check-in nor reopen happens.
                    if (state == WELRALINLicenseState.Expired || state == WELRALINLicenseState.Suspended)
                        isLicenseValid = false;
                }

                var dataAccess = new DataAccess();

                if (isLicenseValid && dataAccess.LogOn(false))
                {
                    using (new WelralinSwitchCulture())
                    {
                        var activeWorkbook = _appExcel.ActiveWorkbook;
                        var originalFileName = _infoCurrent.OriginalFileName;
                        var fileExt = Path.GetExtension(originalFileName) ?? String.Empty;
                        // Key built from the record's class, number, sheet and revision properties
                        // plus the original file location. An extension ".xlsx" becomes FileExt
                        // "XLSX".
                        var current = new WelralinDocumentInfo
                        {
                            Class = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                            No = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                            Sheet = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                            Rev = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                            LocalFileName = Path.GetFileName(originalFileName),
                            LocalPath = Path.GetDirectoryName(originalFileName),
                            FileExt = fileExt.Substring(1).ToUpper(),
                            Type = "ORIGINAL"
                        };
                        // Nothing happens unless the database reports the document as checked out
                        // to the current user.
                        if (dataAccess.IsCheckedOutToMe(current))
                        {
                            var useMetadata = false;
                            // When the workbook's name or ID disagrees with the record,
                            // OriginalFileName is set to the record's original file name instead,
                            // and check-in is skipped below.
                            if (MetadataMatch(activeWorkbook))
                                useMetadata = true;
                            else
                                OriginalFileName = _infoCurrent.OriginalFileName;
                            // Save and close come first so the file on disk is complete before
                            // check-in. If either fails, the user is told and the workbook stays
                            // open.
                            try
                            {
                                EnsureSaved(activeWorkbook, true);
                                Close(activeWorkbook);
                            }
                            catch
                            {
                                OfficeDialog.ShowMessage(string.Format("Cannot check in file {0}.\nPlease, reopen and check it in again.", current.LocalFileName),
                                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
                                return;
                            }
                            // A successful check-in clears OriginalFileName. A mismatch or a
                            // failed check-in reopens the original file.
                            if (useMetadata && dataAccess.CheckInExisting(current, string.Empty, true, out _))
                                OriginalFileName = string.Empty;
                            else
                                OpenDocument(originalFileName, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the open-workbook count equals the startup count, this is treated as the last
        /// tracked document closing: the stored count drops to 0 and the close event is raised.
        /// Example: Excel started with 1 workbook and 1 is open now.
        /// </summary>
        private void AppExcelWorkbookDeactivate(Workbook wb)
        {
            _workbooksCountOnStartUp = _workbooksCountOnStartUp ?? 1;
            if (_appExcel.Workbooks.Count == _workbooksCountOnStartUp)
            {
                _documentsCount = 0;
                InvokeOnDocumentClose();
            }
        }

        /// <summary>
        /// Static, and it only asks for a ribbon refresh. Sheet activation is also forwarded
        /// separately through AppExcelSheetActivate.
        /// </summary>
        private static void AppExcel_SheetActivate(object sh)
        {
            Events.Instance.InvokeOnRibbonUpdate();
        }

        private void AppExcelWorkbookBeforeClose(Workbook doc, ref bool cancel)
        {
            {
                // The closing workbook need not be the active one, so its record is looked up by
                // the Welralin_DocID stored in the file.
                var guid = _aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID");
                // The lookup runs only when the held record belongs to another workbook. On a hit,
                // the global document properties are pointed at the found record.
                if (_infoCurrent == null || _infoCurrent.Guid != guid)
                {
                    _infoCurrent = Globals.Instance.DocumentInfoList.FirstOrDefault(info => info.Guid == guid);
                    if (_infoCurrent != null)
                        Globals.AGlobal._docProp = _infoCurrent.PropertiesList;
                }

                // A workbook with no record closes normally, and OriginalFileName is left
                // untouched.
                if (_infoCurrent == null) return;

                // Answering No to the running-query prompt cancels the close. Yes lets the close
                // continue to the check-in logic.
                if (_isAnyGridQueryExecuting && MessageBoxResult.No == OfficeDialog.ShowMessage(Resources.qstGridQueryIsExecuting, null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question, null, false, null))
                {
                    cancel = true;
                    return;
                }
                if (_isAnyQuickReportExecuting && MessageBoxResult.No == OfficeDialog.ShowMessage(Resources.qstQuickReportIsExecuting, null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question, null, false, null))
                {
                    cancel = true;
                    return;
                }

                // The check-in offer is made only for an IFS document that is checked out,
                // writable and not already flagged Closed. Every other case clears
                // OriginalFileName at the end.
                if (_infoCurrent.IsIfsDocument && _infoCurrent.IsCheckedOut && !_infoCurrent.IsReadOnly && !_infoCurrent.Closed)
                {
                    var isLicenseValid = Globals.AGlobal.License.ValidateLicense(string.Empty);
                    if (isLicenseValid)
                    {
                        Globals.AGlobal.License.ActiveProduct = WELRALINProducts.OASIFSClient;
                        var state = Globals.AGlobal.License.CheckLicenseState();
                        if (state == WELRALINLicenseState.Expired || state == WELRALINLicenseState.Suspended)
                            isLicenseValid = false;
                    }
                    var dataAccess = new DataAccess();

                    if (isLicenseValid && dataAccess.LogOn(false))
                    {
                        using (new WelralinSwitchCulture())
                        {
                            var originalFileName = _infoCurrent.OriginalFileName;
                            var fileExt = Path.GetExtension(originalFileName) ?? String.Empty;
                            var current = new WelralinDocumentInfo
                            {
                                Class = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                                No = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                                Sheet = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                                Rev = _infoCurrent.PropertiesList.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                                LocalFileName = Path.GetFileName(_infoCurrent.OriginalFileName),
                                LocalPath = Path.GetDirectoryName(_infoCurrent.OriginalFileName),
                                FileExt = fileExt.Substring(1).ToUpper(),
                                Type = "ORIGINAL"
                            };
                            if (dataAccess.IsCheckedOutToMe(current))
                            {
                                bool trusted;
                                if (current.FileExt == "XLSM")
                                    trusted = WelralinFile.InTrustedLocation("Excel", ((Workbook)doc).Path);
                                else
                                    trusted = false;

                                // If the user declines, no check-in runs and Excel's own close
                                // proceeds.
                                if (MessageBoxResult.Yes == OfficeDialog.ShowMessage(string.Format(Resources.msgCheckInDocumentQuestion, current.LocalFileName, current.No, current.Rev), null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question, null, false, null))
                                {
                                    var useMetadata = false;
                                    if (MetadataMatch((Workbook)doc))
                                        useMetadata = true;
                                    else
                                        OriginalFileName = _infoCurrent.OriginalFileName;
                                    // Excel's close is cancelled because this code saves and
                                    // closes the workbook itself. Closed is set before those
                                    // calls, so later activations can see the record as closed.
                                    cancel = true;
                                    _infoCurrent.Closed = true;
                                    try
                                    {
                                        EnsureSaved((Workbook)doc, true);
                                        Close((Workbook)doc);
                                    }
                                    catch
                                    {
                                        // On a save or close failure, cancel stays true, so the
                                        // workbook remains open and OriginalFileName is cleared.
                                        OriginalFileName = String.Empty;
                                        return;
                                    }
                                    if (useMetadata && dataAccess.CheckInExisting(current, string.Empty, true, out _))
                                        OriginalFileName = String.Empty;
                                    else
                                        OpenDocument(originalFileName, false);
                                }
                            }
                        }
                    }

                    // Runs after every prompt outcome: a record marked Closed leaves its original
                    // file name in OriginalFileName.
                    if (_infoCurrent != null && _infoCurrent.Closed)
                        OriginalFileName = _infoCurrent.OriginalFileName;

                    // Read-only or non-IFS records never keep an OriginalFileName.
                    if (_infoCurrent == null || _infoCurrent.IsReadOnly || !_infoCurrent.IsIfsDocument)
                    {
                        OriginalFileName = String.Empty;
                        return;
                    }
                }
                else
                    OriginalFileName = string.Empty;
            }
        }

        /// <summary>
        /// A null workbook counts as a match. Otherwise the file name (compared case-insensitively
        /// under the current culture) and Welralin_DocID must both equal the current record. A
        /// mismatch is logged as Critical and shown to the user before false is returned.
        /// </summary>
        private bool MetadataMatch(Workbook doc)
        {
            if (doc == null)
                return true;
            if (_infoCurrent != null && String.Equals(FileName(doc, false), Path.GetFileName(_infoCurrent.OriginalFileName), StringComparison.CurrentCultureIgnoreCase) && _aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID") == _infoCurrent.Guid)
                return true;

            // The message lists the workbook's name and ID first, followed by the record's
            // original file and Guid.
            var msg = string.Format(Resources.errorMetadataMismatch, FileName(doc, false), _aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID"), _infoCurrent.OriginalFileName, _infoCurrent.Guid);
            WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Critical);
            OfficeDialog.ShowMessage(msg, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            return false;
        }

        #endregion

        #region Implementation of IApplicationApi
        public void GetSupportedIFSObjects()
        {
            base.GetSupportedIFSObjects();
        }
        /// <summary>
        /// Drops the cached data access object and empties the media-library items held on the
        /// current record.
        /// </summary>
        public void OnLogonCleanup()
        {
            _aData = null;
            if (_infoCurrent != null)
                _infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
        }

        /// <summary>
        /// Builds the record's config once and then serves keys from it. A custom property holds
        /// the ID of a CustomXMLPart. The InnerText of every child of every RibbonConfig element is
        /// joined with a trailing ";" each, so two children "A" and "B" give "A;B;".
        /// </summary>
        public string GetPowerToolsConfigParam(string key)
        {
            if (_infoCurrent == null) return string.Empty;
            if (_infoCurrent.PowerToolsConfig == null)
            {
                var str = new StringBuilder();
                try
                {
                    var guid = GetCustomXmlPartProperty("PowerToolsRibbonConfig");
                    CustomXMLPart part = !string.IsNullOrEmpty(guid) ? _appExcel.ActiveWorkbook.CustomXMLParts.SelectByID(guid) : null;
                    if (part != null)
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(part.XML);
                        foreach (object childNodes in doc.GetElementsByTagName("RibbonConfig"))
                        {
                            foreach (XmlNode parm in (XmlNode)childNodes)
                            {
                                str.AppendFormat("{0};", parm.InnerText);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are only logged. The string gathered so far, possibly empty, is still
                    // stored, so the XML is not read again for this record.
                    WelralinDebug.Instance.WriteLine("Excel GetPowerToolsConfigParam exception: " + e.Message, WELRALINTraceStatus.Critical);
                }

                _infoCurrent.SetPowerToolsConfig(str.ToString());
            }

            // An unknown key returns an empty string rather than throwing.
            return !_infoCurrent.PowerToolsConfig.ContainsKey(key) ? string.Empty : _infoCurrent.PowerToolsConfig[key];
        }

        /// <summary>
        /// Writes the raw state value into the workbook name DOC_OBJSTATE and its decoded
        /// description into DOC_STATUS. Each loop updates only the first matching name, and a
        /// missing name is skipped silently.
        /// </summary>
        public void SetStateProperty(string val)
        {
            dynamic doc = CurrentDocument();

            Names names = doc.Names;
            foreach (Name name in names)
            {
                if (name.Name == @"DOC_OBJSTATE")
                {
                    name.Value = val;
                    break;
                }
            }

            var dataAccess = new DataAccess();
            var sDesc = dataAccess.DecodeDocumentState(val);
            foreach (Name name in names)
            {
                if (name.Name == @"DOC_STATUS")
                {
                    name.Value = sDesc;
                    break;
                }
            }
        }

        public void UpdateDocumentApproval() => InfoLookup.UpdateDocumentApproval(CurrentDocument(), GetDocumentApproval);

        /// <summary>
        /// For each workbook name starting with DOCAPR_ (any case), the name's value becomes a
        /// single space and the matching record property is reset to the empty value for its type.
        /// Types not listed keep their value. A failure on one name is logged and the loop moves
        /// on.
        /// </summary>
        private void ClearApprovalProperties()
        {
            dynamic doc = CurrentDocument();
            WelralinDocPropertyCol prop = _infoCurrent.PropertiesList.PropertyCollection;

            foreach (Name name in doc.Names)
            {
                if (name.Name.StartsWith("DOCAPR_", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        name.Value = " ";

                        WelralinDocProperty docprop = prop.Item(name.Name);

                        if (docprop != null)
                        {
                            switch (docprop.Type.ToString())
                            {
                                case "String":
                                    docprop.Value = string.Empty;
                                    break;
                                case "Boolean":
                                    docprop.Value = false;
                                    break;
                                case "Number":
                                    docprop.Value = 0;
                                    break;
                                case "Float":
                                    docprop.Value = 0.0;
                                    break;
                                case "Date":
                                    docprop.Value = DateTime.MinValue;
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var msg = string.Format("Error clearing property: {0}", e.Message);
                        WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Critical);
                    }
                }
            }
        }

        public void UpdateRibbon()
        {
        }

        /// <summary>
        /// Looks for the command bar named Ribbon and treats a height under 100 as minimized. If
        /// there is no such bar, the result is false.
        /// </summary>
        public bool RibbonMinimized()
        {
            foreach (CommandBar cmdBar in _appExcel.CommandBars)
            {
                if (cmdBar.Name == @"Ribbon")
                {
                    return cmdBar.Height < 100;
                }
            }
            return false;
        }

        public void ResetStatusBar()
        {
            // Setting StatusBar to false hands the status bar text back to Excel.
            if (_appExcel != null)
                _appExcel.StatusBar = false;
        }

        public object Application()
        {
            return _appExcel;
        }

        public int OfficeVersion()
        {
            return _officeVersion;
        }

        public ADDOMSOType ApplicationType
        {
            get { return ADDOMSOType.Excel; }
        }

        public string FileExtension
        {
            get { return "XLSX"; }
        }

        /// <summary>
        /// Returns the count stored at the last activation, not a live count.
        /// </summary>
        public int DocumentsCount()
        {
            return _documentsCount;
        }

        /// <summary>
        /// If no record is held, SetDocumentInfo is tried once. An empty string means there is
        /// still no record.
        /// </summary>
        public string DocumentId()
        {
            if (_infoCurrent == null)
                SetDocumentInfo();
            if (_infoCurrent == null)
                return string.Empty;
            return _infoCurrent.Guid;
        }

        /// <summary>
        /// Returns one ID per open workbook, in the order of the Workbooks collection. The thread
        /// culture is switched to en-US for the reads and then set back.
        /// </summary>
        public List<string> DocumentsIdList()
        {
            var result = new List<string>();
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            foreach (Workbook doc in _appExcel.Workbooks)
                result.Add(_aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID"));
            Thread.CurrentThread.CurrentCulture = oldCulture;
            return result;
        }

        /// <summary>
        /// Returns null when there is no application, no active workbook, or reading the active
        /// workbook throws. Each case is logged.
        /// </summary>
        public object CurrentDocument()
        {
            if (_appExcel == null)
            {
                WelralinDebug.Instance.WriteLine("Excel application is null.", WELRALINTraceStatus.Critical);
                return null;
            }

            try
            {
                if (_appExcel.ActiveWorkbook == null)
                {
                    WelralinDebug.Instance.WriteLine("Excel active workbook is null.", WELRALINTraceStatus.Error);
                    return null;
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Critical);
                return null;
            }
            return _appExcel.ActiveWorkbook;
        }

        /// <summary>
        /// Builds the record through SetDocumentInfo when none is held. The result can still be
        /// null.
        /// </summary>
        public DocumentInfo CurrentDocumentInfo()
        {
            if (_infoCurrent == null)
                SetDocumentInfo();
            return _infoCurrent;
        }

        public void UpdateDocumentState()
        {
            if (_infoCurrent != null)
                _infoCurrent.SetProperties();
        }

        /// <summary>
        /// Runs only when the record is flagged for a revision update and carries a revision. It
        /// compares that revision with the workbook's DOC_REVISION property, so record "B" against
        /// workbook "A" counts as a change.
        /// </summary>
        public void UpdateDocumentRevision()
        {
            if (_infoCurrent == null || !_infoCurrent.UpdateRevision)
                return;

            Workbook activeDocument = _appExcel.ActiveWorkbook;
            object doc = activeDocument;
            if (string.IsNullOrEmpty(_infoCurrent.DocRevision) == false)
            {
                var actualIssue = _aDoc.GetCustomProperty(activeDocument, "DOC_REVISION");

                if (string.IsNullOrEmpty(_infoCurrent.DocRevision) == false && string.IsNullOrEmpty(actualIssue) == false &&
                    actualIssue != _infoCurrent.DocRevision)
                {
                    // Read-only workbooks are never changed. The user is warned only if some
                    // formula is exactly "=DOC_REVISION", and the flag is cleared so the warning
                    // appears once.
                    if (_infoCurrent.IsReadOnly)
                    {
                        try
                        {
                            var isReferenceOnRevision = false;
                            foreach (Worksheet sheet in activeDocument.Worksheets)
                            {
                                // SpecialCells throws when a sheet has no formula cells. The catch
                                // then logs the warning, and any sheets after that one are not
                                // scanned.
                                foreach (Range f in sheet.Cells.SpecialCells(XlCellType.xlCellTypeFormulas, Type.Missing))
                                    isReferenceOnRevision |= f.FormulaLocal.ToString().Equals("=DOC_REVISION");
                            }
                            if (isReferenceOnRevision)
                                OfficeDialog.ShowMessage(string.Format(Resources.warningNewRevision, actualIssue, _infoCurrent.DocRevision), null, MessageBoxButton.OK, null, null, MessageBoxIcon.Warning, null, false, null);
                        }
                        catch
                        {
                            WelralinDebug.Instance.WriteLine(string.Format(Resources.warningNewRevision, actualIssue, _infoCurrent.DocRevision), WELRALINTraceStatus.Info);
                        }

                        _infoCurrent.UpdateRevision = false;
                        return;
                    }

                    WelralinDocProperty issueProp = _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_REVISION");
                    if (issueProp != null) issueProp.Value = _infoCurrent.DocRevision;
                    // Without a live database connection, only the in-memory property is updated.
                    // UpdateRevision stays true, so the next activation tries again.
                    if (Globals.AGlobal._gDbAccess != null && Globals.AGlobal._gDbAccess.Connected())
                    {
                        _aDoc.SetCustomProperty(ref doc, "DOC_REVISION", _infoCurrent.DocRevision, WELRALINDocPropType.Text);
                        _infoCurrent.UpdateRevision = false;

                        var dAccess = new DataAccess();
                        DataTable dT = dAccess.UpdateRevisionProperties(_infoCurrent);

                        if (dT != null)
                        {
                            // Only the first returned row is used: column 0 is the state and
                            // column 1 the reason for issue. A description is read only when a
                            // third column exists. Empty values leave the existing properties as
                            // they are.
                            if (dT.Rows.Count > 0)
                            {
                                // State
                                var stateVal = dT.Rows[0].ItemArray[0].ToString();
                                SetStateProperty(stateVal);

                                // ISSUE REASON
                                var reasonVal = dT.Rows[0].ItemArray[1].ToString();
                                if (!string.IsNullOrEmpty(reasonVal))
                                {
                                    _aDoc.SetCustomProperty(ref doc, "DOC_ISSUE_REASON_FOR_ISSUE", reasonVal, WELRALINDocPropType.Text);
                                    WelralinDocProperty reasonProp = _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_ISSUE_REASON_FOR_ISSUE");
                                    if (reasonProp != null) reasonProp.Value = reasonVal;
                                }

                                if (dT.Columns.Count > 2)
                                {
                                    var reasonDescrVal = dT.Rows[0].ItemArray[2].ToString();
                                    if (!string.IsNullOrEmpty(reasonDescrVal))
                                    {
                                        _aDoc.SetCustomProperty(ref doc, "DOC_ISSUE_REASON_FOR_ISSUE_DESCR", reasonDescrVal, WELRALINDocPropType.Text);
                                        WelralinDocProperty reasonDescrProp = _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_ISSUE_REASON_FOR_ISSUE_DESCR");
                                        if (reasonDescrProp != null) reasonDescrProp.Value = reasonDescrVal;
                                    }
                                }

                                // Once the new revision's values are written, ClearSignature runs.
                                ClearSignature();
                            }
                        }
                    }
                    // Approval values are cleared whenever a writable workbook's revision differs,
                    // even when the database was not reached.
                    ClearApprovalProperties();
                }
            }
        }

        /// <summary>
        /// A null document falls back to the active workbook. fullname true returns the path with
        /// the file name, and false returns the file name alone.
        /// </summary>
        public string FileName(object active, bool fullname)
        {
            using (new WelralinSwitchCulture())
            {
                var idoc = (Workbook)(active ?? _appExcel.ActiveWorkbook);
                return fullname ? idoc.FullName : idoc.Name;
            }
        }
        #endregion
    }
}
