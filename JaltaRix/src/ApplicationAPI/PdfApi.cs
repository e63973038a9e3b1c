/*
 * Adapts an open PDF file to the add-in's document interface. It tracks one document at a time
 * through the wrapped PdfApplication, keeps that document's DocumentInfo in the shared Globals
 * list, and stores every fetched value as a custom property of the file. When the file name
 * changes, AppDocumentChange releases the previous DocumentInfo. SetDocumentInfo then either
 * reuses an entry found through the file's Welralin_DocID or creates a new one and runs the
 * document-state check on a BackgroundWorker, whose completion may start an automatic fetch.
 * GetDocumentInfo runs a fixed sequence of database lookups, one per kind of connected object, and
 * each lookup reports through the shared _rowCount and _displayErrorMessage fields. Progress goes
 * to a toast notification unless the run is silent, and TerminateGetInfo ends every run by
 * restoring the cursor and, when a data access object is set, mapping properties onto fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

using Microsoft.Office.Core;
using WelralinFndWPF.Controls.WelralinControls;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using Welralin.Fnd.Logic;

using WelralinFndWPF.Notifications;
using JaltaRix.GUI;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;

using Welralin.Fnd.DataAccess;
using JaltaRix.Properties;

namespace JaltaRix.ApplicationAPI
{
    public partial class PdfApi : WelralinBaseApi, IApplicationApi
    {
        #region Private members

        /// <summary>
        /// The PDF host passed to the constructor; readonly, so it never changes after
        /// construction. Methods such as DocumentsCount, FileName, EnsureSaved and Close log and
        /// return a neutral value when it is null, while most others dereference it directly.
        /// </summary>
        private readonly PdfApplication _appType;
        /// <summary>
        /// Major version parsed once in the constructor, for example 16 from "16.0.1"; it stays 0
        /// when the constructor receives a null application.
        /// </summary>
        private int _officeVersion;
        /// <summary>
        /// One toast reused for every GetDocumentInfo run: shown at the start, updated by
        /// NotificationProgress and completed by TerminateGetInfo, each time only when the run is
        /// not silent.
        /// </summary>
        private Notification _notification;
        /// <summary>
        /// Static, so shared by all instances: the UI culture of the thread that last started a
        /// document-state check, copied onto the worker thread in DocumentState_DoWork so the
        /// background work runs under the same UI culture.
        /// </summary>
        static CultureInfo _mainThreadCulture;

        // eliminate duplicate calls to database
        private DocumentInfo _infoCurrent;
        /// <summary>
        /// Database access object taken from Globals.AGlobal._gDbAccess at the start of
        /// GetDocumentInfo, or lazily by GetTechnicalCharacteristics, and dropped by
        /// OnLogonCleanup. Every query helper clears and refills its single Parameters collection,
        /// so two helpers must not run on it at the same time.
        /// </summary>
        private WelralinDataAccess _aData;
        /// <summary>
        /// Row count of the last successful query as recorded by CheckResult or copied from
        /// commonApi.Result. A failed query leaves the earlier value in place, and GetDocumentInfo
        /// reads this field right after each lookup to choose between the found key and the no-info
        /// text.
        /// </summary>
        private int _rowCount;

        /// <summary>
        /// Summary text built up line by line during GetDocumentInfo and shown as the notification
        /// message; reset to empty at the start of each run.
        /// </summary>
        private string _infoText = string.Empty;
        /// <summary>
        /// Last error text of a query, set by CheckResult or copied from commonApi. It is cleared
        /// after a successful query and after an access-denied message has been turned into the
        /// access-denied label, and TerminateGetInfo reads it to choose between a Success and a
        /// Warning completion.
        /// </summary>
        private string _displayErrorMessage = string.Empty;
        /// <summary>
        /// Identifier text of the form "Doc ID: class - number - revision - sheet", built in
        /// GetDocumentInfo once all four document keys are known; reset to empty at the start of
        /// each run.
        /// </summary>
        private string _docId = string.Empty;
        /// <summary>
        /// True for a run that must not show or update the notification; set from the
        /// GetDocumentInfo argument and set back to false by TerminateGetInfo on every exit.
        /// </summary>
        private bool _silent;
        /// <summary>
        /// Analysis number read from the SO_QA_ANALYSIS_NO property that the shop order lookup
        /// writes, then passed to the follow-up analysis query.
        /// </summary>
        private string _analysisNo;
        /// <summary>
        /// Phrase searched for in error messages to recognise a database object the user may not
        /// read; when found, the summary line shows the access-denied label instead of a result.
        /// </summary>
        private const string ErrorFraction = "is not allowed to access the database object";

        public string OriginalFileName { get; set; }
        public bool SaveOperation { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// List of available document classes
        /// </summary>
        public List<DocClass> DocClasses { get; set; }

        /// <summary>
        /// List of available document formats
        /// </summary>
        public List<DocFormat> DocFormats { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application"></param>
        public PdfApi(PdfApplication application)
        {
            _appType = application;
            _notification = new Notification(Resources.msgOfficeAutomationSuite_Text, Resources.hdrToastGetInfo_Text, Resources.msgGetInfo);

            // A null application leaves _officeVersion at 0; the object is still built, and later
            // calls depend on their own null checks.
            if (null != application)
            {
                // Takes the text before the first dot, so "16.0.4266" gives 16. The version text
                // must contain a dot, because IndexOf returning -1 makes Substring throw
                // ArgumentOutOfRangeException and the constructor fails.
                _officeVersion = Convert.ToInt32(application.Version.Substring(0, application.Version.IndexOf(".", StringComparison.Ordinal)));
            }

            SaveOperation = false;
        }

        #endregion

        #region Application event methods

        /// <summary>
        /// Subscribes to application events
        /// </summary>
        public void SubscribeApplicationEvents()
        {
            // Only FileNameChanged is observed, so every switch of the open file goes through
            // AppDocumentChange, which is where DocumentInfo entries are released and then found
            // or created.
            _appType.FileNameChanged += AppDocumentChange;
        }

        /// <summary>
        /// Not used in PDF
        /// </summary>
        public void InitializeAllDocuments()
        {
            return;
        }

        public void RefreshDocXmlProperties()
        {
            try
            {
                // Passes false to the host's DeleteProperties, the same call
                // DeleteDocumentProperties makes with a caller-chosen flag; any exception is
                // logged as a warning and swallowed.
                _appType.DeleteProperties(false);
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + e.Message, WELRALINTraceStatus.Warn);
            }
        }

        #endregion

        #region IApplicationApi Members

        //////////////////////////////////////////////////////////////////////////
        // Events
        //////////////////////////////////////////////////////////////////////////

        public event Events.WindowActivateDelegate OnWindowActivate;

        /// <summary>
        /// Raises OnWindowActivate with the reload flag: AppDocumentChange passes false when an
        /// existing DocumentInfo was reused, and the document-state completion handlers pass true
        /// after new state has been loaded.
        /// </summary>
        private void InvokeOnWindowActivate(bool reloadData)
        {
            if (OnWindowActivate != null)
            {
                OnWindowActivate(reloadData);
            }
        }

        public event Events.DocumentCloseDelegate OnDocumentClose;

        /// <summary>
        /// InvokeOnDocumentClose
        /// </summary>
        private void InvokeOnDocumentClose()
        {
            // With no tracked document there is nothing to release; a second call after the entry
            // was already released, for example Close followed by a file-name change, only writes
            // this warning.
            if (null == _infoCurrent)
            {
                WelralinDebug.Instance.WriteLine("Document info is null.", WELRALINTraceStatus.Warn);
                return;
            }

            // Field codes are switched off before listeners are told about the close.
            ToggleFieldCodes(false);

            if (OnDocumentClose != null)
            {
                // Listeners receive the document's Guid, the same value that identifies its entry
                // in Globals.Instance.DocumentInfoList.
                OnDocumentClose(_infoCurrent.Guid);
            }

            // The entry leaves the shared list and the current reference is dropped, so a later
            // SetDocumentInfo for the same file must find or create an entry again.
            Globals.Instance.DocumentInfoList.Remove(_infoCurrent);
            _infoCurrent = null;
        }

        //////////////////////////////////////////////////////////////////////////
        // Handle application events
        //////////////////////////////////////////////////////////////////////////
        private void AppDocumentChange(object sender, FileEventArgs e)
        {
            // The previous document is released first, even when the new path turns out to be
            // empty and nothing replaces it.
            InvokeOnDocumentClose();

            // SetDocumentInfo returns true only when it reused an existing DocumentInfo. A newly
            // created one returns false here and raises OnWindowActivate(true) later from
            // DocumentState_RunWorkerCompleted, so activation is not raised twice.
            if (!string.IsNullOrEmpty(e.FullPath) && SetDocumentInfo())
            {
                InvokeOnWindowActivate(false);
            }
        }


        public void OnLogonCleanup()
        {
            // With _aData null, the next GetDocumentInfo takes whatever Globals.AGlobal._gDbAccess
            // holds after the new logon, and TerminateGetInfo skips mapping and completion until
            // then.
            _aData = null;
        }

        /// <summary>
        /// Returns if the document is in edit mode
        /// </summary>
        public bool IsInEditMode()
        {
            return false;
        }

        public void ActivateDocument(object document)
        {
        }

        /// <summary>
        /// Not used in PDF
        /// </summary>
        /// <param name="val"></param>
        public void SetStateProperty(string val)
        {
            return;
        }

        /// <summary>
        /// Not used in PDF
        /// </summary>
        public void UpdateDocumentApproval()
        {
            return;
        }

        /// <summary>
        /// Not used in PDF
        /// </summary>
        public void UpdateRibbon()
        {
            return;
        }

        /// <summary>
        /// Not used in PDF
        /// </summary>
        public void ResetStatusBar()
        {
            return;
        }

        /// <summary>
        /// Returns a reference to the PDF application instance
        /// </summary>
        public object Application()
        {
            return _appType;
        }

        /// <summary>
        /// Returns the version of the Office Application
        /// </summary>
        /// <returns></returns>
        public int OfficeVersion()
        {
            return _officeVersion;
        }

        /// <summary>
        /// Returns the application type from the Welralin.Fnd.Base.ADDOMSOType Enum
        /// </summary>
        public Welralin.Fnd.Base.ADDOMSOType ApplicationType => Welralin.Fnd.Base.ADDOMSOType.PDF;

        /// <summary>
        /// Returns the file extension
        /// </summary>
        public string FileExtension => "PDF";

        /// <summary>
        /// Returns the count of currently open document
        /// </summary>
        public int DocumentsCount()
        {
            // The host exposes a single Document, so the count is 1 whenever the host exists,
            // whether or not a file is open, and 0 only when it is null.
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns the currently loaded document's id
        /// </summary>
        public string DocumentId()
        {
            // Returns an empty string rather than null while no document is tracked, after logging
            // an error.
            if (_infoCurrent == null)
            {
                WelralinDebug.Instance.WriteLine("DocumentInfo is null.", WELRALINTraceStatus.Error);
                return string.Empty;
            }

            return _infoCurrent.Guid;
        }

        /// <summary>
        /// Gets the List of currently open document's
        /// </summary>
        public List<string> DocumentsIdList()
        {
            // The id comes from the file's Welralin_DocID custom property, the value
            // SetDocumentInfo reads or creates; the list always holds exactly this one entry.
            return new List<string>
                {
                    _appType.CustomProperties.Properties.Get<string>("Welralin_DocID")
                };
        }

        /// <summary>
        /// Gets the currently loaded document from the list of open document's
        /// </summary>
        public object CurrentDocument()
        {
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return null;
            }

            return _appType.Document;
        }

        /// <summary>
        /// Returns the currently loaded document's DocumentInfo Entiy
        /// </summary>
        public DocumentInfo CurrentDocumentInfo()
        {
            // Null before the first SetDocumentInfo and again after InvokeOnDocumentClose has
            // released the entry.
            return _infoCurrent;
        }

        /// <summary>
        /// Sets the document state properties
        /// </summary>
        public void UpdateDocumentState()
        {
            // Writes the tracked document's state properties; does nothing while no document is
            // tracked.
            if (null != _infoCurrent)
            {
                _infoCurrent.SetProperties();
            }
        }

        /// <summary>
        /// Returns the physical name of the currently loaded document's with or without the path
        /// </summary>
        public string FileName(object active, bool fullname)
        {
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return string.Empty;
            }

            // With fullname false only the file part is kept, for example "report.pdf" from
            // "C:\docs\report.pdf".
            string name = fullname ? _appType.FileName : Path.GetFileName(_appType.FileName);
            // A host with no file name gives an empty string instead of null.
            if (name == null) { name = string.Empty; }

            return name;
        }

        /// <summary>
        /// Saves the document if new or changed
        /// </summary>
        public bool EnsureSaved(object active, bool saveReadonly = true)
        {
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return false;
            }

            // Saves through the host every time and returns true as long as the host exists;
            // saveReadonly and active do not change the outcome.
            _appType.SaveFile();
            return true;
        }

        /// <summary>
        /// Saves the document in the new name
        /// </summary>
        public void EnsureSavedAs(object active, string filename)
        {
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return;
            }

            _appType.SaveFile(filename);
        }

        /// <summary>
        /// Sets savedstate, thus clearning the 'unsaved changes' when closing a modified document
        /// </summary>
        public bool SetSavedState(bool state)
        {
            return true;
        }

        public bool IsSupportedFile(string fileName)
        {
            // Null or empty names are rejected before the association lookup.
            if (string.IsNullOrEmpty(fileName)) { return false; }

            // Resolves the executable associated with the file's extension and keeps only its file
            // name, so the install folder does not matter for the comparison below.
            string app = Path.GetFileName(ImgConverter.GetApplicationByExtension(fileName));
            if (string.IsNullOrEmpty(app))
            {
                return false;
            }

            // A file counts as supported when its extension opens in one of the two listed
            // executables, compared without regard to case; any other associated program, or none,
            // gives false.
            return (app.Equals("ACROBAT.EXE", StringComparison.InvariantCultureIgnoreCase)
                    || app.Equals("ACRORD32.EXE", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Copies the open PDF file to filename.
        /// </summary>
        public void SaveCopy(string filename) => File.Copy(_appType.FileName, filename, true);

        /// <summary>A PDF holds no custom XML parts.</summary>
        public void ClearAllCustomXmlParts() { }

        /// <summary>The PDF viewer has no ribbon.</summary>
        public bool RibbonMinimized() => false;

        /// <summary>
        /// Closes the document
        /// </summary>
        public void Close(object active)
        {
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return;
            }

            // The host file is closed before OnDocumentClose is raised and the DocumentInfo entry
            // released.
            _appType.CloseFile();

            InvokeOnDocumentClose();
        }

        /// <summary>
        /// Returns the actual application-file-format for further nativ handling.
        /// Examples: Excel.XlFileFormat.xlTextWindows for .txt files, Word.WdSaveFormat.wdFormatText for .txt files, Word.WdSaveFormat.wdFormatHTML for HTML-files
        /// </summary>
        public string FileFormat()
        {
            return "PDF";
        }

        /// <summary>
        /// Returns a hastable with custom properties names and values
        /// </summary>
        public Hashtable Properties()
        {
            Hashtable ht = new Hashtable();
            // Without an open file the returned table is empty.
            if (_appType.IsOpened)
            {
                foreach (PdfCustomProperty prop in _appType.CustomProperties.Properties.CustomProperties)
                {
                    try
                    {
                        // Assigning by key means a repeated property name keeps the last value
                        // instead of throwing; a property whose Value cannot be read is logged and
                        // left out.
                        ht[prop.Name] = prop.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Warn);
                    }
                }
            }
            return ht;
        }

        /// <summary>
        /// Get application window handle
        /// </summary>
        /// <returns></returns>
        public IntPtr GetWindowHandle()
        {
            return _appType.MainWindowHandle;
        }

        /// <summary>
        /// Opens a file
        /// </summary>
        /// <param name="filename">File path to open</param>
        /// <param name="startprocess">If TRUE the PDF opener app will be started</param>

        public object OpenDocument(string filename, bool startprocess)
        {
            WelralinDebug.Instance.WriteLine(String.Format("Opening PDF document '{0}'", filename));

            if (startprocess)
            {
                // The external merger tool receives the path wrapped in double quotes so a path
                // with spaces arrives as one argument; nothing is opened in this host, so null is
                // returned.
                Process.Start(@"WelralinPdfInfoMerger.exe", String.Format("\"{0}\"", filename));
                return null;
            }
            else
            {
                try
                {
                    // Opens the file in the wrapped host and returns its Document; any failure is
                    // shown to the user in a dialog and null is returned.
                    _appType.OpenFile(filename);

                    return _appType.Document;
                }
                catch (Exception e)
                {
                    OfficeDialog.ShowMessage(e.Message);
                    return null;
                }
            }
        }

        public override bool UseDefaultOpener => true;

        /// <summary>
        /// Runs a macro
        /// </summary>
        /// <param name="name">Name of macro</param>
        /// <param name="showError">Show error if macro dont exist</param>
        /// <param name="arg1">First argument</param>
        /// <param name="arg2">Second argument</param>
        /// <param name="arg3">Third argument</param>
        public void RunMacro(string name, bool showError, string arg1 = "", string arg2 = "", string arg3 = "")
        {
            //not applicable in PDF
        }

        /// <summary>
        /// Inserts the specified template paramaters, if the application supports it. Otherwise simply ignored.
        /// </summary>
        /// <param name="docInfo"></param>
        public void SetTemplateParameters(WelralinDocumentInfo docInfo)
        {
            //not applicable in PDF
        }

        /// <summary>
        /// Updates the document revision (if no document state project is available)
        /// </summary>
        public void UpdateDocumentRevision()
        {
        }

        /// <summary>
        /// Document variables are no longer stored in the document since the storage for
        /// variables will cause the document to get a state of being unsaved OR not opened at all.
        /// </summary>
        public string GetDocumentUpdated(object active)
        {
            // Reads the Welralin_DocUpdated custom property; the values written elsewhere in this
            // class are "0", "1" and "Error", and CheckAutomaticPropertyUpdate fetches only on
            // "0".
            return _appType.CustomProperties.Properties.Get<string>("Welralin_DocUpdated");
        }

        /// <summary>
        /// Increments the document updated flag
        /// </summary>
        /// <param name="value"></param>
        public void IncrementDocumentUpdated(string value)
        {
            int iValue;
            // A value that is not an integer, such as "Error", leaves iValue at 0, so the stored
            // result becomes "1"; "3" becomes "4".
            int.TryParse(value, out iValue);
            iValue++;

            // Invariant culture keeps the stored digits free of culture-specific formatting.
            SetDocumentUpdated(iValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the document updated flag
        /// </summary>
        public void SetDocumentUpdated(string value)
        {
            // Stored with the String property type, so comparisons such as docUpdated == "0"
            // elsewhere work on text.
            WelralinDocProperty prop = new WelralinDocProperty
            {
                Name = "Welralin_DocUpdated",
                Type = WELRALINDocPropType.String,
                Value = value
            };
            _appType.CustomProperties.Properties.Set(prop, true);
        }

        public bool ShowFieldCodes()
        {
            return _appType.ShownFieldCodes;
        }

        public void ToggleFieldCodes(bool pressed)
        {
            // The host's flag is the only state kept for field codes; InvokeOnDocumentClose resets
            // it to false.
            _appType.ShownFieldCodes = pressed;
        }

        public void AddField(object field)
        {
            // A tracked document is required here; for a read-only document nothing is mapped.
            if (_infoCurrent.IsReadOnly)
                return;
            // Only WelralinDocProperty objects can be mapped to a field; anything else is ignored
            // without a message.
            if (!(field is WelralinDocProperty))
                return;

            _appType.MapPropertyToField((WelralinDocProperty)field);
        }

        public void AddHyperLink(string text, string url, string toolTip, bool isDynamic)
        {
            //not applicable in PDF
        }

        public void AddMediaItem(string picPath, ConnectedObject conObj)
        {
            //not applicable in PDF
        }

        /// <summary>
        ///  Gets document information from DB
        /// </summary>
        public bool GetDocumentInfo()
        {
            // The non-silent form: the notification is shown and updated during the run.
            return GetDocumentInfo(false);
        }

        /// <summary>
        /// Gets document information from DB.
        /// Silent if TRUE means no popup windows or notifications
        /// </summary>
        public bool GetDocumentInfo(bool silent)
        {
            // The timer covers the whole run and its elapsed time is logged on both successful
            // exits.
            Stopwatch stopWatch = Stopwatch.StartNew();
            // Helper used for the Person, Employee, Project and Supplier lookups and for loading
            // connected objects; after each call its Result supplies the row count and error
            // message that are copied into the shared fields.
            WelralinCommonApi commonApi = new WelralinCommonApi(_appType, null);
            _silent = silent;

            // Per-run state is cleared before anything can fail, so a failure early in this run
            // does not report text or errors left over from a previous run.
            _infoText = string.Empty;
            _displayErrorMessage = string.Empty;
            _analysisNo = string.Empty;
            // The cursor in use before the run is kept so TerminateGetInfo can put it back on
            // every exit path.
            Cursor prevCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                _docId = string.Empty;

                // test connection first
                if (!Globals.AGlobal._gConnection.Connected)
                {
                    // Without a connection the run returns false before the notification is shown
                    // and before _aData is refreshed.
                    TerminateGetInfo(prevCursor, Resources.msgNotConnected);
                    return false;
                }

                if (false == _silent)
                {
                    // The notification appears only for non-silent runs; NotificationProgress and
                    // TerminateGetInfo check the same flag.
                    _notification.Show(-1);
                }

                // Refreshed on every run, so a logon that replaced the global data access object
                // takes effect here.
                _aData = Globals.AGlobal._gDbAccess;
                _infoText = Resources.msgInfoFound + "\n";

                // Welralin_Today is written first, so it is present even when later lookups fail.
                SetGeneralDocProperties();

                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
                {
                    // Extension letter fields are fetched up front only on Ifs7 connections;
                    // GetDocumentIssue adds further letter data for every version later.
                    GetLetterDate();
                }
                string strTemp;

                // Counts completed steps for NotificationProgress, which scales the count against
                // 27 to get a percentage.
                int pct = 0;

                // PreGetDocumentInfo subscribers run synchronously on this thread before any query
                // of this run.
                OnPreGetDocumentInfo();

                // The host's own SQL runs first, and its row count becomes the first summary line.
                ApplyQuery();

                // strTemp holds the text shown after each summary label: the row count or found
                // key when rows came back, the no-info text otherwise, and the access-denied text
                // when the error mentions ErrorFraction.
                strTemp = _rowCount > 0 ? _rowCount.ToString() : Resources.msgNoInfoFound;
                // IndexOf > 0 counts the phrase only when it appears after the first character. On
                // a match the error is cleared, so a denied object shows as a summary line but
                // does not by itself turn the final notification into a warning.
                if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                {
                    strTemp = Resources.msgAccessDenied;
                    _displayErrorMessage = string.Empty;
                }
                _infoText += string.Format("   {0} {1}\n", Resources.msgSqlQuery, strTemp);

                NotificationProgress(_infoText, pct++);

                // Person
                try
                {
                    // Person is looked up by name with no arguments; the identity shown is read
                    // back from the PERS_IDENTITY custom property after the lookup.
                    commonApi.GetLUInformation("Person", null, null);
                    _rowCount = commonApi.Result.RowCount;
                    _displayErrorMessage = commonApi.Result.DisplayErrorMessage;
                    strTemp = _rowCount > 0 ? _appType.CustomProperties.Properties.Get<string>("PERS_IDENTITY") : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("   {0} {1}\n", Resources.msgPersIdent, strTemp);
                }
                catch (Exception)
                {
                    // A failure in the Person or Employee lookup ends the whole run with false and
                    // without raising PostGetDocumentInfo; the summary gathered so far is passed
                    // to TerminateGetInfo.
                    TerminateGetInfo(prevCursor, _infoText);
                    return false;
                }

                NotificationProgress(_infoText, pct++);

                // Employee
                try
                {
                    commonApi.GetLUInformation("Employee", null, null);
                    _rowCount = commonApi.Result.RowCount;
                    _displayErrorMessage = commonApi.Result.DisplayErrorMessage;
                    // Same pattern as Person, with the employee number read back from PERS_EMP_NO.
                    strTemp = _rowCount > 0 ? _appType.CustomProperties.Properties.Get<string>("PERS_EMP_NO") : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("   {0} {1}\n", Resources.msgEmployeeNo, strTemp);
                }
                catch (Exception)
                {
                    TerminateGetInfo(prevCursor, _infoText);
                    return false;
                }

                NotificationProgress(_infoText, pct++);

                // Doc
                string connectedObjectKeyref;
                // All four document keys must be present in the global property collection. If any
                // is null, the run stops after the general lookups and still counts as a success.
                if (null != Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass") && null != Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo") &&
                    null != Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision") &&
                    null != Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet"))
                {
                    // The keys are copied into the file's custom properties as DOC_CLASS,
                    // DOC_NUMBER, DOC_REVISION and DOC_SHEET. The casts assume string values; any
                    // other type throws InvalidCastException, which the outer catch turns into a
                    // false result.
                    InsertDocProperty((string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"), "DOC_CLASS");
                    InsertDocProperty((string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo"), "DOC_NUMBER");
                    InsertDocProperty((string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision"), "DOC_REVISION");
                    InsertDocProperty((string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet"), "DOC_SHEET");

                    // The document number becomes the value of the Document summary line later on.
                    connectedObjectKeyref = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo");
                    _docId = string.Format("Doc ID: {0} - {1} - {2} - {3}", Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"), Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo"),
                                            Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision"), Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet"));
                }
                else
                {
                    // Early success: PostGetDocumentInfo is raised and the timing logged exactly
                    // as on the full path, with one summary line saying no document information
                    // was found.
                    _infoText += string.Format("   {0}\n", Resources.msgNoDocInfoFound);
                    OnPostGetDocumentInfo();
                    TerminateGetInfo(prevCursor, _infoText);
                    stopWatch.Stop();
                    WelralinDebug.Instance.WriteLine(Resources.msgComplete + " Elapsed time: " + stopWatch.Elapsed);
                    return true;
                }

                // Doc properties
                string documentUpdated = _appType.CustomProperties.Properties.Get<string>("Welralin_DocUpdated");
                bool isFirstTimeUpdate = documentUpdated == "0";

                string setTechnicalChars = String.Empty;
                // Technical characteristics are checked when the UpdateUDA property item exists or
                // on a first fetch. The dialog is offered only when none of the UDA_ properties
                // already holds a value, so a document with any filled attribute is not asked
                // again.
                if (Globals.AGlobal.DocProperties.PropertyCollection.Item("UpdateUDA") != null || isFirstTimeUpdate)
                {
                    // The table may be null when no document class is known or the query fails;
                    // HasAnyUdaPropertyWithValue and the row check below both accept null.
                    using (DataTable dt = GetTechnicalCharacteristics())
                    {
                        bool hasValue = HasAnyUdaPropertyWithValue(dt);
                        if (!hasValue)
                        {
                            // GetTechnicalCharacteristics does not update _rowCount, so this
                            // choice uses the count left by the Employee lookup, and the text
                            // comes from GetKeyReferenceValue with the TECHNICAL_CHARACTERISTICS
                            // key and setTechnicalChars as the reference.
                            strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("TECHNICAL_CHARACTERISTICS", setTechnicalChars) : Resources.msgNoInfoFound;

                            if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                            {
                                strTemp = Resources.msgAccessDenied;
                                _displayErrorMessage = string.Empty;
                            }
                            _infoText += string.Format("   {0} {1}\n", Resources.msgTechnicalCharacteristics, strTemp);
                            // FillCharacteristics needs at least one row because it titles its
                            // dialog with the first row's CLASS_DESC.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                FillCharacteristics(dt);
                            }
                        }
                    }
                }

                NotificationProgress(_infoText, pct++);

                // GetDocumentIssue has no try block of its own, so a failure there reaches the
                // outer catch and ends the run with false.
                GetDocumentIssue();
                _infoText += String.Format("   {0} {1}\n", Resources.msgDocument, connectedObjectKeyref);

                // ConnectedObjects
                commonApi.GetConnectedObjects(ref _infoCurrent);
                _rowCount = commonApi.Result.RowCount;
                _displayErrorMessage = commonApi.Result.DisplayErrorMessage;
                // Only presence is reported on this line; the per-object lines that follow are
                // indented one level deeper than the general ones.
                _infoText += string.Format("   {0}\n", _rowCount == 0 ? Resources.msgConnObjNone : Resources.msgConnObj);

                SetBuiltInProperties();

                NotificationProgress(_infoText, pct++);

                // Employee person
                string tmpLineKeyref = GetConnectedObjectValue("CompanyPerson");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetEmployeePerson(WelralinClientSys.GetKeyReferenceValue("COMPANY_ID", tmpLineKeyref),
                                      WelralinClientSys.GetKeyReferenceValue("EMP_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("EMP_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgEmployeePerson, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                // A connected customer order line takes precedence: its order header is fetched
                // through the line's ORDER_NO, and a directly connected CustomerOrder is looked at
                // only when no line is connected.
                tmpLineKeyref = GetConnectedObjectValue("CustomerOrderLine");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // GetCustomerOrderLineInfo has no try block, so a query failure here ends the
                    // run through the outer catch.
                    GetCustomerOrderLineInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("LINE_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("LINE_ITEM_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("REL_NO", tmpLineKeyref));
                    if (_rowCount > 0)
                    {
                        // Shown as order and line joined by " - ", for example "C100 - 2".
                        strTemp = WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) + " - " + WelralinClientSys.GetKeyReferenceValue("LINE_NO", tmpLineKeyref);
                    }
                    else
                    {
                        strTemp = Resources.msgNoInfoFound;
                    }
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgCustOrdLine, strTemp);
                    // The order header is a second query; its own CheckResult decides the text of
                    // the second summary line.
                    GetCustomerOrderInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgCustOrdRelatedToLine, strTemp);
                }
                else
                {
                    tmpLineKeyref = GetConnectedObjectValue("CustomerOrder");
                    if (!string.IsNullOrEmpty(tmpLineKeyref))
                    {
                        GetCustomerOrderInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref));
                        strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                        {
                            strTemp = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += String.Format("      {0} {1}\n", Resources.msgCustOrd, strTemp);
                    }
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("ShopOrd");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetShopOrderInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref),
                                     WelralinClientSys.GetKeyReferenceValue("RELEASE_NO", tmpLineKeyref),
                                     WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgShopOrd, strTemp);

                    // Now fetch analysis result since we have SO_QA_ANALYSIS_NO from the previous query
                    if (_rowCount > 0)
                    {
                        // Read from the custom properties the shop order query has just written;
                        // an empty value skips the analysis lookup.
                        _analysisNo = _appType.CustomProperties.Properties.Get<string>("SO_QA_ANALYSIS_NO");

                        if (!string.IsNullOrEmpty(_analysisNo))
                        {
                            GetAnalysisResult(_analysisNo);
                            // The displayed text is the ANALYSIS_NO field of the shop order key
                            // reference, while the query itself used _analysisNo.
                            strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                            if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                            {
                                strTemp = Resources.msgAccessDenied;
                                _displayErrorMessage = string.Empty;
                            }
                            _infoText += String.Format("      {0} {1}\n", Resources.msgAnalysisResult, strTemp);
                        }
                    }
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("WorkOrder");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetWorkOrderInfo(WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgWorkOrd, strTemp);
                }


                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("ActiveSeparate");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // Active separate objects reuse the work order query and the same work order
                    // label.
                    GetActiveSeparateInfo(WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgWorkOrd, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("Project");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // The project id travels as a placeholder-to-value dictionary keyed by
                    // "{PROJECT_ID}".
                    Dictionary<string, string> arguments = new Dictionary<string, string>
                    {
                        { "{PROJECT_ID}", WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", tmpLineKeyref) }
                    };

                    // Results are copied from commonApi.Result because lookups through commonApi
                    // do not pass through CheckResult.
                    commonApi.GetLUInformation("Project", arguments, null);
                    _rowCount = commonApi.Result.RowCount;
                    _displayErrorMessage = commonApi.Result.DisplayErrorMessage;
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgProject, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("SupplierInfo");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    Dictionary<string, string> arguments = new Dictionary<string, string>
                    {
                        { "{SUPPLIER_ID}", WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", tmpLineKeyref) }
                    };

                    commonApi.GetLUInformation("Supplier", arguments, null);
                    _rowCount = commonApi.Result.RowCount;
                    _displayErrorMessage = commonApi.Result.DisplayErrorMessage;
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgSupplier, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("OrderQuotation");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetSalesQuotationInfo(WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgSalesQuotation, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("PurchaseOrder");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetPurchaseOrderInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgPurchaseOrd, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("MaterialRequisition");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetMaterialRequisitionInfo(WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgMatReq, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                // Compared with the empty string that GetConnectedObjectValue returns when no
                // object with this LU name is connected.
                tmpLineKeyref = GetConnectedObjectValue("CCcMassComObjectHead");
                if (tmpLineKeyref != "")
                {
                    GetMassCommunicationHead(WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", tmpLineKeyref));
                    strTemp = (_rowCount > 0) ? WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgMassComm, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("BudgetVersion");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // Four key fields identify a budget version; each is escaped before it is
                    // substituted into the query text.
                    GetBudgetVersion(
                        WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", tmpLineKeyref),
                        WelralinClientSys.GetKeyReferenceValue("BUDGET_YEAR", tmpLineKeyref),
                        WelralinClientSys.GetKeyReferenceValue("LEDGER_ID", tmpLineKeyref),
                        WelralinClientSys.GetKeyReferenceValue("COMPANY", tmpLineKeyref)
                    );
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgBudgetVersion, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("SupportVariance");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetSupportVariance(WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgSupportVariance, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("ActiveRound");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetActiveRound(WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgActiveRound, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("DocSubject");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // The three subject keys are written to the debug log before GetDocSubject,
                    // which binds them as parameters and has no try block, so a query failure
                    // reaches the outer catch.
                    WelralinDebug.Instance.WriteLine("SUBJECT_NO: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", tmpLineKeyref));
                    WelralinDebug.Instance.WriteLine("SUBJECT_REV: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", tmpLineKeyref));
                    WelralinDebug.Instance.WriteLine("SUBJECT_VER: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", tmpLineKeyref));
                    GetDocSubject(WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgDocumentSubject, strTemp);
                }

                // DocFolder shares the progress step of DocSubject, as no NotificationProgress
                // call separates them, and its summary line uses the document subject label.
                tmpLineKeyref = GetConnectedObjectValue("DocFolder");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    WelralinDebug.Instance.WriteLine("FOLDER_SEQUENCE: " + WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", tmpLineKeyref));
                    GetDocFolder(WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgDocumentSubject, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("CcCase");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // GetCcCase falls back to a simpler query when the first one throws or returns
                    // nothing.
                    GetCcCase(WelralinClientSys.GetKeyReferenceValue("CASE_ID", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CASE_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgCcCase, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("PartCatalog");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // GetPartCatalog has no try block, so a query failure ends the run with false.
                    GetPartCatalog(WelralinClientSys.GetKeyReferenceValue("PART_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PART_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgPartCatalog, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("ReturnMaterial");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetReturnMaterial(WelralinClientSys.GetKeyReferenceValue("RMA_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("RMA_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgReturnMaterial, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("Analysis");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // A directly connected Analysis is looked up independently of one reached
                    // through a shop order, so two analysis result lines can appear in the
                    // summary.
                    GetAnalysisResult(WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgAnalysisResult, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("MaintTask");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetMaintTask(WelralinClientSys.GetKeyReferenceValue("TASK_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("TASK_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgMaintTask, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("ConCustomerTender");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // Contract, customer line and sequence together select the tender submission;
                    // the summary shows the contract number.
                    GetTenderSubmission(WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("CUSTOMER_LINE_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgTenderSubmission, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("SubProject");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetSubProject(WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("SUB_PROJECT_ID", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgSubProject, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("PmAction");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetPmAction(WelralinClientSys.GetKeyReferenceValue("PM_NO", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("PM_REVISION", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PM_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgPmAction, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("EquipmentObject");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    // Both CONTRACT and MCH_CODE select the equipment; the summary shows MCH_CODE.
                    GetEquipment(WelralinClientSys.GetKeyReferenceValue("CONTRACT", tmpLineKeyref), WelralinClientSys.GetKeyReferenceValue("MCH_CODE", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("MCH_CODE", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgEquipment, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("CustomerInfo");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetCustomerInfo(WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgCustomerInfo, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("Activity");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetActivity(WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgActivity, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("SalesContract");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetSalesContract(WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgSalesContract, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("Company");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetCompanyObject(WelralinClientSys.GetKeyReferenceValue("COMPANY", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("COMPANY", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgCompanyObject, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("CIncidentCase");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetIncidentCase(WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += string.Format("      {0} {1}\n", Resources.msgIncidentCase, strTemp);
                }

                NotificationProgress(_infoText, pct++);

                tmpLineKeyref = GetConnectedObjectValue("WorkOrderQuotation");
                if (!string.IsNullOrEmpty(tmpLineKeyref))
                {
                    GetWorkOrderQuotation(WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", tmpLineKeyref));
                    strTemp = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", tmpLineKeyref) : Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(ErrorFraction) > 0)
                    {
                        strTemp = Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText += String.Format("      {0} {1}\n", Resources.msgWorkOrderQuotation, strTemp);
                }

                // Last progress step of the full path; any exception not caught inside a helper,
                // including helpers without a try block, ends in the catch below.
                NotificationProgress(_infoText, pct++);
            }
            catch (Exception)
            {
                // An unhandled failure ends with false and without PostGetDocumentInfo; custom
                // properties written by steps that completed remain set and are still mapped by
                // TerminateGetInfo.
                TerminateGetInfo(prevCursor, _infoText);
                return false;
            }

            // PostGetDocumentInfo runs before the notification is completed and before
            // TerminateGetInfo maps the properties onto fields.
            OnPostGetDocumentInfo();
            TerminateGetInfo(prevCursor, _infoText);

            stopWatch.Stop();
            WelralinDebug.Instance.WriteLine(Resources.msgComplete + " Elapsed time: " + stopWatch.Elapsed);
            return true;
        }

        /// <summary>
        /// Decides whether the document already carries any user-defined attribute value. Each
        /// row's ATTRIBUTE names a property UDA_&lt;name&gt; in the global collection; for rows A
        /// and B with UDA_A empty and UDA_B "5" the result is true. A null or empty table gives
        /// false.
        /// </summary>
        private bool HasAnyUdaPropertyWithValue(DataTable udaTable)
        {
            if (udaTable == null || udaTable.Rows.Count == 0)
            {
                return false;
            }
            bool hasValues = false;
            foreach (var row in udaTable.Rows)
            {
                try
                {
                    string attributeName = ((DataRow) row).Field<string>("ATTRIBUTE");
                    // If Value returns null, ToString throws; the exception is logged and that row
                    // counts as having no value.
                    string value = Globals.AGlobal._docProp.PropertyCollection.Value("UDA_" + attributeName).ToString();
                    // OR-assignment keeps true once set, while the loop still visits every row.
                    hasValues |= !string.IsNullOrEmpty(value);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
            }
            return hasValues;
        }


        /// <summary>
        /// Runs the SQL the PDF host supplies after replacing {APPOWNER} with the connection's
        /// application owner, and stores every result column as a custom property. A failure is
        /// logged and leaves _rowCount and _displayErrorMessage as they were, so the first summary
        /// line then shows the values from before the call.
        /// </summary>
        private void ApplyQuery()
        {
            // Cleared because _aData is shared and earlier helpers may have left bound parameters
            // in it.
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string strSql = _appType.SqlQuery.Replace("{APPOWNER}", appOwner);

                using (DataTable tbl = _aData.RunSQLQuery(strSql))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetLetterDate()
        {
            try
            {
                _aData.Parameters.Clear();

                // The first query only tests whether the extension exists; no rows means there is
                // nothing to fetch and the method returns.
                using (DataTable other = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocExtentionExist))
                {
                    if (other == null || other.Rows.Count == 0)
                    {
                        return;
                    }
                }

                // The four document keys from the global collection are escaped with
                // EscapeSqlLiteral and substituted into the placeholders; a null key throws on
                // ToString and is logged by the catch below.
                using (DataTable tableApp = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocExtentionFields.Replace("{DOC_CLASS}", EscapeSqlLiteral(Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS").ToString())).
                                                                                                                     Replace("{DOC_NUMBER}", EscapeSqlLiteral(Globals.AGlobal._docProp.PropertyCollection.Value("DOC_NUMBER").ToString())).
                                                                                                                     Replace("{DOC_SHEET}", EscapeSqlLiteral(Globals.AGlobal._docProp.PropertyCollection.Value("DOC_SHEET").ToString())).
                                                                                                                     Replace("{DOC_REVISION}", EscapeSqlLiteral(Globals.AGlobal._docProp.PropertyCollection.Value("DOC_REVISION").ToString()))))
                {
                    _appType.CustomProperties.Properties.Set(tableApp);
                    // Stored and recorded like any other lookup, so this result sets _rowCount and
                    // _displayErrorMessage before ApplyQuery runs.
                    CheckResult(tableApp);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        //===========================================================================
        // NotificationProgress
        //===========================================================================
        private void NotificationProgress(string msg, int pct)
        {
            // DoEvents lets the UI repaint and handle pending messages between the synchronous
            // queries of GetDocumentInfo; other queued handlers can run at this point as well.
            System.Windows.Forms.Application.DoEvents();
            // Float division keeps the fraction until the cast truncates it: step 9 gives 9 / 27 *
            // 100 = 33.3, shown as 33, and step 27 gives 100.
            var progress = (int)(pct / 27f * 100);

            // Silent runs still pump messages but leave the notification untouched.
            if (false == _silent)
            {
                _notification.Message = msg;
                _notification.ProgressInfo.Progress = progress;
            }
        }

        //===========================================================================
        // TerminateGetInfo
        //===========================================================================
        private void TerminateGetInfo(Cursor cur, string msg)
        {
            // Restored first, so the cursor is reset even when nothing else happens below.
            Cursor.Current = cur;

            // While _aData is null, as before any lookup or after OnLogonCleanup, properties are
            // not mapped and the notification is not completed.
            if (null != _aData)
            {
                // Copies the custom properties gathered during the run into the document's fields.
                _appType.MapPropertiesToFields();

                if (false == _silent)
                {
                    _notification.Timeout = 3000;

                    // CheckResult clears the error after each successful query and access-denied
                    // errors are cleared once labelled, so the outcome reflects the error left by
                    // the last query, not an earlier failure. A warning shows msg, the summary
                    // built so far.
                    if (string.IsNullOrEmpty(_displayErrorMessage))
                    {
                        _notification.SetCompleted(NotificationProgressState.Success, Resources.msgComplete);
                    }
                    else
                    {
                        _notification.SetCompleted(NotificationProgressState.Warning, msg);
                    }
                }
            }
            // Reset on every exit, so the next run is silent only if its caller asks for it.
            _silent = false;
        }

        private void SetGeneralDocProperties()
        {
            try
            {
                // Today's date is stored with the Date property type; a failure only logs a
                // warning so GetDocumentInfo continues.
                _appType.CustomProperties.Properties.Set("Welralin_Today", DateTime.Today, WELRALINDocPropType.Date);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Error setting Custom Property: " + ex.Message, WELRALINTraceStatus.Warn);
            }
        }

        private void GetAnalysisResult(string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                // Typical helper shape: clear shared parameters, substitute {APPOWNER} and the
                // escaped id into a resource query, store the columns as custom properties, record
                // the outcome with CheckResult, and log any exception.
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectAnalysisResult.Replace("{APPOWNER}", appOwner).Replace("{ID}", EscapeSqlLiteral(id))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetActiveRound(string woNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                _aData.Parameters.Add(new DBSQLParameter("WO_NO", woNo));

                // The resource text is passed as stored, with WO_NO added to _aData.Parameters
                // instead of being substituted into it.
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActiveRoundUpdated, true))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Shows the user-defined attribute dialog for the given characteristics rows and, when the
        /// user confirms, writes the entered values back as UDA_ custom properties. The table must
        /// hold at least one row.
        /// </summary>
        public void FillCharacteristics(DataTable characteristics)
        {


            UserDefinedAttributesViewModel viewModel = new UserDefinedAttributesViewModel();
            // A missing flag becomes empty, which the check below treats the same as "0".
            string documentUpdated = (_appType.CustomProperties.Properties.Get<string>("Welralin_DocUpdated") ?? string.Empty);


            foreach (DataRow dr in characteristics.Rows)
            {
                try
                {
                    string attribute = ((DataRow)dr).Field<string>("ATTRIBUTE");
                    string description = ((DataRow)dr).Field<string>("ATTRIB_DESC");
                    string rowType = ((DataRow)dr).Field<string>("ROWTYPE");
                    string value;
                    // The database value is shown when the document was never updated ("0" or
                    // empty) or has no UDA_ property for this attribute; otherwise the value
                    // already stored on the document is shown instead.
                    if ((documentUpdated == "0") || string.IsNullOrEmpty(documentUpdated) || Globals.AGlobal._docProp.PropertyCollection.Item("UDA_" + attribute) == null)
                    {

                        // Alphanumeric rows use VALUE_TEXT; any other row type uses VALUE_NO,
                        // where a database null becomes empty and 12.5 becomes "12.5" in the
                        // current culture.
                        value = rowType == "TechnicalSpecAlphanum" ? ((DataRow)dr).Field<string>("VALUE_TEXT") :
                             ((DataRow)dr).Field<object>("VALUE_NO") == null ? string.Empty : ((DataRow)dr).Field<double>("VALUE_NO").ToString();


                    }
                    else
                    {
                        value = Globals.AGlobal._docProp.PropertyCollection.Value("UDA_" + attribute).ToString();

                    }
                    string lovValues = ((DataRow)dr).Field<string>("LOV_VALUES");
                    string info = ((DataRow)dr).Field<string>("INFO");
                    viewModel.AddUserDefinedAttributeToPanel(attribute, description, value, lovValues, info, rowType);
                }
                catch (Exception ex)
                {
                    // A row with a missing column or a failed conversion is logged and left out of
                    // the dialog; the other rows still appear.
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
            }


            // The dialog title is the first row's CLASS_DESC; First throws on an empty table, and
            // GetDocumentInfo checks Rows.Count before calling.
            UserDefinedAttributesWindow dlg = new UserDefinedAttributesWindow(viewModel, characteristics.Rows.Cast<DataRow>().First().Field<string>("CLASS_DESC"));
            // ShowDialog returns a nullable bool; only an explicit true applies the values, while
            // false or null leaves the document unchanged.
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    foreach (var parameter in viewModel.TechParameters)
                    {
                        // Keys end up with exactly one UDA_ prefix: "WIDTH" and "UDA_WIDTH" both
                        // become "UDA_WIDTH".
                        string attributeName = (parameter.Key.StartsWith("UDA_")) ? parameter.Key : "UDA_" + parameter.Key;
                        // Each value is first stored as a string and then replaced by a typed
                        // property; in each entry Value.Key is the entered text and Value.Value
                        // the row type.
                        _appType.CustomProperties.Properties.Set(attributeName, parameter.Value.Key, WELRALINDocPropType.String);
                        // Non-alphanumeric values go through float.Parse in the current culture,
                        // so "2.5" becomes 2.5f where the decimal mark is a dot, and empty text
                        // stays an empty string. A parse failure stops the loop, skips
                        // MapPropertiesToFields and is logged with the UDA prefix.
                        WelralinDocProperty prop = new WelralinDocProperty(
                            attributeName,
                            parameter.Value.Value == "TechnicalSpecAlphanum" ? parameter.Value.Key : (string.IsNullOrEmpty(parameter.Value.Key) ? string.Empty : (object)float.Parse(parameter.Value.Key)),
                            parameter.Value.Value == "TechnicalSpecAlphanum" ? WELRALINDocPropType.String : WELRALINDocPropType.Number
                        );
                        _appType.CustomProperties.Properties.Set(prop, true);
                    }
                    ;
                    // Fields are refreshed once, after all values have been written.
                    _appType.MapPropertiesToFields();
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("UDA: " + ex.Message);
                }

            }

        }

        /// <summary>
        /// Returns the characteristics rows for the current document class and format size, cached
        /// per "class|size" key. Null when no document or class is known, or when the query fails.
        /// </summary>
        public DataTable GetTechnicalCharacteristics()
        {
            if (CurrentDocumentInfo()?.DocClass == null)
            {
                return null;
            }

            // Class and size come from the global property collection rather than from
            // _infoCurrent; missing values become empty strings.
            string docClass = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass") ?? string.Empty;
            string formatSize = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_FORMAT_SIZE") ?? string.Empty;
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable tbl = null;

            try
            {
                // Falls back to the global data access object, so this public method also works
                // before any GetDocumentInfo run has set _aData.
                _aData = _aData ?? Globals.AGlobal._gDbAccess;
              
                _aData.Parameters.Clear();
                _aData.Parameters.Add(new DBSQLParameter("docclass", docClass));
                // A cache hit for a non-empty class returns the stored table, for example under
                // the key "DRW|A4"; an empty class always queries. The returned table is the same
                // instance held in the cache.
                if (!string.IsNullOrEmpty(docClass) && docClassAndUdaCache.ContainsKey(docClass + "|" + formatSize))
                    return docClassAndUdaCache[docClass + "|" + formatSize];
                _aData.Parameters.Add(new DBSQLParameter("docformat", formatSize));

                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTechnicalCharacteristics.Replace("{APPOWNER}", appOwner), true);
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    // Rows for other format sizes are removed after the query, using a DataTable
                    // filter expression in which single quotes in the size are doubled.
                    foreach (DataRow remove in tbl.Select(String.Format("FORMAT_SIZE <> '{0}'", formatSize.Replace("'", "''"))))
                    {
                        tbl.Rows.Remove(remove);
                    }
                }
                // The result is cached even when it is null, so a later call with the same class
                // and size returns null without querying; an exception before this line caches
                // nothing.
                docClassAndUdaCache[docClass + "|" + formatSize] = tbl;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }

            return tbl;
        }


        /// <summary>
        /// Per-instance cache of characteristics tables keyed by "docClass|formatSize", filled by
        /// GetTechnicalCharacteristics.
        /// </summary>
        private Dictionary<String, DataTable> docClassAndUdaCache = new Dictionary<string, DataTable>();

        private void GetDocSubject(string subjectNo, string subjectRev, string subjectVer)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            _aData.Parameters.Clear();
            // The subject keys are bound as parameters; with no try block here, query exceptions
            // reach the caller.
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_NO", subjectNo));
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_REV", subjectRev));
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_VER", subjectVer));
            using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocSubject.Replace("{APPOWNER}", appOwner), true))
            {
                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
        }

        private void GetDocFolder(string folderSequence)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            // The escaped folder sequence is substituted into the text; with no try block,
            // exceptions reach the caller.
            using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocFolder.Replace("{APPOWNER}", appOwner).Replace("{FOLDER_SEQUENCE}", EscapeSqlLiteral(folderSequence))))
            {
                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
        }

        private void GetSupportVariance(string issueId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSupportVariance.Replace("{APPOWNER}", appOwner).Replace("{ISSUE_ID}", EscapeSqlLiteral(issueId))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetWorkOrderQuotation(string quotationId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                // QUOTATION_ID is bound as a parameter and the resource text is used as stored.
                _aData.Parameters.Add(new DBSQLParameter("QUOTATION_ID", quotationId));
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderQuotation, true))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetIncidentCase(string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectIncidentCase.Replace("{APPOWNER}", appOwner).Replace("{INCIDENT_REFERENCE_NO}", EscapeSqlLiteral(id))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetReturnMaterial(string rmaId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string strSql = string.Empty;
                // Query variant by connection version: Ifs7 and Ifs8 share the base query, Ifs9
                // has its own, and any other version uses the IFS10 text.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7 ||
                    Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterial.Replace("{APPOWNER}", appOwner)
                     .Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs9)
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS9.Replace("{APPOWNER}", appOwner)
                   .Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                }
                else
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS10.Replace("{APPOWNER}", appOwner)
                  .Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                }

                using (DataTable tbl = _aData.RunSQLQuery(strSql))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Wipes everything fetched for the document: connected objects, the global property
        /// collection and every custom property value, then resets the flag to "0" so the next
        /// automatic check fetches again. A tracked document is required.
        /// </summary>
        public void ClearDocumentInfo()
        {
            this._infoCurrent.ConnectedObjectsList.Clear();
            Globals.AGlobal._docProp.Clear();
            foreach (PdfCustomProperty prop in _appType.CustomProperties.Properties.CustomProperties)
            {
                // Each value is set to null; the properties themselves are not deleted here,
                // unlike in DeleteDocumentProperties.
                prop.Value = null;
            }
            this.SetDocumentUpdated("0");
            _appType.MapPropertiesToFields();
        }

        public void DeleteDocumentProperties(bool all)
        {
            try
            {
                // The flag goes straight to the host; RefreshDocXmlProperties makes the same call
                // with false.
                _appType.DeleteProperties(all);
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + e.Message, WELRALINTraceStatus.Warn);
            }
        }

        public bool IsConnected(string name)
        {
            if (_infoCurrent == null) { return false; }
            // True when any connected object has exactly this LU name, compared case-sensitively;
            // false when no document is tracked.
            return _infoCurrent.ConnectedObjectsList.Any(item => item.Lu_Name == name);
        }

        public bool ScreenUpdating { get; set; }

        //===========================================================================
        // CheckResult
        //===========================================================================
        private void CheckResult(DataTable tbl)
        {
            // Success is read from _aData's result object, which describes the last query run on
            // it, not from the tbl argument.
            if (_aData.DataAccess._result.Success)
            {
                // On success tbl must not be null, because its row count is taken.
                _rowCount = tbl.Rows.Count;
                _displayErrorMessage = string.Empty;
            }
            else
            {
                // LastMessage2 is preferred, and LastErrorMessage is used only when LastMessage2
                // is empty; _rowCount is not changed on failure.
                _displayErrorMessage = _aData.DataAccess._result.LastMessage2 == string.Empty ?
                            _aData.DataAccess._result.LastErrorMessage :
                            _aData.DataAccess._result.LastMessage2;
                WelralinDebug.Instance.WriteLine(_displayErrorMessage, WELRALINTraceStatus.Warn);
            }
        }

        private void InsertDocProperty(string value, string propName)
        {
            // Writes a string-typed custom property; used to copy the four document keys under
            // their DOC_ names.
            WelralinDocProperty prop = new WelralinDocProperty
            {
                Name = propName,
                Type = WELRALINDocPropType.String,
                Value = value
            };

            _appType.CustomProperties.Properties.Set(prop, true);
        }

        private void SetBuiltInProperties()
        {
        }

        public string GetConnectedObjectValue(string luName)
        {
            // Returns the Key_Ref of the first connected object with this LU name, or an empty
            // string when there is none; _infoCurrent must be set.
            foreach (WelralinConnectedObjects obj in _infoCurrent.ConnectedObjectsList)
            {
                if (luName == obj.Lu_Name)
                {
                    return obj.Key_Ref;
                }
            }
            return string.Empty;
        }

        private void GetEmployeePerson(string companyId, string empNo)
        {
            try
            {
                _aData.Parameters.Clear();
                string appOwner = Globals.AGlobal._gConnection.AppOwner;

                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCompanyPerson.Replace("{APPOWNER}", appOwner).
                    Replace("{COMP_ID}", EscapeSqlLiteral(companyId)).Replace("{EMP_NO}", EscapeSqlLiteral(empNo))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        // doc chain
        private void GetDocumentIssue()
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            // The four DOC_ keys are read from the global collection; a null value throws on
            // ToString, and with no try block here the exception reaches GetDocumentInfo's catch.
            string docClass = (Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS")).ToString();
            string docNumber = (Globals.AGlobal._docProp.PropertyCollection.Value("DOC_NUMBER")).ToString();
            string docRev = (Globals.AGlobal._docProp.PropertyCollection.Value("DOC_REVISION")).ToString();
            string docSheet = (Globals.AGlobal._docProp.PropertyCollection.Value("DOC_SHEET")).ToString();
            string strSql = string.Empty;

            // Ifs7 connections use their own issue query; both variants take the application owner
            // through the {IFSAPP} placeholder.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
            {
                strSql = Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssueIfs7.Replace("{IFSAPP}", appOwner)
                    .Replace("{DOC_CLASS}", EscapeSqlLiteral(docClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(docNumber))
                    .Replace("{DOC_REVISION}", EscapeSqlLiteral(docRev)).Replace("{DOC_SHEET}", EscapeSqlLiteral(docSheet));
            }
            else
            {
                strSql = Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssue.Replace("{IFSAPP}", appOwner)
                    .Replace("{DOC_CLASS}", EscapeSqlLiteral(docClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(docNumber))
                    .Replace("{DOC_REVISION}", EscapeSqlLiteral(docRev)).Replace("{DOC_SHEET}", EscapeSqlLiteral(docSheet));
            }

            using (DataTable tbl = _aData.RunSQLQuery(strSql))
            {
                // Writes one separator line to the console for each result row.
                foreach (DataRow row in tbl.Rows)
                {
                    Console.WriteLine("------");
                    foreach (DataColumn col in tbl.Columns)
                    {
                    }
                }

                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }

            _aData.Parameters.Clear();
            // Ifs7 connections also run the report letter query, which is applied only when its
            // first row has a non-empty DOC_LETTER_DATE.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
            {
                using (DataTable tblReport = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataIFS7.Replace("{APPOWNER}", appOwner), true))
                {
                    if (tblReport != null && tblReport.Rows.Count > 0 && !string.IsNullOrEmpty(tblReport.Rows[0]["DOC_LETTER_DATE"].ToString()))
                    {
                        _appType.CustomProperties.Properties.Set(tblReport);
                    }
                }
            }

            // The common letter query runs for every version and is applied after the Ifs7 one
            // under the same DOC_LETTER_DATE rule, so its values are written last.
            strSql = Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataCommon.Replace("{IFSAPP}", appOwner)
                .Replace("{DOC_CLASS}", EscapeSqlLiteral(docClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(docNumber))
                .Replace("{DOC_REVISION}", EscapeSqlLiteral(docRev)).Replace("{DOC_SHEET}", EscapeSqlLiteral(docSheet));

            using (DataTable tblCommon = _aData.RunSQLQuery(strSql))
            {
                if (tblCommon != null && tblCommon.Rows.Count > 0 && !string.IsNullOrEmpty(tblCommon.Rows[0]["DOC_LETTER_DATE"].ToString()))
                {
                    _appType.CustomProperties.Properties.Set(tblCommon);
                }
            }
            // Class, language and format size are copied into the file's own properties; a missing
            // language or size becomes an empty string.
            _appType.CustomProperties.Properties.Set("Welralin_DocClass", Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"), WELRALINDocPropType.String);
            string lang = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocLanguage");
            string formatSize = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocFormatSize");
            _appType.CustomProperties.Properties.Set("Welralin_DocLanguage", lang ?? string.Empty, WELRALINDocPropType.String);
            _appType.CustomProperties.Properties.Set("Welralin_DocFormatSize", formatSize ?? string.Empty, WELRALINDocPropType.String);
        }

        private void GetCustomerOrderLineInfo(string orderNo, string lineNo, string lineItemNo, string relNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            // All four line keys are escaped and substituted; with no try block, failures reach
            // GetDocumentInfo's catch.
            using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderLine.Replace("{IFSAPP}", appOwner)
                .Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)).Replace("{REL_NO}", EscapeSqlLiteral(relNo)).
                Replace("{LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{LINE_ITEM_NO}", EscapeSqlLiteral(lineItemNo))))
            {
                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
        }

        private void GetBudgetVersion(string budgetVersion, string budgetYear, string ledgerId, string company)
        {
            try
            {
                _aData.Parameters.Clear();
                string appOwner = Globals.AGlobal._gConnection.AppOwner;

                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectBudgetVersion.Replace("{APPOWNER}", appOwner)
                   .Replace("{BUDGET_VERSION}", EscapeSqlLiteral(budgetVersion)).Replace("{BUDGET_YEAR}", EscapeSqlLiteral(budgetYear)).
                   Replace("{LEDGER_ID}", EscapeSqlLiteral(ledgerId)).Replace("{COMPANY}", EscapeSqlLiteral(company))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetCustomerOrderInfo(string orderNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                DataTable tbl = null;

                // Ifs7 uses its own query; Ifs8 and every other version use the IFS8 text. Query
                // exceptions are swallowed and leave tbl null, which is still passed to Set and
                // CheckResult, and the outer catch logs anything that follows.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
                {
                    try
                    {
                        tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS7.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                    } catch
                    {
                    }//ignore not needed in IFS7
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    try
                    {
                        tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                    }
                    catch
                    {
                    }//ignore not needed in IFS8
                }
                else
                {
                    try
                    {
                        tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                    }
                    catch
                    {
                    }//ignore not needed in IFS8
                }
                

                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetCcCase(string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable tbl = null;
            try
            {
                // The complex query is tried first; when it throws or returns null, the simple
                // query runs outside any try block.
                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Complex.Replace("{IFSAPP}", appOwner).Replace("{ID}", EscapeSqlLiteral(id)));
            }
            catch { }
            if(tbl == null)
                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Simple.Replace("{IFSAPP}", appOwner).Replace("{ID}", EscapeSqlLiteral(id)));


            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);


            // Disposed by hand because the table can come from either query.
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetPartCatalog(string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPartCatalog.Replace("{IFSAPP}", appOwner).Replace("{ID}", EscapeSqlLiteral(id))))
            {
                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
        }

        private void GetShopOrderInfo(string orderNo, string releaseNo, string sequenceNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                // Order, release and sequence numbers together select the shop order; each is
                // escaped before substitution.
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectShopOrderInfo.Replace("{APPOWNER}", appOwner)
                    .Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)).Replace("{RELEASE_NO}", EscapeSqlLiteral(releaseNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetMaintTask(string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable tbl = null;
            try
            {
                string sqlToSelect = Welralin.Fnd.Logic.Properties.Resources.SelectMaintTaskIfs8.Replace("{IFSAPP}", appOwner).Replace("{TASK_NO}", EscapeSqlLiteral(id));
                          
                sqlToSelect = sqlToSelect.Replace(Environment.NewLine, " ").Replace(@"\t", string.Empty);
                // The query text sent is rebuilt from the resource with {IFSAPP} and {TASK_NO}
                // replaced; any exception is swallowed and tbl stays null for Set and CheckResult.
                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaintTaskIfs8.Replace("{IFSAPP}", appOwner).Replace("{TASK_NO}", EscapeSqlLiteral(id)));
            } catch { }

          
            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);
            
            
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetTenderSubmission(string contractNo, string lineNo, string sequenceNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                // Ifs10 connections use their own tender query; every other version uses the Ifs8
                // text.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs10)
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIFS10.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)).
                    Replace("{CUSTOMER_LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo)));
                }
                else
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIfs8.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)).
                    Replace("{CUSTOMER_LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo)));
                }
            }
            catch { }

            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetSalesContract(string contractNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSalesContractIfs8.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)));
            }
            catch { }

            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetCompanyObject(string companyId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs8.Replace("{IFSAPP}", appOwner).Replace("{COMPANY}", EscapeSqlLiteral(companyId)));
            }
            catch { }

            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetSubProject(string projectId, string subProjectId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSubProject.Replace("{APPOWNER}", appOwner)
                    .Replace("{PROJECT_ID}", EscapeSqlLiteral(projectId)).Replace("{SUB_PROJECT_ID}", EscapeSqlLiteral(subProjectId))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetPmAction(string pmNumber, string pmRevision)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPMAction.Replace("{APPOWNER}", appOwner).
                    Replace("{PM_NO}", EscapeSqlLiteral(pmNumber)).Replace("{PM_REVISION}", EscapeSqlLiteral(pmRevision))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetEquipment(string contract, string mchCode)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectEquipment.Replace("{APPOWNER}", appOwner)
                    .Replace("{MCH_CODE}", EscapeSqlLiteral(mchCode)).Replace("{CONTRACT}", EscapeSqlLiteral(contract))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetCustomerInfo(string customerId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string strSql;
                // Ifs7 connections get the 70 variant of the customer query, all others the
                // standard one.
                if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.Ifs7)
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo70.Replace("{APPOWNER}", appOwner)
                    .Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                }
                else
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo.Replace("{APPOWNER}", appOwner)
                    .Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                }

                using (DataTable tbl = _aData.RunSQLQuery(strSql))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetActivity(string seq)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            // A separate DataAccess instance checks whether additional activity columns apply;
            // only a first cell of exactly "TRUE" adds the SelectActivityAdditional text through
            // the {ADDITIONAL} placeholder.
            DataAccess ds = new DataAccess();
            DataTable tblAddSum = ds.RunSqlQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivitySum.Replace("{APPOWNER}", appOwner));
            string additional = string.Empty;

            if (null != tblAddSum && 0 < tblAddSum.Rows.Count && 0 < tblAddSum.Rows[0].ItemArray.Length && "TRUE" == tblAddSum.Rows[0].ItemArray[0].ToString())
            {
                additional = Welralin.Fnd.Logic.Properties.Resources.SelectActivityAdditional;
            }

            _aData.Parameters.Clear();
            // The activity sequence is bound as the parameter seq for the main query.
            _aData.Parameters.Add(new DBSQLParameter("seq", seq));

            DataTable tbl = null;

            // On Ifs7 the extended query is tried first, and the base query without the
            // {ADDITIONAL} text runs when it throws or returns null; other versions get a single
            // attempt whose failure leaves tbl null.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
            {
                //try to get attributes whe connected to an IFS LU
                try
                {
                    if (tbl == null)
                        tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7.Replace("{APPOWNER}", appOwner).Replace("{ADDITIONAL}", additional), true);
                }
                catch { }
                //else try to connected to an a non IFS LU
                if (tbl == null)
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7Base.Replace("{APPOWNER}", appOwner), true);

            }
            else
            {
                try
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs8.Replace("{APPOWNER}", appOwner).Replace("{ADDITIONAL}", additional), true);
                }
                catch { }
            }

            _appType.CustomProperties.Properties.Set(tbl);
            CheckResult(tbl);
            if (tbl != null)
            {
                tbl.Dispose();
            }
        }

        private void GetWorkOrderInfo(string woNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string strSql = string.Empty;
                // Same version mapping as GetReturnMaterial: Ifs7 and Ifs8 share the base query,
                // while Ifs9 and later have their own texts.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7 ||
                    Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrder.Replace("{APPOWNER}", appOwner)
                    .Replace("{WO_NO}", EscapeSqlLiteral(woNo));
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs9)
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS9.Replace("{APPOWNER}", appOwner)
                  .Replace("{WO_NO}", EscapeSqlLiteral(woNo));
                }
                else
                {
                    strSql = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS10.Replace("{APPOWNER}", appOwner)
                 .Replace("{WO_NO}", EscapeSqlLiteral(woNo));
                }
                
                using (DataTable tbl = _aData.RunSQLQuery(strSql))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetActiveSeparateInfo(string woNo)
        {
            // Active separate objects are looked up with the work order query.
            GetWorkOrderInfo(woNo);
        }

        private void GetSalesQuotationInfo(string quotationNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotation.Replace("{APPOWNER}", appOwner).Replace("{QUOTATION_NO}", EscapeSqlLiteral(quotationNo))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetPurchaseOrderInfo(string orderNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = new DataTable();
            try
            {
                // Ifs7 uses its own purchase order query; Ifs8 and every other version use the
                // IFS8 text.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS7.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                }
                else
                {
                    tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)));
                }
               

                _appType.CustomProperties.Properties.Set(tbl);
                CheckResult(tbl);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetMaterialRequisitionInfo(string orderNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {

                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaterialRequisition.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetMassCommunicationHead(string masscomId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMassCommunicationHead.Replace("{APPOWNER}", appOwner).Replace("{MASSCOM_ID}", EscapeSqlLiteral(masscomId))))
                {
                    _appType.CustomProperties.Properties.Set(tbl);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        //###################################################################################
        // Helpers
        //###################################################################################
        //===========================================================================
        // SetDocumentInfo
        //===========================================================================
        private bool SetDocumentInfo()
        {
            bool exist = false;

            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return false;
            }

            try
            {
                // The file's Welralin_DocID property links it to an entry in
                // Globals.Instance.DocumentInfoList.
                string guid = _appType.CustomProperties.Properties.Get<string>("Welralin_DocID");

                // A file without an id gets a fresh Guid written into it; no existing entry can
                // match it, so a new DocumentInfo is created below.
                if (string.IsNullOrEmpty(guid))
                {
                    Guid g = System.Guid.NewGuid();
                    guid = g.ToString();
                    _appType.CustomProperties.Properties.Set("Welralin_DocID", guid, WELRALINDocPropType.String);
                }
                else if (null == _infoCurrent || _infoCurrent.Guid != guid)
                {
                    // When the id differs from the current entry, the shared list is searched by
                    // Guid; if several entries match, the last one wins because the loop does not
                    // stop.
                    foreach (DocumentInfo info in Globals.Instance.DocumentInfoList)
                    {
                        if (info.Guid == guid)
                        {
                            _infoCurrent = info;
                            exist = true;
                        }
                    }

                    // The key-based search runs only when no Guid matched and some entry was
                    // current before this call.
                    if (!exist && _infoCurrent != null)
                    {
                        //redundant validations to avoid mixing doc A with doc B, only by opening file B when it's already open as A
                        foreach (DocumentInfo info in Globals.Instance.DocumentInfoList)
                        {
                            //same doc number, same revision, same sheet
                            if (info.DocNumber == _infoCurrent.DocNumber && info.DocClass == _infoCurrent.DocClass &&
                                info.DocRevision == _infoCurrent.DocRevision &&
                                info.DocSheet == _infoCurrent.DocSheet)
                            {
                                _infoCurrent = info;
                                // The matching entry's Guid is written back into the file so the
                                // next Guid search finds it directly; it counts as existing only
                                // when its DocNumber is set.
                                _appType.CustomProperties.Properties.Set("Welralin_DocID", info.Guid, WELRALINDocPropType.String);
                                exist = (info.DocNumber != null);
                            }
                        }
                    }
                }
                else
                {
                    // The file already belongs to the current entry, so nothing changes and false
                    // is returned without starting a state check.
                    return false;
                }

                // Reusing an entry returns true, which lets AppDocumentChange raise
                // OnWindowActivate(false).
                if (exist) { return true; }

                // A new entry starts with an empty file name and a default DateTime, joins the
                // shared list, and is given the global property collection.
                _infoCurrent = new DocumentInfo(guid, string.Empty, new DateTime());
                Globals.Instance.DocumentInfoList.Add(_infoCurrent);

                _infoCurrent.PropertiesList = Globals.AGlobal._docProp;

                // BackgroundWorker captures AsyncOperationManager.SynchronizationContext when
                // RunWorkerAsync is called; a Dispatcher context makes
                // DocumentState_RunWorkerCompleted run on the dispatcher thread.
                AsyncOperationManager.SynchronizationContext = new System.Windows.Threading.DispatcherSynchronizationContext();

                // Captured for DocumentState_DoWork, which runs on a pool thread and copies this
                // UI culture onto it.
                _mainThreadCulture = Thread.CurrentThread.CurrentUICulture;

                // The using block ends as soon as RunWorkerAsync returns, while the work and its
                // completion go on afterwards; the method then returns false even though the state
                // check has started.
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.DoWork += DocumentState_DoWork;
                    worker.RunWorkerCompleted += DocumentState_RunWorkerCompleted;

                    worker.RunWorkerAsync(_appType);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with its full text and the method returns false.
                WelralinDebug.Instance.WriteLine("PDF SetDocumentInfo exception: " + ex, WELRALINTraceStatus.Error);
            }

            return (false);
        }

        /// <summary>
        /// Same lookup and creation rules as SetDocumentInfo, but a new entry records the host's
        /// file name and the state handlers run inline on the calling thread, so the state is
        /// loaded when this returns. Returns true only when an existing entry was reused.
        /// </summary>
        public bool SetDocumentInfoSequentially()
        {
            bool exist = false;
            if (_appType == null)
            {
                WelralinDebug.Instance.WriteLine("PDF application is null.", WELRALINTraceStatus.Error);
                return false;
            }

            try
            {
                string guid = _appType.CustomProperties.Properties.Get<string>("Welralin_DocID");

                if (string.IsNullOrEmpty(guid))
                {
                    Guid g = System.Guid.NewGuid();
                    guid = g.ToString();
                    _appType.CustomProperties.Properties.Set("Welralin_DocID", guid, WELRALINDocPropType.String);
                }
                else if (null == _infoCurrent || _infoCurrent.Guid != guid)
                {
                    foreach (DocumentInfo info in Globals.Instance.DocumentInfoList)
                    {
                        if (info.Guid == guid)
                        {
                            _infoCurrent = info;
                            exist = true;
                        }
                    }

                    if (!exist && _infoCurrent != null)
                    {
                        //redundant validations to avoid mixing doc A with doc B, only by opening file B when it's already open as A
                        foreach (DocumentInfo info in Globals.Instance.DocumentInfoList)
                        {
                            //same doc number, same revision, same sheet
                            if (info.DocNumber == _infoCurrent.DocNumber && info.DocClass == _infoCurrent.DocClass &&
                                info.DocRevision == _infoCurrent.DocRevision &&
                                info.DocSheet == _infoCurrent.DocSheet)
                            {
                                _infoCurrent = info;
                                _appType.CustomProperties.Properties.Set("Welralin_DocID", info.Guid, WELRALINDocPropType.String);
                                exist = (info.DocNumber != null);
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }

                if (exist) { return true; }

                _infoCurrent = new DocumentInfo(guid, _appType.FileName, new DateTime());
                Globals.Instance.DocumentInfoList.Add(_infoCurrent);

                _infoCurrent.PropertiesList = Globals.AGlobal._docProp;

   

                // Still needed here because DocumentState_RunWorkerCompleted may start the Spp
                // BackgroundWorker, whose completion uses this context.
                AsyncOperationManager.SynchronizationContext = new System.Windows.Threading.DispatcherSynchronizationContext();

                _mainThreadCulture = Thread.CurrentThread.CurrentUICulture;

                // DoWork runs first, but the completion arguments are built with _appType
                // directly, so the completion step does not depend on the Result set by DoWork.
                DocumentState_DoWork(this, new DoWorkEventArgs(_appType));
                DocumentState_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(_appType,null,false));
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("PDF SetDocumentInfo exception: " + ex, WELRALINTraceStatus.Error);
            }

            return (false);
        }

        private static void DocumentState_DoWork(object sender, DoWorkEventArgs e)
        {
            // _mainThreadCulture is static, so the culture from the most recent SetDocumentInfo
            // call of any instance is applied.
            if (_mainThreadCulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = _mainThreadCulture;
            }

            PdfApplication ado = (PdfApplication)e.Argument;
            // A trailing backslash is appended unless present, for example "C:\docs\a.pdf" becomes
            // "C:\docs\a.pdf\"; this string is the second argument to RunDocumentState.
            var docDir = ado.FileName.EndsWith("\\") ? ado.FileName : ado.FileName + "\\";

            bool loaded = false;
            // Both branches set loaded, so the body runs exactly once; on failure the exception is
            // logged and e.Result stays null.
            while (!loaded)
            {
                try
                {
                    Globals.RunDocumentState(ado.FileName, docDir,false, null);
                    e.Result = ado;
                    loaded = true;
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("[DocumentState_DoWork] exception: " + ex, WELRALINTraceStatus.Error);
                    loaded = true;
                }
            }
        }

        private void DocumentState_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is needed only to start the Spp worker below; it is null when DoWork
            // failed.
            PdfApplication ado = (PdfApplication)e.Result;
            // State properties are refreshed first, then the automatic fetch may run, and only
            // after that are listeners told to reload.
            UpdateDocumentState();

            // Read-only documents are not fetched automatically.
            if (!_infoCurrent.IsReadOnly)
            {
                CheckAutomaticPropertyUpdate();
            }

            InvokeOnWindowActivate(true);

            // Bitmask test: the Spp flag must be set in the document type, whatever other flags
            // accompany it.
            if ((Globals.GetDocumentType() & DocType.Spp) == DocType.Spp)
            {
                WelralinDebug.Instance.WriteLine("[DocumentState_RunWorkerCompleted] running first BackgroundWorker");
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.DoWork += CheckSppState_DoWork;
                    worker.RunWorkerCompleted += CheckSppState_RunWorkerCompleted;
                    worker.RunWorkerAsync(ado);
                }
            }
        }

        private void CheckSppState_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                PdfApplication ado = (PdfApplication)e.Argument;
                WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] running DocumentState");
                // For the Spp check the file name alone is the first argument and the full path
                // the second, unlike in DocumentState_DoWork.
                Globals.RunDocumentState(Path.GetFileName(ado.FileName), ado.FileName, false, null);
                e.Result = ado;
            }
            catch (Exception ex)
            {
                // A failure is logged and leaves e.Result null for the completed handler.
                WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] exception: " + ex, WELRALINTraceStatus.Error);
            }
        }

        private void CheckSppState_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                PdfApplication ado = (PdfApplication)e.Result;
                UpdateDocumentState();
                InvokeOnWindowActivate(true);

                // The sender is the worker that just finished; IsBusy is already false inside its
                // completed handler, so it is started again with the same document and the Spp
                // check repeats after each completion.
                BackgroundWorker worker = (BackgroundWorker)sender;
                WelralinDebug.Instance.WriteLine("[CheckSppState_RunWorkerCompleted] running BackgroundWorker. IsBusy = " + worker.IsBusy);
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync(ado);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("[CheckSppState_RunWorkerCompleted] exception: " + ex, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Performs automatic update of the task pane (updates document  if Welralin_DocUpdated is 0).
        /// Normally this is done by template macros but it is relevant to add this as well.
        /// </summary>
        private void CheckAutomaticPropertyUpdate()
        {
            // Treated as logged on unless the logon attempt below reports otherwise.
            bool logonOk = true;
            string updateStatus = "Document info not executed";
            // Only a flag of exactly "0" triggers the fetch; "1", "Error" or a missing flag, read
            // as empty, are only logged.
            string docUpdated = _appType.CustomProperties.Properties.Get<string>("Welralin_DocUpdated") ?? string.Empty;
            if (docUpdated == "0")
            {
                if ((null == Globals.AGlobal.Connection || !(Globals.AGlobal.Connection.Connected)))
                {
                    if (Globals.AGlobal.Connection != null)
                    {
                        // Waits at most 5 × 200 ms = 1 s for a logon already in progress before
                        // attempting a logon itself.
                        for (int pCount = 0; pCount < 5; pCount++)
                        {
                            if (!Globals.AGlobal.Connection.LogonInProgress) { break; }
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                
                    // A new DataAccess logs on with true as its argument; its result decides
                    // whether the fetch happens.
                    DataAccess dPa = new DataAccess();
                    logonOk = dPa.LogOn(true);
                }
                
                if (logonOk)
                {
                    // RunMacro has an empty body for PDF, so the macro hooks around the fetch do
                    // nothing here.
                    RunMacro("WelralinPreGetInfo", false);

                    // A successful fetch sets the flag to "1", so later document-state completions
                    // do not fetch again.
                    if (GetDocumentInfo())
                    {
                        SetDocumentUpdated("1");
                        Events.Instance.InvokeOnRibbonUpdate();
                        updateStatus = "Document info fetched";
                        RunMacro("WelralinPreGridQuery", false);
                        Events.Instance.InvokeOnGetInfo();
                    }
                    else if (null != Globals.AGlobal._gDbAccess && Globals.AGlobal._gDbAccess.Connected())
                    {
                        // "Error" is recorded only while the database is connected, so a fetch
                        // that failed for lack of a session stays at "0" and is tried again next
                        // time.
                        SetDocumentUpdated("Error");//only for when previously did successfully connect to db
                        Events.Instance.InvokeOnGetInfo();
                        updateStatus = "Error executing GetDocumentInfo";
                    }
                    else
                    {
                        updateStatus = "GetDocumentInfo - user not logged in";
                    }
                }
            }

            // The log line carries the flag as read at the start, for example "Auto-update
            // (Welralin_DocUpdated = 0): Document info fetched".
            string debugMessage = String.Format("Auto-update (Welralin_DocUpdated = {0}): {1}", docUpdated, updateStatus);
            WelralinDebug.Instance.WriteLine(debugMessage, WELRALINTraceStatus.Info);
        }

        public string GetCustomXmlPartProperty(string name)
        {
            // Custom XML part values are kept as ordinary custom properties of the PDF file.
            return _appType.CustomProperties.Properties.Get<string>(name);
        }

        public void SetCustomXmlPartProperty(string name, string value)
        {
            // Always stored with the String property type, whatever the value looks like.
            _appType.CustomProperties.Properties.Set(name, value, WELRALINDocPropType.String);
        }

        public CustomXMLPart GetCustomXmlPart(string id)
        {
            return (null);
        }

        public void UpdateCustomXmlPart(string name, string xml)
        {
            // This function is not needed and is deprecated
            return;
        }

        //===========================================================================
        // ShowWaitCursor
        //===========================================================================
        public void ShowWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        //===========================================================================
        // ShowNormalCursor
        //===========================================================================
        public void ShowNormalCursor()
        {
            Cursor.Current = Cursors.Default;
        }

        public event Action PreGetDocumentInfo;

        private void OnPreGetDocumentInfo()
        {
            if (PreGetDocumentInfo != null)
                PreGetDocumentInfo();
        }

        public event Action PostGetDocumentInfo;

        private void OnPostGetDocumentInfo()
        {
            if (PostGetDocumentInfo != null)
                PostGetDocumentInfo();
        }
        public void DeleteCustomPropertiesByLuName(string connectedObjectName)
        {
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null value stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
    #endregion
}
