/*
 * Wraps a Word Interop application for the add-in and keeps the add-in's view of the active
 * document in _infoCurrent, a DocumentInfo that CurrentDocumentInfo fills on demand through
 * AppWordDocumentChange and that InvokeOnDocumentClose clears. Word events such as double-clicking
 * an embedded Excel object, Save As and selection changes are handled here, and some are passed on
 * to the shared Events singleton. Writes to the document go through _aDoc and the document's
 * CustomDocumentProperties, and UpdateDocFieldCodes then refreshes the fields that show them. A
 * Save As on an IFS or SPP document starts a BackgroundWorker that polls Word until the save ends,
 * after which SavingCompleted refreshes the state if the file name changed. UpdateDocumentRevision
 * chains a revision comparison, a database update, SetStateProperty, ClearApprovalProperties and a
 * field-code refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Office;
using Welralin.Fnd.WPF.Shared;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix.Ribbons;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using Window = System.Windows.Window;

namespace JaltaRix.ApplicationAPI
{
    public partial class WordApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// May be null when the constructor receives null; many methods below check for this and
        /// return an empty result with a debug trace.
        /// </summary>
        private readonly Microsoft.Office.Interop.Word.Application _appWord;
        /// <summary>
        /// Holds the info for the document treated as current. CurrentDocumentInfo rebuilds it when
        /// it is null, and InvokeOnDocumentClose sets it back to null.
        /// </summary>
        private DocumentInfo _infoCurrent;
        private int _documentsCount;
        /// <summary>
        /// Stays 0 when the constructor receives a null application; otherwise it holds the major
        /// part of Word's version string.
        /// </summary>
        private int _officeVersion;
        private Notification _notification; 
        private readonly List<Document> _openedDocuments = new List<Document>();
        private SubNotification _subNotification;

        public string OriginalFileName { get; set; }
        public bool SaveOperation { get; set; }

        public List<DocClass> DocClasses { get; set; }
        public List<DocFormat> DocFormats { get; set; }
        private string _infoText = string.Empty;
        private string _displayErrorMessage = string.Empty;

        private readonly WelralinDocument _aDoc;
        public bool IsRetrievingDocumentContentForDocumentBlocks { get; set; } = false;
        private Welralin.Fnd.DataAccess.WelralinDataAccess _aData;
        private Welralin.Fnd.Base.WelralinDocumentInfo _templateInfo;
        public Welralin.Fnd.Base.WelralinDocumentInfo _templateInfoList;
        private string _docID = string.Empty;

        Dictionary<string, DataTable> docClassAndUdaCache = new Dictionary<string, DataTable>();

        private int _rowCount;
        private const string _errorFraction = "is not allowed to access the database object";
        private bool _silent;
        private static CultureInfo mainThreadCulture;
        public const string DocTitleName = "DOC_TITLE";
        public const string DocTitleInfoName = "DOC_TITLE_INFO";
        public const string DocLetterDate = "DOC_LETTER_DATE";
        private readonly UnSupportedObjectsService unSupportedObjectsService;
        private bool _isAnyGridQueryExecuting;
        public bool AddFieldOrClear;

        private string _docFullName;
        private string _analysisNo;
        public bool EnableEvents = true;
        public WordApi(Microsoft.Office.Interop.Word.Application application)
        {
            _appWord = application;
            _notification = Globals.GetInfoNotification;
            // Helper bound to the same Word application and used here to read, set and delete
            // document custom properties and to refresh field codes.
            _aDoc = new WelralinDocument(_appWord);
            if (application != null)
                _officeVersion = Convert.ToInt32(application.Version.Substring(0, application.Version.IndexOf(".", StringComparison.Ordinal)));
            
            // The service receives this instance and the shared notification that was read from
            // Globals just above.
            unSupportedObjectsService = new UnSupportedObjectsService(this, _notification);
            SaveOperation = false;
        }

        public void InitializeAllDocuments()
        {
            var activeDocument = _appWord.ActiveDocument;
            // The active document is skipped here and handled last by AppWordDocumentChange. Every
            // other open document has its Welralin_DocID property removed before SetDocumentInfo
            // runs on it.
            foreach (Document doc in _appWord.Documents.Cast<Document>().Where(d => d != activeDocument))
            {
                // DeleteCustomProperty takes the document by ref as object, so the document is
                // first boxed into a local.
                object docObject = doc;
                _aDoc.DeleteCustomProperty(ref docObject, "Welralin_DocID");
                SetDocumentInfo(doc);
            }
            // Runs last, so the active document is handled only after every other document has
            // been processed.
            AppWordDocumentChange();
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
        /// Shared by all instances. A null value means Excel has not been checked yet, and true
        /// causes a new check on each double-click. Once a check finds no running Excel the value
        /// stays false, and later double-clicks skip both the lookup and the activation below.
        /// </summary>
        private static bool? _excelEmbeddedRunning;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowW( [In] [MarshalAs(UnmanagedType.LPWStr)] string lpClassName, [In] [MarshalAs(UnmanagedType.LPWStr)] string lpWindowName
        );

        /// <summary>
        /// Handles Word's before-double-click event. When the selection's first inline shape is an
        /// embedded Excel sheet or application, it checks for a running Excel instance and warns if
        /// that instance is not in embedded mode. It then activates the object itself. Finally it
        /// cancels the double-click when the current info has DragDropFlag set and forwards the
        /// event to Events.
        /// </summary>
        private void AppWordWindowBeforeDoubleClick(Selection sel, ref bool cancel)
        {
            if (sel.InlineShapes != null && sel.InlineShapes.Count > 0)
            {
                // Word collections are 1-based, so index 1 is the first inline shape in the
                // selection.
                var shape = sel.InlineShapes[1];
                if (shape.OLEFormat != null && shape.OLEFormat.ProgID != null)
                {
                    // Check embedded server running
                    var programId = shape.OLEFormat.ProgID.ToLower();
                    if (programId.StartsWith("excel.sheet") || programId.StartsWith("excel.application"))
                    {
                        Microsoft.Office.Interop.Excel.Application excelApp = null;
                        if (_excelEmbeddedRunning ?? true)
                        {
                            try
                            {
                                // GetActiveObject throws a COMException when no Excel instance is
                                // registered as running. The catch leaves excelApp null, and the
                                // finally block records the outcome in either case.
                                excelApp = System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application")
                                    as Microsoft.Office.Interop.Excel.Application;
                            }
                            catch (COMException)
                            {
                            }
                            finally
                            {
                                _excelEmbeddedRunning = excelApp != null;
                            }
                        }

                        if (_excelEmbeddedRunning?? false)
                        {
                            // The warning is shown only when Excel runs outside embedded mode. A
                            // closed notification is shown for 3000 ms before its heading and
                            // texts are set.
                            if (!Globals.Instance.IsRunningInEmbeddedMode(excelApp))
                            {
                                OfficeDialog.ShowMessage(JaltaRix.Properties.Resources.closeExcel_Message, null,
                                    MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning,
                                    null, false, null);
                                if (_notification.IsClosed)
                                    _notification.Show(3000);
                                _notification.Heading = JaltaRix.Properties.Resources.msgOfficeAutomationSuite_Text;
                                _notification.Subheading = JaltaRix.Properties.Resources.closeExcel_Title;
                                _notification.Message = JaltaRix.Properties.Resources.closeExcel_Details;
                            }

                            // Activation follows whether or not the warning was shown, but only
                            // when a running Excel instance was found.
                            shape.OLEFormat.Activate();
                        }
                    }
                }
            }

            // CurrentDocumentInfo can trigger AppWordDocumentChange when no info is cached. A null
            // result leaves cancel unchanged.
            if(CurrentDocumentInfo()?.DragDropFlag == true)
                cancel = true;
            Events.Instance.InvokeOnWindowBeforeDoubleClick(sel, ref cancel);
        }

        /// <summary>
        /// Acts only when Word is about to show the Save As dialog for an IFS or SPP document, and
        /// it never cancels the save. The full name before the save is stored so that
        /// SavingCompleted can detect a rename.
        /// </summary>
        private void AppWordDocumentBeforeSave(Document doc, ref bool saveAsUi, ref bool cancel)
        {
            if (_infoCurrent == null)
                return;

            if (saveAsUi)
            {
                if (_infoCurrent.IsIfsDocument || _infoCurrent.IsSppDocument)
                {
                    _docFullName = doc.FullName;
                    using (var bw = new BackgroundWorker())
                    {
                        bw.DoWork += CheckSavedState;
                        bw.RunWorkerCompleted += SavingCompleted;
                        // RunWorkerAsync returns at once, so Word goes on to show the Save As
                        // dialog while the worker polls on its own thread.
                        bw.RunWorkerAsync(doc);
                    }
                }
            }
        }

        private void SavingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is the last full name the worker could read, which is the new path after
            // a Save As or the unchanged name if the user cancelled.
            string newFullName = (string)e.Result;

            // A changed path, for example from "C:\A\x.docx" to "C:\B\y.docx", passes "y.docx" and
            // "C:\B" to RunDocumentState, then refreshes the info properties and raises window
            // activation with a data reload.
            if (_docFullName != newFullName)
            {
                Globals.RunDocumentState(Path.GetFileName(newFullName), Path.GetDirectoryName(newFullName), false, null);
                UpdateDocumentState();
                InvokeOnWindowActivate(true);
            }
        }

        /// <summary>
        /// This runs on a worker thread and polls every 400 ms until Word reports the document as
        /// saved or the document is closed. COM calls that fail while Word is busy are swallowed
        /// and retried on the next poll.
        /// </summary>
        private static void CheckSavedState(object sender, DoWorkEventArgs e)
        {
            var doc = (Document)e.Argument;
            var saved = false;
            while (!saved)
            {
                // The sleep comes before the first check, so the first read happens 400 ms after
                // the save starts.
                Thread.Sleep(400);
                try
                {
                    // The open documents' names are read first: a document whose name is then none
                    // of them has been closed, and the poll ends with its last name.
                    var open = doc.Application.Documents.Cast<Document>().Select(d => d.FullName).ToList();
                    // The result is overwritten on every successful poll, so it always holds the
                    // most recent name Word reported.
                    e.Result = doc.FullName;
                    saved = doc.Saved || !open.Contains((string)e.Result);
                }
                catch (Exception ex)
                {
                    // As in CheckSppState_DoWork, this HRESULT means the document has been deleted
                    // (closed), which also ends the poll.
                    saved = ex.ToString().Contains("0x800A16C1");
                }
            }
        }

        /// <summary>
        /// This handler and the two after it hold no state and only pass Word's content-control
        /// events on to the Events singleton.
        /// </summary>
        private static void Document_ContentControlOnEnter(ContentControl contentControl)
        {
            Events.Instance.InvokeOnContentControlEnter(contentControl);
        }

        private static void Document_ContentControlOnExit(ContentControl contentControl, ref bool cancel)
        {
            Events.Instance.InvokeOnContentControlExit(contentControl, ref cancel);
        }

        private static void Document_ContentControlBeforeDelete(ContentControl oldContentControl, bool inUndoRedo)
        {
            Events.Instance.InvokeOnContentControlBeforeDelete(oldContentControl, inUndoRedo);
        }

        public event Events.WindowActivateDelegate OnWindowActivate;

        /// <summary>
        /// The event fires only when it has a subscriber and Globals.OasActivated is true;
        /// otherwise the call has no effect.
        /// </summary>
        private void InvokeOnWindowActivate(bool reloadData)
        {
            if (OnWindowActivate != null)
            {
                if(Globals.OasActivated == true)
                    OnWindowActivate.Invoke(reloadData);
            }
        }

        public event Events.DocumentCloseDelegate OnDocumentClose;

        /// <summary>
        /// The order matters here: subscribers receive the Guid while the info still exists, and
        /// only afterwards is the info removed from the global list and cleared. The next call to
        /// CurrentDocumentInfo then rebuilds it.
        /// </summary>
        private void InvokeOnDocumentClose()
        {
            if (_infoCurrent == null)
            {
                WelralinDebug.Instance.WriteLine("Document info is null.", WELRALINTraceStatus.Warning);
                return;
            }

            if (OnDocumentClose != null)
                OnDocumentClose.Invoke(_infoCurrent.Guid);
            Globals.Instance.DocumentInfoList.Remove(_infoCurrent);
            _infoCurrent = null;
        }

        private void AppWordWindowSelectionChange(Selection sel)
        {
            try
            {
                // SingleOrDefault throws when more than one control has this title, and the catch
                // below then swallows it, so duplicates raise no SMS update. A missing active
                // document ends in the same catch.
                var cc = _appWord.ActiveDocument.ContentControls.Cast<ContentControl>()
                        .SingleOrDefault(con => string.Compare(con.Title, "SMS melding", StringComparison.OrdinalIgnoreCase) == 0);
                if (cc != null)
                    Events.Instance.InvokeOnSmsUpdate(cc);
            }
            catch
            {
                // ignored
            }
        }

        // If we are in Preview Results mode in Mail Merge tab when we open word we will get an error. Switch it off.
        private static void TurnOffPreviewResultsModeInMailMergeTab(Document doc)
        {
            try
            {
                // Word's COM booleans use -1 for True, so this value switches the merge view to
                // field codes.
                doc.MailMerge.ViewMailMergeFieldCodes = -1;
            }
            catch 
            {
                //ignore
            }
        }

        /// <summary>
        /// A null document counts as a match. Otherwise both the file name (current-culture,
        /// case-insensitive) and Welralin_DocID must equal the stored values. With no current info
        /// the result is false and no message is shown.
        /// </summary>
        private bool MetadataMatch(Document doc)
        {
            if (doc == null)
                return true;
            // Example: with a stored OriginalFileName of "C:\Docs\Plan.docx", a document named
            // "plan.docx" whose Welralin_DocID equals the stored Guid matches. A different name or
            // ID falls through to the logged and displayed mismatch message, which includes both
            // name and ID pairs.
            if (_infoCurrent != null && 
                (String.Equals(FileName(doc,false),
                Path.GetFileName(_infoCurrent.OriginalFileName), StringComparison.CurrentCultureIgnoreCase) && 
                _aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID") == _infoCurrent.Guid))
                return true;
            if (_infoCurrent != null)
            {
                var msg = string.Format(JaltaRix.Properties.Resources.errorMetadataMismatch, FileName(doc, false), _aDoc.ReadCustomDocumentProperty(doc, "Welralin_DocID"), _infoCurrent.OriginalFileName, _infoCurrent.Guid);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(msg, null, MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning, null, false, null);
              
            }
            return false;
        }

        /// <summary>
        /// Drops the cached data-access reference and clears the current document's media library
        /// items; the rest of _infoCurrent is kept.
        /// </summary>
        public void OnLogonCleanup()
        {
            _aData = null;
            if (_infoCurrent != null)
                _infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
        }

        /// <summary>
        /// Updates or inserts a property in the global collection, matching on both Name and Type.
        /// The first match takes the new Value and Updated flag. A property with the same name but
        /// a different type is appended as a separate entry.
        /// </summary>
        private static void UpdateWelralinProperty(WelralinDocProperty prop)
        {
            foreach (WelralinDocProperty p in Globals.AGlobal._docProp.PropertyCollection)
            {
                if (p.Name == prop.Name && p.Type == prop.Type)
                {
                    p.Value = prop.Value;
                    p.Updated = prop.Updated;
                    return;
                }
            }
            Globals.AGlobal._docProp.PropertyCollection.Add(prop);
        }

        public bool IsInEditMode()
        {
            return false;
        }

        public void ActivateDocument(object document)
        {
            var doc = (Document)document;
            doc.Activate();
        }

        /// <summary>
        /// Writes val to DOC_OBJSTATE and its decoded form to DOC_STATUS, then refreshes field
        /// codes so that DOCPROPERTY fields show the new values. Either property is left unset when
        /// it does not already exist, because these loops never add properties.
        /// </summary>
        public void SetStateProperty(string val)
        {
            var doc = CurrentDocument();
            var documentProperties = (DocumentProperties)((Document)doc).CustomDocumentProperties;

            foreach (DocumentProperty stateProp in documentProperties)
            {
                if (stateProp.Name == "DOC_OBJSTATE")
                {
                    stateProp.Value = val;
                    break;
                }
            }

            var dataAccess = new DataAccess();
            // The state is decoded even when the document has no DOC_OBJSTATE property.
            var docStatus = dataAccess.DecodeDocumentState(val);

            foreach (DocumentProperty prop in documentProperties)
            {
                if (prop.Name == "DOC_STATUS")
                {
                    prop.Value = docStatus;
                    break;
                }
            }
            _aDoc.UpdateDocFieldCodes(doc);
        }

        public void UpdateDocumentApproval()
        {
            object doc = CurrentDocument();
            // InfoLookup receives the GetDocumentApproval method group and the active document,
            // and the field codes are refreshed afterwards so the approval values appear in the
            // document.
            InfoLookup.UpdateDocumentApproval(doc, GetDocumentApproval);
            _aDoc.UpdateDocFieldCodes(doc);
        }

        /// <summary>
        /// Resets every DOCAPR_ property in the current info, matched without regard to case, to an
        /// empty value for its type and writes it back to the document. For example, a Date becomes
        /// DateTime.MinValue and a Number becomes 0. Booleans keep their value but are still
        /// written back. A failure on one property is logged, and the loop moves on to the next.
        /// </summary>
        private void ClearApprovalProperties()
        {
            var doc = CurrentDocument();
            if (_infoCurrent == null)
            {
                return;
            }

            var docPropCollection = _infoCurrent.PropertiesList.PropertyCollection;
            // Walks the indexes from Count-1 down to 0, which shows the collection is 0-based.
            for (int i = docPropCollection.Count - 1; i >= 0; i--)
            {
                var prop = docPropCollection.Item(i);
                if (prop.Name.StartsWith("DOCAPR_", StringComparison.InvariantCultureIgnoreCase))
                {
                    string propType = prop.Type.ToString();
                    try
                    {
                        switch (propType)
                        {
                            case "String":
                                prop.Value = string.Empty;
                                break;
                            case "Boolean":
                                WelralinDebug.Instance.WriteLine("Ignoring booleans for now, needs implementing", WELRALINTraceStatus.Warning);
                                break;
                            case "Number":
                                prop.Value = 0;
                                break;
                            case "Float":
                                prop.Value = 0.0;
                                break;
                            case "Date":
                                prop.Value = DateTime.MinValue;
                                break;
                        }
                        _aDoc.SetCustomProperty(ref doc, prop.Name, prop.Value);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(string.Format(@"{0}. Name: {1}. Type: {2}. Value: {3}.", ex, prop.Name, prop.Type, prop.Value));
                    }
                }
            }
        }

        public void UpdateRibbon()
        {
            try
            {
                WelralinDebug.Instance.WriteLine("UpdateRibbon", WELRALINTraceStatus.Information);
                if (_appWord == null)
                {
                    WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Error);
                    return;
                }

                if (_appWord.ActiveDocument == null)
                {
                    WelralinDebug.Instance.WriteLine("Word active document is null.", WELRALINTraceStatus.Error);
                    return;
                }

                if (_appWord.ActiveDocument.ActiveWindow == null)
                {
                    WelralinDebug.Instance.WriteLine("Word active window is null.", WELRALINTraceStatus.Error);
                    return;
                }

                // Parses the full version string, for example "16.0" to Major 16, which selects
                // the CommandBars branch. Versions below 15 toggle the ribbon twice instead.
                var wordVersion = new Version(_appWord.Application.Version);
                var doc = _appWord.ActiveDocument;
                if(wordVersion.Major < 15)
                { 
                    // The paired calls leave the ribbon in its original state and only force Word
                    // to redraw it.
                    doc.ActiveWindow.ToggleRibbon();
                    doc.ActiveWindow.ToggleRibbon();
                }
                else
                {
                    ((Microsoft.Office.Core.CommandBars)doc.CommandBars)["Ribbon"].Visible = false;
                    ((Microsoft.Office.Core.CommandBars)doc.CommandBars)["Ribbon"].Visible = true;
                }
            }
            catch (Exception e)
            {
                // Any COM failure in the redraw is logged and not rethrown to the caller.
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// A "Ribbon" command bar shorter than 100 counts as minimized. Without a bar of that name
        /// the result is false.
        /// </summary>
        public bool RibbonMinimized()
        {
            foreach (CommandBar cmdBar in _appWord.CommandBars)
            {
                if (cmdBar.Name == "Ribbon")
                    return (cmdBar.Height < 100);
            }
            return false;
        }

        public void ResetStatusBar()
        {
            if (_appWord != null)
                _appWord.StatusBar = string.Empty;
        }

        #region IA2ApplicationApi Members

        public object Application()
        {
            return _appWord;
        }

        /// <summary>
        /// Returns the major version parsed in the constructor, or 0 if no application was given.
        /// </summary>
        public int OfficeVersion()
        {
            return _officeVersion;
        }

        public ADDOMSOType ApplicationType 
        {
            get { return ADDOMSOType.MSWord; }
        }

        public string FileExtension
        {
            get { return "DOCX"; }
        }

        /// <summary>
        /// Returns 0, with a trace, when Word or its Documents collection is null.
        /// </summary>
        public int DocumentsCount()
        {
            if (_appWord == null)
            {
                WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Error);
                return 0;
            }

            if (_appWord.Documents == null)
            {
                WelralinDebug.Instance.WriteLine("Word documents is null.", WELRALINTraceStatus.Error);
                return 0;
            }

            return _appWord.Documents.Count;
        }

        /// <summary>
        /// Unlike CurrentDocumentInfo, this method does not try to rebuild missing info; it returns
        /// an empty string instead.
        /// </summary>
        public string DocumentId()
        {
            if (_infoCurrent == null)
            {
                WelralinDebug.Instance.WriteLine("DocumentInfo is null.", WELRALINTraceStatus.Error);
                return string.Empty;
            }    

            return _infoCurrent.Guid;
        }

        /// <summary>
        /// Adds one entry per open document in Word's order, including documents that have no
        /// Welralin_DocID, whose entry is whatever GetCustomProperty returns.
        /// </summary>
        public List<string> DocumentsIdList()
        {
            List<string> list = new List<string>();
            foreach (Document doc in _appWord.Documents)
            {
                list.Add(_aDoc.GetCustomProperty(doc, "Welralin_DocID"));
            }
            return list;
        }
        
        public object CurrentDocument()
        {
            if (_appWord == null)
            {
                WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Error);
                return null;
            }

            // Reading ActiveDocument throws when Word has no open document, so the exception is
            // logged and null is returned rather than propagated.
            try
            {
                if (_appWord.ActiveDocument == null)
                {
                    WelralinDebug.Instance.WriteLine("Word active document is null.", WELRALINTraceStatus.Error);
                    return null;
                }
            }
            catch(Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                return null;
            }


            return _appWord.ActiveDocument;
        }

        /// <summary>
        /// Lazily builds the info through AppWordDocumentChange; the result can still be null if
        /// that call sets nothing.
        /// </summary>
        public DocumentInfo CurrentDocumentInfo() 
        {
            if (_infoCurrent == null)
                AppWordDocumentChange();
            return _infoCurrent;
        }

        /// <summary>
        /// Has no effect when there is no current info.
        /// </summary>
        public void UpdateDocumentState()
        {
            if (_infoCurrent != null)
                _infoCurrent.SetProperties();
        }

        /// <summary>
        /// Runs only while the info's UpdateRevision flag is set, and only when the file's
        /// DOC_REVISION and the info's DocRevision are both non-empty and different. An empty file
        /// revision changes nothing. When the database is not connected, the flag stays set, so a
        /// later call tries again.
        /// </summary>
        public void UpdateDocumentRevision()
        {
            if (_infoCurrent == null || !_infoCurrent.UpdateRevision)
            {
                return;
            }

            var doc = _appWord.ActiveDocument;
            var wordRevision = _infoCurrent.DocRevision;
            var properties = doc.CustomDocumentProperties as DocumentProperties;
            var prop = properties?.Cast<DocumentProperty>().FirstOrDefault(p => p.Name == "DOC_REVISION");
            if (prop != null && !string.IsNullOrEmpty(wordRevision))
            {
                var fileRevision = prop.Value.ToString();

                if (!string.IsNullOrEmpty(fileRevision) && fileRevision != wordRevision)
                {
                    // The existing file is another revision than we opened the dialog with.  Abort to avaid corruption...
                    if (_infoCurrent.IsReadOnly)
                    {
                        try
                        {
                            // Looks first for a DOCPROPERTY DOC_REVISION field in the main body,
                            // then in each section's primary and first-page headers and footers,
                            // and stops at the first hit.
                            var found = doc.Fields.Cast<Field>()
                                .Select(field => field.Code.Text)
                                .Any(fieldText => fieldText.Contains(@"DOCPROPERTY DOC_REVISION") == true);

                            // Check header and footer for revision
                            if (found == false)
                            {
                                foreach (Section section in doc.Sections)
                                { 
                                    var headerFields = section.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Fields;
                                    if (headerFields.Cast<Field>()
                                        .Select(field => field.Code.Text)
                                        .Any(fieldText => fieldText.Contains(@"DOCPROPERTY DOC_REVISION") == true))
                                    {
                                        found = true;
                                        break;
                                    }

                                    headerFields = section.Headers[WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.Fields;
                                    if (headerFields.Cast<Field>()
                                        .Select(field => field.Code.Text)
                                        .Any(fieldText => fieldText.Contains(@"DOCPROPERTY DOC_REVISION") == true))
                                    {
                                        found = true;
                                        break;
                                    }

                                    var footerFields = section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Fields;
                                    if (footerFields.Cast<Field>()
                                        .Select(field => field.Code.Text)
                                        .Any(fieldText => fieldText.Contains(@"DOCPROPERTY DOC_REVISION") == true))
                                    {
                                        found = true;
                                        break;
                                    }

                                    footerFields = section.Footers[WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.Fields;
                                    if (footerFields.Cast<Field>()
                                        .Select(field => field.Code.Text)
                                        .Any(fieldText => fieldText.Contains(@"DOCPROPERTY DOC_REVISION") == true))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (found)
                            {
                                OfficeDialog.ShowMessage(string.Format(JaltaRix.Properties.Resources.warningNewRevision,
                                    fileRevision, wordRevision), null, MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information, null, false, null);
                            }
                        }
                        catch
                        {
                            // When the field search throws, the same text goes to the debug log
                            // instead of the dialog, and the read-only path still clears the flag
                            // and returns.
                            WelralinDebug.Instance.WriteLine(string.Format(JaltaRix.Properties.Resources.warningNewRevision,
                                fileRevision, wordRevision), WELRALINTraceStatus.Information);
                        }

                        _infoCurrent.UpdateRevision = false;
                        return;
                    }
                    // Update ABA first with the wordrevision
                    _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_REVISION").Value = _infoCurrent.DocRevision;

                    // The connection check guards everything that writes the new revision to the
                    // file and the database, including clearing the flag.
                    if (Globals.AGlobal._gDbAccess != null && ((Welralin.Fnd.DataAccess.WelralinDataAccessBase)Globals.AGlobal._gDbAccess).Connected())
                    {
                        //Update properties
                        prop.Value = _infoCurrent.DocRevision;
                        _infoCurrent.UpdateRevision = false;

                        var da = new DataAccess();

                        // The first row of the result supplies the state in column 0, the reason
                        // for issue in column 1 and, when a third column exists, the reason
                        // description. Each value is copied to both the document property and the
                        // info's property list.
                        var updateRevisionResult = da.UpdateRevisionProperties(_infoCurrent);
                        if (updateRevisionResult != null && updateRevisionResult.Rows.Count > 0)
                        {
                            string state = updateRevisionResult.Rows[0].ItemArray[0].ToString();
                            SetStateProperty(state);

                            string reason = updateRevisionResult.Rows[0].ItemArray[1].ToString();
                            var reasonProperty = properties?.Cast<DocumentProperty>()
                                .FirstOrDefault(p => p.Name == "DOC_ISSUE_REASON_FOR_ISSUE");

                            if (reasonProperty != null && !string.IsNullOrEmpty(reason))
                            {
                                reasonProperty.Value = reason;
                                _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_ISSUE_REASON_FOR_ISSUE").Value = reason;
                            }

                            if (updateRevisionResult.Columns.Count > 2)
                            {
                                string reasonDescription = updateRevisionResult.Rows[0].ItemArray[2].ToString();
                                var reasonDescriptionProperty = properties?.Cast<DocumentProperty>()
                                .FirstOrDefault(p => p.Name == "DOC_ISSUE_REASON_FOR_ISSUE_DESCR");

                                if (reasonDescriptionProperty != null && !string.IsNullOrEmpty(reasonDescription))
                                { 
                                    reasonDescriptionProperty.Value = reasonDescription;
                                    _infoCurrent.PropertiesList.PropertyCollection.Item("DOC_ISSUE_REASON_FOR_ISSUE_DESCR").Value = reasonDescription;
                                }
                            }
                            // ClearSignature runs only when the database returned at least one
                            // row.
                            ClearSignature();
                        }
                    }

                    // Clear approval flags
                    ClearApprovalProperties();

                    _aDoc.UpdateDocFieldCodes(doc);
                }
            }
        }

        /// <summary>
        /// Uses the given object, or the active document when it is null. An object that is not a
        /// Document, or a missing active document, yields an empty string. With fullname false the
        /// result is the name only, such as "Plan.docx"; with true it is the path, such as
        /// "C:\Docs\Plan.docx".
        /// </summary>
        public string FileName(object active, bool fullname)
        {
            if (_appWord == null)
            {
                WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Error);
                return string.Empty;
            }

            Document doc;
            try
            {
                doc = (Document)((active ?? _appWord.ActiveDocument));
                if (doc == null)
                {
                    WelralinDebug.Instance.WriteLine("Word active document is null!", WELRALINTraceStatus.Error);
                    return string.Empty;
                }
            }
            catch
            {
                WelralinDebug.Instance.WriteLine("Word active document exception!", WELRALINTraceStatus.Error);
                return string.Empty;
            }

            if (!fullname)
                return doc.Name;
            else
                return doc.FullName;
        }

        #endregion
    }
}
